/*
 * While activated, asks this object's CharacterControl to drag target whenever no drag is active
 * or pending. When activated is cleared, it stops any active drag.
 */
using UnityEngine;

public class TestDrag : MonoBehaviour {

	public bool activated;
	public CharacterControl target;
	public Vector3 movement;

	private Rigidbody _rb;
	private float z;

	void Start () {
		_rb = GetComponent<Rigidbody>();
		z = transform.position.z;
	}
	
	void Update () {
		if (activated) {
			if (!GetComponent<CharacterControl>().IsDragging() && !GetComponent<CharacterControl>().IsDragPending() ) {
				Debug.Log("ASK FOR DRAG...");
				GetComponent<CharacterControl>().Drag(target);
			}
		} else {
			if (GetComponent<CharacterControl>().IsDragging())
				GetComponent<CharacterControl>().StopDrag();			
		}
	}
}
