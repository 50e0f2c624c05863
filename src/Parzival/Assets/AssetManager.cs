using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Pellabex.Parzival.Event;
using UnityEngine.UI;

namespace Pellabex.Parzival.Assets
{
    using UnityEngine;

    /// <summary>
    /// loadTime is the number of unscaled seconds from the start of the coroutine to the success
    /// notification.
    /// </summary>
    public delegate void AssetBundleLoadedEventHandler(AssetBundle assetBundle, float loadTime);
    /// <summary>
    /// Receives the requested uri and the WWW error text.
    /// </summary>
    public delegate void AssetBundleLoadErrorEventHandler(string assetBundleUri, string error);

    public static class AssetManager
    {
        /// <summary>
        /// Event names passed to EventManager.Dispatch. The loaded event carries the bundle, and
        /// the error event carries the uri and the error text.
        /// </summary>
        public const string EventAssetBundleLoaded = "AssetManager.AssetBundleLoaded";
        public const string EventAssetBundleLoadError = "AssetManager.AssetBundleLoadError";

        public static event AssetBundleLoadedEventHandler AssetBundleLoaded;
        public static event AssetBundleLoadErrorEventHandler AssetBundleLoadError;

        /// <summary>
        /// Cache keys are caller-chosen strings. Assets loaded from a bundle are stored under their
        /// object name, so two assets with the same name collide here.
        /// </summary>
        private static readonly Dictionary<string, Object> _objects = new Dictionary<string, Object>();
        /// <summary>
        /// Holds only bundles loaded with a post-load action other than Default, keyed by
        /// AssetBundle.name.
        /// </summary>
        private static readonly Dictionary<string, AssetBundle> _assetBundles = new Dictionary<string, AssetBundle>();

        #region Everything Objects

        /// <summary>
        /// Returns the cache size after the insert. A Sprite arriving under a key that already
        /// holds a Texture2D is stored under key + "_sprite" instead, so both survive: texture
        /// "icon" stays and the sprite goes to "icon_sprite". That "_sprite" key is not itself
        /// checked, so a later sprite silently replaces the earlier one. Any other clash overwrites
        /// the old entry after a warning.
        /// </summary>
        public static int CacheObject(string key, Object _object)
        {
            if (_objects.ContainsKey(key))
            {
                if (_objects[key] is Texture2D && _object is Sprite)
                {
                    key = $"{key}_sprite";
                }
                else
                {
                    LogWarning($"[AssetManager.CacheObject] overriding object {key}");
                }
            }

            _objects[key] = _object;
            return _objects.Count;
        }

        public static bool UncacheObject(string key)
        {
            if (!_objects.ContainsKey(key))
            {
                LogWarning($"[AssetManager.UncacheObject] missing object with key {key}");
                return false;
            }

            _objects.Remove(key);
            return true;
        }

        /// <summary>
        /// Finds the key by a linear scan over all values. If the same object is cached under
        /// several keys, only the first match found is removed.
        /// </summary>
        public static bool UncacheObject(Object obj)
        {
            if (!_objects.ContainsValue(obj))
            {
                LogWarning($"[AssetManager.UncacheObject] missing object with name {obj.name}");
                return false;
            }

            var key = _objects.FirstOrDefault(item => item.Value == obj).Key;
            return UncacheObject(key);
        }

        public static bool HasObject(string key)
        {
            return _objects.ContainsKey(key);
        }

        /// <summary>
        /// Returns false both for a missing key and for a value that is not a T, so callers can
        /// test before GetObject&lt;T&gt; without triggering its warning.
        /// </summary>
        public static bool HasObject<T>(string key)
        {
            return _objects.ContainsKey(key) && _objects[key] is T;
        }

        public static Object GetObject(string key)
        {
            return GetObject<Object>(key);
        }

        /// <summary>
        /// Returns null with a warning when the key is missing. It also returns null, without a
        /// warning, when the cached value is not a T, because of the as cast.
        /// </summary>
        public static T GetObject<T>(string key) where T : Object
        {
            if (_objects.ContainsKey(key))
            {
                return _objects[key] as T;
            }

            LogWarning($"[AssetManager.Get] object {key} is not cached");
            return null;
        }

        #endregion



        #region AssetBundles

        /// <summary>
        /// Without a version, the coroutine gets the -1 sentinel and downloads through new WWW,
        /// bypassing the versioned cache.
        /// </summary>
        public static Coroutine LoadAssetBundle(string uri, PostLoadAssetBundleActionType postLoadActionType, Action<WWW, AssetBundle> callback = null, Action<WWW, float> progressCallback = null)
        {
            return Coroutines.CoroutineManager.Instance.StartExternalCoroutine(LoadAssetBundleInternal(uri, postLoadActionType, callback, progressCallback));
        }

