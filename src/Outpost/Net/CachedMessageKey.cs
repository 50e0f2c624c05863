namespace Pellabex.Outpost.Net
{
    /// <summary>
    /// Keys of the outbound messages TatamiClient builds once and sends again by key.
    /// </summary>
    public enum CachedMessageKey
    {
        Ping,
        Pong,
        Ready,
        LeftDown,
        LeftUp,
        RightDown,
        RightUp
    }
}
