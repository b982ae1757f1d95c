/*
 * Sets a character's animation speed once in OnStart. It succeeds on update only if a
 * CharacterControl component was found, and it does not wait for anything.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Set current animation speed of the character")]
	[TaskCategory("MotionX.Character")]
	public class SetAnimationSpeed : Action {

		public SharedGameObject character;
		public SharedFloat speed = 1f;

		private CharacterControl cc;

		public override void OnStart() {
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();

			if (cc != null) {
				cc.SetAnimationSpeed (speed.Value);
			}
			else {
				Debug.LogError ("MotionX.MoveTo error: character not found!");
			}
		}

		public override TaskStatus OnUpdate() {
			if (cc != null) {
				return TaskStatus.Success;
			}
			else {
				return TaskStatus.Failure;
			}
		}

		public override void OnReset() {
			character = null;
			// Restores the default speed of 1 as well as clearing the character reference.
			speed.Value = 1f;
		}
	}
}
