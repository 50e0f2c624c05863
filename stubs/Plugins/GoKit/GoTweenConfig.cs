// Stand-in for GoKit's GoTweenConfig: what a tween changes and how it runs (ease, delay, loops, handlers).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This stub has fewer options than GoKit's config: there are no onInit or onBegin handlers, no
/// time scale and no paused start, and setIterations takes no loop type, so loopType can only be
/// set through its field.
/// </summary>
public class GoTweenConfig
{
    internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();

    internal GoUpdateType updateType = GoUpdateType.Update;
    internal Action<AbstractGoTween> onCompleteHandler;
    internal Action<AbstractGoTween> onUpdateHandler;

    /// <summary>
    /// Seconds before the tween starts moving.
    /// </summary>
    public float delay;

    /// <summary>
    /// How many times the tween runs; -1 repeats it for ever.
    /// </summary>
    public int iterations = 1;

    public GoEaseType easeType = GoEaseType.Linear;
    public GoLoopType loopType = GoLoopType.RestartFromBeginning;

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        properties.Add(new GoTweenMemberProperty<float>(propertyName, endValue, isRelative,
            (a, b, t) => a + (b - a) * t, (a, b) => a + b));
        return this;
    }

    public GoTweenConfig intProp(string propertyName, int endValue, bool isRelative = false)
    {
        properties.Add(new GoTweenMemberProperty<int>(propertyName, endValue, isRelative,
            (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), (a, b) => a + b));
        return this;
    }

    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
    {
        properties.Add(new GoTweenMemberProperty<Color>(propertyName, endValue, isRelative,
            (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t,
                a.a + (b.a - a.a) * t),
            (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a)));
        return this;
    }

    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false)
    {
        properties.Add(new GoTweenMemberProperty<Vector2>(propertyName, endValue, isRelative,
            (a, b, t) => a + (b - a) * t, (a, b) => a + b));
        return this;
    }

    public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false)
    {
        properties.Add(new GoTweenMemberProperty<Vector3>(propertyName, endValue, isRelative,
            (a, b, t) => a + (b - a) * t, (a, b) => a + b));
        return this;
    }

    /// <summary>
    /// The transform's world position.
    /// </summary>
    public GoTweenConfig position(Vector3 endValue, bool isRelative = false)
    {
        return vector3Prop("position", endValue, isRelative);
    }

    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
    {
        return vector3Prop("localPosition", endValue, isRelative);
    }

    /// <summary>
    /// The transform's world Euler angles, moved angle by angle (0 to 360 turns once).
    /// </summary>
    public GoTweenConfig rotation(Vector3 endValue, bool isRelative = false)
    {
        return vector3Prop("eulerAngles", endValue, isRelative);
    }

    public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false)
    {
        properties.Add(new GoTweenMemberProperty<Quaternion>("localRotation", endValue, isRelative,
            (a, b, t) => Quaternion.SlerpUnclamped(a, b, t), (a, b) => a * b));
        return this;
    }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
    {
        return vector3Prop("localScale", endValue, isRelative);
    }

    public GoTweenConfig scale(float endValue, bool isRelative = false)
    {
        return vector3Prop("localScale", new Vector3(endValue, endValue, endValue), isRelative);
    }

    /// <summary>
    /// Shakes the transform's position by up to shakeMagnitude, fading out over the tween, moving it
    /// every frameMod-th frame.
    /// </summary>
    public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position,
        int frameMod = 1, bool useLocalProperties = false)
    {
        // The shake type is not passed on, so this stub always shakes position. In GoKit, the
        // shake type can also pick scale or rotation.
        properties.Add(new GoTweenShakeProperty(shakeMagnitude, frameMod, useLocalProperties));
        return this;
    }

    public GoTweenConfig setDelay(float seconds)
    {
        delay = seconds;
        return this;
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    public GoTweenConfig setIterations(int iterations)
    {
        this.iterations = iterations;
        return this;
    }

    public GoTweenConfig setUpdateType(GoUpdateType setUpdateType)
    {
        updateType = setUpdateType;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteHandler = onComplete;
        return this;
    }

    public GoTweenConfig onUpdate(Action<AbstractGoTween> onUpdate)
    {
        onUpdateHandler = onUpdate;
        return this;
    }
}
