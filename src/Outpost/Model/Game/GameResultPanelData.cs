/*
 * An immutable bundle of what a game result panel shows: the game mode, each team's result, the
 * duration, mercenary rows for each team, and the reward figures. Every value comes in through the
 * constructor and the properties are get-only. The two lists are kept as the caller passed them,
 * so any later change the caller makes to them still shows through here.
 */
using System.Collections.Generic;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Game
{
    public class GameResultPanelData
    {
        public GameMode GameMode
        {
            get;
        }

        public GameResult Team0GameResult
        {
            get;
        }

        public GameResult Team1GameResult
        {
            get;
        }

        public uint GameDuration
        {
            get;
        }

        public List<GameResulMercenaryData> Team0Mercenaries
        {
            get;
        }

        public List<GameResulMercenaryData> Team1Mercenaries
        {
            get;
        }

        public bool ShowRewards
        {
            get;
        }

        public uint Medals
        {
            get;
        }

        /// <summary>
        /// Signed, unlike Medals, so it can express a loss, such as -15 after a defeat.
        /// </summary>
        public int MedalIncrement
        {
            get;
        }

        public uint VictoryRewardPoints
        {
            get;
        }

        public uint SoftCurrency
        {
            get;
        }

        public uint SoftCurrencyIncrement
        {
            get;
        }

        public string RewardModelId
        {
            get;
        }

        /// <summary>
        /// The arguments map one to one, in order, onto the properties above.
        /// </summary>
        public GameResultPanelData(GameMode gameMode, GameResult team0GameResult, GameResult team1GameResult, uint gameDuration, List<GameResulMercenaryData> team0Mercenaries, List<GameResulMercenaryData> team1Mercenaries, bool showRewards, uint medals, int medalIncrement, uint victoryRewardPoints, uint softCurrency, uint softCurrencyIncrement, string rewardModelId)
        {
            GameMode = gameMode;
            Team0GameResult = team0GameResult;
            Team1GameResult = team1GameResult;
            GameDuration = gameDuration;
            Team0Mercenaries = team0Mercenaries;
            Team1Mercenaries = team1Mercenaries;
            ShowRewards = showRewards;
            Medals = medals;
            MedalIncrement = medalIncrement;
            VictoryRewardPoints = victoryRewardPoints;
            SoftCurrency = softCurrency;
            SoftCurrencyIncrement = softCurrencyIncrement;
            RewardModelId = rewardModelId;
        }
    }
}
