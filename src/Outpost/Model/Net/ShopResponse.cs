/*
 * Store catalog reply: soft and hard currency products, a list of reward ids, and the minimum
 * price and conversion rate for buying soft currency.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    [Serializable]
    public class ShopResponse : WebServiceResponseData
    {
        public IAPSoftProductData[] IAPSoftProducts;
        public IAPHardProductData[] IAPHardProducts;
        public string[] RewardIds;

        public uint SoftCurrencyMinPrice;
        public float SoftCurrencyConversionRate;
    }
}
