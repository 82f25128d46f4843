using System;
using System.Net.Sockets;
using System.Text;

namespace Base
{
	/// <summary>
	/// Opens a tunnel through an HTTP proxy with CONNECT.
	/// </summary>
	public class HttpProxyClient
	{
		private string m_proxyHost;
		private int m_proxyPort;

		public HttpProxyClient(string proxyHost, int proxyPort)
		{
			m_proxyHost = proxyHost;
			m_proxyPort = proxyPort;
		}

		/// <summary>
		/// Returns the connection to the proxy once it has answered 2xx; what follows on it comes
		/// from the target. Throws when the proxy refuses.
		/// </summary>
		public TcpClient CreateConnection(string targetHost, int targetPort)
		{
			TcpClient client = new TcpClient(m_proxyHost, m_proxyPort);
			try
			{
				NetworkStream stream = client.GetStream();
				string target = targetHost + ":" + targetPort;
				byte[] request = Encoding.ASCII.GetBytes("CONNECT " + target + " HTTP/1.1\r\nHost: " + target + "\r\n\r\n");
				stream.Write(request, 0, request.Length);

				// read the reply byte by byte so nothing after the headers is taken from the tunnel
				StringBuilder reply = new StringBuilder();
				while (!reply.ToString().EndsWith("\r\n\r\n"))
				{
					int b = stream.ReadByte();
					if (b < 0)
					{
						throw new SocketException((int)SocketError.ConnectionReset);
					}
					reply.Append((char)b);
				}
				string[] status = reply.ToString().Split(' ');
				if (status.Length < 2 || !status[1].StartsWith("2"))
				{
					throw new InvalidOperationException("Proxy refused CONNECT: " + reply.ToString().Split('\r')[0]);
				}
				return client;
			}
			catch
			{
				client.Close();
				throw;
			}
		}
	}
}
