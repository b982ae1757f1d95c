/*
 * Asks the scene's UiManager to select a game object as though the user had clicked it. Whether
 * that worked is decided once in OnStart, and OnUpdate only reports it.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Select object to be highlighted in UI (as if user clicked item)")]
	[TaskCategory("MotionX.UI")]
	public class SelectObjectUI : Action {

		public SharedGameObject selectObject;

		private UiManager _ui;
		/// <summary>
		/// Stays false when no UiManager is found, so the task then fails.
		/// </summary>
		private bool _selected;

		public override void OnStart() {
			selectObject = GetDefaultGameObject(selectObject.Value);

			_ui = Object.FindObjectOfType<UiManager>();

			if (_ui != null) {
				_selected = _ui.SelectObject(selectObject.Value);
			}
		}

		public override TaskStatus OnUpdate() {
			return (_selected ? TaskStatus.Success : TaskStatus.Failure);
		}

		public override void OnReset() {
			selectObject = null;
		}
	}
}
