// The host's data: characters, weapons and the two scenes built in code the way their scene files would hold
// them (see stubs/UnityEngine/Host.cs for what runs them). Used by the example and by the tests.
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.MotionX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the game's objects in code: characters with a bone hierarchy, weapon items with guns,
/// behavior trees, enemy prefabs and the two scenes. Character creates the root and its named
/// bones, and Gun finds the hand and hips by path under that root, so the names in both must agree.
/// Enemy and the interaction button are built inside factories handed to Host.Prefab, while
/// MainMenu and QuickGame build their scenes directly. RegisterScenes files both scenes under the
/// names that the level button and the game manager's mainMenu field refer to.
/// </summary>
public static class GameBuilder
{
    // A character: root with CharacterControl, Animator, a kinematic Rigidbody and an upright trigger capsule,
    // and child bones named as the HumanBodyBones members; the ragdoll bones carry a Rigidbody and a collider.
    public static CharacterControl Character(string name, Vector3 position, bool player)
    {
        GameObject root = new GameObject(name);
        root.transform.position = position;
        root.AddComponent<Animator>();
        root.AddComponent<Rigidbody>().isKinematic = true;
        // The trigger capsule's centre is 1 up and its height is 2, so it spans from the root's
        // feet at y 0 to y 2.
        CapsuleCollider capsule = root.AddComponent<CapsuleCollider>();
        capsule.isTrigger = true;
        capsule.center = new Vector3(0, 1, 0);
        capsule.radius = 0.4f;
        capsule.height = 2f;

        // A bone gets a Rigidbody and a sphere collider only when its radius is above zero. Here
        // that means Hips, Spine, Head and, on each side, the upper and lower arm and leg: 11
        // ragdoll bones in all.
        Transform hips = Bone("Hips", root.transform, new Vector3(0, 1, 0), 0.15f);
        Transform spine = Bone("Spine", hips, new Vector3(0, 0.2f, 0), 0.15f);
        Transform chest = Bone("Chest", spine, new Vector3(0, 0.2f, 0), 0f);
        Transform neck = Bone("Neck", chest, new Vector3(0, 0.2f, 0), 0f);
        Bone("Head", neck, new Vector3(0, 0.15f, 0), 0.12f);
        foreach (string side in new string[] { "Left", "Right" })
        {
            // x mirrors the side offsets. For example, LeftUpperArm sits at local (-0.2, 0.1, 0)
            // under Chest and RightUpperArm at (0.2, 0.1, 0).
            float x = side == "Left" ? -1 : 1;
            Transform upperArm = Bone(side + "UpperArm", chest, new Vector3(0.2f * x, 0.1f, 0), 0.06f);
            Transform lowerArm = Bone(side + "LowerArm", upperArm, new Vector3(0.28f * x, 0, 0), 0.05f);
            Bone(side + "Hand", lowerArm, new Vector3(0.25f * x, 0, 0), 0f);
            Transform upperLeg = Bone(side + "UpperLeg", hips, new Vector3(0.1f * x, -0.1f, 0), 0.08f);
            Transform lowerLeg = Bone(side + "LowerLeg", upperLeg, new Vector3(0, -0.4f, 0), 0.06f);
            Transform foot = Bone(side + "Foot", lowerLeg, new Vector3(0, -0.4f, 0), 0f);
            Bone(side + "Toes", foot, new Vector3(0, -0.05f, 0.1f), 0f);
        }

        // Gun adds items to this component's defaultItems, so Character must run before Gun for
        // the same owner.
        CharacterControl cc = root.AddComponent<CharacterControl>();
        cc.typeTag = player ? CharacterControl.CharacterTypeTag.Player : CharacterControl.CharacterTypeTag.NPC;
        return cc;
    }

    private static Transform Bone(string name, Transform parent, Vector3 local, float ragdollRadius)
    {
        GameObject bone = new GameObject(name);
        bone.transform.parent = parent;
        bone.transform.localPosition = local;
        if (ragdollRadius > 0)
        {
            // Kinematic, like the root's Rigidbody, so the ragdoll bones follow the hierarchy
            // instead of falling under physics.
            bone.AddComponent<Rigidbody>().isKinematic = true;
            bone.AddComponent<SphereCollider>().radius = ragdollRadius;
        }
        return bone.transform;
    }

