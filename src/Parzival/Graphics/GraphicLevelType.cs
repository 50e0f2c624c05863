namespace Pellabex.Parzival.Graphics
{
    /// <summary>
    /// What a GraphicLevel entry matches, in the order GraphicLevelManager looks them up: the
    /// device model, the GPU name, the graphics API, then the fallback.
    /// </summary>
    public enum GraphicLevelType
    {
        Device,
        Gpu,
        Api,
        Default
    }
}
