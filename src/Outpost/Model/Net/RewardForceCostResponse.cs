/*
 * Reply giving the hard currency price of forcing a reward.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    [Serializable]
    public class RewardForceCostResponse : WebServiceResponseData
    {
        public uint HardCurrencyCost;
    }
}
