/*
 * Checks whether the source character is colliding with the target character, resolving both
 * components once at start. An empty target, or either side lacking a CharacterControl, makes the
 * check fail.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Is Character colliding with other character?")]
	[TaskCategory("MotionX.Character")]
	public class IsCollidingWith : Conditional
	{
		public SharedGameObject source;
		public SharedGameObject target;
		private CharacterControl _source;
		private CharacterControl _target;
		
		public override void OnStart()
		{
			_source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
			// Cleared on every start so a target from an earlier run is not reused. Unlike source,
			// an empty target does not fall back to the task's own object.
			_target = null;
			if (target.Value != null)
			{
				_target = target.Value.GetComponent<CharacterControl>();
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			if (_source == null || _target == null)
			{
				return TaskStatus.Failure;
			}
			
			return _source.IsColliding(_target) ? TaskStatus.Success : TaskStatus.Failure;
		}
		
		public override void OnReset()
		{
			source = null;
			target = null;
		}
	}
}
