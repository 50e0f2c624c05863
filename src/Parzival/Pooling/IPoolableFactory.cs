namespace Pellabex.Parzival.Pooling
{
    /// <summary>
    /// Makes the items of a pool, when it is filled and when it runs empty.
    /// </summary>
    public interface IPoolableFactory
    {
        IPoolable Create();
    }
}
