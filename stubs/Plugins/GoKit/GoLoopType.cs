// Stand-in for GoKit's GoLoopType: how a tween with several iterations repeats.
public enum GoLoopType
{
    /// <summary>
    /// Each iteration runs from the start value to the end value again.
    /// </summary>
    RestartFromBeginning,

    /// <summary>
    /// Iterations alternate direction: start to end, then end back to start.
    /// </summary>
    PingPong
}
