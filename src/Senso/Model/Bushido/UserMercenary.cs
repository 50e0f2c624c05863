using System.ComponentModel;
using Pellabex.Outpost.Model.Config;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using UnityEngine;

namespace Pellabex.Senso.Model.Bushido
{
    /// <summary>
    /// A mercenary the player owns. Xp counts from level 1; the rarity of the mercenary's class
    /// gives the Xp at which each level starts and the soft currency each upgrade costs, and its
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

        /// <summary>
        /// True at the last level of the rarity's tables.
        /// </summary>
        public bool IsMaxLevel
        {
            get { return Level >= CmClassRarity.LevelXps.Length; }
        }

        /// <summary>
        /// Xp gained since the current level started.
        /// </summary>
        public uint XpFromCurrentLevel
        {
            get
            {
                uint levelStartXp = CmClassRarity.LevelXps[Level - 1];
                return Xp > levelStartXp ? Xp - levelStartXp : 0;
            }
        }

        /// <summary>
        /// Xp the current level spans, up to the next one; 0 at the last level.
        /// </summary>
        public uint CurrentLevelXp
        {
            get { return IsMaxLevel ? 0 : CmClassRarity.LevelXps[Level] - CmClassRarity.LevelXps[Level - 1]; }
        }

        /// <summary>
        /// Soft currency the next level costs; 0 at the last level.
        /// </summary>
        public uint UpgradeSoftCurrencyCost
        {
            get { return IsMaxLevel ? 0 : CmClassRarity.UpgradeSoftCurrencyCosts[Level - 1]; }
        }

        /// <summary>
        /// True once the Xp reaches the start of the next level.
        /// </summary>
        public bool IsUpgradable
        {
            get { return !IsMaxLevel && Xp >= CmClassRarity.LevelXps[Level]; }
        }

        /// <summary>
        /// Progress through the current level from 0 to 1; 1 at the last level or once upgradable.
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

                return Mathf.Clamp01((float) XpFromCurrentLevel / currentLevelXp);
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
        /// Raises the level by one once the upgrade is paid. Xp counts from level 1, so it stays as
        /// it is. At the last level only a warning is logged.
        /// </summary>
        public void IncreaseLevel(bool notify)
        {
            if (IsMaxLevel)
            {
                Debug.LogWarning($"[UserMercenary.IncreaseLevel] {ClassId} is at max level {Level}");
                return;
            }

            Level++;

            if (notify)
            {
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
