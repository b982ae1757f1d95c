/*
 * Tests for the main menu, the quick-game setup, the counters a level keeps, and the game-control
 * tasks. Each test builds or loads a scene through Host, steps frames or simulated seconds, and
 * then checks the loaded scene name, the PlayerPrefs counters, UI objects found by path, and the
 * characters registered with GameManager.instance. QuickGameManager is set up through static
 * fields, so StartQuickGame writes them before the scene loads. Scenes supplies a level that has a
 * player and no spawning, and runs one-off behavior trees for a single frame.
 */
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.MotionX;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The quick-game scene with its QuickGameManager switched off: the player at the origin and no guards.
internal static class Scenes
{
    /// <summary>
    /// Passed to Host.RegisterScene or Host.Build as a scene builder. The manager object is
    /// deactivated right after GameBuilder.QuickGame creates it.
    /// </summary>
    public static void Level()
    {
        GameBuilder.QuickGame();
        Object.FindObjectOfType<QuickGameManager>().gameObject.SetActive(false);
    }

    /// <summary>
    /// The tree is enabled and then gets exactly one Host.Frame, so a task that needs more time
    /// still reports Running to the caller, which reads ExecutionStatus from the returned tree.
    /// </summary>
    public static BehaviorTree Run(params Task[] tasks)
    {
        BehaviorTree bt = GameBuilder.Tree(new GameObject("Tree"), false, tasks);
        bt.EnableBehavior();
        Host.Frame();
        return bt;
    }
}

public class MenuAndLevelTests : TestBase
{
    /// <summary>
    /// Takes the first RandomizeWaypoint whose sniper flag matches, in FindObjectsOfType order, and
    /// returns the GunWeapon below it. First throws if no such enemy exists, so the callers need at
    /// least one guard and one sniper in the scene.
    /// </summary>
    private static GunWeapon GunOf(bool sniper)
    {
        return Object.FindObjectsOfType<RandomizeWaypoint>().First(w => w.sniper == sniper).GetComponentInChildren<GunWeapon>();
    }

    /// <summary>
    /// The static fields are set before LoadScene so they are already in place when the scene's
    /// QuickGameManager starts. The extra action runs inside the scene build, right after
    /// GameBuilder.QuickGame. Objects it adds, or static values it overrides (as the sniper count
    /// is overridden later), are therefore present before the 0.05 s of play that lets the level
    /// set itself up.
    /// </summary>
    private static void StartQuickGame(string levelID, int guards, System.Action extra = null)
    {
        QuickGameManager.initFromStatic = true;
        QuickGameManager.currentLevelID = levelID;
        QuickGameManager.i_nrOfSnipers = 1;
        QuickGameManager.i_nrOfGuards = guards;
        Host.RegisterScene("quick_game", () =>
        {
            GameBuilder.QuickGame();
            extra?.Invoke();
        });
        Host.LoadScene("quick_game");
        Host.RunFor(0.05f);
    }

    [Fact]
    public void LevelButtonCarriesItsSettingsAndLoadsItsSceneAtTheEndOfTheFrame()
    {
        Host.LoadScene("mainMenu");
        Host.Frame();
        GameObject indicator = Object.FindObjectOfType<MenuHandler>().rootLoadingIndicator;
        GameObject moreGames = GameObject.Find("ButtonMoreGames");
        LevelConfigButtonUI button = Object.FindObjectOfType<LevelConfigButtonUI>();
        button.guardDT = 0.7f;
        button.sniperRLOF = 2f;

        // StartLevel only prepares the switch at first: the loading indicator turns on and the
        // more-games button turns off while mainMenu stays loaded. The scene changes once two
        // further frames have run.
        button.StartLevel();

        Assert.True(indicator.activeSelf);
        Assert.False(moreGames.activeSelf);
        Assert.Equal("mainMenu", Application.loadedLevelName);
        Host.Frame();
        Host.Frame();
        Assert.Equal("quick_game", Application.loadedLevelName);
        Assert.Equal("quick", QuickGameManager.currentLevelID);
        // Three NPCs are alive with the button's own counts. Its guardDT and sniperRLOF reach the
        // guard's MaxFireDelayTime and the sniper's randomizeLineOfFire.
        Assert.Equal(3, GameManager.instance.GetAliveNPCsCount());
        Assert.Equal(0.7f, GunOf(false).MaxFireDelayTime);
        Assert.Equal(2f, GunOf(true).randomizeLineOfFire);
    }

