namespace Pellabex.Parzival.UnityObject
{
    /// <summary>
    /// What UnityObjectUtils.FindGameObjects matches the search token against: the name, the tag
    /// or either.
    /// </summary>
    public enum FindGameObjectStrategyType
    {
        All,
        NameOnly,
        TagOnly
    }
}
