/*
 * Request body to buy one soft currency product, named by its product id.
 */
using UnityEngine;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    public class ShopSoftRequest : WebServiceRequestData
    {
        public string SoftProductId;

        public ShopSoftRequest(string softProductId)
        {
            SoftProductId = softProductId;
        }
    }
}
