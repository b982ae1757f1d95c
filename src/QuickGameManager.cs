/*
 * Runs a quick-play level. Start optionally copies the static i_ settings into the instance
 * fields. It then either shows the tutorial, or removes the tutorial NPCs, spawns the configured
 * snipers and guards, and places the player on a marker at the end of that frame. Update checks
 * GameManager's alive-NPC count every frame, records kills and completions in PlayerPrefs, and
 * calls LevelComplete once when no NPCs remain. currentLevelID is shared with RandomMarker, which
 * reads it in Awake to seed placement, so it must be set before the scene starts.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

public class QuickGameManager : MonoBehaviour {	

	/// <summary>
	/// When true, Start replaces the inspector values with the static i_ fields, so those fields
	/// can be set before the scene loads.
	/// </summary>
	public static bool initFromStatic;
	public static string currentLevelID;

	public GameObject sniperObject;
	public GameObject guardObject;
	public GunWeapon weaponSniper;
	public GunWeapon weaponGuard;
	public GameObject tutorial;
	public GameObject introBehavior;	
    public Text npcCounter;
	public int nrOfSnipers = 1;
	public int nrOfGuards = 1;
	public float sniperRLOF = 5;
	public float guardRLOF = 5;
	public float sniperDT = 3.5f;
	public float guardDT = 0.2f;
	private GameManager _gm;
	private bool _completed;

	public static int i_nrOfSnipers = 1;
	public static int i_nrOfGuards = 1;
	public static float i_sniperRLOF = 5;
	public static float i_guardRLOF = 5;
	public static float i_sniperDT = 3.5f;
	public static float i_guardDT = 0.2f;

	public static bool isTutorial() {
		return (!string.IsNullOrEmpty(currentLevelID) && currentLevelID == "tutorial");
	}

	void Start () {
		_gm = FindObjectOfType<GameManager>();

		if (initFromStatic) {
			nrOfSnipers = i_nrOfSnipers;
			nrOfGuards = i_nrOfGuards;
			sniperRLOF = i_sniperRLOF;
			guardRLOF = i_guardRLOF;
			sniperDT = i_sniperDT;
			guardDT = i_guardDT;
		}

		if (isTutorial()) {
			tutorial.SetActive(true);
			StartCoroutine(LateInitTutorial());
		} else {
			CreateLevel();
			if (introBehavior) {
				introBehavior.SendMessage("EnableBehavior"); 
			}
			StartCoroutine(LateInitLevel());
		}
		
	}

	IEnumerator LateInitTutorial() {
		yield return new WaitForEndOfFrame();

		GameObject.Find("GuardTUTORIAL").transform.GetChild(0).GetComponent<CharacterControl>().BlockOrders(true);
		GameManager.instance.currentPlayer.MoveNoNavigation(GameObject.Find("playerStart").transform, 0, false);
	}

	IEnumerator LateInitLevel() {
		yield return new WaitForEndOfFrame();
		// These four levels keep the player's scene position. Every other level redraws until it
		// hits an unused non-sniper marker and claims it, so no later pick lands on the same
		// marker; with none free the player keeps the scene position.
		if (currentLevelID != "alpha" && currentLevelID != "bravo" && currentLevelID != "golf" && currentLevelID != "kilo") {
			RandomMarker rm = null;
			while (rm == null && System.Array.Exists(RandomMarker._rm, m => !m.isUsed && !m.isSniperPos)) {
				rm = RandomMarker._rm[UnityEngine.Random.Range(0, RandomMarker._rm.Length)];
				if (!rm.isUsed) {
					if (rm.isSniperPos) {
						rm = null;
					} else {
						rm.isUsed = true;
					}
				} else {
					rm = null;
				}
			}
			if (rm != null) GameManager.instance.currentPlayer.MoveNoNavigation(rm.transform, 0, false);			
		} 
	}

	private void CreateLevel() {		
		Destroy(GameObject.Find("EliteSniperTUTORIAL"));
		Destroy(GameObject.Find("GuardTUTORIAL"));

		// The counts are consumed: with three snipers, three prefabs are instantiated and
		// nrOfSnipers ends at 0.
		while (nrOfSnipers > 0) {
			var g = Instantiate(sniperObject);
			SetWeaponProps(g, true);
			nrOfSnipers--;
		}

		while (nrOfGuards > 0) {
			var g = Instantiate(guardObject);
			SetWeaponProps(g, false);
			nrOfGuards--;
		}		
	}

	private void SetWeaponProps(GameObject g, bool isSniper) {
		var c = g.GetComponentInChildren<GunWeapon>();
		if (isSniper) {
			c.MaxFireDelayTime = sniperDT;
			c.randomizeLineOfFire = sniperRLOF;
		} else {
			c.MaxFireDelayTime = guardDT;
			c.randomizeLineOfFire = guardRLOF;
		}				
	}

	public void TestLevelComplete() {
		var npcs = _gm.GetAliveNPCs();
		foreach (var npc in npcs) {
			npc.Die();
		}
	}

	private int lastCount = -1;

	void Update () {
		if (_completed) return;

		if (lastCount == -1) lastCount = _gm.GetAliveNPCsCount();

		// A drop in the count adds one kill per NPC lost, so a drop from 5 to 3 in one frame
		// records 2; a rise records none.
		if (lastCount != _gm.GetAliveNPCsCount()) {			
			PlayerPrefs.SetInt("quick_game.kills", PlayerPrefs.GetInt("quick_game.kills", 0)+System.Math.Max(0, lastCount-_gm.GetAliveNPCsCount()));
			PlayerPrefs.Save();
			lastCount = _gm.GetAliveNPCsCount();
		}

        if (npcCounter)
        {
            npcCounter.text = ""+_gm.GetAliveNPCsCount();
        }
		// _completed stops this from running again. For level bravo, it increments
		// bravo.completed.
		if (_gm.GetAliveNPCsCount() == 0 && !_completed)
		{
			if (!string.IsNullOrEmpty(currentLevelID)) {
				Debug.Log(currentLevelID);
				PlayerPrefs.SetInt(currentLevelID + ".completed", PlayerPrefs.GetInt(currentLevelID+".completed", 0)+1);
				PlayerPrefs.Save();
			}
			_completed = true;
			_gm.LevelComplete();
		}
	}
}
