using System;
using System.ComponentModel;
using Pellabex.Outpost.Model.Config;
using Pellabex.Parzival.Date;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model
{
    /// <summary>
    /// A reward chest the player holds. Its state follows the unlock end date against the server
    /// clock: no date means the unlock has not started, a future date means it is unlocking, and a
    /// past one means it can be opened.
    /// </summary>
    public class Reward : INotifyPropertyChanged
    {
        /// <summary>
        /// Seconds of unlock time that one hard currency buys when the reward is forced open. A
        /// started block costs a whole unit, so 601 seconds left cost 2.
        /// </summary>
        public const int ForceSecondsPerHardCurrency = 600;

        public event PropertyChangedEventHandler PropertyChanged;

        public uint Id { get; }

        public string RewardId { get; }

        public string Type { get; }

        public uint UserLevel { get; }

        /// <summary>
        /// UTC server time at which the unlock ends, or DateTime.MinValue while it has not started.
        /// </summary>
        public DateTime UnlockEndDate { get; private set; }

        public CMReward CMReward
        {
            get { return ConfigManager.ConfigModel.GetRewardById(RewardId); }
        }

        /// <summary>
        /// Seconds the whole unlock takes, from the reward's model entry.
        /// </summary>
        public long UnlockTime
        {
            get { return CMReward.UnlockTime; }
        }

        public RewardState State
        {
            get
            {
                if (UnlockEndDate == DateTime.MinValue)
                {
                    return RewardState.Default;
                }

                return UnlockEndDate > DateUtils.UtcNowWithServerOffset ? RewardState.Unlocking : RewardState.Unlocked;
            }
        }

        /// <summary>
        /// Time left until the unlock ends, never below zero. Zero as well while the unlock has not
        /// started.
        /// </summary>
        public TimeSpan UnlockRemainingTime
        {
            get
            {
                if (UnlockEndDate == DateTime.MinValue)
                {
                    return TimeSpan.Zero;
                }

                TimeSpan remainingTime = UnlockEndDate - DateUtils.UtcNowWithServerOffset;
                return remainingTime > TimeSpan.Zero ? remainingTime : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Hard currency to open the reward now: the whole unlock time before it starts, the time
        /// left while unlocking, nothing once unlocked.
        /// </summary>
        public uint ForceHardCurrencyCost
        {
            get
            {
                double seconds;
                switch (State)
                {
                    case RewardState.Default:
                        seconds = UnlockTime;
                        break;
                    case RewardState.Unlocking:
                        seconds = UnlockRemainingTime.TotalSeconds;
                        break;
                    default:
                        return 0;
                }

                return (uint) Math.Ceiling(seconds / ForceSecondsPerHardCurrency);
            }
        }

        public Reward(uint id, string rewardId, string type, uint userLevel, DateTime unlockEndDate)
        {
            this.Id = id;
            this.RewardId = rewardId;
            this.Type = type;
            this.UserLevel = userLevel;
            this.UnlockEndDate = unlockEndDate;
        }

        public void SetUnlockEndDate(DateTime date)
        {
            this.UnlockEndDate = date;

            OnPropertyChanged("UnlockEndDate");
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Null or empty gives DateTime.MinValue, the not started state. Otherwise the value is
        /// parsed and converted to UTC; an unparsable string throws FormatException.
        /// </summary>
        public static DateTime ParseUnlockEndDate(string date)
        {
            return string.IsNullOrEmpty(date) ? DateTime.MinValue : DateTime.Parse(date).ToUniversalTime();
        }

        public static Reward FromRewardData(RewardData rewardData)
        {
            return new Reward(rewardData.Id, rewardData.RewardId, rewardData.Type, rewardData.UserLevel, ParseUnlockEndDate(rewardData.UnlockEndDate));
        }

        public override string ToString()
        {
            return $"{{Id: {this.Id}, RewardId: {this.RewardId}, Type: {this.Type}, UserLevel: {this.UserLevel}, UnlockEndDate: {this.UnlockEndDate:o}}}";
        }
    }
}
