/*
 * Moves a projectile forward every physics step and resolves its hit in one of three ways: on a
 * collision, on entry into a character that has complex colliders disabled, or when its lifetime
 * runs out. Each way turns off its physics, deals damage from the owning GunWeapon according to
 * _BulletKind, shows HitEffect for half a second and destroys the bullet. The hitDone flag stops
 * FixedUpdate and OnCollisionEnter from resolving a hit twice.
 */
using UnityEngine;

public class GunBullet : WeaponKitBase {

     public float LifeTime;
     private float _Time;
     public Transform HitEffect;
     public float Speed;
     [HideInInspector]
     public GunWeapon refGun;     
     public WeaponKitBase.BulletKind _BulletKind;

    private bool hitDone;

    private Rigidbody _rb;
    
    public float RigidBodyHitForce = 100f;
    public float RigidBodyHitRadious = 100f;

    void Start () {        
        _rb = GetComponent<Rigidbody>();        
    }

    void FixedUpdate()
    {
        if (hitDone)
        {
            return;
        }
        // Subtracting the negated forward vector moves the bullet forward; at Speed 50 and a 0.02
        // s step it advances 1 unit per step.
        Vector3 nextPosition = transform.position - -transform.forward * Speed * Time.fixedDeltaTime;
        _rb.MovePosition(nextPosition);
        _Time += Time.fixedDeltaTime;
        // Expiry counts as a hit at the current position, but only Explosive bullets deal damage
        // here; the other kinds only show the effect.
        if (_Time > LifeTime)
        {
            hitDone = true;
            DisablePhysics();
            if (_BulletKind == BulletKind.Explosive)
            {
                HitExplosion(refGun.TargetTag, RigidBodyHitForce, RigidBodyHitRadious, transform.position, refGun.damageFar, refGun.damageNear);
            }
            Transform ins = Instantiate(HitEffect, transform.position, transform.rotation) as Transform;
            Destroy(ins.gameObject, 0.5f);
            Destroy(gameObject);            
        }
    }

    

    void OnCollisionEnter(Collision Col){
        if (hitDone)
        {
            return;
        }
        DisablePhysics();
        if (_BulletKind == BulletKind.Explosive)
        {
            HitExplosion(refGun.TargetTag,RigidBodyHitForce, RigidBodyHitRadious, transform.position, refGun.damageFar, refGun.damageNear);
        }
        if(_BulletKind == BulletKind.ExplosiveOnlyTarget){
            HitExplosionOnTarget(Col.collider,refGun.TargetTag ,RigidBodyHitForce, RigidBodyHitRadious, transform.position, refGun.damageNear);
        }
        if(_BulletKind == BulletKind.Normal){            
            // Normal bullets damage only objects that have a Rigidbody; other hits only spawn the
            // effect.
            if(Col.rigidbody){
                HitNoForce(Col.rigidbody ,refGun.damageNear,refGun.TargetTag);
            }
        }
        hitDone = true;
        // Destroy is deferred to the end of the frame, so the effect below still spawns at this
        // bullet's position.
        Destroy(gameObject);
        Transform ins = Instantiate(HitEffect, transform.position, transform.rotation) as Transform;
        Destroy(ins.gameObject, 0.5f);
    }

    void OnCharacterEnter(GameObject co)
    {
        var cc = co.GetComponent<CharacterControl>();
        // Only characters with complex colliders disabled are hit through this path; otherwise
        // nothing happens here.
        if (!cc.complexCollidersEnabled)
        {
            DisablePhysics();
            if (_BulletKind == BulletKind.Explosive)
            {
                HitExplosion(refGun.TargetTag, RigidBodyHitForce, RigidBodyHitRadious, transform.position, refGun.damageFar, refGun.damageNear);
            }
            if (_BulletKind == BulletKind.ExplosiveOnlyTarget)
            {
                HitExplosionOnTarget(co.GetComponent<Collider>(), refGun.TargetTag, RigidBodyHitForce, RigidBodyHitRadious, transform.position, refGun.damageNear);
            }
            if (_BulletKind == BulletKind.Normal)
            {
                HitNoForce(co.GetComponent<Rigidbody>(), refGun.damageNear, refGun.TargetTag);
            }
            Destroy(gameObject);
            Transform ins = Instantiate(HitEffect, transform.position, transform.rotation) as Transform;
            Destroy(ins.gameObject, 0.5f);
        }
    }
    

    /// <summary>
    /// Turns the collider off and makes the body kinematic, so no further contacts or forces act on
    /// the bullet before it is destroyed.
    /// </summary>
    private void DisablePhysics()
    {
        GetComponent<Collider>().enabled = false;
        _rb.isKinematic = true;
    }
}
