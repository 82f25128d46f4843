using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Xunit;

namespace MiroBex.Tests
{
	public class BaseTests
	{
		[Fact]
		public void ObjectMsgFramingRoundTripsAndDropsBadCheckByte()
		{
			ObjectMsg heartbeat = new ObjectMsg(OpMessage.OP_IS_VALID_LINK);
			heartbeat.FinishSend();
			int hlen;
			byte[] hbytes = heartbeat.ToByteArray(out hlen);
			Assert.Equal(new byte[] { 0x52, 0, 0, 0, 7, 0xFF, 0xE7 }, hbytes.Take(hlen));

			Guid id = Guid.NewGuid();
			ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_LOGON_BY_EMAIL_V2);
			msg.SendGuid(id);
			msg.SendUInt16(7);
			msg.SendString("user@example.com");
			msg.SendInt64(-5);
			msg.FinishSend();
			int len;
			byte[] bytes = msg.ToByteArray(out len);

			ObjectMsg read = new ObjectMsg(bytes, len);
			Assert.True(read.Valid);
			Assert.Equal(0x7971, read.OpCode);
			Assert.Equal(id, read.ReadGuid());
			Assert.Equal(7, read.ReadUInt16());
			Assert.Equal("user@example.com", read.ReadString());
			Assert.Equal(-5, read.ReadInt64());

			bytes[0] ^= 1;
			Assert.False(new ObjectMsg(bytes, len).Valid);
		}

