/*
 * Shows or hides the game-over screen through the scene's UiManager, according to the show flag.
 * The task fails when no UiManager is in the scene.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Show GameOver UI - uncheck to hide")]
	[TaskCategory("MotionX.UI")]
	public class ShowGameOverUI : Action {

		public SharedBool show = true;

		private UiManager _ui;

		public override void OnStart() {
			_ui = Object.FindObjectOfType<UiManager>();

			// Uses Unity's object truth test, so a destroyed UiManager also counts as missing.
			if (_ui) {
				_ui.ShowGameOverUI(show.Value);
			}
		}

		public override TaskStatus OnUpdate() {
			return _ui ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset() {
			show = true;
		}
	}
}
