namespace Pellabex.Senso.Model
{
    /// <summary>
    /// How a user takes part in a game; sent to the server in the matchmaking request.
    /// </summary>
    public enum GameUserMode
    {
        Player = 0,
        Observer = 1,
        Ghost = 2
    }
}
