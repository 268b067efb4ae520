/*
 * Sets the "MusicVolume" and "SoundVolume" exposed parameters on the assigned AudioMixer. On Start
 * it also stores that mixer in @global.audioMixer.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SFAudioMixer : MonoBehaviour
{
    public AudioMixer audioMixer;
    
    [HideInInspector] public AudioMixerGroup SoundGroup;
    [HideInInspector] public AudioMixerGroup MusicGroup;

    void Start()
    {
        @global.audioMixer = audioMixer;
    }

    public void SetMusicVolume(float musicVolume)
    {
        audioMixer.SetFloat("MusicVolume", musicVolume);
    }

    public void SetSoundVolume(float soundVolume)
    {
        audioMixer.SetFloat("SoundVolume", soundVolume);
    }
}
