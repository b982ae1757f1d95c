/*
 * Tells the camera manager to cancel a camera switch once, when the task starts. Each update then
 * succeeds if a manager was found and fails otherwise, without waiting for the cancel to finish.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Cancel switch between cams.")]
	[TaskCategory("MotionX")]
	public class CancelSwitchCamera : Action
	{
		private CameraManager camMan;

		public override void OnStart()
		{
			camMan = GameManager.instance.GetCameraManager();
			if (camMan != null)
			{
				camMan.CancelSwitch();
			}
			else
			{
				Debug.LogError("MotionX.CancelSwitchCamera error: no CameraManager found!");
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			return (camMan != null) ? TaskStatus.Success : TaskStatus.Failure;
		}
		
		public override void OnReset()
		{
		}
	}
}
