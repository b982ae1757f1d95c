/*
 * Logs this object's position once a second with prefix. When distanceWith is set, it also logs
 * the distance to it. The coroutine runs until the object is deactivated or destroyed.
 */
using UnityEngine;
using System.Collections;

public class ShowPos : MonoBehaviour {
	
	public Transform distanceWith;
	public string prefix = string.Empty;

	void Start () {
		StartCoroutine(UpdatePos());
	}


	IEnumerator UpdatePos() {
		while (true) {
			if (distanceWith) {
				Debug.Log(prefix + " pos = " + transform.position + " distance = " + Vector3.Distance(transform.position, distanceWith.position));
			} else {
				Debug.Log(prefix + " pos = " + transform.position);
			}
			yield return new WaitForSeconds(1);
		}
	}

	void Update () {
	
	}
}
