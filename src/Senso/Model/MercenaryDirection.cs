namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Way a vehicle is driving; None when it is not moving under input.
    /// </summary>
    public enum MercenaryDirection
    {
        None = 0,
        Forward,
        Backwards
    }
}
