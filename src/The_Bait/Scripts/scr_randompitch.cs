/*
 * Sets the AudioSource's pitch once, at random between low_pitch and high_pitch.
 */
using UnityEngine;

public class scr_randompitch : MonoBehaviour
{
	public float low_pitch = 0.9f;
	public float high_pitch = 1.1f;

	// Use this for initialization
	void Start()
	{
		AudioSource aud = GetComponent<AudioSource>();
		aud.pitch = Random.Range(low_pitch, high_pitch);
	}
}
