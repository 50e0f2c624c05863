/*
 * Plays AudioClips on pooled AudioSources. Awake publishes the component as Instance. Init must
 * run before any play call, because it creates the pool with this component as factory. Create
 * clones the reference source, and ResetSource restores its settings. Play variants take a clip,
 * resolve a cache key through AssetManager's object cache, or fall back to Resources loading,
 * either synchronous or by coroutine, optionally caching the clip under the key. Master pitch and
 * volume live as exposed AudioMixer parameters, which the Go tweens animate through the properties
 * of the same names.
 */
using System.Collections;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Pooling;
using UnityEngine;
using UnityEngine.Audio;

namespace Pellabex.Parzival.Audio
{
    public class AudioManager : MonoBehaviour, IPoolableFactory
    {
        /// <summary>
        /// Must expose float parameters named "MasterPitch" and "MasterVolume" for the wrappers and
        /// tweens to have any effect.
        /// </summary>
        [SerializeField]
        private AudioMixer audioMixer;

        /// <summary>
        /// Assigned to every source handed out by GetAudioSource.
        /// </summary>
        [SerializeField]
        private AudioMixerGroup masterAudioMixerGroup;

        /// <summary>
        /// Template that Create clones and that ResetSource copies settings from.
        /// </summary>
        [SerializeField]
        private AudioSource referenceSource;

        /// <summary>
        /// Set in Awake, so with several AudioManager components the last one to wake wins.
        /// </summary>
        public static AudioManager Instance { get; private set; }

        public PoolManager AudioSourcePoolManager { get; private set; }



        #region Pitch Volume Wrappers

        /// <summary>
        /// Reads return 0 with a warning when the mixer lacks the exposed parameter. Writes ignore
        /// the bool returned by SetFloat, so a missing parameter fails silently.
        /// </summary>
        public float MasterPitch
        {
            get
            {
                float masterPitch;
                var audioMixerGot = audioMixer.GetFloat("MasterPitch", out masterPitch);
                if (audioMixerGot)
                {
                    return masterPitch;
                }

                Debug.LogWarning("AudioManager.MasterPitch missing exposed AudioMixer parameter MasterPitch");
                return 0f;
            }
            set { audioMixer.SetFloat("MasterPitch", value); }
        }

        public float GetMasterPitch()
        {
            return MasterPitch;
        }

        public void SetMasterPitch(float masterPitch)
        {
            MasterPitch = masterPitch;
        }

        /// <summary>
        /// Same get and set pattern as MasterPitch, against the "MasterVolume" parameter.
        /// </summary>
        public float MasterVolume
        {
            get
            {
                float masterVolume;
                var audioMixerGot = audioMixer.GetFloat("MasterVolume", out masterVolume);
                if (audioMixerGot)
                {
                    return masterVolume;
                }

                Debug.LogWarning("AudioManager.MasterVolume missing exposed AudioMixer parameter MasterVolume");
                return 0f;
            }
            set { audioMixer.SetFloat("MasterVolume", value); }
        }

        public float GetMasterVolume()
        {
            return MasterVolume;
        }

        public void SetMasterVolume(float masterVolume)
        {
            MasterVolume = masterVolume;
        }

        #endregion



        private void Awake ()
        {
            Instance = this;
        }

        /// <summary>
        /// Creates the pool with ResetOnReturn, so sources are reset as they come back. Calling
        /// this again replaces the property with a new pool manager.
        /// </summary>
        public void Init(uint initialPoolSize, uint maxPoolSize)
        {
            AudioSourcePoolManager = PoolingManager.CreatePoolManager("audio_manager:audio_sources", this, PoolableResetType.ResetOnReturn, initialPoolSize, maxPoolSize);
        }

        /// <summary>
        /// Returns null when the pool yields nothing that is a PoolableAudioSource. The master
        /// group is assigned after Get, since a dirty reset copies the reference source's output
        /// group instead.
        /// </summary>
        public PoolableAudioSource GetAudioSource()
        {
            var audioSource = AudioSourcePoolManager.Get() as PoolableAudioSource;
            if (audioSource == null)
            {
                return null;
            }

            audioSource.Source.outputAudioMixerGroup = masterAudioMixerGroup;
            return audioSource;
        }

