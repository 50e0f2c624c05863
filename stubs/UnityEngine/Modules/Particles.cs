// Stand-in for Unity's ParticleSystem: no particles; Play and Stop set the playing flag, here and, when asked, on child systems.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (var system in Systems(withChildren))
            {
                system.isPlaying = true;
            }
        }

        public void Stop(bool withChildren)
        {
            foreach (var system in Systems(withChildren))
            {
                system.isPlaying = false;
            }
        }

        /// <summary>There are no particles to remove.</summary>
        public void Clear(bool withChildren)
        {
        }

        /// <summary>With no particles, a system is alive only while it plays.</summary>
        public bool IsAlive(bool withChildren)
        {
            foreach (var system in Systems(withChildren))
            {
                if (system.isPlaying)
                {
                    return true;
                }
            }

            return false;
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] {this};
        }
    }
}
