/*
 * Plays a walk clip whenever the CharacterControl on the same object reports movement, and a
 * one-shot death clip on request, using one AudioSource found or added in Start. With neither clip
 * set, the component disables itself, so Update never runs without an AudioSource.
 */
using UnityEngine;

[RequireComponent (typeof (CharacterControl))] 
public class CharacterSounds : MonoBehaviour 
{
	public AudioClip 	audioWalk;
	public AudioClip 	audioDie;
	
	private AudioSource _as;
	private CharacterControl _cc;
	
	// Use this for initialization
	void Start () 
	{
		if(audioWalk != null || audioDie) {
			_as = GetComponent<AudioSource>();
			if (_as == null) {
				_as = gameObject.AddComponent<AudioSource>();
			}
			
			if(audioWalk) {
				_as.clip = audioWalk;
			}
			
			_cc = GetComponent<CharacterControl>();
		} else {
			this.enabled = false;
		}
	}
	
	public void PlayDieSound() 
	{
		if(audioDie != null) {
			_as.PlayOneShot(audioDie);
		}
	}
	
	void Update() 
	{
		// Walk audio stops while the time scale is zero and restarts through the movement check
		// once time runs again.
		if(Time.timeScale == 0) {
			// while game is paused
			if(_as.isPlaying) {
				_as.Stop();
			}
			
			return;
		}
		
		if(audioWalk != null) {
			if(_cc.IsMoving(false)) { 
				if(!_as.isPlaying) {
					_as.Play();
				}
			} else {
				if(_as.isPlaying) {
					_as.Stop();
				}
			}
		}
	}
}
