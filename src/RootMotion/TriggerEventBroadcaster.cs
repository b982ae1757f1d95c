/*
 * Passes this object's trigger enter, stay and exit callbacks on to target under the same method
 * names by SendMessage. Nothing is sent while target is null, and a target without a matching
 * method is ignored.
 */
using UnityEngine;

namespace RootMotion {

	// Use for forwarding trigger events of child game objects to any other GameObject using messages
	public class TriggerEventBroadcaster : MonoBehaviour {

		public GameObject target;

		void OnTriggerEnter(Collider collider) {
			if (target != null) target.SendMessage("OnTriggerEnter", collider, SendMessageOptions.DontRequireReceiver);
		}

		void OnTriggerStay(Collider collider) {
			if (target != null) target.SendMessage("OnTriggerStay", collider, SendMessageOptions.DontRequireReceiver);
		}

		void OnTriggerExit(Collider collider) {
			if (target != null) target.SendMessage("OnTriggerExit", collider, SendMessageOptions.DontRequireReceiver);
		}

	}
}
