/*
 * Builds weapon asset paths, where each id owns a folder holding a model and a prefab named after
 * it; for example, "axe" gives Assets/Outpost/Weapons/axe/axe.fbx and axe.prefab.
 */
namespace Pellabex.Outpost.Utils
{
	public static class WeaponsPathUtils
	{
		public const string WeaponsRootFolder = "Assets/Outpost/Weapons";

		public static string WeaponFolder (string weaponsId)
		{
			return $"{WeaponsRootFolder}/{weaponsId}";
		}

		public static string WeaponFBXPath (string weaponsId)
		{
			return $"{WeaponsRootFolder}/{weaponsId}/{weaponsId}.fbx";
		}

		public static string WeaponPrefabPath (string weaponsId)
		{
			return $"{WeaponsRootFolder}/{weaponsId}/{weaponsId}.prefab";
		}
	}
}
