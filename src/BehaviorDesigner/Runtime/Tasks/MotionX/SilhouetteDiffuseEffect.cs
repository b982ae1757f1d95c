/*
 * Applies a silhouette diffuse outline to a target object through an ObjectShaderFX component,
 * adding that component if the object has none. The colors and width are assigned first, and the
 * effect is selected last.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Silhouette Diffuse effect")]
	[TaskCategory("MotionX.FX")]
	public class SilhouetteDiffuseEffect : Action {

		public SharedGameObject targetObject;

		public SharedColor mainColor = Color.white;
		public SharedColor outlineColor = Color.black;
		public SharedFloat outlineWidth = 0.006f;

		private ObjectShaderFX _objectFX;

		public override void OnStart() {

			// Get target object
			GameObject target = GetDefaultGameObject(targetObject.Value);

			// Get ObjectFX component or add one
			_objectFX = target.GetComponent<ObjectShaderFX>();
			if (_objectFX == null) {
				_objectFX = target.AddComponent<ObjectShaderFX>();
			}
			else {
				// An existing component is set to None here and is only switched to
				// SilhouetteDiffuse after the new colors and width have been assigned.
				_objectFX.effect = ObjectShaderFX.EffectHandler.None;
			}

			_objectFX.mainColor = mainColor.Value;
			_objectFX.outlineColor = outlineColor.Value;
			_objectFX.outlineWidth = outlineWidth.Value;
			_objectFX.effect = ObjectShaderFX.EffectHandler.SilhouetteDiffuse;
		}

		public override TaskStatus OnUpdate() {
			// Always succeeds, because all of the work happens in OnStart.
			return TaskStatus.Success;
		}

		public override void OnReset() {
			targetObject = null;
			mainColor = Color.white;
			outlineColor = Color.black;
			outlineWidth = 0.006f;
		}
	}
}
