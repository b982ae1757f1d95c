/*
 * Asks the game manager for the current player character on each update and writes that
 * character's GameObject into a shared variable. The task succeeds when a player exists and fails
 * when none is returned.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject
{
	[TaskCategory("MotionX.Character")]
	[TaskDescription("Returns the current Player Character")]
	public class GetCurrentPlayers : Action
	{
		[Tooltip("The current Player")]
		[RequiredField]
		public SharedGameObject storeValue;		
		
		public override TaskStatus OnUpdate()
		{	
			CharacterControl player = GameManager.instance.GetCurrentPlayer();
			if (player != null)
			{
				storeValue.Value = player.gameObject;
				return TaskStatus.Success;
			}
			else
			{
				return TaskStatus.Failure;
			}
		}
		
		public override void OnReset()
		{
			storeValue = null;
		}
	}
}
