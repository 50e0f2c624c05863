using System;
using Pellabex.Senso.Utils;

namespace Pellabex.Senso.Math
{
    /// <summary>
    /// An upright cylinder, the collider of every entity. Position is the centre of its base, so
    /// it spans Position.Y (Back) to Position.Y + Height (Front).
    /// </summary>
    [Serializable]
    public struct Cylinder
    {
        public Point Position;
        public float Radius;
        public float Height;

        public Cylinder(Point position, float radius, float height)
        {
            Position = position;
            Radius = radius;
            Height = height;
        }

        /// <summary>
        /// Lowest Y of the cylinder.
        /// </summary>
        public float Back
        {
            get { return Position.Y; }
        }

        /// <summary>
        /// Highest Y of the cylinder.
        /// </summary>
        public float Front
        {
            get { return Position.Y + Height; }
        }

        /// <summary>
        /// The smallest box holding the cylinder: 2 * Radius wide on X and Z, Height tall.
        /// </summary>
        public Box Bounds()
        {
            return new Box(Position, new Point(Radius * 2f, Height, Radius * 2f));
        }

        /// <summary>
        /// A random point on the base of the cylinder, spread evenly over its area.
        /// </summary>
        public Point GetRandomInnerPoint()
        {
            float distance = Radius * (float)System.Math.Sqrt(RandomUtils.GetRandom(0f, 1f));
            return Position + new Point(distance, RandomUtils.GetRandom(0f, 360f));
        }
    }
}
