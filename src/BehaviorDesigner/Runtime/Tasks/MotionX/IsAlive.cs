/*
 * Succeeds while the source character, or the task's own object, reports being alive. The
 * CharacterControl is found once at start, and a missing component yields failure.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Is Character alive")]
	[TaskCategory("MotionX.Character")]
	public class IsAlive : Conditional
	{
		public SharedGameObject source;
		private CharacterControl _source;
		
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

			return _source.IsAlive() ? TaskStatus.Success : TaskStatus.Failure;
		}
		
		public override void OnReset()
		{
			source = null;
		}
	
	}
}
