/*
 * Converts between Unity Vector3 and Point in both directions, copying x, y and z.
 */
using Pellabex.Senso.Math;
using UnityEngine;

namespace Pellabex.Outpost.Utils
{
	public static class MathExtensions
	{
		public static Vector3 ToVector3 (this Point point)
		{
			return new Vector3 (point.X, point.Y, point.Z);
		}

		public static Point ToPoint (this Vector3 vector)
		{
			return new Point (vector.x, vector.y, vector.z);
		}
	}
}
