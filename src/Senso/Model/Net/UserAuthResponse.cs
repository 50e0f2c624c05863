/*
 * Serializable response payload for user authentication, holding the user's identifiers and token,
 * currencies, progression values, tutorial and reward state, plus arrays of mercenary and reward
 * data.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
    [Serializable]
    public class UserAuthResponse : WebServiceResponseData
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
