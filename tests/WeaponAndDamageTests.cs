/*
 * Exercises weapons, items and damage on a player carrying a pistol and an NPC five metres ahead.
 * It covers the behaviour tree tasks that select, aim, use, stop aiming and holster, plus the
 * direct CharacterControl calls behind them. It also checks inventory lookups by type, group and
 * ammo type, reloading from ammo packs, and the timing and use limits of generic items. Dying with
 * and without a clip, getting up from a ragdoll, armor against a hit and character modifiers are
 * tested too. Each test calls Scene first, then drives the Host clock; Run feeds tasks to a tree
 * on the player.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.MotionX;
using UnityEngine;
using Xunit;
using static InteractionAndMoveTests;

public class WeaponAndDamageTests : TestBase
{
    /// <summary>
    /// Filled by Scene inside Host.Build, so each test must call Scene before using these fields.
    /// </summary>
    private CharacterControl player;
    private CharacterControl npc;
    private GunWeapon pistol;

    // The player with a pistol and an NPC five metres ahead.
    private void Scene()
    {
        Host.Build(() =>
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            player = GameBuilder.Character("Player", Vector3.zero, true);
            pistol = GameBuilder.Gun(player, "pistol", new[] { "NPC" }, false);
            npc = GameBuilder.Character("Npc", new Vector3(0, 0, 5), false);
            // The NPC's death sound is a 1 s clip, which the Die test checks is playing after
            // death.
            npc.gameObject.AddComponent<CharacterSounds>().audioDie = new AudioClip { length = 1f };
        });
        // The extra 0.1 s lets the new objects run their first frames before a test acts on them.
        Host.RunFor(0.1f);
    }

    [Fact]
    public void SelectAimAndUseWeaponTasksShootTheTarget()
    {
        Scene();
        // The three tasks run in order in one tree; one shot takes the pistol from 12 rounds to 11
        // and kills the NPC.
        Assert.Equal(TaskStatus.Success, Run(new SelectWeapon { weaponID = "pistol" }, new AimWeapon { target = npc.gameObject }, new UseWeapon()));
        Host.RunFor(0.2f);

        Assert.True(player.IsAimingWeaponAt(npc));
        Assert.Equal(11, pistol.GetCurrentAmmo());
        Assert.False(npc.IsAlive());
    }

    /// <summary>
    /// Runs the given tasks in one tree on the player and returns that tree's result.
    /// </summary>
    private TaskStatus Run(params Task[] tasks)
    {
        return RunTree(player.gameObject, tasks);
    }

    /// <summary>
    /// Makes a loose item on its own object; it belongs to no character until AddItem is called.
    /// </summary>
    private CharacterItem Item(string id, string group, CharacterItem.CharacterItemType type, string ammoType = null)
    {
        CharacterItem item = new GameObject(id).AddComponent<CharacterItem>();
        item.id = id;
        item.group = group;
        item.type = type;
        item.ammoType = ammoType;
        return item;
    }

    [Fact]
    public void SelectAndHolsterWeaponTasksMoveTheGunBetweenHolsterAndHand()
    {
        Scene();
        CharacterItem item = player.GetItem("pistol");
        List<string> events = new List<string>();
        item.OnWeaponDraw += () => events.Add("draw");
        item.OnWeaponHolster += () => events.Add("holster");
        Animator animator = player.GetComponent<Animator>();

        // Index 0 is the pistol, the only weapon. Drawing it moves the gun to the drawn location
        // and sets the weapon and pistol animator flags, but not rifle.
        Assert.Equal(TaskStatus.Success, Run(new SelectWeapon { weaponIndex = new SharedInt { Value = 0 } }));
        Assert.Same(item.drawnLocation, pistol.transform.parent);
        Assert.True(animator.GetBool("weapon") && animator.GetBool("pistol") && !animator.GetBool("rifle"));
        Assert.True(player.IsWeaponSelected("pistol"));

        Assert.Equal(TaskStatus.Success, Run(new HolsterWeapon()));
        Assert.Same(item.holsterLocation, pistol.transform.parent);
        Assert.False(animator.GetBool("weapon"));
        Assert.False(player.IsWeaponSelected());
        Assert.Equal(new[] { "draw", "holster" }, events);
    }

    [Fact]
    public void WeaponTasksFailOutOfOrder()
    {
        Scene();
        // Each call fails because a step is missing or wrong: no rifle, no second weapon, aiming
        // or using with nothing drawn, aiming with no target, and using without aiming. None of
        // them fires, so ammo stays at 12.
        Assert.Equal(TaskStatus.Failure, Run(new SelectWeapon { weaponID = "rifle" }));
        Assert.Equal(TaskStatus.Failure, Run(new SelectWeapon { weaponIndex = new SharedInt { Value = 1 } }));
        Assert.Equal(TaskStatus.Failure, Run(new AimWeapon { target = npc.gameObject }));
        Assert.Equal(TaskStatus.Failure, Run(new UseWeapon()));
        Assert.Equal(TaskStatus.Failure, Run(new SelectWeapon { weaponID = "pistol" }, new AimWeapon()));
        Assert.Equal(TaskStatus.Failure, Run(new UseWeapon()));
        Assert.Equal(12, pistol.GetCurrentAmmo());
    }

    [Fact]
    public void WeaponDrawAndHolsterMoveTheGunAndDeletingTheDrawnWeaponHolstersIt()
    {
        Scene();
        CharacterItem item = player.GetItem("pistol");
        player.WeaponDraw(0);
        Host.RunFor(1f);
        Assert.Same(item, player.GetCurrentWeaponItem());
        Assert.Same(item.drawnLocation, pistol.transform.parent);
        Assert.True(player.GetComponent<Animator>().GetBool("weapon"));

        player.WeaponHolster();
        Host.RunFor(1f);
        Assert.Null(player.GetCurrentWeaponItem());
        Assert.Same(item.holsterLocation, pistol.transform.parent);

        player.WeaponDraw("pistol");
        Host.RunFor(1f);
        // With no ammo location, reloading leaves the left hand IK without a target.
        item.ammoLocation = null;
        pistol.Reload();
        Host.Frame();
        Assert.Null(player.GetComponent<RootMotion.FinalIK.FullBodyBipedIK>().solver.leftHandEffector.target);
        // Deleting the weapon that is drawn also holsters it: there is no current weapon, the
        // weapon flag is off and the weapon list is empty.
        player.DeleteItem("pistol");
        Host.Frame();
        Assert.Null(player.GetCurrentWeaponItem());
        Assert.False(player.GetComponent<Animator>().GetBool("weapon"));
        Assert.Empty(player.GetWeaponItems());
    }

    [Fact]
    public void StopUsingWeaponStopsTheGunBeforeItsUseTimeEnds()
    {
        Scene();
        // A 3 s use time leaves the gun still in use after 0.2 s, so the stop call must be what
        // ends it.
        player.GetItem("pistol").useDuration = 3f;
        Run(new SelectWeapon { weaponID = "pistol" }, new AimWeapon { target = npc.gameObject });
        player.UseWeapon();
        Host.RunFor(0.2f);
        Assert.True(pistol.IsWeaponInUse());
        player.StopUsingWeapon();
        Host.RunFor(0.2f);
        Assert.False(pistol.IsWeaponInUse());
        Assert.False(player.IsUsingWeapon(true));
    }

    [Fact]
    public void StopAimWeaponTaskLowersTheGunBackToTheHand()
    {
        Scene();
        // Aiming detaches the pistol from any parent; StopAimWeapon puts it back at the drawn
        // location and keeps it selected.
        Run(new SelectWeapon { weaponID = "pistol" }, new AimWeapon { target = npc.gameObject });
        Assert.True(player.GetComponent<Animator>().GetBool("aim"));
        Assert.Null(pistol.transform.parent);

        Assert.Equal(TaskStatus.Success, Run(new StopAimWeapon()));
        Assert.False(player.IsAimingWeapon(true));
        Assert.False(player.GetComponent<Animator>().GetBool("aim"));
        Assert.Same(player.GetItem("pistol").drawnLocation, pistol.transform.parent);
        Assert.True(player.IsWeaponSelected("pistol"));
    }

    [Fact]
    public void InventoryListsItemsByTypeAndGroupAndTellsTheOwner()
    {
        Scene();
        CharacterItem medkit = Item("medkit", "health", CharacterItem.CharacterItemType.Generic);
        CharacterItem clip = Item("clip", "weapons", CharacterItem.CharacterItemType.AmmoPack, "9mm");
        List<CharacterControl> owners = new List<CharacterControl>();
        medkit.OnChangeOwner += owner => owners.Add(owner);
        player.AddItem(medkit);
        player.AddItem(clip);
        // This third item reuses the id medkit, and the list checks below show it never joins the
        // inventory; lists keep the order in which items were added.
        player.AddItem(Item("medkit", "weapons", CharacterItem.CharacterItemType.AmmoPack, "9mm"));

        Assert.Equal(new[] { "pistol", "medkit", "clip" }, player.GetItems().ConvertAll(i => i.id));
        Assert.Equal(new[] { "pistol", "clip" }, player.GetItems("weapons").ConvertAll(i => i.id));
        Assert.Equal(new[] { medkit }, player.GetGenericItems("health"));
        Assert.Empty(player.GetWeaponItems("health"));
        Assert.Same(clip, player.GetAmmoItemWithAmmoType("9mm"));
        Assert.Null(player.GetAmmoItemWithAmmoType("12ga"));
        Assert.True(player.HasWeaponItem("pistol") && player.HasAmmoItem("clip") && !player.HasGenericItem("clip"));

        // Deleting the medkit tells it its owner is now null, so the handler records the player
        // and then null.
        player.DeleteItem("medkit");
        Assert.False(player.HasItem("medkit"));
        Assert.Empty(player.GetGenericItems());
        Assert.Null(medkit.GetOwner());
        Assert.Equal(new[] { player, null }, owners);
    }

    [Fact]
    public void EmptyGunReloadsFromAnAmmoPackOfItsTypeOnly()
    {
        Scene();
        CharacterItem item = player.GetItem("pistol");
        item.requiresAmmoInventory = true;
        item.ammoType = "9mm";
        // A one-round magazine that needs inventory ammo makes each reload draw on a pack; the
        // 12ga shells do not match the pistol's 9mm type.
        pistol.MaxBulletAmmo = 1;
        CharacterItem clip = Item("clip", "ammo", CharacterItem.CharacterItemType.AmmoPack, "9mm");
        clip.destroyWhenConsumed = true;
        player.AddItem(Item("shells", "ammo", CharacterItem.CharacterItemType.AmmoPack, "12ga"));
        player.AddItem(clip);
        Host.RunFor(1f);

        // The first use reloads from the 9mm clip: one round is loaded and the clip consumed.
        // Because destroyWhenConsumed is set, the clip is also destroyed, which Unity's == against
        // null reports as true.
        item.UseItem();
        Host.RunFor(0.1f);
        Assert.Equal(1, pistol.GetCurrentAmmo());
        Assert.False(player.HasItem("clip"));
        Assert.True(clip == null);
        Assert.True(item.IsWeaponReloading());
        Assert.False(item.IsReadyForUse());

        Host.RunFor(2f);
        // After the reload, this use fires the single round. With no 9mm pack left, the shells
        // stay untouched and the gun is not ready.
        item.UseItem();
        Host.RunFor(0.1f);
        Assert.Equal(0, pistol.GetCurrentAmmo());
        Assert.True(player.HasItem("shells"));
        Assert.False(item.IsReadyForUse());
    }

    [Fact]
    public void GenericItemKeepsItsDurationCooldownAndUseLimitAndTellsItsTree()
    {
        Scene();
        CharacterItem medkit = Item("medkit", "health", CharacterItem.CharacterItemType.Generic);
        medkit.duration = 0.5f;
        medkit.cooldown = 1f;
        medkit.useLimit = 2;
        medkit.onUseBegin = GameBuilder.Tree(medkit.gameObject, false);
        medkit.onUseBegin.SetVariable("m.owner", new SharedGameObject());
        medkit.onUseBegin.SetVariable("m.duration", new SharedFloat());
        // Starting useCount at -1 shows that UseItem writes 0 into it on the first use.
        medkit.onUseBegin.SetVariable("m.useCount", new SharedInt { Value = -1 });
        player.AddItem(medkit);

        medkit.UseItem();
        Assert.True(medkit.IsInUse());
        Assert.Same(player.gameObject, ((SharedGameObject)medkit.onUseBegin.GetVariable("m.owner")).Value);
        Assert.Equal(0.5f, ((SharedFloat)medkit.onUseBegin.GetVariable("m.duration")).Value);
        Assert.Equal(0, ((SharedInt)medkit.onUseBegin.GetVariable("m.useCount")).Value);
        // Past the 0.5 s duration the item is out of use and in its 1 s cooldown, during which a
        // further use does not start.
        Host.RunFor(0.6f);
        Assert.False(medkit.IsInUse());
        Assert.True(medkit.IsInCooldown());
        medkit.UseItem();
        Assert.False(medkit.IsInUse());

        Host.RunFor(1f);
        Assert.True(medkit.IsReadyForUse());
        // The second use is allowed and counted as 1. That reaches the limit of 2, so the item is
        // no longer ready and a third use does not start.
        medkit.UseItem();
        Assert.Equal(1, ((SharedInt)medkit.onUseBegin.GetVariable("m.useCount")).Value);
        Host.RunFor(2f);
        Assert.False(medkit.IsReadyForUse());
        medkit.UseItem();
        Assert.False(medkit.IsInUse());
    }

    [Fact]
    public void DieTaskRagdollsTheCharacterCancelsItsOrdersAndStartsItsTrees()
    {
        Scene();
        npc.onDie = GameBuilder.Tree(npc.gameObject, false);
        npc.onDie.SetVariable("m.character", new SharedGameObject());
        npc.onRagdoll = GameBuilder.Tree(npc.gameObject, false);
        // The NPC walks from z = 5 toward z = 10; a z below 6 after dying shows its move order was
        // cancelled soon after.
        npc.MoveTo(new Vector3(0, 0, 10));
        Host.RunFor(0.2f);
        Assert.Equal(TaskStatus.Success, Run(new IsAlive { source = npc.gameObject }));

        Assert.Equal(TaskStatus.Success, Run(new Die { character = npc.gameObject }));
        Host.RunFor(0.5f);

        Assert.Equal(TaskStatus.Failure, Run(new IsAlive { source = npc.gameObject }));
        Assert.False(npc.IsMoving(true));
        Assert.True(npc.transform.position.z < 6f);
        // Death turns off the animator and main collider, plays the death sound and makes the hips
        // rigidbody non-kinematic. It also moves the NPC to the dead list and starts both trees,
        // with onDie given the NPC as m.character.
        Assert.False(npc.GetComponent<Animator>().enabled);
        Assert.False(npc.GetComponent<Collider>().enabled);
        Assert.True(npc.GetComponent<AudioSource>().isPlaying);
        Assert.False(npc.transform.Find("Hips").GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(new[] { npc }, GameManager.instance.GetDeadNPCs());
        Assert.Empty(GameManager.instance.GetAliveNPCs());
        Assert.Same(npc.gameObject, ((SharedGameObject)npc.onDie.GetVariable("m.character")).Value);
        Assert.Equal(TaskStatus.Success, npc.onRagdoll.ExecutionStatus);
    }

    [Fact]
    public void DieTaskWithAClipWaitsForTheDyingAnimationBeforeTheRagdoll()
    {
        Scene();
        // A 1 s dying clip: at 0.5 s the NPC is dead but not yet ragdolled and the tree is still
        // running; by 1.1 s the ragdoll has started and the tree has succeeded.
        BehaviorTree bt = GameBuilder.Tree(npc.gameObject, false, new Die { animationClip = new SharedObject { Value = new AnimationClip { length = 1f } } });
        bt.EnableBehavior();
        Host.RunFor(0.5f);

        Assert.False(npc.IsAlive());
        Assert.False(npc.ragdolled);
        Assert.True(npc.IsPlayingDyingAnimation());
        Assert.Equal(TaskStatus.Running, bt.ExecutionStatus);
        Host.RunFor(0.6f);
        Assert.True(npc.ragdolled);
        Assert.Equal(TaskStatus.Success, bt.ExecutionStatus);
    }

    [Theory]
    [InlineData(20, 0f, 100, 95)]
    [InlineData(20, 0.5f, 90, 97)]
    [InlineData(1, 0f, 30, 70)]
    [InlineData(20, 0f, 0, 100)]
    public void WeaponHitTakesArmorIntoAccountAndKills(int armor, float armorBuff, int damage, int health)
    {
        Scene();
        npc.armor = armor;
        npc.armorBuff = armorBuff;
        npc.SendMessage("OnWeaponHit", damage);

        Assert.Equal(health, npc.health);
        Assert.Equal(damage <= 0, npc.IsAlive());
    }

    [Fact]
    public void CharacterGetsUpFromTheRagdollBlendingBackToItsAnimationAndColliderSetting()
    {
        Scene();
        npc.StartRagdoll();
        Host.RunFor(0.2f);
        // Clearing ragdolled starts the get-up blend. The animator and kinematic hips return at
        // once, yet ragdolled still reads true until the blend ends within 0.7 s.
        npc.ragdolled = false;

        Assert.True(npc.GetComponent<Animator>().enabled);
        Assert.True(npc.transform.Find("Hips").GetComponent<Rigidbody>().isKinematic);
        Assert.True(npc.ragdolled);
        Host.RunFor(0.7f);
        Assert.False(npc.ragdolled);
        Assert.True(npc.GetComponent<Collider>().enabled);
        // The NPC never had complex colliders set, so after getting up its hips collider stays
        // off.
        Assert.False(npc.complexCollidersEnabled || npc.transform.Find("Hips").GetComponent<Collider>().enabled);
    }

    [Fact]
    public void CharacterModifierAppliesOnceOrOverTime()
    {
        Scene();
        CharacterModifier boost = new GameObject("Boost").AddComponent<CharacterModifier>();
        boost.health = 10;
        boost.armor = 2;
        boost.armorBuff = 0.25f;
        // Applied once, the boost adds 10 health and 2 armor to the starting 100 and 20, and
        // leaves the buff at 0.25.
        boost.Apply(npc.gameObject);
        Assert.Equal(new object[] { 110, 22, 0.25f }, new object[] { npc.health, npc.armor, npc.armorBuff });

        // Three applications land 0.5 s apart: the first at once (110), the second by 0.6 s (120)
        // and the third by 1.6 s (130). Armor ends at 20 + 3 × 2 = 26.
        boost.Apply(player.gameObject, 3, 0.5f);
        Assert.Equal(110, player.health);
        Host.RunFor(0.6f);
        Assert.Equal(120, player.health);
        Host.RunFor(1f);
        Assert.Equal(130, player.health);
        Assert.Equal(26, player.armor);
    }
}
