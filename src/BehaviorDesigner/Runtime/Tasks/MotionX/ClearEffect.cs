/*
 * Sets the target object's shader effect to None when the task starts. The target falls back to
 * the task's own object, and the update succeeds whether or not an ObjectShaderFX component was
 * there.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX
{
	[TaskDescription("Clear any current effect")]
	[TaskCategory("MotionX.FX")]
	public class ClearEffect : Action
	{
		public SharedGameObject targetObject;
		private ObjectShaderFX _objectFX;
		
		public override void OnStart()
		{
			var go = GetDefaultGameObject(targetObject.Value);
			_objectFX = go.GetComponent<ObjectShaderFX>();
			if (_objectFX)
			{
				_objectFX.effect = ObjectShaderFX.EffectHandler.None;
			}
		}
		
		public override TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}
		
		public override void OnReset()
		{
			targetObject = null;
		}
	}
}
