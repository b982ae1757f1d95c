/*
 * Covers interactions (walking to an object, composite lists, take-down and drag checks) and the
 * character movement and order tasks. Characters builds a scene and RunTree runs a tree to its
 * end; both are internal static so other test classes can use them. Mark tasks write their names
 * into the per-test log, and comparing that list shows the order in which interaction behaviours
 * ran.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.MotionX;
using UnityEngine;
using Xunit;

public class InteractionAndMoveTests : TestBase
{
    /// <summary>
    /// Filled by Mark tasks; it starts empty in each test because xUnit makes a new instance per
    /// test.
    /// </summary>
    private readonly List<string> log = new List<string>();

    // A task that writes its name into the test's log when the tree reaches it.
    private class Mark : Action
    {
        public List<string> log;
        public string name;

        public override TaskStatus OnUpdate()
        {
            // Every Mark built by a test shares the same list, so entries appear in the order the
            // trees ran.
            log.Add(name);
            return TaskStatus.Success;
        }
    }

    // A scene with a GameManager and the characters at the given places (the first is the player), a few frames on.
    internal static CharacterControl[] Characters(params Vector3[] places)
    {
        CharacterControl[] cc = new CharacterControl[places.Length];
        Host.Build(() =>
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            for (int i = 0; i < places.Length; i++)
            {
                // Only index 0 is built as the player.
                cc[i] = GameBuilder.Character("C" + i, places[i], i == 0);
            }
        });
        // A tenth of a second lets the new characters settle before the test acts.
        Host.RunFor(0.1f);
        return cc;
    }

    // Runs a new tree of the tasks on the object until it ends (five seconds at most) and gives its status.
    internal static TaskStatus RunTree(GameObject owner, params Task[] tasks)
    {
        BehaviorTree bt = GameBuilder.Tree(owner, false, tasks);
        bt.EnableBehavior();
        // If the tree is still running after five seconds, Running is what the caller gets back.
        Host.RunUntil(() => bt.ExecutionStatus != TaskStatus.Running, 5f);
        return bt.ExecutionStatus;
    }

    private BehaviorTree Marks(string name)
    {
        // Each Mark tree gets its own new object and is not started here; the interaction decides
        // when to run it.
        return GameBuilder.Tree(new GameObject(name), false, new Mark { log = log, name = name });
    }

    private static GameObject At(string name, Vector3 position)
    {
        GameObject g = new GameObject(name);
        g.transform.position = position;
        return g;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MoveToInteractionWalksToMarkerOrHitPointAndFacesTarget(bool marker)
    {
        CharacterControl player = Characters(Vector3.zero)[0];
        MoveToInteraction bench = At("Bench", new Vector3(4, 0, 4)).AddComponent<MoveToInteraction>();
        bench.turnToTarget = true;
        // With a marker the player walks to (4,0,2); without one it goes to the point passed to
        // StartInteraction, (2,0,4).
        bench.moveToMarker = marker ? At("Marker", new Vector3(4, 0, 2)).transform : null;
        bench.behaviorBefore = Marks("before");
        bench.behaviorDuring = Marks("during");
        bench.behaviorAfter = Marks("after");
        BehaviorTree bt = GameBuilder.Tree(player.gameObject, false,
            new StartInteraction { interaction = bench.gameObject, position = new SharedVector3 { Value = new Vector3(2, 0, 4) } },
            new Mark { log = log, name = "done" });
        bt.EnableBehavior();

        Host.RunFor(0.5f);
        Assert.True(bench.IsBusy());
        Assert.True(Host.RunUntil(() => bt.ExecutionStatus == TaskStatus.Success, 5f));

        // Facing the bench means looking along (0,0,2), which is +z, from the marker, or along
        // (2,0,0), which is +x, from the point.
        Vector3 end = marker ? new Vector3(4, 0, 2) : new Vector3(2, 0, 4);
        Assert.True(Vector3.Distance(player.transform.position, end) < 0.1f);
        Assert.True(Vector3.Angle(player.transform.forward, bench.transform.position - end) < 1f);
        // done comes last, so StartInteraction only succeeds after the whole interaction,
        // including its after behaviour.
        Assert.Equal(new[] { "before", "during", "after", "done" }, log);
        Assert.False(bench.IsBusy());
    }

    [Fact]
    public void StopInteractionTaskHaltsTheWalkAndSkipsTheAfterBehavior()
    {
        CharacterControl player = Characters(Vector3.zero)[0];
        MoveToInteraction door = At("Door", new Vector3(0, 0, 8)).AddComponent<MoveToInteraction>();
        door.behaviorAfter = Marks("after");
        GameBuilder.Tree(player.gameObject, false, new StartInteraction { interaction = door.gameObject, position = new SharedVector3 { Value = door.transform.position } }).EnableBehavior();
        Host.RunFor(0.5f);

        // Stopping from a tree on another object still ends the interaction the player started.
        GameBuilder.Tree(new GameObject("Stop"), false, new StopInteraction { interaction = door.gameObject }).EnableBehavior();
        Host.RunFor(1f);

        Assert.False(door.IsBusy());
        Assert.False(player.IsMoving(true));
        // Half a second of walking toward z 8 puts the player between 1 and 3, and the walk halts
        // there. The after behaviour never runs, so the log stays empty.
        Assert.InRange(player.transform.position.z, 1f, 3f);
        Assert.Empty(log);
    }

    [Theory]
    [InlineData(false, false, "0,1,2")]
    [InlineData(true, false, "0,1,2,0,1,2,0")]
    [InlineData(true, true, "0,1,2,1,0,1,2")]
    public void CompositeInteractionRunsItsListInSequenceLoopOrPingPong(bool loop, bool pingPong, string order)
    {
        CharacterControl player = Characters(Vector3.zero)[0];
        CompositeInteraction composite = new GameObject("Composite").AddComponent<CompositeInteraction>();
        composite.loop = loop;
        composite.pingPong = pingPong;
        composite.interactionList = new ObjectInteraction[3];
        for (int i = 0; i < 3; i++)
        {
            composite.interactionList[i] = new GameObject("Part" + i).AddComponent<ObjectInteraction>();
            composite.interactionList[i].behaviorBefore = Marks(i.ToString());
        }
        composite.Interact(player.gameObject, Vector3.zero);

        // Runs until seven entries exist, or until a non-looping list has finished.
        Host.RunUntil(() => log.Count >= 7 || !composite.IsBusy(), 5f);
        composite.StopInteraction();

        Assert.Equal(order, string.Join(",", log.GetRange(0, System.Math.Min(7, log.Count))));

        // Empty slots finish at once: a loop over them still runs frame by frame until stopped.
        composite.interactionList = new ObjectInteraction[3];
        composite.Interact(player.gameObject, Vector3.zero);
        Host.RunFor(0.5f);
        Assert.Equal(loop, composite.IsBusy());
        composite.StopInteraction();
    }

    [Fact]
    public void TakeDownIsOfferedOnTheLivingAndDragOnTheDead()
    {
        CharacterControl[] cc = Characters(Vector3.zero, new Vector3(0, 0, 2));
        TakeDownInteraction takeDown = cc[1].gameObject.AddComponent<TakeDownInteraction>();
        DragInteraction drag = cc[1].gameObject.AddComponent<DragInteraction>();

        // Take-down is only offered on a living character, and drag only on a dead one.
        Assert.True(takeDown.Check(cc[0].gameObject, Vector3.zero));
        Assert.False(drag.Check(cc[0].gameObject, Vector3.zero));

        cc[1].Die();
        Assert.False(takeDown.Check(cc[0].gameObject, Vector3.zero));
        Assert.True(drag.Check(cc[0].gameObject, Vector3.zero));
        // Drag is refused when the actor is an object with no character.
        Assert.False(drag.Check(new GameObject("NoCharacter"), Vector3.zero));
    }

    [Fact]
    public void MoveToTaskWalksTheCharacterAndWaitsForArrival()
    {
        CharacterControl walker = Characters(Vector3.zero)[0];
        // The Mark after MoveTo only runs once the walker arrives, so it must not appear at 0.5 s.
        BehaviorTree bt = GameBuilder.Tree(walker.gameObject, false, new MoveTo { moveTo = At("Flag", new Vector3(5, 0, 0)) }, new Mark { log = log, name = "arrived" });
        bt.EnableBehavior();

        Host.RunFor(0.5f);
        Assert.True(walker.IsMoving(false));
        Assert.Empty(log);
        Assert.True(Host.RunUntil(() => bt.ExecutionStatus == TaskStatus.Success, 3f));
        Assert.True(Vector3.Distance(walker.transform.position, new Vector3(5, 0, 0)) < 0.1f);
        Assert.False(walker.IsMoving(true));
    }

    [Fact]
    public void BlockOrdersTaskCancelsTheWalkAndRefusesNewOrders()
    {
        CharacterControl walker = Characters(Vector3.zero)[0];
        walker.MoveTo(new Vector3(0, 0, 8));
        Host.RunFor(0.5f);
        // cancelCurrent stops the walk already under way, between z 1 and 3.
        GameBuilder.Tree(walker.gameObject, false, new BlockOrders { cancelCurrent = true }).EnableBehavior();
        Host.RunFor(0.2f);
        Vector3 stopped = walker.transform.position;

        // Both orders are ignored: the walker stays put and still faces +z.
        walker.MoveTo(new Vector3(8, 0, 0));
        walker.TurnTo(new Vector3(-8, 0, 0));
        Host.RunFor(0.5f);

        Assert.True(walker.IsBlockingOrders());
        Assert.InRange(stopped.z, 1f, 3f);
        Assert.Equal(stopped, walker.transform.position);
        Assert.True(Vector3.Angle(walker.transform.forward, Vector3.forward) < 1f);
    }

    [Fact]
    public void OrderCancelTaskStopsTheWalkAndWaitsUntilNoOrdersRemain()
    {
        CharacterControl walker = Characters(Vector3.zero)[0];
        walker.MoveTo(new Vector3(0, 0, 8));
        Host.RunFor(0.5f);
        // OrderCancel succeeds and stops the walk, but unlike BlockOrders it leaves the character
        // free: a new MoveTo makes it walk again.
        Assert.Equal(TaskStatus.Success, RunTree(walker.gameObject, new OrderCancel()));
        Vector3 stopped = walker.transform.position;
        Host.RunFor(0.5f);

        Assert.False(walker.HasActiveOrders(true));
        Assert.Equal(stopped, walker.transform.position);
        Assert.True(stopped.z < 3f);
        walker.MoveTo(new Vector3(0, 0, 8));
        Host.RunFor(0.5f);
        Assert.True(walker.transform.position.z > stopped.z);
    }

    [Fact]
    public void IsMovingAndIsIdleTasksFollowTheWalk()
    {
        CharacterControl walker = Characters(Vector3.zero)[0];
        // IsMoving and IsIdle are conditions that end in one update with Success or Failure.
        Assert.Equal(TaskStatus.Failure, RunTree(walker.gameObject, new IsMoving()));
        Assert.Equal(TaskStatus.Success, RunTree(walker.gameObject, new IsIdle()));
        walker.MoveTo(new Vector3(0, 0, 8));
        Assert.Equal(TaskStatus.Success, RunTree(walker.gameObject, new IsMoving()));
        Assert.Equal(TaskStatus.Failure, RunTree(walker.gameObject, new IsIdle()));
    }

    [Fact]
    public void TurnToTaskFacesTheObjectOrElseThePosition()
    {
        CharacterControl[] cc = Characters(Vector3.zero, new Vector3(6, 0, 0));
        // When both are set, the object wins: the character faces east (+x) even though the
        // position lies to the west.
        GameBuilder.Tree(cc[0].gameObject, false, new TurnTo { turnToObject = At("East", new Vector3(5, 0, 0)), turnToPos = new SharedVector3 { Value = new Vector3(-5, 0, 0) } }).EnableBehavior();
        // With no object, the second character at (6,0,0) turns toward (6,0,5), which is +z.
        GameBuilder.Tree(cc[1].gameObject, false, new TurnTo { turnToPos = new SharedVector3 { Value = new Vector3(6, 0, 5) } }).EnableBehavior();
        // One frame is enough, so both turns finish at once.
        Host.Frame();

        Assert.True(Vector3.Angle(cc[0].transform.forward, Vector3.right) < 1f);
        Assert.True(Vector3.Angle(cc[1].transform.forward, Vector3.forward) < 1f);
    }

    [Fact]
    public void MoveNoNavigationTaskGlidesToThePoseWithNavigationOffThenRestoresIt()
    {
        CharacterControl walker = Characters(Vector3.zero)[0];
        GameObject spot = At("Spot", new Vector3(2, 0, 0));
        spot.transform.eulerAngles = new Vector3(0, 90, 0);
        // The spot's yaw of 90 is the heading the walker must end with, facing +x.
        BehaviorTree bt = GameBuilder.Tree(walker.gameObject, false, new MoveNoNavigation { destination = spot, duration = 1f });
        bt.EnableBehavior();

        // Halfway through the one-second glide, x is near 1. Navigation is off during the glide
        // and on again after it.
        Host.RunFor(0.5f);
        Assert.InRange(walker.transform.position.x, 0.8f, 1.2f);
        Assert.False(walker.GetComponent<NavMeshAgent>().enabled);
        Assert.Equal(TaskStatus.Running, bt.ExecutionStatus);
        Host.RunFor(0.6f);

        Assert.Equal(TaskStatus.Success, bt.ExecutionStatus);
        Assert.True(Vector3.Distance(walker.transform.position, spot.transform.position) < 0.01f);
        Assert.True(Vector3.Angle(walker.transform.forward, Vector3.right) < 1f);
        Assert.True(walker.GetComponent<NavMeshAgent>().enabled);
    }

    [Fact]
    public void MoveNoNavigationToAPointKeepsTheHeading()
    {
        CharacterControl walker = Characters(Vector3.zero)[0];
        // Moving to a bare point leaves the 45° heading unchanged.
        walker.transform.eulerAngles = new Vector3(0, 45, 0);
        walker.MoveNoNavigation(new Vector3(0, 0, 3), 0.5f);
        Host.RunFor(0.7f);

        Assert.True(Vector3.Distance(walker.transform.position, new Vector3(0, 0, 3)) < 0.01f);
        Assert.True(Mathf.Abs(walker.transform.eulerAngles.y - 45f) < 0.5f);
    }

    [Fact]
    public void EnableNavigationTaskTurnsWalkingOffAndOn()
    {
        CharacterControl walker = Characters(Vector3.zero)[0];
        // With navigation off, a MoveTo leaves the walker at the origin.
        GameBuilder.Tree(walker.gameObject, false, new EnableNavigation { enableNavigation = false }).EnableBehavior();
        Host.Frame();
        walker.MoveTo(new Vector3(3, 0, 0));
        Host.RunFor(0.5f);
        Assert.Equal(Vector3.zero, walker.transform.position);

        // The task's default setting turns navigation back on, so the next walk moves more than 1
        // m in half a second.
        GameBuilder.Tree(walker.gameObject, false, new EnableNavigation()).EnableBehavior();
        Host.Frame();
        walker.MoveTo(new Vector3(3, 0, 0));
        Host.RunFor(0.5f);
        Assert.True(walker.transform.position.x > 1f);
    }

    [Fact]
    public void CharacterTasksFailWithoutACharacter()
    {
        // Run on an object with no character, each of these tasks ends in Failure.
        foreach (Task task in new Task[] { new IsMoving(), new IsIdle(), new EnableNavigation(), new BlockOrders(), new OrderCancel() })
        {
            Assert.Equal(TaskStatus.Failure, RunTree(new GameObject("NoCharacter"), task));
        }
    }
}
