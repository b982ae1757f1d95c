/*
 * Finds the character's CharacterControl at start. On its first update it passes the block and
 * cancelCurrent flags to BlockOrders and succeeds, or it fails without calling anything if no
 * component was found.
 */
using System;
using B=BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Block incoming orders of a character")]
	[TaskCategory("MotionX.Character")]
	public class BlockOrders : Action {

		public SharedGameObject character;
		public SharedBool block = true;
		public SharedBool cancelCurrent = false;

		private CharacterControl cc;

		public override void OnStart()
		{
			// When character holds no object, GetDefaultGameObject falls back to the GameObject
			// that runs this task.
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
		}

		public override TaskStatus OnUpdate()
		{
			if(cc == null)
			{
				return TaskStatus.Failure;
			}

			//block/unblock orders
			cc.BlockOrders(block.Value, cancelCurrent.Value);

			return TaskStatus.Success;
		}

		public override void OnReset()
		{
			character = null;
			block = true;
			cancelCurrent = false;
		}
	}
}