        public static Coroutine LoadAssetBundle(string uri, PostLoadAssetBundleActionType postLoadActionType, int version, Action<WWW, AssetBundle> callback = null, Action<WWW, float> progressCallback = null)
        {
            return Coroutines.CoroutineManager.Instance.StartExternalCoroutine(LoadAssetBundleInternal(uri, postLoadActionType, callback, progressCallback, version));
        }

        /// <summary>
        /// Task-based variant. It always requests version 0 and polls every 100 ms with Task.Delay.
        /// It returns the WWW and its bundle without checking the error, touching either cache or
        /// raising any event.
        /// </summary>
        public static async Task<LoadAssetBundleTaskResult> LoadAssetBundle(string uri, PostLoadAssetBundleActionType postLoadActionType, Action<WWW, float> progressCallback = null)
        {
            var www = WWW.LoadFromCacheOrDownload(uri, 0);
            while (!www.isDone)
            {
                progressCallback?.Invoke(www, www.progress);
                await Task.Delay(100);
            }

            return new LoadAssetBundleTaskResult(www, www.assetBundle);
        }

        private static IEnumerator LoadAssetBundleInternal(string uri, PostLoadAssetBundleActionType postLoadActionType, Action<WWW, AssetBundle> callback = null, Action<WWW, float> progressCallback = null, int version = -1)
        {
            Log($"[AssetManager.LoadAssetBundleInternal] uri {uri}");
            // Unscaled time keeps the reported load time independent of Time.timeScale.
            var loadStartTime = Time.unscaledTime;

            // -1 is the sentinel meaning no version was given.
            var www = version == -1 ? new WWW(uri) : WWW.LoadFromCacheOrDownload(uri, version);
            while (!www.isDone)
            {
                progressCallback?.Invoke(www, www.progress);
                // Realtime waits keep polling while the game is paused or time-scaled.
                yield return new WaitForSecondsRealtime(0.1f);
            }

            // On error, the callback receives a null bundle and the loaded notifications are
            // skipped entirely.
            if (!string.IsNullOrEmpty(www.error))
            {
                callback?.Invoke(www, null);
                EventManager.Dispatch(null, EventAssetBundleLoadError, uri, www.error);
                AssetBundleLoadError?.Invoke(uri, www.error);
                yield break;
            }


            // can't dispose of the www because it would destroy the asset bundle
            var assetBundle = www.assetBundle;

            // With Default, the bundle is never registered, so GetAssetBundle, UnloadAssetBundle
            // and LoadFromBundleAndPath cannot find it by name; only the callback and the events
            // hand it back.
            if (postLoadActionType != PostLoadAssetBundleActionType.Default)
            {
                if (_assetBundles.ContainsKey(assetBundle.name))
                {
                    LogWarning($"AssetManager.LoadAssetBundleInternal overriding asset bundle {assetBundle.name}");
                }

                // A same-named bundle already registered is replaced in the dictionary but is not
                // unloaded here.
                _assetBundles[assetBundle.name] = assetBundle;

                // Only logs the file name of each asset. Nothing is cached by this loop.
                var assetNames = assetBundle.GetAllAssetNames();
                foreach (var assetName in assetNames)
                {
                    var assetBundleAssetName = Path.GetFileNameWithoutExtension(assetName);
                    if (!string.IsNullOrWhiteSpace(assetBundleAssetName))
                    {
                        Log($"AssetManager.LoadAssetBundleInternal mapped asset {assetBundleAssetName} to {assetBundle} bundle");
                    }
                }

                switch (postLoadActionType)
                {
                    case PostLoadAssetBundleActionType.Default:
                    // intentional fall through
                    case PostLoadAssetBundleActionType.Cache:
                        break;
                    // Loads every asset synchronously and caches each under its object name
                    // through CacheObject, so the Texture2D/Sprite key rule applies. Scene bundles
                    // cannot have their assets loaded, so only their scene paths are fetched.
                    case PostLoadAssetBundleActionType.CacheAndLoadAll:
                        if (!assetBundle.isStreamedSceneAssetBundle)
                        {
                            var assetBundleAssets = assetBundle.LoadAllAssets();
                            foreach (var assetBundleAsset in assetBundleAssets)
                            {
                                CacheObject(assetBundleAsset.name, assetBundleAsset);
                            }
                        }
                        else
                        {
                            var scenePaths = assetBundle.GetAllScenePaths();
                            foreach (var scenePath in scenePaths)
                            {

                            }
                        }
                        break;
                    // Same as CacheAndLoadAll, but the load spreads over frames and the coroutine
                    // resumes when the request completes. Scene bundles cache nothing here.
                    case PostLoadAssetBundleActionType.CacheAndLoadAllAsync:
                        if (!assetBundle.isStreamedSceneAssetBundle)
                        {
                            var loadAllAssetBundleAssetAsyncRequest = assetBundle.LoadAllAssetsAsync();
                            yield return loadAllAssetBundleAssetAsyncRequest;

                            var assetBundleAssets = loadAllAssetBundleAssetAsyncRequest.allAssets;
                            foreach (var assetBundleAsset in assetBundleAssets)
                            {
                                CacheObject(assetBundleAsset.name, assetBundleAsset);
                            }
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(postLoadActionType), postLoadActionType, null);
                }
            }

            // Success is reported in this order: callback, event manager, then the static event
            // with the elapsed seconds.
            callback?.Invoke(www, assetBundle);
            EventManager.Dispatch(null, EventAssetBundleLoaded, assetBundle);
            AssetBundleLoaded?.Invoke(assetBundle, Time.unscaledTime - loadStartTime);
        }

