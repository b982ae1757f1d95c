/*
 * Condition that finds a CharacterControl on the source and on the target at start. Each update
 * then returns Success only when the source's CanSee accepts the target.
 */
using UnityEngine;
using B=BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskCategory("MotionX.Character")]
	[TaskDescription("Can a Character see another character")]
	public class CanSee : Conditional {

		public SharedGameObject source;
		private CharacterControl _source;

		public SharedGameObject target;
		private CharacterControl _target;

		public override void OnStart()
		{
			_source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();

			GameObject _t = target.Value;
			// Reset on every start so that a target cleared since the last run does not keep its
			// old component.
			_target = null;
			if(_t != null)
			{
				_target = _t.GetComponent<CharacterControl>();
			}
		}

		public override TaskStatus OnUpdate()
		{
			// A missing component on either side gives Failure, not an error, so the tree can
			// branch on it.
			if(_source == null)
			{
				return TaskStatus.Failure;
			}
			if(_target == null)
			{
				return TaskStatus.Failure;
			}

			return _source.CanSee(_target) ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			source = null;
			target = null;
		}
	}
}