    // A gun carried as a weapon item: the item sits on the character, the gun is drawn to the right hand and
    // holstered at the hips.
    public static GunWeapon Gun(CharacterControl owner, string id, string[] targetTags, bool rifle)
    {
        // This path must match the bone names and parents built in Character. If Find returns
        // null, Child places the drawn location at the scene root.
        Transform hand = owner.transform.Find("Hips/Spine/Chest/RightUpperArm/RightLowerArm/RightHand");
        Transform hips = owner.transform.Find("Hips");
        GameObject itemObject = new GameObject(id);
        itemObject.transform.parent = owner.transform;
        itemObject.transform.localPosition = Vector3.zero;
        CharacterItem item = itemObject.AddComponent<CharacterItem>();
        item.id = id;
        item.group = "weapons";
        item.type = CharacterItem.CharacterItemType.Weapon;
        item.weaponAnim = rifle ? CharacterItem.WeaponAnim.RifleIK : CharacterItem.WeaponAnim.PistolIK;
        // Drawn at the hand's origin, holstered 0.2 along the hips' local x, and the ammo location
        // 0.2 the other way.
        item.drawnLocation = Child("drawn", hand, Vector3.zero);
        item.holsterLocation = Child("holster", hips, new Vector3(0.2f, 0, 0));
        item.ammoLocation = Child("ammo", hips, new Vector3(-0.2f, 0, 0));

        GameObject gunObject = new GameObject(id + "Gun");
        // The gun starts parented to the holster location, so a new weapon begins holstered.
        gunObject.transform.parent = item.holsterLocation;
        GunWeapon gun = gunObject.AddComponent<GunWeapon>();
        gun.gunType = GunWeapon.GunType.Raycast;
        gun._BulletKind = WeaponKitBase.BulletKind.Normal;
        gun.AttackType = GunWeapon.AttackState.OrderAttack;
        gun.TargetTag = targetTags;
        // The only fire point is 0.3 ahead of the gun along its local z.
        gun.FirePoint = new Transform[] { Child("firePoint", gunObject.transform, new Vector3(0, 0, 0.3f)) };
        gun.RaycastMaxLength = 100f;
        // The rifle fires faster than the pistol (0.3 against 0.6), holds more rounds (30 against
        // 12) and does less near damage (25 against 40).
        gun.MaxFireDelayTime = rifle ? 0.3f : 0.6f;
        gun.MaxBulletAmmo = rifle ? 30 : 12;
        gun.damageNear = rifle ? 25 : 40;
        gun.randomizeLineOfFire = 0;
        item.weaponObject = gun;
        owner.defaultItems.Add(item);
        return gun;
    }

