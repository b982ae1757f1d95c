/*
 * Uses a character's weapon, but only while the character is already aiming it, and can wait until
 * the use has finished.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Use weapon (aim it first)")]
	[TaskCategory("MotionX.Character")]
	public class UseWeapon : Action {

		public SharedGameObject character;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool animComplete = false;
		private bool failed = false;

		public override void OnStart() {
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();

			animComplete = true;
			failed = false;

			if (cc != null)
			{
				if (waitForCompletion.Value) {
					animComplete = false;
				}
				// A character that is not aiming makes the task fail rather than aim first, so
				// aiming has to happen before this task runs.
				if (cc.IsAimingWeapon(false))
				{
					cc.UseWeapon();
				}
				else
				{
					failed = true;
				}
			}
			else {
				failed = true;
				Debug.LogError ("MotionX.UseWeapon error: character(s) not found!");
			}
		}

		public override TaskStatus OnUpdate() {
			if (failed) {
				return TaskStatus.Failure;
			}
			if (waitForCompletion.Value && cc != null) {
				// Completion is judged by IsUsingWeapon(true) on the same character, checked on
				// each tick.
				animComplete = !cc.IsUsingWeapon(true);
			}
			return animComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset() {
			character = null;
			waitForCompletion.Value = true;
		}
	}
}
