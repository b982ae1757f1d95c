/*
 * Button handler that copies this button's enemy counts and timings into QuickGameManager's static
 * fields, sets initFromStatic, and then asks the scene's MenuHandler to load its level. Static
 * fields stay set across the scene load.
 */
using UnityEngine;

public class LevelConfigButtonUI : MonoBehaviour {

    public HeavyDutyInspector.Scene level;

    public string levelID;

    public int nrOfSnipers = 1;
    public int nrOfGuards = 1;
    public float sniperRLOF = 5f;
    public float guardRLOF = 5f;
    public float sniperDT = 3.5f;
    public float guardDT = 0.2f;
    public void StartLevel() {
        QuickGameManager.initFromStatic = true;
        QuickGameManager.currentLevelID = levelID;
        QuickGameManager.i_nrOfSnipers = nrOfSnipers;
        QuickGameManager.i_nrOfGuards = nrOfGuards;
        QuickGameManager.i_sniperRLOF = sniperRLOF;
        QuickGameManager.i_guardRLOF = guardRLOF;
        QuickGameManager.i_sniperDT = sniperDT;
        QuickGameManager.i_guardDT = guardDT;
        // Needs a MenuHandler in the scene, and the cast turns level into the scene name that is
        // loaded.
        FindObjectOfType<MenuHandler>().StartLevel((string)level);
    }
}
