using System;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// One cell of a map's grid. Tile (x, z) covers x - 0.5 to x + 0.5 and z - 0.5 to z + 0.5.
    /// A tile that is not walkable blocks movement as a box of its height; not walkable at
    /// height 0 is water, which slows mercenaries instead. Cover hides who stands on it from
    /// other teams, Breakable lets explosions destroy it.
    /// </summary>
    [Serializable]
    public struct Tile
    {
        public bool Walkable;
        public bool Cover;
        public bool Breakable;
        /// <summary>
        /// Seconds (scaled by the game's tile regeneration) before a destroyed tile grows back; 0
        /// never.
        /// </summary>
        public int Regeneration;
        /// <summary>
        /// Height in sixteenths of a unit, e.g. 8 is half a unit tall.
        /// </summary>
        public int Height;
        /// <summary>
        /// Kind of tile set by the map; Survival places its crates on types 1 and 2.
        /// </summary>
        public byte Type;
    }
}
