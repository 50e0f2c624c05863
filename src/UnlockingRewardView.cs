/*
 * Shows a reward that is still unlocking: its icon, the time left and the hard-currency cost to
 * force it open. While the object is active, the one-second timer redraws the time and the cost.
 * Once the time left reaches zero, each tick also asks a parent DefaultRewardView to refresh. Show
 * and Hide switch the game object on and off, which starts and stops the timer through OnEnable
 * and OnDisable.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnlockingRewardView : BaseUIView
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private Image iconImage;

    [SerializeField]
    private TextMeshProUGUI timeRemainingText;

    [SerializeField]
    private TextMeshProUGUI forceText;

    [SerializeField]
    private TextMeshProUGUI forceCostText;

    private const string ForceRewardLocaleId = "force_reward";

    private Reward reward;

    /// <summary>
    /// Stores the reward that Refresh and the timer read, sizes the icon to the sprite's native
    /// size and fills in the first values of the texts.
    /// </summary>
    public void Init(string id, BaseUIView parent, Reward reward, Sprite iconSprite)
    {
        base.Init(id, parent);

        this.reward = reward;

        iconImage.sprite = iconSprite;
        iconImage.SetNativeSize();
        LocalisationManager.ApplyLiteral(timeRemainingText, DateUtils.TimespanToFormattedString(reward.UnlockRemainingTime));
        LocalisationManager.ApplyLocaleId(forceText, ForceRewardLocaleId);
        LocalisationManager.ApplyFormattedLocaleId(forceCostText, "hard_currency_price", reward.ForceHardCurrencyCost);
    }

    public override void Enable(bool recursively = true)
    {
        base.Enable(recursively);

        // While busy, the button stays non-interactable even though the view is enabled.
        if (Busy)
        {
            return;
        }

        button.interactable = true;
    }

    public override void Disable(bool recursively = true)
    {
        base.Disable(recursively);

        button.interactable = false;
    }

    /// <summary>
    /// Activating the game object also triggers OnEnable, which starts the per-second timer.
    /// </summary>
    public override void Show(bool animated = false, bool recursively = true)
    {
        base.Show(animated, recursively);
        gameObject.SetActive(true);
    }

    public override void Hide(bool animated = false, bool recursively = true)
    {
        base.Hide(animated, recursively);
        gameObject.SetActive(false);
    }

    private void OnTimeManagerOneSecondTimerTick(string timerId, float intervalSeconds)
    {
        Refresh();

        // While the time left stays at or below zero and the view is active, the parent is
        // refreshed on every tick. A parent of any other type is ignored.
        if (reward.UnlockRemainingTime.TotalSeconds <= 0) {
            var defaultRewardView = Parent as DefaultRewardView;
            if (defaultRewardView == null) {
                return;
            }
            defaultRewardView.Refresh();
        }
    }

    public void Refresh()
    {
        LocalisationManager.ApplyLiteral(timeRemainingText, DateUtils.TimespanToFormattedString(reward.UnlockRemainingTime));
        LocalisationManager.ApplyFormattedLocaleId(forceCostText, "hard_currency_price", reward.ForceHardCurrencyCost);
    }

    /// <summary>
    /// Unregistering before registering leaves a single callback even when the object is enabled
    /// repeatedly.
    /// </summary>
    private void OnEnable()
    {
        TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
        TimeManager.RegisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);

        Refresh();
    }

    private void OnDisable()
    {
        TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
    }
}
