/*
 * Stops the custom animation a character is playing. The task succeeds only when a
 * CharacterControl was found and does not wait for the animation to end.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Stop a custom animation for character")]
	[TaskCategory("MotionX.Character")]
	public class StopCustomAnimation : Action {

		public SharedGameObject character;

		private CharacterControl cc;

		public override void OnStart() {
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();

			if (cc != null) {
				cc.StopCustomAnimation ();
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
		}
	}
}
