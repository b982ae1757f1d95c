/*
 * Makes this object's Rigidbody follow a given Transform each physics step while attached. Attach
 * finds or adds the Rigidbody and makes it kinematic, and a newly added Rigidbody also gets a
 * CharacterJoint to connectedBody. Release makes the body non-kinematic again and disables the
 * component.
 */
using UnityEngine;

public class DragRigidbodyHelper : MonoBehaviour {
	
	private Transform _attach;
	private Rigidbody _rb;
	
	public void Attach(Transform t, Rigidbody connectedBody) {
		_attach = t;
		InitComponents(connectedBody);
		
		if(!enabled) {
			enabled = true;
		}
	}
	
	public void Release() {
		if(_attach) {
			_rb.isKinematic = false;
			_attach = null;
			
			enabled = false;
		}
	}
	
	private void InitComponents(Rigidbody connectedBody) {
		_rb = GetComponent<Rigidbody>();
		if(_rb == null) {
			_rb = gameObject.AddComponent<Rigidbody>();
			
			CharacterJoint cj = gameObject.AddComponent<CharacterJoint>();
			cj.connectedBody = connectedBody;
		}
		
		_rb.isKinematic = true;
		
	}
	
	void FixedUpdate()
	{
		if(_rb && _attach) {
			_rb.MovePosition(_attach.position);
		}
	}
}
