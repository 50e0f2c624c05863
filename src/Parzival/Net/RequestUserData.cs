/*
 * Bundles a request route, a success callback, an optional error callback that may be null, and
 * any extra caller data. The constructor sets them once, and the properties are read-only.
 */
using System.Runtime.InteropServices;
using JetBrains.Annotations;

namespace Pellabex.Parzival.Net
{
	[StructLayout(LayoutKind.Sequential)]
	public struct RequestUserData
	{
		public RequestUserData(string route, RequestCompleteCallback completeCallback, [CanBeNull] RequestErrorCallback errorCallback, object extraData)
		{
			Route = route;
			CompleteCallback = completeCallback;
			ErrorCallback = errorCallback;
			ExtraData = extraData;
		}
		
		public string Route { get; }
		public RequestCompleteCallback CompleteCallback { get; }
		public RequestErrorCallback ErrorCallback { get; }
		public object ExtraData { get; }
	}
}
