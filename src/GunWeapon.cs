/*
 * Drives one gun each frame: while the weapon is in use, fire-rate and reload timers gate each
 * shot, and ammo is counted as rounds spent. Projectile and Raycast guns fire at once through
 * GunFireTypeCheck and BulletFire, which choose the fire points, spawn the bullet or cast the ray,
 * and apply the hit. Cannon guns cast rays every frame to place aim markers. Each cannon shot then
 * runs the Fire coroutine, which waits longer for a farther hit and then explodes at the stored
 * hit point. Fire, reload and out-of-ammo events go through WeaponBase.
 */
using UnityEngine;
using HeavyDutyInspector;
using System.Collections;
using System.Collections.Generic;

public class GunWeapon : WeaponBase {
    /* Reload Event :  float */
    /* Fire Event : none */
    /* OutOfAmmo Event : none */

    
    [Header("Common Gun settings")]
    public GunType gunType;
    /// <summary>
    /// Minimum seconds between shots: FireDelay counts up from zero after each shot and must exceed
    /// this before the next one.
    /// </summary>
    public float MaxFireDelayTime = 0.5f;
    /// <summary>
    /// Reload sets ReloadDelay to this, and no shot can fire until ReloadDelay has counted down
    /// below zero.
    /// </summary>
    public float MaxReloadDelayTime = 2f;
    /// <summary>
    /// Magazine size; a shot is refused once BulletAmmo reaches it.
    /// </summary>
    public int MaxBulletAmmo = 30;

    /// <summary>
    /// Counters driven by Update and Reload; BulletAmmo counts rounds already spent, not rounds
    /// left.
    /// </summary>
    [HideInInspector]
    public float FireDelay;
    [HideInInspector]
    public float ReloadDelay;
    [HideInInspector]
    public int BulletAmmo;

    /// <summary>
    /// damageFar is used only by the Explosive hit path, while the Normal and ExplosiveOnlyTarget
    /// paths pass damageNear alone.
    /// </summary>
    public int damageFar = 1;
    public int damageNear = 10;

    public string[] TargetTag;
    public Transform[] FirePoint;
    /// <summary>
    /// These attributes show or hide each field in the inspector by the gunType enum value, so only
    /// the settings for that gun kind are shown.
    /// </summary>
    [HideConditional("gunType", new int[] { (int)GunType.Raycast, (int)GunType.Cannon })]
    public float RigidBodyHitForce;
    [HideConditional("gunType", new int[] { (int)GunType.Raycast, (int)GunType.Cannon })]
    public float RigidBodyHitRadious;
    [HideConditional("gunType", new int[] { (int)GunType.Raycast, (int)GunType.Cannon })]
    public GameObject HitEffect;
    [HideConditional("gunType", new int[] { (int)GunType.Raycast, (int)GunType.Cannon })]
    public GameObject FireSound;
    [HideConditional("gunType", new int[] { (int)GunType.Raycast, (int)GunType.Cannon })]
    public float RaycastMaxLength;

    /// <summary>
    /// Spread: each axis gets a random offset in ±randomizeLineOfFire / 50 added to the aim
    /// direction, so 2.0 gives up to ±0.04 per axis; 0 or less gives no spread.
    /// </summary>
    public float randomizeLineOfFire = 2.0f;

    [HideConditional("gunType", new int[] { (int)GunType.Projectile })]
    public Transform Bullet;
    [HideConditional("gunType", new int[] { (int)GunType.Projectile })]
    public AttackState AttackType;
    [HideConditional("gunType", new int[] { (int)GunType.Raycast })]
    public BulletKind _BulletKind = BulletKind.ExplosiveOnlyTarget;

    [Header("Cartridges & Muzzle (Optional)")]
    public bool hasCatridge;
    /// <summary>
    /// Indexed by the same fire-point index as FirePoint, so it needs at least as many entries when
    /// hasCatridge is set.
    /// </summary>
    public Transform[] CatridgeCasePoint;
    public Transform CatridgeCase;
    public bool hasMuzzle;
    public Transform Muzzle;

