namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// An aim helper drawn on the ground around a mercenary; MercenaryView turns the one of the
    /// current fire helper type on and the others off.
    /// </summary>
    public interface IReticleView
    {
        void Enable();

        void Disable();
    }
}
