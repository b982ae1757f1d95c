/*
 * Starts the ObjectInteraction on the given interaction object, passing it the source object and a
 * position. The task can wait until the interaction is no longer busy.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Starts an Interaction")]
	[TaskCategory("MotionX")]
	public class StartInteraction : Action {

		public SharedGameObject source;
		public SharedVector3 position;
		public SharedGameObject interaction;
		public SharedBool waitForCompletion = true;

		private ObjectInteraction _oi;
		private GameObject _source;
		private bool _waitComplete;

		public override void OnStart() {

			// The source falls back to the task's own GameObject when unset. The interaction
			// object has no fallback and must be set.
			_source = GetDefaultGameObject (source.Value);
			_oi = null;

			if (interaction.Value != null) {
				_oi = interaction.Value.GetComponent<ObjectInteraction>();
			}

			_waitComplete = true;

			if (_oi != null) {
				if (waitForCompletion.Value) {
					_waitComplete = false;
				}
				_oi.Interact (_source, position.Value);
			} else {
				Debug.LogError("MotionX.Interaction error: Interaction not found!");
			}
		}

		public override TaskStatus OnUpdate() {

			// A missing interaction fails on every update, whatever waitForCompletion says.
			if (_oi == null) {
				return TaskStatus.Failure;
			}

			if (waitForCompletion.Value) {
				// While waiting, completion follows IsBusy, which is checked on each tick.
				_waitComplete = !_oi.IsBusy ();
			}

			return _waitComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset() {
			source = null;
			position = null;
			interaction = null;
			waitForCompletion = true;
		}
	}
}