    [Header("Cannons Only")]
    public Transform[] RaycastPoint;
    /// <summary>
    /// Cannon aim targets, one per RaycastPoint and rebuilt by AttackPosSet; Fire reads them by
    /// fire-point index after its delay.
    /// </summary>
    Vector3[] AttackPos;
    public Transform PointEffect;
    /// <summary>
    /// Cannon marker objects, one per RaycastPoint, moved to each ray's hit point every frame.
    /// </summary>
    private Transform[] _PointEffect;
    private RaycastHit Hit;
    /// <summary>
    /// Distance of the last ray hit found by RaycastHitCheck; it keeps its old value on frames with
    /// no hit.
    /// </summary>
    private float RaycastHitLength;
    /// <summary>
    /// Next fire point for OrderAttack; it wraps back to zero after the last point.
    /// </summary>
    private int FirePointOrder = 0;


    // Use this for initialization
    void Awake () {
        // Only cannons need aim markers and a preset FireDelay; the barrel setup runs for every
        // gun type.
        if (gunType != GunType.Cannon)
        {
            base.BarrelRotateSetWeapon(this);
        }
        else
        {
            this.AwakeCannon();
        }                                             
	}
	
	// Update is called once per frame
	void Update () {
        if (gunType != GunType.Cannon)
        {
            // Both timers run all the time, so cooldown and reload also pass while the gun is not
            // in use.
            FireDelay += Time.deltaTime;
            ReloadDelay -= Time.deltaTime;
            if (IsWeaponInUse())
            {
                WeaponFire();
            }
        }
        else
        {
            this.UpdateCannon();
        }
        
	}

    public override void Reload()
    {
        // Ammo refills at once, but ReloadDelay keeps WeaponFire from shooting until the reload
        // time has passed.
        BulletAmmo = 0;
        ReloadDelay = MaxReloadDelayTime;
        NotifyWeaponReloadEvent(MaxReloadDelayTime);
        
    }

    public override float GetReloadTime()
    {
        return MaxReloadDelayTime;
    }

    public override int GetCurrentAmmo()
    {
        // Rounds left, worked out from rounds spent: with a magazine of 30 and BulletAmmo at 12,
        // this returns 18.
        return MaxBulletAmmo - BulletAmmo;
    }

    public override int GetMaxAmmo()
    {
        return MaxBulletAmmo;
    }

    public void WeaponFire()
    {
        // ReloadDelay starts at zero, so it is already negative after the first frame; FireDelay
        // is reset only when a shot is tried, even if GunFireTypeCheck then refuses it for lack of
        // ammo.
        if(ReloadDelay < 0 && FireDelay > MaxFireDelayTime)
        {
            FireDelay = 0;
            GunFireTypeCheck();
        }
    }

    void GunFireTypeCheck()
    {        
        // An empty magazine spends nothing and raises no event; a volley from every fire point in
        // BothAttack still uses only one round.
        if (BulletAmmo >= MaxBulletAmmo) return;

        if (AttackType == AttackState.BothAttack)
        {
            for (int x = 0; x < FirePoint.Length; x++)
            {
                BulletFire(x);
            }
            NotifyWeaponFireEvent();
        }

        else if (AttackType == AttackState.OrderAttack)
        {
            BulletFire(FirePointOrder);
            NotifyWeaponFireEvent();
            // Cycles the points in order: with 3 fire points the index goes 0→1 (0 ≤ 1), 1→2 (1 ≤
            // 1), then 2→0 because 2 > 1.
            if (FirePointOrder <= FirePoint.Length - 2)
            {
                FirePointOrder++;
            }
            else
            {
                FirePointOrder = 0;
            }
        }
        else if (AttackType == AttackState.RandomAttack)
        {
            // The int overload of Random.Range leaves out the upper bound, so the index is always
            // a valid FirePoint slot.
            int FireRandomPoint = Random.Range(0, FirePoint.Length);
            BulletFire(FireRandomPoint);
            NotifyWeaponFireEvent();
        }

        BulletAmmo++;
        if (BulletAmmo >= MaxBulletAmmo)
        {
            NotifyWeaponOutOfAmmoEvent();
        }
    }

