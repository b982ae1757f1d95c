/*
 * Asks the GameManager's CameraManager to switch cameras over a transition time, optionally
 * ignoring the time scale. The task can wait until the switch is over, and OnUpdate polls the
 * manager to find out.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Switch between two cams with optional cinematic effect.")]
	[TaskCategory("MotionX")]
	public class SwitchCamera : Action {

		public SharedGameObject cameraTarget;
		public SharedBool mainCamera = false;
		public SharedBool previousCamera = false;
		public SharedFloat transitionTime = 0f;
		public SharedBool ignoreTimescale = false;
		public SharedBool waitForCompletion = true;

		private Camera cam;
		private CameraManager camMan;
		private bool moveComplete = false;

		public override void OnStart() {
			// The target falls back to the task's own GameObject, and cam is null when that object
			// has no Camera component.
			cam = GetDefaultGameObject(cameraTarget.Value).GetComponent<Camera>();
			camMan = GameManager.instance.GetCameraManager();

			moveComplete = true;
			// The wait is set before the branch below runs, so even after the error branch the
			// task polls IsSwitching and finishes once the manager is idle.
			if (waitForCompletion.Value) {
				moveComplete = false;
			}

			// The main camera flag is checked first, then the previous camera flag, then the
			// target Camera. For example, with both flags true the main camera wins and the target
			// is ignored.
			if (mainCamera.Value) {
				camMan.SwitchToMainCam(transitionTime.Value, ignoreTimescale.Value);
			} else if (previousCamera.Value) {
				camMan.SwitchToPrevCam(transitionTime.Value, ignoreTimescale.Value);
			} else if (cam != null) {
				camMan.SwitchToCam (cam, transitionTime.Value, ignoreTimescale.Value);
			}
			else {
				Debug.LogError ("MotionX.SwitchCamera error: no target cam found!");
			}
		}

		public override TaskStatus OnUpdate() {
			if (waitForCompletion.Value && camMan != null) {
				moveComplete = !camMan.IsSwitching();
			}
			return moveComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset() {
			cameraTarget = null;
			mainCamera = false;
			previousCamera = false;
			transitionTime = 0f;
			ignoreTimescale = false;
			waitForCompletion = true;
		}
	}
}
