namespace Pellabex.Parzival.Graphics
{
    /// <summary>
    /// Frame-rate target of a GraphicLevel; the value indexes GraphicLevels.fpsTargetValues.
    /// </summary>
    public enum GraphicFpsTarget
    {
        Low,
        High
    }
}
