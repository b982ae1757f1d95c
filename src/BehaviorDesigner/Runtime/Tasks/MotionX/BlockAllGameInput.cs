/*
 * Sends the block flag to the GameManager singleton at start, if there is one, then finishes on
 * the first tick: Success when the singleton exists and Failure when it does not.
 */
using System;
using UnityEngine;
using B=BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskCategory("MotionX")]

	[TaskDescription("Blocks All Game User Input")]
	public class BlockAllGameInput : Action {


		public SharedBool block = true;

		public override void OnStart()
		{
			//block input
			if(GameManager.instance != null)
			{
				GameManager.instance.BlockAllGameInput (block.Value);
			}
		}

		public override TaskStatus OnUpdate()
		{
			return (GameManager.instance != null) ? TaskStatus.Success : TaskStatus.Failure;
		}

		public override void OnReset()
		{
			block = true;
		}
	}
}
