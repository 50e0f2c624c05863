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
    }
}
