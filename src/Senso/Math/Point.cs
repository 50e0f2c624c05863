using System;

namespace Pellabex.Senso.Math
{
    /// <summary>
    /// A position or a vector in world units: X and Z span the ground plane and Y is the height.
    /// Angles are in degrees, 0 along +X and 90 along +Z. A mutable value type, so every copy
    /// can be changed on its own.
    /// </summary>
    [Serializable]
    public struct Point
    {
        public float X;
        public float Y;
        public float Z;

        public Point(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// A ground vector of length module pointing at angle degrees; Y is 0. For example,
        /// (2, 90) gives (0, 0, 2).
        /// </summary>
        public Point(float module, float angle)
        {
            double radians = angle * System.Math.PI / 180.0;
            X = (float)(module * System.Math.Cos(radians));
            Y = 0;
            Z = (float)(module * System.Math.Sin(radians));
        }

        public static Point operator +(Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Direction on the ground plane in degrees, from -180 to 180: (1, 0, 1) gives 45 and
        /// (0, 0, -1) gives -90. A zero vector gives 0.
        /// </summary>
        public float Angle()
        {
            return (float)(System.Math.Atan2(Z, X) * 180.0 / System.Math.PI);
        }

        /// <summary>
        /// Length on the ground plane, ignoring Y.
        /// </summary>
        public float ModuleXZ()
        {
            return (float)System.Math.Sqrt(X * X + Z * Z);
        }

        public static float ModuleXZ(Point p)
        {
            return p.ModuleXZ();
        }

        /// <summary>
        /// Distance between two points on the ground plane, ignoring Y.
        /// </summary>
        public static float DistanceXZ(Point a, Point b)
        {
            return (a - b).ModuleXZ();
        }

        /// <summary>
        /// This point turned about the Y axis by angle degrees, in the same sense as the angles of
        /// Point(module, angle): (1, 0, 0) turned by 90 gives (0, 0, 1). Y is kept.
        /// </summary>
        public Point RotateY(float angle)
        {
            double radians = angle * System.Math.PI / 180.0;
            float cos = (float)System.Math.Cos(radians);
            float sin = (float)System.Math.Sin(radians);
            return new Point(X * cos - Z * sin, Y, X * sin + Z * cos);
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", X, Y, Z);
        }
    }
}
