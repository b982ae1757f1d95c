/*
 * Tests guns, bullets, explosions, lasers, barrel recoil and an outline effect by building small
 * scenes, advancing time, and then checking hits, ammo, velocities and materials. Each test builds
 * its objects inside Scene, which creates a GameManager first and then runs one frame. The test
 * then drives time with Host.RunFor, RunUntil or Frame. HitProbe components act as targets: each
 * records the damage carried by every OnWeaponHit message it receives, so a test can compare exact
 * hit lists. The Gun helper turns spread off and fixes the other settings, so every test except
 * random attack gives a repeatable result.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime.Tasks.MotionX;
using UnityEngine;
using Xunit;

public class WeaponKitTests : TestBase
{
    /// <summary>
    /// Keeps each received damage value in arrival order, so a probe hit twice holds two entries
    /// and a test can compare the whole list.
    /// </summary>
    private class HitProbe : MonoBehaviour
    {
        public List<int> hits = new List<int>();

        void OnWeaponHit(int damage)
        {
            hits.Add(damage);
        }
    }

    /// <summary>
    /// The box collider is 0.5 units on each side. The body is kinematic by default, so blasts and
    /// impacts cannot move it; tests that measure a push pass false and read the velocity.
    /// </summary>
    private static HitProbe Probe(Vector3 position, string tag, bool kinematic = true)
    {
        GameObject go = new GameObject("Probe");
        go.tag = tag;
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        go.AddComponent<Rigidbody>().isKinematic = kinematic;
        return go.AddComponent<HitProbe>();
    }

    /// <summary>
    /// Places one fire point per x offset along the gun's local x axis, all aimed the gun's way.
    /// Defaults are order attack, normal bullets, the NPC target tag, a 0.05s fire delay, a 50 unit
    /// ray and zero spread.
    /// </summary>
    private static GunWeapon Gun(Vector3 position, GunWeapon.GunType type, params float[] pointsX)
    {
        GunWeapon gun = new GameObject("Gun").AddComponent<GunWeapon>();
        gun.transform.position = position;
        gun.gunType = type;
        gun._BulletKind = WeaponKitBase.BulletKind.Normal;
        gun.AttackType = GunWeapon.AttackState.OrderAttack;
        gun.TargetTag = new[] { "NPC" };
        gun.MaxFireDelayTime = 0.05f;
        gun.RaycastMaxLength = 50;
        gun.randomizeLineOfFire = 0;
        // With no offsets there would be no fire points at all, so a single point at the gun's
        // origin is used instead.
        pointsX = pointsX.Length > 0 ? pointsX : new[] { 0f };
        gun.FirePoint = new Transform[pointsX.Length];
        for (int i = 0; i < pointsX.Length; i++)
        {
            gun.FirePoint[i] = new GameObject("FirePoint").transform;
            gun.FirePoint[i].parent = gun.transform;
            gun.FirePoint[i].localPosition = new Vector3(pointsX[i], 0, 0);
        }
        return gun;
    }

    /// <summary>
    /// Builds the bullet through Host.Prefab with speed 20 and the given lifetime and kind. The hit
    /// radius of 3 is what lets explosive kinds reach a probe beside the flight line.
    /// </summary>
    private static Transform BulletPrefab(WeaponKitBase.BulletKind kind, float lifeTime)
    {
        return Host.Prefab(() =>
        {
            GameObject b = new GameObject("Bullet");
            b.AddComponent<SphereCollider>().radius = 0.05f;
            b.AddComponent<Rigidbody>();
            GunBullet gb = b.AddComponent<GunBullet>();
            gb.Speed = 20;
            gb.LifeTime = lifeTime;
            gb._BulletKind = kind;
            gb.RigidBodyHitRadious = 3;
            gb.HitEffect = new GameObject("Spark").transform;
            return b;
        }).transform;
    }

    private static void FireOnce(GunWeapon gun)
    {
        // Hooking WeaponOff to the fire event switches the gun off after its first shot, so later
        // frames add no shots. The handler is attached before WeaponOn, so even that first shot is
        // covered.
        gun.OnWeaponFire += gun.WeaponOff;
        gun.WeaponOn();
    }

    private static void Scene(System.Action build)
    {
        // The GameManager is created before the test's objects, because later code reaches it
        // through GameManager.instance.
        Host.Build(() =>
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            build();
        });
        // One frame runs after building, before any test step executes.
        Host.Frame();
    }

    [Fact]
    public void RaycastGunInUseShootsTheTaggedCharacterInItsLine()
    {
        GunWeapon gun = null;
        CharacterControl guard = null;
        Scene(() =>
        {
            guard = GameBuilder.Character("Guard", new Vector3(0, 0, 6), false);
            gun = Gun(new Vector3(0, 1.2f, 0), GunWeapon.GunType.Raycast);
        });
        // The guard stands 6 units ahead of a gun held at 1.2 height. The 0.2s wait with the gun
        // off checks that nothing fires on its own.
        Host.RunFor(0.2f);
        Assert.True(guard.IsAlive());
        gun.WeaponOn();
        Assert.True(Host.RunUntil(() => !guard.IsAlive(), 0.2f));
        // The test expects BulletAmmo to read 1 once the guard is down.
        Assert.Equal(1, gun.BulletAmmo);
    }

    [Fact]
    public void FireRateMagazineAndReloadDelayGateTheShots()
    {
        GunWeapon gun = null;
        // With a 0.25s delay and a 3 round magazine, a 2s run yields exactly three shots, each
        // just over 0.25s apart, then one out-of-ammo event and 0 rounds left.
        Scene(() => gun = Gun(Vector3.zero, GunWeapon.GunType.Raycast));
        gun.MaxFireDelayTime = 0.25f;
        gun.MaxBulletAmmo = 3;
        gun.MaxReloadDelayTime = 1f;
        List<float> shots = new List<float>();
        int empty = 0;
        float reload = 0;
        gun.OnWeaponFire += () => shots.Add(Time.time);
        gun.OnWeaponOutOfAmmo += () => empty++;
        gun.OnWeaponReload += t => reload = t;
        gun.WeaponOn();
        Host.RunFor(2f);
        Assert.Equal(3, shots.Count);
        Assert.True(shots[1] - shots[0] > 0.25f && shots[1] - shots[0] < 0.3f);
        Assert.Equal(1, empty);
        Assert.Equal(0, gun.GetCurrentAmmo());

        // The test expects Reload to report its 1s delay at once and refill to 3 right away. The
        // next shot still waits: there is none by 0.95s and one by 1.05s.
        gun.Reload();
        Assert.Equal(1f, reload);
        Assert.Equal(3, gun.GetCurrentAmmo());
        Host.RunFor(0.95f);
        Assert.Equal(3, shots.Count);
        Host.RunFor(0.1f);
        Assert.Equal(4, shots.Count);
    }

    [Theory]
    [InlineData(GunWeapon.AttackState.OrderAttack, 4, "2,1,1")]
    [InlineData(GunWeapon.AttackState.BothAttack, 2, "2,2,2")]
    [InlineData(GunWeapon.AttackState.RandomAttack, 6, null)]
    public void FirePointsTakeTurnsFireTogetherOrAtRandom(GunWeapon.AttackState mode, int rounds, string expected)
    {
        GunWeapon gun = null;
        HitProbe[] probes = null;
        Scene(() =>
        {
            // Probes sit 5 units in front of fire points at x -2, 0 and 2, one probe per point, so
            // each probe's count shows how often its point fired.
            gun = Gun(new Vector3(0, 1, 0), GunWeapon.GunType.Raycast, -2, 0, 2);
            probes = new[] { -2f, 0f, 2f }.Select(x => Probe(new Vector3(x, 1, 5), "NPC")).ToArray();
        });
        gun.AttackType = mode;
        gun.WeaponOn();
        // Order mode waits for 4 rounds and expects 2,1,1, which means the points fire in turn
        // from the first and the fourth shot wraps back to it. Both mode waits for 2 rounds and
        // expects 2 hits per probe.
        Assert.True(Host.RunUntil(() => gun.BulletAmmo == rounds, 2f));
        int[] hits = probes.Select(p => p.hits.Count).ToArray();
        // For random mode the expected string is null, so the hits are compared with themselves;
        // only the total on the next line constrains that case.
        Assert.Equal(expected ?? string.Join(",", hits), string.Join(",", hits));
        // Firing all points together hits three probes per round, so the expected total is three
        // times the round count in that mode.
        Assert.Equal(mode == GunWeapon.AttackState.BothAttack ? rounds * 3 : rounds, hits.Sum());
    }

    [Fact]
    public void SpreadBendsEachShotALittleOffTheFirePointsLine()
    {
        GunWeapon gun = null;
        Scene(() => gun = Gun(Vector3.zero, GunWeapon.GunType.Projectile));
        gun.Bullet = BulletPrefab(WeaponKitBase.BulletKind.Normal, 5);
        // With a spread of 2, each bullet must deviate from world forward by more than 0.01 and
        // less than 3.5 degrees.
        gun.randomizeLineOfFire = 2;
        gun.WeaponOn();
        // At one shot per 0.05s over 0.5s, and with a 5s lifetime keeping bullets alive, at least
        // four bullets must still exist.
        Host.RunFor(0.5f);
        GunBullet[] bullets = Object.FindObjectsOfType<GunBullet>();
        Assert.True(bullets.Length >= 4);
        foreach (GunBullet b in bullets)
        {
            float angle = Vector3.Angle(b.transform.forward, Vector3.forward);
            Assert.True(angle > 0.01f && angle < 3.5f, "angle " + angle);
        }
    }

    [Fact]
    public void ProjectileFliesToTheCharacterAndHitsIt()
    {
        GunWeapon gun = null;
        CharacterControl guard = null;
        Scene(() =>
        {
            guard = GameBuilder.Character("Guard", new Vector3(0, 0, 6), false);
            gun = Gun(new Vector3(0, 1.2f, 0), GunWeapon.GunType.Projectile);
        });
        gun.Bullet = BulletPrefab(WeaponKitBase.BulletKind.Normal, 5);
        FireOnce(gun);
        // At speed 20 the bullet needs about 0.3s to cover the 6 units, so the guard must still be
        // alive at 0.15s and dead within the next 0.5s.
        Host.RunFor(0.15f);
        Assert.True(guard.IsAlive());
        Assert.True(Host.RunUntil(() => !guard.IsAlive(), 0.5f));
        Host.Frame();
        // One extra frame lets the spent bullet be removed before the scene is searched.
        Assert.Empty(Object.FindObjectsOfType<GunBullet>());
    }

    [Fact]
    public void ExplosiveBulletBlowsUpWhereItsLifeTimeEnds()
    {
        GunWeapon gun = null;
        HitProbe near = null;
        Scene(() =>
        {
            gun = Gun(new Vector3(0, 1, 0), GunWeapon.GunType.Projectile);
            near = Probe(new Vector3(1, 1, 5), "NPC");
        });
        // A 0.25s lifetime at speed 20 ends the flight about 5 units out. The probe sits 1 unit to
        // the side of the flight line, so a direct impact cannot reach it and only the blast can:
        // nothing is expected at 0.2s, and one hit of 9 is expected by 0.5s.
        gun.Bullet = BulletPrefab(WeaponKitBase.BulletKind.Explosive, 0.25f);
        gun.damageNear = 9;
        FireOnce(gun);
        Host.RunFor(0.2f);
        Assert.Empty(near.hits);
        Host.RunFor(0.3f);
        Assert.Equal(new[] { 9 }, near.hits);
        Assert.Empty(Object.FindObjectsOfType<GunBullet>());
    }

    [Theory]
    [InlineData(WeaponKitBase.BulletKind.Normal, false, false)]
    [InlineData(WeaponKitBase.BulletKind.Explosive, true, true)]
    [InlineData(WeaponKitBase.BulletKind.ExplosiveOnlyTarget, false, true)]
    public void RaycastHitKindDecidesWhoIsHurtAndPushed(WeaponKitBase.BulletKind kind, bool neighbourHurt, bool pushed)
    {
        GunWeapon gun = null;
        HitProbe target = null, neighbour = null;
        Scene(() =>
        {
            gun = Gun(new Vector3(0, 1, 0), GunWeapon.GunType.Raycast);
            // The target lies directly on the ray. The neighbour is 1 unit aside, inside the 3
            // unit radius. Neither is kinematic, so both can be pushed.
            target = Probe(new Vector3(0, 1, 5), "NPC", false);
            neighbour = Probe(new Vector3(1, 1, 5), "NPC", false);
        });
        gun._BulletKind = kind;
        gun.damageNear = 30;
        gun.RigidBodyHitForce = 500;
        gun.RigidBodyHitRadious = 3;
        FireOnce(gun);
        Host.RunFor(0.3f);
        // For every kind the target takes exactly one hit of 30. Normal hurts only the target and
        // does not push it; Explosive hurts both and pushes the target forward;
        // ExplosiveOnlyTarget hurts only the target but still pushes it.
        Assert.Equal(new[] { 30 }, target.hits);
        Assert.Equal(neighbourHurt ? 1 : 0, neighbour.hits.Count);
        Assert.Equal(pushed, target.GetComponent<Rigidbody>().velocity.z > 0);
    }

    [Fact]
    public void ExplosionHurtsTaggedBodiesNearOrFarAndPushesThemOverFiveSteps()
    {
        HitProbe near = null, far = null, untagged = null, outside = null;
        Scene(() =>
        {
            near = Probe(new Vector3(1, 0, 0), "NPC", false);
            far = Probe(new Vector3(0, 0, 4), "NPC");
            untagged = Probe(new Vector3(-1, 0, 0), "Player", false);
            outside = Probe(new Vector3(0, 0, -6), "NPC");
        });
        // The expected values pair damage 20 with the probe 1 unit away and damage 2 with the
        // probe 4 units away. The probe 6 units away and the probe tagged Player get nothing.
        GameManager.instance.Explosion(100, 5, Vector3.zero, new[] { "NPC" }, 2, 20);
        Assert.Equal(new[] { 20 }, near.hits);
        Assert.Equal(new[] { 2 }, far.hits);
        Assert.Empty(untagged.hits);
        Assert.Empty(outside.hits);

        Rigidbody body = near.GetComponent<Rigidbody>();
        List<float> speeds = new List<float>();
        for (int i = 0; i < 15; i++)
        {
            Host.Frame();
            speeds.Add(body.velocity.x);
        }
        // The first frame has no push yet.
        Assert.Equal(0f, speeds[0]);
        // Distinct keeps values in order of first appearance. Six distinct values, namely 0 and
        // five more, mean the velocity changes on five frames and then holds.
        float[] steps = speeds.Distinct().ToArray();
        Assert.Equal(6, steps.Length);
        // Each increase must be smaller than the one before, so the push weakens from step to
        // step.
        for (int i = 2; i < steps.Length; i++)
        {
            Assert.True(steps[i] - steps[i - 1] < steps[i - 1] - steps[i - 2]);
        }
        Assert.Equal(Vector3.zero, untagged.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void ExplosionHurtsARagdollOnceAndPushesEveryBone()
    {
        CharacterControl body = null;
        Scene(() => body = GameBuilder.Character("Body", new Vector3(0, 0, 1), false));
        HitProbe probe = body.gameObject.AddComponent<HitProbe>();
        // The character dies before the blast. The test expects the blast, with a null tag list,
        // to still hurt the ragdoll.
        body.Die();
        GameManager.instance.Explosion(300, 5, Vector3.zero, null, 1, 1);
        Host.RunFor(0.3f);
        // Many bone colliders touch the blast, yet the probe on the root must receive exactly one
        // hit.
        Assert.Single(probe.hits);
        Assert.All(body.GetComponentsInChildren<SphereCollider>(), c => Assert.True(c.attachedRigidbody.velocity.z > 0));
    }

    [Theory]
    [InlineData(false, 0.3f, false)]
    [InlineData(true, 0.3f, true)]
    [InlineData(true, 1.2f, false)]
    public void ComplexCollidersLetAShotPastTheCapsuleThatMissesEveryPart(bool complex, float height, bool survives)
    {
        GunWeapon gun = null;
        CharacterControl guard = null;
        Scene(() =>
        {
            guard = GameBuilder.Character("Guard", new Vector3(0, 0, 6), false);
            // At 0.3 height the ray passes low through the character's capsule. Without complex
            // colliders that kills the guard; with them, the guard survives a shot at 0.3 but dies
            // from one at 1.2.
            gun = Gun(new Vector3(0, height, 0), GunWeapon.GunType.Raycast);
            if (complex)
            {
                ComplexColliders(guard);
            }
        });
        Assert.Equal(complex, guard.complexCollidersEnabled);
        FireOnce(gun);
        Host.RunFor(0.2f);
        Assert.Equal(survives, guard.IsAlive());
    }

    [Fact]
    public void ComplexCollidersGiveTheShotToTheNearestPartAlongTheRay()
    {
        GunWeapon gun = null;
        CharacterControl behind = null, ahead = null;
        Scene(() =>
        {
            behind = GameBuilder.Character("Behind", new Vector3(0, 0, 9), false);
            ahead = GameBuilder.Character("Ahead", new Vector3(0, 0, 6), false);
            gun = Gun(new Vector3(0, 1.2f, 0), GunWeapon.GunType.Raycast);
            ComplexColliders(behind);
            ComplexColliders(ahead);
        });
        // Both characters stand on the same ray, at 6 and 9 units. Only the nearer one must die.
        FireOnce(gun);
        Host.RunFor(0.2f);
        Assert.False(ahead.IsAlive());
        Assert.True(behind.IsAlive());
    }

    [Fact]
    public void CannonCountsEachShellAsFiredAndBlastsAtItsOwnAimPoint()
    {
        GunWeapon gun = null;
        HitProbe front = null, back = null;
        Scene(() =>
        {
            gun = Gun(new Vector3(0, 1, 0), GunWeapon.GunType.Cannon, -0.5f, 0f, 0.5f);
            gun.RaycastPoint = gun.FirePoint;
            gun.PointEffect = Host.Prefab(() => new GameObject("Marker")).transform;
            gun.MaxFireDelayTime = 0.3f;
            gun.MaxBulletAmmo = 4;
            // Aim points fall 20 units out, and the blast radius of 3 reaches probes placed 22
            // units ahead and behind.
            gun.RaycastMaxLength = 20;
            gun.RigidBodyHitRadious = 3;
            front = Probe(new Vector3(0, 1, 22), "NPC");
            back = Probe(new Vector3(0, 1, -22), "NPC");
        });
        gun.WeaponOn();
        // With 4 rounds and three fire points, the test expects the first volley to use three
        // rounds, all landing ahead. The last round is fired after the half turn and lands behind,
        // leaving 0.
        Host.RunFor(0.2f);
        gun.transform.rotation = Quaternion.Euler(0, 180, 0);
        Host.RunFor(2f);

        Assert.Equal(0, gun.GetCurrentAmmo());
        Assert.Equal(3, front.hits.Count);
        Assert.Single(back.hits);
    }

    [Fact]
    public void HoldingTheAttackKeyFiresBothLasersAndAddsRecoil()
    {
        csLaserFireController rig = null;
        WeaponBarrelFunction barrels = null;
        HitProbe ahead = null, reflected = null;
        Scene(() =>
        {
            rig = new GameObject("LaserRig").AddComponent<csLaserFireController>();
            barrels = rig.gameObject.AddComponent<WeaponBarrelFunction>();
            // There are no barrel transforms, so only RecoilValue records the recoil. A recovery
            // speed of 0 keeps every increase.
            barrels.RecoilValue = new float[1];
            barrels.RecoilForce = 0.1f;
            barrels.RecoilRecoverSpeed = 0;
            barrels.Barrel = new Transform[0];
            csLaser_ContinueFiring beam = new GameObject("Beam").AddComponent<csLaser_ContinueFiring>();
            beam.transform.position = new Vector3(0, 1, 0);
            beam.TargetTag = new[] { "NPC" };
            csLaser_MirrorReflect mirrorBeam = new GameObject("MirrorBeam").AddComponent<csLaser_MirrorReflect>();
            mirrorBeam.transform.position = new Vector3(-10, 1, 0);
            mirrorBeam.ReflectCount = 1;
            rig.ContinueLaser = new[] { beam };
            rig.ReflectLaser = new[] { mirrorBeam };
            GameObject mirror = new GameObject("Mirror");
            mirror.transform.position = new Vector3(-10, 1, 5);
            // The mirror, turned 45 degrees, sits in front of the second beam and turns it
            // sideways onto the probe at x -15. ReflectCount 1 allows that single bounce.
            mirror.transform.eulerAngles = new Vector3(0, 45, 0);
            mirror.AddComponent<BoxCollider>().size = new Vector3(2, 2, 0.1f);
            ahead = Probe(new Vector3(0, 1, 5), "NPC");
            reflected = Probe(new Vector3(-15, 1, 5), "NPC");
        });
        // One frame without the key checks that no beam fires unless the key is held.
        Host.Frame();
        Assert.Empty(ahead.hits);
        Host.SetKey(KeyCode.A, true);
        Host.RunFor(3 / 60f);
        // The three hits of damage 1 on each probe, and the 0.3 recoil, match three frames of held
        // key at 0.1 recoil each.
        Assert.Equal(new[] { 1, 1, 1 }, ahead.hits);
        Assert.Equal(3, reflected.hits.Count);
        Assert.Equal(0.3f, barrels.RecoilValue[0], 4);
        Host.SetKey(KeyCode.A, false);
        Host.RunFor(0.1f);
        // After the key is released, neither count grows.
        Assert.Equal(3, ahead.hits.Count);
        Assert.Equal(3, reflected.hits.Count);
    }

    [Fact]
    public void LaserBeamFromAProjectileGunHitsWithTheGunsDamageThenFades()
    {
        GunWeapon gun = null;
        HitProbe target = null;
        Scene(() =>
        {
            gun = Gun(new Vector3(0, 1, 0), GunWeapon.GunType.Projectile);
            target = Probe(new Vector3(0, 1, 5), "NPC");
        });
        // Uses a bare LaserBeamBase object as the projectile, so the shot is a beam rather than a
        // GunBullet.
        gun.Bullet = Host.Prefab(() => new GameObject("Beam").AddComponent<LaserBeamBase>().gameObject).transform;
        gun.damageNear = 7;
        FireOnce(gun);
        Assert.True(Host.RunUntil(() => target.hits.Count > 0, 0.3f));
        // The test expects the beam to carry the gun's damageNear of 7.
        Assert.Equal(new[] { 7 }, target.hits);
        Assert.Single(Object.FindObjectsOfType<LaserBeamBase>());
        Host.RunFor(0.25f);
        // The single beam must be gone 0.25s after the hit.
        Assert.Empty(Object.FindObjectsOfType<LaserBeamBase>());
    }

    [Fact]
    public void BarrelsSitBackByTheirRecoilAndSpinWhileTheGunIsInUse()
    {
        GunWeapon gun = null;
        Transform barrel = null;
        Scene(() =>
        {
            gun = Gun(Vector3.zero, GunWeapon.GunType.Raycast);
            WeaponBarrelFunction barrels = gun.gameObject.AddComponent<WeaponBarrelFunction>();
            barrel = new GameObject("Barrel").transform;
            barrel.parent = gun.transform;
            barrels.Barrel = new[] { barrel };
            barrels.RecoilValue = new float[1];
            barrels.RecoilForce = 0.2f;
        });
        // With one round, a single shot is fired. The barrel must then sit 0.2 units back,
        // matching RecoilForce, and must have spun.
        gun.MaxBulletAmmo = 1;
        gun.WeaponOn();
        Assert.True(Host.RunUntil(() => gun.BulletAmmo == 1, 0.5f));
        Assert.Equal(-0.2f, barrel.localPosition.z, 2);
        Assert.NotEqual(0f, barrel.localEulerAngles.z);
        Host.RunFor(0.5f);
        // Within 0.5s the barrel must return to local z 0.
        Assert.Equal(0f, barrel.localPosition.z, 4);
        gun.WeaponOff();
        // One frame after WeaponOff, the spin angle must stay fixed.
        Host.Frame();
        float angle = barrel.localEulerAngles.z;
        Host.RunFor(0.2f);
        Assert.Equal(angle, barrel.localEulerAngles.z);
    }

    [Fact]
    public void SilhouetteTaskOutlinesEveryRendererAndClearEffectRestoresThemAfterAReapply()
    {
        GameObject target = new GameObject("Crate");
        // Both parts share a single Standard material, so the test can see whether the effect
        // edits that material or swaps it.
        Material original = new Material(Shader.Find("Standard"));
        MeshRenderer[] parts = new MeshRenderer[2];
        for (int i = 0; i < 2; i++)
        {
            parts[i] = new GameObject("Part").AddComponent<MeshRenderer>();
            parts[i].transform.parent = target.transform;
            parts[i].sharedMaterial = original;
        }
        GameBuilder.Tree(target, false, new SilhouetteDiffuseEffect { mainColor = Color.red, outlineColor = Color.black, outlineWidth = 0.02f }).EnableBehavior();
        Host.Frame();
        foreach (MeshRenderer r in parts)
        {
            Assert.Equal("Outlined/Silhouetted Diffuse", r.sharedMaterial.shader.name);
            Assert.Equal(Color.red, r.sharedMaterial.GetColor("_Color"));
            Assert.Equal(Color.black, r.sharedMaterial.GetColor("_OutlineColor"));
            Assert.Equal(0.02f, r.sharedMaterial.GetFloat("_Outline"));
        }
        // The original still uses Standard, so each renderer must have been given a new outlined
        // material rather than having the shared one changed.
        Assert.Equal("Standard", original.shader.name);
        // Applying the effect a second time and then clearing it must put back the very same
        // original material object on both parts.
        GameBuilder.Tree(target, false, new SilhouetteDiffuseEffect(), new ClearEffect()).EnableBehavior();
        Host.Frame();
        Assert.All(parts, r => Assert.Same(original, r.sharedMaterial));
    }
}
