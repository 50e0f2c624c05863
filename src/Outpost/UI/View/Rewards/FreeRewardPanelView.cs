/*
 * Shows the user's free reward: an open button once it is unlocked, otherwise a countdown. Refresh
 * decides the state on Init, on OnEnable and on "VictoryRewardPoints" or "RewardMap" changes;
 * while the reward is still locked it registers a one-second timer whose tick updates the
 * remaining time and calls Refresh again once the reward reports Unlocked. Clicking opens the
 * reward through RewardManager, and the panel stays busy until the callback runs.
 */
using System;
using System.ComponentModel;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Rewards;
using Pellabex.Parzival.Time;
using TMP_Text = TMPro.TMP_Text;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.Localisation;
using Pellabex.Senso.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Parzival.Date;

namespace Pellabex.Outpost.UI.View.Rewards
{
    public class FreeRewardPanelView : BaseUIView
    {
        [SerializeField]
        private GameObject freeRewardContainer;

        [SerializeField]
        private Button button;

        [SerializeField]
        private TMP_Text remainingTimeText;

        [SerializeField]
        private TMP_Text freeRewardLabelText;

        [SerializeField]
        private TMP_Text freeRewardOpenLabelText;


        public override void Init(string id, BaseUIView parent)
        {
            base.Init(id, parent);

            AppUser.Instance.PropertyChanged += AppUserOnPropertyChanged;

            LocalisationManager.ApplyLocaleId(freeRewardLabelText, "free_reward_label");
            LocalisationManager.ApplyLocaleId(freeRewardOpenLabelText, "free_reward_open_label");

            Refresh();
        }

        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);

            // While Busy, the button stays non-interactable even when the panel is re-enabled.
            if ( Busy == true )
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


        private void AppUserOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only these two property names trigger a Refresh; any other change is ignored.
            switch (propertyChangedEventArgs.PropertyName)
            {
                case "VictoryRewardPoints":
                    Refresh();
                    break;
                case "RewardMap":
                    Refresh();
                    break;
            }
        }

        private void Refresh()
        {
            var freeReward = AppUser.Instance.FreeReward;

            // Unregistering first means repeated Refresh calls never stack timer callbacks; only
            // the locked branch below registers one again.
            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);

            // No free reward: the container is hidden and the panel disabled, with no timer
            // running.
            if (freeReward == null)
            {
                freeRewardContainer.SetActive(false);
                Disable();
                return;
            }

            // Once Unlocked, the countdown text becomes the "open_reward" locale and the button is
            // enabled.
            if (freeReward.State == RewardState.Unlocked)
            {
                freeRewardContainer.SetActive(true);
                remainingTimeText.ApplyLocale("open_reward");
                Enable();
            }
            else
            {
                freeRewardContainer.SetActive(false);
                Disable();
                // The immediate tick fills in the remaining time at once instead of one second
                // later.
                TimeManager.RegisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
                OnTimeManagerOneSecondTimerTick("TimeManager.OneSecondTimer", 0f);
            }
        }

        private void OnTimeManagerOneSecondTimerTick(string timerId, float intervalSeconds)
        {
            var freeReward = AppUser.Instance.FreeReward;
            // Seconds are rounded up, so 12.3 s left shows as 13 s, and the text only reads zero
            // once no time at all is left.
            remainingTimeText.text = DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(Mathf.CeilToInt((float)freeReward.UnlockRemainingTime.TotalSeconds)));

            // At zero or less, Refresh re-evaluates the state once the reward is Unlocked. Until
            // then the timer stays registered and keeps ticking.
            if (freeReward.UnlockRemainingTime.TotalSeconds <= 0 && freeReward.State == RewardState.Unlocked)
            {
                Refresh();
            }
        }

        [UsedImplicitly]
        public void ButtonClick()
        {
            if (!Active) return;

            // Busy plus Disable blocks further clicks until OnOpenRewardComplete runs.
            StartBusy();
            Disable();

            RewardManager.OpenReward(AppUser.Instance.FreeReward, OnOpenRewardComplete);
        }

        private void OnOpenRewardComplete(bool succeess)
        {
            // Enable runs before Refresh, so Refresh decides the final state: a reward that is
            // still locked gets the panel disabled again.
            StopBusy();
            Enable();

            Refresh();
        }

        void OnDisable()
        {
            // Stops ticking while the panel is inactive; OnEnable's Refresh registers the timer
            // again if the reward is still locked.
            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
        }

        void OnEnable()
        {
            // Skipped before Init, since Refresh relies on the panel's serialized fields being set
            // up through Init.
            if ( !Initialised ) return;

            Refresh();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (AppUser.Instance != null)
            {
                AppUser.Instance.PropertyChanged -= AppUserOnPropertyChanged;
            }

            TimeManager.UnregisterTimerCallback("TimeManager.OneSecondTimer", OnTimeManagerOneSecondTimerTick);
        }
    }
}
