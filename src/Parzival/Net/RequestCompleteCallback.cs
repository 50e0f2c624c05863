using BestHTTP;

namespace Pellabex.Parzival.Net
{
    /// <summary>
    /// Called once a request succeeds, with the body parsed into the route's mapped type (or the
    /// raw bytes for an unmapped route), the body text and the caller's extra data.
    /// </summary>
    public delegate void RequestCompleteCallback(HTTPRequest request, object data, string stringData,
        object extraData);
}
