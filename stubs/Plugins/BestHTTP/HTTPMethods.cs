// Stand-in for BestHTTP's HTTPMethods: the request methods the game sends.
namespace BestHTTP
{
    public enum HTTPMethods : byte
    {
        Get,
        Post
    }
}
