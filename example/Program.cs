// The start: does Unity's part for the game. It loads the main menu, presses the quick-game level button as a
// player would, runs the level for a fixed span of game time and prints what came of it.
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        GameBuilder.RegisterScenes();
        Host.LoadScene("mainMenu");
        Host.Frame();
        Object.FindObjectOfType<LevelConfigButtonUI>().StartLevel();
        Host.RunFor(30f);

        GameManager gm = GameManager.instance;
        string level = QuickGameManager.currentLevelID;
        System.Console.WriteLine("Outcome: scene " + Application.loadedLevelName + ", alive NPCs " + gm.GetAliveNPCsCount()
            + ", player " + (gm.currentPlayer.IsAlive() ? "alive" : "dead")
            + ", quick_game.kills " + PlayerPrefs.GetInt("quick_game.kills", 0)
            + ", " + level + ".completed " + PlayerPrefs.GetInt(level + ".completed", 0)
            + ", quick_game.completed " + PlayerPrefs.GetInt("quick_game.completed", 0)
            + ", quick_game.failed " + PlayerPrefs.GetInt("quick_game.failed", 0));
        PlayerPrefs.Save();
    }
}
