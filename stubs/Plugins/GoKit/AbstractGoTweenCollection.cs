// Stand-in for GoKit's AbstractGoTweenCollection: tweens run together on one clock, each from its own start time.
using System.Collections.Generic;

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
    private readonly List<KeyValuePair<float, AbstractGoTween>> tweens = new List<KeyValuePair<float, AbstractGoTween>>();

    /// <summary>
    /// Ends when the last tween in it ends.
    /// </summary>
    internal override float duration
    {
        get
        {
            float end = 0f;

            foreach (KeyValuePair<float, AbstractGoTween> entry in tweens)
            {
                float tweenEnd = entry.Key + entry.Value.totalDuration;
                if (tweenEnd > end)
                    end = tweenEnd;
            }

            return end;
        }
    }

    /// <summary>
    /// Takes the tween over from Go (if it was playing there): from now on it runs on this
    /// collection's clock, starting startTime seconds in.
    /// </summary>
    internal void add(float startTime, AbstractGoTween tween)
    {
        Go.removeTween(tween);

        tween.parent = this;
        if (tween.state == GoTweenState.Idle)
            tween.state = GoTweenState.Running;

        tweens.Add(new KeyValuePair<float, AbstractGoTween>(startTime, tween));
    }

    internal override void applyTime(float iterationTime)
    {
        // A handler may change the collection while it runs.
        foreach (KeyValuePair<float, AbstractGoTween> entry in tweens.ToArray())
        {
            entry.Value.advanceTo(iterationTime - entry.Key);

            if (state == GoTweenState.Destroyed)
                return;
        }
    }

    public override void destroy()
    {
        base.destroy();

        foreach (KeyValuePair<float, AbstractGoTween> entry in tweens.ToArray())
            entry.Value.destroy();
    }

    internal override void destroyTweensWithTarget(object target)
    {
        foreach (KeyValuePair<float, AbstractGoTween> entry in tweens.ToArray())
            entry.Value.destroyTweensWithTarget(target);
    }
}
