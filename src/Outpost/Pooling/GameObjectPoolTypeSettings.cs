/*
 * Holds the read-only settings for one pooled type: when items are reset, the starting and maximum
 * counts, the prefab path to load, and whether its container belongs under the UI canvas.
 */
using Pellabex.Parzival.Pooling;

namespace Pellabex.Outpost.Pooling
{
    public class GameObjectPoolTypeSettings
    {
        public GameObjectPoolTypeSettings(PoolableResetType resetType, uint initialSize, uint maxSize, string path, bool isUI)
        {
            ResetType = resetType;
            InitialSize = initialSize;
            MaxSize = maxSize;
            Path = path;
            IsUI = isUI;
        }

        public PoolableResetType ResetType { get; }
        public uint InitialSize { get; }
        public uint MaxSize { get; }
        public string Path { get; }
        public bool IsUI { get; }
    }
}
