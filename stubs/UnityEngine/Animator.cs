// Stand-in for Unity's Animator: parameters, Play(state), and the clips' animation events, which the scene
// attaches to a trigger or state name (Engine.AddAnimationEvent) and which are sent to the object in time.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        internal readonly List<(string key, float seconds, string method)> _events = new List<(string, float, string)>();
        private readonly List<(float due, string method)> _pending = new List<(float, string)>();
        public AnimatorUpdateMode updateMode;

        private float Now => updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;

        private void Fire(string key)
        {
            foreach (var e in _events.Where(e => e.key == key)) _pending.Add((Now + e.seconds, e.method));
        }

        public void SetTrigger(string name)
        {
            _parameters[name] = true;
            if (isActiveAndEnabled) Fire(name);
        }
        public void SetBool(string name, bool value)
        {
            bool changed = !GetBool(name).Equals(value);
            _parameters[name] = value;
            if (changed && isActiveAndEnabled) Fire(name + "=" + value);
        }
        public bool GetBool(string name) => _parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value)
        {
            _parameters[name] = value;
            if (isActiveAndEnabled) Fire(name + "=" + value);
        }
        public int GetInteger(string name) => _parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => _parameters[name] = value;
        public float GetFloat(string name) => _parameters.TryGetValue(name, out var v) && v is float f ? f : 0;
        /// <summary>
        /// layer and normalizedTime are ignored here; in Unity they choose the layer and the point
        /// in the state to start from.
        /// </summary>
        public void Play(string state, int layer = -1, float normalizedTime = 0)
        {
            if (isActiveAndEnabled) Fire(state);
        }

        internal override void OnActivated()
        {
            _pending.Clear();
            Fire("");
        }

        internal override void OnDeactivated() => _pending.Clear();

        internal void Tick()
        {
            if (!isActiveAndEnabled) return;
            foreach (var p in _pending.Where(p => p.due <= Now).ToList())
            {
                _pending.Remove(p);
                gameObject.SendMessage(p.method, null, SendMessageOptions.DontRequireReceiver);
                if (!this) return;
            }
        }
    }
}
