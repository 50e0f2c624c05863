/*
 * Request body to buy a chosen amount of soft currency, sending both that amount and its hard
 * currency price.
 */
using UnityEngine;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    public class ShopSoftAmountRequest : WebServiceRequestData
    {
        public uint SoftCurrencyAmount;
        public uint HardCurrencyPrice;

        public ShopSoftAmountRequest(uint softCurrencyAmount, uint hardCurrencyPrice)
        {
            SoftCurrencyAmount = softCurrencyAmount;
            HardCurrencyPrice = hardCurrencyPrice;
        }
    }
}
