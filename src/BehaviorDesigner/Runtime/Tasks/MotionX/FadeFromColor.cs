/*
 * Starts a screen fade from a color through the camera manager when the task begins, lasting
 * transitionTime. The task then either succeeds at once or, with waitForCompletion set, stays
 * running while the manager reports a fade in progress. A missing camera manager is logged at
 * start and makes every update fail.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Fade the screen from a color")]
	[TaskCategory("MotionX")]
	public class FadeFromColor : Action
	{
		private CameraManager camMan;
		public SharedFloat transitionTime = 1;
		public SharedColor color = Color.black;
		public SharedBool waitForCompletion = true;
		private bool fadeComplete;

		public override void OnStart()
		{
			camMan = GameManager.instance.GetCameraManager();
			
			// Without waiting, the flag stays true, so the first update returns Success.
			fadeComplete = true;
			if (waitForCompletion.Value)
			{
				fadeComplete = false;
			}
			
			if (camMan != null)
			{
				camMan.FadeFrom(color.Value, transitionTime.Value);
			}
			else
			{
				Debug.LogError("MotionX.FadeToColor error: no CameraManager found!");
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			if (camMan == null)
			{
				return TaskStatus.Failure;
			}
			if (waitForCompletion.Value)
			{
				// This is rechecked each tick, so the task ends on the first update where IsFading
				// is false.
				fadeComplete = !camMan.IsFading();
			}
			return fadeComplete ? TaskStatus.Success : TaskStatus.Running;
		}
		
		public override void OnReset()
		{
			transitionTime = 1;
			color = Color.black;
			waitForCompletion = true;
		}
	}
}
