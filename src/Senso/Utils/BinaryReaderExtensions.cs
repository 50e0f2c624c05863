/*
 * Adds a BinaryReader extension that reads a Point as three consecutive 4-byte floats, in X, Y, Z
 * order, consuming 12 bytes.
 */
using System.IO;

using Pellabex.Senso.Math;

namespace Pellabex.Senso.Utils
{
	public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Read Point
        /// </summary>
        /// <param name="binaryReader">Binary reader</param>
        /// <returns>Point</returns>
        public static Point ReadPoint(this BinaryReader binaryReader)
        {
			return new Point (binaryReader.ReadSingle(), binaryReader.ReadSingle(), binaryReader.ReadSingle());
        }
    }
}
