/*
 * Asks the TriggerZone on the zone object whether it contains the source character. Both
 * components are resolved at start. The source falls back to the task's own object but the zone
 * does not, and a missing component on either side makes the check fail.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Is the character is a specific zone")]
	[TaskCategory("MotionX.Character")]
	public class IsInZone : Conditional
	{
		public SharedGameObject source;
		public SharedGameObject zone;
		private CharacterControl _source;
		private TriggerZone _zone;
		
		public override void OnStart()
		{
			_source = GetDefaultGameObject(source.Value).GetComponent<CharacterControl>();
			GameObject go = zone.Value;
			// Cleared first so that an empty zone leaves no component from an earlier run behind.
			_zone = null;

			if (go != null)
			{
			 	_zone = go.GetComponent<TriggerZone>();
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			if (_source == null)
			{
				return TaskStatus.Failure;
			}
			if (_zone == null)
			{
				return TaskStatus.Failure;
			}
			return _zone.IsCharacterInZone(_source) ? TaskStatus.Success : TaskStatus.Failure;
		}
		
		public override void OnReset()
		{
			source = null;
			zone = null;
		}
	}
}