    [Theory]
    [InlineData("menu", 0, "mainMenu")]
    [InlineData("campaign", 1, "camp1")]
    [InlineData("mission", -1, "quick_game")]
    [InlineData("mission", 0, "level0")]
    public void MenuButtonsLoadTheirScenes(string button, int index, string scene)
    {
        // The target scenes reuse the main-menu builder, so any of them can load. The start scene
        // gives each case a fresh MenuHandler whose campaigns and levels arrays are set below.
        Host.RegisterScene("camp1", GameBuilder.MainMenu);
        Host.RegisterScene("level0", GameBuilder.MainMenu);
        Host.RegisterScene("start", GameBuilder.MainMenu);
        Host.LoadScene("start");
        MenuHandler menu = Object.FindObjectOfType<MenuHandler>();
        menu.campaigns = new[] { "camp0", "camp1" };
        menu.levels = new[] { "level0" };
        Host.Frame();

        // "campaign" with index 1 opens campaigns[1] ("camp1"). For "mission", index -1 loads
        // quick_game and index 0 loads levels[0] ("level0").
        if (button == "menu")
        {
            menu.GotoMainMenu();
        }
        else if (button == "campaign")
        {
            menu.OpenCampaign(index);
        }
        else
        {
            menu.StartMission(index);
        }
        Host.Frame();

        Assert.Equal(scene, Application.loadedLevelName);
    }

    [Fact]
    public void QuickGameSpawnsConfiguredEnemiesOnFreeMarkersAndPlacesThePlayer()
    {
        QuickGameManager.i_guardDT = 0.9f;
        QuickGameManager.i_guardRLOF = 1.5f;
        QuickGameManager.i_sniperDT = 4f;
        QuickGameManager.i_sniperRLOF = 0.5f;
        BehaviorTree intro = null;
        StartQuickGame("quick", 2, () =>
        {
            new GameObject("EliteSniperTUTORIAL");
            new GameObject("GuardTUTORIAL");
            intro = GameBuilder.Tree(new GameObject("Intro"), false, new BlockAllGameInput { block = false });
            Object.FindObjectOfType<QuickGameManager>().introBehavior = intro.gameObject;
        });

        // GameObject.Find returns only active objects, so a null here means the object is gone or
        // inactive.
        Assert.Null(GameObject.Find("EliteSniperTUTORIAL"));
        Assert.Null(GameObject.Find("GuardTUTORIAL"));
        Assert.Equal(TaskStatus.Success, intro.ExecutionStatus);
        RandomizeWaypoint[] enemies = Object.FindObjectsOfType<RandomizeWaypoint>();
        // Two guards plus one sniper make three enemies. The sniper stands at (0, 0, 12), while
        // the guards and the player each take a different free non-sniper marker that is then
        // flagged isUsed.
        Assert.Equal(3, enemies.Length);
        Assert.Equal(new Vector3(0, 0, 12), enemies.Single(e => e.sniper).transform.position);
        RandomMarker[] free = Object.FindObjectsOfType<RandomMarker>().Where(m => !m.isSniperPos).ToArray();
        Vector3[] placed = enemies.Where(e => !e.sniper).Select(e => e.transform.position)
            .Append(GameManager.instance.currentPlayer.transform.position).ToArray();
        Assert.All(placed, p => Assert.Contains(free, m => m.transform.position == p && m.isUsed));
        Assert.Equal(3, placed.Distinct().Count());
        Assert.Equal(0.9f, GunOf(false).MaxFireDelayTime);
        Assert.Equal(1.5f, GunOf(false).randomizeLineOfFire);
        Assert.Equal(4f, GunOf(true).MaxFireDelayTime);
        Assert.Equal(0.5f, GunOf(true).randomizeLineOfFire);
        Assert.Equal("3", GameObject.Find("UI/Canvas/NpcCounter").GetComponent<Text>().text);
    }

    [Fact]
    public void TutorialShowsItselfBlocksItsGuardAndPutsThePlayerAtStart()
    {
        GameObject tutorial = null;
        CharacterControl guard = null;
        StartQuickGame("tutorial", 2, () =>
        {
            tutorial = new GameObject("Tutorial");
            tutorial.SetActive(false);
            Object.FindObjectOfType<QuickGameManager>().tutorial = tutorial;
            guard = GameBuilder.Character("Guard", new Vector3(5, 0, 0), false);
            guard.transform.parent = new GameObject("GuardTUTORIAL").transform;
            new GameObject("playerStart").transform.position = new Vector3(-3, 0, 4);
        });

        Assert.True(tutorial.activeSelf);
        Assert.True(guard.IsBlockingOrders());
        Assert.Equal(new Vector3(-3, 0, 4), GameManager.instance.currentPlayer.transform.position);
        Assert.Empty(Object.FindObjectsOfType<RandomizeWaypoint>());
    }

