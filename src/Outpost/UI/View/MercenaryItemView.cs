/*
 * One tile in the mercenary list, showing a mercenary's portrait, medals, level, XP progress and
 * upgrade state. Init loads the portrait, subscribes to change notifications from both the app
 * user and the mercenary, then calls Refresh. Matching property changes call Refresh again, so the
 * tile keeps itself current. A click makes this mercenary the selected one, saves its class id in
 * PlayerPrefs and raises Selected. OnDestroy removes every subscription and all Selected
 * listeners.
 */
using System.ComponentModel;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model.Bushido;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
	public class MercenaryItemView : BaseUIView
	{
		#region Serialised Fields

		[SerializeField] private Image                    portraitImage;
		[SerializeField] private Image                    portraitBG;
		[SerializeField] private Image                    upgradeReadyFill;
		[SerializeField] private Image                    upgradeMaxFill;
		[SerializeField] private GumSlider                xpFill;
		[SerializeField] private TMPro.TMP_Text           medalTotal;
		[SerializeField] private TMPro.TMP_Text           levelLabel;
		[SerializeField] private TMPro.TMP_Text           xpTotal;
		[SerializeField] private TMPro.TMP_Text           mercName;
		[SerializeField] private GameObject               upgradeArrow;
		[SerializeField] private Button                   button;

		#endregion

		#region Public Properties

		/// <summary>
		/// Set by Init. Refresh and the click handler read it, and OnDestroy unsubscribes from it.
		/// </summary>
		public UserMercenary UserMercenary { get; private set; }

		#endregion

		#region Events

		public delegate void SelectedEventHandler(MercenaryItemView source);

		/// <summary>
		/// Raised after the mercenary has been selected and saved. The selection panel treats it as
		/// accepting the choice.
		/// </summary>
		public event SelectedEventHandler Selected;

		#endregion
		
		#region Initialisation Functions

		public void Init(string id, BaseUIView parent, UserMercenary userMercenary)
		{
			base.Init(id, parent);

			UserMercenary = userMercenary;

			// set mercenary image                                                                                                            
			var cmClass      = ConfigManager.ConfigModel.GetClassById(userMercenary.ClassId, userMercenary.Level);

			// The asset named "<PortraitId>_sprite" is tried first, then the bare PortraitId. The
			// image is hidden when neither is found.
			var portraitSprite = AssetManager.GetObject<Sprite>(string.Format("{0}_sprite", cmClass.PortraitId));

			if (portraitSprite == null)
			{
				portraitSprite = AssetManager.GetObject<Sprite>(string.Format("{0}", cmClass.PortraitId));
			}

			if (portraitSprite != null)
			{
				portraitImage.sprite = portraitSprite;

			}
			else
			{
				portraitImage.gameObject.SetActive(false);
			}

			// listen to app user at start
			AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;
			// Both subscriptions are removed in OnDestroy.
			UserMercenary.PropertyChanged += UserMercenayOnPropertyChanged;

			// update item view
			Refresh();
		}
		
		#endregion

		#region View Functions

		public override void Enable(bool recursively = true)
		{
			base.Enable(recursively);

			button.interactable = true;
		}

		public override void Disable(bool recursively = true)
		{
			base.Disable(recursively);

			button.interactable = false;
		}

		private void Refresh()
		{
			// medals
			medalTotal.text           = UserMercenary.Medals.ToString();

			// level
			levelLabel.ApplyLiteral(UserMercenary.Level.ToString());

			// The normalized upgrade progress drives the slider. The two false arguments pass
			// through unchanged.
			xpFill.SetFill(UserMercenary.UpgradeNormalizedProgress, false, false);

			// xp
			xpTotal.text = string.Format("{0}/{1}", UserMercenary.XpFromCurrentLevel, UserMercenary.CurrentLevelXp);

			// name
			mercName.ApplyLocaleId(UserMercenary.CmClass.NameLocaleId);

			// arrow
			upgradeArrow.SetActive(UserMercenary.IsUpgradable);

			// The ready fill follows the same flag as the arrow, and the max fill marks a
			// mercenary at its maximum level.
			upgradeReadyFill.enabled = UserMercenary.IsUpgradable;
			upgradeMaxFill.enabled   = UserMercenary.IsMaxLevel;
		}

		#endregion

		#region Click Functions

		[UsedImplicitly]
		public void ButtonClick()
		{
			if (!Active)
			{
				return;
			}

			// The selection is stored in the model first, then its class id is saved to
			// PlayerPrefs, and only then are listeners told.
			AppUser.Instance.SelectMercenary(UserMercenary, true);

			PlayerPrefs.SetString("selected_user_mercenary_class_id", UserMercenary.ClassId);
			PlayerPrefs.Save();

			if (Selected != null)
			{
				Selected(this);
			}
		}
		
		#endregion
		
		#region Property Changed Functions
		
		private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			switch (propertyChangedEventArgs.PropertyName)
			{
				// A change of selected mercenary triggers a full Refresh. Other property names are
				// ignored.
				case "SelectedMercenary":
					Refresh();
					break;
			}
		}

		private void UserMercenayOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			switch (propertyChangedEventArgs.PropertyName)
			{
				// upgrade
				case "Xp":
				// Only changes to XP, level or medals refresh the tile. They cover every value
				// Refresh shows that can change.
				case "Level":
				case "Medals":
					Refresh();
					break;
			}
		}
		
		#endregion
		
		#region MonoBehaviour Functions

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// AppUser.Instance may already be gone during teardown, so it is checked before
			// unsubscribing.
			if (AppUser.Instance != null)
			{
				AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
			}

			UserMercenary.PropertyChanged -= UserMercenayOnPropertyChanged;

			if (Selected != null)
			{
				// Every delegate in the invocation list is removed, leaving Selected with no
				// listeners after destruction.
				foreach (SelectedEventHandler listener in Selected.GetInvocationList())
				{
					Selected -= listener;
				}
			}
		}

		#endregion
	}
}
