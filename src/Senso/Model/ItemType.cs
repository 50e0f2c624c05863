namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Kinds of item; sent as one byte.
    /// </summary>
    public enum ItemType : byte
    {
        Supply = 0,
        Battery = 1,
        Flare = 2
    }
}
