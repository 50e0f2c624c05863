/*
 * Serializable request body carrying the numeric id of the reward the call acts on.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    [Serializable]
    public class RewardRequest : WebServiceRequestData
    {
        public uint RewardId;

        public RewardRequest(uint rewardId)
        {
            this.RewardId = rewardId;
        }
    }
}
