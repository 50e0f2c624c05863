/*
 * Serializable reward records: a granted reward with type and unlock end date as strings, and the
 * currency and mercenary xp a reward contains.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class RewardData
	{
		public uint Id;
		public string RewardId;
		public string Type;
		public string UnlockEndDate;
		public uint UserLevel;
	}

	[Serializable]
	public class RewardMercenaryData
	{
		public string ClassId;
		public uint Xp;
		public bool IsNew;
	}

	[Serializable]
	public class RewardContentData
	{
		public uint SoftCurrency;
		public uint HardCurrency;
		public RewardMercenaryData[] Mercenaries;
	}
}
