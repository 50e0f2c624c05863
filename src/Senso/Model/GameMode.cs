namespace Pellabex.Senso.Model
{
    /// <summary>
    /// The rules a game is played by; sent to the server in the matchmaking request.
    /// </summary>
    public enum GameMode
    {
        None = 0,
        Supply = 1,
        Survival = 2
    }
}
