/*
 * Switches the level's UI panels on and off for level complete, game over, pause, messages and
 * skipping. A timed message is hidden by Update once its end time passes. ShowSkipUI stores the
 * two objects whose behavior trees OnSkip disables and enables. SelectObject hands selection to
 * the scene's InputManager.
 */
using UnityEngine;
using UnityEngine.UI;
using BehaviorDesigner.Runtime;

public class UiManager : MonoBehaviour {

	public GameObject levelCompleteUI;
	public GameObject gameOverUI;
	public GameObject pausedUI;
	public GameObject messageUI;
	public Text messageText;
	public GameObject skipUI;

	private float messageEndTime;
	private GameObject disableOnSkip;
	private GameObject enableOnSkip;

	void Update () {
		// An end time of 0 means no timeout. For example, a message shown at Time.time 5 for 3
		// seconds hides on the first Update at or after 8.
		if(messageEndTime > 0 && Time.time >= messageEndTime){
			messageEndTime = 0;
			messageUI.SetActive(false);
		}
	}

	public void ShowLevelCompleteUI(bool show){
		levelCompleteUI.SetActive(show);
	}

	public void ShowGameOverUI(bool show){
		gameOverUI.SetActive(show);
	}

	public void ShowPausedUI(bool show){
		pausedUI.SetActive(show);
	}

	/// <summary>
	/// Shows the message for displayTime seconds, or until replaced when displayTime is 0.
	/// </summary>
	public void ShowMessage(string text, float displayTime){
		messageText.text = text;
		messageUI.SetActive(true);
		messageEndTime = displayTime > 0 ? Time.time + displayTime : 0;
	}

	public bool IsShowingMessage(){
		return messageUI.activeSelf;
	}

	public void ShowSkipUI(bool show, GameObject disableBehaviorOnSkip, GameObject enableBehaviorOnSkip){
		disableOnSkip = disableBehaviorOnSkip;
		enableOnSkip = enableBehaviorOnSkip;
		skipUI.SetActive(show);
	}

	/// <summary>
	/// Called by the skip button.
	/// </summary>
	public void OnSkip(){
		// Each object given must carry a BehaviorTree, because its GetComponent result is used
		// without a check.
		if(disableOnSkip){
			disableOnSkip.GetComponent<BehaviorTree>().DisableBehavior();
		}
		if(enableOnSkip){
			enableOnSkip.GetComponent<BehaviorTree>().EnableBehavior();
		}
		skipUI.SetActive(false);
	}

	public bool SelectObject(GameObject objectToSelect){
		return FindObjectOfType<InputManager>().SelectObject(objectToSelect);
	}
}
