using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// A class rarity, "class_rarity_0" (common) to "class_rarity_3" (legendary); RarityColor is
    /// the colour its name is shown in.
    /// </summary>
    [Serializable]
    public class CMClassRarity
    {
        public string Id;
        public string NameLocaleId;
        public string RarityColor;
        /// <summary>
        /// Mercenary Xp at which each level starts, level 1 first; its length is the last level.
        /// </summary>
        public uint[] LevelXps;
        /// <summary>
        /// Soft currency each upgrade costs, from level 1 to 2 first.
        /// </summary>
        public uint[] UpgradeSoftCurrencyCosts;
    }
}
