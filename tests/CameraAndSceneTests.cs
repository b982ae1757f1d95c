/*
 * Exercises camera switching and fading, follow cameras, visibility and cover events, IK handles
 * and several small scene helpers, each driven frame by frame through Host. Cameras builds two
 * cameras and a CameraManager, and counts the manager's OnSwitchComplete events in completed.
 * Start and Run put task trees on the shared director object, and Guard builds a character,
 * optionally with extra setup. xUnit makes a new class instance for each test, so these fields
 * never carry over from one test to the next.
 */
using System.IO;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.MotionX;
using RootMotion;
using UnityEngine;
using Xunit;

public class CameraAndSceneTests : TestBase
{
    /// <summary>
    /// Never finishes: it returns Running on every update, so a tree built from it stays Running
    /// until something turns the tree off.
    /// </summary>
    private class Forever : Action
    {
        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Running;
        }
    }

    private Camera main, close;
    private CameraManager manager;
    private GameObject director;
    /// <summary>
    /// Only ever increases; tests compare it with zero or with a value saved earlier.
    /// </summary>
    private int completed;

    /// <summary>
    /// Main sits at (0,10,-10) with the MainCamera tag, so Camera.main can find it. Close sits at
    /// (5,2,0) turned 90° to face +x. With startOnClose false the manager starts with no camera and
    /// settles on main during the frame at the end.
    /// </summary>
    private void Cameras(bool startOnClose = false)
    {
        Host.Build(() =>
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            main = new GameObject("Main Camera").AddComponent<Camera>();
            main.gameObject.tag = "MainCamera";
            main.transform.position = new Vector3(0, 10, -10);
            close = new GameObject("Close").AddComponent<Camera>();
            close.transform.position = new Vector3(5, 2, 0);
            close.transform.eulerAngles = new Vector3(0, 90, 0);
            close.fieldOfView = 40;
            manager = new GameObject("CameraManager").AddComponent<CameraManager>();
            manager.currentCamera = startOnClose ? close : null;
        });
        manager.OnSwitchComplete += () => completed++;
        director = new GameObject("Director");
        Host.Frame();
    }

    /// <summary>
    /// The tree belongs to the director, not a character, and is started right away; the caller
    /// advances the frames.
    /// </summary>
    private BehaviorTree Start(params Task[] tasks)
    {
        BehaviorTree bt = GameBuilder.Tree(director, false, tasks);
        bt.EnableBehavior();
        return bt;
    }

    /// <summary>
    /// Advances exactly one frame, so it only suits tasks that end on their first update. A timed
    /// SwitchCamera would still report Running here.
    /// </summary>
    private TaskStatus Run(Task task)
    {
        BehaviorTree bt = Start(task);
        Host.Frame();
        return bt.ExecutionStatus;
    }

    /// <summary>
    /// The build callback runs inside the same Host.Build as the character, so anything it adds
    /// exists before the first frame.
    /// </summary>
    private CharacterControl Guard(System.Action<CharacterControl> build = null)
    {
        CharacterControl guard = null;
        Host.Build(() =>
        {
            guard = GameBuilder.Character("Guard", Vector3.zero, false);
            if (build != null)
            {
                build(guard);
            }
        });
        Host.Frame();
        return guard;
    }

    [Fact]
    public void SwitchCameraTaskTweensToTheTargetCamera()
    {
        Cameras();
        BehaviorTree bt = Start(new SwitchCamera { cameraTarget = close.gameObject, transitionTime = 1f });
        // Half of the one-second transition. The tween camera travels from main (x 0) toward close
        // (x 5), so x lands near 2.5, well inside 0.5–4.5.
        Host.RunFor(0.5f);
        Camera tween = manager.transform.GetChild(0).GetComponent<Camera>();
        Assert.Equal(TaskStatus.Running, bt.ExecutionStatus);
        Assert.InRange(tween.transform.position.x, 0.5f, 4.5f);
        // While the tween camera renders, both real cameras are off.
        Assert.False(main.enabled || close.enabled);
        // Another 0.6 s is enough to pass the one-second end time. After that the target is
        // current and enabled, the tween object is hidden, and the event has fired exactly once.
        Assert.True(Host.RunUntil(() => bt.ExecutionStatus == TaskStatus.Success, 0.6f));
        Assert.Same(close, manager.currentCamera);
        Assert.True(close.enabled);
        Assert.False(tween.gameObject.activeSelf);
        Assert.Equal(1, completed);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CameraManagerStartsOnTheScenesCameraAndDisablesTheRest(bool startOnClose)
    {
        Cameras(startOnClose);
        // Whichever camera the manager starts on is the only one left enabled.
        Assert.Same(startOnClose ? close : main, manager.currentCamera);
        Assert.Equal(!startOnClose, main.enabled);
        Assert.Equal(startOnClose, close.enabled);
    }

    [Fact]
    public void InstantSwitchesGoBackToThePreviousAndMainCameraAndKeepTheCurrentOneOn()
    {
        Cameras();
        // Without a transitionTime the switch completes within the single frame Run gives it.
        Run(new SwitchCamera { cameraTarget = close.gameObject });
        Assert.True(close.enabled && !main.enabled);
        // The previous camera is main, the one current before close.
        Run(new SwitchCamera { previousCamera = true });
        Assert.Same(main, manager.currentCamera);
        Assert.True(main.enabled && !close.enabled);
        int before = completed;
        // Switching to main while main is already current still raises OnSwitchComplete.
        Run(new SwitchCamera { mainCamera = true });
        Assert.Equal(before + 1, completed);
        Assert.True(main.enabled);
        Assert.Same(main, Camera.main);
        // The previous camera is still close, not main, because switching to the camera that was
        // already current left it unchanged.
        Run(new SwitchCamera { previousCamera = true });
        Assert.Same(close, manager.currentCamera);
    }

    [Fact]
    public void CancelSwitchCameraStopsTheTweenAndTurnsTheOldCameraBackOn()
    {
        Cameras();
        // waitForCompletion false lets this tree end while the tween keeps running, so a second
        // tree can cancel it.
        Start(new SwitchCamera { cameraTarget = close.gameObject, transitionTime = 1f, waitForCompletion = false });
        Host.RunFor(0.3f);
        Assert.Equal(TaskStatus.Success, Run(new CancelSwitchCamera()));
        Assert.False(manager.IsSwitching());
        // A full second more runs past the original end time, which proves the cancelled switch
        // never completes later. Main stays current and the event count stays 0.
        Host.RunFor(1f);
        Assert.Same(main, manager.currentCamera);
        Assert.True(main.enabled && !close.enabled);
        Assert.False(manager.transform.GetChild(0).gameObject.activeSelf);
        Assert.Equal(0, completed);
    }

    [Fact]
    public void FadeTasksRunForTheirTimeAndFadingFromAColourEndsClear()
    {
        Cameras();
        BehaviorTree fadeOut = Start(new FadeToColor { color = Color.red, transitionTime = 0.5f });
        // Halfway through the 0.5 s fade, so the overlay alpha should be about 0.5 (compared to
        // one decimal place).
        Host.RunFor(0.25f);
        GUITexture screen = manager.GetComponent<GUITexture>();
        Assert.True(manager.IsFading());
        Assert.Equal(0.5f, screen.color.a, 1);
        // Once faded, the overlay stays on and holds the red color.
        Assert.True(Host.RunUntil(() => fadeOut.ExecutionStatus == TaskStatus.Success, 0.35f));
        Assert.True(manager.IsFaded());
        Assert.True(screen.enabled);
        Assert.InRange(screen.color.r, 0.95f, 1f);
        // Fading from black ends with the overlay off and both the fading and faded states
        // cleared.
        BehaviorTree fadeIn = Start(new FadeFromColor { color = Color.black, transitionTime = 0.5f });
        Assert.True(Host.RunUntil(() => fadeIn.ExecutionStatus == TaskStatus.Success, 0.6f));
        Assert.False(screen.enabled || manager.IsFading() || manager.IsFaded());
    }

    [Fact]
    public void FollowCamKeepsItsOffsetAndSwapOrientationViewsFromTheOtherSide()
    {
        Transform target = new GameObject("Target").transform;
        FollowCam follow = new GameObject("Cam").AddComponent<FollowCam>();
        follow.target = target;
        follow.offset = new Vector3(1, 12, -10);
        CamSwapOrientation swap = follow.gameObject.AddComponent<CamSwapOrientation>();
        // The first frame runs with the target at the origin; the assertions follow the move to
        // (5,0,5).
        Host.Frame();
        target.position = new Vector3(5, 0, 5);
        Host.Frame();
        // Target (5,0,5) plus offset (1,12,-10) gives (6,12,-5).
        Assert.Equal(new Vector3(6, 12, -5), follow.transform.position);
        swap.SwapOrientation();
        Host.Frame();
        // Swapping negates the offset's x and z, to (-1,12,10). Added to the target that gives
        // (4,12,15), and the camera turns to yaw 180 so it views from the other side.
        Assert.Equal(new Vector3(4, 12, 15), follow.transform.position);
        Assert.Equal(180f, follow.transform.eulerAngles.y, 2);
        // Resetting brings back the original offset and yaw 0.
        swap.ResetOrientation();
        Host.Frame();
        Assert.Equal(new Vector3(6, 12, -5), follow.transform.position);
        Assert.Equal(0f, follow.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void VisibleByCameraEventsStartsItsTreesAsItComesIntoAndOutOfView()
    {
        Cameras();
        CharacterControl guard = Guard();
        GameObject sign = new GameObject("Sign");
        // The sign is in front of the main camera, which looks down +z from z -10.
        sign.transform.position = new Vector3(0, 1, 10);
        sign.AddComponent<MeshRenderer>();
        VisibleByCameraEvents events = sign.AddComponent<VisibleByCameraEvents>();
        events.character = guard;
        events.onBecameVisible = GameBuilder.Tree(sign, false);
        // The variable is declared up front, and the visible event fills it with the guard's
        // object; the cast below relies on it being a SharedGameObject.
        events.onBecameVisible.SetVariable("m.character", new SharedGameObject());
        events.onBecameInvisible = GameBuilder.Tree(sign, false);
        // Two frames at 60 fps are enough for the visibility change to start the tree.
        Host.RunFor(2 / 60f);
        Assert.Equal(TaskStatus.Success, events.onBecameVisible.ExecutionStatus);
        Assert.Same(guard.gameObject, ((SharedGameObject)events.onBecameVisible.GetVariable("m.character")).Value);
        Assert.Equal(TaskStatus.Inactive, events.onBecameInvisible.ExecutionStatus);
        // z -20 puts the sign behind the camera, so only the invisible tree should run.
        sign.transform.position = new Vector3(0, 1, -20);
        Host.RunFor(2 / 60f);
        Assert.Equal(TaskStatus.Success, events.onBecameInvisible.ExecutionStatus);
    }

    [Fact]
    public void CoverChecksStartTheUncoveredPartlyAndCoveredTrees()
    {
        Cameras();
        // The camera is lowered to about head height so that lines to the check points run almost
        // level.
        main.transform.position = new Vector3(0, 1.4f, -10);
        VisibleByCameraEvents events = null;
        Guard(g =>
        {
            GameObject body = g.transform.Find("Hips").gameObject;
            body.AddComponent<MeshRenderer>();
            events = body.AddComponent<VisibleByCameraEvents>();
            events.character = g;
            events.checkForCover = true;
            // Two check points, hips and head. Cover is partial when only some of the lines from
            // the camera to them are blocked.
            events.checkPoints = new[] { body, g.transform.Find("Hips/Spine/Chest/Neck/Head").gameObject };
            events.onUncovered = GameBuilder.Tree(body, false);
            events.onCoveredPartly = GameBuilder.Tree(body, false);
            events.onCovered = GameBuilder.Tree(body, false);
        });
        // With nothing in the way, the uncovered tree runs first.
        Host.Frame();
        Assert.Equal(TaskStatus.Success, events.onUncovered.ExecutionStatus);
        Assert.Equal(TaskStatus.Inactive, events.onCoveredPartly.ExecutionStatus);
        GameObject wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0, 0.6f, -3);
        BoxCollider box = wall.AddComponent<BoxCollider>();
        // The box spans heights 0 to 1.2 and x -1.5 to 1.5 at z -3, so it blocks some of the check
        // points' lines but not all of them.
        box.size = new Vector3(3, 1.2f, 0.2f);
        Host.RunFor(0.05f);
        Assert.Equal(TaskStatus.Success, events.onCoveredPartly.ExecutionStatus);
        Assert.Equal(TaskStatus.Inactive, events.onCovered.ExecutionStatus);
        // Height 4, centred at 0.6, now spans -1.4 to 2.6 and blocks every line from the main
        // camera.
        box.size = new Vector3(3, 4, 0.2f);
        Host.RunFor(0.05f);
        Assert.Equal(TaskStatus.Success, events.onCovered.ExecutionStatus);
        // The manager's camera at the side sees the guard past the wall, while the main camera still renders.
        events.onUncovered = GameBuilder.Tree(events.gameObject, false);
        // A fresh uncovered tree is needed because the first one has already ended in Success.
        // From close at (5,2,0), the line to the guard stays at z 0 and never reaches the wall at
        // z -3, so the checks follow the manager's current camera.
        manager.currentCamera = close;
        Host.RunFor(0.05f);
        Assert.Equal(TaskStatus.Success, events.onUncovered.ExecutionStatus);
    }

    [Fact]
    public void IkHandleManagerEasesTheHandToItselfAndLetsGoWhenDestroyed()
    {
        ikHandleManager grip = null;
        CharacterControl guard = Guard(g =>
        {
            // The grip's character is set during the build, so the grip claims the left hand
            // before the first frame.
            grip = new GameObject("Grip").AddComponent<ikHandleManager>();
            grip.transform.position = new Vector3(0.5f, 1.2f, 0.5f);
            grip.character = g;
        });
        ikHandle hand = guard.GetIkHandle(ikHandle.BodyPart.LeftHand);
        Assert.True(hand.HasControl());
        Host.RunFor(0.25f);
        // About halfway through the ease-in, the weight lies between 0.3 and 0.7; by 0.6 s it has
        // reached 1 and the hand sits on the grip.
        Assert.InRange(hand.GetPositionWeight(), 0.3f, 0.7f);
        Host.RunFor(0.35f);
        Assert.Equal(1f, hand.GetPositionWeight());
        Assert.Equal(grip.transform.position, hand.GetBodyPartTransform().position);
        // Destroying the grip has to hand the left hand back: the handle can be taken again and
        // its weight is 0.
        Object.Destroy(grip.gameObject);
        Host.Frame();
        hand = guard.GetIkHandle(ikHandle.BodyPart.LeftHand);
        Assert.True(hand.CanTakeControl());
        Assert.Equal(0f, hand.GetPositionWeight());
    }

    [Fact]
    public void IkHandleEasingEndsWhenPositionAndRotationArriveOnDifferentFrames()
    {
        CharacterControl guard = Guard();
        ikHandle foot = guard.GetIkHandle(ikHandle.BodyPart.LeftFoot);
        // The call must succeed on a fresh handle. The name of the test says position and rotation
        // reach their targets on different frames; both weights must still reach 0 after the
        // release.
        Assert.True(foot.TakeControl(0.5f, 0.2f, null, 0.5f));
        Host.RunFor(1f);
        foot.Release(0.25f);
        Host.RunFor(0.5f);
        Assert.False(foot.HasControl());
        Assert.Equal(0f, foot.GetPositionWeight());
        Assert.Equal(0f, foot.GetRotationWeight());
    }

    [Theory]
    [InlineData(ikHandle.BodyPart.HeadLookAt, "Head")]
    [InlineData(ikHandle.BodyPart.LeftHand, "LeftHand")]
    [InlineData(ikHandle.BodyPart.RightHand, "RightHand")]
    [InlineData(ikHandle.BodyPart.LeftFoot, "LeftFoot")]
    [InlineData(ikHandle.BodyPart.RightFoot, "RightFoot")]
    public void GetIkHandleGivesEveryBodyPartItsOwnHandle(ikHandle.BodyPart part, string bone)
    {
        CharacterControl guard = Guard();
        // Each part has its own handle, and repeated calls return the same instance.
        ikHandle handle = guard.GetIkHandle(part);
        Assert.Equal(part, handle.bodyPart);
        Assert.Same(handle, guard.GetIkHandle(part));
        // A default TakeControl gives full position weight at once and drives the bone named for
        // that part.
        Assert.True(handle.TakeControl());
        Assert.Equal(bone, handle.GetBodyPartTransform().name);
        Assert.Equal(1f, handle.GetPositionWeight());
    }

    [Fact]
    public void IkHandleIsHeldOnceEasesOutAndGivesWayToTheSystemHandle()
    {
        // The guard gets a rifle so that selecting it later can claim the right hand for the
        // weapon.
        CharacterControl guard = Guard(g => GameBuilder.Gun(g, "rifle", new[] { "Player" }, true));
        ikHandle hand = guard.GetIkHandle(ikHandle.BodyPart.RightHand);
        Assert.True(hand.TakeControl());
        // A handle that is already held cannot be taken a second time.
        Assert.False(hand.TakeControl());
        hand.Release(0.5f);
        // During a 0.5 s release the handle is still held, with its weight about halfway.
        Host.RunFor(0.25f);
        Assert.True(hand.HasControl());
        Assert.InRange(hand.GetPositionWeight(), 0.3f, 0.7f);
        Host.RunFor(0.35f);
        Assert.False(hand.HasControl());
        Assert.Equal(0f, hand.GetPositionWeight());

        Assert.True(hand.TakeControl());
        // Selecting the weapon takes the right hand away from the test's hold within 0.5 s. The
        // test cannot take it back until the rifle is fully selected.
        guard.SelectWeapon("rifle");
        Assert.True(Host.RunUntil(() => !hand.HasControl(), 0.5f));
        Assert.False(hand.CanTakeControl());
        Assert.True(Host.RunUntil(() => guard.IsWeaponSelected("rifle") && hand.CanTakeControl(), 3f));
    }

    [Fact]
    public void SpinnersTurnTheirObjectsBySpeedPerSecond()
    {
        GameObject arrow = new GameObject("Arrow");
        // Rotattion is in degrees per second, so after one second the arrow's yaw should be 90.
        arrow.AddComponent<TipArrow>().rotattion = new Vector3(0, 90, 0);
        RotateObject fan = new GameObject("Fan").AddComponent<RotateObject>();
        // With no target, the fan turns its own object by axis × speed, 45° per second.
        fan.rotation = Vector3.up;
        fan.speed = 45;
        GameObject wheel = new GameObject("Wheel");
        RotateObject drive = new GameObject("Drive").AddComponent<RotateObject>();
        // With a target set, the wheel turns instead of the drive's own object.
        drive.target = wheel;
        drive.rotation = new Vector3(0, 1, 0);
        drive.speed = 30;
        Host.RunFor(1f);
        Assert.Equal(90f, arrow.transform.eulerAngles.y, 1);
        Assert.Equal(45f, fan.transform.eulerAngles.y, 1);
        Assert.Equal(30f, wheel.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void DragRigidbodyHelperPullsTheLimbToTheHandUntilReleased()
    {
        Transform hand = new GameObject("Hand").transform;
        Rigidbody chest = new GameObject("Chest").AddComponent<Rigidbody>();
        DragRigidbodyHelper limb = new GameObject("Limb").AddComponent<DragRigidbodyHelper>();
        // Attach must add a CharacterJoint linked to chest and make the limb's Rigidbody
        // kinematic.
        limb.Attach(hand, chest);
        Rigidbody body = limb.GetComponent<Rigidbody>();
        Assert.Same(chest, limb.GetComponent<CharacterJoint>().connectedBody);
        Assert.True(body.isKinematic);
        hand.position = new Vector3(1, 2, 3);
        Host.RunFor(0.05f);
        // While attached, the limb's position matches the hand's exactly.
        Assert.Equal(hand.position, limb.transform.position);
        // Release turns kinematic off and disables the helper, so later hand moves no longer pull
        // the limb; it stays at (1,2,3).
        limb.Release();
        Assert.False(body.isKinematic || limb.enabled);
        hand.position = new Vector3(5, 5, 5);
        Host.RunFor(0.05f);
        Assert.Equal(new Vector3(1, 2, 3), limb.transform.position);
    }

    [Fact]
    public void CharacterSoundsPlayTheWalkWhileMovingAndTheDeathCry()
    {
        CharacterControl guard = Guard(g =>
        {
            CharacterSounds sounds = g.gameObject.AddComponent<CharacterSounds>();
            // The walk clip lasts 10 s, longer than the 3 m walk. The sound stopping within 5 s
            // shows it follows the movement, not the clip's length.
            sounds.audioWalk = new AudioClip { length = 10 };
            sounds.audioDie = new AudioClip { length = 2 };
        });
        AudioSource source = guard.GetComponent<AudioSource>();
        Assert.False(source.isPlaying);
        guard.MoveTo(new Vector3(0, 0, 3));
        Host.RunFor(0.2f);
        Assert.True(source.isPlaying);
        Assert.True(Host.RunUntil(() => !source.isPlaying, 5f));
        // The death cry has to start on the same call, with no frame in between.
        guard.Die();
        Assert.True(source.isPlaying);
    }

    [Fact]
    public void PTestSwapsItsGroupsOnRightClickAndTogglesItsTreeFromTheLeftEdge()
    {
        GameObject a = new GameObject("A"), b = new GameObject("B"), tester = new GameObject("Tester");
        BehaviorTree bt = GameBuilder.Tree(tester, false, new Forever());
        PTest test = tester.AddComponent<PTest>();
        test.groupA = new[] { a };
        test.groupB = new[] { b };
        Host.Frame();
        Assert.True(a.activeSelf && !b.activeSelf);
        // Right button (1) swaps which group is active; pressing it again swaps back.
        Host.MouseDown(1);
        Host.Frame();
        Assert.True(!a.activeSelf && b.activeSelf);
        Host.MouseDown(1);
        Host.Frame();
        Assert.True(a.activeSelf && !b.activeSelf);
        // A left click at x 500 leaves the tree alone; at x 50, near the left edge, each click
        // turns it on or off. Forever keeps it Running while on.
        Host.mousePosition = new Vector3(500, 300, 0);
        Host.MouseDown();
        Host.Frame();
        Assert.Equal(TaskStatus.Inactive, bt.ExecutionStatus);
        Host.mousePosition = new Vector3(50, 300, 0);
        Host.MouseDown();
        Host.Frame();
        Assert.Equal(TaskStatus.Running, bt.ExecutionStatus);
        Host.MouseDown();
        Host.Frame();
        Assert.Equal(TaskStatus.Inactive, bt.ExecutionStatus);
    }

    [Fact]
    public void ShowPosLogsThePositionAndDistanceEverySecond()
    {
        ShowPos show = new GameObject("Scout").AddComponent<ShowPos>();
        show.prefix = "scout";
        show.distanceWith = new GameObject("Base").transform;
        // The distance from (3,0,4) to Base at the origin is 5.
        show.transform.position = new Vector3(3, 0, 4);
        TextWriter console = System.Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured so the logged lines can be counted.
        System.Console.SetOut(log);
        Host.RunFor(2.5f);
        System.Console.SetOut(console);
        // Three entries in 2.5 s means one at the start and one after each full second.
        Assert.Equal(3, log.ToString().Split("scout pos = ").Length - 1);
        Assert.Contains("distance = 5", log.ToString());
    }

    [Fact]
    public void QuaToolsTurnAboutAnAxisAndSnapToTheNearestAxis()
    {
        // Turning forward about the down axis toward (1,0.5,0) ignores the part along that axis,
        // so forward must end on (1,0,0).
        Quaternion turn = QuaTools.FromToAroundAxis(Vector3.forward, new Vector3(1, 0.5f, 0), Vector3.down);
        Assert.True(Vector3.Distance(new Vector3(1, 0, 0), turn * Vector3.forward) < 1e-4f);
        Quaternion from = Quaternion.Euler(10, 20, 30), to = Quaternion.Euler(-40, 5, 60);
        // diff is the rotation that, applied after from, gives to; forward is used as the check.
        Quaternion diff = QuaTools.FromToRotation(from, to);
        Assert.True(Vector3.Distance(to * Vector3.forward, diff * from * Vector3.forward) < 1e-4f);
        // GetAxis picks the component with the largest absolute value and keeps its sign: 0.9
        // gives up, -0.7 gives -forward, -0.8 gives -right.
        Assert.Equal(Vector3.up, QuaTools.GetAxis(new Vector3(0.2f, 0.9f, -0.3f)));
        Assert.Equal(-Vector3.forward, QuaTools.GetAxis(new Vector3(0.1f, 0.2f, -0.7f)));
        Assert.Equal(-Vector3.right, QuaTools.GetAxis(new Vector3(-0.8f, 0.2f, 0.3f)));
    }

    [Fact]
    public void WarningIsLoggedOnlyOnce()
    {
        // Warning.logged is static and is reset on both sides so that other tests see a clean
        // flag. Only the first Log after a reset runs its callback, so count ends at 1; the null
        // Transform call runs through the same check.
        Warning.logged = false;
        int count = 0;
        Warning.Log("first", m => count++);
        Warning.Log("second", m => count++);
        Warning.Log("third", (Transform)null);
        Warning.logged = false;
        Assert.Equal(1, count);
    }
}
