/*
 * Request body to buy a mercenary, giving its class id and an xp value.
 */
using UnityEngine;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    public class ShopMercenaryRequest : WebServiceRequestData
    {
        public string ClassId;
        public uint Xp;

        public ShopMercenaryRequest(string classId, uint xp)
        {
            ClassId = classId;
            Xp = xp;
        }
    }
}
