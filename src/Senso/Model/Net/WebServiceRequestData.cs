/*
 * Empty serializable base type that the authentication request payloads derive from.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class WebServiceRequestData
	{
		public WebServiceRequestData() {}
	}
}
