/*
 * Plain record of one connection attempt: host name, port, a proxy byte, a result, two millisecond
 * timings and a JSON string.
 */
namespace Base
{
    public class ConnectionAttempt
    {
        public string dns = "";
        public ushort port;
        public byte proxy;
        public ConxResult result;
        public ushort connection_time_ms;
        public ushort ping_time_ms;

        public string json = "";
    }
}
