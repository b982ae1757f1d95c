/*
 * Succeeds while the source character reports moving, passing orPending straight through to
 * IsMoving. The component is resolved once at start, and its absence yields failure.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Is Character moving")]
	[TaskCategory("MotionX.Character")]
	public class IsMoving : Conditional
	{
		public SharedGameObject source;
		private CharacterControl _source;
		public SharedBool orPending = true;

		public override void OnStart()
		{
			_source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
		}
		
		public override TaskStatus OnUpdate()
		{
			if (_source == null)
			{
				return TaskStatus.Failure;
			}
			return _source.IsMoving(orPending.Value) ? TaskStatus.Success : TaskStatus.Failure;
		}
		
		public override void OnReset()
		{
			source = null;
			orPending = true;
		}
	}
}
