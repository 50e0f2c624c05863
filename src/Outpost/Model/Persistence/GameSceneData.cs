using Pellabex.Senso.Model;

namespace Pellabex.Outpost.Model.Persistence
{
    /// <summary>
    /// Data for the battle scene: the game mode to join and whether the user plays or watches.
    /// </summary>
    public class GameSceneData : ISceneData
    {
        public GameMode GameMode { get; }

        public GameUserMode GameUserMode { get; }

        public GameSceneData(GameMode gameMode, GameUserMode gameUserMode)
        {
            GameMode = gameMode;
            GameUserMode = gameUserMode;
        }
    }
}
