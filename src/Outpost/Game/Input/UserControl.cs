namespace Pellabex.Outpost.Game.Input
{
    /// <summary>
    /// The control an input came from. Sent to the server as a byte, so the values are part of the
    /// wire protocol: the cached button messages use 1 for the left and 2 for the right button.
    /// </summary>
    public enum UserControl : byte
    {
        Joystick = 0,
        LeftButton = 1,
        RightButton = 2,
        SecondaryJoystick = 3,
        Pointer = 4,
        SpecialFireButton = 5
    }
}
