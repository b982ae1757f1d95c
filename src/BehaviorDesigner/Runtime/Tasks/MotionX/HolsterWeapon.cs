/*
 * Tells a character to stop selecting its weapon when the task starts. When waitForCompletion is
 * set, the task keeps running until the character no longer reports a selected weapon. A missing
 * CharacterControl is logged, and the task then succeeds on its first update because the
 * completion flag stays true.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Holster character weapon")]
	[TaskCategory("MotionX.Character")]
	public class HolsterWeapon : Action
	{
		public SharedGameObject character;
		public SharedBool waitForCompletion = true;
		
		private CharacterControl cc;
		private bool animComplete;
		
		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			animComplete = true;
			
			if (cc != null)
			{
				if (waitForCompletion.Value)
				{
					animComplete = false;
				}
				cc.StopSelectWeapon();
			}
			else
			{
				Debug.LogError("MotionX.HolsterWeapon error: character not found!");
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			if (waitForCompletion.Value && cc != null)
			{
				// The weapon state is polled every tick; the holster counts as done once
				// IsWeaponSelected returns false.
				animComplete = !cc.IsWeaponSelected();
			}
			return animComplete ? TaskStatus.Success : TaskStatus.Running;
		}
		
		public override void OnReset()
		{
			character = null;
			waitForCompletion.Value = true;
		}
	}
}
