/*
 * Loads and instantiates Unity objects, searches transform hierarchies and fetches data over the
 * network. Loading goes through LoadPrefab, which uses an object already held by AssetManager and
 * otherwise falls back to Resources.Load. InstantiatePrefab, InstantiateGameObject and
 * InstantiateGameObjectWithComponent build on it in that order; each returns null when a step
 * fails, and the steps that log do so first. The extension class forwards to the static class.
 * Downloads run either as a WWW coroutine started on CoroutineManager or as a BestHTTP request
 * whose callback travels in the request's Tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Coroutines;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Pellabex.Parzival.UnityObject
{
    public static class UnityObjectExtensions
    {
        public static T UnityObjectLoadPrefab<T>(this string prefabPath, bool cache = false) where T : UnityEngine.Object
            => UnityObjectUtils.LoadPrefab<T>(prefabPath);

        public static T UnityObjectInstantiatePrefab<T>(this string prefabPath, bool cache = false) where T : UnityEngine.Object
            => UnityObjectUtils.InstantiatePrefab<T>(prefabPath);

        public static T UnityObjectInstantiateGameObjectWithComponent<T>(this string prefabPath, string name, Transform parent, bool worldPositionStays, bool cache = false) where T : UnityEngine.Component
            => UnityObjectUtils.InstantiateGameObjectWithComponent<T>(prefabPath, name, parent, worldPositionStays, cache);

        public static T UnityObjectInstantiateGameObjectWithComponent<T>(this GameObject sourceGameObject, string name, Transform parent, bool worldPositionStays) where T : UnityEngine.Component
            => UnityObjectUtils.InstantiateGameObjectWithComponent<T>(sourceGameObject, name, parent, worldPositionStays);

        public static GameObject UnityObjectInstantiateGameObject(this string prefabPath, string name, Transform parent, bool worldPositionStays, bool cache = false)
            => UnityObjectUtils.InstantiateGameObject(prefabPath, name, parent, worldPositionStays, cache);

        public static GameObject UnityObjectInstantiateGameObject(this GameObject sourceGameObject, string name, Transform parent, bool worldPositionStays)
            => UnityObjectUtils.InstantiateGameObject(sourceGameObject, name, parent, worldPositionStays);

        public static Coroutine UnityObjectLoadWithWww<T>(this string uri, Action<WWW, object> callback,
            Action<WWW, float> progressCallback = null)
            => UnityObjectUtils.LoadWithWWW<T>(uri, callback, progressCallback);

        public static string UnityObjectGetGameObjectPath(this GameObject gameObject)
            => UnityObjectUtils.GetGameObjectPath(gameObject);

        public static void UnityObjectDestroyGameObjectChildren(this GameObject gameObject)
            => UnityObjectUtils.DestroyGameObjectChildren(gameObject);

        /// <summary>
        /// Destroy the component's game object with null checking.
        /// </summary>
        /// <param name="component">Component.</param>
        public static void SafeDestroy(this Component component)
        {
            // Object.Destroy is deferred to the end of the current frame, so the object can still
            // be reached for the rest of this frame.
            if (component != null && component.gameObject != null && !component.gameObject.Equals(null))
            {
                UnityEngine.Object.Destroy(component.gameObject);
            }
        }

        /// <summary>
        /// Destroy the component's game object immediately with null checking.
        /// </summary>
        /// <param name="component">Component.</param>
        public static void SafeDestroyImmediate(this Component component)
        {
            if (component != null && component.gameObject != null && !component.gameObject.Equals(null))
            {
                // DestroyImmediate removes the object at once, so the caller must not touch the
                // component or its GameObject afterwards.
                UnityEngine.Object.DestroyImmediate(component.gameObject);
            }
        }

        public static void Reset(this ParticleSystem particleSystem, bool withChildren)
        {
            // Stop ends emission and Clear removes the particles still alive; withChildren applies
            // both calls to child systems.
            particleSystem.Stop(withChildren);
            particleSystem.Clear(withChildren);
        }

        /// <summary>
        /// Transform.Find checks the direct children first, or a slash-separated path. The search
        /// then descends depth-first in child order. The first match wins, null is returned if
        /// nothing matches, and aParent itself is never compared.
        /// </summary>
        public static Transform FindRecursive(this Transform aParent, string aName)
        {
            var found = aParent.Find(aName);
            if (found != null)
                return found;

            foreach (Transform child in aParent)
            {
                found = child.FindRecursive(aName);
                if (found != null)
                    return found;
            }

            return null;
        }

        public static Transform FindNameContainsRecursive(this Transform aParent, string aName)
        {
            // Same search order as FindRecursive, but a child matches when its name contains aName
            // as a case-sensitive substring.
            var found = aParent.FindNameContains(aName);
            if (found != null)
                return found;

            foreach (Transform child in aParent)
            {
                found = child.FindNameContainsRecursive(aName);
                if (found != null)
                    return found;
            }

            return null;
        }
        
        public static Transform FindNameContains(this Transform transform, string aName)
        {
            foreach (Transform child in transform)
            {
                if (child.name.Contains(aName))
                    return child;
            }

            return null;
        }
        
        public static void SetLayerRecursive(this GameObject aParent, int layer)
        {
            // Sets the layer on this object and then on every descendant, depth-first.
            aParent.layer = layer;

            foreach (Transform child in aParent.transform)
            {
                child.gameObject.SetLayerRecursive(layer);
            }
        }
    }


    public static class UnityObjectUtils
    {
        public static T LoadPrefab<T>(string prefabPath, bool cache = false) where T : UnityEngine.Object
        {
            // The cache flag only matters when the object came from Resources.Load. An object
            // found in AssetManager is not cached again, and a path missing from both places logs
            // and returns null.
            var hasAsset = AssetManager.HasObject<T>(prefabPath);
            var t = hasAsset ? AssetManager.GetObject<T>(prefabPath) : Resources.Load<T>(prefabPath);

            if (t == null)
            {
                UnityEngine.Debug.LogWarning($"[GameObjectUtils.LoadPrefab] missing prefab {prefabPath}");
                return default(T);
            }

            if (!hasAsset && cache)
                AssetManager.CacheObject(prefabPath, t);
            
            return t;
        }

        public static T InstantiatePrefab<T>(string prefabPath, bool cache = false) where T : UnityEngine.Object
        {
            var componentPrefab = LoadPrefab<T>(prefabPath, cache);
            // Only clones the loaded asset; renaming and parenting happen in
            // InstantiateGameObject.
            return componentPrefab != null ? UnityEngine.Object.Instantiate<T>(componentPrefab) : default(T);
        }

        public static T InstantiateGameObjectWithComponent<T>(string prefabPath, string name, Transform parent, bool worldPositionStays, bool cache = false) where T : UnityEngine.Component
        {
            // A null from the load or instantiate step short-circuits to null before GetComponent
            // is tried.
            var go = InstantiateGameObject(prefabPath, name, parent, worldPositionStays, cache);
            if (go == null)
                return null;

            var component = go.GetComponent<T>();
            if (component == null)
            {
                UnityEngine.Debug.LogWarning($"[GameObjectUtils.InstantiateGameObjectWithComponent] missing component with prefab {prefabPath}");
                return null;
            }

            return component;
        }

        /// <summary>
        /// Clones an existing GameObject instead of loading one by path. With the default arguments
        /// the clone goes to the scene root.
        /// </summary>
        public static T InstantiateGameObjectWithComponent<T>(this GameObject sourceGameObject, string name, Transform parent = null, bool worldPositionStays = false) where T : UnityEngine.Component
        {
            var go = InstantiateGameObject(sourceGameObject, name, parent, worldPositionStays);
            if (go == null)
                return null;

            var component = go.GetComponent<T>();
            if (component == null)
            {
                UnityEngine.Debug.LogWarning($"[GameObjectUtils.InstantiateGameObjectWithComponent] missing component with source game object {sourceGameObject.name}");
                return null;
            }

            return component;
        }

        public static GameObject InstantiateGameObject(string prefabPath, string name, Transform parent, bool worldPositionStays, bool cache = false)
        {
            var go = InstantiatePrefab<GameObject>(prefabPath, cache);
            if (go == null)
                return null;

            go.name = name;
            // A null parent puts the object at the scene root. With worldPositionStays false, the
            // prefab's local position, rotation and scale are kept relative to the new parent.
            go.transform.SetParent(parent, worldPositionStays);
            return go;
        }

        public static GameObject InstantiateGameObject(this GameObject sourceGameObject, string name, Transform parent, bool worldPositionStays = false)
        {
            var go = UnityEngine.Object.Instantiate<GameObject>(sourceGameObject);
            if (go == null)
                return null;

            go.name = name;
            go.transform.SetParent(parent, worldPositionStays);
            return go;
        }

        public static Coroutine LoadWithWWW<T>(string uri, Action<WWW, object> callback,
            Action<WWW, float> progressCallback = null)
        {
            // The coroutine runs on CoroutineManager's instance, so the caller needs no
            // MonoBehaviour of its own. The returned handle identifies the download.
            return CoroutineManager.Instance.StartExternalCoroutine(LoadWithWWWInternal<T>(uri, callback, progressCallback));
        }

        private static IEnumerator LoadWithWWWInternal<T>(string uri, Action<WWW, object> callback,
            Action<WWW, float> progressCallback = null)
        {
            var www = new WWW(uri);
            // Progress is reported about every 0.1 s of real time, regardless of Time.timeScale. A
            // request that is already done skips progress reports entirely.
            while (!www.isDone)
            {
                progressCallback?.Invoke(www, www.progress);
                yield return new WaitForSecondsRealtime(0.1f);
            }

            // On any error the callback gets a null payload, whatever T is.
            if (!string.IsNullOrEmpty(www.error))
            {
                callback(www, null);
                yield break;
            }

            if (typeof(T) == typeof(AssetBundle))
                callback(www, www.assetBundle);
            else if (typeof(T) == typeof(AudioClip))
                callback(www, www.GetAudioClip());
            else if (typeof(T) == typeof(byte[]))
                callback(www, www.bytes);
            else if (typeof(T) == typeof(string))
                callback(www, www.text);
            else if (typeof(T) == typeof(Texture))
                callback(www, www.texture);
            else
                callback(www, www.bytes);
        }

        public static void LoadWithBestHTTP(string uri, Action<bool, object> callback)
        {
            // The callback is stored in Tag so the static completion handler can find it again.
            var httpRequest = new BestHTTP.HTTPRequest(new Uri(uri), OnLoadWithBestHTTPComplete) {Tag = callback};
            httpRequest.Send();
        }

        private static void OnLoadWithBestHTTPComplete(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
        {
            var callback = request.Tag as Action<bool, object>;
            if (request.State == BestHTTP.HTTPRequestStates.Finished)
            {
                // Only 200 and 304 count as success. Any other status, or a request that did not
                // reach Finished, reports false with null data.
                if (response.StatusCode == 200 || response.StatusCode == 304)
                {
                    callback?.Invoke(true, response.Data);
                    return;
                }
            }

            callback?.Invoke(false, null);
        }

        public static string GetGameObjectPath(GameObject gameObject)
        {
            // The path is built from the object up to its root. Example: Button under Panel under
            // Root gives "/Root/Panel/Button"; the scene name is not included.
            string path = $"/{gameObject.name}";
            while(gameObject.transform.parent != null)
            {
                gameObject = gameObject.transform.parent.gameObject;
                path = $"/{gameObject.name}{path}";
            }

            return path;
        }

        /// <summary>
        /// Adds matches to the caller's list and never clears it. A match is a case-insensitive
        /// substring of the name or tag, and the search walks the whole hierarchy depth-first.
        /// </summary>
        public static void FindGameObjects(List<GameObject> gameObjects, string searchToken, FindGameObjectStrategyType strategyType,
            GameObject[] rootGameObjects = null)
        {
            if (rootGameObjects == null)
            {
                // if we don't have a set of rootGameObjects supplied, find all of the 
                // rootGameObjects in the active scene using just the SceneManager.
                // assign to the rootGameObjects variable.
                rootGameObjects = SceneManager.GetActiveScene().GetRootGameObjects();
            }

            for (int i = 0; i < rootGameObjects.Length; i++)
            {
                // The name is tested first, and the tag only when the name fails, so an object
                // matching both is added once. With All, either one is enough.
                GameObject rootGameObject = rootGameObjects[i];

                // if this is a search by name or by both name and tag
                if ((strategyType == FindGameObjectStrategyType.All || strategyType == FindGameObjectStrategyType.NameOnly) &&
                    rootGameObject.name.IndexOf(searchToken, StringComparison.OrdinalIgnoreCase) != -1)
                    gameObjects.Add(rootGameObject);
                else if ((strategyType == FindGameObjectStrategyType.All || strategyType == FindGameObjectStrategyType.TagOnly) &&
                         rootGameObject.tag.IndexOf(searchToken, StringComparison.OrdinalIgnoreCase) != -1)
                    gameObjects.Add(rootGameObject); // if tag matches, add it

                int goChildCount = rootGameObject.transform.childCount;
                // if this gameobject has children, then create an empty array the
                // size of its number of children and assign each child from child 0
                // to this new array. then call itself with this array as the
                // rootGameObjects parameter to recursively check all children for
                // matching name / tags.
                if (goChildCount > 0)
                {
                    GameObject[] childGameObjects = new GameObject[goChildCount];
                    for (int j = 0; j < goChildCount; j++)
                    {
                        GameObject childGameObject = rootGameObject.transform.GetChild(j).gameObject;
                        childGameObjects[j] = childGameObject;
                    }
                    
                    FindGameObjects(gameObjects, searchToken, strategyType, childGameObjects);
                }
            }
        }

        public static void DestroyGameObjectChildren(GameObject gameObject)
        {
            // The children are collected into a list before any Destroy call, so the enumeration
            // runs over a fixed set rather than the live hierarchy.
            var children = gameObject.transform.Cast<Transform>().Select(child => child.gameObject).ToList();
            children.ForEach(UnityEngine.Object.Destroy);
        }
    }
}
