/*
 * Moves a weapon's barrels: each barrel sits back along its local z by its RecoilValue, which the
 * weapon raises through WeaponKitBase.BarrelRecoil and which recovers to zero over time. While the
 * weapon set through WeaponKitBase.BarrelRotateSetWeapon is in use, the barrels spin.
 */
using UnityEngine;

public class WeaponBarrelFunction : MonoBehaviour
{
	// One per fire point or laser, in the same order as the barrels
	public float[] RecoilValue;
	public float RecoilForce = 0.05f;
	public float RecoilRecoverSpeed = 0.5f;

	public Transform[] Barrel;
	public float BarrelRotateSpeed = 720f;

	[HideInInspector]
	public WeaponBase refGun;

	private Vector3[] _BarrelPos;

	void Awake()
	{
		_BarrelPos = new Vector3[Barrel.Length];
		for (int i = 0; i < Barrel.Length; i++)
		{
			_BarrelPos[i] = Barrel[i].localPosition;
		}
	}

	// Runs after the weapons' Update, so the recoil they added this frame shows at once
	void LateUpdate()
	{
		bool spin = refGun && refGun.IsWeaponInUse();

		for (int i = 0; i < Barrel.Length; i++)
		{
			if (spin)
			{
				Barrel[i].Rotate(0f, 0f, BarrelRotateSpeed * Time.deltaTime);
			}
			Barrel[i].localPosition = _BarrelPos[i] - Barrel[i].localRotation * Vector3.forward * RecoilValue[i];
		}

		for (int i = 0; i < RecoilValue.Length; i++)
		{
			RecoilValue[i] = Mathf.MoveTowards(RecoilValue[i], 0f, RecoilRecoverSpeed * Time.deltaTime);
		}
	}
}
