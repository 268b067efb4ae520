// Stand-in for Unity's audio: AudioSource, AudioClip, AudioMixer and its groups (no sound is made; the state is kept).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        private bool _playing;
        private float _end;
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1;
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Playing (or waiting its delay) until the clip's length at this pitch has passed, unless it loops.
        public bool isPlaying => _playing && (loop || Time.unscaledTime < _end);

        public void Play() => PlayDelayed(0);

        public void PlayDelayed(float delay)
        {
            if (clip == null) return;
            _playing = true;
            _end = Time.unscaledTime + delay + clip.length / Math.Max(Math.Abs(pitch), 1e-6f);
        }

        public void Stop() => _playing = false;

        // A one-shot plays over whatever the source plays and leaves its state as it is.
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { }

        internal override void OnActivated()
        {
            if (playOnAwake) Play();
        }

        internal override void OnDeactivated() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        internal string path;
    }

    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        // groupPaths: the mixer's groups as Unity names them, e.g. "Master", "Master/Sound", "Master/Music".
        public AudioMixer(string name, params string[] groupPaths)
        {
            this.name = name;
            foreach (string p in groupPaths)
                _groups.Add(new AudioMixerGroup { name = p.Split('/').Last(), path = p, audioMixer = this });
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath) => _groups.Where(g => g.path.Contains(subPath)).ToArray();

        public bool SetFloat(string name, float value)
        {
            _floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _floats.TryGetValue(name, out value);
    }
}
