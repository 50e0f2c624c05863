namespace Pellabex.Senso.Model
{
    public partial class Shape
    {
        /// <summary>
        /// Values of Shape.Type. A Box shape is Position (centre of its ground face) and Size; a
        /// Cylinder shape is Position (centre of its base), radius Size.X and height Size.Y.
        /// </summary>
        public static class ShapeType
        {
            public const byte Box = 0;
            public const byte Cylinder = 1;
        }
    }
}
