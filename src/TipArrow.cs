/*
 * Spins this object by rotattion degrees per second.
 */
using UnityEngine;

public class TipArrow : MonoBehaviour {

	public Vector3 rotattion;

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(rotattion*Time.deltaTime);
	}
}
