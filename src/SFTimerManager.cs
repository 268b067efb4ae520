/*
 * Runs delayed one-shot actions and timed value tweens from one object that GetInstance creates on
 * first use and keeps across scene loads. Both kinds live as Entry objects in one list. Each
 * frame, Update walks a copy of that list and drops entries whose callback target was destroyed.
 * It then counts down any start delay, advances the elapsed time, and either passes the
 * interpolated value to the animate callback or calls the action at the end. An entry leaves the
 * list on the frame its elapsed time reaches its duration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Calls actions after a delay (timers) and animates a value over time (animators), every frame.
/// </summary>
public class SFTimerManager : MonoBehaviour
{
    /// <summary>
    /// Holds either Action (a timer) or Animate (an animator); Update looks at Action first.
    /// </summary>
    private class Entry
    {
        public float Delay;
        public float Elapsed;
        public float Duration;
        public float From;
        public float To;
        public bool IgnoreTimeScale;
        public UnityAction Action;
        public UnityAction<float> Animate;
    }

    private static SFTimerManager _instance;
    private readonly List<Entry> _entries = new List<Entry>();

    public static SFTimerManager GetInstance()
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("SFTimerManager");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<SFTimerManager>();
        }
        return _instance;
    }

    public void AddTimer(float seconds, UnityAction action)
    {
        // Timers use scaled time and no delay; a duration of 0 or less fires on the next Update.
        _entries.Add(new Entry { Duration = seconds, Action = action });
    }

    public void AddAnimator(float from, float to, float duration, UnityAction<float> animate, float delay = 0.0f, string tag = "default", bool ignoreTimeScale = false)
    {
        _entries.Add(new Entry { From = from, To = to, Duration = duration, Animate = animate, Delay = delay, IgnoreTimeScale = ignoreTimeScale });
    }

    private void Update()
    {
        // Walks a copy, so callbacks may add entries and removals do not disturb the loop; entries
        // added now wait for the next frame.
        Entry[] entries = _entries.ToArray();
        foreach (Entry entry in entries)
        {
            Delegate callback = (Delegate)entry.Action ?? entry.Animate;
            // Unity's == treats a destroyed object as null, so a callback on a destroyed component
            // is dropped without being called.
            if (callback == null || (callback.Target is UnityEngine.Object target && target == null))
            {
                // nobody left to call: the callback's object was destroyed
                _entries.Remove(entry);
                continue;
            }

            float dt = entry.IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            if (entry.Delay > 0f)
            {
                entry.Delay -= dt;
                // The frame that ends the delay does not advance Elapsed, and the overshoot is not
                // carried over: a delay of 0.1 with dt 0.15 leaves -0.05, and timing starts next
                // frame.
                continue;
            }

            entry.Elapsed += dt;
            bool done = entry.Elapsed >= entry.Duration;
            if (done)
            {
                // Removed before the callback runs, so an exception thrown there cannot make the
                // entry fire again.
                _entries.Remove(entry);
            }

            if (entry.Animate != null)
            {
                // The last call gets exactly To; from 0 to 10 over 2 s, Elapsed 0.5 gives 2.5. A
                // zero duration is done at once and never divides by zero.
                entry.Animate(done ? entry.To : Mathf.Lerp(entry.From, entry.To, entry.Elapsed / entry.Duration));
            }
            else if (done)
            {
                entry.Action();
            }
        }
    }
}
