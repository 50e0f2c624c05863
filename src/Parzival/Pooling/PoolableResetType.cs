namespace Pellabex.Parzival.Pooling
{
    /// <summary>
    /// When a PoolManager calls Reset on an item: as it first fills the pool, as it hands an item
    /// out, or as an item comes back.
    /// </summary>
    public enum PoolableResetType
    {
        ResetOnPool,
        ResetOnGet,
        ResetOnReturn
    }
}
