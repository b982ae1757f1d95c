/*
 * Kills a character when the task starts, either through a given animation clip or with the plain
 * death routine. When waitForCompletion is set, the task keeps running until the character stops
 * playing its dying animation. The completion flag is prepared in OnStart and refreshed on each
 * update from the character.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskCategory("MotionX.Character")]
	[TaskDescription("Play a custom animation for character")]
	public class Die : Action
	{
		public SharedGameObject character;
		public SharedObject animationClip;
		public SharedFloat crossFadeTime = 0f;
		public SharedFloat duration = -1f;
		public SharedBool waitForCompletion = true;
		
		private CharacterControl cc;
		private bool animComplete;
		
		public override void OnStart()
		{
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();
			
			// Starts as complete, so a missing character or a false waitForCompletion leads to
			// Success on the first update.
			animComplete = true;
			
			if (cc != null)
			{
				if (waitForCompletion.Value)
				{
					animComplete = false;
				}
				
				var clip = animationClip.Value as AnimationClip;
				
				if (animationClip.Value != null)
				{
					// crossFadeTime and duration are passed through unchanged, including the
					// default duration of -1.
					cc.DieWithAnimation(clip, crossFadeTime.Value, duration.Value);
				}
				else
				{
					cc.Die();
					animComplete = true;
				}
			}
			else
			{
				Debug.LogError("MotionX.MoveTo error: character not found!");
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			if (waitForCompletion.Value && cc != null)
			{
				// This is polled every tick, and the task returns Running while
				// IsPlayingDyingAnimation reports true.
				animComplete = !cc.IsPlayingDyingAnimation();
			}
			return animComplete ? TaskStatus.Success : TaskStatus.Running;
		}
		
		public override void OnReset()
		{
			character = null;
			animationClip = null;
			crossFadeTime.Value = 0f;
			duration.Value = -1f;
			waitForCompletion.Value = true;
		}
	}
}
