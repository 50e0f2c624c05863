/*
 * Empty serializable base type that the authentication response payload derives from.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
    [Serializable]
    public class WebServiceResponseData
    {
        public WebServiceResponseData() { }
    }
}
