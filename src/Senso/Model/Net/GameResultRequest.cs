/*
 * Builds the serializable game result request from in-game UserGameResult values.
 * FromUserGameResult flattens one result, casting its GameMode and GameResult to int so they
 * serialize as plain numbers. FromUserGameResults does this for each dictionary value and wraps
 * the array with the token and model version.
 */
using System;
using System.Collections.Generic;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserGameResultRequestData
	{
		public int GameMode;
		public uint UserId;
		public string ClassId;
		public int GameResult;
		public uint Score;
		public bool MVP;
		public byte TeamIndex;
		public byte MercenaryIndex;
		public int TeamRank;
		public int MercenaryRank;
		public byte TeamCount;
		public byte MercenaryCount;
	
		public UserGameResultRequestData( int gameMode, uint userId, string classId, int gameResult, uint score, bool mVP, byte teamIndex, byte mercenaryIndex, int teamRank, int mercenaryRank, byte teamCount, byte mercenaryCount )
		{
			this.GameMode = gameMode;
			UserId = userId;
			ClassId = classId;
			this.GameResult = gameResult;
			Score = score;
			MVP = mVP;
			TeamIndex = teamIndex;
			MercenaryIndex = mercenaryIndex;
			TeamRank = teamRank;
			MercenaryRank = mercenaryRank;
			TeamCount = teamCount;
			MercenaryCount = mercenaryCount;
		}

		public static UserGameResultRequestData FromUserGameResult( UserGameResult result )
		{
			return new UserGameResultRequestData( ( int ) result.GameMode, result.UserId, result.ClassId, ( int ) result.GameResult, result.Score, result.MVP, result.TeamIndex, result.MercenaryIndex, result.TeamRank, result.MercenaryRank, result.TeamCount, result.MercenaryCount );
		}
	}

	[ Serializable ]
	public class GameResultRequest : WebServiceRequestData
	{
		public string Token;
		public int ModelVersion;
		public UserGameResultRequestData[] Results;
		public GameResultRequest( string token, int modelVersion, UserGameResultRequestData[] results )
		{
			Token = token;
			Results = results;
			ModelVersion = modelVersion;
		}

		public static GameResultRequest FromUserGameResults( string token, int modelVersion, Dictionary< uint, UserGameResult > userGameResults )
		{
			var results = new List<UserGameResultRequestData>();
			// The dictionary keys are not used; the array follows the dictionary's enumeration
			// order, and an empty dictionary yields an empty Results array.
			foreach ( var userGameResult in userGameResults.Values )
				results.Add( UserGameResultRequestData.FromUserGameResult( userGameResult ) );
			return new GameResultRequest( token, modelVersion, results.ToArray() );
		}
	}
}