    [Fact]
    public void EnemiesAndPlayerBeyondTheFreeMarkersOfTheirKindStayPut()
    {
        // Four guards and two snipers give six NPCs, more than the level has markers for. Every
        // marker ends up used, and the enemies left over still count as alive.
        StartQuickGame("quick", 4, () => QuickGameManager.i_nrOfSnipers = 2);

        Assert.Equal(6, GameManager.instance.GetAliveNPCsCount());
        Assert.All(Object.FindObjectsOfType<RandomMarker>(), m => Assert.True(m.isUsed));
    }

    [Fact]
    public void NamedLevelsKeepThePlayersScenePosition()
    {
        // A level id other than "quick" still spawns 2 + 1 enemies but leaves the player at the
        // origin, where the scene put it.
        StartQuickGame("alpha", 2);

        Assert.Equal(3, GameManager.instance.GetAliveNPCsCount());
        Assert.Equal(Vector3.zero, GameManager.instance.currentPlayer.transform.position);
    }

    [Fact]
    public void EachNpcLostCountsOneKillAndTheLastCompletesTheLevelOnce()
    {
        StartQuickGame("quick", 2);
        CharacterControl[] npcs = GameManager.instance.GetAliveNPCs();

        // After two of the three NPCs die, the kill counter for the scene is 2 and the on-screen
        // counter shows the one left.
        npcs[0].Die();
        npcs[1].Die();
        Host.Frame();
        Assert.Equal(2, PlayerPrefs.GetInt("quick_game.kills", 0));
        Assert.Equal("1", GameObject.Find("UI/Canvas/NpcCounter").GetComponent<Text>().text);
        // After TestLevelComplete and half a second, the kills reach 3. Completion is counted once
        // under the level id ("quick") and once under the scene name ("quick_game"), and
        // KillsCountUI formats the total as "KILLS: 3".
        Object.FindObjectOfType<QuickGameManager>().TestLevelComplete();
        Host.RunFor(0.5f);

        Assert.Equal(3, PlayerPrefs.GetInt("quick_game.kills", 0));
        Assert.Equal(1, PlayerPrefs.GetInt("quick.completed", 0));
        Assert.True(GameObject.Find("UI/Canvas/LevelComplete").activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("quick_game.completed", 0));
        Text kills = new GameObject("Kills").AddComponent<Text>();
        kills.gameObject.AddComponent<KillsCountUI>();
        Host.Frame();
        Assert.Equal("KILLS: 3", kills.text);
    }

    [Theory]
    [InlineData("ab", 195)]
    [InlineData(null, 1)]
    public void MarkersSeedRandomFromTheLevelId(string levelID, int seed)
    {
        QuickGameManager.currentLevelID = levelID;
        // The seed is set to 7 first so the assertion shows that the new marker replaced it. 195
        // equals 97 + 98, the character codes of 'a' and 'b'. A null id gives 1.
        Random.seed = 7;

        Host.Build(() => new GameObject("Marker").AddComponent<RandomMarker>());

        Assert.Equal(seed, Random.seed);
    }

    [Fact]
    public void PlayerDeathRunsTheGameOverTreeThatCountsAndShowsGameOver()
    {
        Host.RegisterScene("level", Scenes.Level);
        Host.LoadScene("level");
        Host.Frame();

        CharacterControl player = GameManager.instance.currentPlayer;
        // The player dies, then takes a hit while dead. The failure is still counted once under
        // the scene name, and the GameOver panel appears.
        player.Die();
        Host.RunFor(0.1f);
        player.SendMessage("OnWeaponHit", 10);
        Host.RunFor(0.1f);

        Assert.Equal(1, PlayerPrefs.GetInt("level.failed", 0));
        Assert.True(GameObject.Find("UI/Canvas/GameOver").activeSelf);
        // With show set to false, the task hides the panel again, so GameObject.Find no longer
        // sees it.
        Scenes.Run(new ShowGameOverUI { show = false });
        Assert.Null(GameObject.Find("UI/Canvas/GameOver"));
    }

