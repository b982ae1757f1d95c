/*
 * Compares the straight-line distance between two characters' positions with a threshold,
 * resolving both CharacterControl components once at start. A target without the component is
 * logged as a warning. A missing component on either side makes the check fail.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Is Character with distance of other character")]
	[TaskCategory("MotionX.Character")]
	public class IsWithDistance : Conditional
	{
		public SharedGameObject source;
		[RequiredField]
		public SharedGameObject target;
		public SharedFloat distance;
		private CharacterControl _source;
		private CharacterControl _target;
		
		
		public override void OnStart()
		{
			_source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
			
			_target = null;
			if (target.Value != null)
			{
				_target = target.Value.GetComponent<CharacterControl>();
				if (_target == null)
				{
					Debug.LogWarning("target is not a CharacterControl");
				}
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			if (_source == null || _target == null)
			{
				return TaskStatus.Failure;
			}
			
			// The bound is inclusive: positions 3 units apart pass with distance 3 but fail with
			// 2.9.
			return (Vector3.Distance(_source.GetPosition(), _target.GetPosition()) <= distance.Value) ? TaskStatus.Success : TaskStatus.Failure;
		}
		
		public override void OnReset()
		{
			source = null;
			target = null;
			distance = 0f;
		}

	}
}
