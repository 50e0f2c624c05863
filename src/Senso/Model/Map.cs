/*
 * Serializable map data: a Width by Height tile grid, a border tile, team-tagged spawn areas and
 * drop-target shapes.
 */
using System;
using Pellabex.Senso.Math;

namespace Pellabex.Senso.Model
{
    [Serializable]
    public partial class Shape
    {
        /// <summary>
        /// Type is a raw byte with no enum to bound its values.
        /// </summary>
        public byte Type;
        public Point Position;
        public Point Size;
    }

    [Serializable]
    public class SpawnArea : Shape
    {
        public bool Initial;
        public byte TeamIndex;
    }

    [Serializable]
    public class Map
    {
        public Int32 Width;
        public Int32 Height;
        public Tile[,] Tiles;
        public SpawnArea[] SpawnAreas;
        public Shape[] DropTargets;
        public Tile BorderTile;
    }
}
