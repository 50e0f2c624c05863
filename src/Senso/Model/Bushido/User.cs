using System.Collections.Generic;
using System.ComponentModel;
using Pellabex.Outpost.Model.Config;

namespace Pellabex.Senso.Model.Bushido
{
    /// <summary>
    /// A player of the web service: profile values, owned mercenaries by class id and the selected
    /// one. Xp counts from the start of the game; the model's user levels give the Xp at which each
    /// level starts.
    /// </summary>
    public class User : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public uint Id { get; protected set; }

        public string Name { get; protected set; }

        public uint Xp { get; protected set; }

        public uint Level { get; protected set; }

        public uint Elo { get; protected set; }

        public uint ArenaIndex { get; protected set; }

        public uint Medals { get; protected set; }

        public Dictionary<string, UserMercenary> MercenaryClassMap { get; }

        public int MercenaryCount
        {
            get { return MercenaryClassMap.Count; }
        }

        public UserMercenary SelectedMercenary { get; private set; }

        /// <summary>
        /// True when the model has no level after the current one.
        /// </summary>
        public bool IsMaxLevel
        {
            get { return ConfigManager.ConfigModel.GetUserLevelByLevel((int) Level + 1) == null; }
        }

        /// <summary>
        /// Xp gained since the current level started.
        /// </summary>
        public uint XpFromCurrentLevel
        {
            get
            {
                uint levelStartXp = GetLevelStartXp(Level);
                return Xp > levelStartXp ? Xp - levelStartXp : 0;
            }
        }

        /// <summary>
        /// Xp the current level spans, up to the next one. At the last level it equals
        /// XpFromCurrentLevel, so the level shows as full.
        /// </summary>
        public uint CurrentLevelXp
        {
            get
            {
                if (IsMaxLevel)
                {
                    return XpFromCurrentLevel;
                }

                return GetLevelStartXp(Level + 1) - GetLevelStartXp(Level);
            }
        }

        /// <summary>
        /// Progress through the current level from 0 to 1; 1 at the last level.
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

                float progress = (float) XpFromCurrentLevel / currentLevelXp;
                return progress < 1f ? progress : 1f;
            }
        }

        public User(uint id, string name, uint xp, uint level, uint elo, uint arenaIndex, uint medals)
        {
            this.Id = id;
            this.Name = name;
            this.Xp = xp;
            this.Level = level;
            this.Elo = elo;
            this.ArenaIndex = arenaIndex;
            this.Medals = medals;

            this.MercenaryClassMap = new Dictionary<string, UserMercenary>();
        }

        /// <summary>
        /// Adds the mercenary under its class id, replacing one of the same class.
        /// </summary>
        public void AddMercenary(UserMercenary userMercenary, bool notify)
        {
            MercenaryClassMap[userMercenary.ClassId] = userMercenary;

            if (notify)
            {
                OnPropertyChanged("MercenaryClassMap");
            }
        }

        public void SelectMercenary(UserMercenary userMercenary, bool notify)
        {
            SelectedMercenary = userMercenary;

            if (notify)
            {
                OnPropertyChanged("SelectedMercenary");
            }
        }

        /// <summary>
        /// Null when the user owns no mercenary of that class.
        /// </summary>
        public UserMercenary GetMercenaryByClassId(string classId)
        {
            UserMercenary userMercenary;
            return MercenaryClassMap.TryGetValue(classId, out userMercenary) ? userMercenary : null;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static uint GetLevelStartXp(uint level)
        {
            var userLevel = ConfigManager.ConfigModel.GetUserLevelByLevel((int) level);
            return userLevel != null ? (uint) userLevel.LevelXp : 0;
        }
    }
}
