/*
 * Switches a character between normal and crouching stance and can wait until the character's
 * crouch state matches the request. OnStart issues the change, and OnUpdate reads the state back
 * from the character on each tick while waiting.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Set the stance (Normal or Crouch) of the Character")]
	[TaskCategory("MotionX.Character")]
	public class SetStance : Action {

		public SharedGameObject character;
		/// <summary>
		/// True requests Crouch and false requests Normal.
		/// </summary>
		public SharedBool stanceToCrouch = false;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool moveComplete = false;

		public override void OnStart() {
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();

			// When no character is found this stays true, so the task logs an error and still
			// succeeds.
			moveComplete = true;

			if (cc != null) {
				if (waitForCompletion.Value) {
					moveComplete = false;
				}
				cc.SetStance(stanceToCrouch.Value ? CharacterControl.CharacterStance.Crouch : CharacterControl.CharacterStance.Normal);
			}
			else {
				Debug.LogError ("MotionX.SetStance error: character not found!");
			}
		}

		public override TaskStatus OnUpdate() {
			// Crouching is done once IsCrouched becomes true, and standing is done once it becomes
			// false.
			if (waitForCompletion.Value && cc != null) {
				if (stanceToCrouch.Value) {
					moveComplete = cc.IsCrouched();
				}
				else {
					moveComplete = !cc.IsCrouched();
				}
			}
			return moveComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset() {
			character = null;
			stanceToCrouch = false;
			waitForCompletion = true;
		}
	}
}
