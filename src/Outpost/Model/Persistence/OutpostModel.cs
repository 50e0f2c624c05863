namespace Pellabex.Outpost.Model.Persistence
{
    /// <summary>
    /// State kept across scene loads. LoadSceneData holds the data of the last SwitchScene, a
    /// MainSceneData or a GameSceneData; readers take it as the type of the scene they run in.
    /// </summary>
    public static class OutpostModel
    {
        public static ISceneData LoadSceneData { get; set; }
    }
}
