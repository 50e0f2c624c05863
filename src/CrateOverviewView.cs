/*
 * Shows a reward crate's contents, its unlock time and its hard-currency price in a popup that
 * destroys itself when any of its buttons is used. SetReward must be called first: it stores the
 * reward, cost and affordability, fills every text field through PopulateTextFields and SetupCard,
 * and picks whether the buy or the start button is shown. Init raises a foreground disable overlay
 * and OnDestroy hides it, so the overlay lasts as long as the view does. The buy and open clicks
 * raise their event before the view destroys itself.
 */
using System;
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UnityObject;
using Pellabex.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI.View;
using Object = UnityEngine.Object;

public class CrateOverviewView : BaseUIView {
  #region Delegates Events
  
  /// <summary>
  /// Raised by BuyButtonClick just before SafeDestroy, so handlers run while the view still exists.
  /// </summary>
  public event PurchaseClickEventHandler PurchaseClick;
  /// <summary>
  /// Raised by OpenButtonClick just before SafeDestroy.
  /// </summary>
  public event OpenClickEventHandler OpenClick;

  public delegate void PurchaseClickEventHandler();

  public delegate void OpenClickEventHandler();
  
  #endregion
  
  #region Serialised properties
  // ##### EDITOR SERIALIZED FIELDS (BELOW) #####
  [SerializeField]
  private Button closeButton;

  [SerializeField]
  private Button buyButton;

  [SerializeField]
  private Button startButton;

  [SerializeField]
  private TextMeshProUGUI arenaTitle;

  [SerializeField]
  private TextMeshProUGUI crateTitle;

  [SerializeField]
  private TextMeshProUGUI timeTitle;

  [SerializeField]
  private TextMeshProUGUI cardTitle;

  [SerializeField]
  private TextMeshProUGUI goldTitle;

  [SerializeField]
  private TextMeshProUGUI startNowTitle;

  [SerializeField]
  private TextMeshProUGUI buyNowTitle;

  [SerializeField]
  private TextMeshProUGUI goldAmountField;

  [SerializeField]
  private TextMeshProUGUI cardAmountField;

  [SerializeField]
  private TextMeshProUGUI commonAmountField;

  [SerializeField]
  private TextMeshProUGUI rareAmountField;

  [SerializeField]
  private TextMeshProUGUI epicAmountField;

  [SerializeField]
  private TextMeshProUGUI legendaryAmountField;

  [SerializeField]
  private TextMeshProUGUI timeAmountField;

  [SerializeField]
  private TextMeshProUGUI buyNowAmountField;

  [SerializeField]
  private Image commonCard;

  [SerializeField]
  private Image rareCard;

  [SerializeField]
  private Image epicCard;

  [SerializeField]
  private Image legendaryCard;

  [SerializeField]
  private TMP_ColorGradient unaffordableGradient;

  /// <summary>
  /// Set only in SetReward; PopulateTextFields and SetupCard read it, so neither may run before
  /// SetReward.
  /// </summary>
  private Reward reward;
  private uint rewardCost;
  private bool affordable;
  /// <summary>
  /// Alpha given to the card image of any rarity the crate cannot contain.
  /// </summary>
  private float disabledAlpha = 0.2f;
  /// <summary>
  /// Shown instead of a rarity count when that rarity's minimum evaluates to zero or less.
  /// </summary>
  private string unknownString = "???";
  
  // ##### EDITOR SERIALIZED FIELDS (ABOVE) #####
  #endregion
  
  #region Initialisation
   
  public override void Init(string id, BaseUIView parent) {
    base.Init(id, parent);
    
    // Paired with HideDisableOverlay in OnDestroy, so the overlay stays up for the whole life of
    // this view.
    UIManager.ShowDisableOverlay(UILayer.Foreground, 2);
  }
  #endregion

  #region Public API
  public void SetReward(Reward rewardTarget, uint rewardCostTarget, bool affordableCost, bool alreadyUnlocking = false) {
    reward = rewardTarget;
    rewardCost = rewardCostTarget;
    affordable = affordableCost;

    PopulateTextFields();
    // The buy button shows only when the crate is already unlocking; otherwise the start button
    // shows instead.
    buyButton.gameObject.SetActive(alreadyUnlocking);
    startButton.gameObject.SetActive(!alreadyUnlocking);
  }

