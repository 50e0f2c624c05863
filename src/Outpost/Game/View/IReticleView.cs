namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// Marks an aim helper drawn on the ground around a mercenary (straight, angle or ballistic
    /// arc). No caller reaches a reticle through this interface yet, so it names no members.
    /// </summary>
    public interface IReticleView
    {
    }
}
