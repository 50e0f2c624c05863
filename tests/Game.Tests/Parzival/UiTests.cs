using System;
using System.Collections.Generic;
using System.Reflection;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Notifications;
using Pellabex.Parzival.Platform;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.UI.Scroll;
using Pellabex.UI;
using Prime31;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ParzivalSceneManager = Pellabex.Parzival.Scenes.SceneManager;

namespace Game.Tests.Parzival
{
    public class UiTests : EngineTest
    {
        private static readonly PointerEventData Pointer = new PointerEventData(null);

        // The Main scene's [UI] root with one canvas per layer, handed to UIManager as OutpostApp does.
        private static RectTransform BuildCanvases()
        {
            var root = new GameObject("[UI]");
            root.AddComponent<RectTransform>();
            foreach (var layer in Enum.GetNames(typeof(UILayer)))
            {
                var canvas = new GameObject(layer);
                canvas.AddComponent<RectTransform>();
                canvas.transform.SetParent(root.transform, false);
            }
            UIManager.InitCanvases(root.transform);
            return UIManager.GetCanvas(UILayer.Foreground);
        }

        private static void Click(PopupView popup, string button)
        {
            popup.transform.Find(button).GetComponent<Button>().OnPointerClick(Pointer);
        }

        private static Image Overlay(RectTransform canvas) => canvas.Find("DisableOverlay")?.GetComponent<Image>();

        [Fact]
        public void PopupShowsItsTextsAndReportsTheChosenOptionThenCloses()
        {
            var foreground = BuildCanvases();
            var chosen = new List<uint>();
            var closed = 0;

            var popup = UIManager.ShowPopup("general_error_title".ToLocale(), new Locale("numbered_arena", 2),
                new[] { "option_no".ToLocale(), "option_yes".ToLocale() }, () => closed++, chosen.Add);

            Assert.Same(foreground, popup.transform.parent);
            Assert.Equal(LocalisationManager.GetLocale("general_error_title"),
                popup.transform.Find("Title").GetComponent<TMP_Text>().text);
            Assert.Equal(LocalisationManager.GetLocale("option_yes"),
                popup.transform.Find("Options/Option1/Text").GetComponent<TMP_Text>().text);
            Assert.True(Overlay(foreground).gameObject.activeSelf);
            Assert.Equal(0, Overlay(foreground).transform.GetSiblingIndex());

            Click(popup, "Options/Option1");
            FrameLoop.Tick();

            Assert.Equal(new uint[] { 1 }, chosen);
            Assert.Equal(0, closed);
            Assert.True(popup == null);
            Assert.False(Overlay(foreground).gameObject.activeSelf);
        }

        [Fact]
        public void DisableOverlayStaysUntilItsLastUserHidesIt()
        {
            var foreground = BuildCanvases();
            var middle = UIManager.GetCanvas(UILayer.Middlegroud);

            UIManager.ShowDisableOverlay(UILayer.Middlegroud);
            var overlay = Overlay(middle);
            Assert.Equal(new Color(0f, 0f, 0f, 0.5f), overlay.color);
            var first = UIManager.ShowPopup("loading".ToLocale(), "loading".ToLocale());
            var second = UIManager.ShowErrorPopup();
            Assert.Same(foreground, overlay.transform.parent);
            Assert.True(second.transform.Find("Options/Option0").gameObject.activeSelf);
            Assert.False(second.transform.Find("Options/Option1").gameObject.activeSelf);

            Click(first, "CloseButton");
            FrameLoop.Tick();
            Assert.True(overlay.gameObject.activeSelf);

            // A tap on the overlay closes the popups still open.
            overlay.GetComponent<DisableOverlayView>().OnPointerDown(Pointer);
            FrameLoop.Tick();
            Assert.True(second == null);
            Assert.True(overlay.gameObject.activeSelf);

            UIManager.HideDisableOverlay();
            Assert.False(overlay.gameObject.activeSelf);
            UIManager.HideDisableOverlay();
            UIManager.ShowDisableOverlay(UILayer.Foreground);
            Assert.True(overlay.gameObject.activeSelf);
            UIManager.HideDisableOverlay();
            Assert.False(overlay.gameObject.activeSelf);
        }

