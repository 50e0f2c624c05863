namespace Pellabex.Parzival.Vfx
{
    /// <summary>
    /// Where VfxBackDrop puts its plane: at its own distance field (Custom), or just inside the
    /// camera's far or near clip plane.
    /// </summary>
    public enum Distance
    {
        Custom,
        Far,
        Near
    }
}
