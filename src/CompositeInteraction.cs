/*
 * Runs a list of ObjectInteractions in turn from one Interact call, waiting for each to stop being
 * busy before moving on. Without loop it ends after the last entry. With loop it restarts at the
 * first entry, and with loop and pingPong it walks back and forth.
 */
using UnityEngine;
using System.Collections;

public class CompositeInteraction : ObjectInteraction {
	
	public bool loop = false;
	public bool pingPong = false;
	
	public ObjectInteraction[] interactionList;
	
	private bool directionStateFwd = true;
	
	private int pos = 0;
	
	
	
	protected override IEnumerator OnInteract(GameObject source, Vector3 hitPos) {
		base.OnInteract(source, hitPos);
		
		pos = 0;
		directionStateFwd = true;
		
		bool run = true;
		if(interactionList != null && interactionList.Length > 0) {
			// The walk also ends as soon as this interaction's own IsBusy turns false.
			while(run && IsBusy()) {
				ObjectInteraction oi = interactionList[pos];
				if(oi != null) {
					oi.Interact(source, hitPos);
					while(oi.IsBusy()) {
						yield return new WaitForEndOfFrame();
					}
				}
				
				if(directionStateFwd) {
					if(pos+1 < interactionList.Length) {
						pos += 1;
					} else {
						if(loop) {
							if(!pingPong) {
								// restart
								pos = 0;
	
							} else {
								// revere
								directionStateFwd = false;
								
								// Turning at either end steps one entry back, so an end entry is
								// not run twice in a row; with three entries the order is 0, 1, 2,
								// 1, 0, 1, 2.
								if(pos > 0) {
									pos -= 1;
								}
							}
						} else {
							// end - no loop
							run = false;
						}
					}
				} else { // REVERSE !
						if(pos-1 >= 0) {
							pos -= 1;
						} else {
							
							if(loop) {
								if(pingPong) {
									directionStateFwd = true;
									if(interactionList.Length > 1) {
										pos += 1;
									}
								}
							} else {
								// end - no loop
								run = false;
							}
						}
				}
				yield return null;
			}
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Stops only the entry the walk currently points at, and only if it is still busy.
	/// </summary>
	protected override void OnStop () {
		if(pos >= 0 && pos < interactionList.Length) {
			ObjectInteraction oi = interactionList[pos];
			if(oi != null) {
				if(oi.IsBusy()) {
					oi.StopInteraction();
				}
			}
		}
	}
	

}