        [Fact]
        public void LoadingPanelIsSharedUntilHiddenAndBlocksInputMeanwhile()
        {
            var foreground = BuildCanvases();
            new GameObject("CoroutineManager").AddComponent<CoroutineManager>();

            var panel = UIManager.ShowLoadingPanel("looking for games");
            Assert.Same(panel, UIManager.ShowLoadingPanel("looking for games to observe"));
            Assert.Equal("looking for games to observe", panel.GetComponentInChildren<TMP_Text>().text);
            Assert.True(Overlay(foreground).gameObject.activeSelf);

            CoroutineManager.Instance.StartExternalCoroutine(UIManager.DelayedHideLoadingPanel(1f));
            FrameLoop.Tick(12);
            Assert.True(panel == null);
            Assert.False(Overlay(foreground).gameObject.activeSelf);
            Assert.NotSame(panel, UIManager.ShowLoadingPanel());
        }

        [Fact]
        public void DamageVignetteFadesAndHidesAfterItsDuration()
        {
            BuildCanvases();
            new GameObject("CoroutineManager").AddComponent<CoroutineManager>();
            UIManager.InitVignette(UILayer.Backgroud);

            var vignette = UIManager.ShowVignette(UILayer.Backgroud, UIManager.VignetteDamageColor, 1f, true);
            Assert.Same(UIManager.GetCanvas(UILayer.Backgroud), vignette.transform.parent);
            Assert.True(vignette.gameObject.activeSelf);
            FrameLoop.Tick(5);
            Assert.InRange(vignette.Color.a, 0.01f, 0.24f);
            UIManager.ShowVignette(UILayer.Backgroud, UIManager.VignetteDamageColor, 1f, true);
            FrameLoop.Tick(8);
            Assert.True(vignette.gameObject.activeSelf);
            FrameLoop.Tick(4);
            Assert.False(vignette.gameObject.activeSelf);
        }

        [Fact]
        public void NotificationPromptStoresTheAnswerAndNotNowCancelsLocalNotifications()
        {
            BuildCanvases();
            EtceteraAndroid.ScheduledNotifications.Clear();
            PlatformUtils.ScheduleLocalNotification("prompt_test", 60, "title", "subtitle", "ticker");
            var answers = new List<object>();
            Action<object, object, object> listener = (source, answer, ticks) => answers.Add(answer);
            EventManager.On(NotificationManager.EventRequestNotificationPermission, listener);
            try
            {
                NotificationManager.EnableNotificationsPopup();
                Click(UnityEngine.Object.FindObjectOfType<PopupView>(), "Options/Option0");
                FrameLoop.Tick();
                Assert.Equal(0, PlayerPrefs.GetInt("notifications_enabled", -1));
                Assert.Empty(EtceteraAndroid.ScheduledNotifications);

                NotificationManager.EnableNotificationsPopup();
                Click(UnityEngine.Object.FindObjectOfType<PopupView>(), "Options/Option1");
                FrameLoop.Tick();
                Assert.Equal(1, PlayerPrefs.GetInt("notifications_enabled", -1));
                Assert.Equal(new object[] { "no", "yes" }, answers);
                Assert.True(PlayerPrefs.HasKey("last_notification_request"));
            }
            finally
            {
                EventManager.Unregister(NotificationManager.EventRequestNotificationPermission, listener);
                PlatformUtils.CancelLocalNotificationById("prompt_test");
            }
        }

