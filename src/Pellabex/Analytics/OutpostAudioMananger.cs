/*
 * Plays sound effects when named events are raised, and manages one music track.
 * AudioSfxEventTrigger holds an effect's asset ids, volume, pitch and delay, their random ranges,
 * and a play count. OutpostAudioMananger maps event names to lists of these triggers. Once Init
 * hooks EventManager.Event, every raised event whose name is in the map runs Process on each of
 * its triggers, and triggers whose count reaches zero are dropped. Process plays through
 * AudioManager and starts a coroutine that returns the pooled source after the clip should have
 * ended. Music uses a single static pooled source: PlayMusic replaces it, and StopMusic returns it
 * to the pool, at once or after a fade.
 */
using System.Collections;
using System.Collections.Generic;
using Pellabex.Outpost.Model.Net;
using Pellabex.Parzival.Audio;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Senso.Utils;
using UnityEngine;

namespace Pellabex.Analytics
{
    public class AudioSfxEventTrigger
    {
        private PoolableAudioSource poolableAudioSource;

        /// <summary>
        /// One asset is played per Process call; with a one-element array the random pick is
        /// skipped.
        /// </summary>
        public string[] AssetIds;
        public float Volume;
        public float Pitch;
        /// <summary>
        /// Delay and RandomDelay are in seconds. RandomDelay only takes effect when Delay is
        /// non-zero, because the zero-delay branch of Process never reads it.
        /// </summary>
        public float Delay;
        /// <summary>
        /// Remaining plays. Process decrements only positive values, and the manager removes a
        /// trigger once its count is 0. The default -1, or any negative value, therefore never
        /// expires, and 3 gives three plays. A trigger created with 0 is removed after its first
        /// play, since it is never decremented.
        /// </summary>
        public int Count;
        
        /// <summary>
        /// The Random fields are half-widths of symmetric ranges around Volume, Pitch and Delay:
        /// Pitch 1 with RandomPitch 0.1 draws a pitch between 0.9 and 1.1.
        /// </summary>
        public float RandomVolume;
        public float RandomPitch;
        public float RandomDelay;
        
        public AudioSfxEventTrigger(string[] assetIds, float volume = 1f, float pitch = 1f, float delay = 0f, int count = -1, float randomVolume = 0f, float randomPitch = 0f, float randomDelay = 0f)
        {
            this.AssetIds = assetIds;
            this.Volume = volume;
            this.Pitch = pitch;
            this.Delay = delay;
            this.Count = count;

            this.RandomVolume = randomVolume;
            this.RandomPitch = randomPitch;
            this.RandomDelay = randomDelay;
        }
        
        /// <summary>
        /// Wraps the single id in a one-element array, so Process takes its no-random path.
        /// </summary>
        public AudioSfxEventTrigger(string assetId, float volume = 1f, float pitch = 1f, float delay = 0f, int count = -1, float randomVolume = 0f, float randomPitch = 0f, float randomDelay = 0f)
        {
            this.AssetIds = new [] {assetId};
            this.Volume = volume;
            this.Pitch = pitch;
            this.Delay = delay;
            this.Count = count;

            this.RandomVolume = randomVolume;
            this.RandomPitch = randomPitch;
            this.RandomDelay = randomDelay;
        }
        
