/*
 * A laser that, while isLaserFire is set (csLaserFireController sets it from its key), casts its
 * beam along its forward each frame; the beam reflects off what it strikes up to ReflectCount
 * times, and each leg hits what it strikes through WeaponKitBase.
 */
using UnityEngine;

public class csLaser_MirrorReflect : WeaponKitBase
{
	[HideInInspector]
	public bool isLaserFire;

	public string[] TargetTag;
	public int Damage = 1;
	public float LaserLength = 100f;
	public int ReflectCount = 3;

	// Runs after the controller's Update, so the beam follows the flag in the frame it is set
	void LateUpdate()
	{
		if (!isLaserFire) return;

		Vector3 start = transform.position;
		Vector3 direction = transform.forward;

		// The first leg plus one leg per reflection
		for (int i = 0; i <= ReflectCount; i++)
		{
			RaycastHit hit;
			if (!CheckRaycastHit(start, direction, LaserLength, out hit))
			{
				break;
			}

			HitNoForce(hit.rigidbody, Damage, TargetTag);

			start = hit.point;
			direction = Vector3.Reflect(direction, hit.normal);
		}
	}
}
