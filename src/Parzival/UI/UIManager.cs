/*
 * Static access point for the UI. It maps each UILayer to a canvas RectTransform, and its show
 * methods place views under the canvas of a layer, mostly Foreground. Most prefabs are loaded by
 * path on first use and kept in static fields. The splash screen, the loading panel and the
 * vignette are single instances held here, while each popup or panel call creates a new view and
 * keeps no reference to it. One shared dim overlay image serves every caller and stays visible
 * while a reference count is above zero. InitCanvases or AddCanvas must run before any show
 * method; otherwise GetCanvas logs a warning and returns null as the parent.
 */
using System.Collections;
using System.Collections.Generic;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.UI.View;
using Pellabex.Outpost.UI.View.Rewards;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.Components;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Net;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Parzival.UI
{
    public class UIManager
    {
        // Splash Screen

        private static SplashScreenPanelView splashScreenPanelView;

        // Disable Overlay

        private static GameObject disableOverlayPrefabGameObject;

        /// <summary>
        /// This is the one overlay image shared by every ShowDisableOverlay caller.
        /// </summary>
        private static Image disableOverlayImage;

        // Disable overlay is reference counted as several views can overlap
        // the same canvas.

        private static int disableOverlayCounter;

        // Loading Panel

        private static GameObject loadingPanelPrefabGameObject;

        /// <summary>
        /// This is non-null only while a loading panel is shown, and HideLoadingPanel clears it.
        /// </summary>
        private static LoadingPanelView loadingPanelView;

        // Popup

        private static GameObject popupPrefabGameObject;

        private static GameObject notificationPermissionPopupPrefabGameObject;

        // Vignette

        private static GameObject vignettePrefabGameObject;

        private static VignetteView vignetteView;

        // Reward

        private static GameObject rewardOpenPanelPrefabGameObject;

        // MercenarySelection

        private static GameObject mercenarySelectionPanelPrefabGameObject;

        // MercenaryInfo

        private static GameObject mercenaryInfoPopupGameObject;

        public static readonly Color VignetteDamageColor
                = new Color(1f, 0f, 0f, 0.25f);

        /// <summary>
        /// The factor is computed once, on first read, as the screen aspect over the 750 x 1334
        /// reference. A 1125 x 2436 screen gives 0.4618 / 0.5622 ≈ 0.821. Later screen size changes
        /// are not picked up because of the cached flag.
        /// </summary>
        public static float AspectRatioFactor
        {
            get
            {
                if (!aspectRatioFactorInitialised)
                {
                    // Not using Screen.currentResolution due to editor and
                    // simulator issues
                    var aspectRatio = (float)Screen.width / Screen.height;
                    aspectRatioFactor = aspectRatio / ReferenceAspectRatio;
                    aspectRatioFactorInitialised = true;
                }

                return aspectRatioFactor;
            }
        }

        /// <summary>
        /// These static initializers run in textual order. The Div2 values and ReferenceAspectRatio
        /// are therefore derived once from the initial 750 and 1334, and they do not follow later
        /// assignments to ReferenceWidth or ReferenceHeight.
        /// </summary>
        public static float ReferenceWidth = 750f;

        public static float ReferenceWidthDiv2 = ReferenceWidth / 2f;

        public static float ReferenceHeight = 1334f;

        public static float ReferenceHeightDiv2 = ReferenceHeight / 2f;

        public static float ReferenceAspectRatio
                = ReferenceWidth / ReferenceHeight;

        private static readonly Dictionary<UILayer, RectTransform> canvases
                = new Dictionary<UILayer, RectTransform>();

        private static float aspectRatioFactor;

        private static bool aspectRatioFactorInitialised;

        //
        // Canvas Management
        //

        public static void InitCanvases(Transform rootTransform)
        {
            // This replaces the whole map. Child i of rootTransform becomes the canvas for
            // (UILayer)i, so the child order must match the enum values, and a child without a
            // RectTransform is stored as null.
            canvases.Clear();

            for (var i = 0; i < rootTransform.childCount; i++)
            {
                canvases.Add((UILayer)i,
                        rootTransform.GetChild(i).GetComponent<RectTransform>());
            }
        }

        public static void AddCanvas(UILayer layer, RectTransform canvas)
        {
            // An existing canvas for the layer is replaced after this warning.
            if (canvases.ContainsKey(layer))
            {
                Debug.LogWarning(
                        $"UIManager.AddCanvas overriding layer {layer}");
            }

            canvases[layer] = canvas;
        }

        /// <summary>
        /// An unknown layer gives null and a warning, and the show methods pass that result
        /// straight on as the new view's parent.
        /// </summary>
        public static RectTransform GetCanvas(UILayer layer)
        {
            if (canvases.ContainsKey(layer))
            {
                return canvases[layer];
            }

            Debug.LogWarning(
                    $"UIManager.GetCanvas missing canvas with layer {layer}");
            return null;
        }

        /// <summary>
        /// These toggle the GameObject of every registered canvas at once.
        /// </summary>
        public static void EnableCanvases()
        {
            foreach (RectTransform canvas in canvases.Values)
            {
                canvas.gameObject.SetActive(true);
            }
        }

        public static void DisableCanvases()
        {
            foreach (RectTransform canvas in canvases.Values)
            {
                canvas.gameObject.SetActive(false);
            }
        }

        public static void AddToLayer(Transform transform, UILayer layer)
        {
            if (!canvases.ContainsKey(layer))
            {
                Debug.LogWarning(
                        $"UIManager.AddToLayer missing canvas with layer {layer}");
                return;
            }

            // SetParent with one argument keeps the transform's world position rather than its
            // local layout values.
            transform.SetParent(canvases[layer]);
        }

        //
        // Splash Screen
        //

        public static void ShowSplashScreen()
        {
            // Any current splash screen is destroyed first, so at most one exists. This prefab is
            // loaded again on each call rather than cached.
            HideSplashScreen();

            GameObject prefabGameObject
                    = UnityObjectUtils.LoadPrefab<GameObject>(
                            "Prefabs/GenericUI/Splash/PanelSplashScreen");

            splashScreenPanelView = UnityObjectUtils
                    .InstantiateGameObjectWithComponent<SplashScreenPanelView>(
                            prefabGameObject,
                            "SplashScreenPanelView",
                            GetCanvas(UILayer.Foreground),
                            false);
        }

        public static void HideSplashScreen()
        {
            if (splashScreenPanelView == null)
            {
                return;
            }

            splashScreenPanelView.SafeDestroy();
            splashScreenPanelView = null;
        }

        //
        // Disable Overlay
        //

        public static void ShowDisableOverlay(UILayer layer,
                                              int siblingIndex = 2)
        {
            // The defaults are black at 50% alpha and sibling index 2.
            ShowDisableOverlay(layer, siblingIndex,
                    new Color(0f, 0f, 0f, 0.5f));
        }

        public static void ShowDisableOverlay(UILayer layer,
                                              int siblingIndex,
                                              Color color)
        {
            // The count rises on every call, even when the overlay is already showing, so each
            // call needs one matching HideDisableOverlay.
            disableOverlayCounter++;

            // Unity's null check is also true after the image has been destroyed, for example
            // along with its canvas, so a new one is created in that case.
            if (disableOverlayImage == null)
            {
                CreateDisableOverlay(layer, siblingIndex);
            }

            // The shared overlay moves to the latest caller's layer, colour and sibling index, so
            // a popup shown over another takes the overlay along with it.
            disableOverlayImage.gameObject.SetActive(true);
            disableOverlayImage.transform.SetParent(GetCanvas(layer));
            disableOverlayImage.color = color;
            disableOverlayImage.transform.SetSiblingIndex(siblingIndex);
        }

        private static void CreateDisableOverlay
        (
            UILayer layer,
            int siblingIndex
        )
        {
            if (disableOverlayPrefabGameObject == null)
            {
                disableOverlayPrefabGameObject
                        = UnityObjectUtils.LoadPrefab<GameObject>(
                                "Prefabs/GenericUI/DisableOverlay");
            }

            disableOverlayImage = UnityObjectUtils
                    .InstantiateGameObjectWithComponent<Image>(
                            disableOverlayPrefabGameObject,
                            "DisableOverlay",
                            GetCanvas(layer),
                            false);

            disableOverlayImage.transform.SetSiblingIndex(siblingIndex);
        }

        public static void HideDisableOverlay()
        {
            // Clamping at zero means extra hides have no effect, and the next show starts again
            // from 1. For example, two popups show the overlay (count 2); closing the first leaves
            // it visible at 1, and closing the second hides it at 0.
            disableOverlayCounter--;
            if (disableOverlayCounter < 0)
            {
                disableOverlayCounter = 0;
            }

            if (disableOverlayCounter > 0)
            {
                return;
            }

            // The overlay is only deactivated, not destroyed, and the next show reuses it.
            if (disableOverlayImage != null)
            {
                disableOverlayImage.gameObject.SetActive(false);
            }
            else
            {
                Debug.LogWarning(
                        "UIManager.HideDisableOverlay disable overlay is not being shown");
            }
        }

        //
        // Loading Panel
        //

        public static LoadingPanelView ShowLoadingPanel(string content = null)
        {
            // Only one loading panel exists. A repeated show updates its content and returns the
            // same view, and null content is passed on as it is.
            if (loadingPanelView != null)
            {
                loadingPanelView.SetContent(content);
                return loadingPanelView;
            }

            if (loadingPanelPrefabGameObject == null)
            {
                loadingPanelPrefabGameObject
                        = UnityObjectUtils.LoadPrefab<GameObject>(
                                "Prefabs/Mock/UI/MockPanelLoading");
            }

            loadingPanelView = UnityObjectUtils
                    .InstantiateGameObjectWithComponent<LoadingPanelView>(
                            loadingPanelPrefabGameObject,
                            "LoadingPanelView",
                            GetCanvas(UILayer.Foreground),
                            false);
            loadingPanelView.Init(loadingPanelView.name, null, content);
            return loadingPanelView;
        }

        public static void HideLoadingPanel()
        {
            if (loadingPanelView != null)
            {
                // The field is cleared, so the next show builds a new panel.
                Object.Destroy(loadingPanelView.gameObject);
                loadingPanelView = null;
            }
        }

        /// <summary>
        /// This is a coroutine for some MonoBehaviour to start, since UIManager is not one. The
        /// realtime wait ignores Time.timeScale. Whichever panel exists when the wait ends is
        /// hidden, including one shown after the coroutine began.
        /// </summary>
        public static IEnumerator DelayedHideLoadingPanel(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            HideLoadingPanel();
        }

        //
        // Popup
        //

        public static PopupView ShowPopup
        (
            Locale titleLocale = new Locale(),
            Locale bodyLocale = new Locale(),
            Locale[] optionLocales = null,
            System.Action closeCallback = null,
            System.Action<uint> optionSelectedCallback = null
        )
        {
            // Each call creates a new popup and keeps no reference to it. The popup shows the
            // disable overlay in its Init and destroys itself when it is closed or an option is
            // chosen.
            if (popupPrefabGameObject == null)
            {
                popupPrefabGameObject = UnityObjectUtils
                        .LoadPrefab<GameObject>(
                                "Prefabs/MenuUI/Popup/PopupGenericButtonView");
            }

            PopupView popupView = UnityObjectUtils
                    .InstantiateGameObjectWithComponent<PopupView>(
                            popupPrefabGameObject,
                            "PopupView",
                            GetCanvas(UILayer.Foreground),
                            false);

            // The view's GameObject name serves as its id, and no parent view is given.
            popupView.Init(
                    popupView.gameObject.name,
                    null,
                    titleLocale,
                    bodyLocale,
                    optionLocales,
                    closeCallback,
                    optionSelectedCallback);
            return popupView;
        }

        public static PopupView ShowErrorPopup
        (
            Locale titleLocale = new Locale(),
            Locale bodyLocale = new Locale(),
            params Locale[] optionLocales
        )
        {
            // Null or empty ids are replaced with the general error texts. With no options given,
            // a single accept option is used, since params yields an empty array when callers pass
            // none.
            if (string.IsNullOrEmpty(titleLocale.LocaleId))
            {
                titleLocale = new Locale("general_error_title");
            }

            if (string.IsNullOrEmpty(bodyLocale.LocaleId))
            {
                bodyLocale = new Locale("general_error_body");
            }

            if (optionLocales == null || optionLocales.Length == 0)
            {
                optionLocales = new[] { "option_accept".ToLocale() };
            }

            // No callbacks are passed, so the outcome is reported only through the returned view's
            // Closed and OptionSelected events.
            return ShowPopup(titleLocale,
                    bodyLocale,
                    optionLocales);
        }

        public static PopupView ShowNotificationPermissionPopup
        (
            System.Action closeCallback = null,
            System.Action<uint> optionSelectedCallback = null
        )
        {
            if (notificationPermissionPopupPrefabGameObject == null)
            {
                notificationPermissionPopupPrefabGameObject
                        = UnityObjectUtils
                                .LoadPrefab<GameObject>(
                                        "Prefabs/MenuUI/Popup/PopupNotificationsPrompt");
            }

            PopupView popupView = UnityObjectUtils
                    .InstantiateGameObjectWithComponent<PopupView>(
                            notificationPermissionPopupPrefabGameObject,
                            "PopupView",
                            GetCanvas(UILayer.Foreground),
                            false);

            // The option order fixes the reported index: 0 is not now and 1 is accept.
            popupView.Init(
                    popupView.gameObject.name,
                    null,
                    "settings_popup_notification_title".ToLocale(),
                    "settings_popup_notification_body".ToLocale(),
                    new[] { "option_not_now".ToLocale(),
                            "option_accept".ToLocale() },
                    closeCallback,
                    optionSelectedCallback);

            return popupView;
        }

        //
        // Vignette
        //

        public static void InitVignette(UILayer layer)
        {
            if (vignettePrefabGameObject == null)
            {
                vignettePrefabGameObject
                        = UnityObjectUtils.LoadPrefab<GameObject>(
                                "Prefabs/GenericUI/Vignette");
            }

            // Each call instantiates a new vignette and replaces the stored reference, and the
            // vignette stays hidden until ShowVignette.
            vignetteView = UnityObjectUtils
                    .InstantiateGameObjectWithComponent<VignetteView>(
                            vignettePrefabGameObject,
                            "VignetteView",
                            GetCanvas(layer),
                            false);

            vignetteView.gameObject.SetActive(false);
        }

        public static VignetteView ShowVignette(UILayer layer,
                                                Color color,
                                                float duration,
                                                bool fade)
        {
            // InitVignette must have run first, since vignetteView is used without a check. The
            // view is re-initialised and moved to the requested layer's canvas on every call.
            vignetteView.Init(vignetteView.name, null, color, duration, fade);

            vignetteView.transform.SetParent(GetCanvas(layer));

            vignetteView.gameObject.SetActive(true);

            return vignetteView;
        }

        public static void HideVignette()
        {
            if (vignetteView != null)
            {
                // This only deactivates the view, so the next ShowVignette can reuse it.
                vignetteView.gameObject.SetActive(false);
            }
        }

        //
        // Reward
        //

        public static RewardOpenPanelView ShowRewardOpenPanel
        (
            RewardContentData rewardContentData,
            Reward reward
        )
        {
            // The prefab is cached after the first call, but each call still creates a new panel
            // on Foreground, initialised with its own name and no parent.
            if (rewardOpenPanelPrefabGameObject == null)
            {
                rewardOpenPanelPrefabGameObject
                        = UnityObjectUtils.LoadPrefab<GameObject>(
                                "Prefabs/MenuUI/Reward/PanelRewardOpen");
            }

            RewardOpenPanelView rewardOpenPanelView =
                    UnityObjectUtils
                            .InstantiateGameObjectWithComponent<RewardOpenPanelView>(
                                    rewardOpenPanelPrefabGameObject,
                                    "RewardOpenPanelView",
                                    GetCanvas(UILayer.Foreground),
                                    false);
            rewardOpenPanelView.Init(rewardOpenPanelView.name,
                    null,
                    rewardContentData,
                    reward);
            return rewardOpenPanelView;
        }

        //
        // MercenarySelection
        //

        public static MercenarySelectionPanelView ShowMercenarySelectionPanel()
        {
            if (mercenarySelectionPanelPrefabGameObject == null)
            {
                mercenarySelectionPanelPrefabGameObject
                        = UnityObjectUtils.LoadPrefab<GameObject>(
                                "Prefabs/MenuUI/Popup/PopupMercenarySelection");
            }

            MercenarySelectionPanelView mercenarySelectionPanelView
                    = UnityObjectUtils
                            .InstantiateGameObjectWithComponent<MercenarySelectionPanelView>(
                                    mercenarySelectionPanelPrefabGameObject,
                                    "MercenarySelectionPanelView",
                                    GetCanvas(UILayer.Foreground),
                                    false);

            mercenarySelectionPanelView.Init(
                    mercenarySelectionPanelView.name,
                    null);
            return mercenarySelectionPanelView;
        }

        //
        // MercenaryInfo
        //

        public static MercenaryInfoPopupView ShowMercenaryInfoPopup
        (
            UserMercenary userMercenary
        )
        {
            // The prefab is kept after the first load, and every call builds a new popup for the
            // given mercenary.
            if (mercenaryInfoPopupGameObject == null)
            {
                mercenaryInfoPopupGameObject
                        = UnityObjectUtils.LoadPrefab<GameObject>(
                                "Prefabs/MenuUI/Popup/PopupMercenaryInfo");
            }

            MercenaryInfoPopupView mercenaryInfoPopupView =
                    UnityObjectUtils
                            .InstantiateGameObjectWithComponent<MercenaryInfoPopupView>(
                                    mercenaryInfoPopupGameObject,
                                    "MercenaryInfoPopupView",
                                    GetCanvas(UILayer.Foreground),
                                    false);
            mercenaryInfoPopupView.Init(mercenaryInfoPopupView.name,
                    null,
                    userMercenary);
            return mercenaryInfoPopupView;
        }
    }
}
