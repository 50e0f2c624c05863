/*
 * Shows one reward slot and drives the reward's unlock, force-open and open flow through
 * RewardManager. Init loads the reward's icon, hands it with the reward to three child views, and
 * subscribes to the reward so any property change calls Refresh, which shows just the child that
 * matches Reward.State. A click on a locked or unlocking reward asks RewardManager for the force
 * cost, then builds an overview panel whose purchase or open button leads to Force or BeginUnlock.
 * Each server call marks this view busy and disables the parent until its callback runs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Rewards;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.Localisation;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Parzival.UnityObject;

using Transform = UnityEngine.Transform;

using TextMeshProUGUI = TMPro.TextMeshProUGUI;

public class DefaultRewardView : BaseUIView
{
    /// <summary>
    /// The three child views stand for the Default, Unlocking and Unlocked states, and Refresh
    /// keeps just one of them visible at a time.
    /// </summary>
    [SerializeField]
    private IdleRewardView idleRewardView;

    [SerializeField]
    private UnlockingRewardView unlockingRewardView;

    [SerializeField]
    private CompleteRewardView completeRewardView;


    [SerializeField]
    private GameObject overviewPanelPrefabGameObject;

    /// <summary>
    /// Holds the overview panel built by the latest TryUnlock reply. Its click events are unhooked
    /// as soon as either button fires.
    /// </summary>
    private CrateOverviewView overviewView;
    

    public Reward Reward { get; private set; }

    public void Init(string id, BaseUIView parent, Reward reward)
    {
        base.Init(id, parent);

        Reward = reward;

        // Removed again in OnDestroy; every property change on the reward, whatever its name,
        // leads to a full Refresh.
        reward.PropertyChanged += RewardOnPropertyChanged;

        var cmReward = ConfigManager.ConfigModel.GetRewardById(reward.RewardId);

        // The sprite is looked up as "<AssetId>_sprite" first and then as the bare AssetId, so
        // AssetId "crate" tries "crate_sprite" and then "crate"; if both miss, the children
        // receive a null sprite.
        var spriteAssetName = string.Format("{0}_sprite", cmReward.AssetId);
        var sprite = AssetManager.GetObject<Sprite>(spriteAssetName);

        if (sprite == null)
        {
            var textureAssetName = string.Format("{0}", cmReward.AssetId);
            sprite = AssetManager.GetObject<Sprite>(textureAssetName);
        }

        idleRewardView.Init(idleRewardView.name, this, Reward, sprite);
        unlockingRewardView.Init(unlockingRewardView.name, this, Reward, sprite);
        completeRewardView.Init(completeRewardView.name, this, Reward, sprite);

        AddChildrenUIView(idleRewardView);
        AddChildrenUIView(unlockingRewardView);
        AddChildrenUIView(completeRewardView);

        // Run after the children are initialised so the view starts with only the child matching
        // the reward's current state shown.
        Refresh();
    }

    private void RewardOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        Refresh();
    }

    public void Refresh()
    {
        // A state outside these three cases leaves every child's visibility as it was.
        switch (Reward.State)
        {
            case RewardState.Default:
                idleRewardView.Show(false, true);
                unlockingRewardView.Hide(false, true);
                completeRewardView.Hide(false, true);
                break;
            case RewardState.Unlocking:
                idleRewardView.Hide(false, true);
                unlockingRewardView.Show(false, true);
                completeRewardView.Hide(false, true);
                break;
            case RewardState.Unlocked:
                idleRewardView.Hide(false, true);
                unlockingRewardView.Hide(false, true);
                completeRewardView.Show(false, true);
                break;
        }
    }

    private void TryUnlock()
    {
        // Busy state and a disabled parent last until the force-cost reply arrives in
        // RewardManagerOnForceCostTryOpen.
        StartBusy();
        DisableParent();

        // The handler is attached before the request, so a reply raised during the
        // GetForceRewardCost call is still caught. The handler detaches itself, making this a
        // one-shot subscription.
        RewardManager.RewardForceCost += RewardManagerOnForceCostTryOpen;
        RewardManager.GetForceRewardCost(Reward);
    }

    
    private void RewardManagerOnForceCostTryOpen(RewardForceCostResponse rewardForceCostResponse)
    {
        StopBusy();
        EnableParent();

        RewardManager.RewardForceCost -= RewardManagerOnForceCostTryOpen;

        overviewView = UnityObjectUtils.InstantiateGameObjectWithComponent<CrateOverviewView>(overviewPanelPrefabGameObject, "CrateOverviewView", UIManager.GetCanvas(UILayer.Foreground), false);
        overviewView.Init(overviewView.name, null);

        // The cost is compared with the user's hard currency: a cost of 50 with 40 in hand is
        // unaffordable, so false is passed as the affordability argument below.
        bool isThisRewardUnaffordable = rewardForceCostResponse.HardCurrencyCost > AppUser.Instance.HardCurrency;

        // The last argument is true when any of the user's default rewards, this one included, is
        // currently Unlocking.
        if (AppUser.Instance.DefaultRewards.Any(reward => reward.State == RewardState.Unlocking))
        {
            overviewView.SetReward(Reward, rewardForceCostResponse.HardCurrencyCost, !isThisRewardUnaffordable, true);
        }
        else
        {
            overviewView.SetReward(Reward, rewardForceCostResponse.HardCurrencyCost, !isThisRewardUnaffordable, false);
        }

        overviewView.PurchaseClick += OnPurchaseClicked;
        overviewView.OpenClick += OnOpenClicked;
    }

    void OnPurchaseClicked()
    {
        // Both events are unhooked on either click, so each overview panel triggers at most one of
        // Force or BeginUnlock.
        overviewView.OpenClick -= OnOpenClicked;
        overviewView.PurchaseClick -= OnPurchaseClicked;

        Force();
    }

    void OnOpenClicked()
    {
        overviewView.OpenClick -= OnOpenClicked;
        overviewView.PurchaseClick -= OnPurchaseClicked;

        BeginUnlock();
    }

    private void Force()
    {
        StartBusy();
        DisableParent();

        // Force asks for the cost again but routes the reply to RewardManagerOnRewardForceCost,
        // which shows a confirmation popup instead of the overview panel.
        RewardManager.RewardForceCost += RewardManagerOnRewardForceCost;
        RewardManager.GetForceRewardCost(Reward);
    }

    private void BeginUnlock()
    {
        StartBusy();
        DisableParent();

        RewardManager.UnlockReward(Reward, OnRewardOperationComplete);
    }

    private void RewardManagerOnRewardForceCost(RewardForceCostResponse rewardForceCostResponse)
    {
        RewardManager.RewardForceCost -= RewardManagerOnRewardForceCost;

        StopBusy();
        EnableParent();

        // Affordable means currency at least equal to the cost, matching the strict greater-than
        // test used for the overview panel.
        if (AppUser.Instance.HardCurrency >= rewardForceCostResponse.HardCurrencyCost)
        {
            var popupView = UIManager.ShowPopup("force_reward_popup_title".ToLocale(),
                new Locale("affordable_force_reward_popup_body", rewardForceCostResponse.HardCurrencyCost),
                new[] { "option_cancel".ToLocale(), "option_accept".ToLocale() });

            popupView.OptionSelected += ForceRewardPopupViewOnOptionSelected;
        }
        else
        {
            // With the shop enabled the popup offers cancel (index 0) and accept (index 1);
            // without it there is only accept, at index 0.
            var options     = ConfigManager.Config.ShopEnabled == true ? new[] { "option_cancel".ToLocale(), "option_accept".ToLocale() } : new[] { "option_accept".ToLocale() };
            var errorString = ConfigManager.Config.ShopEnabled == true ? "unaffordable_force_reward_popup_body" : "unaffordable_force_reward_ns_popup_body";

            var popupView = UIManager.ShowPopup("force_reward_popup_title".ToLocale(),
                new Locale(errorString, rewardForceCostResponse.HardCurrencyCost),
                options);

            popupView.OptionSelected += OpenShopPopupViewOnOptionSelected;
        }
    }

    private void ForceRewardPopupViewOnOptionSelected(PopupView source, uint optionIndex)
    {
        source.OptionSelected -= ForceRewardPopupViewOnOptionSelected;

        // Only index 1, the accept option, forces the reward; cancel at index 0 just closes.
        if (optionIndex != 1)
        {
            return;
        }

        StartBusy();
        DisableParent();

        RewardManager.ForceReward(Reward, OnRewardOperationComplete);
    }

    private void OpenShopPopupViewOnOptionSelected(PopupView source, uint optionIndex)
    {
        source.OptionSelected -= OpenShopPopupViewOnOptionSelected;

        // When the shop is disabled the popup has a single option at index 0, so the handler
        // returns here.
        if (optionIndex != 1)
        {
            return;
        }

        if ( ConfigManager.Config.ShopEnabled == true )
        {
            OutpostView.Instance.GoToRootPanel(RootPanel.Shop);
        }
    }

    private void Open()
    {
        StartBusy();
        DisableParent();

        RewardManager.OpenReward(Reward, OnRewardOperationComplete);
    }


    /// <summary>
    /// The result flag is not read; the view only leaves the busy state and re-enables its parent.
    /// </summary>
    private void OnRewardOperationComplete(bool succeess)
    {
        StopBusy();
        EnableParent();
    }

    [UsedImplicitly]
    public void ButtonClick()
    {
        // Ignores clicks while the view is inactive, such as during a pending server call.
        if (!Active) return;

        switch (Reward.State)
        {
            // Default and Unlocking both go through the cost lookup and overview panel, Unlocked
            // opens directly, and any other state throws.
            case RewardState.Default:
                TryUnlock();
                break;
            case RewardState.Unlocking:
                TryUnlock();
                break;
            case RewardState.Unlocked:
                Open();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    void OnEnable()
    {
        // Refresh reads Reward, which is only set by Init, so enabling before Init is skipped.
        if ( !Initialised ) return;

        Refresh();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Detaches the handler added in Init so the reward no longer calls into a destroyed view.
        Reward.PropertyChanged -= RewardOnPropertyChanged;
    }
}
