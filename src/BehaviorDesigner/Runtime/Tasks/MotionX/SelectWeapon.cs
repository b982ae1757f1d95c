/*
 * Makes a character draw a weapon, chosen either by string ID or by index, and can wait until the
 * draw has finished. OnStart decides any failure up front and sets the flags that OnUpdate reads
 * on each tick.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.MotionX {
	[TaskDescription("Select (draw) character weapon")]
	[TaskCategory("MotionX.Character")]
	public class SelectWeapon : Action {

		public SharedGameObject character;
		public SharedInt weaponIndex;
		public SharedString weaponID;
		public SharedBool waitForCompletion = true;

		private CharacterControl cc;
		private bool animComplete = false;
		private bool failed = false;

		public override void OnStart() {
			cc = GetDefaultGameObject(character.Value).GetComponent<CharacterControl>();

			// Starts as done, so a task that does not wait succeeds on its first update.
			animComplete = true;
			failed = false;

			if (cc != null)
			{
				if (waitForCompletion.Value) {
					animComplete = false;
				}
				// A non-empty ID takes priority, and the index is used only when the ID is null or
				// empty. For example, ID "" with index 2 selects by index 2.
				if (string.IsNullOrEmpty(weaponID.Value))
				{
					if (cc.CanSelectWeapon(weaponIndex.Value))
					{
						cc.SelectWeapon(weaponIndex.Value);
					}
					else
					{
						failed = true;
					}
				}
				else
				{
					if (cc.CanSelectWeapon(weaponID.Value))
					{
						cc.SelectWeapon(weaponID.Value);
					}
					else
					{
						failed = true;
					}
				}
			}
			else {
				failed = true;
				Debug.LogError ("MotionX.SelectWeapon error: character not found!");
			}
		}

		public override TaskStatus OnUpdate() {
			// The failure flag is checked before the wait, so a refused selection fails even when
			// waitForCompletion is set.
			if (failed) {
				return TaskStatus.Failure;
			}
			if (waitForCompletion.Value && cc != null) {
				// While waiting, the task stays Running until the character reports the weapon as
				// selected.
				animComplete = cc.IsWeaponSelected();
			}
			return animComplete ? TaskStatus.Success : TaskStatus.Running;
		}

		public override void OnReset() {
			character = null;
			weaponIndex.Value = 0;
			weaponID.Value = string.Empty;
			waitForCompletion.Value = true;
		}
	}
}
