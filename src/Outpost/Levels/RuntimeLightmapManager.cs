using UnityEngine;

namespace Pellabex.Outpost.Levels
{
    /// <summary>
    /// Lives in a battle scene and applies that scene's baked lighting once the scene is shown
    /// (GameView.ShowGameScene). The stand-in engine bakes no lightmaps, so applying only records
    /// that it was done.
    /// </summary>
    public class RuntimeLightmapManager : MonoBehaviour
    {
        public bool Applied { get; private set; }

        public void Apply()
        {
            Applied = true;
        }
    }
}
