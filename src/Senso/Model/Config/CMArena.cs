using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// An arena: its scenes for each mode, and the Survival zone steps and crate count.
    /// </summary>
    [Serializable]
    public class CMArena
    {
        public string Id;
        public int Index;
        public string NameLocaleId;
        public string PrefabId;
        public string MatchmakingSceneId;
        public string SupplySceneId;
        public string SurvivalSceneId;
        public int SurvivalCrateCount;
        public CMShrink[] SurvivalShrinks;
    }
}
