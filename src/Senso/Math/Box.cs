using System;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Math
{
    /// <summary>
    /// An axis-aligned box. Position is the centre of its ground face (centre in X and Z, lowest
    /// Y), as for Cylinder, and Size its full extent on each axis. The faces follow: Left/Right
    /// on X, Bottom/Top on Z, Back/Front on Y.
    /// </summary>
    [Serializable]
    public struct Box
    {
        public Point Position;
        public Point Size;

        public Box(Point position, Point size)
        {
            Position = position;
            Size = size;
        }

        /// <summary>
        /// A box from its faces: left and right on X, top and bottom on Z, front (high) and back
        /// (low) on Y. A map tile at (x, z) is (x - 0.5, z + 0.5, x + 0.5, z - 0.5, height, 0).
        /// </summary>
        public Box(float left, float top, float right, float bottom, float front, float back)
        {
            Position = new Point((left + right) / 2f, back, (bottom + top) / 2f);
            Size = new Point(right - left, front - back, top - bottom);
        }

        public float Left
        {
            get { return Position.X - Size.X / 2f; }
        }

        public float Right
        {
            get { return Position.X + Size.X / 2f; }
        }

        public float Bottom
        {
            get { return Position.Z - Size.Z / 2f; }
        }

        public float Top
        {
            get { return Position.Z + Size.Z / 2f; }
        }

        public float Back
        {
            get { return Position.Y; }
        }

        public float Front
        {
            get { return Position.Y + Size.Y; }
        }

        /// <summary>
        /// Widens the box on the ground plane by half of size.X on each X side and half of size.Z
        /// on each Z side, so a cylinder's centre path can be tested against it as a point. The
        /// heights are kept: an entity's position is its lowest point, which lands on the top
        /// face.
        /// </summary>
        public void Grow(Point size)
        {
            Size.X += size.X;
            Size.Z += size.Z;
        }

        /// <summary>
        /// True when p lies strictly within the box, so a point resting on a face is outside.
        /// </summary>
        public bool ContainsPoint(Point p)
        {
            return p.X > Left && p.X < Right &&
                   p.Y > Back && p.Y < Front &&
                   p.Z > Bottom && p.Z < Top;
        }

        /// <summary>
        /// A random point on the ground face of the box.
        /// </summary>
        public Point GetRandomInnerPoint()
        {
            return new Point(RandomUtils.GetRandom(Left, Right), Position.Y, RandomUtils.GetRandom(Bottom, Top));
        }
    }
}
