namespace Pellabex.Senso.Math
{
    /// <summary>
    /// Face of a box that a path hits: Left and Right are the low and high X faces, Bottom and
    /// Top the low and high Z faces, Back and Front the low and high Y faces (underside and top).
    /// Inside means the path starts within the box.
    /// </summary>
    public enum CollisionSide
    {
        None,
        Left,
        Right,
        Top,
        Bottom,
        Front,
        Back,
        Inside
    }
}
