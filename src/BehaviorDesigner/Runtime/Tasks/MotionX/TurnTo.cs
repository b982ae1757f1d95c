/*
 * Turns a character to face a world position, taken from an object when one is set, and can wait
 * until the character stops turning.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Turn a Character towards a given position")]
	[TaskCategory("MotionX.Character")]
	public class TurnTo : Action {

		public SharedGameObject character;
		public SharedGameObject turnToObject;
		public SharedVector3 turnToPos;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool moveComplete = false;
		private Vector3 _turnTo;

		public override void OnStart() {
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();

			moveComplete = true;

			if (cc != null) {
				if (waitForCompletion.Value) {
					moveComplete = false;
				}
				// The point is read once here, so later movement of turnToObject is not followed.
				_turnTo = turnToPos.Value;
				// The object's position overrides turnToPos. For example, with turnToPos (1,0,0)
				// and an object at (5,0,2), the character turns toward (5,0,2).
				if (turnToObject.Value != null) {
					_turnTo = turnToObject.Value.transform.position;
				}
				cc.TurnTo(_turnTo);
			}
			else {
				Debug.LogError ("MotionX.TurnTo error: character not found!");
			}
		}

		public override TaskStatus OnUpdate() {
			if (waitForCompletion.Value && cc != null) {
				moveComplete = !cc.IsTurning();
			}
			return moveComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset() {
			character = null;
			turnToObject = null;
			turnToPos.Value = new Vector3 (0f,0f,0f);
			waitForCompletion = true;
		}
	}
}
