using System.Net;

namespace SocketMonitor
{
    static class Helper
    {
        public static uint IP2UInt(IPAddress IPv4)
        {
            byte[] b = IPv4.GetAddressBytes();
            return  (((uint)b[3] << 8 | b[2]) << 8 | b[1]) << 8 | b[0];
        }
    }
}
