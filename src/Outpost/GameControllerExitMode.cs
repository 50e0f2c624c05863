namespace Pellabex.Outpost
{
    /// <summary>
    /// How the battle was left. Cancel makes the menu show the game cancelled popup on return.
    /// </summary>
    public enum GameControllerExitMode
    {
        Default,
        Cancel
    }
}
