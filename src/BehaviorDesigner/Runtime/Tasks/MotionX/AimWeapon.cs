/*
 * Draws the character's aim at a target character and reports the outcome to the behavior tree.
 * OnStart finds the CharacterControl on each object, asks the character whether it can aim at the
 * target, and starts the aim if it can. OnUpdate then fails if that setup failed. Otherwise it
 * succeeds at once, or, when waitForCompletion is set, it returns Running until the character
 * reports that it is aiming at the target.
 */
using System;
using B=BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskCategory("MotionX.Character")]
	[TaskDescription("Select (draw) character weapon")]
	public class AimWeapon : Action {

		public SharedGameObject character;
		private CharacterControl cc;

		public SharedGameObject target;
		private CharacterControl cctarget;

		public SharedBool waitForCompletion = true;
		private bool animComplete = false;

		private bool failed;

		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();

			// Cleared on every start so that a target removed since the last run does not leave
			// its old component in place.
			cctarget = null;
			if (target.Value != null)
			{
				cctarget = target.Value.GetComponent<CharacterControl>();
			}

			// Starts true so that without waiting, the first OnUpdate succeeds straight away.
			animComplete = true;
			failed = false;

			if ((cc != null) && (cctarget != null))
			{
				//set anim only if waiting 
				if (waitForCompletion.Value)		
				{
					animComplete = false;
				}				

				if(cc.CanAimWeapon(cctarget))
				{
					cc.AimWeapon (cctarget);
				}
				else 
				{
					failed = true;
				}
			} else 
			{
				failed = true;
				UnityEngine.Debug.LogError ("MotionX.AimWeapon error: character(s) not found!");
			}
		}

		public override TaskStatus OnUpdate()
		{
			// This check comes first, so a refused or impossible aim fails instead of polling
			// forever.
			if (failed) 
			{
				return TaskStatus.Failure;
			}

			// For example, if IsAimingWeaponAt returns false for two ticks and then true, the task
			// returns Running, Running, then Success.
			if ((waitForCompletion.Value) && (cc != null)) 
			{
				//check if animation finished
				animComplete = cc.IsAimingWeaponAt (cctarget);
			}

			//wait until animation completes				
			return (animComplete) ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset()
		{
			character = null;
			target = null;
			waitForCompletion.Value = true;
		}
	}
}
