using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    /// <summary>
    /// The new user, with the same fields as a login answer. Field names must match the keys of
    /// the serialized response.
    /// </summary>
    [Serializable]
    public class UserCreateResponse : WebServiceResponseData
    {
        public uint Id;
        public string Uid;
        public string Token;
        public string PublicId;
        public string Name;
        public uint SoftCurrency;
        public uint HardCurrency;
        public string PlatformUserId;
        public string PlatformUserName;
        public uint Xp;
        public uint Level;
        public uint Elo;
        public uint ArenaIndex;
        public bool TutorialComplete;
        public uint VictoryRewardPoints;
        public string VictoryRewardDate;
        public uint Medals;

        public MercenaryData[] Mercenaries;
        public RewardData[] Rewards;
    }
}
