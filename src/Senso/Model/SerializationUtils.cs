using System;
using System.IO;
using System.Text;
using Pellabex.Senso.Math;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Reads and writes maps, as the web service serves them under maps/{name}. Little-endian
    /// BinaryWriter values, in this order:
    /// <code>
    /// Map:       int32 Width | int32 Height | Width x Height Tile (x outer, z inner: [0,0], [0,1] ...)
    ///            | Tile BorderTile | int32 n | n x SpawnArea | int32 m | m x Shape (DropTargets)
    /// Tile:      bool Walkable | bool Cover | bool Breakable | int32 Regeneration | int32 Height | byte Type
    /// Shape:     byte Type | Point Position | Point Size
    /// SpawnArea: Shape | bool Initial | byte TeamIndex
    /// Point:     float32 X | float32 Y | float32 Z
    /// </code>
    /// A bool is one byte, 0 or 1. Missing spawn areas or drop targets are written as none.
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

        /// <summary>
        /// Writes the object to the stream, which is left open, in the form DeserializeObject reads.
        /// Only Map is supported.
        /// </summary>
        public static void SerializeObject<T>(T value, Stream stream)
        {
            var map = value as Map;
            if (map == null)
            {
                throw new NotSupportedException("SerializationUtils writes only Map, not " + typeof(T).Name);
            }

            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                WriteMap(writer, map);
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

        private static void WriteTile(BinaryWriter writer, Tile tile)
        {
            writer.Write(tile.Walkable);
            writer.Write(tile.Cover);
            writer.Write(tile.Breakable);
            writer.Write(tile.Regeneration);
            writer.Write(tile.Height);
            writer.Write(tile.Type);
        }

        private static void ReadShape(BinaryReader reader, Shape shape)
        {
            shape.Type = reader.ReadByte();
            shape.Position = reader.ReadPoint();
            shape.Size = reader.ReadPoint();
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
