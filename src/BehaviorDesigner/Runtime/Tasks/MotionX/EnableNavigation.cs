/*
 * Switches a character's navigation on or off to match enableNavigation. The character is resolved
 * once at start, and the setting is applied again on every update. The task fails when the object
 * has no CharacterControl.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Enables/disables the navigation of a character")]
	[TaskCategory("MotionX.Character")]
	public class EnableNavigation : Action
	{
		public SharedGameObject character;
		public SharedBool enableNavigation = true;
		
		private CharacterControl cc;
		
		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();			
		}
		
		public override TaskStatus OnUpdate()
		{
			if (cc == null)
			{
				return TaskStatus.Failure;
			}
			
			cc.EnableNavigation(enableNavigation.Value);
			
			return TaskStatus.Success;
		}
		
		public override void OnReset()
		{
			character = null;
			enableNavigation = true;
		}
	}
}
