using System;
using Pellabex.Parzival.Time;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pellabex.Parzival.Scenes
{
    /// <summary>
    /// Scene switching over the engine's scene manager: loads scenes asynchronously with progress
    /// and completion callbacks, and switches loaded scenes on and off by activating or
    /// deactivating all of their root objects, so several scenes can stay loaded while only one
    /// shows.
    /// </summary>
    public static class SceneManager
    {
        /// <summary>
        /// Raised with the previous and the new active scene, once Init has run.
        /// </summary>
        public static event Action<Scene, Scene> ActiveSceneChanged;

        public static void Init()
        {
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            UnityEngine.SceneManagement.SceneManager.activeSceneChanged += OnActiveSceneChanged;
        }

        private static void OnActiveSceneChanged(Scene sourceScene, Scene targetScene)
        {
            ActiveSceneChanged?.Invoke(sourceScene, targetScene);
        }

        /// <summary>
        /// With allowSceneActivation false the load holds at progress 0.9 until a progress callback
        /// sets asyncOperation.allowSceneActivation. onProgress is called every frame until the load
        /// is done, then onComplete gets the loaded scene.
        /// </summary>
        public static void LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode, bool allowSceneActivation,
            Action<Scene> onComplete, Action<float, AsyncOperation> onProgress = null)
        {
            var asyncOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneBuildIndex, mode);
            WatchLoad(asyncOperation, allowSceneActivation,
                () => UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex(sceneBuildIndex), onComplete,
                onProgress);
        }

        public static void LoadSceneAsync(string sceneName, LoadSceneMode mode, bool allowSceneActivation,
            Action<Scene> onComplete, Action<float, AsyncOperation> onProgress = null)
        {
            var asyncOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, mode);
            WatchLoad(asyncOperation, allowSceneActivation,
                () => UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName), onComplete, onProgress);
        }

        private static void WatchLoad(AsyncOperation asyncOperation, bool allowSceneActivation, Func<Scene> getScene,
            Action<Scene> onComplete, Action<float, AsyncOperation> onProgress)
        {
            asyncOperation.allowSceneActivation = allowSceneActivation;

            // Polled from the frame loop; the watcher removes itself once the load is done.
            Action<float> watcher = null;
            watcher = deltaTime =>
            {
                if (!asyncOperation.isDone)
                {
                    onProgress?.Invoke(asyncOperation.progress, asyncOperation);
                    return;
                }

                TimeManager.UnregisterUpdateCallback(watcher);
                onComplete?.Invoke(getScene());
            };
            TimeManager.RegisterUpdateCallback(watcher);
        }

        public static void EnableScene(int sceneBuildIndex)
        {
            SetSceneActive(UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex(sceneBuildIndex), true);
        }

        public static void EnableScene(string sceneName)
        {
            SetSceneActive(UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName), true);
        }

        public static void DisableScene(int sceneBuildIndex)
        {
            DisableScene(UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex(sceneBuildIndex));
        }

        public static void DisableScene(string sceneName)
        {
            DisableScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName));
        }

        public static void DisableScene(Scene scene)
        {
            SetSceneActive(scene, false);
        }

        private static void SetSceneActive(Scene scene, bool active)
        {
            foreach (var rootGameObject in scene.GetRootGameObjects())
            {
                rootGameObject.SetActive(active);
            }
        }

        /// <summary>
        /// First component of type T on an active object of the named scene, or null; a disabled
        /// scene finds nothing, so enable it first.
        /// </summary>
        public static T GetComponentInScene<T>(string sceneName) where T : Component
        {
            var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);
            foreach (var rootGameObject in scene.GetRootGameObjects())
            {
                var component = rootGameObject.GetComponentInChildren<T>();
                if (component != null)
                {
                    return component;
                }
            }

            return null;
        }
    }
}
