/*
 * Shows one mercenary's details in a popup and lets the player pay soft currency to upgrade it.
 * Init stores the mercenary and calls Refresh, which fills the labels, rebuilds the rendered
 * mercenary image and rebuilds the two stat lists. An upgrade click either sends a retriable
 * "mercenary/upgrade" request or, if the player cannot afford it, shows a message popup that can
 * lead to the shop. A successful response updates the user model and levels the mercenary up, then
 * calls Refresh with the upgrade animation and dispatches EventUpgrade. A disable overlay is shown
 * while the popup lives and is hidden again in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Net;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Net;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MercenaryInfoPopupView : BaseUIView
{
	#region Events

	/// <summary>
	/// Dispatched through EventManager after a successful upgrade, with the
	/// MercenaryUpgradeResponse as data.
	/// </summary>
	public const string EventUpgrade = "MercenaryInfoPopupView.Upgrade";

	#endregion

	#region Serialised Fields

	[SerializeField] private Button    closeButton;
	[SerializeField] private TMP_Text  levelText;
	[SerializeField] private TMP_Text  nameText;
	[SerializeField] private TMP_Text  medalText;
	[SerializeField] private RawImage  mercenaryImage;
	[SerializeField] private TMP_Text  weaponNameLabelText;
	[SerializeField] private TMP_Text  specialWeaponNameLabelText;
	[SerializeField] private TMP_Text  weaponNameText;
	[SerializeField] private TMP_Text  specialWeaponNameText;
	[SerializeField] private TMP_Text  healthText;
	[SerializeField] private Button    upgradeButton;
	[SerializeField] private TMP_Text  upgradeButtonLabelText;
	[SerializeField] private TMP_Text  notUpgradableButtonLabelText;

	[SerializeField] private GameObject weaponStatListItemPrefabGameObject;
	[SerializeField] private GameObject specialWeaponStatListItemPrefabGameObject;
	[SerializeField] private Transform  weaponStatListItemContainerTransform;
	[SerializeField] private Transform  specialWeaponStatListItemContainerTransform;

	[SerializeField] private Sprite weaponDamageStatSprite;
	[SerializeField] private Sprite weaponReloadDurationStatSprite;
	[SerializeField] private Sprite weaponProjectileCountStatSprite;
	[SerializeField] private Sprite weaponRangeStatSprite;

	[SerializeField] private Sprite specialWeaponDamageStatSprite;
	[SerializeField] private Sprite specialWeaponReloadDurationStatSprite;
	[SerializeField] private Sprite specialWeaponProjectileCountStatSprite;
	[SerializeField] private Sprite specialWeaponRangeStatSprite;

	#endregion

	#region Public Properties

	/// <summary>
	/// Set once by Init. Refresh and Upgrade read it, so Init must run before either.
	/// </summary>
	public UserMercenary UserMercenary    { get; private set; }

	#endregion

	#region Private Properties

	private GameObject              userUpgradePopupGameObject;
	/// <summary>
	/// Renders the mercenary into mercenaryImage. Refresh replaces it on every call, and OnDestroy
	/// destroys it.
	/// </summary>
	private RenderTextureRenderer   renderTextureRenderer;
	/// <summary>
	/// Tracks the stat rows Refresh creates, so the next Refresh can remove and destroy them before
	/// it adds new ones.
	/// </summary>
	private List<StatListItemView>  statListItemViews = new List<StatListItemView>();

	#endregion

	#region Initialisation Functions

	public void Init(string id, BaseUIView parent, UserMercenary userMercenary)
	{
		base.Init(id, parent);

		// Must be assigned before Refresh, which reads every value from this mercenary.
		UserMercenary = userMercenary;

		// false means the renderer is built without the upgrade animation. Only a finished upgrade
		// passes true.
		Refresh(false);

		// Paired with the HideDisableOverlay call in OnDestroy.
		UIManager.ShowDisableOverlay(UILayer.Foreground, 2);
	}

	#endregion

	#region View Functions

	public override void Enable(bool recursively = true)
	{
		base.Enable(recursively);

		// Enable and Disable switch both buttons together with the base view's active state.
		closeButton.interactable   = true;
		upgradeButton.interactable = true;
	}

	public override void Disable(bool recursively = true)
	{
		base.Disable(recursively);

		closeButton.interactable   = false;
		upgradeButton.interactable = false;
	}
	
	#endregion

	#region Button Click Functions

	[UsedImplicitly]
	public void CloseButtonClick()
	{
		// The click handlers do nothing while the view is inactive, for example while Disable is
		// in effect.
		if (!Active)
		{
			return;
		}

		this.SafeDestroy();
	}

	[UsedImplicitly]
	public void UpgradeButtonClick()
	{
		if (!Active)
		{
			return;
		}

		Upgrade();
	}

	[UsedImplicitly]
	public void MercenaryImagePointerDown()
	{
		if (!Active)
		{
			return;
		}

		// The renderer can be null before the first Refresh has created it.
		if (renderTextureRenderer != null)
		{
			renderTextureRenderer.TriggerMercenaryTapAnimation();
		}
	}

	#endregion

	#region Private Functions

	private void Refresh(bool upgrade)
	{
		var cmClass   = UserMercenary.CmClass;
		// The regular and special weapons both come from the mercenary's class config and feed the
		// stat rows below.
		var cmWeapon = UserMercenary.CmClass.Weapon;
		var cmSpecialWeapon = UserMercenary.CmClass.SpecialWeapon;

		levelText.ApplyFormattedLocaleId("mercenary_result_level_text", UserMercenary.Level);
		nameText.ApplyLocaleId(cmClass.NameLocaleId);
		medalText.ApplyLiteral(UserMercenary.Medals.ToString());

		// The second check skips a renderer whose GameObject has already been destroyed, since a
		// destroyed Unity object compares equal to null.
		if (renderTextureRenderer != null && !renderTextureRenderer.gameObject.Equals(null))
		{
			Destroy(renderTextureRenderer.gameObject);
		}

		// Forces the layout to update first, so that the rect read next holds mercenaryImage's
		// current size rather than an outdated one.
		Canvas.ForceUpdateCanvases();

		var rect = mercenaryImage.rectTransform.rect;
		// The texture size is the image rect rounded up, so a 255.3 × 180.0 rect gives a 256 × 180
		// texture.
		renderTextureRenderer = RenderTextureRenderer.CreateMercenaryRenderer(UserMercenary.CmClass, mercenaryImage, Mathf.CeilToInt(rect.width), Mathf.CeilToInt(rect.height));
		if (upgrade)
		{
			renderTextureRenderer.TriggerMercenaryUpgradeAnimation();
		}

		nameText.ApplyLocaleId(UserMercenary.CmClass.NameLocaleId);
		weaponNameLabelText.ApplyLocaleId("weapon");
		specialWeaponNameLabelText.ApplyLocaleId("special_weapon");
		weaponNameText.ApplyLocaleId(cmWeapon.NameLocaleId);
		specialWeaponNameText.ApplyLocaleId(cmSpecialWeapon.NameLocaleId);
		healthText.ApplyLiteral(UserMercenary.CmClass.Energy.ToString());

		// The button is hidden entirely when the mercenary cannot be upgraded, but both labels are
		// still set below.
		upgradeButton.gameObject.SetActive(UserMercenary.IsUpgradable);
		upgradeButtonLabelText.ApplyFormattedLocaleId("mercenary_upgrade_button", UserMercenary.UpgradeSoftCurrencyCost);
		notUpgradableButtonLabelText.ApplyLocaleId("mercenary_not_upgradable_button");

		// Each old row is detached from this view's children before its GameObject is destroyed,
		// and the list is then cleared so that nothing stale is kept.
		foreach (var statListItemView in statListItemViews)
		{
			RemoveChildrenUIView(statListItemView);
			Destroy(statListItemView.gameObject);
		}

		statListItemViews.Clear();

		// There are four regular weapon rows and four special weapon rows, all with an increment
		// of 0. Damage comes from the class's damage effects, while reload and projectile count
		// come from the weapons.
		AddStatListItemView(false, weaponDamageStatSprite, "weapon_stat_damage", cmClass.DamageEffect.Damage, 0f);
		AddStatListItemView(false, weaponReloadDurationStatSprite, "weapon_stat_reload_duration", cmWeapon.ReloadDuration, 0f);
		AddStatListItemView(false, weaponProjectileCountStatSprite, "weapon_stat_projectile_count", cmWeapon.Projectiles, 0f);
		// Range is the projectile's range when the weapon fires projectiles, otherwise its melee
		// range.
		AddStatListItemView(false, weaponRangeStatSprite, "weapon_stat_range", cmWeapon.HasProjectile ? cmWeapon.Projectile.Range : cmWeapon.MeleeRange, 0f);

		AddStatListItemView(true, specialWeaponDamageStatSprite, "weapon_stat_damage", cmClass.SpecialDamageEffect.Damage, 0f);
		AddStatListItemView(true, specialWeaponReloadDurationStatSprite, "weapon_stat_special_reload_duration", cmSpecialWeapon.ReloadDuration, 0f);
		AddStatListItemView(true, specialWeaponProjectileCountStatSprite, "weapon_stat_projectile_count", cmSpecialWeapon.Projectiles, 0f);
		AddStatListItemView(true, specialWeaponRangeStatSprite, "weapon_stat_range", cmSpecialWeapon.HasProjectile ? cmSpecialWeapon.Projectile.Range : cmSpecialWeapon.MeleeRange, 0f);
	}

	private void AddStatListItemView(bool special, Sprite sprite, string categoryLocaleId, float value, float increment)
	{
		// The special flag chooses both the prefab and the container, which routes the row to its
		// own list.
		var statListItemView = UnityObjectUtils.InstantiateGameObjectWithComponent<StatListItemView>(special ? specialWeaponStatListItemPrefabGameObject : weaponStatListItemPrefabGameObject, "StatListItemView", special ? specialWeaponStatListItemContainerTransform : weaponStatListItemContainerTransform, false);
		statListItemView.Init(statListItemView.gameObject.name, this, sprite, categoryLocaleId, value, increment);

		// Registering the row as a child UI view lets the row follow this view, and Refresh later
		// detaches it with RemoveChildrenUIView.
		AddChildrenUIView(statListItemView);

		statListItemViews.Add(statListItemView);
	}

	private void Upgrade()
	{
		// Affordability is checked on the client first. Only when the current balance covers the
		// cost is a request sent.
		if (AppUser.Instance.SoftCurrency >= UserMercenary.UpgradeSoftCurrencyCost)
		{
			// StopBusy is called in both the success and the error callback.
			StartBusy();

            OutpostWebServiceManager.RetriableRequest("mercenary/upgrade", new MercenaryUpgradeRequest(UserMercenary.Id), OnMercenaryUpgradeComplete, OnMercenaryUpgradeError, -1, null);
		}
		else
		{
			// With the shop enabled, the popup has Cancel at index 0 and Accept at index 1.
			// Otherwise it has only Accept, at index 0.
			var localeArray = ConfigManager.Config.ShopEnabled ? new[] { "option_cancel".ToLocale(), "option_accept".ToLocale() } :
				                                                 new[] { "option_accept".ToLocale() };
			var bodyLocaleId = ConfigManager.Config.ShopEnabled ? "unaffordable_mercenary_upgrade_popup_body" : "unaffordable_mercenary_upgrade_ns_popup_body";
			var popupView = UIManager.ShowPopup("upgrade_mercenary_popup_title".ToLocale(), new Locale(bodyLocaleId, UserMercenary.UpgradeSoftCurrencyCost), localeArray);

			// The overlay is replaced with one at 3 instead of 2 while the message popup is open.
			// Both popup handlers restore it to 2.
			UIManager.HideDisableOverlay();
			UIManager.ShowDisableOverlay(UILayer.Foreground, 3);

			// Both handlers unsubscribe both events, so whichever fires first detaches them.
			// Removing a handler that is already gone does nothing.
			popupView.Closed += OpenShopPopupViewClosed;
			popupView.OptionSelected += OpenShopPopupViewOnOptionSelected;
		}
	}

	private void OpenShopPopupViewClosed(PopupView source)
	{
		UIManager.HideDisableOverlay();
		UIManager.ShowDisableOverlay(UILayer.Foreground, 2);

		source.Closed         -= OpenShopPopupViewClosed;
		source.OptionSelected -= OpenShopPopupViewOnOptionSelected;
	}

	private void OpenShopPopupViewOnOptionSelected(PopupView source, uint optionIndex)
	{
		UIManager.HideDisableOverlay();
		UIManager.ShowDisableOverlay(UILayer.Foreground, 2);

		source.Closed         -= OpenShopPopupViewClosed;
		source.OptionSelected -= OpenShopPopupViewOnOptionSelected;

		// option 1 = accept button

		if (optionIndex != 1)
		{
			return;
		}

		// destroy this
		this.SafeDestroy();

		// go to shop
		if (ConfigManager.Config.ShopEnabled)
		{
			OutpostView.Instance.GoToRootPanel(RootPanel.Shop);
		}
	}
	
	private void OnMercenaryUpgradeComplete(BestHTTP.HTTPRequest request, object data, string stringData, object extraData)
	{
		StopBusy();

		// A response of any other type, or null, falls through to the error log, and no state
		// changes.
		var mercenaryUpgradeResponse = data as MercenaryUpgradeResponse;

		if (mercenaryUpgradeResponse != null)
		{
			// update mercenary
			var model = AppUser.Instance;
			// The server's user update data is applied first, so balances and mercenary data
			// reflect the upgrade before the level increases.
			model.ProcessUserUpdateData(mercenaryUpgradeResponse.UserUpdateData, true);

			// mercenary level increase
			var userMercenary = model.GetMercenaryByClassId(mercenaryUpgradeResponse.Mercenary.ClassId);

			if (userMercenary != null)
			{
				userMercenary.IncreaseLevel(true);
			}
			else
			{
				Debug.LogWarningFormat("[MercenaryInfoPopupView.OnMercenaryUpgradeError] missing mercenary with class {0}", mercenaryUpgradeResponse.Mercenary.ClassId);
			}

			// refresh view
			Refresh(true);

			// dispatch event
			EventManager.Dispatch(this, EventUpgrade, mercenaryUpgradeResponse);
		}
		else
		{
			Debug.LogError("[MercenaryInfoPopupView.OnMercenaryUpgradeError] null mercenaryUpgradeResponse");
		}
	}

	private void OnMercenaryUpgradeError(BestHTTP.HTTPRequest request, RequestError error, int statusCode, string message, object extraData)
	{
		StopBusy();

		// Only the busy state is cleared and the error is logged. The view stays open, so the
		// player can try again.
		Debug.LogErrorFormat("[MercenaryInfoPopupView.OnMercenaryUpgradeError] error {0}", error);
	}

	#endregion

	#region MonoBehaviour Functions

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Matches the ShowDisableOverlay call in Init.
		UIManager.HideDisableOverlay();

		if (renderTextureRenderer != null)
		{
			renderTextureRenderer.SafeDestroy();
			renderTextureRenderer = null;
		}
	}

	#endregion
}
