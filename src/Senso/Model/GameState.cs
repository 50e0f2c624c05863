namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Phases of a game, in the order they are passed through.
    /// </summary>
    public enum GameState
    {
        Matchmaking,
        Countdown,
        BeginCountdown,
        Playing,
        Finished
    }
}
