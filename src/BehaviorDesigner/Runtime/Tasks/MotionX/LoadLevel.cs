/*
 * Loads the named level on update. When the name is empty, it substitutes the name of the level
 * currently loaded, so that scene reloads.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskCategory("MotionX")]
	[TaskDescription("Load a level. Empty level name will reload current!")]
	public class LoadLevel : Action
	{
		public SharedString levelName;
		
		public override void OnStart()
		{
			if (string.IsNullOrEmpty(levelName.Value))
			{
				// This writes into the shared variable itself, so the filled-in name stays set
				// afterwards.
				levelName.Value = Application.loadedLevelName;
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			Application.LoadLevel(levelName.Value);
			
			return TaskStatus.Success;
		}
		
		public override void OnReset()
		{
			levelName = string.Empty;
		}
	}
}
