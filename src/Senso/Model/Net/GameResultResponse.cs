/*
 * Game result reply holding per-user outcomes, medal and currency increments, rewards and user
 * updates. FilterForUser prepares a copy to show one user, and a lookup finds one user's entry.
 */
using System;
using System.Linq;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserGameResultResponseData
	{
		public uint UserId;
		public string ClassId;
		public string UserName;
		public uint UserLevel;
		public uint UserMedals;
		public int GameResult;
		public uint Score;
		public bool MVP;
		public byte TeamIndex;
		public byte MercenaryIndex;
		public int TeamRank;
		public int MercenaryRank;
		public int MedalIncrement;
		public uint VictoryRewardPointIncrement;
		public uint SoftCurrencyIncrement;
		public MercenaryMedalData[] Mercenaries;
		public RewardData[] Rewards;
		public UserUpdateData UserUpdateData;
	}

	[Serializable]
	public class GameResultResponse : WebServiceResponseData
	{
		public UserGameResultResponseData[] Results;
		public GameResultResponse(){}

		/// <summary>
		/// Returns a new response of the same length and order. The given user's entry is the same
		/// object, so everything is kept. Every other entry is a new object with only identity,
		/// rank and score fields, leaving increments, Mercenaries, Rewards and UserUpdateData at
		/// their defaults.
		/// </summary>
		public GameResultResponse FilterForUser( uint userId )
		{
			var filteredResults = new GameResultResponse() {
				Results = new UserGameResultResponseData[ Results.Length ]
			};
			for ( int i = 0; i < Results.Length; i++ )
			{
				var result = Results[ i ];
				if ( result.UserId == userId )
					filteredResults.Results[ i ] = result;
				else
				{
					var filteredResult = new UserGameResultResponseData()
					{
						UserId = result.UserId,
						ClassId = result.ClassId,
						UserName = result.UserName,
						UserLevel = result.UserLevel, 
						UserMedals = result.UserMedals, 
						GameResult = result.GameResult, 
						Score = result.Score, 
						MVP = result.MVP, 
						TeamIndex = result.TeamIndex, 
						MercenaryIndex = result.MercenaryIndex,
						TeamRank = result.TeamRank,
						MercenaryRank = result.MercenaryRank
					};
					filteredResults.Results[ i ] = filteredResult;
				}
			}
			return filteredResults;
		}

		public UserGameResultResponseData GetUserGameResultResponseDataForUser( uint userId )
		{
			// Returns the first matching entry, or null if none matches; Results must not be null.
			return Results.FirstOrDefault( result => result.UserId == userId );
		}
	}
}
