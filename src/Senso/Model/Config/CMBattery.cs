using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// A battery item. Value counts toward what a mercenary drops on death; the bonuses are
    /// percentages added on pickup (EnergyBonus 20 raises max energy by a fifth).
    /// </summary>
    [Serializable]
    public class CMBattery
    {
        public string Id;
        public string PrefabId;
        public int Value;
        public float EnergyBonus;
        public float DamageBonus;
        public float SpecialDamageBonus;
        /// <summary>
        /// Collider radius of the dropped item.
        /// </summary>
        public float Radius;
    }
}
