/*
 * An immutable row for one player on a game result screen: user id, mercenary class, name, MVP
 * flag, medals and level. The factory copies these from one server result entry, taking name,
 * medals and level from its UserName, UserMedals and UserLevel fields.
 */
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Game
{
    public class GameResulMercenaryData
    {
        public uint UserId
        {
            get;
        }

        public string ClassId
        {
            get;
        }
        public string Name
        {
            get;
        }

        public bool MVP
        {
            get;
        }

        public uint Medals
        {
            get;
        }

        public uint Level
        {
            get;
        }

        /// <summary>
        /// Every value is set once here; the properties are get-only.
        /// </summary>
        public GameResulMercenaryData(uint userId, string classId, string name, bool mVP, uint medals, uint level)
        {
            UserId = userId;
            ClassId = classId;
            Name = name;
            MVP = mVP;
            Medals = medals;
            Level = level;
        }

        public static GameResulMercenaryData FromUserGameResultResponseData(UserGameResultResponseData userGameResultResponseData)
        {
            return new GameResulMercenaryData(userGameResultResponseData.UserId, userGameResultResponseData.ClassId, userGameResultResponseData.UserName, userGameResultResponseData.MVP, userGameResultResponseData.UserMedals, userGameResultResponseData.UserLevel);
        }
    }
}
