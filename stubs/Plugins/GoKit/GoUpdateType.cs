// Stand-in for GoKit's GoUpdateType: which clock a tween runs on.
public enum GoUpdateType
{
    /// <summary>
    /// Advances by Time.deltaTime, so Time.timeScale slows or stops it.
    /// </summary>
    Update,

    /// <summary>
    /// Advances by Time.unscaledDeltaTime, whatever Time.timeScale is.
    /// </summary>
    TimeScaleIndependentUpdate
}
