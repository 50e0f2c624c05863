/*
 * Drives the main menu. Init registers and initialises four child views and sets the play-button
 * labels, while Enable and Disable toggle the panel's buttons without recursing into the children.
 * The supply and survival buttons store the chosen mode and open the mercenary selection panel;
 * accepting that panel switches to the game scene as a player in the stored mode. The observer
 * button skips selection and enters a survival game as observer. Every button handler does nothing
 * while the panel is inactive, and the game buttons also wait until the app has bootstrapped.
 */
using System.Runtime.CompilerServices;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

namespace Pellabex.Outpost.UI.View
{
	public class MainMenuPanelView : RootPanelView
	{
		[SerializeField]
		private Button settingButton;
		[SerializeField]
		private TMP_Text supplyGameModePlayButtonText;
		[SerializeField]
		private GameObject supplyGameModePlayButtonTimerGameObject;
		[SerializeField]
		private TMP_Text supplyGameModePlayButtonTimerLabelText;
		[SerializeField]
		private TMP_Text supplyGameModePlayButtonTimerText;
		[SerializeField]
		private TMP_Text survivalGameModePlayButtonText;
		[SerializeField]
		private Button supplyGameModePlayButton;
		[SerializeField]
		private Button survivalGameModePlayButton;
		[SerializeField]
		private Button observerButton;
		[SerializeField]
		private FreeRewardPanelView freeRewardPanelView;
		[SerializeField]
		private VictoryRewardPanelView victoryRewardPanelView;
		[SerializeField]
		private DefaultRewardPanelView defaultRewardPanelView;
		[SerializeField]
		private ArenaView arenaView;
		[SerializeField]
		private GameObject settingPanelPrefabGameObject;

		/// <summary>
		/// Set by a play button before the selection panel opens, and read only when that panel is
		/// accepted.
		/// </summary>
		private GameMode selectedGameMode;

		public override void Init(string id, Parzival.UI.View.BaseUIView parent)
		{
			base.Init(id, parent);

			// Children are registered first and then initialised with this panel as their parent.
			AddChildrenUIView(freeRewardPanelView);
			AddChildrenUIView(victoryRewardPanelView);
			AddChildrenUIView(defaultRewardPanelView);
			AddChildrenUIView(arenaView);

			supplyGameModePlayButtonText.ApplyLocale("supply_mode");
			survivalGameModePlayButtonText.ApplyLocale("survival_mode");

			// The supply timer starts hidden and blank.
			supplyGameModePlayButtonTimerGameObject.SetActive(false);
			supplyGameModePlayButtonTimerLabelText.text = string.Empty;
			supplyGameModePlayButtonTimerText.text = string.Empty;

			freeRewardPanelView.Init(freeRewardPanelView.name, this);
			victoryRewardPanelView.Init(victoryRewardPanelView.name, this);
			defaultRewardPanelView.Init(defaultRewardPanelView.name, this);
			arenaView.Init(arenaView.name, this);
		}

		public override void Enable(bool recursively = true)
		{
			// The base method is always called non-recursively, whatever value recursively has,
			// and the buttons are switched directly.
			base.Enable(false);
			settingButton.interactable = true;
			supplyGameModePlayButton.interactable = true;
			survivalGameModePlayButton.interactable = true;
			observerButton.interactable = true;
			observerButton.interactable = true;
		}

		public override void Disable(bool recursively = true)
		{
			// As in Enable, the child views keep their own state.
			base.Disable(false);
			settingButton.interactable = false;
			supplyGameModePlayButton.interactable = false;
			survivalGameModePlayButton.interactable = false;
			observerButton.interactable = false;
		}

		private void ShowMercenarySelectionPanel()
		{
			var mercenarySelectionPanelView = UIManager.ShowMercenarySelectionPanel();

			// Both handlers are attached each time a panel opens, and each handler detaches both.
			// Whichever event fires first releases the subscriptions, so repeated openings do not
			// stack handlers.
			mercenarySelectionPanelView.Closed += MercenarySelectionPanelViewOnClosed;
			mercenarySelectionPanelView.Accepted += MercenarySelectionPanelViewOnAccepted;
		}

		private void MercenarySelectionPanelViewOnClosed(MercenarySelectionPanelView source)
		{
			source.Closed -= MercenarySelectionPanelViewOnClosed;
			source.Accepted -= MercenarySelectionPanelViewOnAccepted;
		}

		private void MercenarySelectionPanelViewOnAccepted(MercenarySelectionPanelView source)
		{
			source.Closed -= MercenarySelectionPanelViewOnClosed;
			source.Accepted -= MercenarySelectionPanelViewOnAccepted;
			// The mode chosen before the panel opened goes into the scene switch together with the
			// player user mode.
			OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(selectedGameMode, GameUserMode.Player));
		}

		/// <summary>
		/// Marked as used implicitly, so it is called without a direct reference in code, and a
		/// rename must be matched wherever it is bound.
		/// </summary>
		[UsedImplicitly]
		public void SettingButtonClick()
		{
			if (!Active)
			{
				return;
			}

			// A new settings panel is created from its prefab on the foreground canvas each time
			// the button is pressed while the menu is active.
			UnityObjectUtils.InstantiateGameObjectWithComponent<SettingPanelView>(settingPanelPrefabGameObject, nameof(SettingPanelView), UIManager.GetCanvas(UILayer.Foreground).transform);
		}

		[UsedImplicitly]
		public void SupplyGameModePlayButtonClick()
		{
			if (!Active)
			{
				return;
			}

			// Play requests made before bootstrap are ignored, not queued.
			if (!OutpostApp.Instance.Bootstrapped)
			{
				return;
			}

			selectedGameMode = GameMode.Supply;
			ShowMercenarySelectionPanel();
		}

		[UsedImplicitly]
		public void SurvivalGameModePlayButtonClick()
		{
			if (!Active)
			{
				return;
			}

			if (!OutpostApp.Instance.Bootstrapped)
			{
				return;
			}

			selectedGameMode = GameMode.Survival;
			ShowMercenarySelectionPanel();
		}

		[UsedImplicitly]
		public void ObserverButtonClick()
		{
			if (!Active)
			{
				return;
			}

			if (!OutpostApp.Instance.Bootstrapped)
			{
				return;
			}

			// Observer mode always uses Survival and leaves selectedGameMode untouched.
			OutpostApp.Instance.SwitchScene(OutpostScene.Game, new GameSceneData(GameMode.Survival, GameUserMode.Observer));
		}
	}
}
