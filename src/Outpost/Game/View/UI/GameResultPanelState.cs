namespace Pellabex.Outpost.Game.View.UI
{
    /// <summary>
    /// Page of the game result panel; accepting walks Initial, Results, then Rewards.
    /// </summary>
    public enum GameResultPanelState
    {
        Initial,
        Results,
        Rewards
    }
}
