using UnityEngine;
using System.Collections;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class ObjectInteraction : MonoBehaviour {

	public bool showInUI = true;
	public bool allowDefaultActivation = true;
	public string label;

	public BehaviorTree behaviorBefore;
	public BehaviorTree behaviorDuring;
	public BehaviorTree behaviorAfter;
	public bool waitForDuringComplete = true;
	
	// Cache variables
	private GameObject _target;
	private GameObject _source;
	private Vector3 _hitPos;
	
	/// <summary>
	/// This is used to determine if a behavior is giong on or not
	/// </summary>
	private bool isBusy;
	
	/// <summary>
	/// On Awake we cache the target object
	/// </summary>
	void Awake(){
		_target = gameObject;
	}
	
	/// <summary>
	/// Gets the target.
	/// </summary>
	/// <returns>The target.</returns>
	public GameObject GetTarget(){
		return _target;
	}

	/// <summary>
	/// Gets the source.
	/// </summary>
	/// <returns>The source.</returns>
	public GameObject GetSource(){
		return _source;
	}
	
	public string GetLabel(){
		return label == null? string.Empty: label;
	}

	/// <summary>
	/// Determines whether this instance is busy.
	/// </summary>
	/// <returns><c>true</c> if this instance is busy; otherwise, <c>false</c>.</returns>
	public bool IsBusy(){
		return isBusy;
	}

	
	/// <summary>
	/// Check if we can do the interaction..
	/// </summary>
	/// <returns>The func.</returns>
	/// <param name="source">Source.</param>
	/// <param name="hitPos">Hit position.</param>
	public bool Check(GameObject source, Vector3 hitPos){
		return OnCheck( source, hitPos );
	}
	
	/// <summary>
	/// Performs the interaction
	/// </summary>
	/// <param name="source">Source.</param>
	/// <param name="hitPos">Hit position.</param>
	public void Interact(GameObject source, Vector3 hitPos){
		StartCoroutine( InteractCoroutine( source, hitPos) );
	}
	
	/// <summary>
	/// Handles the interaction here.
	/// </summary>
	/// <returns>The coroutine.</returns>
	/// <param name="source">Source.</param>
	/// <param name="hitPos">Hit position.</param>
	private IEnumerator InteractCoroutine(GameObject source, Vector3 hitPos){
		_source = source;
		_hitPos = hitPos;		
		isBusy = true;
		
		
		if(behaviorBefore != null){
			behaviorBefore.EnableBehavior();
			while(behaviorBefore.ExecutionStatus == TaskStatus.Running){
				yield return new WaitForEndOfFrame();
			}
		}


		// Start a coroutine that handles the during behavior
		StartCoroutine( StartDuringBehavior() );
		
		if(isBusy){
			yield return StartCoroutine(OnInteract(source, hitPos));		
		}

		
		// We have kept the behaviorDuring running, so not we can just check if it has completed..
		if(isBusy && waitForDuringComplete && behaviorDuring != null){
			while(behaviorDuring.ExecutionStatus == TaskStatus.Running){
				yield return new WaitForEndOfFrame();
			}
		}
		
		if(isBusy && behaviorAfter != null){
			behaviorAfter.EnableBehavior();
			while(behaviorAfter.ExecutionStatus == TaskStatus.Running){
				yield return new WaitForEndOfFrame();
			}
		}
		
		isBusy = false;
		
	}
	
	/// <summary>
	/// Stops the interaction.
	/// </summary>
	public void StopInteraction(){
		if(behaviorBefore != null){
			behaviorBefore.DisableBehavior();			
		}
		if(behaviorDuring != null){
			behaviorDuring.DisableBehavior();
		}
		if(behaviorAfter != null){
			behaviorAfter.DisableBehavior();			
		}
		isBusy = false;
		OnStop();
	}
	
	/// <summary>
	/// Starts the during behavior.
	/// </summary>
	/// <returns>The during behavior.</returns>
	protected IEnumerator StartDuringBehavior(){
		yield return new WaitForEndOfFrame();
		if(behaviorDuring != null && isBusy){
			behaviorDuring.EnableBehavior();		
		}
		yield return null;
	}
	
	/// <summary>
	/// Override this for abort handling
	/// </summary>
	protected virtual void OnStop(){
	}
	
	/// <summary>
	/// Override this for checking the process..
	/// </summary>
	/// <returns><c>true</c>, if check was oned, <c>false</c> otherwise.</returns>
	/// <param name="source">Source.</param>
	/// <param name="hitPos">Hit position.</param>
	protected virtual bool OnCheck(GameObject source, Vector3 hitPos){
		return true;
	}
	
	/// <summary>
	/// Override this for handling the actual action in the child
	/// </summary>
	/// <returns>The interact.</returns>
	/// <param name="source">Source.</param>
	/// <param name="hitPos">Hit position.</param>
	protected virtual IEnumerator OnInteract(GameObject source, Vector3 hitPos){				
		yield return new WaitForEndOfFrame();
	}
}
