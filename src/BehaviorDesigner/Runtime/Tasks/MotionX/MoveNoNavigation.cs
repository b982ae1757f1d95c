/*
 * Starts a move of a character toward a destination object's transform, over a duration and
 * optionally eased, with navigation bypassed. The character and destination are read once in
 * OnStart. While waitForCompletion is set, OnUpdate polls the character and returns Running until
 * it stops moving this way.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Move a character with Navigation turned OFF")]
	[TaskCategory("MotionX.Character")]
	public class MoveNoNavigation : Action
	{
		public SharedGameObject character;
		public SharedGameObject destination;
		public SharedFloat duration = 0.0f;
		public SharedBool easeInOut = false;
		public SharedBool waitForCompletion = true;
		
		private CharacterControl cc;
		private bool moveComplete;
		
		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			
			// Defaults to complete, so a missing character, or waiting switched off, ends the task
			// with Success on the first update.
			moveComplete = true;
			
			if (cc != null)
			{
				if (waitForCompletion.Value)
				{
					moveComplete = false;
				}
				if (destination.Value != null)
				{
					cc.MoveNoNavigation(destination.Value.transform, duration.Value, easeInOut.Value);
				}
				else
				{
					// No move is started here. With waiting enabled, the result still comes from
					// IsMovingNoNavigation on the next update.
					Debug.LogError("MotionX.MoveNoNavigation error: destination not found!");
				
				}
			}
			else
			{
				Debug.LogError("MotionX.MoveNoNavigation error: character not found!");
			}
		}
		
		// Returns a TaskStatus of running until the character reaches the destination.
		public override TaskStatus OnUpdate()
		{
			if (waitForCompletion.Value && cc != null)
			{
				// whether it's done, this boolean var is the component in charge
				moveComplete = !cc.IsMovingNoNavigation();
			}
			return moveComplete ? TaskStatus.Success : TaskStatus.Running;
		}
		
		public override void OnReset()
		{
			character = null;
			destination = null;
			duration.Value = 0.0f;
			easeInOut.Value = false;
			waitForCompletion = true;
		}
	}
}
