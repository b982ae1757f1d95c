/*
 * Makes a character stop aiming its weapon and can wait until the character no longer reports
 * aiming.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Stop Aim character weapon")]
	[TaskCategory("MotionX.Character")]
	public class StopAimWeapon : Action {

		public SharedGameObject character;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool animComplete = false;

		public override void OnStart() {
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();

			// When no character is found this stays true, so the task logs an error and still
			// succeeds.
			animComplete = true;

			if (cc != null) {
				if (waitForCompletion.Value) {
					animComplete = false;
				}
				cc.StopAimWeapon();
			}
			else {
				Debug.LogError ("MotionX.StopAimWeapon error: character not found!");
			}
		}

		public override TaskStatus OnUpdate() {
			if (waitForCompletion.Value && cc != null) {
				// Passes true to IsAimingWeapon, whereas UseWeapon passes false when it checks its
				// precondition.
				animComplete = !cc.IsAimingWeapon(true);
			}
			return animComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset() {
			character = null;
			waitForCompletion.Value = true;
		}
	}
}
