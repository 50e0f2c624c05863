/*
 * Reply carrying the reward's data after an unlock request.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    [Serializable]
    public class RewardUnlockResponse : WebServiceResponseData
    {
        public RewardData Reward;
    }
}