        private static SnapScrollRect CreateSnapScrollRect(float snapThreshold)
        {
            var gameObject = new GameObject("Scroll");
            gameObject.SetActive(false);
            gameObject.AddComponent<RectTransform>();
            var content = new GameObject("Content").AddComponent<RectTransform>();
            content.SetParent(gameObject.transform, false);
            var scroll = gameObject.AddComponent<SnapScrollRect>();
            scroll.content = content;
            typeof(SnapScrollRect).GetField("snapThreshold", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(scroll, snapThreshold);
            gameObject.SetActive(true);
            scroll.horizontalNormalizedPosition = 0.5f;
            return scroll;
        }

        [Fact]
        public void SnapScrollRectTweensToTheChosenPage()
        {
            var scroll = CreateSnapScrollRect(0f);
            var events = new List<string>();
            scroll.SnapStart += (from, to) => events.Add($"start {from}>{to}");
            scroll.SnapEnd += index => events.Add($"end {index}");

            scroll.ItemIndex = 2;
            FrameLoop.Tick(2);
            Assert.InRange(scroll.horizontalNormalizedPosition, 0.6f, 0.99f);
            scroll.OnBeginDrag(Pointer);
            scroll.OnEndDrag(Pointer);
            FrameLoop.Tick(5);

            Assert.Equal(1f, scroll.horizontalNormalizedPosition, 3);
            Assert.Equal(2, scroll.ItemIndex);
            Assert.Equal(new[] { "start 1>2", "end 2" }, events);
        }

        [Theory]
        [InlineData(0.2f, 0.58f, 1)]
        [InlineData(0.2f, 0.62f, 2)]
        [InlineData(0.2f, 0.38f, 0)]
        [InlineData(0f, 0.62f, 1)]
        [InlineData(0f, 0.8f, 2)]
        public void ADragSnapsToAPageByItsLengthAndThreshold(float snapThreshold, float dragTo, int page)
        {
            var scroll = CreateSnapScrollRect(snapThreshold);

            scroll.OnBeginDrag(Pointer);
            scroll.horizontalNormalizedPosition = dragTo;
            scroll.OnEndDrag(Pointer);
            FrameLoop.Tick(6);

            Assert.Equal(page, scroll.ItemIndex);
            Assert.Equal(page * 0.5f, scroll.horizontalNormalizedPosition, 3);
        }

        [Theory]
        [InlineData(10f, 2f, 2)]
        [InlineData(2f, 10f, 1)]
        public void AVerticalListHandsSidewaysDragsToThePagesAroundIt(float deltaX, float deltaY, int page)
        {
            var pages = CreateSnapScrollRect(0f);
            var listObject = new GameObject("List");
            listObject.SetActive(false);
            listObject.AddComponent<RectTransform>().SetParent(pages.content, false);
            var list = listObject.AddComponent<NestedScrollRect>();
            list.horizontal = false;
            listObject.SetActive(true);

            list.OnBeginDrag(new PointerEventData(null) { delta = new Vector2(deltaX, deltaY) });
            pages.horizontalNormalizedPosition = 0.8f;
            list.OnEndDrag(Pointer);
            FrameLoop.Tick(6);

            Assert.Equal(page, pages.ItemIndex);
        }

        private sealed class Marker : MonoBehaviour
        {
        }

        [Fact]
        public void SceneManagerLoadsAGameSceneBesideMainAndSwitchesBack()
        {
            ParzivalSceneManager.Init();
            var switches = new List<string>();
            Action<Scene, Scene> onSwitch = (from, to) => switches.Add($"{from.buildIndex}>{to.buildIndex}");
            ParzivalSceneManager.ActiveSceneChanged += onSwitch;
            try
            {
                var mainRoot = new GameObject("MainRoot");
                var progress = new List<float>();
                Scene loaded = default;

                ParzivalSceneManager.LoadSceneAsync(1, LoadSceneMode.Additive, false,
                    scene =>
                    {
                        loaded = scene;
                        SceneManager.SetActiveScene(SceneManager.GetSceneAt(1));
                    },
                    (value, operation) =>
                    {
                        progress.Add(value);
                        if (value < 0.9f)
                        {
                            return;
                        }
                        ParzivalSceneManager.DisableScene(0);
                        operation.allowSceneActivation = true;
                    });
                Assert.True(FrameLoop.RunUntil(() => loaded.IsValid(), 2));

                Assert.Equal(1, loaded.buildIndex);
                Assert.Contains(0.9f, progress);
                Assert.False(mainRoot.activeSelf);
                var gameRoot = new GameObject("GameRoot");
                SceneManager.MoveGameObjectToScene(gameRoot, loaded);
                var marker = new GameObject("Marker").AddComponent<Marker>();
                marker.transform.SetParent(gameRoot.transform);
                Assert.Same(marker, ParzivalSceneManager.GetComponentInScene<Marker>(loaded.name));

                ParzivalSceneManager.DisableScene(loaded);
                ParzivalSceneManager.EnableScene(0);
                SceneManager.SetActiveScene(SceneManager.GetSceneAt(0));

                Assert.True(mainRoot.activeSelf);
                Assert.Null(ParzivalSceneManager.GetComponentInScene<Marker>(loaded.name));
                Assert.Equal(new[] { "0>1", "1>0" }, switches);
            }
            finally
            {
                ParzivalSceneManager.ActiveSceneChanged -= onSwitch;
            }
        }
    }
}
