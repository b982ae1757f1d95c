/*
 * Interaction that has the source character take down the character on this object. The check asks
 * the source whether it can, the action starts the takedown and waits, and stopping ends it.
 */
using UnityEngine;
using System.Collections;
using BehaviorDesigner.Runtime.Tasks;

public class TakeDownInteraction : ObjectInteraction {
	
	protected override IEnumerator OnInteract (GameObject source, Vector3 hitPos)
	{
		
		CharacterControl cc = source.GetComponent<CharacterControl>();
		if( cc != null ){
			cc.TakeDown( GetTarget().GetComponent<CharacterControl>() );
			// Polls every frame so the base interaction coroutine waits until the takedown
			// finishes.
			while(cc.IsTakingDown(true)){
				yield return new WaitForEndOfFrame();
			}
		}		
		yield return null;
	}
	
	protected override void OnStop(){
		CharacterControl cc = GetSource().GetComponent<CharacterControl>();
		if( cc != null ){
			cc.StopTakeDown();
		}
	}
	
	protected override bool OnCheck (GameObject source, Vector3 hitPos)
	{
		CharacterControl cc = source.GetComponent<CharacterControl>();
		if( cc != null ){
			return cc.CanTakeDown( GetTarget().GetComponent<CharacterControl>() );
		}			
		return false;
	}
}
