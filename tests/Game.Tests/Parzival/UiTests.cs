/*
 * Tests UIManager's shared disable overlay, loading panel and vignette, and the snap-scroll
 * components, building the UI root per test through BuildCanvases and advancing frames with
 * FrameLoop.Tick. Tests with timed behaviour create a CoroutineManager first, and the loading
 * panel's delayed hide is started through it. CreateSnapScrollRect makes a scroll at position 0.5,
 * and the drag tests expect pages at 0, 0.5 and 1, that is page index times 0.5.
 */
using System.Collections.Generic;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Scroll;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Parzival
{
    public class UiTests : EngineTest
    {
        /// <summary>
        /// Shared for calls that need no event contents; the sideways-drag test builds its own
        /// event with a delta.
        /// </summary>
        private static readonly PointerEventData Pointer = new PointerEventData(null);

        // The Main scene's [UI] root, handed to UIManager as OutpostApp does.
        private static RectTransform BuildCanvases()
        {
            UIManager.InitCanvases(BuildUiRoot().transform);
            return UIManager.GetCanvas(UILayer.Foreground);
        }

        /// <summary>
        /// Returns null when the canvas has no DisableOverlay child.
        /// </summary>
        private static Image Overlay(RectTransform canvas) => canvas.Find("DisableOverlay")?.GetComponent<Image>();

        [Fact]
        public void DisableOverlayStaysUntilItsLastUserHidesIt()
        {
            var foreground = BuildCanvases();
            var middle = UIManager.GetCanvas(UILayer.Middlegroud);

            // Shown on the middle layer, the overlay is half-transparent black, and it moves to
            // the foreground canvas once popups open.
            UIManager.ShowDisableOverlay(UILayer.Middlegroud);
            var overlay = Overlay(middle);
            Assert.Equal(new Color(0f, 0f, 0f, 0.5f), overlay.color);
            var first = UIManager.ShowPopup("loading".ToLocale(), "loading".ToLocale());
            var second = UIManager.ShowErrorPopup();
            Assert.Same(foreground, overlay.transform.parent);
            // The error popup shows only its first option.
            Assert.True(second.transform.Find("Options/Option0").gameObject.activeSelf);
            Assert.False(second.transform.Find("Options/Option1").gameObject.activeSelf);

            // Closing one of the two popups leaves the overlay up, because the other popup and the
            // explicit show still use it.
            Click(first.transform.Find("CloseButton").GetComponent<Button>());
            FrameLoop.Tick();
            Assert.True(overlay.gameObject.activeSelf);

            // A tap on the overlay closes the popups still open.
            overlay.GetComponent<DisableOverlayView>().OnPointerDown(Pointer);
            FrameLoop.Tick();
            Assert.True(second == null);
            Assert.True(overlay.gameObject.activeSelf);

            // Count trace: the show and two popups make 3, the close and the tap bring it to 1,
            // and this hide brings it to 0, which hides the overlay.
            UIManager.HideDisableOverlay();
            Assert.False(overlay.gameObject.activeSelf);
            // A hide at 0 must not go below zero, or the next show would leave the overlay hidden.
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
            // A second show returns the same panel and only replaces its text.
            Assert.Same(panel, UIManager.ShowLoadingPanel("looking for games to observe"));
            Assert.Equal("looking for games to observe", panel.GetComponentInChildren<TMP_Text>().text);
            Assert.True(Overlay(foreground).gameObject.activeSelf);

            // Within 12 ticks the 1-second delayed hide destroys the panel and hides the overlay,
            // and the next show builds a new panel.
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
            // Showing again mid-fade restarts the duration: 8 more ticks (13 since the first show)
            // leave it visible, and 4 more hide it.
            UIManager.ShowVignette(UILayer.Backgroud, UIManager.VignetteDamageColor, 1f, true);
            FrameLoop.Tick(8);
            Assert.True(vignette.gameObject.activeSelf);
            FrameLoop.Tick(4);
            Assert.False(vignette.gameObject.activeSelf);
        }

        private static SnapScrollRect CreateSnapScrollRect(float snapThreshold, Transform parent = null)
        {
            var gameObject = new GameObject("Scroll");
            // The object is built inactive so the scroll's Unity setup runs on SetActive(true),
            // only after content and snapThreshold are set.
            gameObject.SetActive(false);
            gameObject.AddComponent<RectTransform>().SetParent(parent, false);
            var content = new GameObject("Content").AddComponent<RectTransform>();
            content.SetParent(gameObject.transform, false);
            var scroll = gameObject.AddComponent<SnapScrollRect>();
            scroll.content = content;
            SetField(scroll, "snapThreshold", snapThreshold);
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

            // Setting ItemIndex tweens from page 1 to page 2. A drag begun and ended mid-tween
            // must still finish at 1 with exactly one start event and one end event.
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

        /// <summary>
        /// With threshold 0.2, a drag from 0.5 to 0.58 stays on page 1, while a move of 0.12 either
        /// way changes page; with threshold 0, the same move to 0.62 stays on page 1.
        /// </summary>
        [Theory]
        [InlineData(0.2f, 0.58f, 1)]
        [InlineData(0.2f, 0.62f, 2)]
        [InlineData(0.2f, 0.38f, 0)]
        [InlineData(0f, 0.62f, 1)]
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

        /// <summary>
        /// A mostly sideways drag (10 against 2) on a vertical-only list is handed to the pages,
        /// which then snap from 0.8 to page 2; a mostly vertical drag stays with the list, leaving
        /// the pages on page 1. The list being a SnapScrollRect itself does not change this.
        /// </summary>
        [Theory]
        [InlineData(10f, 2f, false, 2)]
        [InlineData(2f, 10f, false, 1)]
        [InlineData(10f, 2f, true, 2)]
        public void AVerticalListHandsSidewaysDragsToThePagesAroundIt(float deltaX, float deltaY, bool snappingList, int page)
        {
            var pages = CreateSnapScrollRect(0f);
            NestedScrollRect list;
            if (snappingList)
            {
                list = CreateSnapScrollRect(0f, pages.content);
            }
            else
            {
                var listObject = new GameObject("List");
                listObject.SetActive(false);
                listObject.AddComponent<RectTransform>().SetParent(pages.content, false);
                list = listObject.AddComponent<NestedScrollRect>();
                listObject.SetActive(true);
            }
            // The list is vertical only, so sideways drags are not its own.
            list.horizontal = false;

            list.OnBeginDrag(new PointerEventData(null) { delta = new Vector2(deltaX, deltaY) });
            pages.horizontalNormalizedPosition = 0.8f;
            list.OnEndDrag(Pointer);
            FrameLoop.Tick(6);

            Assert.Equal(page, pages.ItemIndex);
        }
    }
}
