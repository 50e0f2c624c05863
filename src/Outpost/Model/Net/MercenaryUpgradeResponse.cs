/*
 * Reply to an upgrade: the soft currency spent, the updated mercenary, and partial user fields in
 * the shape ProcessUserUpdateData takes.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    [Serializable]
    public class MercenaryUpgradeResponse : WebServiceResponseData
    {
        public uint SoftCurrencyCost;
        public MercenaryData Mercenary;
        public UserUpdateData UserUpdateData;
    }
}