        #region Play Wrappers

        /// <summary>
        /// GetAudioSource can return null, and then the Play call here throws a
        /// NullReferenceException. The delayed and scheduled clip overloads share this behaviour.
        /// </summary>
        public PoolableAudioSource Play(AudioClip audioClip, bool loop = false)
        {
            var poolableAudioSource = GetAudioSource();
            poolableAudioSource.Play(audioClip, loop);
            return poolableAudioSource;
        }

        /// <summary>
        /// Play the audioclip from cached bundles. If the audio clip is not found, null will be returned.
        /// </summary>
        /// <param name="assetKey">The audioclip name.</param>
        /// <param name="loop">Should the clip loop when finished?</param>
        public PoolableAudioSource Play(string assetKey, bool loop = false)
        {
            // The HasObject<AudioClip> test avoids GetObject's warning and also rejects a non-clip
            // object cached under the same key.
            return AssetManager.HasObject<AudioClip>(assetKey) ? Play(AssetManager.GetObject<AudioClip>(assetKey), loop) : null;
        }

        /// <summary>
        /// Tries the object cache first, then Resources.Load at prefabPath. With cache true, the
        /// loaded clip is stored under assetKey, so later calls hit the cache. Returns null if
        /// neither source has the clip.
        /// </summary>
        public PoolableAudioSource PlayAssetOrPrefab(string assetKey, string prefabPath, bool loop = false, bool cache = true)
        {
            if (AssetManager.HasObject<AudioClip>(assetKey))
            {
                return Play(assetKey, loop);
            }

            var audioClip = Resources.Load<AudioClip>(prefabPath);
            if (audioClip == null)
            {
                return null;
            }

            if (cache)
            {
                AssetManager.CacheObject(assetKey, audioClip);
            }
            return Play(audioClip, loop);
        }

        /// <summary>
        /// Returns nothing. A cached clip plays at once; otherwise the Resources load runs as a
        /// coroutine and plays when it finishes, silently doing nothing if no clip is found.
        /// </summary>
        public void PlayAssetOrPrefabAsync(string assetKey, string prefabPath, bool loop = false, bool cache = true)
        {
            if (AssetManager.HasObject<AudioClip>(assetKey))
            {
                Play(assetKey, loop);
                return;
            }

            CoroutineManager.Instance.StartExternalCoroutine(PlayPrefabAsync(prefabPath, loop, cache, assetKey));
        }

        /// <summary>
        /// Caching happens before playback, so the clip stays cached even when no pooled source is
        /// available.
        /// </summary>
        public IEnumerator PlayPrefabAsync (string prefabPath, bool loop = false, bool cache = true, string assetKey = "")
        {
            var resourceRequest = Resources.LoadAsync<AudioClip>(prefabPath);
            yield return resourceRequest;

            var audioClip = resourceRequest.asset as AudioClip;
            if (audioClip == null)
            {
                yield break;
            }

            if (cache)
            {
                AssetManager.CacheObject(assetKey, audioClip);
            }

            Play(audioClip, loop);
        }

        /// <summary>
        /// The delay is passed straight to PoolableAudioSource.PlayDelayed. The delayed and
        /// scheduled families below repeat the cache-then-Resources logic of the plain Play family.
        /// </summary>
        public PoolableAudioSource PlayDelayed(AudioClip audioClip, float delay = 0f, bool loop = false)
        {
            var poolableAudioSource = GetAudioSource();
            poolableAudioSource.PlayDelayed(audioClip, delay, loop);
            return poolableAudioSource;
        }

        public PoolableAudioSource PlayDelayed(string assetKey, float delay = 0f, bool loop = false)
        {
            return AssetManager.HasObject<AudioClip>(assetKey) ? PlayDelayed(AssetManager.GetObject<AudioClip>(assetKey), delay, loop) : null;
        }

