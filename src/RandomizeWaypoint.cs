/*
 * Moves this object onto a random unused marker from RandomMarker._rm and claims it. It uses a
 * sniper marker if sniper is set and any other marker otherwise, redrawing until one matches;
 * with none of its kind free it stays where it is.
 * Tutorials skip it.
 */
using UnityEngine;

public class RandomizeWaypoint : MonoBehaviour {

	public bool sniper;

	void Start () {

		if (QuickGameManager.isTutorial())
			return;

		RandomMarker rm = null;
		while (rm == null && System.Array.Exists(RandomMarker._rm, m => !m.isUsed && m.isSniperPos == sniper)) {
			rm = RandomMarker._rm[UnityEngine.Random.Range(0, RandomMarker._rm.Length)];
			if (!rm.isUsed) {
				if (sniper) {
					if (rm.isSniperPos) {
						rm.isUsed = true;
						transform.position = rm.transform.position;
					} else {
						rm = null;
					}
				} else {
					if (!rm.isSniperPos) {
						rm.isUsed = true;
						transform.position = rm.transform.position;
					} else {
						rm = null;
					}
				}
			} else {
				rm = null;
			}
		}
	}


}
