using UnityEngine;
using UnityEngine.UI;

public class InteractionButtonUI : MonoBehaviour {

	public Text label;
	private ObjectInteraction theInteraction;
	private GameObject goParam;
	private Vector3 posParam;

	private InteractionsUIHandler iui;
	private RenderPath _rp;
	// Use this for initialization
	void Start () {
		iui = FindObjectOfType<InteractionsUIHandler>();
		_rp = FindObjectOfType<RenderPath>();
	}
	
	private bool isCancelUI;
	private bool isCancelInteraction;
	/// <summary>
	/// Does the interaction.
	/// </summary>
	public void DoInteraction(){


		if(GameManager.instance.IsAllGameInputBlocked()){
			return;
		}

		// hide the follow graphics..
		GameObject takeDownSelector = GameObject.Find("takeDownSelector");
		if(takeDownSelector){
			takeDownSelector.SetActive(false);
		}

		if(isCancelUI){
			// this is the cancel ui button
			iui.ClearUI();

			if(_rp){
				_rp.DisablePath();
			}

			return;
		}


		if(isCancelInteraction){
			// this is the cancel interaction button
			if(_rp){
				_rp.DisablePath();
			}

			if(theInteraction){
				theInteraction.StopInteraction();
			}

			iui.ClearUI();
		}else{
			// perform the interaction now..
			if(theInteraction){
				theInteraction.Interact(goParam, posParam);
			}

			iui.ClearUI();
		}

	}
	
	/// <summary>
	/// Sets the interaction.
	/// </summary>
	/// <param name="oi">Oi.</param>
	/// <param name="go">Go.</param>
	/// <param name="pos">Position.</param>
	public void SetInteraction(ObjectInteraction oi, GameObject go, Vector3 pos){
		isCancelInteraction = false;
		isCancelUI = false;

		theInteraction = oi;
		goParam = go;
		posParam = pos;
		
		if(label != null){
			label.text = oi.GetLabel();
		}
	}


	/// <summary>
	/// Sets the cancel interaction.
	/// </summary>
	/// <param name="oi">Oi.</param>
	public void SetCancelInteraction(ObjectInteraction oi){
		isCancelInteraction = true;
		isCancelUI = false;

		theInteraction = oi;
		goParam = null;

		if(label != null){
			label.text = "CANCEL";
		}
	}

	/// <summary>
	/// Sets the cancel UI.
	/// </summary>
	public void SetCancelUI(){
		isCancelInteraction = false;
		isCancelUI = true;

		theInteraction = null;
		goParam = null;
				
		if(label != null){
			label.text = "CANCEL";
		}
	}

}
