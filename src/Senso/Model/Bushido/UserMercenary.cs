using System.ComponentModel;
using Pellabex.Outpost.Model.Config;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using UnityEngine;

namespace Pellabex.Senso.Model.Bushido
{
    /// <summary>
    /// A mercenary the player owns. Xp counts toward the next level and an upgrade spends it; the
    /// Xp and soft currency each level asks for come from the rarity of the mercenary's class, whose
    /// tables end at the last level.
    /// </summary>
    public class UserMercenary : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public uint Id { get; private set; }

        public string ClassId { get; }

        public uint Xp { get; private set; }

        public uint Level { get; private set; }

        public uint Medals { get; private set; }

        public CMClass CmClass
        {
            get { return ConfigManager.ConfigModel.GetClassById(ClassId, Level); }
        }

        public CMClassRarity CmClassRarity
        {
            get { return CmClass.ClassRarity; }
        }

        public bool IsMaxLevel
        {
            get { return Level > CmClassRarity.LevelXp.Length; }
        }

        /// <summary>
        /// Xp gathered toward the next level.
        /// </summary>
        public uint XpFromCurrentLevel
        {
            get { return Xp; }
        }

        /// <summary>
        /// Xp the next level asks for; 0 at the last level.
        /// </summary>
        public uint CurrentLevelXp
        {
            get { return IsMaxLevel ? 0 : CmClassRarity.LevelXp[Level - 1]; }
        }

        /// <summary>
        /// Soft currency the next level costs; 0 at the last level.
        /// </summary>
        public uint UpgradeSoftCurrencyCost
        {
            get { return IsMaxLevel ? 0 : CmClassRarity.LevelSoftCurrencyCost[Level - 1]; }
        }

        public bool IsUpgradable
        {
            get { return !IsMaxLevel && Xp >= CurrentLevelXp; }
        }

        /// <summary>
        /// Progress toward the next level from 0 to 1; 1 at the last level or once upgradable.
        /// </summary>
        public float UpgradeNormalizedProgress
        {
            get
            {
                uint currentLevelXp = CurrentLevelXp;
                if (IsMaxLevel || currentLevelXp == 0)
                {
                    return 1f;
                }

                return Mathf.Clamp01((float) Xp / currentLevelXp);
            }
        }

        public UserMercenary(uint id, string classId, uint xp, uint level, uint medals)
        {
            this.Id = id;
            this.ClassId = classId;
            this.Xp = xp;
            this.Level = level;
            this.Medals = medals;
        }

        /// <summary>
        /// Raises the level by one and spends the Xp it asked for. At the last level only a warning
        /// is logged.
        /// </summary>
        public void IncreaseLevel(bool notify)
        {
            if (IsMaxLevel)
            {
                Debug.LogWarning($"[UserMercenary.IncreaseLevel] {ClassId} is at max level {Level}");
                return;
            }

            uint currentLevelXp = CurrentLevelXp;
            Xp = Xp > currentLevelXp ? Xp - currentLevelXp : 0;
            Level++;

            if (notify)
            {
                OnPropertyChanged("Xp");
                OnPropertyChanged("Level");
            }
        }

        public void SetMedals(uint medals)
        {
            Medals = medals;

            OnPropertyChanged("Medals");
        }

        /// <summary>
        /// Takes id, Xp, level and medals from the server data; the class stays as it is.
        /// </summary>
        public void UpdateFromMercenaryData(MercenaryData mercenaryData, bool notify)
        {
            Id = mercenaryData.Id;
            Xp = mercenaryData.Xp;
            Level = mercenaryData.Level;
            Medals = mercenaryData.Medals;

            if (notify)
            {
                OnPropertyChanged("Xp");
                OnPropertyChanged("Level");
                OnPropertyChanged("Medals");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public static UserMercenary FromMercenaryData(MercenaryData mercenaryData)
        {
            return new UserMercenary(mercenaryData.Id, mercenaryData.ClassId, mercenaryData.Xp, mercenaryData.Level, mercenaryData.Medals);
        }

        public override string ToString()
        {
            return $"{{Id: {this.Id}, ClassId: {this.ClassId}, Xp: {this.Xp}, Level: {this.Level}, Medals: {this.Medals}}}";
        }
    }
}
