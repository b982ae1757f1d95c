/*
 * Fills this object with interaction buttons cloned from buttonPrefab. A busy interaction gets a
 * cancel button and any other gets a normal one. The first normal button whose interaction allows
 * default activation is remembered for DoDefaultInteraction. ClearUI destroys every button and
 * forgets the default, so the list should be cleared before it is filled for a new target.
 */
using UnityEngine;
using System.Collections.Generic;

public class InteractionsUIHandler : MonoBehaviour {

	public GameObject buttonPrefab;

	private List<InteractionButtonUI> buttons = new List<InteractionButtonUI>();
	private InteractionButtonUI defaultButton;

	public void AddInteractionItem(ObjectInteraction oi, GameObject source, Vector3 pos){
		InteractionButtonUI button = AddButton();
		if(oi.IsBusy()){
			button.SetCancelInteraction(oi);
		}else{
			button.SetInteraction(oi, source, pos);
			if(defaultButton == null && oi.allowDefaultActivation){
				defaultButton = button;
			}
		}
	}

	public void AddCancelUI(){
		AddButton().SetCancelUI();
	}

	public void ClearUI(){
		foreach(InteractionButtonUI button in buttons){
			Destroy(button.gameObject);
		}
		buttons.Clear();
		defaultButton = null;
	}

	/// <summary>
	/// Does the first listed interaction that allows default activation.
	/// </summary>
	public void DoDefaultInteraction(){
		if(defaultButton != null){
			defaultButton.DoInteraction();
		}
	}

	private InteractionButtonUI AddButton(){
		// The prefab needs InteractionButtonUI on its root; otherwise a null is listed and the
		// call on it fails.
		GameObject go = Instantiate(buttonPrefab);
		go.transform.parent = transform;
		InteractionButtonUI button = go.GetComponent<InteractionButtonUI>();
		buttons.Add(button);
		return button;
	}
}
