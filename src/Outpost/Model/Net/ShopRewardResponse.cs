/*
 * Reply type for a reward purchase; it declares no fields.
 */
using UnityEngine;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    public class ShopRewardResponse
    {
        public ShopRewardResponse()
        {
        }
    }
}
