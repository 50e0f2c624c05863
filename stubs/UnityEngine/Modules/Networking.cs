// Stand-in for Unity's WWW and AssetBundle: nothing is served, so every download ends at once with an error and no asset bundle.
using System;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
            error = $"WWW stand-in: nothing is served for {url}";
        }

        /// <summary>A cached or downloaded asset bundle: none is served, so it fails as a failed download does.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public bool isDone => true;

        public float progress => 1f;

        public string error { get; }

        public byte[] bytes => new byte[0];

        public string text => string.Empty;

        public Texture2D texture => null;

        public AssetBundle assetBundle => null;

        public override bool keepWaiting => false;

        public AudioClip GetAudioClip()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>An asset bundle; none is ever served, so one holds no assets and no scenes.</summary>
    public class AssetBundle : Object
    {
        public bool isStreamedSceneAssetBundle => false;

        public string[] GetAllAssetNames()
        {
            return new string[0];
        }

        public string[] GetAllScenePaths()
        {
            return new string[0];
        }

        public Object[] LoadAllAssets()
        {
            return new Object[0];
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            return new AssetBundleRequest(LoadAllAssets());
        }

        public T LoadAsset<T>(string name)
                where T : Object
        {
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object[] allAssets)
        {
            this.allAssets = allAssets;
        }

        public Object[] allAssets { get; }
    }
}
