/*
 * Interaction that has the source character drag the character on this object. The check needs
 * both characters and asks the source whether it can drag. The action starts the drag, and
 * stopping ends it.
 */
using UnityEngine;
using System.Collections;
using BehaviorDesigner.Runtime.Tasks;

public class DragInteraction : ObjectInteraction {
	
	protected override IEnumerator OnInteract (GameObject source, Vector3 hitPos)
	{
		
		CharacterControl cc = source.GetComponent<CharacterControl>();
		if( cc != null ){
			cc.Drag( GetTarget().GetComponent<CharacterControl>() );
			// Polls every frame so the base interaction coroutine waits here until the drag ends.
			while(cc.IsDragging(true)){
				yield return new WaitForEndOfFrame();
			}
		}		
		yield return null;
	}
	
	protected override void OnStop(){
		CharacterControl cc = GetSource().GetComponent<CharacterControl>();
		if( cc != null ){
			cc.StopDrag();
		}
	}
	
	protected override bool OnCheck (GameObject source, Vector3 hitPos)
	{
		CharacterControl thiscc = GetTarget().GetComponent<CharacterControl>();
		CharacterControl cc = source.GetComponent<CharacterControl>();
		if(thiscc && cc){
			return cc.CanDrag( thiscc );
		}
		return false;
	}

}
