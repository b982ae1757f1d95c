/*
 * Sends a character toward the world position of a target object when the task starts. With
 * waitForCompletion set, the task keeps running until the character stops moving. The destination
 * position is sampled once, so a target that moves afterwards is not followed.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Moves a Character to a given position")]
	[TaskCategory("MotionX.Character")]
	public class MoveTo : Action
	{
		public SharedGameObject character;
		public SharedGameObject moveTo;
		public SharedBool waitForCompletion = true;
		
		private CharacterControl cc;
		private bool moveComplete;
		
		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			
			moveComplete = true;
			
			if (cc != null)
			{
				if (waitForCompletion.Value)
				{
					moveComplete = false;
				}
				if (moveTo.Value != null)
				{
					// Only the position at this moment is handed over, not the Transform.
					cc.MoveTo(moveTo.Value.transform.position);
				}
				else
				{
					Debug.LogError("MotionX.MoveTo error: moveto location not found!");
				
				}
			}
			else
			{
				Debug.LogError("MotionX.MoveTo error: character not found!");
			}
		}
		
		// Returns a TaskStatus of running until the character reaches the destination.
		public override TaskStatus OnUpdate()
		{
			if (waitForCompletion.Value && cc != null)
			{
				// whether it's done, this boolean var is the component in charge
				moveComplete = !cc.IsMoving(true);
			}
			return moveComplete ? TaskStatus.Success : TaskStatus.Running;
		}
		
		public override void OnReset()
		{
			character = null;
			moveTo = null;
			waitForCompletion = true;
		}
	}
}
