namespace Pellabex.Outpost
{
    /// <summary>
    /// The scenes OutpostApp switches between: the menu and the battle.
    /// </summary>
    public enum OutpostScene
    {
        Main,
        Game
    }
}
