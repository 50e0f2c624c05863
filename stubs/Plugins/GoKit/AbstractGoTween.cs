// Stand-in for GoKit's AbstractGoTween: a tween's clock (delay, iterations, loop type), its handlers, play and destroy.
using System;

public abstract class AbstractGoTween
{
    private Action<AbstractGoTween> onComplete;
    private Action<AbstractGoTween> onUpdate;

    internal GoTweenState state = GoTweenState.Idle;

    /// <summary>
    /// The flow or chain that drives this tween; null when Go drives it.
    /// </summary>
    internal AbstractGoTweenCollection parent;

    /// <summary>
    /// Seconds since the tween started, its delay included.
    /// </summary>
    internal float elapsed;

    internal float delay;
    internal int iterations = 1;
    internal GoLoopType loopType = GoLoopType.RestartFromBeginning;
    internal GoUpdateType updateType = GoUpdateType.Update;

    /// <summary>
    /// When a tween Go drives completes, Go drops it; when false Go keeps it (completed, not moving)
    /// until it is destroyed.
    /// </summary>
    public bool autoRemoveOnComplete { get; set; } = true;

    /// <summary>
    /// Length of one iteration in seconds.
    /// </summary>
    internal abstract float duration { get; }

    /// <summary>
    /// Length of the whole tween, delay and every iteration included; infinite for endless loops.
    /// </summary>
    internal float totalDuration
    {
        get { return iterations < 0 ? float.PositiveInfinity : delay + duration * iterations; }
    }

    public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
    {
        this.onComplete = onComplete;
    }

    public void setOnUpdateHandler(Action<AbstractGoTween> onUpdate)
    {
        this.onUpdate = onUpdate;
    }

    /// <summary>
    /// Starts the tween (Go advances it every frame); a tween inside a flow or chain runs with it instead.
    /// </summary>
    public void play()
    {
        if (state != GoTweenState.Idle)
            return;

        state = GoTweenState.Running;

        if (parent == null)
            Go.addTween(this);
    }

    /// <summary>
    /// Stops the tween for good where it is; its handlers are not called.
    /// </summary>
    public virtual void destroy()
    {
        state = GoTweenState.Destroyed;

        Go.removeTween(this);
    }

    /// <summary>
    /// Moves the tween to the given time (seconds since it started, delay included), then calls the
    /// update handler, and the complete handler when that time is past its end.
    /// </summary>
    internal void advanceTo(float time)
    {
        if (state == GoTweenState.Destroyed || state == GoTweenState.Complete)
            return;

        elapsed = time;

        float active = time - delay;
        if (active < 0f)
            return;

        bool finished = iterations >= 0 && active >= duration * iterations;
        float iterationTime;

        if (finished)
            // PingPong with an even number of iterations ends back at the start.
            iterationTime = loopType == GoLoopType.PingPong && iterations % 2 == 0 ? 0f : duration;
        else
        {
            int iteration = (int)(active / duration);
            iterationTime = active - iteration * duration;

            if (loopType == GoLoopType.PingPong && iteration % 2 == 1)
                iterationTime = duration - iterationTime;
        }

        applyTime(iterationTime);

        if (state == GoTweenState.Destroyed)
            return;

        onUpdate?.Invoke(this);

        if (!finished || state == GoTweenState.Destroyed)
            return;

        state = GoTweenState.Complete;

        onComplete?.Invoke(this);

        if (parent == null && autoRemoveOnComplete)
            Go.removeTween(this);
    }

    /// <summary>
    /// Sets the target to where it is at this time within one iteration (0 to duration).
    /// </summary>
    internal abstract void applyTime(float iterationTime);

    /// <summary>
    /// Destroys this tween, or the tweens inside it, that change the given target.
    /// </summary>
    internal abstract void destroyTweensWithTarget(object target);
}

internal enum GoTweenState
{
    Idle,
    Running,
    Complete,
    Destroyed
}
