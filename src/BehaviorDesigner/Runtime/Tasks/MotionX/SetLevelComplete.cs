/*
 * Tells the GameManager singleton that the level is complete. The task succeeds when the singleton
 * exists and fails when it does not.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Set Level Complete")]
	[TaskCategory("MotionX")]
	public class SetLevelComplete : Action
	{
		public override void OnStart()
		{
			if (GameManager.instance != null) {
				GameManager.instance.LevelComplete ();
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
	}
}
