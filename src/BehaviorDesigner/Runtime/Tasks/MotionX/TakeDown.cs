/*
 * Makes one character take down another and can wait for the take-down to finish. OnStart checks
 * CanTakeDown and records any failure, and OnUpdate reports that failure before any waiting.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("TakeDown other character")]
	[TaskCategory("MotionX.Character")]
	public class TakeDown : Action {

		public SharedGameObject character;
		public SharedGameObject target;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private CharacterControl cctarget;
		private bool animComplete = false;
		private bool failed = false;

		public override void OnStart() {
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			cctarget = null;
			// The target has no fallback, so an unset target leaves cctarget null and the task
			// fails.
			if(target.Value != null){
				cctarget = target.Value.GetComponent<CharacterControl>();
			}

			animComplete = true;
			failed = false;

			if (cc != null && cctarget != null)
			{
				if (waitForCompletion.Value) {
					animComplete = false;
				}
				if (cc.CanTakeDown(cctarget))
				{
					cc.TakeDown(cctarget);
				}
				else
				{
					failed = true;
				}
			}
			else {
				failed = true;
				Debug.LogError ("MotionX.TakeDown error: character(s) not found!");
			}
		}

		public override TaskStatus OnUpdate() {
			if (failed) {
				return TaskStatus.Failure;
			}
			if (waitForCompletion.Value && cc != null) {
				// The task is done once IsTakingDown(true) turns false on the attacking character;
				// the target is not polled.
				animComplete = !cc.IsTakingDown(true);
			}
			return animComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset() {
			character = null;
			target = null;
			waitForCompletion.Value = true;
		}
	}
}
