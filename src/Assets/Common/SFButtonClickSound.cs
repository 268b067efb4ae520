/*
 * Plays a click sound when the button on the same object is clicked. On Start it adds its own
 * AudioSource routed to the first mixer group matching "Sound" in the shared mixer. It then
 * registers a PointerClick entry on the button's EventTrigger, adding the EventTrigger if missing,
 * and that entry's callback plays the clip.
 */
using UnityEngine;
using Assets.Common.Source;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class SFButtonClickSound : MonoBehaviour
{

    public AudioClip ClickSound;
    private AudioSource _audioSource;
    // Use this for initialization
    void Start()
    {
        _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.clip = ClickSound;
        
        var groups = global.audioMixer.FindMatchingGroups("Sound");
        _audioSource.outputAudioMixerGroup = groups[0];

        // The clip must play only from OnClick, never when the source becomes active.
        _audioSource.playOnAwake = false;

        var button = GetComponent<Button>();
        if (button == null)
        {
            SFDebug.LogError("button click sound added to something that is not a button!");
            // The AudioSource stays added here, but with no listener registered the sound never
            // plays.
            return;
        }

        var eventTrigger = button.GetComponent<EventTrigger>();
        if (eventTrigger == null)
        {
            eventTrigger = button.gameObject.AddComponent<EventTrigger>();
        }

        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;

        EventTrigger.TriggerEvent triggerEvent = new EventTrigger.TriggerEvent();
        triggerEvent.AddListener(OnClick);
        entry.callback = triggerEvent;
        // The ?? covers a null delegates list, so the new entry is appended and any existing
        // entries are kept.
        eventTrigger.delegates = eventTrigger.delegates ?? new List<EventTrigger.Entry>();
        eventTrigger.delegates.Add(entry);
    }

    void OnClick(BaseEventData baseEventData)
    {
        _audioSource.Play();
    }
}