    private static Transform Child(string name, Transform parent, Vector3 local)
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent;
        g.transform.localPosition = local;
        return g.transform;
    }

    // A behavior tree on the object running the given tasks in sequence.
    public static BehaviorTree Tree(GameObject owner, bool restart, params Task[] tasks)
    {
        BehaviorTree bt = owner.AddComponent<BehaviorTree>();
        // The tasks run in the order given, and a failing task ends the run. With restart true,
        // the tree is enabled again on its next Update after it ends, so the sequence loops.
        bt.tasks.AddRange(tasks);
        bt.restartWhenComplete = restart;
        return bt;
    }

    // A guard or sniper prefab: a character placed by RandomizeWaypoint, with a rifle, the take-down and drag
    // interactions, and a tree that, when it sees the player, selects the rifle, aims and fires.
    public static GameObject Enemy(string name, bool sniper)
    {
        return Host.Prefab(() =>
        {
            CharacterControl cc = Character(name, Vector3.zero, false);
            // RandomizeWaypoint decides where the enemy is placed, and sniper picks which kind of
            // spot it takes.
            cc.gameObject.AddComponent<RandomizeWaypoint>().sniper = sniper;
            Gun(cc, "rifle", new string[] { "Player" }, true);
            cc.gameObject.AddComponent<TakeDownInteraction>().label = "take down";
            cc.gameObject.AddComponent<DragInteraction>().label = "drag";
            // A marker 0.8 behind the enemy, on its local negative z.
            Child("takeDownMarker", cc.transform, new Vector3(0, 0, -0.8f));
            // The CanSeeMultiple and AimWeapon tasks get this same named variable. When the tree
            // binds its variables, the name makes the tree adopt this object, so whatever
            // CanSeeMultiple stores is the target AimWeapon reads.
            SharedGameObject seen = new SharedGameObject();
            seen.Name = "seen";
            // The tree stays inactive until EnableBehavior is called. It is handed to the
            // character through onInitialized.
            cc.onInitialized = Tree(cc.gameObject, true,
                new CanSeeMultiple { storeSeen = seen },
                new SelectWeapon { weaponID = "rifle" },
                new AimWeapon { target = seen },
                new UseWeapon());
            return cc.gameObject;
        });
    }

    private static Text Label(string name, Transform parent)
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent;
        return g.AddComponent<Text>();
    }

    private static GameObject Panel(string name, Transform parent)
    {
        GameObject g = Child(name, parent, Vector3.zero).gameObject;
        // Panels start hidden, and UiManager turns them on.
        g.SetActive(false);
        return g;
    }

    public static void MainMenu()
    {
        MenuHandler menu = new GameObject("MenuHandler").AddComponent<MenuHandler>();
        menu.rootLoadingIndicator = new GameObject("LoadingIndicator");
        // This object exists only by its name; nothing is added to it.
        new GameObject("ButtonMoreGames");
        LevelConfigButtonUI button = new GameObject("ButtonQuickGame").AddComponent<LevelConfigButtonUI>();
        // The scene name must match the one registered for QuickGame in RegisterScenes. Program
        // presses this button to start the level.
        button.level = new HeavyDutyInspector.Scene("quick_game");
        button.levelID = "quick";
        button.nrOfGuards = 2;
        button.nrOfSnipers = 1;
    }

    public static void QuickGame()
    {
        GameManager gm = new GameObject("GameManager").AddComponent<GameManager>();
        // Must match the name MainMenu is registered under.
        gm.mainMenu = "mainMenu";

        Transform ui = new GameObject("UI").transform;
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>().transform.parent = ui;
        Transform canvas = Child("Canvas", ui, Vector3.zero);
        UiManager uim = canvas.gameObject.AddComponent<UiManager>();
        uim.levelCompleteUI = Panel("LevelComplete", canvas);
        uim.gameOverUI = Panel("GameOver", canvas);
        uim.pausedUI = Panel("Paused", canvas);
        uim.messageUI = Panel("Message", canvas);
        // The text is a child of the message panel, so it hides along with the panel.
        uim.messageText = Label("MessageText", uim.messageUI.transform);
        uim.skipUI = Panel("Skip", canvas);
        InteractionsUIHandler iui = Child("InteractionUI", canvas, Vector3.zero).gameObject.AddComponent<InteractionsUIHandler>();
        // The button component sits on the prefab's root, because InteractionsUIHandler looks it
        // up on the instantiated root object.
        iui.buttonPrefab = Host.Prefab(() =>
        {
            InteractionButtonUI b = new GameObject("InteractionButton").AddComponent<InteractionButtonUI>();
            b.label = Label("Label", b.transform);
            return b.gameObject;
        });
        Text npcCounter = Label("NpcCounter", canvas);
        // With a null parent, this object sits at the scene root. It is switched back on at once,
        // unlike the other panels.
        Panel("takeDownSelector", null).SetActive(true);

        CharacterControl player = Character("Player", new Vector3(0, 0, 0), true);
        Gun(player, "pistol", new string[] { "NPC" }, false);
        // Restart is false, so once enabled, SetGameOver runs a single time.
        player.onDie = Tree(player.gameObject, false, new SetGameOver());

        GameObject camObject = new GameObject("Main Camera");
        // The MainCamera tag is what Camera.main looks for.
        camObject.tag = "MainCamera";
        camObject.transform.position = new Vector3(0, 12, -10);
        camObject.transform.eulerAngles = new Vector3(50, 0, 0);
        camObject.AddComponent<Camera>();
        FollowCam follow = camObject.AddComponent<FollowCam>();
        follow.target = player.transform;
        // The offset equals the camera's start position because the player starts at the origin,
        // so following begins without a jump.
        follow.offset = new Vector3(0, 12, -10);
        new GameObject("CameraManager").AddComponent<CameraManager>();

        GameObject input = new GameObject("InputManager");
        input.AddComponent<InputManager>().layerRaycast = -1;
        // RenderPath draws through this LineRenderer and would fail with none set.
        input.AddComponent<RenderPath>().line = input.AddComponent<LineRenderer>();

        Vector3[] markers = { new Vector3(-8, 0, 6), new Vector3(8, 0, 6), new Vector3(0, 0, 12), new Vector3(-12, 0, -4), new Vector3(12, 0, -4) };
        for (int i = 0; i < markers.Length; i++)
        {
            GameObject m = new GameObject("Marker" + i);
            m.transform.position = markers[i];
            // Five markers, and only index 2, at (0, 0, 12), is a sniper position.
            m.AddComponent<RandomMarker>().isSniperPos = i == 2;
        }

        QuickGameManager qgm = new GameObject("QuickGameManager").AddComponent<QuickGameManager>();
        qgm.sniperObject = Enemy("Sniper", true);
        qgm.guardObject = Enemy("Guard", false);
        // The counter label made above, under the canvas.
        qgm.npcCounter = npcCounter;
    }

    public static void RegisterScenes()
    {
        // These names are the keys used by Host.LoadScene, by the level button and by
        // GameManager.mainMenu.
        Host.RegisterScene("mainMenu", MainMenu);
        Host.RegisterScene("quick_game", QuickGame);
    }
}
