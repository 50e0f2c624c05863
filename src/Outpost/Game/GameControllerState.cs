namespace Pellabex.Outpost.Game
{
    /// <summary>
    /// Life of a match on the client. The order matters: GameController compares states (e.g.
    /// State >= Matched) to decide whether mirroring applies. None is the value before Awake.
    /// </summary>
    public enum GameControllerState
    {
        None,
        Initial,
        Matchmaking,
        Matched,
        Started,
        Cancelled,
        Finished,
        Destroyed
    }
}
