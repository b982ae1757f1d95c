/*
 * Loads the main menu, campaign and mission scenes through one coroutine. It hides the more-games
 * button, shows the loading indicator, waits until the end of the frame so the indicator is drawn,
 * and then calls Application.LoadLevel.
 */
using UnityEngine;
using System.Collections;

public class MenuHandler : MonoBehaviour {

    public GameObject rootLoadingIndicator;
    
    public string[] levels;
    public string[] levelsLD;
    public string[] campaigns;

    private bool isLowMemDevice;

    void Start() {
        rootLoadingIndicator.SetActive(false);
        // Sets timeScale back to 1 so this scene runs at normal speed even if an earlier scene
        // changed it.
        Time.timeScale = 1f;
    }
	
    public void GotoMainMenu() {
        StartCoroutine(LoadLevel("mainMenu"));
    }

    public void OpenCampaign(int cmp) {
        StartCoroutine(LoadLevel(campaigns[cmp]));
    }

    public void StartLevel(string levelName){
        StartCoroutine(LoadLevel(levelName));
    }

    public void StartMission(int mission) {
        // A mission of -1 selects the quick game scene, and any other value is an index into
        // levels.
        if (mission == -1) {
            StartCoroutine(LoadLevel("quick_game"));
        } else {
            StartCoroutine(LoadLevel(levels[mission]));
        }
    }

    IEnumerator LoadLevel(string levelName) {
        GameObject.Find("ButtonMoreGames").SetActive(false);
        rootLoadingIndicator.SetActive(true);
        yield return new WaitForEndOfFrame();
        Application.LoadLevel(levelName);
    }
}
