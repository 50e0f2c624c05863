/*
 * Shows progress toward the victory reward as points out of 10, a button to open the reward when
 * one is ready, and otherwise a cooldown countdown. Refresh recomputes all of this. It runs on
 * Init, on three AppUser property changes, when the countdown reaches zero and after a reward has
 * been opened. The countdown uses the shared one-second timer, which is unregistered before every
 * re-registration and whenever the panel is disabled or destroyed. Clicking the button marks the
 * panel busy, disables it and passes the reward to RewardManager until the callback arrives.
 */
using System;
using UnityEngine;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Rewards;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;

using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI.View;
using Pellabex.Senso.Model.Config;
using TMPro;
using UnityEngine.UI;


using JetBrains.Annotations;

namespace Pellabex.Outpost.UI.View.Rewards
{
    public class VictoryRewardPanelView : BaseUIView
    {
        [SerializeField]
        private TMP_Text victoryRewardLabelText;
        
        [SerializeField]
        private TMP_Text victoryRewardOpenLabelText;

        [SerializeField]
        private GumSlider victoryPointSlider;

        [SerializeField]
        private Image victoryRewardIconProgress;

        [SerializeField]
        private Image victoryRewardIconButton;
      
        [SerializeField]
        private Image victoryRewardIconCooldown;
        
        [SerializeField]
        private TMP_Text victoryPointText;

        [SerializeField]
        private GameObject victoryRewardContainer;

        [SerializeField]
        private Button button;

        [SerializeField]
        private GameObject rewardCooldownContainer;

        [SerializeField]
        private TMP_Text rewardCooldownTitle;

        [SerializeField]
        private TMP_Text rewardCooldownTime;

        private DateTime rewardCooldownDate;

        private TimeSpan cooldownTimeRemaining;

        /// <summary>
        /// Config id of the reward whose asset provides the three icons.
        /// </summary>
        private const string victoryRewardId = "reward_key";

        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;

            LocalisationManager.ApplyLocaleId(victoryRewardLabelText, "victory_reward_label");
            LocalisationManager.ApplyLocaleId(victoryRewardOpenLabelText, "victory_reward_open_label");
            LocalisationManager.ApplyLocaleId(rewardCooldownTitle, "victory_reward_label");

            LoadVictoryRewardIcons();
            
            Refresh();
        }

