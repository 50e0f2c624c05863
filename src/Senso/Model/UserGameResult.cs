/*
 * An immutable record of one user's outcome in one game. Every property is get-only and is set
 * only by the constructor.
 */
using System.Timers;

namespace Pellabex.Senso.Model
{
    public class UserGameResult
    {
        /// <summary>
        /// Arguments map one-to-one onto properties in parameter order, including mVP onto MVP. The
        /// ranks are ints, while TeamCount and MercenaryCount are bytes, so counts above 255 do not
        /// fit.
        /// </summary>
        public UserGameResult(GameMode gameMode, uint userId, string classId, GameResult gameResult, uint score, bool mVP, byte teamIndex, byte mercenaryIndex, int teamRank, int mercenaryRank, byte teamCount, byte mercenaryCount)
        {
            GameMode = gameMode;
            UserId = userId;
            ClassId = classId;
            GameResult = gameResult;
            Score = score;
            MVP = mVP;
            TeamIndex = teamIndex;
            MercenaryIndex = mercenaryIndex;
            TeamRank = teamRank;
            MercenaryRank = mercenaryRank;
            TeamCount = teamCount;
            MercenaryCount = mercenaryCount;
        }

        public GameMode GameMode { get; }
        public uint UserId { get; }
        public string ClassId { get; }
        public GameResult GameResult { get; }
        public uint Score { get; }
        public bool MVP { get; }
        public byte TeamIndex { get; }
        public byte MercenaryIndex { get; }
        public int TeamRank { get; }
        public int MercenaryRank { get; }
        public byte TeamCount { get; }
        public byte MercenaryCount { get; }
    }
}
