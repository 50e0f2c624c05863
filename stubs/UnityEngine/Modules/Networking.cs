// Stand-in for Unity's WWW and AssetBundle: a download (new WWW or LoadFromCacheOrDownload, which caches nothing) is a
// real GET, and the bundle it gives, named after the URL's last segment, holds the
// assets of Resources/AssetBundles/<name>/ (an asset path without its extension: "Assets/Outpost/X.shadervariants" is
// Resources/AssetBundles/<name>/Assets/Outpost/X.json).
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient s_Http = new HttpClient();
        private readonly string url;
        private readonly Task<(string error, byte[] bytes)> download;

        /// <summary>A GET of the URL: the error is null when the server answers 200, the body is what it sent.</summary>
        public WWW(string url)
        {
            this.url = url;
            download = Task.Run(async () =>
            {
                try
                {
                    var response = await s_Http.GetAsync(url);
                    var body = await response.Content.ReadAsByteArrayAsync();
                    return (response.IsSuccessStatusCode ? null : $"{(int)response.StatusCode} {response.ReasonPhrase}", body);
                }
                catch (HttpRequestException e)
                {
                    return (e.Message, new byte[0]);
                }
            });
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public bool isDone => download.IsCompleted;

        public float progress => isDone ? 1f : 0f;

        public string error => isDone ? download.Result.error : null;

        public byte[] bytes => isDone ? download.Result.bytes : new byte[0];

        public string text => Encoding.UTF8.GetString(bytes);

        public Texture2D texture
        {
            get
            {
                var loaded = new Texture2D(2, 2);
                loaded.LoadImage(bytes);
                return loaded;
            }
        }

        private AssetBundle bundle;

        public AssetBundle assetBundle => isDone && error == null ? bundle ?? (bundle = new AssetBundle { name = url.Substring(url.LastIndexOf('/') + 1) }) : null;

        public override bool keepWaiting => false;

        public AudioClip GetAudioClip()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>An asset bundle: its assets come from Resources/AssetBundles/&lt;name&gt;/; it lists no names and holds no
    /// scenes.</summary>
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
            var folder = System.IO.Path.Combine(Resources.Root, "AssetBundles", name);
            var assets = new System.Collections.Generic.List<Object>();
            if (System.IO.Directory.Exists(folder))
            {
                foreach (var file in System.IO.Directory.GetFiles(folder, "*.json", System.IO.SearchOption.AllDirectories))
                {
                    assets.Add(LoadAsset<Object>(System.IO.Path.GetRelativePath(folder, file).Replace('\\', '/')));
                }
            }
            return assets.ToArray();
        }

        public AssetBundleRequest LoadAllAssetsAsync()
        {
            return new AssetBundleRequest(LoadAllAssets());
        }

        public T LoadAsset<T>(string name)
                where T : Object
        {
            var path = System.IO.Path.ChangeExtension(name, null);
            return Resources.Load<T>($"AssetBundles/{this.name}/{path}");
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