    [Fact]
    public void LdLevelCountsCompletionAndFailureUnderItsPlainName()
    {
        Host.RegisterScene("alpha[ld]", Scenes.Level);
        Host.LoadScene("alpha[ld]");
        Host.Frame();

        // Both tasks run in one tree and succeed. With the "[ld]" suffix, the counters land under
        // the plain name "alpha", none land under the full scene name, and the LevelComplete panel
        // shows.
        BehaviorTree bt = Scenes.Run(new SetLevelComplete(), new SetGameOver());

        Assert.Equal(TaskStatus.Success, bt.ExecutionStatus);
        Assert.Equal(1, PlayerPrefs.GetInt("alpha.completed", 0));
        Assert.Equal(1, PlayerPrefs.GetInt("alpha.failed", 0));
        Assert.Equal(0, PlayerPrefs.GetInt("alpha[ld].completed", 0));
        Assert.True(GameObject.Find("UI/Canvas/LevelComplete").activeSelf);
    }

    [Theory]
    [InlineData(typeof(SetLevelComplete))]
    [InlineData(typeof(SetGameOver))]
    [InlineData(typeof(BlockAllGameInput))]
    [InlineData(typeof(ShowGameOverUI))]
    [InlineData(typeof(SelectObjectUI))]
    [InlineData(typeof(ShowSkipUI))]
    public void GameTasksFailWithoutTheirManager(System.Type task)
    {
        // No level is built here, so each task is run without a GameManager or UI and has to
        // report Failure after its single frame.
        BehaviorTree bt = Scenes.Run((Task)System.Activator.CreateInstance(task));

        Assert.Equal(TaskStatus.Failure, bt.ExecutionStatus);
    }

    [Fact]
    public void PauseStopsTheGameBehindItsPanelAndResumeRestartsIt()
    {
        Host.Build(Scenes.Level);
        Host.Frame();
        GameManager gm = GameManager.instance;
        // The move order is given before the pause. The player stays at the origin for the half
        // second of pause and leaves it only after ResumeGame.
        gm.currentPlayer.MoveTo(new Vector3(3, 0, 0));

        gm.PauseGame();
        Host.RunFor(0.5f);

        Assert.True(gm.IsAllGameInputBlocked());
        Assert.True(GameObject.Find("UI/Canvas/Paused").activeSelf);
        Assert.Equal(Vector3.zero, gm.currentPlayer.transform.position);
        gm.ResumeGame();
        Host.RunFor(0.5f);
        Assert.False(gm.IsAllGameInputBlocked());
        Assert.Null(GameObject.Find("UI/Canvas/Paused"));
        Assert.NotEqual(Vector3.zero, gm.currentPlayer.transform.position);
    }

    [Fact]
    public void RestartExitAndLoadLevelTaskLoadTheirScenes()
    {
        Host.RegisterScene("level", Scenes.Level);
        Host.LoadScene("level");
        Host.Frame();
        GameManager first = GameManager.instance;

        // A reload destroys the old manager; Unity's overloaded == makes a destroyed object
        // compare equal to null, while a new instance takes its place.
        first.RestartLevel();
        Host.Frame();
        Assert.True(first == null && GameManager.instance != null);
        GameManager restarted = GameManager.instance;
        // An empty levelName reloads the current scene. A named one loads that scene, here coming
        // back from mainMenu after ExitToMenu.
        Scenes.Run(new LoadLevel { levelName = "" });
        Assert.True(restarted == null && GameManager.instance != null);
        Assert.Equal("level", Application.loadedLevelName);
        GameManager.instance.ExitToMenu();
        Host.Frame();
        Assert.Equal("mainMenu", Application.loadedLevelName);
        Scenes.Run(new LoadLevel { levelName = "level" });
        Assert.Equal("level", Application.loadedLevelName);
    }

    [Fact]
    public void BlockAllGameInputTaskBlocksAndUnblocks()
    {
        Host.Build(Scenes.Level);
        Host.Frame();

        Scenes.Run(new BlockAllGameInput());
        // The blocked state is read between the two runs because the second run, with block set to
        // false, lifts it again.
        bool blocked = GameManager.instance.IsAllGameInputBlocked();
        Scenes.Run(new BlockAllGameInput { block = false });

        Assert.True(blocked);
        Assert.False(GameManager.instance.IsAllGameInputBlocked());
    }
}
