/*
 * Checks the take-down end to end in simulated time. It covers a behaviour tree task that walks
 * one character to another and kills it, and the rules under which that task refuses to start. It
 * also covers giving up when the guard runs out of range, an interaction component that can be
 * stopped midway, and dragging a dead body along with the collider changes that go with it. A
 * cutscene that copies its fields into its behaviour tree is tested too. Each test builds its
 * characters through the shared helpers, advances the Host clock, then asserts on character state.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject;
using BehaviorDesigner.Runtime.Tasks.MotionX;
using UnityEngine;
using Xunit;
using static InteractionAndMoveTests;

public class TakeDownTests : TestBase
{
    [Fact]
    public void TakeDownTaskWalksToTheGuardAndKillsItOnTouch()
    {
        // The attacker stands at the origin and the guard 4 m ahead along z, close enough for the
        // take-down to start.
        CharacterControl[] cc = Characters(Vector3.zero, new Vector3(0, 0, 4));
        BehaviorTree bt = GameBuilder.Tree(cc[0].gameObject, false, new TakeDown { target = cc[1].gameObject });
        // The tree is enabled explicitly and given 0.3 s, so the take-down is under way but not
        // finished when the next checks run.
        bt.EnableBehavior();
        Host.RunFor(0.3f);

        SharedGameObject stored = new SharedGameObject();
        // While the take-down is running, a separate GetTakeDownTarget tree succeeds and writes
        // the guard into the shared variable; the guard is still alive at this point.
        Assert.Equal(TaskStatus.Success, RunTree(cc[0].gameObject, new GetTakeDownTarget { storeValue = stored }));
        Assert.Same(cc[1].gameObject, stored.Value);
        Assert.True(cc[1].IsAlive());

        // The tree has up to 3 s to finish. Afterwards the guard is dead and ragdolled, and the
        // attacker has closed the 4 m gap to under 1 m. With no take-down left in progress,
        // GetTakeDownTarget now fails.
        Assert.True(Host.RunUntil(() => bt.ExecutionStatus == TaskStatus.Success, 3f));
        Assert.False(cc[1].IsAlive());
        Assert.True(cc[1].ragdolled);
        Assert.True(Vector3.Distance(cc[0].transform.position, cc[1].transform.position) < 1f);
        Assert.False(cc[0].IsTakingDown(true));
        Assert.Equal(TaskStatus.Failure, RunTree(cc[0].gameObject, new GetTakeDownTarget { storeValue = stored }));
    }

    [Theory]
    [InlineData("far")]
    [InlineData("not a victim")]
    [InlineData("dead")]
    [InlineData("no attacker")]
    [InlineData("blocked")]
    [InlineData("no target")]
    public void TakeDownTaskFailsWhenTheRulesForbidIt(string rule)
    {
        // Only the far case uses 5.5 m; every other case stands at 4.5 m, which must be in range
        // so that the named rule alone is what makes the task fail.
        CharacterControl[] cc = Characters(Vector3.zero, new Vector3(0, 0, rule == "far" ? 5.5f : 4.5f));
        cc[1].takeDownVictim = rule != "not a victim";
        cc[0].takeDownAttack = rule != "no attacker";
        cc[0].BlockOrders(rule == "blocked");
        if (rule == "dead")
        {
            cc[1].Die();
        }

        TakeDown task = new TakeDown { target = cc[1].gameObject };
        if (rule == "no target")
        {
            // The same task ran before with the guard as its target (orders blocked), and now its target is empty.
            cc[0].BlockOrders(true);
            RunTree(cc[0].gameObject, task);
            cc[0].BlockOrders(false);
            task.target.Value = null;
        }
        // Whatever rule is broken, the task fails at once. One more second shows the guard alive
        // unless it was killed beforehand, and the attacker still at the origin, so it never began
        // walking.
        Assert.Equal(TaskStatus.Failure, RunTree(cc[0].gameObject, task));
        Host.RunFor(1f);
        Assert.Equal(rule != "dead", cc[1].IsAlive());
        Assert.Equal(Vector3.zero, cc[0].transform.position);
    }

    [Fact]
    public void TakeDownGivesUpWhenTheGuardGetsOutOfRange()
    {
        CharacterControl[] cc = Characters(Vector3.zero, new Vector3(0, 0, 4));
        // At speed 8 heading for z = 30, the guard leaves range within the 0.5 s the attacker
        // gets, so the take-down is dropped, its target cleared and the guard left alive.
        cc[1].GetComponent<NavMeshAgent>().speed = 8f;
        cc[1].MoveTo(new Vector3(0, 0, 30));
        cc[0].TakeDown(cc[1]);
        Host.RunFor(0.5f);

        Assert.False(cc[0].IsTakingDown(true));
        Assert.Null(cc[0].GetTakeDownTarget());
        Assert.True(cc[1].IsAlive());
    }

    [Fact]
    public void TakeDownInteractionStaysBusyUntilStoppedAndStoppingSparesTheGuard()
    {
        CharacterControl[] cc = Characters(Vector3.zero, new Vector3(0, 0, 4.5f));
        // The interaction sits on the guard and is started with the attacker as the one who acts.
        TakeDownInteraction takeDown = cc[1].gameObject.AddComponent<TakeDownInteraction>();
        takeDown.Interact(cc[0].gameObject, cc[1].transform.position);
        Host.RunFor(0.3f);
        Assert.True(takeDown.IsBusy());
        Assert.True(cc[0].IsTakingDown(true));

        // After stopping, 0.1 s lets the attacker come to rest; its position must then stay the
        // same over the following second, showing it neither keeps taking down nor keeps moving.
        takeDown.StopInteraction();
        Host.RunFor(0.1f);
        Vector3 stopped = cc[0].transform.position;
        Host.RunFor(1f);

        Assert.False(cc[0].IsTakingDown(true));
        Assert.False(cc[0].IsMoving(true));
        Assert.Equal(stopped, cc[0].transform.position);
        Assert.True(cc[1].IsAlive());
    }

    [Fact]
    public void TestDragDragsTheBodyByItsHandUntilDeactivated()
    {
        // The guard is 3 m away and killed first, so TestDrag has a body to pull.
        CharacterControl[] cc = Characters(Vector3.zero, new Vector3(0, 0, 3));
        cc[1].Die();
        TestDrag test = cc[0].gameObject.AddComponent<TestDrag>();
        test.target = cc[1];
        test.activated = true;
        // The body's left hand is the limb expected to end up in the dragger's right hand; its
        // lower arm's rigidbody shows whether collisions are switched off while dragging.
        Transform limb = cc[1].GetComponent<Animator>().GetBoneTransform(HumanBodyBones.LeftHand);
        Rigidbody arm = cc[1].GetComponent<Animator>().GetBoneTransform(HumanBodyBones.LeftLowerArm).GetComponent<Rigidbody>();

        Assert.True(Host.RunUntil(() => cc[0].IsDragging(), 5f));
        Assert.True(cc[0].IsCrouched());
        Assert.False(arm.detectCollisions);
        Host.RunFor(1f);
        // Walking to (-3, 0, -3) must pull the hand along: it stays within 0.1 m of the dragger's
        // hand and ends below z = 2, nearer than the body's starting 3 m.
        cc[0].MoveTo(new Vector3(-3, 0, -3));
        Host.RunFor(2f);

        Transform hand = cc[0].GetComponent<Animator>().GetBoneTransform(HumanBodyBones.RightHand);
        Assert.True(Vector3.Distance(limb.position, hand.position) < 0.1f);
        Assert.True(limb.position.z < 2f);

        // Clearing the flag ends the drag: the dragger stands up, the arm collides again and the
        // hand's DragRigidbodyHelper is disabled.
        test.activated = false;
        Assert.True(Host.RunUntil(() => !cc[0].IsDragging() && !cc[0].IsCrouched(), 3f));
        Assert.True(arm.detectCollisions);
        Assert.False(limb.GetComponent<DragRigidbodyHelper>().enabled);
    }

    [Fact]
    public void DragSetsTheDraggersComplexCollidersAsideAndRestoresThem()
    {
        CharacterControl[] cc = new CharacterControl[2];
        // The scene is built inside Host.Build so ComplexColliders can set the private field on
        // the first character before it wakes.
        Host.Build(() =>
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            cc[0] = GameBuilder.Character("C0", Vector3.zero, true);
            cc[1] = GameBuilder.Character("C1", new Vector3(0, 0, 2), false);
            ComplexColliders(cc[0]);
        });
        Host.RunFor(0.1f);
        cc[1].Die();
        Collider hips = cc[0].transform.Find("Hips").GetComponent<Collider>();

        cc[0].Drag(cc[1]);
        Assert.True(Host.RunUntil(() => cc[0].IsDragging(), 5f));
        // While dragging, the dragger's hips collider is off; after StopDrag both the
        // complex-collider flag and that collider are back on.
        Assert.False(hips.enabled);
        cc[0].StopDrag();
        Assert.True(Host.RunUntil(() => !cc[0].IsDragging(), 3f));

        Assert.True(cc[0].complexCollidersEnabled);
        Assert.True(hips.enabled);
    }

    [Fact]
    public void TakeDownCutsceneFillsItsTreeVariables()
    {
        // These are the variable names the cutscene is expected to fill. The tree declares each
        // one empty beforehand, and the expected array below lists the objects in the same order.
        string[] objects = { "guard", "camera", "player", "marker", "zone" };
        string[] floats = { "guardClipLength", "playerClipLength", "guardClipBlend", "playerClipBlend" };
        TakeDownCutscene cutscene = null;
        CharacterControl player = null;
        Host.Build(() =>
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            player = GameBuilder.Character("Player", Vector3.zero, true);
            cutscene = new GameObject("Cutscene").AddComponent<TakeDownCutscene>();
            BehaviorTree bt = cutscene.gameObject.AddComponent<BehaviorTree>();
            foreach (string name in objects)
            {
                bt.SetVariable(name, new SharedGameObject());
            }
            foreach (string name in floats)
            {
                bt.SetVariable(name, new SharedFloat());
            }
            bt.SetVariable("guardClip", new SharedObject());
            bt.SetVariable("playerClip", new SharedObject());
            cutscene.guard = GameBuilder.Character("Guard", new Vector3(0, 0, 3), false).gameObject;
            new GameObject("takeDownMarker").transform.parent = cutscene.guard.transform;
            cutscene.camera = new GameObject("Camera").AddComponent<Camera>();
            cutscene.zone = new GameObject("Zone").AddComponent<TriggerZone>();
            cutscene.guardClip = new AnimationClip();
            cutscene.playerClip = new AnimationClip();
            cutscene.guardClipLength = 1.5f;
            cutscene.playerClipLength = 2f;
            cutscene.guardClipBlend = 0.2f;
            cutscene.playerClipBlend = 0.3f;
        });
        // One frame is enough for the cutscene to fill the tree. The player is never assigned to
        // the cutscene, so it finds the player character itself; the marker is the guard's child
        // named takeDownMarker.
        Host.Frame();

        BehaviorTree tree = cutscene.GetComponent<BehaviorTree>();
        GameObject[] expected = { cutscene.guard, cutscene.camera.gameObject, player.gameObject, cutscene.guard.transform.Find("takeDownMarker").gameObject, cutscene.zone.gameObject };
        for (int i = 0; i < objects.Length; i++)
        {
            Assert.Same(expected[i], ((SharedGameObject)tree.GetVariable(objects[i])).Value);
        }
        Assert.Equal(new[] { 1.5f, 2f, 0.2f, 0.3f }, System.Array.ConvertAll(floats, f => ((SharedFloat)tree.GetVariable(f)).Value));
        Assert.Same(cutscene.guardClip, ((SharedObject)tree.GetVariable("guardClip")).Value);
        Assert.Same(cutscene.playerClip, ((SharedObject)tree.GetVariable("playerClip")).Value);
    }
}
