namespace Pellabex.Parzival.Graphics
{
    /// <summary>
    /// Resolution cap of a GraphicLevel. The values below Ultra index GraphicLevels.resolutionSizes;
    /// Ultra keeps the native size.
    /// </summary>
    public enum GraphicMaxResolution
    {
        Low,
        Medium,
        High,
        Ultra
    }
}
