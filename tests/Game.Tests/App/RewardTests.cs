using System.Linq;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.UI.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.App
{
    public class RewardTests : AppTest
    {
        private DefaultRewardView[] DefaultRewardViews() =>
            Find<DefaultRewardPanelView>().GetComponentsInChildren<DefaultRewardView>();

        private CrateOverviewView TapForOverview(DefaultRewardView view)
        {
            view.ButtonClick();
            CrateOverviewView overview = null;
            RunUntil(() => (overview = Find<CrateOverviewView>()) != null, "no crate overview");
            return overview;
        }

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
            Assert.True(overview.transform.Find("buyButton").gameObject.activeSelf);
            overview.BuyButtonClick();
            ChooseOption(Popup("force_reward_popup_title"), 1);

            RunUntil(() => !AppUser.Instance.RewardMap.ContainsKey(reward.Id), "the reward was not forced");
            Assert.NotNull(Find<RewardOpenPanelView>());
            Assert.DoesNotContain(DefaultRewardViews(), v => v.Reward == reward);
            AssertNoException();
        }
    }
}
