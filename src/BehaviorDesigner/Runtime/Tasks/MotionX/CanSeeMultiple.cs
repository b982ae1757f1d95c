/*
 * Condition that asks the source's CharacterControl whether it sees any character from the
 * categories that the four flags turn on. It succeeds when one is returned and can write that
 * character's GameObject to a shared variable.
 */
using UnityEngine;
using B=BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskCategory("MotionX.Character")]
	[TaskDescription("Can a Character see another character from characters in scene")]
	public class CanSeeMultiple : Conditional {

		public SharedBool checkAlivePlayers = true;
		public SharedBool checkDeadPlayers = false;
		public SharedBool checkAliveNPCs = false;
		public SharedBool checkDeadNPCs = false;

		public SharedGameObject source;
		private CharacterControl _source;

		public SharedGameObject storeSeen;

		public override void OnStart()
		{
			_source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
		}

		public override TaskStatus OnUpdate()
		{
			if(_source == null)
			{
				return TaskStatus.Failure;
			}

			// With the default flags, only alive players are checked.
			CharacterControl seen = _source.CanSee(checkAlivePlayers.Value, checkDeadPlayers.Value, checkAliveNPCs.Value, checkDeadNPCs.Value);

			if (seen != null) 
			{
				// The seen object is stored only when storeSeen is bound to a shared variable; the
				// task still succeeds when it is not.
				if(storeSeen.IsShared)
				{
					storeSeen.Value = seen.gameObject;
				}
				return TaskStatus.Success;
			}

			// Nothing was seen, so storeSeen keeps whatever value it held before.
			return TaskStatus.Failure;
		}

		public override void OnReset()
		{
			source = null;
			checkAlivePlayers = true;
			checkDeadPlayers = false;
			checkAliveNPCs = false;
			checkDeadNPCs = false;
			storeSeen = null;
		}
	}
}
