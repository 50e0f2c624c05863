// Stand-in for GoKit's GoEaseType: the easing curves the game picks, and their formulas.
using System;

/// <summary>
/// Only these curves exist in this stub; GoKit's enum also has others, such as the Cubic curves,
/// BackIn, BounceOut and Punch.
/// </summary>
public enum GoEaseType
{
    Linear,
    SineIn,
    SineOut,
    SineInOut,
    QuadIn,
    QuadOut,
    QuadInOut,
    QuartOut,
    QuintOut,
    ExpoIn,
    ExpoOut,
    CircIn,
    CircOut,
    ElasticOut,
    BackOut,
    BounceInOut
}

internal static class GoEasing
{
    /// <summary>
    /// Maps linear progress t (0 to 1) onto the curve; elastic and back curves overshoot past 1.
    /// </summary>
    internal static float Ease(GoEaseType easeType, float t)
    {
        switch (easeType)
        {
            case GoEaseType.SineIn:
                return 1f - (float)Math.Cos(t * Math.PI / 2);
            case GoEaseType.SineOut:
                return (float)Math.Sin(t * Math.PI / 2);
            case GoEaseType.SineInOut:
                return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
            case GoEaseType.QuadIn:
                return t * t;
            case GoEaseType.QuadOut:
                return t * (2f - t);
            case GoEaseType.QuadInOut:
                return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case GoEaseType.QuartOut:
                return 1f - (float)Math.Pow(1f - t, 4);
            case GoEaseType.QuintOut:
                return 1f - (float)Math.Pow(1f - t, 5);
            case GoEaseType.ExpoIn:
                return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
            case GoEaseType.ExpoOut:
                return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
            case GoEaseType.CircIn:
                return 1f - (float)Math.Sqrt(1f - t * t);
            case GoEaseType.CircOut:
                return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
            case GoEaseType.ElasticOut:
                if (t <= 0f || t >= 1f)
                    return t;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
            case GoEaseType.BackOut:
            {
                const float overshoot = 1.70158f;
                float u = t - 1f;
                return 1f + (overshoot + 1f) * u * u * u + overshoot * u * u;
            }
            case GoEaseType.BounceInOut:
                return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
            default:
                return t;
        }
    }

    private static float BounceOut(float t)
    {
        const float n = 7.5625f;
        const float d = 2.75f;

        if (t < 1f / d)
            return n * t * t;
        if (t < 2f / d)
        {
            t -= 1.5f / d;
            return n * t * t + 0.75f;
        }
        if (t < 2.5f / d)
        {
            t -= 2.25f / d;
            return n * t * t + 0.9375f;
        }

        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}
