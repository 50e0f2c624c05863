/*
 * Serializable request sent to a web service with bet outcomes: a token, a model version and one
 * UserBetResultRequestData per user, holding whether a team bet was placed, the total team bets
 * and the death bets.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserBetResultRequestData
	{
		public uint UserId;
		public bool TeamBet;
		public uint TotalTeamBets;
		public uint DeathBets;
	
		public UserBetResultRequestData( uint userId, bool teamBet, uint totalTeamBets, uint deathBets )
		{
			UserId = userId;
            TeamBet = teamBet;
            TotalTeamBets = totalTeamBets;
			DeathBets = deathBets;
		}
	}

	[ Serializable ]
	public class BetResultRequest : WebServiceRequestData
	{
		public string Token;
		public int ModelVersion;
		public UserBetResultRequestData[] Results;
		public BetResultRequest( string token, int modelVersion, UserBetResultRequestData[] results )
		{
			Token = token;
			Results = results;
			ModelVersion = modelVersion;
		}
	}
}
