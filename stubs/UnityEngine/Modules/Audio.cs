// Stand-in for Unity's audio (AudioClip, AudioSource, UnityEngine.Audio mixer): nothing is heard; play state and settings are kept.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic
    }

    public enum AudioVelocityUpdateMode
    {
        Auto
    }

    public class AudioClip : Object
    {
        [SerializeField]
        private float m_Length;

        /// <summary>Length in seconds.</summary>
        public float length => m_Length;
    }

    public class AudioSource : Behaviour
    {
        private bool paused;

        public AudioClip clip { get; set; }

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>
        /// Stays true after Play until Stop or Pause, unlike Unity, where it turns false when a
        /// non-looping clip ends.
        /// </summary>
        public bool isPlaying { get; private set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public float panStereo { get; set; }

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public int priority { get; set; } = 128;

        /// <summary>
        /// Kept as set and never advance, unlike Unity, where playback moves them on.
        /// </summary>
        public float time { get; set; }

        public int timeSamples { get; set; }

        public bool bypassEffects { get; set; }

        public bool bypassListenerEffects { get; set; }

        public bool bypassReverbZones { get; set; }

        public float dopplerLevel { get; set; } = 1f;

        public bool ignoreListenerPause { get; set; }

        public bool ignoreListenerVolume { get; set; }

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public float reverbZoneMix { get; set; } = 1f;

        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

        public float spatialBlend { get; set; }

        public bool spatialize { get; set; }

        public bool spatializePostEffects { get; set; }

        public float spread { get; set; }

        public AudioVelocityUpdateMode velocityUpdateMode { get; set; } = AudioVelocityUpdateMode.Auto;

        public void Play()
        {
            isPlaying = true;
            paused = false;
        }

        public void PlayDelayed(float delay)
        {
            // The delay is ignored and play starts at once, unlike Unity, which waits delay
            // seconds.
            Play();
        }

        public void PlayScheduled(double time)
        {
            Play();
        }

        public void Stop()
        {
            isPlaying = false;
            paused = false;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                isPlaying = false;
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                isPlaying = true;
                paused = false;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>Any parameter name is taken.</summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>False for a parameter never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }
}