        /// <summary>
        /// Loads one sprite and sets it on all three icons. If neither asset name resolves, the
        /// icons keep the sprites they already had.
        /// </summary>
        private void LoadVictoryRewardIcons()
        {
            var victoryReward = ConfigManager.ConfigModel.GetRewardById(victoryRewardId);
            if(victoryReward != null)
            {
                var sprite = AssetManager.GetObject<Sprite>($"{victoryReward.AssetId}_sprite");
                if (sprite == null)
                {
                    sprite = AssetManager.GetObject<Sprite>($"{victoryReward.AssetId}");
                }
                if (sprite != null)
                {
                    victoryRewardIconProgress.sprite = sprite;
                    victoryRewardIconButton.sprite = sprite;
                    victoryRewardIconCooldown.sprite = sprite;
                }
            }
        }

        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);

            // Resumes the countdown that Disable stopped.
            if (rewardCooldownContainer.activeSelf)
            {
                TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
                TimeManager.RegisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
            }

            // While a reward is being opened the button stays non-interactable even though the
            // panel is enabled, which is why OnOpenRewardComplete stops busy before enabling.
            if (Busy)
            {
                return;
            }

            button.interactable = true;
        }

        /// <summary>
        /// Also stops the countdown, so a disabled panel does no per-second work.
        /// </summary>
        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);

            button.interactable = false;
            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
        }

        /// <summary>
        /// Only these three properties affect the panel; any other change is ignored.
        /// </summary>
        private void AppUserOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "VictoryRewardPoints":
                    Refresh();
                    break;
                case "RewardMap":
                    Refresh();
                    break;
                case "VictoryRewardDate":
                    Refresh();
                    break;
            }
        }

        /// <summary>
        /// Example: 7 points gives a fill of 0.7 and the text 7/10. With a reward waiting, the
        /// panel is enabled so it can be opened. With none, it is disabled and shows the countdown
        /// if cooldown remains, and hides it otherwise. Disable has to run before
        /// ShowCooldownState, because Disable unregisters the timer that ShowCooldownState
        /// registers.
        /// </summary>
        private void Refresh()
        {
            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
            
            UpdateCooldownTime();
            
            victoryPointSlider.SetFill(AppUser.Instance.VictoryRewardPoints / 10.0f, false);
            victoryPointText.text = $"{AppUser.Instance.VictoryRewardPoints}/10";

            Reward victoryReward = AppUser.Instance.VictoryReward;
            victoryRewardContainer.SetActive(victoryReward != null);

            if (victoryReward == null)
            {
                Disable(true);

                if (cooldownTimeRemaining.TotalSeconds > 0)
                {
                    ShowCooldownState();
                }
                else
                {
                    ShowActiveState();
                }
            }
            else
            {
                Enable(true);
            }
        }

        /// <summary>
        /// Ticks only while the countdown is showing. Seconds are rounded up, so 4.2 seconds left
        /// shows as 5. At zero, Refresh unregisters the timer and switches the view to the active
        /// state.
        /// </summary>
        private void OnTimeManagerOneSecondTimerTick(string timerId, float intervalSeconds)
        {
            if (rewardCooldownContainer.activeSelf)
            {
                UpdateCooldownTime();

                rewardCooldownTime.SetText(DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(Mathf.CeilToInt((float) cooldownTimeRemaining.TotalSeconds))));

                if (cooldownTimeRemaining.TotalSeconds <= 0)
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// The cooldown ends VictoryRewardTimeout milliseconds after VictoryRewardDate, shifted by
        /// the server offset and compared with the server-adjusted current time. A negative result
        /// is clamped to zero. Example: a timeout of 3,600,000 ends the cooldown one hour after the
        /// date.
        /// </summary>
        private void UpdateCooldownTime()
        {
            rewardCooldownDate = AppUser.Instance.VictoryRewardDate.AddMilliseconds(ConfigManager.Config.VictoryRewardTimeout);
            
            DateTime serverRewardCooldownDate = rewardCooldownDate + DateUtils.ServerDateOffset;
            
            cooldownTimeRemaining = serverRewardCooldownDate - DateUtils.UtcNowWithServerOffset;
            
            if (cooldownTimeRemaining.TotalMilliseconds < 0)
            {
                cooldownTimeRemaining = TimeSpan.Zero;
            }
        }

        private void ShowCooldownState()
        {
            TimeManager.RegisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
            // This direct tick only updates the text if the container is already showing; the next
            // line sets the text in any case before the container is shown.
            OnTimeManagerOneSecondTimerTick("TimeManager.OneSecondTimer", 0);

            rewardCooldownTime.SetText(DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(Mathf.CeilToInt((float) cooldownTimeRemaining.TotalSeconds))));

            rewardCooldownContainer.SetActive(true);
        }

        private void ShowActiveState()
        {
            rewardCooldownContainer.SetActive(false);
        }

        [UsedImplicitly]
        public void ButtonClick()
        {
            if (!Active)
            {
                return;
            }
            
            StartBusy();
            Disable(true);

            RewardManager.OpenReward(AppUser.Instance.VictoryReward, OnOpenRewardComplete);
        }

        /// <summary>
        /// Treats success and failure alike. Busy is cleared first so that Enable can make the
        /// button interactable again, and Refresh then settles the final state.
        /// </summary>
        private void OnOpenRewardComplete(bool succeess)
        {
            StopBusy();
            Enable(true);
            Refresh();
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
            
            // The unsubscribe is skipped when AppUser.Instance is null.
            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            }
        }
    }
}
