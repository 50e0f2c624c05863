using System.Linq;
using Pellabex.Analytics;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Rooster;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Net;
using TMPro;
using Pellabex.Outpost;
using Pellabex.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.App
{
    public class MenuTests : AppTest
    {
        /// <summary>
        /// This reads the text of a named child of the view.
        /// </summary>
        private static string Text(Component view, string path) => view.transform.Find(path).GetComponent<TMP_Text>().text;

        [Fact]
        public void TheMenuShowsThePlayerFollowsItsChangesAndItsTabsSnapToTheirPanels()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);
            var user = AppUser.Instance;
            var info = Find<UserInfoPanelView>();
            var currencies = Find<UserCurrencyPanelView>();
            Assert.Equal(user.Name, Text(info, "userNameText"));
            Assert.Equal("500", Text(currencies, "softCurrencyText"));
            Assert.Equal("40", Text(currencies, "hardCurrencyText"));
            Assert.Equal("1", Text(currencies, "levelText"));
            Assert.Equal($"{user.XpFromCurrentLevel}/{user.CurrentLevelXp}", Text(currencies, "xPText"));
            // The soft currency button stays hidden.
            Assert.False(currencies.transform.Find("softCurrencButton").gameObject.activeSelf);

            // Only fields whose Update flag is set are applied. The panels show the change at
            // once, with no frame run.
            user.ProcessUserUpdateData(new UserUpdateData { UpdateSoftCurrency = true, SoftCurrency = 123, UpdateMedals = true, Medals = 7 });
            Assert.Equal("123", Text(currencies, "softCurrencyText"));
            Assert.Equal("7", Text(info, "medalText"));

            var tabs = Find<NavigationBarPanelView>();
            tabs.ButtonClick((int)RootPanel.News);
            // Switching tabs takes frames, so the test waits until both the index and the focus
            // have moved.
            RunUntil(() => OutpostView.RootPanelIndex == (int)RootPanel.News && Find<NewsPanelView>().Focused, "the news panel did not come");
            tabs.ButtonClick((int)RootPanel.Battle);
            RunUntil(() => Find<MainMenuPanelView>().Focused, "the battle panel did not come back");
            Assert.False(Find<NewsPanelView>().Focused);
            Assert.Equal((int)RootPanel.Battle, OutpostView.RootPanelIndex);
            AssertNoException();
        }

        [Fact]
        public void PlayOpensTheMercenarySelectionWhoseTileSelectsTheMercenaryAndStartsTheMatch()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);

            Find<MainMenuPanelView>().SurvivalGameModePlayButtonClick();
            var tiles = Find<MercenarySelectionPanelView>().GetComponentsInChildren<MercenaryItemView>();
            // The new user owns the soldier and the sniper, in that order.
            Assert.Equal(new[] { "soldier", "sniper" }, tiles.Select(t => t.UserMercenary.ClassId));
            Click(tiles[1].GetComponent<Button>());

            Assert.Equal("sniper", AppUser.Instance.SelectedMercenary.ClassId);
            // The choice is saved under the same key the bootstrap reads at start, as the last
            // test of this class checks.
            Assert.Equal("sniper", PlayerPrefs.GetString("selected_user_mercenary_class_id", null));
            RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, "the game scene did not load");
            // LoadSceneData holds the data the game scene was loaded with.
            var sceneData = Assert.IsType<GameSceneData>(OutpostModel.LoadSceneData);
            Assert.Equal(GameMode.Survival, sceneData.GameMode);
            Assert.Equal(GameUserMode.Player, sceneData.GameUserMode);
            AssertNoException();
        }

        private MercenaryInfoPopupView OpenSoldierFromTheSquad()
        {
            // Single throws unless the squad has exactly one soldier tile.
            var tile = Find<SquadPanelView>().GetComponentsInChildren<MercenaryItemView>().Single(t => t.UserMercenary.ClassId == "soldier");
            Click(tile.GetComponent<Button>());
            var popup = Find<MercenaryInfoPopupView>();
            // The popup shows the very UserMercenary instance of the tile, so the upgrade can be
            // checked on it.
            Assert.Same(tile.UserMercenary, popup.UserMercenary);
            return popup;
        }

        [Fact]
        public void TheSquadOpensAMercenaryWhoseUpgradeIsPaidWithSoftCurrency()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);
            Assert.Equal(2, Find<SquadPanelView>().GetComponentsInChildren<MercenaryItemView>().Length);
            var popup = OpenSoldierFromTheSquad();
            var soldier = popup.UserMercenary;
            // The cost and the balance are read before the upgrade, since both change with it.
            var cost = soldier.UpgradeSoftCurrencyCost;
            var softCurrency = AppUser.Instance.SoftCurrency;

            Click(popup.transform.Find("UpgradeButton").GetComponent<Button>());
            RunUntil(() => soldier.Level == 2, "the mercenary was not upgraded");
            Assert.Equal(softCurrency - cost, AppUser.Instance.SoftCurrency);
            Assert.Equal(LocalisationManager.GetFormattedLocale("mercenary_result_level_text", 2), popup.transform.Find("Level").GetComponent<TMP_Text>().text);
            AssertNoException();
        }

        [Fact]
        public void AnUpgradeTheUserCannotPayOpensTheNotEnoughGoldPopupAndSendsNothing()
        {
            // The upgrade route answers 500, but the test expects no upgrade request to be logged
            // at all.
            using var server = new ServerStandIn("mercenary/upgrade=500");
            StartApp(server, withMenu: true);
            // The soft currency is set to 10, which this test expects to be below the upgrade
            // cost.
            AppUser.Instance.ProcessUserUpdateData(new UserUpdateData { UpdateSoftCurrency = true, SoftCurrency = 10 });
            var popup = OpenSoldierFromTheSquad();

            Click(popup.transform.Find("UpgradeButton").GetComponent<Button>());
            var notEnough = Popup("upgrade_mercenary_popup_title");
            Assert.Equal(LocalisationManager.GetFormattedLocale("unaffordable_mercenary_upgrade_ns_popup_body", popup.UserMercenary.UpgradeSoftCurrencyCost),
                notEnough.transform.Find("Body").GetComponent<TMP_Text>().text);
            // The not-enough-gold popup offers only one option.
            Assert.False(notEnough.transform.Find("Options/Option1").gameObject.activeSelf);
            ChooseOption(notEnough, 0);
            // Five frames give any request time to show up in the log before it is checked.
            FrameLoop.Tick(5);
            Assert.Equal(1u, popup.UserMercenary.Level);
            Assert.DoesNotContain("mercenary/upgrade", Log);
            AssertNoException();
        }

        [Fact]
        public void TheNewsTabLoadsTheNewsWithUnreadBadgesAndOpeningOneReadsItAndFollowsItsLink()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);
            var panel = Find<NewsPanelView>();

            Find<NavigationBarPanelView>().ButtonClick((int)RootPanel.News);
            NewsItemView[] items = null;
            RunUntil(() => (items = panel.GetComponentsInChildren<NewsItemView>()).Length == 2, "no news");
            // Both news items start unread, and each adds one to the "news" rooster and shows 1 on
            // its badge.
            Assert.Equal(2, RoosterManager.GetRoosterCount("news"));
            Assert.All(items, item => Assert.Equal("1", item.transform.Find("roosterView/valueText").GetComponent<TMP_Text>().text));

            items[0].ButtonClick();
            // Opening news 1 stores "news:1" = 1, lowers the count to 1 and clears the item's
            // badge text.
            Assert.Equal(1, PlayerPrefs.GetInt("news:1"));
            Assert.Equal(1, RoosterManager.GetRoosterCount("news"));
            Assert.Equal("", items[0].transform.Find("roosterView/valueText").GetComponent<TMP_Text>().text);
            Assert.Equal("Welcome to Outpost", panel.transform.Find("newsInfoTitleText").GetComponent<TMP_Text>().text);
            Assert.True(panel.transform.Find("newsInfoGameObject").gameObject.activeSelf);
            panel.NewsInfoActionButtonClick();
            Assert.Contains("Application.OpenURL: http://127.0.0.1/news/1", Log);
            AssertNoException();
        }

        [Fact]
        public void SettingsSetTheVolumesAndTheJoystickOpenTheForumAndSwitchTheLanguageThenQuitAndTheNextLaunchStartsInIt()
        {
            using var server = new ServerStandIn();
            StartApp(server, withMenu: true);
            Find<MainMenuPanelView>().SettingButtonClick();
            var settings = Find<SettingPanelView>();
            Assert.Equal(LocalisationManager.GetLocale("settings_panel_title"), settings.transform.Find("titleText").GetComponent<TMP_Text>().text);

            // Each control is set and its handler is called directly with the same value.
            settings.transform.Find("effectVolumeSlider").GetComponent<Slider>().value = 0.25f;
            settings.EffectVolumeSliderValueChanged(0.25f);
            settings.transform.Find("musicVolumeSlider").GetComponent<Slider>().value = 0.5f;
            settings.MusicVolumeSliderValueChanged(0.5f);
            settings.transform.Find("useSecondaryJoystickToggle").GetComponent<Toggle>().isOn = false;
            settings.UseSecondaryJoystickToggleValueChanged();
            settings.ForumButtonClick();
            Assert.Equal(0.25f, OutpostAudioMananger.SfxVolume);
            Assert.Equal(0.5f, OutpostAudioMananger.MusicVolume);
            // The fallback is 1, so reading 0 shows the value was saved.
            Assert.Equal(0, PlayerPrefs.GetInt("use_secondary_joystick", 1));
            Assert.Contains("Application.OpenURL: " + ConfigManager.Config.ForumUri, Log);

            // The language switch also requests a quit, and the next launch must start in the
            // chosen language.
            settings.SwitchLanguageButtonClick();
            Assert.Equal("Es", LocalisationManager.CurrentLanguageId);
            Assert.Equal("Es", settings.transform.Find("languageIdText").GetComponent<TMP_Text>().text);
            Assert.True(FrameLoop.QuitRequested);

            RestartApp(server);
            Assert.Equal("Es", LocalisationManager.CurrentLanguageId);
            AssertNoException();
        }

        [Fact]
        public void ATapOnTheOverlayClosesTheMercenarySelectionWithoutStartingAMatch()
        {
            using var server = new ServerStandIn();
            var app = StartApp(server, withMenu: true);
            Find<MainMenuPanelView>().SupplyGameModePlayButtonClick();
            var overlay = Find<DisableOverlayView>();
            Assert.True(overlay.gameObject.activeInHierarchy);

            // A pointer down on the overlay closes the selection, and one frame lets the panel go.
            overlay.OnPointerDown(new PointerEventData(EventSystem.current));
            FrameLoop.Tick();
            Assert.Null(Find<MercenarySelectionPanelView>());
            Assert.False(overlay.gameObject.activeSelf);
            Assert.Equal(OutpostScene.Main, app.CurrentScene);
            // No scene data was set, so no match was started.
            Assert.Null(OutpostModel.LoadSceneData);
        }

        [Theory]
        [InlineData("sniper", "sniper")]
        [InlineData("engineer", "soldier")]
        public void TheSavedMercenaryIsSelectedAtStartIfOwnedElseTheFirstOneIsSavedInstead(string saved, string selected)
        {
            using var server = new ServerStandIn();
            // This is set before the start so the bootstrap reads it. An unowned class falls back
            // to the first mercenary, the soldier, which is saved in its place.
            PlayerPrefs.SetString("selected_user_mercenary_class_id", saved);
            StartApp(server);
            Assert.Equal(selected, AppUser.Instance.SelectedMercenary.ClassId);
            Assert.Equal(selected, PlayerPrefs.GetString("selected_user_mercenary_class_id", null));
        }
    }
}
