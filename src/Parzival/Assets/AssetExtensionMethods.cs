/*
 * Extension methods that forward their arguments unchanged to AssetManager's static methods and
 * return its result. A cache key, a bundle URI or name, a bundle, or a Unity object can call them
 * directly. Bundle loading comes in two forms, with and without a version. Both forms leave the
 * load and progress callbacks null unless they are passed.
 */
using System;
using UnityEngine;

namespace Pellabex.Parzival.Assets
{
	public static class AssetExtensionMethods
	{
		/// <summary>
		/// The argument order is swapped: obj.AssetCacheObject(key) calls CacheObject(key, obj),
		/// and the int from the manager is returned as is.
		/// </summary>
		public static int AssetCacheObject(this UnityEngine.Object obj, string key)
		{
			return AssetManager.CacheObject(key, obj);
		}

		public static bool AssetUncacheObject(this string key)
		{
			return AssetManager.UncacheObject(key);
		}

		public static bool AssetUncacheObject(this UnityEngine.Object obj)
		{
			return AssetManager.UncacheObject(obj);
		}

		public static bool AssetHasObject(this string key)
		{
			return AssetManager.HasObject(key);
		}

		/// <summary>
		/// Unlike AssetGetObject, this generic form puts no constraint on T.
		/// </summary>
		public static bool AssetHasObject<T>(this string key)
		{
			return AssetManager.HasObject<T>(key);
		}

		public static T AssetGetObject<T>(this string key) where T : UnityEngine.Object
		{
			return AssetManager.GetObject<T>(key);
		}

		/// <summary>
		/// Returns whatever Coroutine the manager gives back for the load.
		/// </summary>
		public static UnityEngine.Coroutine AssetLoadAssetBundle(this string uri, PostLoadAssetBundleActionType postLoadActionType, Action<WWW, AssetBundle> callback = null, Action<WWW, float> progressCallback = null)
		{
			return AssetManager.LoadAssetBundle(uri, postLoadActionType, callback, progressCallback);
		}

		public static UnityEngine.Coroutine AssetLoadAssetBundle(this string uri, PostLoadAssetBundleActionType postLoadActionType, int version, Action<WWW, AssetBundle> callback = null, Action<WWW, float> progressCallback = null)
		{
			return AssetManager.LoadAssetBundle(uri, postLoadActionType, version, callback, progressCallback);
		}

		public static bool AssetUnloadAssetBundle(this string assetBundleName, bool unloadAllLoadedObjects)
		{
			return AssetManager.UnloadAssetBundle(assetBundleName, unloadAllLoadedObjects);
		}

		/// <summary>
		/// Unloads by bundle instance, whereas the overload above unloads by bundle name.
		/// </summary>
		public static bool AssetUnloadAssetBundle(this UnityEngine.AssetBundle assetBundle, bool unloadAllLoadedObjects)
		{
			return AssetManager.UnloadAssetBundle(assetBundle, unloadAllLoadedObjects);
		}

		public static UnityEngine.AssetBundle AssetGetAssetBundle(this string assetBundleName)
		{
			return AssetManager.GetAssetBundle(assetBundleName);
		}
	}
}
