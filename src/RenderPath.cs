/*
 * Draws a navigation path as a line through its corners, and can also place and show a destination
 * marker, while DisablePath hides both. The line must be assigned before either call.
 */
using UnityEngine;

public class RenderPath : MonoBehaviour {

	public LineRenderer line;
	public GameObject destinationMarker;

	public void EnablePath(NavMeshPath path, Vector3 dest, CharacterControl cc){
		line.positionCount = path.corners.Length;
		for(int i = 0; i < path.corners.Length; i++){
			line.SetPosition(i, path.corners[i]);
		}
		line.enabled = true;

		if(destinationMarker){
			destinationMarker.transform.position = dest;
			destinationMarker.SetActive(true);
		}
	}

	public void DisablePath(){
		line.enabled = false;

		if(destinationMarker){
			destinationMarker.SetActive(false);
		}
	}
}
