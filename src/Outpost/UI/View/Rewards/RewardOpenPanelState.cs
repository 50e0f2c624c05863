namespace Pellabex.Outpost.UI.View.Rewards
{
    /// <summary>
    /// Stages of the reward reveal, in the order they are shown. Initial comes first, so a new
    /// panel starts there.
    /// </summary>
    public enum RewardOpenPanelState
    {
        Initial,
        SoftCurrency,
        HardCurrency,
        Mercenaries,
        Complete
    }
}