    void BulletFire(int Point)
    {
        Vector3 randomizeLine = new Vector3(0, 0, 0);
        if (randomizeLineOfFire > 0f) {
            // Random.Range is given max before min, but the result still falls between the two
            // bounds.
            randomizeLine = new Vector3(Random.Range(randomizeLineOfFire, -randomizeLineOfFire), Random.Range(randomizeLineOfFire, -randomizeLineOfFire), Random.Range(randomizeLineOfFire, -randomizeLineOfFire)) / 50f;
        }
        if (gunType == GunType.Projectile)
        {
            Transform _Bullet = Instantiate(Bullet, FirePoint[Point].position, FirePoint[Point].rotation) as Transform;
            GunBullet gb = _Bullet.GetComponent<GunBullet>();
            // The spawned object gets a reference back to this gun if it has a GunBullet or a
            // LaserBeamBase component.
            if (gb) {
                gb.refGun = this;
            } else {
                LaserBeamBase lb = _Bullet.GetComponent<LaserBeamBase>();
                if (lb) {
                    lb.refGun = this;
                }
            }
            // Adding the spread to forward bends the bullet's heading a little off the fire
            // point's rotation.
            _Bullet.transform.forward += randomizeLine;
        }
        else if(gunType== GunType.Raycast)
        {
            if (FireSound)
            {
                GameObject Sound = Instantiate(FireSound, FirePoint[Point].position, Quaternion.identity) as GameObject;
                Destroy(Sound, 0.5f);
            }

            RaycastHit Hit;
            // The ray uses the same spread as projectiles, and its length is limited to
            // RaycastMaxLength.
            if (CheckRaycastHit(FirePoint[Point].position, FirePoint[Point].forward+randomizeLine, RaycastMaxLength, out Hit))
            {
                // Exactly one damage path runs, chosen by _BulletKind; a kind not listed here does
                // no damage but still shows the hit effect.
                if (_BulletKind == BulletKind.Normal)
                {                    
                    base.HitNoForce(Hit.rigidbody, damageNear, TargetTag);                                        
                }
                if (_BulletKind == BulletKind.Explosive)
                {
                    base.HitExplosion(TargetTag, RigidBodyHitForce, RigidBodyHitRadious, Hit.point, damageFar, damageNear);
                }
                if (_BulletKind == BulletKind.ExplosiveOnlyTarget)
                {
                    base.HitExplosionOnTarget(Hit.collider, TargetTag, RigidBodyHitForce, RigidBodyHitRadious, Hit.point, damageNear);
                }

                if (HitEffect)
                {
                    GameObject Exp = Instantiate(HitEffect, Hit.point, Quaternion.identity) as GameObject;
                    Destroy(Exp.gameObject, 0.5f);
                }                
            }
        }
        
        if (hasMuzzle)
        {
            Transform _Muzzle = Instantiate(Muzzle, FirePoint[Point].position, FirePoint[Point].rotation) as Transform;
            Destroy(_Muzzle.gameObject, 0.2f);
        }

        // Recoil runs for every shot, whether or not anything was hit.
        base.BarrelRecoil(Point);

        if (hasCatridge)
        {
            Transform CatridgeObject = Instantiate(CatridgeCase, CatridgeCasePoint[Point].position, CatridgeCasePoint[Point].rotation) as Transform;
            Destroy(CatridgeObject.gameObject, 4f);
        }
    }

    void AwakeCannon()
    {
        // Cannons always use the Explosive kind and ignore the value set in the inspector.
        _BulletKind = BulletKind.Explosive;
        // Starting FireDelay at the full cooldown lets the first cannon shot fire as soon as the
        // gun is used.
        FireDelay = MaxFireDelayTime;
        MakePointLaser();
        BarrelRotateSetWeapon(this);
    }

    public void MakePointLaser()
    {
        // Builds one marker per RaycastPoint; RaycastHitCheck and DestroyPointLaser depend on both
        // arrays having the same length.
        _PointEffect = new Transform[RaycastPoint.Length];

        for (int x = 0; x < RaycastPoint.Length; x++)
        {
            Transform ParticleObject = Instantiate(PointEffect, this.transform.position, Quaternion.identity) as Transform;
            _PointEffect[x] = ParticleObject;
        }
    }

    public void DestroyPointLaser()
    {
        for (int x = 0; x < _PointEffect.Length; x++)
        {
            // Markers that were already destroyed are skipped.
            if (_PointEffect[x])
            {
                Destroy(_PointEffect[x].gameObject);
            }
        }
    }

    void RaycastHitCheck()
    {
        for (int x = 0; x < RaycastPoint.Length; x++)
        {
            if (Physics.Raycast(RaycastPoint[x].position, RaycastPoint[x].forward, out Hit, RaycastMaxLength))
            {
                // A point whose ray hits nothing leaves its marker where it was.
                _PointEffect[x].transform.position = Hit.point;
                RaycastHitLength = Hit.distance;
            }
        }
    }

