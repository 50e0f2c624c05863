// Stand-in for the game server's maps: the maps LevelInfo names, served under static/maps in the game's own map format.
using System.IO;
using System.Text;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;

namespace Pellabex.Server
{
    /// <summary>
    /// Two plain maps, both written in the form the game's SerializationUtils reads: a small lobby for any name
    /// ending in "_matchmaking", and a 24 x 24 arena for any other name ending in "_supply" or
    /// "_survival". Tile (x, z) is centred on (x, z); heights are in sixteenths of a unit.
    /// </summary>
    public static class Maps
    {
        public const int ArenaSize = 24;

        /// <summary>
        /// Where each team's mercenary stands in the arena (team 0, team 1).
        /// </summary>
        public static readonly Point[] ArenaSpawns = { new Point(4, 0, 4), new Point(19, 0, 19) };

        public static byte[] Get(string name)
        {
            Map map;
            if (name.EndsWith("_matchmaking"))
            {
                map = Lobby();
            }
            else if (name.EndsWith("_supply") || name.EndsWith("_survival"))
            {
                map = Arena(name.EndsWith("_survival"));
            }
            else
            {
                return null;
            }

            var stream = new MemoryStream();
            SerializeObject(map, stream);
            return stream.ToArray();
        }

        private static Tile Ground => new Tile { Walkable = true };

        private static Tile Wall => new Tile { Walkable = false, Height = 16 };

        private static Map Empty(int size)
        {
            var map = new Map { Width = size, Height = size, Tiles = new Tile[size, size], BorderTile = Wall };
            for (int x = 0; x < size; x++)
            {
                for (int z = 0; z < size; z++)
                {
                    map.Tiles[x, z] = x == 0 || z == 0 || x == size - 1 || z == size - 1 ? Wall : Ground;
                }
            }
            return map;
        }

        private static SpawnArea Spawn(Point centre, byte team)
        {
            return new SpawnArea { Type = Shape.ShapeType.Box, Position = centre, Size = new Point(3, 1, 3), Initial = true, TeamIndex = team };
        }

        private static Map Lobby()
        {
            Map map = Empty(12);
            map.SpawnAreas = new[] { Spawn(new Point(3, 0, 3), 0), Spawn(new Point(8, 0, 8), 1) };
            map.DropTargets = new Shape[0];
            return map;
        }

        /// <summary>
        /// Walls round the edge, a breakable wall that grows back across the middle, bushes (cover)
        /// by each spawn, a pond, and in Survival the crate spots (tile types 1 and 2).
        /// </summary>
        private static Map Arena(bool survival)
        {
            Map map = Empty(ArenaSize);
            for (int i = 8; i <= 15; i++)
            {
                map.Tiles[i, ArenaSize - 1 - i] = new Tile { Walkable = false, Breakable = true, Regeneration = 10, Height = 16 };
            }
            for (int i = 0; i < 3; i++)
            {
                map.Tiles[7 + i, 3] = new Tile { Walkable = true, Cover = true };
                map.Tiles[16 - i, 20] = new Tile { Walkable = true, Cover = true };
            }
            map.Tiles[5, 16] = map.Tiles[6, 16] = map.Tiles[5, 17] = map.Tiles[6, 17] = new Tile { Walkable = false, Height = 0 };
            if (survival)
            {
                map.Tiles[12, 5] = new Tile { Walkable = true, Type = 1 };
                map.Tiles[5, 12] = new Tile { Walkable = true, Type = 2 };
                map.Tiles[18, 11] = new Tile { Walkable = true, Type = 1 };
                map.Tiles[11, 18] = new Tile { Walkable = true, Type = 2 };
            }
            map.SpawnAreas = new[] { Spawn(ArenaSpawns[0], 0), Spawn(ArenaSpawns[1], 1) };
            map.DropTargets = new Shape[] { new Shape { Type = Shape.ShapeType.Box, Position = new Point(12, 0, 12), Size = new Point(4, 1, 4) } };
            return map;
        }

        /// <summary>
        /// Writes the map to the stream, which is left open, in the form the game's SerializationUtils reads.
        /// Missing spawn areas or drop targets are written as none.
        /// </summary>
        private static void SerializeObject(Map map, Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                WriteMap(writer, map);
            }
        }

        private static void WriteMap(BinaryWriter writer, Map map)
        {
            writer.Write(map.Width);
            writer.Write(map.Height);
            for (var x = 0; x < map.Width; x++)
            {
                for (var z = 0; z < map.Height; z++)
                {
                    WriteTile(writer, map.Tiles[x, z]);
                }
            }
            WriteTile(writer, map.BorderTile);

            var spawnAreas = map.SpawnAreas ?? new SpawnArea[0];
            writer.Write(spawnAreas.Length);
            foreach (var spawnArea in spawnAreas)
            {
                WriteShape(writer, spawnArea);
                writer.Write(spawnArea.Initial);
                writer.Write(spawnArea.TeamIndex);
            }

            var dropTargets = map.DropTargets ?? new Shape[0];
            writer.Write(dropTargets.Length);
            foreach (var dropTarget in dropTargets)
            {
                WriteShape(writer, dropTarget);
            }
        }

        private static void WriteTile(BinaryWriter writer, Tile tile)
        {
            writer.Write(tile.Walkable);
            writer.Write(tile.Cover);
            writer.Write(tile.Breakable);
            writer.Write(tile.Regeneration);
            writer.Write(tile.Height);
            writer.Write(tile.Type);
        }

        private static void WriteShape(BinaryWriter writer, Shape shape)
        {
            writer.Write(shape.Type);
            WritePoint(writer, shape.Position);
            WritePoint(writer, shape.Size);
        }

        private static void WritePoint(BinaryWriter writer, Point point)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
            writer.Write(point.Z);
        }
    }
}
