// Stand-in for Verso's ClientConfig: how a Client connects and where it reports.
namespace Verso
{
    public class ClientConfig
    {
        /// <summary>
        /// Sends each message at once (no Nagle delay).
        /// </summary>
        public bool realTime;

        /// <summary>
        /// Allows IPv6 addresses as well as IPv4 ones; when false only IPv4 is tried.
        /// </summary>
        public bool supportIPv6;

        /// <summary>
        /// Queue the client's and its connections' events are raised through.
        /// </summary>
        public TaskQueue taskQueue;
    }
}