        public PoolableAudioSource PlayAssetOrPrefabDelayed(string assetKey, string prefabPath, float delay = 0f, bool loop = false, bool cache = true)
        {
            if (AssetManager.HasObject<AudioClip>(assetKey))
            {
                return PlayDelayed(assetKey, delay, loop);
            }

            var audioClip = Resources.Load<AudioClip>(prefabPath);
            if (audioClip == null)
            {
                return null;
            }

            if (cache)
            {
                AssetManager.CacheObject(assetKey, audioClip);
            }

            return PlayDelayed(audioClip, delay, loop);
        }

        public void PlayAssetOrPrefabDelayedAsync(string assetKey, string prefabPath, float delay = 0f, bool loop = false, bool cache = true)
        {
            if (AssetManager.HasObject<AudioClip>(assetKey))
            {
                PlayDelayed(assetKey, delay, loop);
                return;
            }

            CoroutineManager.Instance.StartExternalCoroutine(PlayPrefabDelayedAsync(prefabPath, delay, loop, cache, assetKey));
        }

        public IEnumerator PlayPrefabDelayedAsync (string prefabPath, float delay = 0f, bool loop = false, bool cache = true, string assetKey = "")
        {
            var resourceRequest = Resources.LoadAsync<AudioClip>(prefabPath);
            yield return resourceRequest;

            var audioClip = resourceRequest.asset as AudioClip;
            if (audioClip == null)
            {
                yield break;
            }

            if (cache)
            {
                AssetManager.CacheObject(assetKey, audioClip);
            }

            PlayDelayed(audioClip, delay, loop);
        }

        /// <summary>
        /// The time value is forwarded unchanged to PoolableAudioSource.PlayScheduled.
        /// </summary>
        public PoolableAudioSource PlayScheduled(AudioClip audioClip, double time = 0.0, bool loop = false)
        {
            var poolableAudioSource = GetAudioSource();
            poolableAudioSource.PlayScheduled(audioClip, time, loop);
            return poolableAudioSource;
        }

        public PoolableAudioSource PlayScheduled(string assetKey, double time = 0.0, bool loop = false)
        {
            return AssetManager.HasObject<AudioClip>(assetKey) ? PlayScheduled(AssetManager.GetObject<AudioClip>(assetKey), time, loop) : null;
        }

        public PoolableAudioSource PlayAssetOrPrefabScheduled(string assetKey, string prefabPath, double time = 0.0, bool loop = false, bool cache = true)
        {
            if (AssetManager.HasObject<AudioClip>(assetKey))
            {
                return PlayScheduled(assetKey, time, loop);
            }

            var audioClip = Resources.Load<AudioClip>(prefabPath);
            if (audioClip == null)
            {
                return null;
            }

            if (cache)
            {
                AssetManager.CacheObject(assetKey, audioClip);
            }


            return PlayScheduled(audioClip, time, loop);
        }

        public void PlayAssetOrPrefabScheduledAsync(string assetKey, string prefabPath, double time = 0.0, bool loop = false, bool cache = true)
        {
            if (AssetManager.HasObject<AudioClip>(assetKey))
            {
                PlayScheduled(assetKey, time, loop);
                return;
            }

            CoroutineManager.Instance.StartExternalCoroutine(PlayPrefabScheduledAsync(prefabPath, time, loop, cache, assetKey));
        }

        public IEnumerator PlayPrefabScheduledAsync (string prefabPath, double time = 0.0, bool loop = false, bool cache = true, string assetKey = "")
        {
            var resourceRequest = Resources.LoadAsync<AudioClip>(prefabPath);
            yield return resourceRequest;

            var audioClip = resourceRequest.asset as AudioClip;
            if (audioClip == null)
            {
                yield break;
            }

            if (cache)
            {
                AssetManager.CacheObject(assetKey, audioClip);
            }

            PlayScheduled(audioClip, time, loop);
        }

        #endregion



        #region RealTime

        public void LoadSoundForRealTime()
        {
        }

