/*
 * Tests for GameManager's character registry and the tasks that query it, the tap-driven
 * interaction menu and its buttons, the message and skip UI tasks, and the editor callbacks on
 * characters and items. Characters builds a bare registry with characters 2 m apart along x. Level
 * builds the level from Scenes.Level plus the test's own objects. Buttons and Labels read the
 * interaction menu under UI/Canvas/InteractionUI, where an empty label list means the menu is
 * closed. Trees are run with Scenes.Run and read after one frame, or after the simulated time a
 * test advances.
 */
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Basic.UnityGameObject;
using BehaviorDesigner.Runtime.Tasks.MotionX;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class RegistryAndUiTests : TestBase
{
    /// <summary>
    /// Gives the variable a name. The count test shows that an unnamed SharedInt handed to a task
    /// keeps its default of 0.
    /// </summary>
    private static T Shared<T>(string name) where T : SharedVariable, new()
    {
        return new T { Name = name };
    }

    /// <summary>
    /// The GameManager is created in the same build before any character so it already exists when
    /// they register. Character i stands at (2i, 0, 0) and is a player when players[i] is true, so
    /// Characters(true, false) places a player at x 0 and an NPC at x 2. One frame then lets the
    /// new objects start.
    /// </summary>
    private static CharacterControl[] Characters(params bool[] players)
    {
        CharacterControl[] all = new CharacterControl[players.Length];
        Host.Build(() =>
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            for (int i = 0; i < players.Length; i++)
            {
                all[i] = GameBuilder.Character("C" + i, new Vector3(2 * i, 0, 0), players[i]);
            }
        });
        Host.Frame();
        return all;
    }

    // The level scene with the given objects, run past the first second (a first tap would count as a double tap).
    private static void Level(System.Action extra)
    {
        // extra runs after Scenes.Level, so the objects it adds join a level that already has its
        // player, UI and GameManager.
        Host.Build(() =>
        {
            Scenes.Level();
            extra();
        });
        Host.RunFor(1.1f);
    }

    private static CharacterControl Guard()
    {
        // The guard stands at (2, 0, 3) and carries two interactions. The tests show that tapping
        // it alive lists only "take down", and tapping it dead lists only "drag".
        CharacterControl guard = GameBuilder.Character("Guard", new Vector3(2, 0, 3), false);
        guard.gameObject.AddComponent<TakeDownInteraction>().label = "take down";
        guard.gameObject.AddComponent<DragInteraction>().label = "drag";
        return guard;
    }

    // A box with the interaction.
    private static T Interactive<T>(Vector3 position, string label) where T : ObjectInteraction
    {
        // The object takes the label as its name. The unit box collider gives a tap aimed at the
        // position something to hit.
        GameObject box = new GameObject(label);
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = Vector3.one;
        T oi = box.AddComponent<T>();
        oi.label = label;
        return oi;
    }

    private static InteractionButtonUI[] Buttons()
    {
        // GetComponentsInChildren without includeInactive skips inactive objects, so only visible
        // buttons are returned.
        return GameObject.Find("UI/Canvas/InteractionUI").GetComponentsInChildren<InteractionButtonUI>();
    }

    private static string[] Labels()
    {
        return Buttons().Select(b => b.label.text).ToArray();
    }

    private static UiManager Ui()
    {
        return Object.FindObjectOfType<UiManager>();
    }

    [Fact]
    public void CharactersRegisterAtAwakeMoveToDeadListsOnceAndLeaveWhenDestroyed()
    {
        // Two players and one NPC. c[0] is the first registered player, and GetCurrentPlayers is
        // expected to return it.
        CharacterControl[] c = Characters(true, true, false);
        GameManager gm = GameManager.instance;
        SharedInt count = Shared<SharedInt>("count");
        SharedGameObject player = Shared<SharedGameObject>("player");

        BehaviorTree bt = Scenes.Run(new GetCharacterCount { storeCount = count }, new GetCurrentPlayers { storeValue = player });
        // The NPC dies and is then hit while dead; it must show up in the dead list once.
        // Destroying it removes it from every list, leaving only the two players.
        c[2].Die();
        c[2].SendMessage("OnWeaponHit", 10);
        Host.Frame();
        int deadNpcs = gm.GetDeadNPCsCount();
        Object.Destroy(c[2].gameObject);
        Host.Frame();

        Assert.Equal(TaskStatus.Success, bt.ExecutionStatus);
        Assert.Equal(3, count.Value);
        Assert.Same(c[0].gameObject, player.Value);
        Assert.Equal(1, deadNpcs);
        Assert.Equal(new[] { c[0], c[1] }, gm.GetAllCharacters());
        Assert.Equal(2, gm.GetAlivePlayersCount());
        Assert.Equal(0, gm.GetAliveNPCsCount() + gm.GetDeadNPCsCount());
    }

    [Fact]
    public void CharacterCountAddsOnlyTheIncludedGroupsAndOnlyIntoASharedVariable()
    {
        // Players are c0 and c1, NPCs c2 to c5. After c1 and c5 die, all four groups give 6, the
        // alive NPCs are c2, c3 and c4 (3), and the dead are c1 and c5 (2).
        CharacterControl[] c = Characters(true, true, false, false, false, false);
        c[1].Die();
        c[5].Die();
        SharedInt all = Shared<SharedInt>("all");
        SharedInt aliveNpcs = Shared<SharedInt>("aliveNpcs");
        SharedInt dead = Shared<SharedInt>("dead");
        SharedInt unshared = new SharedInt();

        Scenes.Run(
            new GetCharacterCount { storeCount = all },
            new GetCharacterCount { storeCount = aliveNpcs, inclAlivePlayers = false, inclDeadPlayers = false, inclDeadNPCs = false },
            new GetCharacterCount { storeCount = dead, inclAlivePlayers = false, inclAliveNPCs = false },
            new GetCharacterCount { storeCount = unshared });

        Assert.Equal(6, all.Value);
        Assert.Equal(3, aliveNpcs.Value);
        Assert.Equal(2, dead.Value);
        Assert.Equal(0, unshared.Value);
    }

    [Fact]
    public void CurrentPlayersTaskFailsWhenNoPlayerIsRegistered()
    {
        // The registry holds only an NPC, so there is no current player to return.
        Characters(false);

        BehaviorTree bt = Scenes.Run(new GetCurrentPlayers { storeValue = Shared<SharedGameObject>("player") });

        Assert.Equal(TaskStatus.Failure, bt.ExecutionStatus);
    }

    [Fact]
    public void CharacterPositionIsTheHipsOnceDeadAndFailsOnAnythingElse()
    {
        CharacterControl[] c = { Characters(false)[0], null };
        // A prefab that brings its own IK components.
        Host.Build(() =>
        {
            c[1] = GameBuilder.Character("C1", new Vector3(2, 0, 0), false);
            c[1].gameObject.AddComponent<RootMotion.FinalIK.FullBodyBipedIK>();
            c[1].gameObject.AddComponent<RootMotion.FinalIK.LookAtIK>();
        });
        c[1].Die();
        Host.Frame();
        SharedVector3 alive = Shared<SharedVector3>("alive");
        SharedVector3 dead = Shared<SharedVector3>("dead");

        // A living character gives its root position. The dead one with IK gives its Hips bone,
        // which is not at the root. A task with no targetGameObject fails.
        BehaviorTree found = Scenes.Run(
            new GetCharacterPosition { targetGameObject = c[0].gameObject, storeValue = alive },
            new GetCharacterPosition { targetGameObject = c[1].gameObject, storeValue = dead });
        BehaviorTree missing = Scenes.Run(new GetCharacterPosition { storeValue = Shared<SharedVector3>("pos") });

        Assert.Equal(TaskStatus.Success, found.ExecutionStatus);
        Assert.Equal(c[0].transform.position, alive.Value);
        Assert.Equal(c[1].transform.Find("Hips").position, dead.Value);
        Assert.NotEqual(c[1].transform.position, dead.Value);
        Assert.Equal(TaskStatus.Failure, missing.ExecutionStatus);
    }

    [Fact]
    public void TappingAGuardListsItsTakeDownAndItsButtonTakesHimDown()
    {
        CharacterControl guard = null;
        Level(() => guard = Guard());
        GameObject selector = GameObject.Find("takeDownSelector");
        CharacterControl player = GameManager.instance.currentPlayer;
        // The player is sent toward (-5, 0, 0) first so the test can check that the tap stops it
        // where it is.
        player.MoveTo(new Vector3(-5, 0, 0));
        Host.Frame();

        // The tap lands 1 m above the guard's feet. It opens the menu with "take down" plus
        // "CANCEL" and shows the selector 0.1 m above the guard's position.
        Tap(guard.transform.position + new Vector3(0, 1, 0));
        Vector3 stoppedAt = player.transform.position;
        Host.RunFor(0.3f);

        Assert.Equal(new[] { "take down", "CANCEL" }, Labels());
        Assert.Equal(stoppedAt, player.transform.position);
        Assert.True(selector.activeSelf);
        Assert.Equal(guard.transform.position + new Vector3(0, 0.1f, 0), selector.transform.position);
        Buttons()[0].DoInteraction();
        // The take-down can take several seconds; once the guard dies, the menu closes and the
        // selector hides.
        Assert.True(Host.RunUntil(() => !guard.IsAlive(), 10f));
        Assert.Empty(Labels());
        Assert.False(selector.activeSelf);
    }

    [Fact]
    public void TappingADeadGuardsBodyPartListsDragWithTheSelectorBelowItsHips()
    {
        CharacterControl guard = null;
        Level(() => guard = Guard());
        guard.Die();
        Host.Frame();
        Transform hips = guard.transform.Find("Hips");

        // Tapping the dead guard's hips offers only "drag", and the selector sits 0.1 m below the
        // hips rather than above the root.
        Tap(hips.position);

        Assert.Equal(new[] { "drag", "CANCEL" }, Labels());
        Assert.Equal(hips.position - new Vector3(0, 0.1f, 0), GameObject.Find("takeDownSelector").transform.position);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TapOverUiOrWhileInputIsBlockedDoesNothing(bool overUi)
    {
        Level(() => Interactive<ObjectInteraction>(new Vector3(2, 0.5f, 3), "use"));
        // true means the pointer is over UI while input is open. false means the pointer is over
        // the world while all game input is blocked. Either way the tap must open nothing.
        Host.pointerOverUI = overUi;
        GameManager.instance.BlockAllGameInput(!overUi);

        Tap(new Vector3(2, 0.5f, 3));

        Assert.Empty(Labels());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TapShowsTheMoveToPathAndADoubleTapDoesTheDefaultInteraction(bool allowDefault)
    {
        MoveToInteraction oi = null;
        Level(() =>
        {
            oi = Interactive<MoveToInteraction>(new Vector3(3, 0.5f, 3), "go");
            oi.allowDefaultActivation = allowDefault;
            oi.moveToMarker = new GameObject("Marker").transform;
            oi.moveToMarker.position = new Vector3(3, 0, 1);
        });
        LineRenderer path = Object.FindObjectOfType<RenderPath>().line;

        Tap(new Vector3(3, 0.5f, 3));
        // The first tap draws a two-point path; the result is saved before the second tap, which
        // counts as a double tap.
        bool shown = path.enabled && path.positionCount == 2;
        Tap(new Vector3(3, 0.5f, 3));
        Host.RunFor(3f);

        Assert.True(shown);
        Vector3 at = GameManager.instance.currentPlayer.transform.position;
        // With allowDefaultActivation on, the double tap walks the player to within 0.6 m of the
        // marker at (3, 0, 1) in 3 s. With it off, the player is not near the marker.
        Assert.Equal(allowDefault, Vector3.Distance(at, new Vector3(3, 0, 1)) < 0.6f);
    }

    [Theory]
    [InlineData(20f, false)]
    [InlineData(5f, true)]
    public void PressMovedPastTheMarginIsADragNotATap(float move, bool listed)
    {
        Level(() => Interactive<ObjectInteraction>(new Vector3(2, 0.5f, 3), "use"));
        InputManager input = Object.FindObjectOfType<InputManager>();

        Host.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(2, 0.5f, 3));
        Host.MouseDown();
        Host.Frame();
        // A press that moves 20 px before release counts as a drag and opens no menu. A 5 px move
        // is still a tap and lists "use" and "CANCEL".
        Host.mousePosition += new Vector3(move, 0, 0);
        Host.Frame();
        bool dragging = input.IsDragging();
        Host.MouseUp();
        Host.Frame();

        Assert.Equal(!listed, dragging);
        Assert.Equal(listed, Labels().Length == 2);
    }

    [Fact]
    public void InteractionButtonsDoCancelTheBusyInteractionOrClose()
    {
        ObjectInteraction oi = null;
        Level(() =>
        {
            oi = Interactive<ObjectInteraction>(new Vector3(2, 0.5f, 3), "wait");
            // The tree runs before the interaction and waits 100 s on its message, keeping the
            // interaction busy for the whole test.
            oi.behaviorBefore = GameBuilder.Tree(oi.gameObject, false, new ShowMessageUI { message = "wait", displayTime = 100f, waitForCompletion = true });
        });

        Tap(new Vector3(2, 0.5f, 3));
        Host.Frame();
        Buttons()[0].DoInteraction();
        Host.RunFor(1.1f);
        bool busy = oi.IsBusy();
        // Tapping a busy object lists only "CANCEL" twice. The first one stops the interaction and
        // leaves behaviorBefore Inactive.
        Tap(new Vector3(2, 0.5f, 3));
        string[] whileBusy = Labels();
        Host.Frame();
        Buttons()[0].DoInteraction();
        Host.RunFor(1.1f);
        bool stopped = !oi.IsBusy() && oi.behaviorBefore.ExecutionStatus == TaskStatus.Inactive;
        Tap(new Vector3(2, 0.5f, 3));
        Host.Frame();
        // The second button in a fresh menu is "CANCEL", which just closes the menu and starts
        // nothing.
        Buttons()[1].DoInteraction();
        Host.Frame();

        Assert.True(busy);
        Assert.Equal(new[] { "CANCEL", "CANCEL" }, whileBusy);
        Assert.True(stopped);
        Assert.Empty(Labels());
        Assert.False(oi.IsBusy());
    }

    [Fact]
    public void SelectObjectTaskListsLikeATapWithoutTheSelectorAndRunsSelectBehaviors()
    {
        CharacterControl guard = null;
        Level(() =>
        {
            guard = Guard();
            guard.onSelectUI = GameBuilder.Tree(guard.gameObject, false);
            guard.onDeselectUI = GameBuilder.Tree(guard.gameObject, false);
        });
        GameObject selector = GameObject.Find("takeDownSelector");

        // The task opens the same menu as a tap but without the selector, and runs onSelectUI.
        // onDeselectUI stays Inactive until a tap on empty ground at (-6, 0, -3) closes the menu.
        BehaviorTree bt = Scenes.Run(new SelectObjectUI { selectObject = guard.gameObject });
        Host.Frame();
        string[] listed = Labels();
        TaskStatus deselectedEarly = guard.onDeselectUI.ExecutionStatus;
        Tap(new Vector3(-6, 0, -3));
        Host.Frame();

        Assert.Equal(TaskStatus.Success, bt.ExecutionStatus);
        Assert.Equal(new[] { "take down", "CANCEL" }, listed);
        Assert.False(selector.activeSelf);
        Assert.Equal(TaskStatus.Success, guard.onSelectUI.ExecutionStatus);
        Assert.Equal(TaskStatus.Inactive, deselectedEarly);
        Assert.Equal(TaskStatus.Success, guard.onDeselectUI.ExecutionStatus);
        Assert.Empty(Labels());
    }

    [Fact]
    public void MessageTaskShowsItsTextAndWaitsUntilItsTimeRunsOut()
    {
        Level(() => { });

        // With displayTime 1, the task is still Running at 0.8 s and has succeeded by 1.1 s, when
        // the message is also gone.
        BehaviorTree bt = Scenes.Run(new ShowMessageUI { message = "Hello", displayTime = 1f, waitForCompletion = true });
        Host.RunFor(0.8f);
        TaskStatus during = bt.ExecutionStatus;
        bool shown = Ui().IsShowingMessage();
        Host.RunFor(0.3f);

        Assert.Equal("Hello", Ui().messageText.text);
        Assert.Equal(TaskStatus.Running, during);
        Assert.True(shown);
        Assert.False(Ui().IsShowingMessage());
        Assert.Equal(TaskStatus.Success, bt.ExecutionStatus);
    }

    [Fact]
    public void MessageWithoutTimeStaysUntilReplacedAndIsNotWaitedFor()
    {
        Level(() => { });

        // Without a displayTime, the task succeeds without waiting, even with waitForCompletion
        // set, and the text stays for 5 s. It is replaced by the next ShowMessage, whose 0.5 s
        // then ends it.
        BehaviorTree bt = Scenes.Run(new ShowMessageUI { message = "Stay", waitForCompletion = true });
        Host.RunFor(5f);
        bool stayed = Ui().IsShowingMessage();
        Ui().ShowMessage("Next", 0.5f);
        Host.RunFor(0.6f);

        Assert.Equal(TaskStatus.Success, bt.ExecutionStatus);
        Assert.True(stayed);
        Assert.Equal("Next", Ui().messageText.text);
        Assert.False(Ui().IsShowingMessage());
    }

    [Fact]
    public void SkipButtonStopsTheShowingBehaviorAndStartsTheOther()
    {
        BehaviorTree after = null;
        Level(() => after = GameBuilder.Tree(new GameObject("After"), false, new ShowMessageUI { message = "skipped" }));
        GameObject skip = Ui().skipUI;

        // The first task shows the skip button, and the 100 s message keeps the cutscene tree
        // running. OnSkip hides the button, leaves the cutscene Inactive and starts the After
        // tree, which shows "skipped".
        BehaviorTree cutscene = Scenes.Run(
            new ShowSkipUI { enableBehaviorOnSkip = after.gameObject },
            new ShowMessageUI { message = "cutscene", displayTime = 100f, waitForCompletion = true });
        bool shown = skip.activeSelf;
        Ui().OnSkip();
        Host.Frame();

        Assert.True(shown);
        Assert.False(skip.activeSelf);
        Assert.Equal(TaskStatus.Inactive, cutscene.ExecutionStatus);
        Assert.Equal("skipped", Ui().messageText.text);
        // ShowSkipUI shows the button by default, and with show set to false it hides it again.
        Scenes.Run(new ShowSkipUI());
        Scenes.Run(new ShowSkipUI { show = false });
        Assert.False(skip.activeSelf);
    }

    [Fact]
    public void TagCallbackRetagsTheCharacterAndItsBones()
    {
        CharacterControl cc = Characters(false)[0];

        // OnChangeTag copies the type tag to the root and to the bones, checked here on Head and
        // Hips, first as Player and then as NPC.
        cc.typeTag = CharacterControl.CharacterTypeTag.Player;
        cc.SendMessage("OnChangeTag");
        bool player = cc.tag == "Player" && cc.transform.Find("Hips/Spine/Chest/Neck/Head").tag == "Player";
        cc.typeTag = CharacterControl.CharacterTypeTag.NPC;
        cc.SendMessage("OnChangeTag");

        Assert.True(player);
        Assert.True(cc.tag == "NPC" && cc.transform.Find("Hips").tag == "NPC");
    }

    [Fact]
    public void CreateBehaviorButtonsMakeTreesThatTheirEventsFill()
    {
        CharacterControl cc = Characters(true)[0];
        GunWeapon gun = GameBuilder.Gun(cc, "rifle", new[] { "NPC" }, true);
        CharacterItem item = cc.transform.Find("rifle").GetComponent<CharacterItem>();

        // editorCreateBehavior adds a BehaviorTree to each object, and the next two lines hook
        // those trees in as the select and change-owner behaviors.
        cc.SendMessage("editorCreateBehavior");
        item.SendMessage("editorCreateBehavior");
        cc.onSelectUI = cc.GetComponent<BehaviorTree>();
        item.onChangeOwner = item.GetComponent<BehaviorTree>();
        cc.SendMessage("OnSelectUI");
        cc.AddItem(item);

        // OnSelectUI fills m.character with the character. AddItem fills the item's tree with 16
        // variables, among them the owner, the id "rifle", the Weapon type as an int, the gun's
        // object and a float cooldown.
        Assert.Same(cc.gameObject, ((SharedGameObject)cc.onSelectUI.GetVariable("m.character")).Value);
        BehaviorTree bt = item.onChangeOwner;
        Assert.Equal(16, bt.variables.Count);
        Assert.Same(cc.gameObject, ((SharedGameObject)bt.GetVariable("m.owner")).Value);
        Assert.Equal("rifle", ((SharedString)bt.GetVariable("m.id")).Value);
        Assert.Equal((int)CharacterItem.CharacterItemType.Weapon, ((SharedInt)bt.GetVariable("m.type")).Value);
        Assert.Same(gun.gameObject, ((SharedGameObject)bt.GetVariable("m.weapon.weaponObject")).Value);
        Assert.IsType<SharedFloat>(bt.GetVariable("m.cooldown"));
    }
}
