/*
 * Holds a WWW and an AssetBundle in get-only properties that only the constructor sets; neither is
 * checked for null.
 */
using UnityEngine;

namespace Pellabex.Parzival.Assets
{
	public class LoadAssetBundleTaskResult
	{
		public WWW WWW
		{
			get;
		}

		public AssetBundle AssetBundle
		{
			get;
		}

		public LoadAssetBundleTaskResult(WWW www, AssetBundle assetBundle)
		{
			WWW = www;
			AssetBundle = assetBundle;
		}
	}
}