  private void PopulateTextFields() {
    // Amounts are evaluated with Apply at the user's arena index, while the arena title uses
    // reward.UserLevel instead.
    uint arenaIndex = AppUser.Instance.ArenaIndex;
    LocalisationManager.ApplyFormattedLocaleId(arenaTitle, "numbered_arena", reward.UserLevel);
    LocalisationManager.ApplyLocaleId(crateTitle, reward.CMReward.LocaleId);
    LocalisationManager.ApplyLocaleId(timeTitle, "reward_unlocks_time");
    LocalisationManager.ApplyLocaleId(cardTitle, "card_total_title");
    LocalisationManager.ApplyLocaleId(goldTitle, "shop_category_soft_currency");
    LocalisationManager.ApplyLocaleId(startNowTitle, "reward_start_unlock");
    LocalisationManager.ApplyLocaleId(buyNowTitle, "reward_force_unlock");
    
    // Gold is shown as a min - max range, with both ends evaluated at the same arena index.
    LocalisationManager.ApplyLiteral(goldAmountField, $"{reward.CMReward.MinSoftCurrency.Apply(arenaIndex)} - {reward.CMReward.MaxSoftCurrency.Apply(arenaIndex)}");
    LocalisationManager.ApplyLocaleId(cardAmountField, $"{reward.CMReward.MaxMercenaryXp.Apply(arenaIndex)}");
    // Rarity ids 0 to 3 are matched against the crate's class_rarity_ ids inside SetupCard.
    SetupCard(0, commonAmountField, commonCard);
    SetupCard(1, rareAmountField, rareCard);
    SetupCard(2, epicAmountField, epicCard);
    SetupCard(3, legendaryAmountField, legendaryCard);
    // While an unlock has time left, the remaining span is shown; at zero or below, the full
    // UnlockTime is shown as seconds instead. For example, a crate with no time remaining and
    // UnlockTime 3600 shows the formatted 3600 seconds.
    LocalisationManager.ApplyLocaleId(timeAmountField, reward.UnlockRemainingTime > TimeSpan.Zero ? DateUtils.TimespanToFormattedString(reward.UnlockRemainingTime) : DateUtils.SecondsToFormattedString((int)reward.UnlockTime));
    LocalisationManager.ApplyFormattedLocaleId(buyNowAmountField, "hard_currency_price", rewardCost);

    // The price gradient is replaced only when the cost is not affordable.
    if (!affordable) {
      buyNowAmountField.colorGradientPreset = unaffordableGradient;
    }
  }

  /// <summary>
  /// Builds the id class_rarity_{rarityID} and, if the crate lists it, shows that rarity's minimum
  /// count at the user's arena index.
  /// </summary>
  private void SetupCard(int rarityID, TextMeshProUGUI textTarget, Image cardImage) {
    if (reward.CMReward.ClassRarityIds.Contains($"class_rarity_{rarityID}")) {
      uint arenaIndex = AppUser.Instance.ArenaIndex;
      int num = (int)reward.CMReward.MinRarityMercenaryXp[rarityID].Apply(arenaIndex);
      // For example, a minimum of 5 shows x5, while 0 or a negative value shows x???.
      string str = num > 0 ? (num).ToString() : unknownString;
      LocalisationManager.ApplyLocaleId(textTarget, $"x{str}");
    } else {
      // An absent rarity keeps its text as it is; only its card image is faded to disabledAlpha.
      cardImage.SetImageTransparency(disabledAlpha);
    }
  }
  #endregion

  #region Active management
  /// <summary>
  /// The buttons follow the base enabled state, so clicks do nothing while the view is disabled.
  /// </summary>
  public override void Disable(bool recursively = true) {
    base.Disable(recursively);
    closeButton.interactable = false;
    buyButton.interactable = false;
    startButton.interactable = false;
  }

  public override void Enable(bool recursively = true) {
    base.Enable(recursively);
    closeButton.interactable = true;
    buyButton.interactable = true;
    startButton.interactable = true;
  }
  #endregion

  #region Cleanup
  protected override void OnDestroy() {
    base.OnDestroy();
    UIManager.HideDisableOverlay();
  }
  #endregion

  #region UI Events
  [UsedImplicitly]
  public void BuyButtonClick() {
    PurchaseClick?.Invoke();
    // The view is destroyed straight after the event, so handlers must take what they need
    // synchronously.
    this.SafeDestroy();
  }

  [UsedImplicitly]
  public void OpenButtonClick() {
    OpenClick?.Invoke();
    this.SafeDestroy();
  }

  [UsedImplicitly]
  public void CloseButtonClick() {
    // Close is ignored while the view is not Active, for example after Disable; the buy and open
    // clicks have no such check.
    if (!Active) return;
    this.SafeDestroy();
  }
  #endregion
}
