namespace Base
{
	public static partial class Util
	{
		/// <summary>
		/// Codes UdpSocket and TcpP2PSocket post; 1/2/7 are those of SslTcpClient.
		/// </summary>
		public enum MessageType
		{
			MESSAGE_TYPE_ON_CLIENT_SOCKET_VALID = 1,
			MESSAGE_TYPE_ON_CLIENT_SOCKET_SHUTDOWN = 2,
			MESSAGE_TYPE_ON_UDP_SOCKET_VALID = 3,
			MESSAGE_TYPE_ON_UDP_SOCKET_SHUTDOWN = 4,
			MESSAGE_TYPE_ON_RECEIVE_NETWORK_MESSAGE = 7,
			MESSAGE_TYPE_UDP_SEND_PING = 8,
			MESSAGE_TYPE_UDP_CONNECTED = 9
		}
	}
}