        /// <summary>
        /// Returns false only for names that were never registered. When unloadAllLoadedObjects is
        /// true, each asset path is reduced to its file name without extension, and that key is
        /// dropped from the object cache: "assets/ui/icon.png" removes "icon", but a derived
        /// "icon_sprite" key remains. With false, cached objects stay in the object cache after the
        /// bundle is unloaded.
        /// </summary>
        public static bool UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects)
        {
            if (!_assetBundles.ContainsKey(assetBundleName))
            {
                LogWarning($"[AssetManager.UnloadAssetBundle] asset bundle {assetBundleName} is not cached");
                return false;
            }

            var assetBundle = _assetBundles[assetBundleName];
            if (unloadAllLoadedObjects)
            {
                var assetBundleAssetNames = assetBundle.GetAllAssetNames();
                foreach (var assetBundleAssetName in assetBundleAssetNames)
                {
                    var assetName = Path.GetFileNameWithoutExtension(assetBundleAssetName);
                    if (string.IsNullOrWhiteSpace(assetName))
                    {
                        continue;
                    }

                    if (_objects.ContainsKey(assetName))
                    {
                        _objects.Remove(assetName);
                    }
                }
            }

            // The bundle is removed from the registry only after Unload, so a failure in Unload
            // leaves it registered.
            assetBundle.Unload(unloadAllLoadedObjects);
            _assetBundles.Remove(assetBundleName);
            return true;
        }

        public static bool UnloadAssetBundle(AssetBundle assetBundle, bool unloadAllLoadedObjects)
        {
            return UnloadAssetBundle(assetBundle.name, unloadAllLoadedObjects);
        }

        /// <summary>
        /// Returns null, with a warning, for unregistered names, including bundles loaded with
        /// Default.
        /// </summary>
        public static AssetBundle GetAssetBundle(string assetBundleName)
        {
            if (_assetBundles.ContainsKey(assetBundleName))
            {
                return _assetBundles[assetBundleName];
            }

            LogWarning($"[AssetManager.GetAssetBundle] asset bundle {assetBundleName} is not cached");
            return null;
        }

        #endregion



        #region Fallbacks

        public static void Log(object message)
        {
        }

        public static void LogWarning(object message)
        {
        }

        public static void LogError(object message)
        {
        }

        #endregion

        /// <summary>
        /// Loads directly from the registered bundle and never consults the object cache. It
        /// returns null when the bundle is unregistered or the path is missing, and this warning
        /// goes to Debug rather than the empty Log helpers.
        /// </summary>
        public static T LoadFromBundleAndPath<T>(string bundle, string path) where T : Object
        {
            var assetBundle = GetAssetBundle(bundle);
            var asset = assetBundle == null ? null : assetBundle.LoadAsset<T>(path);

            if (asset == null)
            {
                Debug.LogWarningFormat("Cannot find asset: {0}", path);
            }

            return asset;
        }

        public static GameObject LoadFromBundleAndPath(string bundle, string path)
        {
            return LoadFromBundleAndPath<GameObject>(bundle, path);
        }

        /// <summary>
        /// For an unregistered name, GetAssetBundle returns null, so this call throws a
        /// NullReferenceException.
        /// </summary>
        public static string[] GetAssetPathsFor(string bundle)
        {
            return GetAssetBundle(bundle).GetAllAssetNames();
        }
    }
}
