using System;
using System.Collections.Generic;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// A reward crate: the soft currency and mercenary experience it can hold, scaled by arena,
    /// and the class rarities it can hold; MinRarityMercenaryXp is indexed by rarity 0 to 3.
    /// </summary>
    [Serializable]
    public class CMReward
    {
        public string Id;
        public string LocaleId;
        public string AssetId;
        public string PrefabId;
        public List<string> ClassRarityIds;
        public CMScaledValue MinSoftCurrency;
        public CMScaledValue MaxSoftCurrency;
        public CMScaledValue MaxMercenaryXp;
        public CMScaledValue[] MinRarityMercenaryXp;
    }
}
