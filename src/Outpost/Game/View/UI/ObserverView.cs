/*
 * Holds the spectator interface: chat, team bets, a bet panel and a death-bet toggle button. It
 * initialises itself in LateAwake, registers the chat view as a child at once and the bet panel
 * only when first shown, and starts with the death-bet button hidden. Enable and Disable also set
 * the button's interactability, and Show and Hide switch the canvas.
 */
using Pellabex.Parzival.UI.View;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class ObserverView : BaseUIView
	{
		[SerializeField] private ChatView chatView;
		[SerializeField] private TeamBetView teamBetView;
		[SerializeField] private BetPanelView betPanelView;
		[SerializeField] private Button deathBetButton;

		public ChatView ChatView => chatView;
		public TeamBetView TeamBetView => teamBetView;
		public BetPanelView BetPanelView => betPanelView;

		protected override void LateAwake()
		{
			base.LateAwake();
			Init(this.gameObject.name, null);
		}

		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);

			chatView.Init(chatView.gameObject.name, this);
			AddChildrenUIView(chatView);

			HideDeathBetButton();
		}

		public override void Enable(bool recursively = true)
		{
			base.Enable(recursively);

			deathBetButton.interactable = true;
		}

		public override void Disable(bool recursively = true)
		{
			base.Disable(recursively);

			deathBetButton.interactable = false;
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
		
		public void ShowBetPanel()
		{
			// Initialised guards the setup so the bet panel is initialised and added as a child
			// only once, however often it is shown.
			if (!betPanelView.Initialised)
			{
				betPanelView.Init(betPanelView.gameObject.name, this);
				AddChildrenUIView(betPanelView);
			}

			betPanelView.gameObject.SetActive(true);
			betPanelView.Show();
		}

		public void HideBetPanel()
		{
			betPanelView.gameObject.SetActive(false);
			betPanelView.Hide();
		}
		
		public void ShowDeathBetButton()
		{
			deathBetButton.gameObject.SetActive(true);
			// Showing or hiding resets the tint to white, the colour meaning the death bet is off.
			deathBetButton.GetComponent<Image>().color = Color.white;
		}
		
		public void HideDeathBetButton()
		{
			deathBetButton.gameObject.SetActive(false);
			deathBetButton.GetComponent<Image>().color = Color.white;
		}
		
		[UsedImplicitly]
		public void DeathBetButtonClick()
		{
			// Clicks while the view is not Active are ignored; otherwise each click flips the
			// GameController death bet and tints the button red when it turns on, white when it
			// turns off.
			if (!Active)
				return;
			
			if (GameController.Instance.IsDeathBetActive)
			{
				GameController.Instance.DeactivateDeathBet();
				deathBetButton.GetComponent<Image>().color = Color.white;
				return;
			}
			
			GameController.Instance.ActivateDeathBet();
			deathBetButton.GetComponent<Image>().color = Color.red;
		}
	}
}
