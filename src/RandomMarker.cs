/*
 * Markers for placing NPCs and the player. The first marker to wake collects all markers into _rm
 * and seeds UnityEngine.Random from the level ID. Destroying any marker resets them all for the
 * next load.
 */
using UnityEngine;

public class RandomMarker : MonoBehaviour {
	
	public bool isUsed;
	public bool isSniperPos;

	public static RandomMarker[] _rm;

	void Awake () {
		if (_rm == null) {
			var seed = this.StringToSeed(QuickGameManager.currentLevelID);
			Debug.Log(seed);
			_rm = FindObjectsOfType<RandomMarker>();
			UnityEngine.Random.seed = seed;
		}
	}

	/// <summary>
	/// Sums the character codes, so "ab" gives 97+98 = 195. A null or empty string gives 1.
	/// </summary>
	private int StringToSeed(string s) {
		if (string.IsNullOrEmpty(s)) return 1;
		var res = 0;
		foreach (var c in s) {
			res += c;
		}
		return res;
	}

	void OnDestroy() {
		if (_rm != null) {
			foreach(var r in _rm) {
				r.isUsed = false;
			}
			_rm = null;
		}
	}
}
