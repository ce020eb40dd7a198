/*
 * Keeps one audio source alive across scene loads; play and pause also set whether it starts on
 * awake.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour {

	// Use this for initialization
	protected void Start () {
		DontDestroyOnLoad (this);
	}
	
	public void Play () {
		GetComponent<AudioSource> ().playOnAwake = true;
		GetComponent<AudioSource> ().Play ();
	}

	public void Pause () {
		GetComponent<AudioSource> ().playOnAwake = false;
		GetComponent<AudioSource> ().Pause ();
	}
}
