/*
 * Triggers the game-over state on the GameManager singleton when that singleton exists. The task
 * succeeds only if the singleton is present and fails otherwise.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskCategory("MotionX")]
	[TaskDescription("Set Game Over")]
	public class SetGameOver : Action
	{
		public override void OnStart()
		{
			if (GameManager.instance != null) {
				GameManager.instance.GameOver ();
			}
		}

		public override TaskStatus OnUpdate()
		{
			if (GameManager.instance != null) {
				return TaskStatus.Success;
			}
			else {
				return TaskStatus.Failure;
			}
		}

		public override void OnReset()
		{
		}
	}
}
