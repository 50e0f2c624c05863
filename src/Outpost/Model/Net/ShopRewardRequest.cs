/*
 * Request body to buy a reward, identified by a string id rather than the numeric id used by
 * RewardRequest.
 */
using UnityEngine;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    public class ShopRewardRequest : WebServiceRequestData
    {
        public string RewardId;

        public ShopRewardRequest(string rewardId)
        {
            RewardId = rewardId;
        }
    }
}
