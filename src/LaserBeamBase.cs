/*
 * A beam that a Projectile GunWeapon fires in place of a GunBullet. At its start it casts along
 * its forward and hits what it strikes through WeaponKitBase with the gun's tags and near damage,
 * then goes away after LifeTime. A LineRenderer on it, if any, shows the beam.
 */
using UnityEngine;

public class LaserBeamBase : WeaponKitBase
{
	public float LifeTime = 0.2f;
	public float LaserLength = 100f;

	[HideInInspector]
	public GunWeapon refGun;

	// GunWeapon sets refGun and the spread after Instantiate, so the beam is cast in Start
	void Start()
	{
		Vector3 end = transform.position + transform.forward * LaserLength;
		RaycastHit hit;
		if (CheckRaycastHit(transform.position, transform.forward, LaserLength, out hit))
		{
			end = hit.point;
			HitNoForce(hit.rigidbody, refGun.damageNear, refGun.TargetTag);
		}

		LineRenderer line = GetComponent<LineRenderer>();
		if (line)
		{
			line.positionCount = 2;
			line.SetPosition(0, transform.position);
			line.SetPosition(1, end);
		}

		Destroy(gameObject, LifeTime);
	}
}
