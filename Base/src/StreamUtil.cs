/*
 * Holds the per-read buffer state used by a stream read loop, plus shared size constants for TCP
 * and UDP stream traffic.
 */
using System.Collections; // ArrayList
using System.Runtime.Serialization.Formatters.Binary;

namespace Base
{
	/// <summary>
	/// The next read fills buffer from offset for freeSpace bytes, so bufferSize must match the
	/// buffer length; offset 0 gives 16384 bytes of room.
	/// </summary>
	public class StateObject
	{
        public System.Net.Security.SslStream stream;
        public System.Net.Sockets.Socket socket;

        // Size of receive buffer.

        public int bufferSize = 16384;

		// free space...
		public int freeSpace() { return bufferSize - offset; }

		// Receive buffer.
		public byte[] buffer = new byte[16384];

		// offset to insert...
		public int offset = 0;
	}

	public static class StreamUtil
	{
        public static int TCP_CART_SIZE = 4000;
		public static int UDP_CART_SIZE = 1360;

        public static int DEFAULT_TCP_MAXTRAINSIZE = 50;
		public static int DEFAULT_UDP_MAXTRAINSIZE = 20;

		public static int DEFAULT_MAX_EMPTY_STREAM_OUTSTANDING = 10;
	}
}
