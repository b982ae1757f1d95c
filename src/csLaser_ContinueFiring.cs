/*
 * A laser that, while LaserFireLoop is set (csLaserFireController sets it from its key), casts its
 * beam along its forward each frame and hits what the beam strikes through WeaponKitBase.
 */
using UnityEngine;

public class csLaser_ContinueFiring : WeaponKitBase
{
	[HideInInspector]
	public bool LaserFireLoop;

	public string[] TargetTag;
	public int Damage = 1;
	public float LaserLength = 100f;

	// Runs after the controller's Update, so the beam follows the flag in the frame it is set
	void LateUpdate()
	{
		if (!LaserFireLoop) return;

		RaycastHit hit;
		if (CheckRaycastHit(transform.position, transform.forward, LaserLength, out hit))
		{
			HitNoForce(hit.rigidbody, Damage, TargetTag);
		}
	}
}
