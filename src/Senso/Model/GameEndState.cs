namespace Pellabex.Senso.Model
{
    /// <summary>
    /// What a tick's end check found: nothing, a victory countdown started or stopped, or the end.
    /// </summary>
    public enum GameEndState
    {
        None,
        CountdownStarted,
        CountdownStopped,
        GameEnded
    }
}
