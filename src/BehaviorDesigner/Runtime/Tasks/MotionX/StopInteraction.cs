/*
 * Calls StopInteraction on the ObjectInteraction attached to the given object. The task always
 * reports success, even when no interaction was found and only an error was logged.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Stops an Interaction")]
	[TaskCategory("MotionX")]
	public class StopInteraction : Action {

		public SharedGameObject interaction;

		private ObjectInteraction _oi;

		public override void OnStart() {

			_oi = null;

			if (interaction.Value != null) {
				_oi = interaction.Value.GetComponent<ObjectInteraction>();
			}

			if (_oi != null) {
				_oi.StopInteraction();
			} else {
				Debug.LogError("MotionX.Interaction error: Interaction not found!");
			}
		}

		public override TaskStatus OnUpdate() {
			return TaskStatus.Success;
		}

		public override void OnReset() {
			interaction = null;
		}
	}
}
