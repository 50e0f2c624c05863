namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// Which aim helper a mercenary shows: the one of its primary weapon, of its special weapon, or
    /// of the flare it holds.
    /// </summary>
    public enum FireHelperType
    {
        Primary,
        Special,
        Flare
    }
}
