/*
 * Each frame, sets every listed laser's firing flag from whether AttackKey is held, and while it
 * is held adds barrel recoil for each continuous laser.
 */
using UnityEngine;

public class csLaserFireController : WeaponKitBase {

	public csLaser_ContinueFiring[] ContinueLaser;
	public csLaser_MirrorReflect[] ReflectLaser;
    public KeyCode AttackKey = KeyCode.A;

    void Awake()
	{
    }
    // 키입력 
    void Update ()
	{
        if (ContinueLaser.Length > 0)
        {
            for(int i=0; i < ContinueLaser.Length; i++)
            {
                if (Input.GetKey(AttackKey))
                {
                    // Laser i adds recoil to RecoilValue[i] on every frame the key is held, so
                    // RecoilValue needs at least as many entries as ContinueLaser.
                    BarrelRecoil(i);
                    ContinueLaser[i].LaserFireLoop = true;
                }
                else
                {
                    ContinueLaser[i].LaserFireLoop = false;
                }
            }
        }

        if (ReflectLaser.Length > 0)
        {
            for (int i = 0; i < ReflectLaser.Length; i++)
            {
                if (Input.GetKey(AttackKey))
                {
                    ReflectLaser[i].isLaserFire = true;
                }
                else
                {
                    ReflectLaser[i].isLaserFire = false;
                }
            }
        }
	}
}
