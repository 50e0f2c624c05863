/*
 * Holds the signed-in player's account state on top of the base user record: server identifiers,
 * two currencies, the tutorial flag, victory reward progress and a map of rewards keyed by id. The
 * two static factories build it from a create or an auth response. The private constructor
 * replaces the static Instance and raises Instanced with the previous and the new user, so
 * listeners see every swap. The factories then add mercenaries, restore the selected mercenary
 * from PlayerPrefs or pick and save one, and add rewards. Later server replies go through
 * ProcessUserUpdateData and ProcessMercenaryUpdateData, and local changes go through the currency,
 * tutorial and reward methods, each able to raise a property-changed notice named after the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Net;
using Pellabex.Parzival.Event;
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Rewards;

namespace Pellabex.Outpost.Model
{
    public class AppUser : User
    {
        public const string EventInstanced = "AppUser.Instanced";

        /// <summary>
        /// Handlers get the user being replaced, which is null the first time since Instance starts
        /// unset, and the new user.
        /// </summary>
        public delegate void InstancedEventHandler(AppUser previousAppUser, AppUser appUser);
        public static event InstancedEventHandler Instanced;

        /// <summary>
        /// Only the constructor writes this, so the most recently built AppUser is the current one;
        /// nothing here resets it to null.
        /// </summary>
        public static AppUser Instance
        {
            get;
            private set;
        }

        public string Uid
        {
            get;
        }

        public string Token
        {
            get;
        }

        public string PublicId
        {
            get;
        }

        public string PlatformUserId
        {
            get;
        }

        public string PlatformUserName
        {
            get;
        }

        /// <summary>
        /// Unsigned, and the decrease methods refuse amounts above the balance, so local changes
        /// cannot take it below zero.
        /// </summary>
        public uint SoftCurrency
        {
            get;
            private set;
        }

        public uint HardCurrency
        {
            get;
            private set;
        }

        public bool TutorialComplete
        {
            get;
            private set;
        }

        public uint VictoryRewardPoints
        {
            get;
            private set;
        }

        /// <summary>
        /// Stored in UTC, or DateTime.MinValue when the server sent no date (see
        /// ParseVictoryRewardDate).
        /// </summary>
        public DateTime VictoryRewardDate
        {
            get;
            private set;
        }

        /// <summary>
        /// Keyed by reward id; adding a reward whose id is already present keeps the entry already
        /// stored.
        /// </summary>
        public Dictionary<uint, Reward> RewardMap
        {
            get;
        }

        /// <summary>
        /// Builds a new list on each read, holding only "default" rewards sorted by UnlockEndDate
        /// ascending; end dates of 12:00 and 10:00 come back as the 10:00 reward first.
        /// </summary>
        public List<Reward> DefaultRewards
        {
            get
            {
                List<Reward> rewards = new List<Reward>();
                foreach (Reward reward in RewardMap.Values)
                {
                    if (reward.Type == "default")
                    {
                        rewards.Add(reward);
                    }
                }

                rewards.Sort((Reward r0, Reward r1) =>
                {
                    return DateTime.Compare(r0.UnlockEndDate, r1.UnlockEndDate);
                });
                return rewards;
            }
        }

        /// <summary>
        /// Returns the first "victory" reward the map yields, or null when there is none;
        /// FreeReward below works the same way for "free".
        /// </summary>
        public Reward VictoryReward
        {
            get
            {
                foreach (Reward reward in RewardMap.Values)
                {
                    if (reward.Type == "victory")
                    {
                        return reward;
                    }
                }

                return null;
            }
        }

        public Reward FreeReward
        {
            get
            {
                foreach (Reward reward in RewardMap.Values)
                {
                    if (reward.Type == "free")
                    {
                        return reward;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Instance is swapped before the fields are filled, but Instanced fires only at the end,
        /// so handlers see a fully set user whose reward map is still empty and to which the
        /// factory has not yet added mercenaries.
        /// </summary>
        private AppUser(uint id, string name, uint xp, uint level, uint elo, uint arenaIndex, string uid, string token, string publicId, uint softCurrency, uint hardCurrency, bool tutorialComplete, uint victoryRewardPoints, string victoryRewardDate, uint medals, string platformUserId, string platformUserName) : base(id, name, xp, level, elo, arenaIndex, medals)
        {
            // Keep the outgoing user so handlers can compare old and new after Instance is
            // overwritten.
            AppUser oldAppUser = AppUser.Instance;
            AppUser.Instance = this;

            this.Uid = uid;
            this.Token = token;
            this.PublicId = publicId;

            this.SoftCurrency = softCurrency;
            this.HardCurrency = hardCurrency;

            this.TutorialComplete = tutorialComplete;

            this.VictoryRewardPoints = victoryRewardPoints;
            this.VictoryRewardDate = AppUser.ParseVictoryRewardDate(victoryRewardDate);

            this.PlatformUserId = platformUserId;
            this.PlatformUserName = platformUserName;

            this.RewardMap = new Dictionary<uint, Reward>();

            // Raising an event with no subscribers would throw, hence the null check.
            if (AppUser.Instanced != null)
            {
                AppUser.Instanced(oldAppUser, AppUser.Instance);
            }
        }

        /// <summary>
        /// Copies only the fields whose Update flag is set, so a partial reply leaves the rest
        /// untouched; null input is ignored. For example UpdateXp true with Xp 120 and every other
        /// flag false changes only Xp and raises one "Xp" notice. Passing false for triggerEvent
        /// applies the values silently.
        /// </summary>
        public void ProcessUserUpdateData(UserUpdateData userUpdateData, bool triggerEvent = true)
        {
            if (userUpdateData == null)
            {
                return;
            }

            if (userUpdateData.UpdateXp == true)
            {
                this.Xp = userUpdateData.Xp;
                if (triggerEvent == true)
                {
                    base.OnPropertyChanged("Xp");
                }
            }

            if (userUpdateData.UpdateLevel == true)
            {
                this.Level = userUpdateData.Level;
                if (triggerEvent == true)
                {
                    base.OnPropertyChanged("Level");
                }
            }

            if (userUpdateData.UpdateElo == true)
            {
                this.Elo = userUpdateData.Elo;
                if (triggerEvent == true)
                {
                    base.OnPropertyChanged("Elo");
                }
            }

            if (userUpdateData.UpdateArenaIndex == true)
            {
                this.ArenaIndex = userUpdateData.ArenaIndex;
                if (triggerEvent == true)
                {
                    base.OnPropertyChanged("ArenaIndex");
                }
            }

            if (userUpdateData.UpdateSoftCurrency == true)
            {
                this.SoftCurrency = userUpdateData.SoftCurrency;
                if (triggerEvent == true)
                {
                    base.OnPropertyChanged("SoftCurrency");
                }
            }

            if (userUpdateData.UpdateHardCurrency == true)
            {
                this.HardCurrency = userUpdateData.HardCurrency;
                if (triggerEvent == true)
                {
                    base.OnPropertyChanged("HardCurrency");
                }
            }

            if (userUpdateData.UpdateVictoryRewardPoints == true)
            {
                this.VictoryRewardPoints = userUpdateData.VictoryRewardPoints;
                if (triggerEvent == true)
                {
                    base.OnPropertyChanged("VictoryRewardPoints");
                }
            }

            if (userUpdateData.UpdateVictoryRewardDate == true)
            {
                // Goes through the same parser as the constructor, so an empty date resets the
                // value to DateTime.MinValue.
                this.VictoryRewardDate = AppUser.ParseVictoryRewardDate(userUpdateData.VictoryRewardDate);
                if (triggerEvent == true)
                {
                    base.OnPropertyChanged("VictoryRewardDate");
                }
            }

            if (userUpdateData.UpdateMedals == true)
            {
                this.Medals = userUpdateData.Medals;
                if (triggerEvent == true)
                {
                    base.OnPropertyChanged("Medals");
                }
            }
        }

        /// <summary>
        /// Merges by class id: a mercenary whose class is already known is updated in place, and an
        /// unknown class is built from the data and added.
        /// </summary>
        public void ProcessMercenaryUpdateData(MercenaryData[] mercenaryUpdateData)
        {
            foreach (MercenaryData mercenaryData in mercenaryUpdateData)
            {
                UserMercenary userMercenary = GetMercenaryByClassId(mercenaryData.ClassId);
                if (userMercenary != null)
                {
                    userMercenary.UpdateFromMercenaryData(mercenaryData, true);
                }
                else
                {
                    AddMercenary(UserMercenary.FromMercenaryData(mercenaryData), true);
                }
            }
        }

        /// <summary>
        /// A zero increment only logs a warning and raises no notice.
        /// </summary>
        public void IncreaseSoftCurrency(uint increment, bool triggerEvent = true)
        {
            if (increment == 0)
            {
                Debug.LogWarning("[AppUser.IncreaseSoftCurrency] increment must be bigger than 0");
                return;
            }

            this.SoftCurrency += increment;
            if (triggerEvent == true)
            {
                base.OnPropertyChanged("SoftCurrency");
            }
        }

        /// <summary>
        /// Rejects zero and any amount above the balance, leaving the balance unchanged. With a
        /// balance of 50, a decrement of 60 only warns, while 50 brings it to 0.
        /// </summary>
        public void DecreaseSoftCurrency(uint decrement, bool triggerEvent = true)
        {
            if (decrement == 0)
            {
                Debug.LogWarning("[AppUser.DecreaseSoftCurrency] decrement must be bigger than 0");
                return;
            }

            if (decrement > SoftCurrency)
            {
                Debug.LogWarning("[AppUser.DecreaseSoftCurrency] decrement must be smaller or equal soft currency");
                return;
            }

            this.SoftCurrency -= decrement;
            if (triggerEvent == true)
            {
                base.OnPropertyChanged("SoftCurrency");
            }
        }

        /// <summary>
        /// Same rules as IncreaseSoftCurrency, applied to hard currency.
        /// </summary>
        public void IncreaseHardCurrency(uint increment, bool triggerEvent = true)
        {
            if (increment == 0)
            {
                Debug.LogWarning("[AppUser.IncreaseHardCurrency] increment must be bigger than 0");
                return;
            }

            this.HardCurrency += increment;
            if (triggerEvent == true)
            {
                base.OnPropertyChanged("HardCurrency");
            }
        }

        /// <summary>
        /// Same guards as DecreaseSoftCurrency: zero or more than the balance only warns.
        /// </summary>
        public void DecreaseHardCurrency(uint decrement, bool triggerEvent = true)
        {
            if (decrement == 0)
            {
                Debug.LogWarning("[AppUser.DecreaseHardCurrency] decrement must be bigger than 0");
                return;
            }

            if (decrement > HardCurrency)
            {
                Debug.LogWarning("[AppUser.DecreaseHardCurrency] decrement must be smaller or equal hard currency");
                return;
            }

            this.HardCurrency -= decrement;
            if (triggerEvent == true)
            {
                base.OnPropertyChanged("HardCurrency");
            }
        }

        /// <summary>
        /// One-way: a second call only warns and raises no notice.
        /// </summary>
        public void CompleteTutorial(bool triggerEvent = true)
        {
            if (TutorialComplete)
            {
                Debug.LogWarning("[AppUser.CompleteTutorial] tutorial was already complete");
                return;
            }

            this.TutorialComplete = true;
            if (triggerEvent == true)
            {
                base.OnPropertyChanged("TutorialComplete");
            }
        }

        /// <summary>
        /// On a duplicate id the map keeps its stored entry, but the method still logs, notifies
        /// and may schedule a notification for the reward passed in. A notification is scheduled
        /// only for a reward in the Unlocking state when the "notifications_enabled" pref is 1; an
        /// unset pref counts as 0 (off). Returns the map size afterwards.
        /// </summary>
        public int AddReward(Reward reward, bool triggerEvent = true)
        {
            if (RewardMap.ContainsKey(reward.Id) == false)
            {
                RewardMap.Add(reward.Id, reward);
            }

            Debug.Log($"[AppuUser.AddReward] added reward {reward}");

            if (triggerEvent == true)
            {
                base.OnPropertyChanged("RewardMap");
            }

            // NOTE: schedule a notification for the reward being unlocked if notifications are enabled
            if (reward.State == RewardState.Unlocking && PlayerPrefs.GetInt("notifications_enabled", 0) == 1)
            {
                RewardManager.ScheduleRewardLocalNotification(reward);
            }

            return RewardMap.Count;
        }

        /// <summary>
        /// A missing id only logs a warning; the change notice and the notification cancel still
        /// run either way. Returns the remaining count.
        /// </summary>
        public int RemoveReward(Reward reward, bool triggerEvent = true)
        {
            if (RewardMap.ContainsKey(reward.Id) == true)
            {
                RewardMap.Remove(reward.Id);
            }
            else
            {
                Debug.LogWarning($"[AppUser.RemoveReward] missing reward {reward}");
            }

            if (triggerEvent == true)
            {
                base.OnPropertyChanged("RewardMap");
            }

            // NOTE: cancel the notification since the reward is not listed anymore
            RewardManager.CancelRewardLocalNotification(reward);

            return RewardMap.Count;
        }

        /// <summary>
        /// Order matters: the constructor publishes the new Instance first, then mercenaries are
        /// added, then one is selected (which needs the map filled), then rewards are added with
        /// notices on.
        /// </summary>
        public static AppUser FromUserCreateResponse(UserCreateResponse userCreateResponse)
        {
            AppUser appUser = new AppUser(userCreateResponse.Id, userCreateResponse.Name, userCreateResponse.Xp, userCreateResponse.Level, userCreateResponse.Elo, userCreateResponse.ArenaIndex, userCreateResponse.Uid, userCreateResponse.Token, userCreateResponse.PublicId, userCreateResponse.SoftCurrency, userCreateResponse.HardCurrency, userCreateResponse.TutorialComplete, userCreateResponse.VictoryRewardPoints, userCreateResponse.VictoryRewardDate, userCreateResponse.Medals, userCreateResponse.PlatformUserId, userCreateResponse.PlatformUserName);

            foreach (MercenaryData mercenaryData in userCreateResponse.Mercenaries)
            {
                appUser.AddMercenary(UserMercenary.FromMercenaryData(mercenaryData), true);
            }

            // The saved class id is used only if it names a mercenary this user has. Otherwise the
            // first mercenary is chosen and saved, which requires at least one mercenary, since
            // First throws on an empty sequence.
            string userMercenaryClassId = PlayerPrefs.GetString("selected_user_mercenary_class_id", string.Empty);
            if (string.IsNullOrEmpty(userMercenaryClassId) == false && appUser.MercenaryClassMap.ContainsKey(userMercenaryClassId) == true)
            {
                appUser.SelectMercenary(appUser.MercenaryClassMap[userMercenaryClassId], true);
            }
            else
            {
                appUser.SelectMercenary(appUser.MercenaryClassMap.Values.First(), true);
                PlayerPrefs.SetString("selected_user_mercenary_class_id", appUser.SelectedMercenary.ClassId);
                PlayerPrefs.Save();
            }

            foreach (RewardData rewardData in userCreateResponse.Rewards)
            {
                appUser.AddReward(Reward.FromRewardData(rewardData));
            }

            return appUser;
        }

        /// <summary>
        /// Same build steps as FromUserCreateResponse, reading the fields of an auth response
        /// instead.
        /// </summary>
        public static AppUser FromUserAuthResponse(UserAuthResponse userAuthResponse)
        {
            AppUser appUser = new AppUser(userAuthResponse.Id, userAuthResponse.Name, userAuthResponse.Xp, userAuthResponse.Level, userAuthResponse.Elo, userAuthResponse.ArenaIndex, userAuthResponse.Uid, userAuthResponse.Token, userAuthResponse.PublicId, userAuthResponse.SoftCurrency, userAuthResponse.HardCurrency, userAuthResponse.TutorialComplete, userAuthResponse.VictoryRewardPoints, userAuthResponse.VictoryRewardDate, userAuthResponse.Medals, userAuthResponse.PlatformUserId, userAuthResponse.PlatformUserName);

            foreach (MercenaryData mercenaryData in userAuthResponse.Mercenaries)
            {
                appUser.AddMercenary(UserMercenary.FromMercenaryData(mercenaryData), true);
            }

            string userMercenaryClassId = PlayerPrefs.GetString("selected_user_mercenary_class_id", string.Empty);
            if (string.IsNullOrEmpty(userMercenaryClassId) == false && appUser.MercenaryClassMap.ContainsKey(userMercenaryClassId) == true)
            {
                appUser.SelectMercenary(appUser.MercenaryClassMap[userMercenaryClassId], true);
            }
            else
            {
                appUser.SelectMercenary(appUser.MercenaryClassMap.Values.First(), true);
                PlayerPrefs.SetString("selected_user_mercenary_class_id", appUser.SelectedMercenary.ClassId);
                PlayerPrefs.Save();
            }

            foreach (RewardData rewardData in userAuthResponse.Rewards)
            {
                appUser.AddReward(Reward.FromRewardData(rewardData));
            }

            return appUser;
        }

        /// <summary>
        /// Empty or null gives DateTime.MinValue. Other text goes through DateTime.Parse, which
        /// uses the current culture and throws FormatException on text it cannot read. The result
        /// is converted to UTC, and a value without a zone is treated as local time.
        /// </summary>
        public static DateTime ParseVictoryRewardDate(string victoryRewardDate)
        {
            return (string.IsNullOrEmpty(victoryRewardDate) == true ? DateTime.MinValue : DateTime.Parse(victoryRewardDate).ToUniversalTime());
        }

        /// <summary>
        /// Lists the base and account fields, then each mercenary followed by a comma, inside
        /// square brackets.
        /// </summary>
        public override string ToString()
        {
            string ret = $"{{Id: {this.Id}, Name: {this.Name}, Xp: {this.Xp}, Level: {this.Level}, Elo: {this.Elo}, ArenaIndex: {this.ArenaIndex}, Uid: {this.Uid}, Token: {this.Token}, PublicId: {this.PublicId}, SoftCurrency: {this.SoftCurrency}, HardCurrency: {this.HardCurrency}, TutorialComplete: {this.TutorialComplete}}}, Mercenaries: [";
            foreach (UserMercenary userMercenary in this.MercenaryClassMap.Values)
            {
                ret += $"{userMercenary.ToString()},";
            }
            ret += "]";
            return ret;
        }
    }
}
