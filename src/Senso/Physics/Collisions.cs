/*
 * Provides the overlap tests between cylinders and boxes used by entity updates. CylinderVsBox
 * grows the box by the cylinder's bounding size so the cylinder can be handled as a point. It then
 * sweeps that point from its last position to its current one through SegmentBoxCollision, which
 * reports the first face crossed and how far along the move the hit occurred. CollisionResult
 * records which sides were touched, and Any tells whether any were.
 */
using System;
using Pellabex.Senso.Math;

using Point = Pellabex.Senso.Math.Point;

namespace Pellabex.Senso.Physics
{
	public struct CollisionPoint
	{
		public int TileX;
		public int TileZ;
		public CollisionSide Side;
		/// <summary>
		/// Fraction of the segment where the hit occurs: 0 at the start and 1 at the end.
		/// SegmentBoxCollision leaves it at 2 when nothing is hit.
		/// </summary>
		public float SegmentPosition;

		public CollisionPoint(CollisionSide side, float segmentPosition, int tileX, int tileZ)
		{
			this.Side = side;
			this.SegmentPosition = segmentPosition;

			this.TileX = tileX;
			this.TileZ = tileZ;
		}
	}

	public class CollisionResult
	{
		public bool Left;
		public bool Right;
		public bool Top;
		public bool Bottom;
		public bool Front;
		public bool Back;
		public bool Inside;

		public CollisionResult ()
		{

		}

		public bool Any
		{
			get {
				return this.Left || this.Right || this.Top || this.Bottom || this.Front || this.Back || this.Inside;
			}
		}
	}

	public class Collisions
	{
		public Collisions ()
		{
		}

		public static bool CylinderVsCylinder(Cylinder A, Cylinder B)
		{
			// Back and Front bound the vertical extent here. Cylinders whose height ranges do not
			// overlap cannot touch, and circles that only touch in XZ do not count.
			if (A.Back > B.Front || B.Back > A.Front) {
				return false;				
			}

			return Point.DistanceXZ (A.Position, B.Position) < A.Radius + B.Radius;
		}

		public static CollisionPoint CylinderVsBox(Point lastA, Cylinder A, Box B)
		{
			B.Grow (A.Bounds ().Size);
			return Collisions.SegmentBoxCollision (lastA, A.Position, B);
		}

		public static CollisionPoint SegmentBoxCollision(Point Start, Point End, Box B)
		{
			// 2 is larger than any accepted hit fraction (at most 1), so the first valid face
			// always replaces it, and later faces replace it only when nearer.
			CollisionPoint result = new CollisionPoint{ Side = CollisionSide.None, SegmentPosition = 2.0f };

			// A start already inside the box reports Inside at fraction 0, with no face test.
			if (B.ContainsPoint (Start)) {
				result.Side = CollisionSide.Inside;
				result.SegmentPosition = 0;
				return result;
			}

			// Rejects segments fully outside the box.
			float maxX = FloatUtils.Max (Start.X, End.X);
			float minX = FloatUtils.Min (Start.X, End.X);

			float maxY = FloatUtils.Max (Start.Y, End.Y);
			float minY = FloatUtils.Min (Start.Y, End.Y);

			float maxZ = FloatUtils.Max (Start.Z, End.Z);
			float minZ = FloatUtils.Min (Start.Z, End.Z);

			if (maxX < B.Left || minX > B.Right ||
				maxY < B.Back || minY > B.Front ||
				maxZ < B.Bottom || minZ > B.Top) {
				return result;
			}

			Point delta = End - Start;
			// Shifting the box so Start is the origin lets each face plane's coordinate divided by
			// the motion on that axis give the hit fraction directly.
			B.Position -= Start;

			if (delta.X > 0) {
				// Moving toward +X can only enter through the Left face. The Y and Z of the
				// segment at that plane must lie within the face for a hit. Example: Start
				// (0,0,0), End (4,0,0) and Left 2 give fraction 2/4 = 0.5.
				float ys = B.Left * delta.Y / delta.X;
				float zs = B.Left * delta.Z / delta.X;
				if (ys >= B.Back && ys <= B.Front && zs >= B.Bottom && zs <= B.Top) {
					float l = B.Left / delta.X;
					// The -0.01 tolerance accepts hits a hair behind the start, so a segment
					// starting on a face still registers.
					if (l > -0.01f && l <= 1 && l < result.SegmentPosition) {
						result.Side = CollisionSide.Left;
						result.SegmentPosition = l;
					}
				}
			} else if (delta.X < 0) {
				float ys = B.Right * delta.Y / delta.X;
				float zs = B.Right * delta.Z / delta.X;
				if (ys >= B.Back && ys <= B.Front && zs >= B.Bottom && zs <= B.Top) {
					float l = B.Right / delta.X;
					if (l > -0.01f && l <= 1 && l < result.SegmentPosition) {
						result.Side = CollisionSide.Right;
						result.SegmentPosition = l;
					}
				}
			}

			// On the Y axis the box's Back and Front act as the lower and upper planes.
			if (delta.Y > 0) {
				float xs = B.Back * delta.X / delta.Y;
				float zs = B.Back * delta.Z / delta.Y;

				if (xs >= B.Left && xs <= B.Right && zs >= B.Bottom && zs <= B.Top) {
					float l = B.Back / delta.Y;
					if (l > -0.01f && l <= 1 && l < result.SegmentPosition) {
						result.Side = CollisionSide.Back;
						result.SegmentPosition = l;
					}
				}
			} else if (delta.Y < 0) {
				float xs = B.Front * delta.X / delta.Y;
				float zs = B.Front * delta.Z / delta.Y;

				if (xs >= B.Left && xs <= B.Right && zs >= B.Bottom && zs <= B.Top) {
					float l = B.Front / delta.Y;
					if (l > -0.01f && l <= 1 && l < result.SegmentPosition) {
						result.Side = CollisionSide.Front;
						result.SegmentPosition = l;
					}
				}
			}

			// On the Z axis, motion toward +Z meets Bottom and motion toward -Z meets Top.
			if (delta.Z > 0) {
				float xs = B.Bottom * delta.X / delta.Z;
				float ys = B.Bottom * delta.Y / delta.Z;

				if (xs >= B.Left && xs <= B.Right && ys >= B.Back && ys <= B.Front) {
					float l = B.Bottom / delta.Z;
					if (l > -0.01f && l <= 1 && l < result.SegmentPosition) {
						result.Side = CollisionSide.Bottom;
						result.SegmentPosition = l;
					}
				}
			} else if (delta.Z < 0) {
				float xs = B.Top * delta.X / delta.Z;
				float ys = B.Top * delta.Y / delta.Z;

				if (xs >= B.Left && xs <= B.Right && ys >= B.Back && ys <= B.Front) {
					float l = B.Top / delta.Z;
					if (l > -0.01f && l <= 1 && l < result.SegmentPosition) {
						result.Side = CollisionSide.Top;
						result.SegmentPosition = l;
					}
				}
			}

			return result;
		}
	}
}
