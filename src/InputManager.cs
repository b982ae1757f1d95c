/*
 * Turns mouse and touch input into taps, double taps and drags in each LateUpdate, and does
 * nothing while the game manager blocks input. A tap raycasts into the scene and climbs from the
 * hit to the first transform that carries interactions. It then fills the interaction UI with the
 * ones whose check passes for the current player, adding a path preview or a selector marker. A
 * second tap on the same object within doubleTapTime runs the UI's default interaction. lastTap,
 * lastClickTime and _selected carry state between frames.
 */
using UnityEngine;
using System.Collections;

public class InputManager : MonoBehaviour {

	public LayerMask layerRaycast;

	private InteractionsUIHandler iui;
	private UnityEngine.EventSystems.EventSystem eventsystem;

	private float lastClickTime = 0;
	private GameManager _gm;
	private RenderPath _rp;

	public bool displayPlayerPath = true;
	private GameObject takeDownSelector;
	private Transform lastTap;
	public float doubleTapTime = 1;

	private bool pressed = false;
	private bool dragging = false;
	private Vector3 pressPos = Vector3.zero;
	/// <summary>
	/// A press becomes a drag once the pointer moves more than this many pixels from pressPos.
	/// </summary>
	private float draggingMargin = 12;
	private bool skipTakedownselect = false;

	/// <summary>
	/// Set when a press starts over UI, so releasing that press is not treated as a tap.
	/// </summary>
	private bool downOverUI = false;
	void Start () {
		_gm = FindObjectOfType<GameManager>();
		_rp = GetComponent<RenderPath>();
		eventsystem = GameObject.Find("UI/EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>();
		iui = GameObject.Find("UI/Canvas/InteractionUI").GetComponent<InteractionsUIHandler>();
		// takeDownSelector may be absent, since every use of it checks for null.
		takeDownSelector = GameObject.Find("takeDownSelector");
	}

	private GameObject _selected;
	
	/// <summary>
	/// Determines whether this instance is dragging.
	/// </summary>
	/// <returns><c>true</c> if this instance is dragging; otherwise, <c>false</c>.</returns>
	public bool IsDragging(){
		return dragging;
	}

	void LateUpdate () {

		if(_gm.IsAllGameInputBlocked()){
			return;
		}


		if(Input.GetMouseButtonDown(0)){
			if(IsInputOverUI()){
				downOverUI = true;
			}
		}

		// this will leave room for handling dragging etc.
		if(!dragging && Input.GetMouseButtonUp(0) && !downOverUI){
			// With doubleTapTime 1, a tap recorded at 3.0s and a release at 3.6s give 0.6 < 1, so
			// it counts as a double tap. Resetting to 0 makes the next release a single tap.
			if(Time.time - lastClickTime < doubleTapTime){
				OnDoubleTap();	
				lastClickTime = 0;
			}else{
				OnTap();	
				// Only a tap off the UI opens a double-tap window.
				if(!IsInputOverUI()){
					lastClickTime = Time.time;						
				}else{
					lastClickTime = 0;
				}
			}
		}




		// drag stuff
		if(Input.GetMouseButtonDown(0)){
			// Mouse down
			pressed = true;
			pressPos = Input.mousePosition;
		}else if(Input.GetMouseButtonUp(0)){
			// Mouse up
			pressed = false;
			// The tap test above already ran this frame, so a release that ends a drag is never
			// taken as a tap.
			dragging = false;

			downOverUI = false;
		}

		if(pressed && !dragging){
			// With a margin of 12, a move from (100,100) to (110,108) is about 12.8 pixels and
			// starts a drag.
			if(Vector3.Distance(Input.mousePosition, pressPos) > draggingMargin){
				dragging = true;
			}
		}


		// handle clear of tap positionas when we right click
		if(Input.GetMouseButtonDown(1)){
			// A right click cancels any pending double tap.
			lastTap = null;
			lastClickTime = 0;
		}
	}



	/// <summary>
	/// Shows an object's interactions without a raycast, at position zero. It sets
	/// skipTakedownselect so the selector marker stays hidden for this one fill, and always returns
	/// true.
	/// </summary>
	public bool SelectObject(GameObject objectToSelect){
		lastTap = null;
		iui.ClearUI();
		_ClearSelection();
		ObjectInteraction[] ois= FindInteractions(objectToSelect.transform);


		if( ois != null && ois.Length > 0){
			skipTakedownselect = true;
			FillInteractionsUI(ois, Vector3.zero);
		}
		return true;
	}

	
	/// <summary>
	/// on drag
	/// </summary>
	/// <param name="xdrag">Xdrag.</param>
	/// <param name="ydrag">Ydrag.</param>
	void OnDrag(float xdrag, float ydrag){		
	}
	
	/// <summary>
	/// on tap
	/// </summary>
	void OnTap(){

		lastTap = null;
		lastClickTime=0;

		iui.ClearUI();
		_ClearSelection();
		if(IsInputOverUI()){
			return;
		}
		
		if(Camera.main){
			RaycastHit thit = new RaycastHit();
			Ray screenray = Camera.main.ScreenPointToRay(Input.mousePosition);
			if( Physics.Raycast(screenray, out thit, Mathf.Infinity, layerRaycast) ){
				ObjectInteraction[] ois= FindInteractions(thit.transform);

				if( ois != null && ois.Length > 0){
					// Remembers the first interaction's transform for OnDoubleTap to compare
					// against.
					lastTap = ois[0].transform;
					FillInteractionsUI(ois, thit.point);
				}

			}
		}
	}


	/// <summary>
	/// Clears the info in.
	/// </summary>
	/// <returns>The info in.</returns>
	/// <param name="tm">Tm.</param>
	IEnumerator ClearInfoIn(float tm){
		yield return new WaitForSeconds(tm);
		FindObjectOfType<FPSHud>().SetExtraInfo(string.Empty );
	}

	void OnDoubleTap(){

		if(IsInputOverUI()){
			return;
		}

		if(lastTap == null){
			return;
		}

		if(Camera.main){
			RaycastHit thit = new RaycastHit();
			Ray screenray = Camera.main.ScreenPointToRay(Input.mousePosition);
			if( Physics.Raycast(screenray, out thit, Mathf.Infinity, layerRaycast) ){
				ObjectInteraction[] ois= FindInteractions(thit.transform);
				if( ois != null && ois.Length > 0){
					// The default interaction runs only when the second tap lands on the same
					// interaction object; otherwise the remembered tap is dropped.
					if(lastTap == ois[0].transform){
						iui.DoDefaultInteraction();
					}else{
						lastTap = null;
					}
				}
			}
		}
	}
	
	private bool IsInputOverUI(){
		if(eventsystem.IsPointerOverGameObject()){
			return true;
		}
		
		// Can be used for multiple fingers...
		foreach (Touch touch in Input.touches) {
			int id = touch.fingerId;
			if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(id)) {
				return true;
			}
		}
		
		return false;
	}
	
