namespace Pellabex.Parzival.UI
{
    /// <summary>
    /// Canvas layer of the UI, back to front. UIManager.InitCanvases maps the i-th child of the
    /// [UI] root to layer i, so the order here is the child order under [UI].
    /// </summary>
    public enum UILayer
    {
        Backgroud,
        Middlegroud,
        Foreground,
        Uberground
    }
}
