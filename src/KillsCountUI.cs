/*
 * Reads the stored kill total from PlayerPrefs once at Start and shows it on this object's Text
 * component, using 0 when no value is stored.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillsCountUI : MonoBehaviour {

    private Text _txt;
    private void Start() {
        _txt = GetComponent<Text>();
        _txt.text = "KILLS: " + PlayerPrefs.GetInt("quick_game.kills", 0).ToString();
    }
}
