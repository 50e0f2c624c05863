namespace Pellabex.Outpost.Model.Persistence
{
    /// <summary>
    /// Data for the return to the menu scene: how the battle was left.
    /// </summary>
    public class MainSceneData : ISceneData
    {
        public GameControllerExitMode GameControllerExitMode { get; }

        public MainSceneData(GameControllerExitMode gameControllerExitMode)
        {
            GameControllerExitMode = gameControllerExitMode;
        }
    }
}