    void UpdateCannon()
    {
        FireDelay += Time.deltaTime;
        ReloadDelay -= Time.deltaTime;

        // Runs every frame, even when the gun is not in use, so markers keep following the aim.
        RaycastHitCheck();
        if (IsWeaponInUse())
        {
            if (ReloadDelay < 0 && FireDelay > MaxFireDelayTime)
            {
                FireDelay = 0;
                if (BulletAmmo < MaxBulletAmmo) NotifyWeaponFireEvent();

                for (int x = 0; x < FirePoint.Length; x++)
                {
                    // Rebuilds AttackPos with new random spread for each fire point, so each shell
                    // aims at a new point.
                    AttackPosSet();
                    // Skips fire points once the magazine is empty; each shell counts as it is
                    // fired.
                    if (BulletAmmo >= MaxBulletAmmo)
                    {
                        continue;
                    }                                        
                    // The blast delay grows with the distance to this shell's aim point: 40 units
                    // away gives 40 / 20 = 2 seconds before the explosion.
                    StartCoroutine(Fire(x, Vector3.Distance(RaycastPoint[x].position, AttackPos[x]) / 20));
                }
            }
        }
        
    }

    void AttackPosSet()
    {
        // A ray that hits nothing aims at the point RaycastMaxLength along it.
        AttackPos = new Vector3[RaycastPoint.Length];

        for (int x = 0; x < RaycastPoint.Length; x++)
        {
            Vector3 randomizeLine = new Vector3(0, 0, 0);
            if (randomizeLineOfFire > 0f)
            {
                randomizeLine = new Vector3(Random.Range(randomizeLineOfFire, -randomizeLineOfFire), Random.Range(randomizeLineOfFire, -randomizeLineOfFire), Random.Range(randomizeLineOfFire, -randomizeLineOfFire)) / 50f;
            }

            if (Physics.Raycast(RaycastPoint[x].position, RaycastPoint[x].forward+randomizeLine, out Hit, RaycastMaxLength))
            {
                AttackPos[x] = Hit.point;
            }
            else
            {
                AttackPos[x] = RaycastPoint[x].position + (RaycastPoint[x].forward + randomizeLine).normalized * RaycastMaxLength;
            }
        }
    }

    /// <summary>
    /// The muzzle, casing, sound and recoil happen at once; damage and the hit effect wait _Time
    /// seconds, so the shell seems to travel.
    /// </summary>
    public IEnumerator Fire(int FirePointOrder, float _Time)
    {
        if (FireSound)
        {
            GameObject Sound = Instantiate(FireSound, FirePoint[FirePointOrder].position, FirePoint[FirePointOrder].rotation) as GameObject;
            Destroy(Sound.gameObject, 2f);
        }

        if (hasMuzzle)
        {
            Transform _Muzzle = Instantiate(Muzzle, FirePoint[FirePointOrder].position, FirePoint[FirePointOrder].rotation) as Transform;
            Destroy(_Muzzle.gameObject, 0.2f);
        }

        if (hasCatridge)
        {
            Transform CatridgeObject = Instantiate(CatridgeCase, CatridgeCasePoint[FirePointOrder].position, CatridgeCasePoint[FirePointOrder].rotation) as Transform;
            Destroy(CatridgeObject.gameObject, 4f);
        }

        base.BarrelRecoil(FirePointOrder);

        // Ammo is counted as the shell is fired, so a later volley sees it.
        BulletAmmo++;
        if (BulletAmmo >= MaxBulletAmmo)
        {
            NotifyWeaponOutOfAmmoEvent();
        }

        // AttackPos may be rebuilt by a later volley during this wait, so the shell keeps its own
        // aim point.
        Vector3 attackPos = AttackPos[FirePointOrder];
        yield return new WaitForSeconds(_Time);

        if (_BulletKind == BulletKind.Explosive)
        {            
            base.HitExplosion(TargetTag, RigidBodyHitForce, RigidBodyHitRadious, attackPos, damageFar, damageNear);
        }
        // The hit effect spawns even when _BulletKind is not Explosive.
        if (HitEffect)
        {
            GameObject Exp = Instantiate(HitEffect, attackPos, Quaternion.identity) as GameObject;
            Destroy(Exp, 2f);
        }
    }

    public enum GunType
    {
        Raycast,
        Projectile,
        Cannon
    }

    public enum AttackState
    {
        BothAttack,
        OrderAttack,
        RandomAttack
    }
}