        public PoolableAudioSource Process()
        {
            // With several assets, Random.value is scaled to an index: for three assets a value of
            // 0.5 gives 1.5, which floors to index 1.
            string assetId = AssetIds.Length == 1 ? AssetIds[0] : AssetIds[Mathf.FloorToInt(Random.value * AssetIds.Length)];

            if (Mathf.Approximately(Delay, 0))
            {
                poolableAudioSource = AudioManager.Instance.Play(assetId);
                // The source goes back to the pool half a second after the clip length, waited out
                // in unscaled real time by Return.
                CoroutineManager.Instance.StartExternalCoroutine(Return(poolableAudioSource.Source.clip.length + 0.5f));
            }
            else
            {
                float delay = Delay;

                if (!Mathf.Approximately(RandomDelay, 0))
                {
                    // The jitter is symmetric: Delay 1 with RandomDelay 0.25 gives a start between
                    // 0.75 and 1.25 seconds, and the return wait below adds that same drawn delay.
                    delay = RandomUtils.GetRandom(delay - RandomDelay, delay + RandomDelay);
                }
                
                poolableAudioSource = AudioManager.Instance.PlayDelayed(assetId, delay);
                CoroutineManager.Instance.StartExternalCoroutine(Return((poolableAudioSource.Source.clip.length + delay + 0.5f)));
            }
            
            if (!Mathf.Approximately(RandomVolume, 0))
            {
                // Both bounds are multiplied by the global SfxVolume: Volume 0.8, RandomVolume 0.2
                // and SfxVolume 0.5 give a range of 0.3 to 0.5.
                float minVolume = (Volume - RandomVolume) * OutpostAudioMananger.SfxVolume;
                float maxVolume = (Volume + RandomVolume) * OutpostAudioMananger.SfxVolume;
                poolableAudioSource.RandomizeVolume(minVolume, maxVolume);
            }
            else
            {
                poolableAudioSource.Source.volume = Volume * OutpostAudioMananger.SfxVolume;
            }
            
            if (!Mathf.Approximately(RandomPitch, 0))
            {
                poolableAudioSource.Source.pitch = RandomUtils.GetRandom(Pitch - RandomPitch, Pitch + RandomPitch);
            }
            else if (!Mathf.Approximately(Pitch, 1))
            {
                poolableAudioSource.Source.pitch = Pitch;
            }

            if (Count > 0)
            {
                Count--;
            }
            
            return poolableAudioSource;
        }

        /// <summary>
        /// Only the most recently played source is stored in the field, so the source is copied
        /// before the wait and that copy is the one returned.
        /// </summary>
        public IEnumerator Return(float delay)
        {
            PoolableAudioSource source = poolableAudioSource;
            yield return new WaitForSecondsRealtime(delay);
            AudioManager.Instance.AudioSourcePoolManager.Return(source);
        }
    }
    
    public class OutpostAudioMananger
    {
        /// <summary>
        /// Multiplier applied to a trigger's volume when Process runs, so changing it affects only
        /// later plays, not sounds already playing.
        /// </summary>
        public static float SfxVolume = 1f;

        private static float musicVolume = 1f;

        /// <summary>
        /// The setter first cancels any fade tween on the current music source, so a running fade
        /// cannot overwrite the new value. With no music playing, only the stored value changes,
        /// and the next PlayMusic uses it.
        /// </summary>
        public static float MusicVolume
        {
            get => musicVolume;
            set
            {
                musicVolume = value;
                
                if (musicPoolableAudioSource == null)
                {
                    return;
                }

                Go.killAllTweensWithTarget(musicPoolableAudioSource.Source);
                Debug.Log(musicVolume);
                musicPoolableAudioSource.Source.volume = musicVolume;
            }
        }

        /// <summary>
        /// A key exists only while its list is non-empty; RemoveAudioSfxEventTrigger deletes the
        /// key when its last trigger is removed.
        /// </summary>
        private static readonly Dictionary<string, List<AudioSfxEventTrigger>> audioSfxEventTriggerMap = new Dictionary<string, List<AudioSfxEventTrigger>>();
        
        private static PoolableAudioSource musicPoolableAudioSource;
        
        public static void Init()
        {
            EventManager.Event += EventManagerOnEvent;
        }

        /// <summary>
        /// Duplicates are allowed, so adding the same trigger twice makes it play twice for each
        /// event.
        /// </summary>
        public static void AddAudioSfxEventTrigger(string eventName, AudioSfxEventTrigger audioSfxEventTrigger)
        {
            if (!audioSfxEventTriggerMap.ContainsKey(eventName))
            {
                audioSfxEventTriggerMap.Add(eventName, new List<AudioSfxEventTrigger>());
            }
            
            audioSfxEventTriggerMap[eventName].Add(audioSfxEventTrigger);
        }

