namespace Pellabex.Parzival.Pooling
{
    /// <summary>
    /// An item that a PoolManager hands out and takes back. Reset readies it for reuse; Dispose
    /// releases it for good when the pool is full or disposed.
    /// </summary>
    public interface IPoolable
    {
        void Reset();

        void Dispose();
    }
}
