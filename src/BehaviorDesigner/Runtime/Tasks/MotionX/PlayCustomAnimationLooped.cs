/*
 * Starts a looped custom animation on a character with a crossfade when the task begins, and does
 * not wait for it. The update succeeds whenever a CharacterControl was found and fails otherwise.
 * A missing clip is only logged, so the task can still succeed without starting anything.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskCategory("MotionX.Character")]
	[TaskDescription("Play a LOOPED custom animation for character")]
	public class PlayCustomAnimationLooped : Action
	{
		public SharedGameObject character;
		public SharedObject animationClip;
		public SharedFloat crossFadeTime = 0.5f;
		
		private CharacterControl cc;
		private bool animComplete;
		
		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			
			animComplete = true;
			
			if (cc != null)
			{
			
				var clip = animationClip.Value as AnimationClip;
				
				if (animationClip.Value != null)
				{
					cc.PlayCustomAnimationLooped(clip, crossFadeTime.Value);
				}
				else
				{
					Debug.LogError("MotionX.PlayCustomAnimation error: no AnimationClip!");
				}
			}
			else
			{
				Debug.LogError("MotionX.MoveTo error: character not found!");
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			// Success depends only on the lookup done in OnStart, not on whether a clip was
			// started.
			if (cc != null)
			{
				return TaskStatus.Success;
			}
			else
			{
				return TaskStatus.Failure;
			}
		}
		
		public override void OnReset()
		{
			character = null;
			animationClip = null;
			crossFadeTime.Value = 0.5f;
		}
	}
}
