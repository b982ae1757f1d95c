/*
 * Cancels a character's orders when the task starts, with includeSoftOrders deciding which orders
 * are covered. It then succeeds at once or, when waiting, keeps running until the character
 * reports no active orders of that kind. A missing CharacterControl is logged at start and makes
 * every update fail.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Cancel the order of a character")]
	[TaskCategory("MotionX.Character")]
	public class OrderCancel : Action
	{
		public SharedGameObject character;
		public SharedBool includeSoftOrders = true;
		public SharedBool waitForCompletion = true;
		
		private CharacterControl cc;
		private bool cancelComplete;
		
		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			// Cleared on each start. Once set true in OnUpdate, it stays true for the rest of that
			// run.
			cancelComplete = false;

			if (cc != null)
			{
				cc.OrderCancel(includeSoftOrders.Value);
			}
			else
			{
				Debug.LogError("MotionX.MoveTo error: character not found!");
			}
		}
		
		// Returns a TaskStatus of running until cancel is complete.
		public override TaskStatus OnUpdate()
		{
			if (cc == null)
			{
				return TaskStatus.Failure;
			}
				
			if (waitForCompletion.Value)
			{
				// The same includeSoftOrders value drives both the cancel and this check, so both
				// cover the same orders.
				if (!cc.HasActiveOrders(includeSoftOrders.Value))
				{
					cancelComplete = true;
				}
			}
			else
			{
				cancelComplete = true;
			}
			return cancelComplete ? TaskStatus.Success : TaskStatus.Running;
		}
		
		public override void OnReset()
		{
			character = null;
			includeSoftOrders = true;
			waitForCompletion = true;
		}
	}
}
