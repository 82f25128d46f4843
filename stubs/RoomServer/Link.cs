// Stand-in server's side of one TLS connection: ObjectMsg frames in, 0xFFE7 echoed, frames out in order.
using System;
using System.Collections.Concurrent;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Base;

namespace RoomServer
{
	public class Link : IMessageReceiver
	{
		private readonly Server m_server;
		private readonly TcpClient m_client;
		private SslStream m_stream;
		private readonly BlockingCollection<byte[]> m_out = new BlockingCollection<byte[]>();
		public volatile bool closed;
		public readonly bool isRoom;
		public readonly string name;
		public readonly System.Net.IPEndPoint remote;

		public Link(Server server, TcpClient client, bool room)
		{
			m_server = server;
			m_client = client;
			isRoom = room;
			remote = (System.Net.IPEndPoint)client.Client.RemoteEndPoint;
			name = (room ? "room " : "manager ") + remote;
		}

		public void Send(ObjectMsg msg)
		{
			if (!msg.IsFinished())
			{
				msg.FinishSend();
			}
			int len;
			byte[] bytes = msg.ToByteArray(out len);
			byte[] copy = new byte[len];
			Array.Copy(bytes, copy, len);
			if (!m_out.IsAddingCompleted)
			{
				m_out.Add(copy);
			}
		}

		public async Task Run(X509Certificate2 cert)
		{
			try
			{
				m_client.NoDelay = true;
				m_stream = new SslStream(m_client.GetStream(), false);
				await m_stream.AuthenticateAsServerAsync(cert, false, false).ConfigureAwait(false);
				_ = Task.Factory.StartNew(Write, TaskCreationOptions.LongRunning);
				byte[] buf = new byte[65536];
				int have = 0;
				while (true)
				{
					if (have == buf.Length)
					{
						Array.Resize(ref buf, buf.Length * 2);
					}
					int n = await m_stream.ReadAsync(buf, have, buf.Length - have).ConfigureAwait(false);
					if (n <= 0)
					{
						break;
					}
					have += n;
					int pos = 0;
					while (have - pos >= ObjectMsg.HeaderLength)
					{
						int len = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(buf, pos + 1, 4));
						if (len < ObjectMsg.HeaderLength || len > 100000000)
						{
							throw new InvalidOperationException("bad frame length " + len);
						}
						if (have - pos < len)
						{
							if (len > buf.Length)
							{
								Array.Resize(ref buf, len);
							}
							break;
						}
						ObjectMsg msg = new ObjectMsg(buf, pos, len, null);
						pos += len;
						if (!msg.Valid)
						{
							continue;
						}
						if (msg.OpCode == OpMessage.OP_IS_VALID_LINK)
						{
							Send(msg);
							continue;
						}
						lock (m_server.Sync)
						{
							m_server.OnMessage(this, msg);
						}
					}
					Array.Copy(buf, pos, buf, 0, have - pos);
					have -= pos;
				}
			}
			catch (Exception ex)
			{
				if (!closed)
				{
					m_server.Print("{0}: {1}", name, ex.Message);
				}
			}
			Close();
		}

		private void Write()
		{
			try
			{
				foreach (byte[] bytes in m_out.GetConsumingEnumerable())
				{
					m_stream.Write(bytes, 0, bytes.Length);
				}
			}
			catch (Exception)
			{
				m_client.Close();
			}
		}

		public void Close()
		{
			lock (m_server.Sync)
			{
				if (closed)
				{
					return;
				}
				closed = true;
				m_out.CompleteAdding();
				m_server.OnClosed(this);
			}
			m_client.Close();
		}

		// the blob streams (StreamManager) of a room link post their timer work here
		public void PostThreadMessage(ThreadMessage tmsg)
		{
			ThreadPool.QueueUserWorkItem(_ =>
			{
				lock (m_server.Sync)
				{
					IMessageReceiver target = tmsg.target as IMessageReceiver;
					if (!closed && target != null)
					{
						target.OnThreadMessage(tmsg);
					}
				}
			});
		}

		public void OnThreadMessage(ThreadMessage tmsg)
		{
		}
	}
}
