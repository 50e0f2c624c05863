namespace Pellabex.Outpost.Levels.Data
{
    /// <summary>
    /// Layer a map object belongs to, as reported by AbstractMapObject.LayerType. No value is named
    /// by any caller yet.
    /// </summary>
    public enum LayerType
    {
    }
}
