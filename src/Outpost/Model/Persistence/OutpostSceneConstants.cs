namespace Pellabex.Outpost.Model.Persistence
{
    /// <summary>
    /// Build indexes of the scenes: the menu scene first, the battle scene after it.
    /// </summary>
    public static class OutpostSceneConstants
    {
        public enum SceneIndex
        {
            Main = 0,
            Net = 1
        }
    }
}
