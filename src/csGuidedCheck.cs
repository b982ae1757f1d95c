/*
 * Holds a single lock flag, hidden from the Inspector, for other scripts to read.
 */
using UnityEngine;

public class csGuidedCheck : MonoBehaviour {

    [HideInInspector]
    public bool isLocked;
}
