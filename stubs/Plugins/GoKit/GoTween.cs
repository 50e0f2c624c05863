// Stand-in for GoKit's GoTween: changes the properties a config names on one target, along an ease curve.
using System;

public class GoTween : AbstractGoTween
{
    private readonly float tweenDuration;
    private readonly GoTweenProperty[] properties;
    private bool prepared;

    /// <summary>
    /// A tween that does not run until it is played or put in a flow or chain (Go.to plays it at once).
    /// </summary>
    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        this.target = target;
        tweenDuration = duration;

        properties = new GoTweenProperty[config.properties.Count];
        for (int i = 0; i < properties.Length; i++)
            properties[i] = config.properties[i].Copy();

        delay = config.delay;
        iterations = config.iterations;
        loopType = config.loopType;
        updateType = config.updateType;
        easeType = config.easeType;

        setOnCompleteHandler(onComplete ?? config.onCompleteHandler);
        setOnUpdateHandler(config.onUpdateHandler);
    }

    public object target { get; }

    public GoEaseType easeType { get; set; }

    internal override float duration
    {
        get { return tweenDuration; }
    }

    internal override void applyTime(float iterationTime)
    {
        // A destroyed engine object can no longer be changed, so the tween ends with it.
        if (target is UnityEngine.Object unityObject && unityObject == null)
        {
            destroy();
            return;
        }

        // Start values are read when the tween first moves, after its delay or its place in a flow.
        if (!prepared)
        {
            prepared = true;
            foreach (GoTweenProperty property in properties)
                property.Prepare(target);
        }

        float t = tweenDuration > 0f ? iterationTime / tweenDuration : 1f;
        float eased = GoEasing.Ease(easeType, t);

        foreach (GoTweenProperty property in properties)
            property.Apply(eased);
    }

    internal override void destroyTweensWithTarget(object target)
    {
        if (ReferenceEquals(this.target, target))
            destroy();
    }
}
