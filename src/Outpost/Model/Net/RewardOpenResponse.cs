/*
 * Reply to opening a reward: its id and contents, a free reward entry, and user and mercenary
 * updates in the shape AppUser's update methods take.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    [Serializable]
    public class RewardOpenResponse : WebServiceResponseData
    {
        public uint RewardId;
        public RewardContentData RewardContent;
        public RewardData FreeReward;
        public UserUpdateData UserUpdateData;
        public MercenaryData[] MercenaryUpdateData;
    }
}
