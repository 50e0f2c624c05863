/*
 * Keeps one persistent app object alive across scene loads and ties together the UI canvases, the
 * bootstrap sequence, scene switching and application lifecycle events. Awake claims the singleton
 * slot, scales the drag threshold to screen DPI and subscribes to active-scene changes. Start then
 * shows the splash screen and runs the bootstrap; success sets Bootstrapped, and failure shows a
 * popup that either quits or retries. SwitchScene stores scene data in OutpostModel, then either
 * returns to Main or additively loads the Net scene. Pause and quit are forwarded both through
 * EventManager and through this class's C# events.
 */
using Pellabex.Outpost.Bootstrap;
using Pellabex.Outpost.Game;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.Components;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Pellabex.Outpost
{
    public class OutpostApp : MonoBehaviour
    {
        /// <summary>
        /// Event names passed to EventManager.Dispatch, so listeners can react without holding a
        /// reference to this object.
        /// </summary>
        public const string EventApplicationPause = "OutpostApp.ApplicationPause";
        public const string EventApplicationQuit = "OutpostApp.ApplicationQuit";
        public const string EventSceneChange = "OutpostApp.SceneChange";

        [SerializeField] private EventSystem eventSystem;

        public event ApplicationPauseEventHandler Pause;
        public event ApplicationQuitEventHandler Quit;

        public static OutpostApp Instance { get; private set; }

        public bool Bootstrapped { get; private set; }

        public OutpostScene CurrentScene { get; private set; }

        /// <summary>
        /// The drag threshold grows with screen density but never drops below the base: at 320 dpi
        /// it is 5 * 320 / 160 = 10 pixels, while at 120 dpi 3.75 truncates to 3 and Mathf.Max
        /// keeps 5.
        /// </summary>
        private const int BaseDragThreshold = 5;
        private const int BasePPI = 160;

        private void Awake()
        {
            // A second copy, such as one from reloading the scene that holds this object, destroys
            // itself and returns before it can overwrite Instance or subscribe again.
            if (Instance != null)
            {
                DestroyImmediate(gameObject);

                return;
            }

            DontDestroyOnLoad(gameObject);

            Instance = this;

            // setup drag sensitivity...
            eventSystem.pixelDragThreshold = Mathf.Max(BaseDragThreshold, (int)(BaseDragThreshold * Screen.dpi / BasePPI));

            Parzival.Scenes.SceneManager.Init();
            Parzival.Scenes.SceneManager.ActiveSceneChanged += SceneManagerOnActiveSceneChanged;
            InitCanvases();
        }

        private void SceneManagerOnActiveSceneChanged(Scene sourceScene, Scene targetScene)
        {
            // If the new scene has no "[UI]" root yet, a coroutine keeps looking for it so the
            // canvases are still set up.
            if (!InitCanvases())
                CoroutineManager.Instance.StartExternalCoroutine(InitCanvasesAsync());

            // dispatch scene switch event
            EventManager.Dispatch(this, EventSceneChange, sourceScene, targetScene);

            // Only Main needs extra handling, and only after bootstrap has finished. The cast
            // assumes SwitchScene stored a MainSceneData before returning here.
            switch (targetScene.buildIndex)
            {
                case (int) OutpostSceneConstants.SceneIndex.Main:
                    if (Bootstrapped)
                    {
                        var sceneData = (MainSceneData)OutpostModel.LoadSceneData;

                        switch (sceneData.GameControllerExitMode)
                        {
                            case GameControllerExitMode.Cancel:
                                UIManager.ShowPopup("game_cancel_title".ToLocale(), "game_cancel_body".ToLocale(),
                                    new[] { "option_accept".ToLocale() }, null, null);

                                break;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns false instead of waiting, so the caller can fall back to polling with
        /// InitCanvasesAsync.
        /// </summary>
        private static bool InitCanvases()
        {
            var rootUiGameObject = GameObject.Find("[UI]");
            if (rootUiGameObject != null)
            {
                UIManager.InitCanvases(rootUiGameObject.transform);

                return true;
            }

            Debug.LogWarning("[OutpostApp.InitCanvases] missing root UI game object [UI]");

            return false;
        }

        private static IEnumerator InitCanvasesAsync()
        {
            var rootUiGameObject = GameObject.Find("[UI]");
            // Checks again at the end of each frame, with no limit, until the root object exists.
            while (rootUiGameObject == null)
            {
                yield return new WaitForEndOfFrame();

                rootUiGameObject = GameObject.Find("[UI]");
            }

            UIManager.InitCanvases(rootUiGameObject.transform);
        }

        private void Start()
        {
            UIManager.ShowSplashScreen();

            BootstrapManager.BootstrapComplete += BootstrapManagerOnBootstrapComplete;
            BootstrapManager.BootstrapError += BootstrapManagerOnBootstrapError;
            BootstrapManager.Boostrap();
        }

        private void BootstrapManagerOnBootstrapComplete()
        {
            UIManager.HideSplashScreen();

            BootstrapManager.BootstrapComplete -= BootstrapManagerOnBootstrapComplete;
            BootstrapManager.BootstrapError -= BootstrapManagerOnBootstrapError;

            Debug.Log("[OutpostApp.OnBootstrapManagerComplete] bootstrap complete");

            Bootstrapped = true;
        }

        private void BootstrapManagerOnBootstrapError(BootstrapStep step, string error)
        {
            Debug.LogError($"[OutpostApp.OnBootstrapManagerError] error {error} on step {step}");

            var popupView = UIManager.ShowPopup("general_error_title".ToLocale(), "general_error_body".ToLocale(),
                new[] { "option_accept".ToLocale() }, null, null);

            // Keeps the failing step on the popup so the retry handler can tell where to resume.
            popupView.ExtraData = step;

            // Closing the popup in any way quits the application.
            popupView.Closed += source => Application.Quit();
            popupView.OptionSelected += ErrorPopupViewOnOptionSelected;
        }

        private void ErrorPopupViewOnOptionSelected(PopupView popupView, uint optionIndex)
        {
            // Unsubscribing keeps the retry from running more than once for this popup.
            popupView.OptionSelected -= ErrorPopupViewOnOptionSelected;

            // Resumes from the step whose enum value is one below the failed step; for example, a
            // failure at value 3 restarts from value 2.
            BootstrapManager.BootstrapFrom((BootstrapStep)popupView.ExtraData - 1);
        }

        public void SwitchScene(OutpostScene scene, ISceneData sceneData)
        {
            // The scene data is stored even when the switch is refused below.
            OutpostModel.LoadSceneData = sceneData;

            if (CurrentScene == scene)
            {
                Debug.LogWarning($"[OutpostApp.SwitchScene] {CurrentScene} is already the current scene");

                return;
            }

            CurrentScene = scene;

            switch (scene)
            {
                case OutpostScene.Main:
                    // Disables and unloads every loaded scene not named "Main", then enables Main
                    // and makes the scene at position 0 in the loaded list active.
                    for (var i = 0; i < SceneManager.sceneCount; i++)
                    {
                        var loadedScene = SceneManager.GetSceneAt(i);
                        if (loadedScene.name != "Main")
                        {
                            Parzival.Scenes.SceneManager.DisableScene(loadedScene);
                            SceneManager.UnloadSceneAsync(loadedScene);
                        }
                    }

                    Parzival.Scenes.SceneManager.EnableScene((int) OutpostSceneConstants.SceneIndex.Main);

                    SceneManager.SetActiveScene(SceneManager.GetSceneAt(0));

                    break;

                case OutpostScene.Game:
                    // Passes false for activation so the load pauses; the progress callback allows
                    // activation once Main has been disabled.
                    Parzival.Scenes.SceneManager.LoadSceneAsync((int) OutpostSceneConstants.SceneIndex.Net, LoadSceneMode.Additive, false,
                        OnGameSceneLoadComplete, OnGameSceneLoadProgress);

                    break;
            }
        }

        private void OnGameSceneLoadComplete(Scene scene)
        {
            // Makes the second loaded scene active, which is the one just loaded additively.
            SceneManager.SetActiveScene(SceneManager.GetSceneAt(1));
        }

        private void OnGameSceneLoadProgress(float progress, AsyncOperation asyncOperation)
        {
            // Unity holds an async load at 0.9 while allowSceneActivation is false. Reaching that
            // value means the data is ready, so Main is disabled before the new scene activates.
            if (progress < 0.9F)
                return;

            Parzival.Scenes.SceneManager.DisableScene((int) OutpostSceneConstants.SceneIndex.Main);

            asyncOperation.allowSceneActivation = true;
        }

        private void OnApplicationPause(bool isPaused)
        {
            // Both the global event and the C# event fire, so either kind of subscriber receives
            // it.
            EventManager.Dispatch(this, EventApplicationPause, isPaused);

            Pause?.Invoke(this, isPaused);
        }

        private void OnApplicationQuit()
        {
            EventManager.Dispatch(this, EventApplicationQuit);

            Quit?.Invoke(this);
        }

        public delegate void ApplicationPauseEventHandler(OutpostApp source, bool isPaused);

        public delegate void ApplicationQuitEventHandler(OutpostApp source);
    }
}
