// Stand-in for Unity's ParticleSystem: no particles are drawn; it keeps whether it plays and emits.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool enableEmission { get; set; } = true;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        internal override void OnDeactivated() => Stop();
    }
}
