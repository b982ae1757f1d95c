/*
 * Shows a line of extra text in the HUD by setting its Text's content.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSHud : MonoBehaviour {

	public Text extraInfo;

	public void SetExtraInfo(string info){
		extraInfo.text = info;
	}
}
