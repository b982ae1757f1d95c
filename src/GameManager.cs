using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameManager : MonoBehaviour {

	public string mainMenu;
	public CharacterControl currentPlayer;	// The player being controlled
	public static GameManager instance;		// Instance of this class
	public float startTimescale = 1;		// the timescale for this game

	// UI stuff
	private UiManager _ui;

	// Camera
	private CameraManager _camMan;

	private bool blockAllGameInput;		// used to block game input

	void Awake () {
		instance = this;
		_ui = GameObject.FindObjectOfType<UiManager>();
		_camMan = GameObject.FindObjectOfType<CameraManager>();

		Time.timeScale = startTimescale;
	}
	
	void OnDestroy() {
		instance = null;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	/// <summary>
	/// Blocks all game input.
	/// </summary>
	/// <param name="block">If set to <c>true</c> block.</param>
	public void BlockAllGameInput(bool block){
		blockAllGameInput = block;
	}

	/// <summary>
	/// Determines whether this instance is all game input blocked the specified block.
	/// </summary>
	/// <returns><c>true</c> if this instance is all game input blocked the specified block; otherwise, <c>false</c>.</returns>
	public bool IsAllGameInputBlocked(){
		return blockAllGameInput || Time.timeScale == 0;
	}

	/// <summary>
	/// Gets the UI manager.
	/// </summary>
	/// <returns>The user interface manager.</returns>
	public UiManager GetUiManager(){
		return _ui;
	}

	/// <summary>
	/// Gets the camera manager.
	/// </summary>
	/// <returns>The camera manager.</returns>
	public CameraManager GetCameraManager(){
		return _camMan;
	}

	/// <summary>
	/// Gets the type of the current player.
	/// </summary>
	/// <returns>The current player.</returns>
	public CharacterControl GetCurrentPlayer(){
		return currentPlayer;
	}
	
	public void LevelComplete()	{
		string LN = GetNonOptimizedLevelName();
		Debug.Log("LEVEL -> " + LN);

		PlayerPrefs.SetInt( LN + ".completed", PlayerPrefs.GetInt(LN + ".completed", 0 ) + 1);
		_ui.ShowLevelCompleteUI(true);
	}

	private string GetNonOptimizedLevelName(){
		string LN = Application.loadedLevelName;
		if(LN.EndsWith("[ld]")){
			// we have an optimized level
			return LN.Replace("[ld]", string.Empty);
		}
		return LN;
	}
	
	public void GameOver()
	{
		string LN = GetNonOptimizedLevelName();
		PlayerPrefs.SetInt( LN + ".failed", PlayerPrefs.GetInt(LN + ".failed", 0 )+ 1);
		_ui.ShowGameOverUI(true);
	}
	
	public void RestartLevel()
	{
		Application.LoadLevel(Application.loadedLevelName);
	}
	
	public void ExitToMenu()
	{
		Application.LoadLevel(mainMenu);
	}
	
	public void PauseGame(){
		Time.timeScale = 0;
		_ui.ShowPausedUI(true);
	}

	public void ResumeGame(){
		Time.timeScale = startTimescale;
		_ui.ShowPausedUI(false);

	}

	/// <summary>
	/// Gets the alive N PCs count.
	/// </summary>
	/// <returns>The alive N PC s count.</returns>
	public int GetAliveNPCsCount(){
		return aliveNpc.Count;
	}

	/// <summary>
	/// Gets the dead NPC count.
	/// </summary>
	/// <returns>The dead NP c count.</returns>
	public int GetDeadNPCsCount(){
		return deadNpc.Count;
	}

	/// <summary>
	/// Gets the alive players count.
	/// </summary>
	/// <returns>The alive players count.</returns>
	public int GetAlivePlayersCount(){
		return alivePlayers.Count;
	}

	/// <summary>
	/// Gets the dead players count.
	/// </summary>
	/// <returns>The dead players count.</returns>
	public int GetDeadPlayersCount(){
		return deadPlayers.Count;
	}


	/// <summary>
	/// Gets all characters.
	/// </summary>
	/// <returns>The all characters.</returns>
	public CharacterControl[] GetAllCharacters(){
		return allCharacters.ToArray();
	}

	/// <summary>
	/// Gets the alive players.
	/// </summary>
	/// <returns>The alive players.</returns>
	public CharacterControl[] GetAlivePlayers(){
		return alivePlayers.ToArray();
	}

	/// <summary>
	/// Gets the alive NP cs.
	/// </summary>
	/// <returns>The alive N PC s.</returns>
	public CharacterControl[] GetAliveNPCs(){
		return aliveNpc.ToArray();
	}

	/// <summary>
	/// Gets the dead players.
	/// </summary>
	/// <returns>The dead players.</returns>
	public CharacterControl[] GetDeadPlayers(){
		return deadPlayers.ToArray();
	}

	/// <summary>
	/// Gets the dead NP cs.
	/// </summary>
	/// <returns>The dead N PC.</returns>
	public CharacterControl[] GetDeadNPCs(){
		return deadNpc.ToArray();
	}

	// Character tracking stuff
	List<CharacterControl> allCharacters = new List<CharacterControl>();
	List<CharacterControl> alivePlayers = new List<CharacterControl>();
	List<CharacterControl> aliveNpc = new List<CharacterControl>();
	List<CharacterControl> deadPlayers = new List<CharacterControl>();
	List<CharacterControl> deadNpc = new List<CharacterControl>();

	/// <summary>
	/// Raises the character create event.
	/// </summary>
	/// <param name="cc">The cc.</param>
	private void OnCharacterCreate( CharacterControl cc ){
		allCharacters.Add(cc);
		if(cc.gameObject.CompareTag("Player")){
			alivePlayers.Add(cc);
			if(currentPlayer == null){
				currentPlayer = cc;
			}
		}else{
			aliveNpc.Add(cc);
		}
	}

	/// <summary>
	/// Raises the character die event.
	/// </summary>
	/// <param name="cc">The cc.</param>
	private void OnCharacterDie( CharacterControl cc ){
		if( cc.gameObject.CompareTag("Player") ){
			alivePlayers.Remove(cc);
			deadPlayers.Add(cc);
		}else{
			aliveNpc.Remove(cc);
			deadNpc.Add(cc);
		}
	}

	/// <summary>
	/// Raises the character destroy event.
	/// </summary>
	/// <param name="cc">The cc.</param>
	private void OnCharacterDestroy( CharacterControl cc ){
		allCharacters.Remove(cc);
		aliveNpc.Remove(cc);
		alivePlayers.Remove(cc);
		deadNpc.Remove(cc);
		deadPlayers.Remove(cc);
	}

	void DebugStatus(){
		Debug.Log( "~~~~~~~Character Indexing Server~~~~~~~~" );
		Debug.Log( "ALL: " + allCharacters.Count );
		Debug.Log( "Alive Plr: " + alivePlayers.Count );
		Debug.Log( "Alive Npc: " + aliveNpc.Count );
		Debug.Log( "Dead Plr: " + deadPlayers.Count );
		Debug.Log( "Dead Npc: " + deadNpc.Count );
		Debug.Log( "~~~~~~~Character Indexing Server~~~~~~~~" );
	}
	


	/// <summary>
	/// Explosion the specified col, tags, power, radius, position and damage.
	/// </summary>
	/// <param name="col">Col.</param>
	/// <param name="tags">Tags.</param>
	/// <param name="power">Power.</param>
	/// <param name="radius">Radius.</param>
	/// <param name="position">Position.</param>
	/// <param name="damage">Damage.</param>
	public void Explosion(Collider col, string[] tags,  float power, float radius, Vector3 position, int damage ){
		
	}

	public void HitImpactObject( Rigidbody rb, float power, float radius, Vector3 position, int damage ){
		ApplyForceToObject( rb, power, radius, position, damage );
	}

	/// <summary>
	/// Used for external calls
	/// </summary>
	/// <param name="power">Power - example 15000 .</param>
	/// <param name="radius">Radius - example 12 .</param>
	/// <param name="position">Position - center of the explosion.</param>
	public void Explosion(float power, float radius, Vector3 position){
		Explosion( power, radius, position, null, 1, 1 );
	}

	
	/// <summary>
	/// Used for external calls
	/// </summary>
	/// <param name="power">Power - example 15000 .</param>
	/// <param name="radius">Radius - example 12 .</param>
	/// <param name="position">Position - center of the explosion.</param>
	/// <param name="tags">Tags - list of tags allowed - empty or null= all.</param>
	public void Explosion(float power, float radius, Vector3 position, string[] tags){
		Explosion( power, radius, position, tags, 1, 1 );
	}

	
	/// <summary>
	/// Used for external calls
	/// </summary>
	/// <param name="power">Power - example 15000</param>
	/// <param name="radius">Radius - example 12.</param>
	/// <param name="position">Position - center of the explosion.</param>
	/// <param name="tags">Tags - list of tags allowed - empty or null= all.</param>
	/// <param name="damageFar">Damage far - higher value will be appllied if the explosion center is in the outer sphere.</param>
	/// <param name="damageNear">Damage near - if this value differs from damageFar, the values will be applied in the ratio between the center and the outer sphere.</param>
	public void Explosion(float power, float radius, Vector3 position, string[] tags, int damageFar, int damageNear){

		// keep track of hit characters, so we won't hit the same character 36 times...
		List<CharacterControl> allHitCharacters =  new List<CharacterControl>();

		// get all colliders in the explosion...
		Collider[] cols = Physics.OverlapSphere (position, radius);
		foreach (Collider c in cols) {
		
			// Collider must be attached to a rigidbody
			if(c != null && c.GetComponent<Rigidbody>() != null){
			
				// check tags
				if( TagCheck(tags, c.gameObject)){
												
					// Lets find the root character
					CharacterControl cc = CharacterUtil.GetCharacterRoot(c.gameObject);					
					bool isRag = false;
					isRag = cc!= null && cc.ragdolled;
					
					if(isRag){
						if( !allHitCharacters.Contains ( cc )){
							float d = Vector3.Distance(position, c.transform.position);
							int damg = CalcDamage(radius, d, damageFar, damageNear);
							ApplyForceToObject(cc.GetComponent<Rigidbody>(), power, radius, position, damg);	
							allHitCharacters.Add(cc);
						}
					}else{
						// this is not a character, or rather a character root, lets apply the force and proceed
						if(	 !CharacterUtil.IsCharacterChild(c.gameObject )){
							
							Debug.Log("   - this is not a child - " + c.gameObject);
							
							float d = Vector3.Distance(position, c.transform.position );
							int damg = CalcDamage(radius, d, damageFar, damageNear);
							ApplyForceToObject(c.GetComponent<Rigidbody>(), power, radius, position, damg);					
							if(cc){
								allHitCharacters.Add(cc);
							}
						}
					}
					}
			}
		}
		allHitCharacters = null;
	}
	
	/// <summary>
	/// Calcs the damage.
	/// </summary>
	/// <returns>The damage.</returns>
	/// <param name="radius">Radius.</param>
	/// <param name="distance">Distance.</param>
	/// <param name="damageFar">Damage far.</param>
	/// <param name="damageNear">Damage near.</param>
	int CalcDamage(float radius, float distance, int damageFar, int damageNear){
		if(damageFar == damageNear){
			return damageNear;
		}
		if(radius <= 1){
			return damageNear;
		}
		int val = damageNear;
		if(distance > (radius/2)){
			val = damageFar;
		}

		return val;
	}


	/// <summary>
	/// Tags the check.
	/// </summary>
	/// <returns><c>true</c>, if check was taged, <c>false</c> otherwise.</returns>
	/// <param name="tags">Tags.</param>
	/// <param name="go">Go.</param>
	public bool TagCheck(string[] tags, GameObject go){
		if(tags == null || tags.Length == 0){
			// no tags so we have no check for this...
			return true;
		}

		foreach(string tag in tags){
			if( go.CompareTag( tag ) ){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Gets the outer object.
	/// </summary>
	/// <returns>The outer object.</returns>
	/// <param name="rb">Rb.</param>
	protected GameObject GetOuterObject(Rigidbody rb){
		
		CharacterControl cc = CharacterUtil.GetCharacterRoot(rb.gameObject);
		
		if(cc){
			return cc.gameObject;
		}

		return rb.gameObject;
	}



	protected GameObject GetOuterObject(Rigidbody rb, out CharacterControl cc){
		cc = CharacterUtil.GetCharacterRoot(rb.gameObject);
		if(cc){
			return cc.gameObject;
		}		
		return rb.gameObject;
	}

	/// <summary>
	/// Applies the force to object.
	/// </summary>
	/// <param name="rb">Rigidbody.</param>
	/// <param name="power">Power.</param>
	/// <param name="radius">Radius.</param>
	/// <param name="position">Position.</param>
	/// <param name="damage">Damage.</param>
	private void ApplyForceToObject(Rigidbody rb, float power, float radius, Vector3 position, int damage ){
		// send message to damageable objects so they can handle the actual damage they get...

		// Character handling
		CharacterControl cc;
		GameObject go = GetOuterObject(rb, out cc);
		go.SendMessage ("OnWeaponHit", damage, SendMessageOptions.DontRequireReceiver);

		if(cc && rb.gameObject == cc.gameObject){
			// we reached the root of a chracter, now we need to apply a force to ALL RB
			Rigidbody[] rbs = cc.gameObject.GetComponentsInChildren<Rigidbody>();
			foreach(Rigidbody _rb in rbs){
				if(!_rb.isKinematic){
					StartCoroutine(ApplyTheForceNextFrame ( _rb, power, radius, position, damage ));
				}
			}
		}else{
			StartCoroutine(ApplyTheForceNextFrame ( rb, power, radius, position, damage ));
		}
	}
	
	
	
	/// <summary>
	/// Applies the force to object - this will use a few frames to do it.
	/// </summary>
	/// <returns>The the force to object.</returns>
	/// <param name="rb">Rb.</param>
	/// <param name="power">Power.</param>
	/// <param name="radius">Radius.</param>
	/// <param name="position">Position.</param>
	/// <param name="damage">Damage.</param>
	IEnumerator ApplyTheForceNextFrame(Rigidbody rb, float power, float radius, Vector3 position, int damage ){
		yield return new WaitForEndOfFrame();
		yield return new WaitForFixedUpdate();
				
		if(!rb.isKinematic){
			int c = 5;
			while(c > 0){
				_ApplyForceToObject(rb, power, radius, position, damage );
				yield return new WaitForFixedUpdate();
				power -=  power / 10f;
				c--;
			}
		}else{
			Debug.Log("Applying force to isKinematic RB");
		}

	}
	
	private void _ApplyForceToObject(Rigidbody rb, float power, float radius, Vector3 position, int damage ){
		// this will add the explosion force to the targetted rigidbody..
		rb.AddExplosionForce(power, position, radius );
		Debug.Log("force applied [" + power + "] to " + rb.gameObject.name);
		Debug.DrawLine(position, rb.transform.position, Color.red, 10f);
	}
}
