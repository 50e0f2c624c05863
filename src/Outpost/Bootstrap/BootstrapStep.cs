namespace Pellabex.Outpost.Bootstrap
{
    /// <summary>
    /// Steps of the bootstrap chain, in the order they run. The values are consecutive, so
    /// BootstrapFrom(step - 1) runs the given step again.
    /// </summary>
    public enum BootstrapStep
    {
        Default,
        Config,
        AssetBundles,
        IAP,
        Social,
        User,
        PushNotifications
    }
}
