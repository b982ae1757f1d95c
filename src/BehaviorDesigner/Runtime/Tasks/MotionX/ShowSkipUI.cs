/*
 * Shows or hides the skip control through the scene's UiManager. It also passes the objects whose
 * behaviors are to be turned off and on when the player skips.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Show Skip UI - uncheck to hide")]
	[TaskCategory("MotionX")]
	public class ShowSkipUI : Action {

		public SharedBool show = true;
		public SharedGameObject disableBehaviorOnSkip;
		public SharedGameObject enableBehaviorOnSkip;

		private UiManager _ui;
		private GameObject _disable;
		private GameObject _enable;

		public override void OnStart() {
			// Only the object to disable falls back to the task's own GameObject when unset. The
			// object to enable is passed as it is and may be null.
			_disable = GetDefaultGameObject (disableBehaviorOnSkip.Value);
			_enable = enableBehaviorOnSkip.Value;
			_ui = Object.FindObjectOfType<UiManager>();

			if (_ui) {
				_ui.ShowSkipUI(show.Value, _disable, _enable);
			}
		}

		public override TaskStatus OnUpdate() {
			// Success depends only on whether a UiManager was found.
			return _ui ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset() {
			disableBehaviorOnSkip = null;
			enableBehaviorOnSkip = null;
			show = true;
		}
	}
}
