using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Class that contains the game configuration parameters 
    /// </summary>
    public class GameConfig
	{
        // Number of teams in the game
        public int TeamCount;
        // Number of mercenaries in the game
        public int MercenaryCount;
        public World World;
        public ConfigModel ConfigModel;
        public GameMode GameMode;
        public int MaxItemsPerEntity;
        public int BeginCountdown;
        /// <summary>
        /// Server ticks per second; crates and explosions use it to convert per-second values into
        /// ticks.
        /// </summary>
        public int ServerUpdateFrequency;
        /// <summary>
        /// Spawn protection given in server ticks rather than seconds.
        /// </summary>
        public int SpawnInvulnerabilityTicks;
    }
}
