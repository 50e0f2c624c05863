/*
 * Builds VFX asset paths, where each effect id has its own folder under the prefab root; for
 * example, "spark" gives Assets/Outpost/Vfx/Prefabs/spark/spark.prefab.
 */
namespace Pellabex.Outpost.Utils
{
	public static class VfxPathUtils
	{
		public const string VfxPrefabRootFolder = "Assets/Outpost/Vfx/Prefabs";
		public const string VfxRootFolder = "Assets/Outpost/Vfx";

		public const string VfxBundleName = "vfx";

		public static string VfxFolder (string vfxId)
		{
			return $"{VfxPrefabRootFolder}/{vfxId}";
		}

		public static string VfxPrefabPath (string vfxId)
		{
			return $"{VfxPrefabRootFolder}/{vfxId}/{vfxId}.prefab";
		}
	}
}
