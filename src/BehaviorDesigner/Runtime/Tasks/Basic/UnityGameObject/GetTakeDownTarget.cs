/*
 * Finds the CharacterControl on the source object, or on the task's own object when source is
 * empty, and stores the GameObject of its takedown target in a shared variable. The task fails
 * when either the component or the target is missing.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
	[TaskDescription("Returns the target of a takedown")]
	[TaskCategory("MotionX.Character")]
	public class GetTakeDownTarget : Action
	{
		public SharedGameObject source;
		[RequiredField]
		public SharedGameObject storeValue;
		private CharacterControl _cc;
		
		public override TaskStatus OnUpdate()
		{
			// The component is fetched on every update rather than cached at start, so a changed
			// source value takes effect on the next tick.
			_cc = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
			if (_cc != null)
			{
				CharacterControl target = _cc.GetTakeDownTarget();
				if (target != null)
				{
					storeValue.Value = target.gameObject;
					return TaskStatus.Success;
				}
				else
				{
					return TaskStatus.Failure;
				}
			}
			else
			{
				return TaskStatus.Failure;
			}
		}
		
		public override void OnReset()
		{
			storeValue = null;
		}
	}
}
