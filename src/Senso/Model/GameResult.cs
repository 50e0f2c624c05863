namespace Pellabex.Senso.Model
{
    /// <summary>
    /// A user's outcome of a game; the results body carries it as this integer.
    /// </summary>
    public enum GameResult
    {
        None = 0,
        Win = 1,
        Lose = 2,
        Draw = 3
    }
}
