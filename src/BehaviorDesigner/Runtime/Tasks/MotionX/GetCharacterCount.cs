/*
 * Adds up the game manager's counts of alive and dead players and NPCs into a shared integer, with
 * each of the four groups switched by its own flag. The conditional always returns success, so it
 * fills a variable rather than gating a branch.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskCategory("MotionX.Character")]
	[TaskDescription("Get count of characters in the scene")]
	public class GetCharacterCount : Conditional
	{
		public SharedInt storeCount;
		public SharedBool inclAlivePlayers = true;
		public SharedBool inclDeadPlayers = true;
		public SharedBool inclAliveNPCs = true;
		public SharedBool inclDeadNPCs = true;
		
		public override void OnStart()
		{
		}
		
		public override TaskStatus OnUpdate()
		{
			// Only a storeCount bound to a shared variable is written; an unbound one is left
			// untouched.
			if (storeCount.IsShared)
			{
				// The count is zeroed first so that each update recounts instead of adding to the
				// last total. For example, with every flag on, 2 alive players and 3 dead NPCs
				// give 5.
				storeCount.Value = 0;
				if (inclAlivePlayers.Value)
				{
					storeCount.Value += GameManager.instance.GetAlivePlayersCount();
				}
				if (inclDeadPlayers.Value)
				{
					storeCount.Value += GameManager.instance.GetDeadPlayersCount();
				}
				if (inclAliveNPCs.Value)
				{
					storeCount.Value += GameManager.instance.GetAliveNPCsCount();
				}
				if (inclDeadNPCs.Value)
				{
					storeCount.Value += GameManager.instance.GetDeadNPCsCount();
				}
			}
			
			return TaskStatus.Success;
		}
		
		public override void OnReset()
		{
			inclAlivePlayers = true;
			inclDeadPlayers = true;
			inclAliveNPCs = true;
			inclDeadNPCs = true;
			storeCount = null;
		}
	}
}
