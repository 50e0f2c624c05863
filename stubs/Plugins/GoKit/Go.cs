// Stand-in for GoKit's Go: starts tweens and advances every playing tween each frame, from a hidden object's Update.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
    private static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
    private static Go instance;

    /// <summary>
    /// Makes a tween of target's properties and plays it at once.
    /// </summary>
    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        tween.play();

        return tween;
    }

    /// <summary>
    /// Destroys every tween of target, those inside flows and chains included.
    /// </summary>
    public static void killAllTweensWithTarget(object target)
    {
        foreach (AbstractGoTween tween in tweens.ToArray())
            tween.destroyTweensWithTarget(target);
    }

    internal static void addTween(AbstractGoTween tween)
    {
        if (instance == null)
        {
            var gameObject = new GameObject("[Go]");
            DontDestroyOnLoad(gameObject);
            instance = gameObject.AddComponent<Go>();
        }

        if (!tweens.Contains(tween))
            tweens.Add(tween);
    }

    internal static void removeTween(AbstractGoTween tween)
    {
        tweens.Remove(tween);
    }

    private void Update()
    {
        // Handlers may start, complete or destroy tweens while they run.
        foreach (AbstractGoTween tween in tweens.ToArray())
        {
            if (tween.state != GoTweenState.Running)
                continue;

            float deltaTime = tween.updateType == GoUpdateType.TimeScaleIndependentUpdate
                ? Time.unscaledDeltaTime
                : Time.deltaTime;

            tween.advanceTo(tween.elapsed + deltaTime);
        }
    }
}
