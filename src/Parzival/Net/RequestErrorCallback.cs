using BestHTTP;

namespace Pellabex.Parzival.Net
{
    /// <summary>
    /// Called once a request fails; statusCode is -1 when no response arrived.
    /// </summary>
    public delegate void RequestErrorCallback(HTTPRequest request, RequestError error, int statusCode,
        string message, object extraData);
}
