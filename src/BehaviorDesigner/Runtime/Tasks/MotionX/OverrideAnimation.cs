/*
 * Replaces the clip a character uses for a named standard animation, doing all its work on update.
 * The character is looked up anew each time. A missing character or clip is logged and fails the
 * task; otherwise it succeeds after a single OverrideAnimation call.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Set a new animation clip for standard animation")]
	[TaskCategory("MotionX.Character")]
	public class OverrideAnimation : Action
	{
		public SharedGameObject character;
		public SharedString animationName;
		
		public SharedObject animationClip;
		
		private CharacterControl cc;
		
		public override void OnStart()
		{
		}
		
		public override TaskStatus OnUpdate()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			
			if (cc != null)
			{
				var clip = animationClip.Value as AnimationClip;
				
				if (animationClip.Value != null)
				{
					cc.OverrideAnimation(animationName.Value, clip);
				}
				else
				{
					Debug.LogError("MotionX.PlayCustomAnimation error: no AnimationClip!");
					return TaskStatus.Failure;
				}
			}
			else
			{
				Debug.LogError("MotionX.MoveTo error: character not found!");
				return TaskStatus.Failure;
			}
			return TaskStatus.Success;
		}
		
		public override void OnReset()
		{
			character = null;
			animationName = null;
			animationClip = null;
		}
	}
}
