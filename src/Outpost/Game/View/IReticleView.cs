namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// An aim helper drawn on the ground around a mercenary (straight, angle or ballistic arc).
    /// Reset builds its mesh once its params are set; Enable and Disable show and hide it.
    /// </summary>
    public interface IReticleView
    {
        void Reset();

        void Enable();

        void Disable();
    }
}
