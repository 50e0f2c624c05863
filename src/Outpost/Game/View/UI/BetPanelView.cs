using System.Collections.Generic;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
	/// <summary>
	/// Totals of the observers' team bets: each bettor (by user id) counts once, for the last team
	/// it bet on, and the panel shows how many bet on team 0 and on team 1.
	/// </summary>
	public class BetPanelView : BaseUIView
	{
		[SerializeField] private TMP_Text teamBetCountText0;
		[SerializeField] private TMP_Text teamBetCountText1;

		private readonly Dictionary<uint, byte> betTeamIndices = new Dictionary<uint, byte>();

		public int GetBetCount(byte teamIndex)
		{
			int count = 0;
			foreach (byte betTeamIndex in betTeamIndices.Values)
			{
				if (betTeamIndex == teamIndex)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// userTeamIndex is the bettor's own team and does not change the totals.
		/// </summary>
		public void ProcessTeamBet(uint id, string name, byte userTeamIndex, byte teamIndex)
		{
			betTeamIndices[id] = teamIndex;

			teamBetCountText0.text = GetBetCount(0).ToString();
			teamBetCountText1.text = GetBetCount(1).ToString();
		}
	}
}
