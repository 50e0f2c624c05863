namespace Pellabex.Outpost.Game
{
    /// <summary>
    /// Why a matchmaking run ended early: the web request or connection failed, the server refused
    /// the credentials, or the server cancelled the match.
    /// </summary>
    public enum MatchmakingErrorType
    {
        Network,
        Authentication,
        Cancel
    }
}
