/*
 * Plain holder for a room proxy server's host name, IP address, SSL strategy and list of ports.
 */
using System.Collections.Generic;

namespace Base
{
    public class RoomConnectionEndPoint
    {
        public string roomProxyServerDNS = "";
        public string roomProxyServerIP = "";
        public Util.SslStrategy sslStrategy;
        public List<ushort> ports = new List<ushort>();
    }
}
