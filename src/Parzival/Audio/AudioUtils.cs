/*
 * Converts between semitone offsets and pitch ratios, and between linear amplitude and decibels.
 */
using System;

namespace Pellabex.Parzival.Audio
{
    using UnityEngine;
    public static class AudioUtils
    {
        /// <summary>
        /// 12 semitones gives about 2.0.
        /// </summary>
        public static float SemitonesToPitch (int semitones)
        {
            return (float)System.Math.Pow(1.05946, semitones);
        }

        public static float LinearToDecibel (float linear)
        {
            // Zero maps to -144 dB; 0.5 gives about -6.02.
            return !Mathf.Approximately(linear, 0.0f) ? Mathf.Log10(linear) * 20.0f : -144.0f;
        }

        public static float DecibelToLinear(float decibel)
        {
            return Mathf.Pow(10.0f, decibel / 20.0f);
        }
    }
}
