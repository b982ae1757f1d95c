/*
 * Resolves the CharacterControl on the target object, or on the task's own object, once at start.
 * On each update it copies that component's GetPosition result into a shared Vector3. Without the
 * component it logs a warning and fails.
 */
using UnityEngine;
using System;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Stores the position of the Character. Returns Success.")]
	[TaskCategory("MotionX.Character")]
	public class GetCharacterPosition : Action
	{
		[Tooltip("The CharacterControl that the task operates on. If null the task GameObject is used.")]
		public SharedGameObject targetGameObject;
		[Tooltip("The position of the Transform")]
		[RequiredField]
		public SharedVector3 storeValue;

		private CharacterControl targetCC;
		
		public override void OnStart()
		{
			var go = GetDefaultGameObject(targetGameObject.Value);
			// This uses Unity's object truthiness, so an absent or destroyed object skips the
			// component lookup.
			if (go)
			{
				targetCC = go.GetComponent<CharacterControl>();
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			if (targetCC == null) 
			{
				Debug.LogWarning("No CharacterControl found!");
				return TaskStatus.Failure;
			}

			storeValue.Value = targetCC.GetPosition();

			return TaskStatus.Success;
		}
		
		public override void OnReset()
		{
			targetGameObject = null;
			storeValue = Vector3.zero;
		}
	}
}
