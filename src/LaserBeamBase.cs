/*
 * A beam that a Projectile GunWeapon fires in place of a GunBullet. At its start it casts along
 * its forward and hits what it strikes through WeaponKitBase with the gun's tags and near damage,
 * then goes away after LifeTime.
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
		RaycastHit hit;
		if (CheckRaycastHit(transform.position, transform.forward, LaserLength, out hit))
		{
			HitNoForce(hit.rigidbody, refGun.damageNear, refGun.TargetTag);
		}

		Destroy(gameObject, LifeTime);
	}
}