		[Fact]
		public void ZLibRoundTripsInQtFormat()
		{
			byte[] input = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<p>note text</p>", 200)));
			byte[] packed = ZLib.qCompress(input, 0, input.Length);

			Assert.Equal(new byte[] { 0, 0, 0x0C, 0x80, 0x78, 0xDA }, packed.Take(6));
			Assert.Equal(input, ZLib.qUncompress(packed));
			using (ZLibStream z = new ZLibStream(new MemoryStream(packed, 4, packed.Length - 4), CompressionMode.Decompress))
			using (MemoryStream plain = new MemoryStream())
			{
				z.CopyTo(plain);
				Assert.Equal(input, plain.ToArray());
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public async Task SslTcpClientReportsValidLinkOnEcho(bool viaProxy)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			ObjectMsg data = new ObjectMsg(OpMessage.OP_CHAT_LINE);
			data.SendString("hello");
			data.FinishSend();
			int dlen;
			byte[] dbytes = data.ToByteArray(out dlen);
			Task server = Task.Run(() => EchoServer(listener, viaProxy, dbytes.Take(dlen).ToArray()));

			Receiver owner = new Receiver();
			SslTcpClient client = viaProxy ? new SslTcpClient(owner, "127.0.0.1", port) : new SslTcpClient(owner);
			client.m_sslStrategy = Util.SslStrategy.NO_VALIDATION;
			client.Connect(viaProxy ? "room.test" : "127.0.0.1", port, "test");

			ThreadMessage valid = owner.Next();
			Assert.Equal(ThreadMessage.TM_CONNECTED, valid.m_opcode);
			Assert.Same(client, valid.NextMessage());
			ThreadMessage net = owner.Next();
			Assert.Equal(ThreadMessage.TM_NETWORK, net.m_opcode);
			Assert.Equal("hello", ((ObjectMsg)net.NextMessage()).ReadString());

			client.StopThread(5000);
			Assert.Equal(ThreadMessage.TM_ABOUT_TO_DIE, owner.Next().m_opcode);
			await server;
			listener.Stop();
		}

		[Fact]
		public void SslTcpClientReportsStopWhenConnectFails()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			Receiver owner = new Receiver();
			SslTcpClient client = new SslTcpClient(owner);
			client.Connect("127.0.0.1", port, "test");

			ThreadMessage stop = owner.Next();
			Assert.Equal(ThreadMessage.TM_ABOUT_TO_DIE, stop.m_opcode);
			Assert.Same(client, stop.NextMessage());
			Assert.True(client.m_isDirectConnectFailed);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void StreamManagerSplitsAcksAndReassemblesLargeFrame(bool loseOnePacket)
		{
			SynchronizationContext.SetSynchronizationContext(null);
			Loop loop = new Loop { dropPacket = loseOnePacket ? 1 : -1 };
			Base.Metrics.StreamManagerCounters counters = new Base.Metrics.StreamManagerCounters();
			Side sender = new Side(loop, counters);
			Side receiver = new Side(loop, null);
			sender.peer = receiver;
			receiver.peer = sender;

			byte[] body = new byte[10000];
			new Random(1).NextBytes(body);
			ObjectMsg frame = new ObjectMsg(OpMessage.OP_VIDEO_STREAM);
			frame.SendBytes(body, body.Length);
			sender.AddMessage(16, frame);
			loop.StartThread("streams");

			ObjectMsg got;
			Assert.True(receiver.got.TryTake(out got, 10000));
			Assert.Equal(OpMessage.OP_VIDEO_STREAM, got.OpCode);
			Assert.Equal(body, got.ReadBytes(body.Length));
			Assert.True(SpinWait.SpinUntil(() => counters.Tcp.Successes == 3, 5000));
			Assert.Equal(loseOnePacket ? 1 : 0, counters.Tcp.Errors);

			loop.StopThread(1000);
			sender.Dispose();
			receiver.Dispose();
		}

		[Fact]
		public void LogFilesAreZippedForUpload()
		{
			string dir = Path.Combine(Path.GetTempPath(), "mirobex-log-" + Guid.NewGuid());
			FileLogger logger = new FileLogger();
			logger.SetLogDir(dir);
			logger.DLog("connected to {0}", "room");

			System.Collections.Generic.List<string> names;
			byte[] zipped = logger.zipLogFiles("Ann", "ann@example.com", "1", "case-9", "no audio", out names);
			logger.closeLog();

			using (ZipArchive zip = new ZipArchive(new MemoryStream(zipped)))
			{
				Assert.Equal(names, zip.Entries.Select(e => e.Name));
				string all = string.Concat(zip.Entries.Select(e => new StreamReader(e.Open()).ReadToEnd()));
				Assert.Contains("connected to room", all);
				Assert.Contains("case-9", all);
			}
			Directory.Delete(dir, true);
		}

		private static void EchoServer(TcpListener listener, bool viaProxy, byte[] dataFrame)
		{
			using (TcpClient conn = listener.AcceptTcpClient())
			{
				NetworkStream raw = conn.GetStream();
				if (viaProxy)
				{
					string request = "";
					while (!request.EndsWith("\r\n\r\n"))
					{
						request += (char)raw.ReadByte();
					}
					Assert.StartsWith("CONNECT room.test:", request);
					byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
					raw.Write(ok, 0, ok.Length);
				}
				using (SslStream ssl = new SslStream(raw))
				{
					ssl.AuthenticateAsServer(SelfSigned());
					byte[] heartbeat = new byte[7];
					ssl.ReadExactly(heartbeat, 0, 7);
					// the echo arrives in two parts, the next frame right behind it
					ssl.Write(heartbeat, 0, 3);
					ssl.Flush();
					Thread.Sleep(50);
					ssl.Write(heartbeat.Skip(3).Concat(dataFrame).ToArray());
					ssl.Flush();
					try
					{
						ssl.ReadByte();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		private static X509Certificate2 SelfSigned()
		{
			using (RSA rsa = RSA.Create(2048))
			{
				CertificateRequest req = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				using (X509Certificate2 cert = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
				{
					return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
				}
			}
		}

		internal class Receiver : IMessageReceiver
		{
			private BlockingCollection<ThreadMessage> m_messages = new BlockingCollection<ThreadMessage>();

			public void PostThreadMessage(ThreadMessage tmsg)
			{
				m_messages.Add(tmsg);
			}

			public void OnThreadMessage(ThreadMessage tmsg)
			{
			}

			public ThreadMessage Next()
			{
				ThreadMessage tmsg;
				Assert.True(m_messages.TryTake(out tmsg, 10000), "no message posted");
				return tmsg;
			}
		}

		// the owner thread both stream managers post to; it also carries frames between them
		private class Loop : MyThread
		{
			public int dropPacket;

			public override void OnThreadMessage(ThreadMessage tmsg)
			{
				Side to = (Side)tmsg.NextMessage();
				ObjectMsg msg = (ObjectMsg)tmsg.NextMessage();
				switch (msg.OpCode)
				{
					case OPCode.OP_NET_BLOB:
						msg.ReadUInt32();
						if (msg.ReadInt32() == dropPacket)
						{
							dropPacket = -1;
							return;
						}
						msg.Rewind();
						to.on_OP_NET_BLOB(msg);
						to.ack();
						break;
					case OPCode.OP_NET_BLOB_ERROR:
						to.on_OP_NET_BLOB_ERROR(msg);
						to.ack();
						break;
					case OPCode.OP_ACK_BLOB:
						to.on_OP_ACK_BLOB(msg);
						break;
					case OPCode.OP_DEL_BLOB:
						to.on_OP_DEL_BLOB(msg);
						break;
				}
			}
		}

		private class Side : StreamManager
		{
			public Side peer;
			public BlockingCollection<ObjectMsg> got = new BlockingCollection<ObjectMsg>();
			private Loop m_loop;

			public Side(Loop loop, Base.Metrics.StreamManagerCounters counters) : base(loop, counters)
			{
				m_loop = loop;
			}

			public override void SendNetworkMessage(ObjectMsg msg)
			{
				msg.FinishSend();
				int len;
				byte[] bytes = msg.ToByteArray(out len);
				ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TM_NETWORK);
				tmsg.Append(peer);
				tmsg.Append(new ObjectMsg(bytes, len));
				m_loop.PostThreadMessage(tmsg);
			}

			public override void OnNetworkMessage(ObjectMsg msg)
			{
				got.Add(msg);
			}
		}
	}
}