        public static void RemoveAudioSfxEventTrigger(string eventName, AudioSfxEventTrigger audioSfxEventTrigger)
        {
            if (!audioSfxEventTriggerMap.ContainsKey(eventName))
            {
                return;
            }
            
            if (!audioSfxEventTriggerMap[eventName].Contains(audioSfxEventTrigger))
            {
                return;
            }
            
            audioSfxEventTriggerMap[eventName].Remove(audioSfxEventTrigger);

            if (audioSfxEventTriggerMap[eventName].Count == 0)
            {
                audioSfxEventTriggerMap.Remove(eventName);
            }
        }

        /// <summary>
        /// Walks the list backwards so that removing an exhausted trigger, which shifts later
        /// elements down, skips none. If the last trigger is removed, its map key goes too, but the
        /// local list reference stays usable until the loop ends.
        /// </summary>
        private static void EventManagerOnEvent(string eventName, object source, object data0, object data1)
        {
            if (!audioSfxEventTriggerMap.ContainsKey(eventName))
            {
                return;
            }

            List<AudioSfxEventTrigger> audioSfxEventTriggers = audioSfxEventTriggerMap[eventName];

            for (int i = audioSfxEventTriggers.Count - 1; i >= 0; i--)
            {
                AudioSfxEventTrigger audioSfxEventTrigger = audioSfxEventTriggers[i];
                audioSfxEventTrigger.Process();

                if (audioSfxEventTrigger.Count == 0)
                {
                    RemoveAudioSfxEventTrigger(eventName, audioSfxEventTrigger);
                }
            }
        }

        /// <summary>
        /// Any current track is stopped at once, even in the middle of a fade-out, because
        /// StopMusic is called with no fade. With a fade, the new track starts silent and ramps
        /// linearly to MusicVolume over fade seconds, independent of time scale.
        /// </summary>
        public static void PlayMusic(string assetId, float fade = 0)
        {
            if (musicPoolableAudioSource != null)
            {
                StopMusic();
            }

            musicPoolableAudioSource = AudioManager.Instance.Play(assetId, true);

            if (Mathf.Approximately(fade, 0))
            {
                musicPoolableAudioSource.Source.volume = MusicVolume;  
            }
            else
            {
                musicPoolableAudioSource.Source.volume = 0;
                musicPoolableAudioSource.TweenVolume(MusicVolume, fade, 0f, GoEaseType.Linear, GoUpdateType.TimeScaleIndependentUpdate);
            }
        }

        public static void StopMusic(float fade = 0)
        {
            if (musicPoolableAudioSource == null)
            {
                return;
            }
            
            if (Mathf.Approximately(fade, 0))
            {
                Go.killAllTweensWithTarget(musicPoolableAudioSource.Source);
                musicPoolableAudioSource.Stop();
                AudioManager.Instance.AudioSourcePoolManager.Return(musicPoolableAudioSource);
                musicPoolableAudioSource = null;
            }
            else
            {
                // A faded stop leaves the source in the field until the tween finishes. Until then
                // PlayMusic still sees it, and only the completion handler returns it to the pool
                // and clears the field.
                GoTween goTween = musicPoolableAudioSource.TweenVolume(0f, fade, 0f, GoEaseType.Linear, GoUpdateType.TimeScaleIndependentUpdate);
                goTween.setOnCompleteHandler(OnMusicFadeOutTweenComplete);
            }
        }

        private static void OnMusicFadeOutTweenComplete(AbstractGoTween tween)
        {
            // Guards against the field already having been cleared, so the pool is never handed
            // null.
            if (musicPoolableAudioSource != null)
            {
                AudioManager.Instance.AudioSourcePoolManager.Return(musicPoolableAudioSource);
                musicPoolableAudioSource = null;
            }
        }
    }
}
