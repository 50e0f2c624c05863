using UnityEngine;

namespace Pellabex.Outpost.Levels
{
    /// <summary>
    /// Lives in a battle scene and applies that scene's baked lightmaps once the scene is shown
    /// (GameView.ShowGameScene), in place of those of the scene shown before.
    /// </summary>
    public class RuntimeLightmapManager : MonoBehaviour
    {
        [SerializeField] private Texture2D[] lightmapColors;

        public void Apply()
        {
            var lightmaps = new LightmapData[lightmapColors.Length];
            for (int i = 0; i < lightmaps.Length; i++)
            {
                lightmaps[i] = new LightmapData { lightmapColor = lightmapColors[i] };
            }

            LightmapSettings.lightmaps = lightmaps;
        }
    }
}
