// Stand-in management and room server: both links on one host, TLS with a certificate from its own CA, every answer from its data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Base;

namespace RoomServer
{
	public partial class Server
	{
		public readonly object Sync = new object();
		public readonly Data data;
		public readonly string host;
		public int ManagerPort;
		public int RoomPort;
		private readonly string m_caDir;
		private readonly string m_logDir;
		private X509Certificate2 m_cert;
		private TcpListener m_managerListener;
		private TcpListener m_roomListener;
		private readonly List<Link> m_links = new List<Link>();
		private ulong m_lastId;
		private System.Threading.Timer m_minute;

		public Server(string dataFile, string caDir, string logDir, string aHost = "127.0.0.1", int managerPort = 0, int roomPort = 0)
		{
			data = Data.Load(dataFile);
			m_caDir = caDir;
			m_logDir = logDir;
			host = aHost;
			ManagerPort = managerPort;
			RoomPort = roomPort;
			m_lastId = data.MaxId();
			foreach (Room room in data.rooms)
			{
				m_rooms[room.id] = new RoomState(room);
			}
		}

		public void Start()
		{
			m_cert = Certificates.ServerCertificate(m_caDir, host);
			m_managerListener = Listen(ref ManagerPort, false);
			m_roomListener = Listen(ref RoomPort, true);
			ListenUdp();
			m_minute = new System.Threading.Timer(_ => { lock (Sync) { m_rooms.Values.ToList().ForEach(MinuteTick); } }, null, 60000, 60000);
			Print("manager on {0}:{1}, room server on {0}:{2} (TCP and UDP)", host, ManagerPort, RoomPort);
		}

		public void Stop()
		{
			m_minute.Dispose();
			m_managerListener.Stop();
			m_roomListener.Stop();
			m_udp.Close();
			List<Link> links;
			lock (Sync)
			{
				links = new List<Link>(m_links);
			}
			links.ForEach(l => l.Close());
		}

		private TcpListener Listen(ref int port, bool room)
		{
			TcpListener listener = new TcpListener(IPAddress.Parse(host), port);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient client;
					try
					{
						client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
					}
					catch (Exception)
					{
						return;
					}
					Link link = new Link(this, client, room);
					lock (Sync)
					{
						m_links.Add(link);
					}
					_ = Task.Run(() => link.Run(m_cert));
				}
			});
			return listener;
		}

		public void OnMessage(Link link, ObjectMsg msg)
		{
			try
			{
				if (link.isRoom)
				{
					OnRoomMessage(link, msg);
				}
				else
				{
					OnManagerMessage(link, msg);
				}
			}
			catch (Exception ex)
			{
				Print("{0}: message 0x{1:X4} not understood: {2}", link.name, msg.OpCode, ex.Message);
			}
		}

		public void OnClosed(Link link)
		{
			m_links.Remove(link);
			if (link.isRoom)
			{
				OnRoomClosed(link);
			}
			else
			{
				OnManagerClosed(link);
			}
		}

		public void Print(string format, params object[] args)
		{
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + string.Format(format, args));
		}

		private ulong NewId()
		{
			return ++m_lastId;
		}

		private static string NewKey(int length)
		{
			const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
			char[] key = new char[length];
			for (int i = 0; i < length; i++)
			{
				key[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
			}
			return new string(key);
		}

		/// <summary>
		/// What the portal admin and the room admin would do, typed on the server's input.
		/// </summary>
		public void Command(string line)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			lock (Sync)
			{
				if (words.Length == 3 && words[0] == "register")
				{
					RegisterDevice(words[1], uint.Parse(words[2]));
				}
				else if (words.Length == 3 && words[0] == "move")
				{
					MoveUser(ulong.Parse(words[1]), ulong.Parse(words[2]));
				}
				else if ((words.Length == 2 || words.Length == 3 && words[2] == "deny") && words[0] == "authorize")
				{
					Authorize(words[1], words.Length == 3);
				}
				else if ((words.Length == 3 || words.Length == 4) && words[0] == "ask")
				{
					Ask(ulong.Parse(words[1]), words[2], words.Length == 4 ? ulong.Parse(words[3]) : 0);
				}
				else if (words.Length == 3 && words[0] == "support")
				{
					Support(ulong.Parse(words[1]), ushort.Parse(words[2]));
				}
				else if (words.Length == 3 && words[0] == "vote")
				{
					Vote(ulong.Parse(words[1]), int.Parse(words[2]));
				}
				else if (words.Length >= 4 && words[0] == "notify")
				{
					Notify(ulong.Parse(words[1]), words[2], string.Join(" ", words.Skip(3)));
				}
				else
				{
					Print("commands: register <device key> <organisation id> | move <user id> <room id> | authorize <e-mail> [deny] | ask <user id> yesno|control|share|camera [<from user id>]"
						+ " | support <user id> <request type> | notify <user id> <headline> <message> | vote <user id> <answer number> | quit");
				}
			}
		}
	}
}