        public void UnloadSoundForRealTime()
        {
        }

        public void PlaySoundRealTime()
        {
        }

        #endregion



        #region Tween

        /// <summary>
        /// The config names the "MasterPitch" property, so each tween step runs through the setter
        /// into the mixer. The default update type is the time-scale independent one.
        /// </summary>
        public GoTween TweenPitch(float pitch, float duration, float delay = 0f, GoEaseType easeType = GoEaseType.Linear, GoUpdateType updateType = GoUpdateType.TimeScaleIndependentUpdate)
        {
            return Go.to(this, duration, new GoTweenConfig()
                    .floatProp("MasterPitch", pitch)
                    .setDelay(delay)
                    .setEaseType(easeType)
                    .setUpdateType(updateType)
                );
        }

        /// <summary>
        /// Same as TweenPitch, driving the MasterVolume property instead.
        /// </summary>
        public GoTween TweenVolume(float volume, float duration, float delay = 0f, GoEaseType easeType = GoEaseType.Linear, GoUpdateType updateType = GoUpdateType.TimeScaleIndependentUpdate)
        {
            return Go.to(this, duration, new GoTweenConfig()
                    .floatProp("MasterVolume", volume)
                    .setDelay(delay)
                    .setEaseType(easeType)
                    .setUpdateType(updateType)
                );
        }

        #endregion

        #region IPoolableFactory

        /// <summary>
        /// Pool factory. Each pooled object wraps its own clone of the reference source, named with
        /// the instance ID to keep names distinct and parented under this manager.
        /// </summary>
        public IPoolable Create()
        {
            var audioSourceInst = Instantiate(referenceSource);
            audioSourceInst.gameObject.name = "PoolableAudioSource:" + audioSourceInst.GetInstanceID();
            audioSourceInst.transform.SetParent(transform);
            return new PoolableAudioSource(audioSourceInst);
        }

        /// <summary>
        /// The playback fields are reset every time. The full copy of reference settings runs only
        /// when isDirty is true, which keeps resets of untouched sources cheap.
        /// </summary>
        public void ResetSource(AudioSource source, bool isDirty)
        {
            source.clip = null;
            source.enabled = true;

            source.loop = referenceSource.loop;
            source.panStereo = referenceSource.panStereo;
            source.pitch = referenceSource.pitch;
            // Both the seconds and the sample position are zeroed so the next clip starts from its
            // beginning.
            source.time = 0.0f;
            source.timeSamples = 0;
            source.volume = referenceSource.volume;

            if (!isDirty)
            {
                return;
            }

            source.bypassEffects = referenceSource.bypassEffects;
            source.bypassListenerEffects = referenceSource.bypassListenerEffects;
            source.bypassReverbZones = referenceSource.bypassReverbZones;
            source.dopplerLevel = referenceSource.dopplerLevel;
            source.ignoreListenerPause = referenceSource.ignoreListenerPause;
            source.ignoreListenerVolume = referenceSource.ignoreListenerVolume;
            source.maxDistance = referenceSource.maxDistance;
            source.minDistance = referenceSource.minDistance;
            source.mute = referenceSource.mute;
            // This overwrites the master group that GetAudioSource assigned, which is why
            // GetAudioSource sets it again on every hand-out.
            source.outputAudioMixerGroup = referenceSource.outputAudioMixerGroup;
            source.playOnAwake = referenceSource.playOnAwake;
            source.priority = referenceSource.priority;
            source.reverbZoneMix = referenceSource.reverbZoneMix;
            source.rolloffMode = referenceSource.rolloffMode;
            source.spatialBlend = referenceSource.spatialBlend;
            source.spatialize = referenceSource.spatialize;
            source.spatializePostEffects = referenceSource.spatializePostEffects;
            source.spread = referenceSource.spread;
            // Copies the GameObject tag, not an audio setting.
            source.tag = referenceSource.tag;
            source.velocityUpdateMode = referenceSource.velocityUpdateMode;
        }

        #endregion
    }
}
