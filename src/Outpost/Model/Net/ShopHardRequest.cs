/*
 * Request body for a hard currency store purchase, sending the product id together with the
 * store's transaction id and its receipt.
 */
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    public class ShopHardRequest : WebServiceRequestData
    {
        public string HardProductId;
        public string TransactionId;
        public string Receipt;

        public ShopHardRequest(string hardProductId, string transactionId, string receipt)
        {
            HardProductId = hardProductId;
            TransactionId = transactionId;
            Receipt = receipt;
        }
    }
}
