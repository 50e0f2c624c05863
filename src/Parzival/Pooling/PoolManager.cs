/*
 * Keeps a list of reusable items for one pool. The list is filled to InitialSize at construction
 * and capped at MaxSize when items come back. ResetType decides whether Reset runs when an item is
 * first stored, handed out or returned. An empty pool creates a new item on demand instead of
 * failing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Parzival.Pooling
{
  public class PoolManager
  {
    public string PoolId { get; }

    public IPoolableFactory Factory { get; }

    public PoolableResetType ResetType { get; }

    public uint InitialSize { get; }

    public uint MaxSize { get; }

    protected readonly List<IPoolable> items = new List<IPoolable>();

    public PoolManager(string poolId, IPoolableFactory factory, PoolableResetType resetType,
      uint initialSize, uint maxSize)
    {
      PoolId = poolId;
      Factory = factory;
      ResetType = resetType;

      InitialSize = initialSize;
      MaxSize = maxSize;

      for (int i = 0; i < initialSize; i++)
      {
        IPoolable item = Pool();

        // Only ResetOnPool resets here. The other modes reset later in Get or Return.
        if (resetType == PoolableResetType.ResetOnPool) item.Reset();

        items.Add(item);
      }
    }

    public virtual IPoolable Pool()
    {
      return Factory.Create();
    }

    public virtual IPoolable Get()
    {
      IPoolable item;

      if (items.Count > 0)
      {
        item = items[0];

        if (ResetType == PoolableResetType.ResetOnGet) item.Reset();

        items.RemoveAt(0);
      }
      else
        item = Factory.Create();

      return item;
    }

    public virtual void Return(IPoolable item)
    {
      // Example: with MaxSize 2 and two items stored, a third returned item is disposed instead of
      // kept.
      if (items.Count >= MaxSize)
      {
        item.Dispose();
        return;
      }

      if (ResetType == PoolableResetType.ResetOnReturn) item.Reset();

      items.Add(item);
    }

    public virtual void Dispose()
    {
      foreach (IPoolable item in items)
        item.Dispose();

      items.Clear();
    }
  }
}
