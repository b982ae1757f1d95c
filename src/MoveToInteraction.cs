using UnityEngine;
using System.Collections;
using BehaviorDesigner.Runtime.Tasks;

public class MoveToInteraction : ObjectInteraction {

	public Transform moveToMarker;
	public bool turnToTarget;


	protected override IEnumerator OnInteract (GameObject source, Vector3 hitPos)
	{
		// this script is used when using an object as a cover, or like a bed...
		// if we turn the source will face the target when the interaction is completed...

		abort = false;

		base.OnInteract (source, hitPos);

		if(moveToMarker != null){
			hitPos = moveToMarker.transform.position;
		}
		
		CharacterControl cc = source.GetComponent<CharacterControl>();
		if( cc ){
			cc.MoveTo( hitPos );
			while(cc.IsMoving(true) && !abort){
				yield return new WaitForEndOfFrame();
			}


			if(turnToTarget && !abort){
				cc.TurnTo( GetTarget().transform.position );
				while(cc.IsTurning() && !abort){
					yield return new WaitForEndOfFrame();
				}
			}

			if(abort){
				cc.StopMoveTo();
			}
		}
				
		yield return new WaitForEndOfFrame();
	}
	
	private bool abort = false;
	protected override void OnStop(){		
		abort = true;
	}
}
