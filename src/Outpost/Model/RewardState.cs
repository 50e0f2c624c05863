namespace Pellabex.Outpost.Model
{
    /// <summary>
    /// Where a reward is in its unlock: not started, counting down, or ready to open. Reward
    /// derives it from its unlock end date.
    /// </summary>
    public enum RewardState
    {
        Default,
        Unlocking,
        Unlocked
    }
}
