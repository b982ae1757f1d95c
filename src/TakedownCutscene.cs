/*
 * Passes the takedown setup to the BehaviorTree on the same object. Start writes the guard,
 * camera, current player, the guard's takeDownMarker child, the trigger zone, both animation
 * clips, their lengths and their blend values into the tree's shared variables by name. The guard
 * must have a direct child named takeDownMarker.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

public class TakeDownCutscene : MonoBehaviour {
			
	public GameObject guard;	

	public AnimationClip playerClip;
	public float playerClipBlend;
	public AnimationClip guardClip;
	public float guardClipBlend;
	public Camera camera;
	public TriggerZone zone;
	public float playerClipLength = -1;
	public float guardClipLength = -1;
	private BehaviorTree _bt;

	void Start () {
		_bt = GetComponent<BehaviorTree>();

		SetGameObject("guard", guard);
		SetGameObject("camera", camera.gameObject);
		SetGameObject("player", GameManager.instance.GetCurrentPlayer().gameObject);
		SetGameObject("marker", guard.transform.Find("takeDownMarker").gameObject);
		SetGameObject("zone", zone.gameObject);

		SetObject("guardClip", guardClip);
		SetObject("playerClip", playerClip);

		SetFloat("guardClipLength", guardClipLength);
		SetFloat("playerClipLength", playerClipLength);
		SetFloat("guardClipLength", guardClipLength);
		SetFloat("playerClipLength", playerClipLength);
		SetFloat("guardClipBlend", guardClipBlend);
		SetFloat("playerClipBlend", playerClipBlend);
	}

	/// <summary>
	/// Each helper reads the named variable, casts it to the expected shared type, sets Value and
	/// writes it back. The tree must define each name with the matching type, or the cast throws or
	/// sv is null.
	/// </summary>
	private void SetFloat(string name, float f) {
		var sv = (SharedFloat)_bt.GetVariable(name);
		sv.Value = f;
		_bt.SetVariable(name, sv);
	}

	private void SetGameObject(string name, GameObject go) {
		var sv = (SharedGameObject)_bt.GetVariable(name);
		sv.Value = go;
		_bt.SetVariable(name, sv);
	}

	private void SetObject(string name, Object obj) {
		var sv = (SharedObject)_bt.GetVariable(name);
		sv.Value = obj;
		_bt.SetVariable(name, sv);
	}

	void Update () {
	
	}
}
