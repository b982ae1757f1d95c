/*
 * Spins target, or this object when none is set, by rotation times speed degrees per second.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {
	
	public GameObject target;
	public Vector3 rotation;
	public float speed;

	void Start () {
	
		if (target == null)
			target = gameObject;
	}
	
	void Update () {
				
		target.transform.Rotate(rotation*speed*Time.deltaTime);

	}
}
