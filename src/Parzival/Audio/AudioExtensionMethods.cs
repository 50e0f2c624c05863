/*
 * Extension methods that let a cached asset key play through the AudioManager singleton. Each
 * returns null when no AudioClip is cached under that key. Instance must exist and Init must have
 * run.
 */
using UnityEngine;

namespace Pellabex.Parzival.Audio
{
    public static class AudioExtensionMethods
    {
        public static PoolableAudioSource AudioPlay (this string assetKey, bool loop = false)
        {
            return AudioManager.Instance.Play(assetKey, loop);
        }

        public static PoolableAudioSource AudioPlayDelayed (this string assetKey, float delay = 0f, bool loop = false)
        {
            return AudioManager.Instance.PlayDelayed(assetKey, delay, loop);
        }

        public static PoolableAudioSource AudioPlayScheduled (this string assetKey, double time = 0, bool loop = false)
        {
            return AudioManager.Instance.PlayScheduled(assetKey, time, loop);
        }
    }
}
