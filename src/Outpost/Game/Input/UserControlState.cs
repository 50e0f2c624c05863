namespace Pellabex.Outpost.Game.Input
{
    /// <summary>
    /// Phase of an input. Sent to the server as a byte: the cached button messages use 1 for down
    /// and 2 for up.
    /// </summary>
    public enum UserControlState : byte
    {
        Update = 0,
        Down = 1,
        Up = 2,
        Drag = 3
    }
}
