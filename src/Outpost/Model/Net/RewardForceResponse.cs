/*
 * Reply to forcing a reward: the hard currency spent, the reward id and its contents, plus user
 * and mercenary updates in the shape AppUser's update methods take.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    [Serializable]
    public class RewardForceResponse : WebServiceResponseData
    {
        public uint HardCurrencyCost;  
        public uint RewardId;
        public RewardContentData RewardContent;
        public UserUpdateData UserUpdateData;
        public MercenaryData[] MercenaryUpdateData;
    }
}
