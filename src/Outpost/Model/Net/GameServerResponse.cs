/*
 * Server reply naming a game host by its IPv4 and IPv6 addresses, with separate TCP and UDP ports.
 */
using System;
using Pellabex.Senso.Model.Net;

namespace Pellabex.Outpost.Model.Net
{
    [Serializable]
    public class GameServerResponse : WebServiceResponseData
    {
        public string HostIPV4;
        public string HostIPV6;
        public uint TcpPort;
        public uint UdpPort;
    }
}
