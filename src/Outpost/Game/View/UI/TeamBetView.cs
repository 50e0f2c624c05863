/*
 * Two-team betting panel. Enable and Disable also switch both bet buttons' interactable flag, and
 * Show and Hide also switch the canvas. AddBet appends a user name to team 0's or team 1's list
 * and ignores any other index. The click handler, wired from the scene, hides both buttons and
 * sends the chosen team through the game's client.
 */
using Pellabex.Outpost.Model.Net;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class TeamBetView : BaseUIView
	{
		[SerializeField] private TMP_Text teamBetText0;
		[SerializeField] private TMP_Text teamBetText1;

		[SerializeField] private Button teamBetButton0;
		[SerializeField] private Button teamBetButton1;

		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);
		}

		public override void Enable(bool recursively = true)
		{
			base.Enable(recursively);

			teamBetButton0.interactable = true;
			teamBetButton1.interactable = true;
		}

		public override void Disable(bool recursively = true)
		{
			base.Disable(recursively);

			teamBetButton0.interactable = false;
			teamBetButton1.interactable = false;
		}

		public override void Show(bool animated = false, bool recursively = true)
		{
			base.Show(animated, recursively);

			EnableCanvas();
		}

		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated, recursively);

			DisableCanvas();
		}

		public void AddBet(string userName, int teamIndex)
		{
			switch (teamIndex)
			{
				case 0:
					// The leading newline puts each name on its own line below the existing text.
					teamBetText0.text += string.Format("\n{0}", userName);
					break;
				case 1:
					teamBetText1.text += string.Format("\n{0}", userName);
					break;
			}
		}
		
		[UsedImplicitly]
		public void TeamBetButtonClick(int teamIndex)
		{
			// Clicks that arrive while the view is inactive are ignored.
			if (!Active)
			{
				return;
			}
			
			// Hiding both buttons allows one bet per view; nothing in this class shows them again.
			teamBetButton0.gameObject.SetActive(false);
			teamBetButton1.gameObject.SetActive(false);

			// The index is cast to byte, so only its low 8 bits are sent.
			GameController.Instance.TatamiClient.SendBinary(TatamiMessage.GetTeamBetMessage((byte)teamIndex));
		}
	}
}
