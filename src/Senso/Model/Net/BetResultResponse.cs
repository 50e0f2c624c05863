/*
 * Bet result reply with per-user outcomes, soft currency gained and user updates. The lookup
 * returns the first entry with a matching UserId, or null if none matches, and throws if Results
 * is null.
 */
using System;
using System.Linq; 

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserBetResultResponseData
	{
		public uint UserId;
        public string UserName;
		public bool TeamBet;
		public uint TotalTeamBets;
		public uint DeathBets;
		public uint SoftCurrencyIncrement;
		public UserUpdateData UserUpdateData;
	}
	
	[Serializable]
	public class BetResultResponse : WebServiceResponseData
	{
		public UserBetResultResponseData[] Results;
		public BetResultResponse(){}

		public UserBetResultResponseData GetUserBetResultResponseDataForUser( uint userId )
		{
			return Results.FirstOrDefault( result => result.UserId == userId );
		}
	}
}
