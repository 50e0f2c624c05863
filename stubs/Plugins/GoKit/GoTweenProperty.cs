// Stand-in for GoKit's tween properties: what a GoTweenConfig asks a tween to change on its target, and how.
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// One value a tween changes. A config keeps one of these per property it names; each tween made from
/// the config works on its own copy, so one config can serve several tweens.
/// </summary>
internal abstract class GoTweenProperty
{
    internal GoTweenProperty Copy()
    {
        return (GoTweenProperty)MemberwiseClone();
    }

    /// <summary>
    /// Reads the start value off the target; called when the tween first runs (after its delay).
    /// </summary>
    internal abstract void Prepare(object target);

    /// <summary>
    /// Writes the value at eased progress t (0 = start, 1 = end; may overshoot).
    /// </summary>
    internal abstract void Apply(float t);
}

/// <summary>
/// A property or field of the target, found by name (public or not), moved from its value at the
/// start to the end value (or by the end value when relative).
/// </summary>
internal sealed class GoTweenMemberProperty<T> : GoTweenProperty
{
    private const BindingFlags MemberFlags =
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    private readonly string name;
    private readonly T endValue;
    private readonly bool isRelative;
    private readonly Func<T, T, float, T> lerp;
    private readonly Func<T, T, T> add;

    private object target;
    private PropertyInfo property;
    private FieldInfo field;
    private T startValue;
    private T targetValue;

    internal GoTweenMemberProperty(string name, T endValue, bool isRelative, Func<T, T, float, T> lerp,
        Func<T, T, T> add)
    {
        this.name = name;
        this.endValue = endValue;
        this.isRelative = isRelative;
        this.lerp = lerp;
        this.add = add;
    }

    internal override void Prepare(object target)
    {
        this.target = target;
        property = null;
        field = null;

        for (Type type = target.GetType(); type != null && property == null && field == null; type = type.BaseType)
        {
            property = type.GetProperty(name, MemberFlags);
            if (property == null)
                field = type.GetField(name, MemberFlags);
        }

        if (property == null && field == null)
        {
            Debug.LogError(string.Format("[GoTween] {0} has no property or field {1}", target.GetType().FullName, name));
            return;
        }

        startValue = (T)(property != null ? property.GetValue(target) : field.GetValue(target));
        targetValue = isRelative ? add(startValue, endValue) : endValue;
    }

    internal override void Apply(float t)
    {
        if (property == null && field == null)
            return;

        T value = lerp(startValue, targetValue, t);

        if (property != null)
            property.SetValue(target, value);
        else
            field.SetValue(target, value);
    }
}

/// <summary>
/// Shakes a transform's position around where it was at the start, less and less strongly, and puts it
/// back there at the end.
/// </summary>
internal sealed class GoTweenShakeProperty : GoTweenProperty
{
    private readonly Vector3 magnitude;
    private readonly int frameMod;
    private readonly bool useLocalProperties;

    private Transform transform;
    private Vector3 startPosition;

    internal GoTweenShakeProperty(Vector3 magnitude, int frameMod, bool useLocalProperties)
    {
        this.magnitude = magnitude;
        this.frameMod = frameMod < 1 ? 1 : frameMod;
        this.useLocalProperties = useLocalProperties;
    }

    internal override void Prepare(object target)
    {
        transform = (Transform)target;
        startPosition = useLocalProperties ? transform.localPosition : transform.position;
    }

    internal override void Apply(float t)
    {
        Vector3 position = startPosition;

        if (t < 1f)
        {
            // Moves only every frameMod-th frame; in between the transform stays where it is.
            if (Time.frameCount % frameMod != 0)
                return;

            float strength = 1f - t;
            position = startPosition + new Vector3(
                UnityEngine.Random.Range(-1f, 1f) * magnitude.x * strength,
                UnityEngine.Random.Range(-1f, 1f) * magnitude.y * strength,
                UnityEngine.Random.Range(-1f, 1f) * magnitude.z * strength);
        }

        if (useLocalProperties)
            transform.localPosition = position;
        else
            transform.position = position;
    }
}
