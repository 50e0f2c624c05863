// Stand-in for Unity's Timeline and Playables (PlayableDirector, TimelineAsset): nothing is animated; a director keeps its bindings and its play time runs on game time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }

    public enum DirectorWrapMode
    {
        Hold,
        Loop,
        None
    }

    /// <summary>One output of a playable asset: the stream's name and the track it comes from.</summary>
    [Serializable]
    public struct PlayableBinding
    {
        [SerializeField]
        private string m_StreamName;

        [SerializeField]
        private Object m_SourceObject;

        public string streamName => m_StreamName;

        public Object sourceObject => m_SourceObject;
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        /// <summary>
        /// Zero here, where Unity's base PlayableAsset reports an infinite duration; with 0, a
        /// director on such an asset holds its time at 0 and, in None mode, pauses on the first
        /// read of state.
        /// </summary>
        public virtual double duration => 0;

        public virtual IEnumerable<PlayableBinding> outputs => new PlayableBinding[0];
    }

    public class PlayableDirector : Behaviour
    {
        [Serializable]
        private class SceneBinding
        {
            public Object key;
            public Object value;
        }

        [SerializeField]
        private PlayableAsset m_PlayableAsset;

        [SerializeField]
        private DirectorWrapMode m_WrapMode = DirectorWrapMode.Hold;

        [SerializeField]
        private List<SceneBinding> m_SceneBindings = new List<SceneBinding>();

        private bool playing;

        private float startTime;

        public PlayableAsset playableAsset => m_PlayableAsset;

        /// <summary>Seconds of game time since Play, wrapped (Loop) or held (otherwise) at the asset's duration.</summary>
        public double time
        {
            get
            {
                if (!playing)
                {
                    return 0;
                }

                double elapsed = Time.time - startTime;
                var duration = m_PlayableAsset != null ? m_PlayableAsset.duration : 0;
                if (m_WrapMode == DirectorWrapMode.Loop)
                {
                    return duration > 0 ? elapsed % duration : 0;
                }

                return Math.Min(elapsed, duration);
            }
        }

        /// <summary>Playing from Play; with wrap mode None, paused again once the asset's duration has passed.</summary>
        public PlayState state
        {
            get
            {
                if (!playing)
                {
                    return PlayState.Paused;
                }

                // The end of a None run is noticed only here, when state is read: until then time
                // keeps giving the held duration, and after it 0. Unity's director stops by itself
                // at the end.
                if (m_WrapMode == DirectorWrapMode.None)
                {
                    var duration = m_PlayableAsset != null ? m_PlayableAsset.duration : 0;
                    if (Time.time - startTime >= duration)
                    {
                        playing = false;
                        return PlayState.Paused;
                    }
                }

                return PlayState.Playing;
            }
        }

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Play(PlayableAsset asset, DirectorWrapMode mode)
        {
            m_PlayableAsset = asset;
            m_WrapMode = mode;
            Play();
        }

        public Object GetGenericBinding(Object key)
        {
            foreach (var binding in m_SceneBindings)
            {
                if (binding.key == key)
                {
                    return binding.value;
                }
            }

            return null;
        }

        public void SetGenericBinding(Object key, Object value)
        {
            foreach (var binding in m_SceneBindings)
            {
                if (binding.key == key)
                {
                    binding.value = value;
                    return;
                }
            }

            m_SceneBindings.Add(new SceneBinding {key = key, value = value});
        }
    }
}

namespace UnityEngine.Timeline
{
    public class TimelineAsset : Playables.PlayableAsset
    {
        [SerializeField]
        private double m_Duration;

        [SerializeField]
        private List<Playables.PlayableBinding> m_Outputs = new List<Playables.PlayableBinding>();

        public override double duration => m_Duration;

        public override IEnumerable<Playables.PlayableBinding> outputs => m_Outputs;
    }
}
