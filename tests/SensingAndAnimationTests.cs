/*
 * Tests for the sensing tasks and the animation tasks on characters, and for how CharacterControl
 * drives its Animator, weapon grip and ragdoll. GuardAndPlayer stores a guard at the origin facing
 * +z and a player 6 m ahead in the two fields. Run builds a tree on a chosen owner, gives it one
 * frame and returns its status. Checks that need more time use Host.RunFor or Host.RunUntil
 * instead.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.MotionX;
using RootMotion;
using UnityEngine;
using Xunit;

public class SensingAndAnimationTests : TestBase
{
    /// <summary>
    /// Set by GuardAndPlayer, or by the grip test's own build. xUnit makes a new test-class
    /// instance for each test, so these fields do not carry over between tests.
    /// </summary>
    private CharacterControl guard;
    private CharacterControl player;

    // A guard at the origin facing +z and the player 6 m ahead of it, both in the registry.
    private void GuardAndPlayer()
    {
        Host.Build(() =>
        {
            // The GameManager comes first in the build so both characters can register with it.
            new GameObject("GameManager").AddComponent<GameManager>();
            guard = GameBuilder.Character("Guard", Vector3.zero, false);
            player = GameBuilder.Character("Player", new Vector3(0, 0, 6), true);
        });
        Host.Frame();
    }

    /// <summary>
    /// Only one frame runs, so a task still at work, such as standing back up, returns Running.
    /// </summary>
    private static TaskStatus Run(GameObject owner, params Task[] tasks)
    {
        BehaviorTree bt = GameBuilder.Tree(owner, false, tasks);
        bt.EnableBehavior();
        Host.Frame();
        return bt.ExecutionStatus;
    }

    private static AnimationClip Clip(string name, float length)
    {
        // The length is what the duration and override tests compare their timings against.
        return new AnimationClip { name = name, length = length };
    }

    private static SharedGameObject Seen()
    {
        SharedGameObject seen = new SharedGameObject();
        // Named so the sensing task can write the seen object into it.
        seen.Name = "seen";
        return seen;
    }

    [Fact]
    public void GuardSeesThePlayerAndStoresIt()
    {
        GuardAndPlayer();
        SharedGameObject seen = Seen();
        // The default CanSeeMultiple looks at alive players, so the guard finds the player 6 m
        // ahead.
        BehaviorTree bt = GameBuilder.Tree(guard.gameObject, false, new CanSeeMultiple { storeSeen = seen });
        bt.EnableBehavior();
        Host.Frame();
        Assert.Equal(TaskStatus.Success, bt.ExecutionStatus);
        Assert.Same(player.gameObject, seen.Value);
    }

    [Theory]
    [InlineData("clear", TaskStatus.Success)]
    [InlineData("dead", TaskStatus.Failure)]
    [InlineData("far", TaskStatus.Failure)]
    [InlineData("behind", TaskStatus.Failure)]
    [InlineData("wall", TaskStatus.Failure)]
    [InlineData("noCharacter", TaskStatus.Failure)]
    public void CanSeeNeedsALivingWatcherInRangeFacingTheTargetWithAClearLine(string situation, TaskStatus expected)
    {
        GuardAndPlayer();
        GameObject target = player.gameObject;
        switch (situation)
        {
            // Each case breaks one condition: the watcher is dead; viewDistance 5 is shorter than
            // the 6 m gap; the guard turns 180° away; a 2 × 1 × 0.2 box sits at z 3, 1.5 m up,
            // between them; or the target is a crate with no character on it.
            case "dead":
                guard.Die();
                break;
            case "far":
                guard.viewDistance = 5;
                break;
            case "behind":
                guard.transform.eulerAngles = new Vector3(0, 180, 0);
                break;
            case "wall":
                GameObject wall = new GameObject("Wall");
                wall.transform.position = new Vector3(0, 1.5f, 3);
                wall.AddComponent<BoxCollider>().size = new Vector3(2, 1, 0.2f);
                break;
            case "noCharacter":
                target = new GameObject("Crate");
                break;
        }
        Assert.Equal(expected, Run(guard.gameObject, new CanSee { target = target }));
    }

    [Fact]
    public void CanSeeMultipleLooksOnlyInTheGroupsItIsGiven()
    {
        GuardAndPlayer();
        CharacterControl other = null;
        Host.Build(() => other = GameBuilder.Character("Other", new Vector3(3, 0, 8), false));
        // Once the player is dead, the only living character other than the guard is the NPC at
        // (3, 0, 8). The default search finds nobody, the dead-players flag finds the player, and
        // the alive-NPC flag finds the other NPC.
        player.Die();
        Host.Frame();
        SharedGameObject dead = Seen(), npcs = Seen();
        Assert.Equal(TaskStatus.Failure, Run(guard.gameObject, new CanSeeMultiple()));
        Run(guard.gameObject, new CanSeeMultiple { checkAlivePlayers = false, checkDeadPlayers = true, storeSeen = dead });
        Run(guard.gameObject, new CanSeeMultiple { checkAlivePlayers = false, checkAliveNPCs = true, storeSeen = npcs });
        Assert.Same(player.gameObject, dead.Value);
        Assert.Same(other.gameObject, npcs.Value);
    }

    [Fact]
    public void IsWithDistanceComparesBothCharactersPositions()
    {
        GuardAndPlayer();
        // The characters are exactly 6 m apart, so a 6 m limit counts as within and 5.9 m does
        // not. A target that is not a character fails at any distance.
        Assert.Equal(TaskStatus.Success, Run(guard.gameObject, new IsWithDistance { target = player.gameObject, distance = 6 }));
        Assert.Equal(TaskStatus.Failure, Run(guard.gameObject, new IsWithDistance { target = player.gameObject, distance = 5.9f }));
        Assert.Equal(TaskStatus.Failure, Run(guard.gameObject, new IsWithDistance { target = new GameObject("Crate"), distance = 100 }));
    }

    [Fact]
    public void IsInZoneFollowsTheCharacterInAndOutOfTheTriggerZone()
    {
        GuardAndPlayer();
        GameObject zone = new GameObject("Zone");
        // The trigger box runs from x 8 to 12, y 0 to 2 and z -2 to 2, so (10, 0, 1) is inside. A
        // frame follows each move so the trigger events can arrive.
        zone.transform.position = new Vector3(10, 1, 0);
        BoxCollider box = zone.AddComponent<BoxCollider>();
        box.size = new Vector3(4, 2, 4);
        box.isTrigger = true;
        zone.AddComponent<TriggerZone>();
        Assert.Equal(TaskStatus.Failure, Run(player.gameObject, new IsInZone { zone = zone }));
        player.transform.position = new Vector3(10, 0, 1);
        Host.Frame();
        Assert.Equal(TaskStatus.Success, Run(player.gameObject, new IsInZone { zone = zone }));
        // The guard is not a TriggerZone, so testing it as a zone fails even though the player is
        // inside a real one.
        Assert.Equal(TaskStatus.Failure, Run(player.gameObject, new IsInZone { zone = guard.gameObject }));
        player.transform.position = new Vector3(0, 0, 6);
        Host.Frame();
        Assert.Equal(TaskStatus.Failure, Run(player.gameObject, new IsInZone { zone = zone }));
    }

    [Fact]
    public void IsCollidingWithFollowsTouchesAndTriggersABroadcasterPassesOn()
    {
        GuardAndPlayer();
        GameObject sensor = new GameObject("Sensor");
        sensor.transform.position = new Vector3(10, 1, 0);
        SphereCollider sphere = sensor.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sensor.AddComponent<TriggerEventBroadcaster>().target = guard.gameObject;
        // The player steps to 0.6 m from the guard (touching), to 3 m (apart), onto the sensor at
        // (10, 0, 0), whose contact reaches the guard through the broadcaster, and back to 6 m.
        Vector3[] steps = { new Vector3(0, 0, 0.6f), new Vector3(0, 0, 3), new Vector3(10, 0, 0), new Vector3(0, 0, 6) };
        TaskStatus[] expected = { TaskStatus.Success, TaskStatus.Failure, TaskStatus.Success, TaskStatus.Failure };
        for (int i = 0; i < steps.Length; i++)
        {
            player.transform.position = steps[i];
            Host.Frame();
            Assert.Equal(expected[i], Run(guard.gameObject, new IsCollidingWith { target = player.gameObject }));
        }
    }

    [Fact]
    public void SetStanceTaskCrouchesTheCharacterAndStandsItUp()
    {
        GuardAndPlayer();
        BehaviorTree crouch = GameBuilder.Tree(guard.gameObject, false, new SetStance { stanceToCrouch = true });
        crouch.EnableBehavior();
        // Crouching completes within half a second and sets the Animator's "crouch" bool. Standing
        // up is still Running after one frame and done after 0.2 s.
        Assert.True(Host.RunUntil(() => crouch.ExecutionStatus == TaskStatus.Success, 0.5f));
        Assert.True(guard.IsCrouched());
        Assert.True(guard.GetComponent<Animator>().GetBool("crouch"));
        Assert.Equal(TaskStatus.Running, Run(guard.gameObject, new SetStance { stanceToCrouch = false }));
        Host.RunFor(0.2f);
        Assert.False(guard.IsCrouched());
    }

    [Theory]
    [InlineData(0.5f, 0.5f)]
    [InlineData(-1f, 1.2f)]
    public void PlayCustomAnimationLastsTheGivenDurationOrTheClipsLength(float duration, float expected)
    {
        GuardAndPlayer();
        SharedObject clip = new SharedObject { Value = Clip("wave", 1.2f) };
        BehaviorTree bt = GameBuilder.Tree(guard.gameObject, false, new PlayCustomAnimation { animationClip = clip, duration = duration });
        bt.EnableBehavior();
        float start = Time.time;
        Assert.True(Host.RunUntil(() => bt.ExecutionStatus == TaskStatus.Success, 2f));
        Assert.InRange(Time.time - start, expected, expected + 0.1f);
        Animator animator = guard.GetComponent<Animator>();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Custom"));
        Assert.True(animator.GetBool("ExitCustom"));
    }

    [Fact]
    public void LoopedCustomAnimationPlaysUntilStopped()
    {
        GuardAndPlayer();
        SharedObject clip = new SharedObject { Value = Clip("sit", 0.5f) };
        // The looped task succeeds at once and the 0.5 s clip keeps going through 2 s.
        // StopCustomAnimation ends it and sets ExitCustom.
        Assert.Equal(TaskStatus.Success, Run(guard.gameObject, new PlayCustomAnimationLooped { animationClip = clip }));
        Host.RunFor(2f);
        Animator animator = guard.GetComponent<Animator>();
        Assert.True(guard.IsPlayingCustomAnimation());
        Assert.False(animator.GetBool("ExitCustom"));
        Assert.Equal(TaskStatus.Success, Run(guard.gameObject, new StopCustomAnimation()));
        Assert.False(guard.IsPlayingCustomAnimation());
        Assert.True(animator.GetBool("ExitCustom"));
    }

    [Fact]
    public void AnimationTasksFailWithoutACharacterOrClip()
    {
        GuardAndPlayer();
        GameObject crate = new GameObject("Crate");
        SharedObject clip = new SharedObject { Value = Clip("wave", 1f) };
        // The crate has no character, so all four tasks fail on it. On the guard,
        // OverrideAnimation still fails without a clip.
        Assert.Equal(TaskStatus.Failure, Run(crate, new PlayCustomAnimationLooped { animationClip = clip }));
        Assert.Equal(TaskStatus.Failure, Run(crate, new StopCustomAnimation()));
        Assert.Equal(TaskStatus.Failure, Run(crate, new SetAnimationSpeed()));
        Assert.Equal(TaskStatus.Failure, Run(crate, new OverrideAnimation { animationName = "die", animationClip = clip }));
        Assert.Equal(TaskStatus.Failure, Run(guard.gameObject, new OverrideAnimation { animationName = "die" }));
    }

    [Fact]
    public void OverriddenClipsGiveTheCharactersStatesTheirLength()
    {
        GuardAndPlayer();
        SharedObject clip = new SharedObject { Value = Clip("slump", 0.3f) };
        // With "die" overridden by a 0.3 s clip, the guard is not yet a ragdoll at 0.15 s but is
        // one by 0.35 s.
        Assert.Equal(TaskStatus.Success, Run(guard.gameObject, new OverrideAnimation { animationName = "die", animationClip = clip }));
        guard.DieWithAnimation();
        Host.RunFor(0.15f);
        Assert.False(guard.ragdolled);
        Host.RunFor(0.2f);
        Assert.True(guard.ragdolled);

        // A CharacterAnimations takeDown clip of 2.5 s makes the attack state that Attack starts
        // last 2.5 s.
        player.gameObject.AddComponent<CharacterAnimations>().takeDown = Clip("strike", 2.5f);
        Host.Frame();
        player.Attack(guard.gameObject);
        Assert.Equal(2.5f, player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length);
    }

    [Fact]
    public void SetAnimationSpeedTaskSetsTheAnimatorSpeed()
    {
        GuardAndPlayer();
        Assert.Equal(TaskStatus.Success, Run(guard.gameObject, new SetAnimationSpeed { speed = 0.4f }));
        Assert.Equal(0.4f, guard.GetComponent<Animator>().speed);
    }

    [Fact]
    public void MovingParameterFollowsTheWalkAndMoveModeIsPassedOn()
    {
        GuardAndPlayer();
        Animator animator = guard.GetComponent<Animator>();
        // The move mode goes straight to the Animator's MoveMode integer. "moving" turns true
        // during the walk to (-3, 0, 0) and false again on arrival, within 1 m of the target.
        guard.SetMoveMode(2);
        Assert.Equal(2, animator.GetInteger("MoveMode"));
        Assert.False(animator.GetBool("moving"));
        guard.MoveTo(new Vector3(-3, 0, 0));
        Host.RunFor(0.2f);
        Assert.True(animator.GetBool("moving"));
        Assert.True(Host.RunUntil(() => !animator.GetBool("moving"), 5f));
        Assert.True(Vector3.Distance(guard.transform.position, new Vector3(-3, 0, 0)) < 1f);
    }

    [Fact]
    public void HoldRifleTweekTurnsTheGripForEachStance()
    {
        Transform grip = null;
        HoldRifleTweek tweek = null;
        Host.Build(() =>
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            guard = GameBuilder.Character("Guard", Vector3.zero, false);
            GunWeapon rifle = GameBuilder.Gun(guard, "rifle", new[] { "Player" }, true);
            grip = new GameObject("Grip").transform;
            grip.parent = rifle.transform;
            grip.localEulerAngles = new Vector3(0, 10, 0);
            tweek = grip.gameObject.AddComponent<HoldRifleTweek>();
            tweek.tweekIdleNormal = true;
            tweek.idleNormalRotation = new Vector3(0, 30, 0);
            tweek.tweekIdleCrouch = true;
            tweek.idleCrouchRotation = new Vector3(0, 60, 0);
        });
        Host.RunFor(0.1f);
        // Before the rifle is selected, the grip keeps its own 10° yaw. Once it is selected, the
        // idle-normal tweak turns it to 30°, and crouching turns it to 60°.
        Assert.Equal(10f, grip.localEulerAngles.y, 2);
        guard.SelectWeapon("rifle");
        Assert.True(Host.RunUntil(() => guard.IsWeaponSelected("rifle"), 3f));
        Host.Frame();
        Assert.Equal(30f, grip.localEulerAngles.y, 2);
        guard.SetStance(CharacterControl.CharacterStance.Crouch);
        Host.RunFor(0.2f);
        Assert.Equal(60f, grip.localEulerAngles.y, 2);
        // With the crouch tweak switched off while still crouched, the grip returns to its own
        // 10°.
        tweek.tweekIdleCrouch = false;
        Host.Frame();
        Assert.Equal(10f, grip.localEulerAngles.y, 2);
    }
}
