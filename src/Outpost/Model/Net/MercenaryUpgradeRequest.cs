/*
 * Serializable request body asking to upgrade one mercenary, identified by the numeric id given to
 * the constructor.
 */
using System;
using UnityEngine;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    [Serializable]
    public class MercenaryUpgradeRequest : WebServiceRequestData
    {
        public uint MercenaryId;

        public MercenaryUpgradeRequest(uint mercenaryId)
        {
            this.MercenaryId = mercenaryId;
        }
    }
}