	private void FillInteractionsUI(ObjectInteraction[] ois, Vector3 pos){
		
		// clear
		iui.ClearUI();
		// Requires GameManager.instance and a current player; the player's current order is
		// cancelled before new options are listed.
		CharacterControl cp =  GameManager.instance.GetCurrentPlayer();
		// cancel current order
			cp.OrderCancel(false);
		// hide the take down selector
		EnableTakeDownSelector(false);
		
		
		foreach(ObjectInteraction oi in ois){

			// All interactions passed here come from one object, so _selected is set once and gets
			// OnSelectUI once.
			if(_selected == null){
				_selected = oi.gameObject;
				_selected.SendMessage("OnSelectUI", SendMessageOptions.DontRequireReceiver);
			}

			// Interactions hidden from the UI or failing their check for the current player are
			// left out entirely.
			if(oi.showInUI && oi.Check(cp.gameObject, pos) ){
				if(displayPlayerPath){
					if(oi is MoveToInteraction){
						NavMeshAgent pna = cp.GetComponent<NavMeshAgent>();
						if(pna != null){
							NavMeshPath pnp = new NavMeshPath();
							if(pna.CalculatePath(pos, pnp)){
								_rp.EnablePath(pnp, pos, cp);
							}
						}
					}
				}
				
				// Takedown and drag options replace the path preview with the selector marker. It
				// sits 0.1 above a living character's position and 0.1 below any other.
				if(oi is TakeDownInteraction || oi is DragInteraction){
					_rp.DisablePath();
					GameObject go = oi.GetTarget();
					Vector3 gop = go.transform.position;
					gop.y += 0.1f;
					CharacterControl cc = go.GetComponent<CharacterControl>();
					if(cc){
						gop = cc.GetPosition();
						if(cc.IsAlive()){
							gop.y += 0.1f;
						}else{
							gop.y -= 0.1f;
						}
					}
					if(!skipTakedownselect && takeDownSelector != null){
						takeDownSelector.transform.position = gop;
						EnableTakeDownSelector(true);
					}
				}
				
				// add this to the interaction UI
				iui.AddInteractionItem(oi, _gm.currentPlayer.gameObject, pos);
				
				
			}
		}
		
		// A cancel entry is added even if no option passed. The skip flag is then reset, so it
		// affects only the fill it was set for.
		iui.AddCancelUI();
		skipTakedownselect = false;
	}
	
	private void EnableTakeDownSelector(bool enabled){
		if(takeDownSelector != null){
			takeDownSelector.SetActive(enabled);
		}
	}
	
	private void _ClearSelection(){

		if(_selected){
			_selected.SendMessage("OnDeselectUI", SendMessageOptions.DontRequireReceiver);
			_selected = null;
		}
	}
	
	/// <summary>
	/// Starts from the character root when the hit belongs to a character, then walks up through
	/// the parents. Returns the interactions on the first transform that has any, or null if none
	/// is found.
	/// </summary>
	private ObjectInteraction[] FindInteractions(Transform thit){		
		Transform hit = thit;

		CharacterControl cc = CharacterUtil.GetCharacterRoot(hit.gameObject);
		if(cc){
			hit = cc.transform;
		}

		while(hit != null){
			ObjectInteraction[] ois= hit.gameObject.GetComponents<ObjectInteraction>();
			if(ois != null && ois.Length > 0){
				return ois;
			}
			hit = hit.parent;
		}

		return null;
	}
}
