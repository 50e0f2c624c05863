/*
 * Drives the app's reward screens end to end against ServerStandIn: each test starts the app with
 * its menu, taps the reward views, and waits on app state, PlayerPrefs or the server's output
 * rather than on fixed timings. It covers the default reward chests, the free and victory reward
 * panels, the reveal after an open, the notification prompt on an unlock, and the popups that
 * follow failed or unaffordable requests. DefaultRewardViews and TapForOverview are called again
 * after each step instead of reusing earlier views. Notification answers live in PlayerPrefs,
 * which one test seeds before the app starts.
 */
using System;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Rewards;
using Pellabex.Parzival.Localisation;
using Pellabex.Senso.Model.Net;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.App
{
    public class RewardTests : AppTest
    {
        /// <summary>
        /// Searches the default reward panel's children on every call and returns them in hierarchy
        /// order, so index 0 and index 1 are always the first and second reward views as they stand
        /// now.
        /// </summary>
        private DefaultRewardView[] DefaultRewardViews() =>
            Find<DefaultRewardPanelView>().GetComponentsInChildren<DefaultRewardView>();

        /// <summary>
        /// Taps the view, then waits until a CrateOverviewView exists; assigning inside the lambda
        /// hands back the found overview without a second search.
        /// </summary>
        private CrateOverviewView TapForOverview(DefaultRewardView view)
        {
            view.ButtonClick();
            CrateOverviewView overview = null;
            RunUntil(() => (overview = Find<CrateOverviewView>()) != null, "no crate overview");
            return overview;
        }

        /// <summary>
        /// Takes one chest through two taps: the first overview's open button starts the unlock,
        /// and the second overview, shown while it unlocks, offers the buy button whose popup pays
        /// hard currency to open it at once.
        /// </summary>
        [Fact]
        public void ADefaultRewardStartsItsUnlockThenIsForcedOpenForHardCurrency()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);
            var reward = DefaultRewardViews()[0].Reward;
            Assert.Equal(RewardState.Default, reward.State);

            TapForOverview(DefaultRewardViews()[0]).OpenButtonClick();
            RunUntil(() => reward.State == RewardState.Unlocking, "the unlock did not start");

            var overview = TapForOverview(DefaultRewardViews()[0]);
            // While the chest unlocks, its overview shows the buy button.
            Assert.True(overview.transform.Find("buyButton").gameObject.activeSelf);
            // The user can pay the price, so it keeps its own colours.
            Assert.Null(overview.transform.Find("buyNowAmountField").GetComponent<TMP_Text>().colorGradientPreset);
            overview.BuyButtonClick();
            // Option 1 of the force popup confirms the payment.
            ChooseOption(Popup("force_reward_popup_title"), 1);

            // A forced reward leaves the user's RewardMap, the reveal panel opens, and no default
            // reward view still holds it.
            RunUntil(() => !AppUser.Instance.RewardMap.ContainsKey(reward.Id), "the reward was not forced");
            Assert.NotNull(Find<RewardOpenPanelView>());
            Assert.DoesNotContain(DefaultRewardViews(), v => v.Reward == reward);
            AssertNoException();
        }

        /// <summary>
        /// Uses the second view, which starts out already unlocked, so a single tap opens it with
        /// no unlock step.
        /// </summary>
        [Fact]
        public void AnUnlockedDefaultRewardOpensAndTheRevealShowsItsContentCardByCard()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);
            var view = DefaultRewardViews()[1];
            Assert.Equal(RewardState.Unlocked, view.Reward.State);
            RewardContentData content = null;
            // The RewardOpen event hands over the server's response, so the cards are compared
            // with the content actually sent rather than with fixed values.
            RewardManager.RewardOpen += (response, reward) => content = response.RewardContent;

            view.ButtonClick();
            RewardOpenPanelView reveal = null;
            RunUntil(() => (reveal = Find<RewardOpenPanelView>()) != null, "no reveal");
            var name = reveal.transform.Find("Card/Name").GetComponent<TMP_Text>();
            var close = reveal.transform.Find("CloseButton").gameObject;
            // Sixteen frames let the first card show before its name is read; the close button
            // stays hidden until every card has been seen.
            FrameLoop.Tick(16);
            Assert.Equal(content.SoftCurrency.ToString(), name.text);
            Assert.False(close.activeSelf);

            var background = reveal.transform.Find("Background").GetComponent<Button>();
            // Each tap on the background moves to the next card: soft currency first, then hard
            // currency, then one card per mercenary, named by its class's localised name.
            Click(background);
            Assert.Equal(content.HardCurrency.ToString(), name.text);
            foreach (var mercenary in content.Mercenaries)
            {
                Assert.False(close.activeSelf);
                Click(background);
                Assert.Equal(LocalisationManager.GetLocale(AppUser.Instance.GetMercenaryByClassId(mercenary.ClassId).CmClass.NameLocaleId), name.text);
            }
            Assert.True(close.activeSelf);
            // One card each for soft and hard currency plus one per mercenary; with three
            // mercenaries that makes 2 + 3 = 5 cards.
            Assert.Equal(2 + content.Mercenaries.Length, reveal.GetComponentsInChildren<RewardContentCardView>().Length);
            Click(close.GetComponent<Button>());
            // One more frame lets the closed reveal go before checking it is gone.
            FrameLoop.Tick();
            Assert.Null(Find<RewardOpenPanelView>());
            AssertNoException();
        }

        [Fact]
        public void TheFreeRewardOpensAndTheNextOneCountsDown()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);
            var panel = Find<FreeRewardPanelView>();
            // Kept so the open can be detected as FreeReward turning into a different object.
            var opened = AppUser.Instance.FreeReward;
            Assert.True(panel.transform.Find("freeRewardContainer").gameObject.activeSelf);

            panel.ButtonClick();
            RunUntil(() => AppUser.Instance.FreeReward != opened, "the free reward did not open");
            // The replacement free reward is already unlocking, so the panel hides its container
            // and shows the time left instead.
            Assert.Equal(RewardState.Unlocking, AppUser.Instance.FreeReward.State);
            Assert.False(panel.transform.Find("freeRewardContainer").gameObject.activeSelf);
            // The countdown text has a leading space and reads just under two minutes, for example
            // " 1m 58s" or " 2m 0s".
            Assert.Matches(@"^ (1m 5\ds|2m (\ds)?)$", panel.transform.Find("remainingTimeText").GetComponent<TMP_Text>().text);
            AssertNoException();
        }

        [Fact]
        public void TheVictoryRewardOpensAndItsCooldownStarts()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);
            var panel = Find<VictoryRewardPanelView>();
            Assert.True(panel.transform.Find("victoryRewardContainer").gameObject.activeSelf);

            panel.ButtonClick();
            // Opening the victory reward clears VictoryReward; the panel then shows its cooldown
            // with the victory points back at 0 of 10.
            RunUntil(() => AppUser.Instance.VictoryReward == null, "the victory reward did not open");
            Assert.False(panel.transform.Find("victoryRewardContainer").gameObject.activeSelf);
            Assert.True(panel.transform.Find("rewardCooldownContainer").gameObject.activeSelf);
            Assert.Equal("0/10", panel.transform.Find("victoryPointText").GetComponent<TMP_Text>().text);
            AssertNoException();
        }

        /// <summary>
        /// Accepting the first notification prompt stores the answer and when it was given,
        /// schedules a notification for the chest that starts unlocking, and sends the push token,
        /// which shows in the server's output.
        /// </summary>
        [Fact]
        public void TheFirstUnlockAsksForNotificationsAndAcceptingSchedulesTheChestsNotificationAndSendsThePushToken()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);
            var reward = DefaultRewardViews()[0].Reward;

            TapForOverview(DefaultRewardViews()[0]).OpenButtonClick();
            var prompt = Popup("settings_popup_notification_title");
            // Option 0 is the "not now" choice, so option 1 accepts.
            Assert.Equal(LocalisationManager.GetLocale("option_not_now"), prompt.transform.Find("Options/Option0/Text").GetComponent<TMP_Text>().text);
            ChooseOption(prompt, 1);

            Assert.Equal(1, PlayerPrefs.GetInt("notifications_enabled"));
            // The time of the request is stored as UTC ticks in a string and must fall within the
            // last minute.
            Assert.InRange(long.Parse(PlayerPrefs.GetString("last_notification_request", "0")), DateTime.UtcNow.AddMinutes(-1).Ticks, DateTime.UtcNow.Ticks);
            RunUntil(() => reward.State == RewardState.Unlocking, "the unlock did not start");
            // The scheduled notification is recorded under a key built from the reward's id.
            Assert.True(PlayerPrefs.HasKey("reward_notification_" + reward.Id));
            RunUntil(() => server.Output.Contains($"player {AppUser.Instance.Id} push token "), "the push token was not sent");
            AssertNoException();
        }

        /// <summary>
        /// The failure string makes ServerStandIn refuse the open; one case expects a popup with a
        /// title, the other expects no popup and a panel that stays usable.
        /// </summary>
        [Theory]
        [InlineData("reward/open=503", "maintenance_title")]
        [InlineData("reward/open=409", null)]
        public void AnOpenTheServerRefusesKeepsTheChestAndACustomStatusShowsItsPopupThatQuits(string failure, string popupTitle)
        {
            using var server = new ServerStandIn(failure);
            StartApp(server, withMenu: true);
            var panel = Find<FreeRewardPanelView>();
            var reward = AppUser.Instance.FreeReward;

            panel.ButtonClick();
            if (popupTitle == null)
            {
                // With no popup, the test waits until the panel is no longer busy, and the panel
                // must still be active.
                RunUntil(() => !panel.Busy, "the open did not end");
                Assert.True(panel.Active);
                Assert.Null(Find<PopupView>());
            }
            else
            {
                // Option 0 of the status popup asks the app to quit.
                ChooseOption(Popup(popupTitle), 0);
                Assert.True(FrameLoop.QuitRequested);
            }
            // In both cases the free reward is the same object as before, so the chest was kept.
            Assert.Same(reward, AppUser.Instance.FreeReward);
        }

        [Fact]
        public void ALostConnectionOffersToSendTheRequestAgainUntilThePlayerGivesUp()
        {
            // There is no using here because the server is disposed right after start-up, so the
            // open request finds no connection.
            var server = new ServerStandIn();
            StartApp(server, withMenu: true);
            server.Dispose();
            var panel = Find<FreeRewardPanelView>();

            panel.ButtonClick();
            var retry = Popup("general_error_title");
            // The panel stays busy while the retry popup is up.
            Assert.True(panel.Busy);
            // Option 1 sends the request again; it fails again, so after one frame a new error
            // popup appears, and option 0 gives up.
            ChooseOption(retry, 1);
            FrameLoop.Tick();
            retry = Popup("general_error_title");
            ChooseOption(retry, 0);

            // Giving up frees the panel and keeps the free reward.
            Assert.False(panel.Busy);
            Assert.True(panel.Active);
            Assert.NotNull(AppUser.Instance.FreeReward);
        }

        [Fact]
        public void AForceTheUserCannotPayShowsTheNotEnoughGemsPopupAndSendsNothing()
        {
            // Any force request would fail on this server and log "reward/force failed", so the
            // log check at the end shows that none was sent.
            using var server = new ServerStandIn("reward/force=500");
            StartApp(server, withMenu: true);
            var reward = DefaultRewardViews()[0].Reward;
            TapForOverview(DefaultRewardViews()[0]).OpenButtonClick();
            RunUntil(() => reward.State == RewardState.Unlocking, "the unlock did not start");
            // Setting hard currency to 0 makes the force cost unaffordable.
            AppUser.Instance.ProcessUserUpdateData(new UserUpdateData { UpdateHardCurrency = true, HardCurrency = 0 });

            TapForOverview(DefaultRewardViews()[0]).BuyButtonClick();
            var popup = Popup("force_reward_popup_title");
            // The body names the cost, and the option that would pay is hidden, so option 0 only
            // closes the popup.
            Assert.Equal(LocalisationManager.GetFormattedLocale("unaffordable_force_reward_ns_popup_body", reward.ForceHardCurrencyCost),
                popup.transform.Find("Body").GetComponent<TMP_Text>().text);
            Assert.False(popup.transform.Find("Options/Option1").gameObject.activeSelf);
            ChooseOption(popup, 0);
            // A few frames give any request time to go out before checking that nothing changed.
            FrameLoop.Tick(5);

            Assert.Equal(RewardState.Unlocking, reward.State);
            Assert.Contains(reward, AppUser.Instance.DefaultRewards);
            Assert.DoesNotContain("reward/force failed", Log);
            AssertNoException();
        }

        /// <summary>
        /// An answer given 1 hour ago is too recent to ask again; one given 25 hours ago is more
        /// than a day old, so the prompt shows.
        /// </summary>
        [Theory]
        [InlineData(1, false)]
        [InlineData(25, true)]
        public void AnUnlockAsksForNotificationsAgainOnlyADayAfterTheLastAnswer(int hoursAgo, bool asked)
        {
            using var server = new ServerStandIn();
            // Seeds the time of the last answer before the app starts, as UTC ticks in a string.
            PlayerPrefs.SetString("last_notification_request", DateTime.UtcNow.AddHours(-hoursAgo).Ticks.ToString());
            StartApp(server, withMenu: true);
            var reward = DefaultRewardViews()[0].Reward;

            TapForOverview(DefaultRewardViews()[0]).OpenButtonClick();
            RunUntil(() => reward.State == RewardState.Unlocking, "the unlock did not start");
            Assert.Equal(asked, Find<PopupView>() != null);
            if (asked)
            {
                ChooseOption(Popup("settings_popup_notification_title"), 0);
                // Declining stores 0; the fallback of 1 makes a missing value fail the check.
                Assert.Equal(0, PlayerPrefs.GetInt("notifications_enabled", 1));
            }
            // No notification is scheduled in either case, because the answer was no or there was
            // no prompt.
            Assert.False(PlayerPrefs.HasKey("reward_notification_" + reward.Id));
        }
    }
}
