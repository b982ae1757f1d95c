/*
 * Displays a message through the UiManager held by the GameManager singleton. When asked to, it
 * keeps running until the UiManager stops showing the message.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	/// <summary>
	/// This action shows in-game message
	/// </summary>
	[TaskCategory("MotionX")]
	[TaskDescription("Show in-game message.")]
	public class ShowMessageUI : Action
	{
		public SharedString message;
		public SharedFloat displayTime = 0f;
		public SharedBool waitForCompletion = false;

		private bool showComplete;
		private UiManager uim;

		public override void OnStart()
		{
			uim = GameManager.instance.GetUiManager();

			uim.ShowMessage (message.Value, displayTime.Value);

			showComplete = true;
			// Waiting applies only with a positive display time. For example, displayTime 0 with
			// waitForCompletion true still succeeds on the first update.
			if (waitForCompletion.Value && displayTime.Value > 0f) {
				showComplete = false;
			}
		}

		public override TaskStatus OnUpdate()
		{
			// Once the message is gone the flag stays true, so IsShowingMessage is not queried
			// again.
			if (!showComplete) {
				showComplete = !uim.IsShowingMessage();
			}
				
			return showComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset()
		{
			message = string.Empty;
			displayTime = 0f;
			waitForCompletion = false;
		}
	}
}
