using System;
using System.IO;
using System.Text;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Reads maps, as the web service serves them under maps/{name}. Little-endian
    /// BinaryWriter values, in this order:
    /// <code>
    /// Map:       int32 Width | int32 Height | Width x Height Tile (x outer, z inner: [0,0], [0,1] ...)
    ///            | Tile BorderTile | int32 n | n x SpawnArea | int32 m | m x Shape (DropTargets)
    /// Tile:      bool Walkable | bool Cover | bool Breakable | int32 Regeneration | int32 Height | byte Type
    /// Shape:     byte Type | Point Position | Point Size
    /// SpawnArea: Shape | bool Initial | byte TeamIndex
    /// Point:     float32 X | float32 Y | float32 Z
    /// </code>
    /// A bool is one byte, 0 or 1.
    /// </summary>
    public static class SerializationUtils
    {
        /// <summary>
        /// Reads an object of type T from the stream, which is left open. Only Map is supported.
        /// </summary>
        public static T DeserializeObject<T>(Stream stream)
        {
            if (typeof(T) != typeof(Map))
            {
                throw new NotSupportedException("SerializationUtils reads only Map, not " + typeof(T).Name);
            }

            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                return (T)(object)ReadMap(reader);
            }
        }

        private static Map ReadMap(BinaryReader reader)
        {
            var map = new Map();
            map.Width = reader.ReadInt32();
            map.Height = reader.ReadInt32();
            map.Tiles = new Tile[map.Width, map.Height];
            for (var x = 0; x < map.Width; x++)
            {
                for (var z = 0; z < map.Height; z++)
                {
                    map.Tiles[x, z] = ReadTile(reader);
                }
            }
            map.BorderTile = ReadTile(reader);

            map.SpawnAreas = new SpawnArea[reader.ReadInt32()];
            for (var i = 0; i < map.SpawnAreas.Length; i++)
            {
                var spawnArea = new SpawnArea();
                ReadShape(reader, spawnArea);
                spawnArea.Initial = reader.ReadBoolean();
                spawnArea.TeamIndex = reader.ReadByte();
                map.SpawnAreas[i] = spawnArea;
            }

            map.DropTargets = new Shape[reader.ReadInt32()];
            for (var i = 0; i < map.DropTargets.Length; i++)
            {
                map.DropTargets[i] = new Shape();
                ReadShape(reader, map.DropTargets[i]);
            }

            return map;
        }

        private static Tile ReadTile(BinaryReader reader)
        {
            return new Tile
            {
                Walkable = reader.ReadBoolean(),
                Cover = reader.ReadBoolean(),
                Breakable = reader.ReadBoolean(),
                Regeneration = reader.ReadInt32(),
                Height = reader.ReadInt32(),
                Type = reader.ReadByte()
            };
        }

        private static void ReadShape(BinaryReader reader, Shape shape)
        {
            shape.Type = reader.ReadByte();
            shape.Position = reader.ReadPoint();
            shape.Size = reader.ReadPoint();
        }
    }
}
