using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Base.Content;
using RoomServer;
using Vclient;
using Xunit;

namespace MiroBex.Tests
{
	/// <summary>
	/// The client library's jobs against the stand-in server, started here on free ports.
	/// </summary>
	public class VclientTests : IClassFixture<VclientTests.ServerFixture>
	{
		public class ServerFixture : IDisposable
		{
			public readonly Server server;

			public ServerFixture()
			{
				string root = AppContext.BaseDirectory;
				while (!File.Exists(Path.Combine(root, "MiroBex.sln")))
				{
					root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
				}
				string temp = Path.Combine(Path.GetTempPath(), "mirobex-vclient-" + Guid.NewGuid().ToString("N"));
				server = new Server(Path.Combine(AppContext.BaseDirectory, "data.json"), Path.Combine(root, "stubs", "RoomServer", "ca"), Path.Combine(temp, "logs"));
				server.Start();
				Environment.SetEnvironmentVariable(ServerInfo.ManagerSetting, "localhost:" + server.ManagerPort);
				Environment.SetEnvironmentVariable("MIROBEX_SETTINGS_DIR", temp);
				BaseDevice.CreateNewInstance = () => Calls.Make<IDevice>();
			}

			public void Dispose()
			{
				server.Stop();
			}
		}

		/// <summary>
		/// Stands in for an interface the pages implement: records each call, returns defaults.
		/// </summary>
		public class Calls : DispatchProxy
		{
			private readonly List<(string name, object[] args)> m_calls = new List<(string, object[])>();

			public static T Make<T>()
			{
				return DispatchProxy.Create<T, Calls>();
			}

			public void Add(string name, params object[] args)
			{
				lock (m_calls)
				{
					m_calls.Add((name, args));
					Monitor.PulseAll(m_calls);
				}
			}

			protected override object Invoke(MethodInfo method, object[] args)
			{
				Add(method.Name, args);
				Type type = method.ReturnType;
				return type == typeof(Task) ? Task.CompletedTask : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
			}

			public object[] Wait(string name, Func<object[], bool> match = null)
			{
				DateTime end = DateTime.Now.AddSeconds(20);
				lock (m_calls)
				{
					while (true)
					{
						foreach ((string name, object[] args) call in m_calls)
						{
							if (call.name == name && (match == null || match(call.args)))
							{
								return call.args;
							}
						}
						Assert.True(DateTime.Now < end, "no " + name + "; seen: " + string.Join(" ", m_calls.Select(c => c.name)));
						Monitor.Wait(m_calls, 200);
					}
				}
			}
		}

		/// <summary>
		/// One thread with a SynchronizationContext, where the clients are made and run.
		/// </summary>
		public class Loop : SynchronizationContext
		{
			private readonly BlockingCollection<(SendOrPostCallback, object)> m_queue = new BlockingCollection<(SendOrPostCallback, object)>();

			public Loop()
			{
				Thread thread = new Thread(() =>
				{
					SetSynchronizationContext(this);
					foreach ((SendOrPostCallback callback, object state) in m_queue.GetConsumingEnumerable())
					{
						callback(state);
					}
				});
				thread.IsBackground = true;
				thread.Start();
			}

			public override void Post(SendOrPostCallback d, object state)
			{
				m_queue.Add((d, state));
			}

			public T Run<T>(Func<T> f)
			{
				TaskCompletionSource<T> done = new TaskCompletionSource<T>();
				Post(_ =>
				{
					try
					{
						done.SetResult(f());
					}
					catch (Exception ex)
					{
						done.SetException(ex);
					}
				}, null);
				return done.Task.Result;
			}

			public void Run(Action a)
			{
				Run(() => { a(); return 0; });
			}
		}

		/// <summary>
		/// A user of the client library: its manager link, events and room link.
		/// </summary>
		public class Client : IDisposable
		{
			public readonly Loop loop = new Loop();
			public readonly IVclientManagerInterface pages = Calls.Make<IVclientManagerInterface>();
			public readonly IVclientRoomInterface roomPage = Calls.Make<IVclientRoomInterface>();
			public readonly ManagerClient mc;
			public RoomClient rc;

			public Client(UserRecord user)
			{
				user.lang = "en";
				mc = loop.Run(() => new ManagerClient(user));
				mc.listener += (s, tm) => Events.Add("TM" + tm.m_opcode, tm);
				mc.SetVclientInterface(pages);
				loop.Run(() => mc.BeginConnect());
			}

			public static Client LogOn(string email, string pwd)
			{
				return new Client(new UserRecord { email = email, pwd = pwd, logonType = Util.LogonType.VROOM });
			}

			public Calls Events
			{
				get { return (Calls)(object)pages; }
			}

			public Calls Room
			{
				get { return (Calls)(object)roomPage; }
			}

			public ThreadMessage Event(int code)
			{
				return (ThreadMessage)Events.Wait("TM" + code)[0];
			}

			public void EnterRoom(ulong roomId)
			{
				loop.Run(() => mc.SendEnterRoom(0, roomId, Guid.Empty));
				ThreadMessage reply = Event(ThreadMessage.TOAST_MS_ENTER_ROOM_RESPONSE);
				rc = loop.Run(() => new RoomClient(mc.userRecord, roomPage));
				loop.Run(() => rc.BeginConnect(reply));
				Room.Wait("OnEnterRoom");
			}

			public void Dispose()
			{
				loop.Run(() =>
				{
					rc?.Dispose();
					mc.disconnectFromMgr();
				});
			}
		}

		private static bool IsUser(object[] args, ulong id)
		{
			return ((UserRecord)args[0]).userId == id;
		}

		[Fact]
		public void ConnectsAndHandshakesThenGetsClientUrls()
		{
			using (Client c = new Client(new UserRecord { automaticallyLogon = false, logonType = Util.LogonType.VROOM, email = "" }))
			{
				c.Event(ThreadMessage.TM_CONNECT);
				c.Event(ThreadMessage.TOAST_GET_CLIENT_URLS);
				Assert.Equal("https://www.example.com/terms", c.mc.clientUrls["Eula"]);
				Assert.Equal("https://www.example.com", c.mc.userRecord.baseUrl);
			}
		}

		[Fact]
		public void LogsOnByEmailAndPasswordAndRefusesAWrongPassword()
		{
			using (Client c = Client.LogOn("alice@example.com", "alice-pass"))
			{
				c.Event(ThreadMessage.TOAST_LOGONED);
				Assert.Equal(1001UL, c.mc.userRecord.userId);
				Assert.Equal("Alice Archer", c.mc.userRecord.displayName);
			}
			using (Client c = Client.LogOn("alice@example.com", "wrong"))
			{
				ThreadMessage failed = c.Event(ThreadMessage.TOAST_LOGON_FAILED);
				Assert.Equal(OpMessage.OP_PRE_AUTH_RESPONSE, (ushort)failed.NextMessage());
				Assert.Equal(ObjectMsg.OP_LOGON_BY_EMAIL_V2, (ushort)failed.NextMessage());
				Assert.Equal((ushort)ResponseCode.LogOnFailed, (ushort)failed.NextMessage());
				Assert.Equal(Guid.Empty, c.mc.userRecord.logonToken);
			}
		}

		[Fact]
		public void LogsOnByRoomKeyAsGuestAndIsLetIntoTheKeyRoom()
		{
			using (Client c = new Client(new UserRecord { Key = "GUEST5001", displayName = "Visitor", logonType = Util.LogonType.LOGONKEY }))
			{
				c.Event(ThreadMessage.TOAST_LOGONED);
				ThreadMessage reply = c.Event(ThreadMessage.TOAST_MS_ENTER_ROOM_RESPONSE);
				reply.NextMessage();
				Assert.Equal(5001UL, (ulong)reply.NextMessage());
				Assert.Equal("Visitor", c.mc.userRecord.displayName);
			}
		}

		[Fact]
		public void LogsOnByDeviceTokenAndListsTheDeviceOrganisations()
		{
			IVSettings settings = VSettings.load(false);
			settings.DeviceToken = "device-token-0001";
			try
			{
				using (Client c = new Client(new UserRecord { logonType = Util.LogonType.DEVICE_TOKEN }))
				{
					c.Event(ThreadMessage.TOAST_LOGONED);
					Assert.Equal(1004UL, c.mc.userRecord.userId);
					c.Events.Wait("OnRoomModelChanged");
					Assert.Contains(c.mc.roomModel, r => r.roomRecord.roomName == "Field Support");
					c.loop.Run(() => c.mc.SendRequestForDeviceOrganizations("", "device-token-0001"));
					c.Event(ThreadMessage.TOAST_DEVICE_ORGS_RESPONSE);
					Assert.Equal("Example Field Services", c.mc.organizations.Single().OrganizationName);
				}
			}
			finally
			{
				settings.DeviceToken = null;
			}
		}

		[Fact]
		public void ReceivesUserInfoRoomsAndContacts()
		{
			using (Client c = Client.LogOn("alice@example.com", "alice-pass"))
			{
				c.Event(ThreadMessage.TOANDFROM_GET_USER_INFO_RESP);
				Assert.Equal("Example Field Services", c.mc.userRecord.company);
				Assert.Equal(5, c.mc.MaxOwnedRoomsAllowed());
				c.Events.Wait("OnRoomModelChanged");
				Assert.Equal(new[] { "Design Review", "Field Support", "Try It Room" }, c.mc.roomModel.Select(r => r.roomRecord.roomName).OrderBy(n => n));
				Assert.Equal("Lab Bench", c.mc.offeredRooms.Single().roomName);
				Assert.Equal("Projects", c.mc.roomGroups.Single().groupName);
				c.Events.Wait("OnBuddyListChanged");
				Assert.Equal("Bob Baker", c.mc.buddyRecord.FindBuddyGroupByName("Team").buddies.Single().displayName);
				Assert.Equal(1003UL, c.mc.buddyRecord.pendingList.Single().buddyId);
			}
		}

		[Fact]
		public void EntersARoomAndGetsTheContentTreeAndAnItemsData()
		{
			using (Client c = Client.LogOn("alice@example.com", "alice-pass"))
			{
				c.Event(ThreadMessage.TOAST_LOGONED);
				c.EnterRoom(5001);
				c.Room.Wait("OnEndContentTreeReceived");
				DBItem agenda = (DBItem)c.Room.Wait("OnAddContentItem", a => ((DBItem)a[0]).name == "Agenda")[0];
				Assert.Null(c.loop.Run(() => c.rc.GetData(agenda.dataID, agenda.type)));
				DBData data = (DBData)c.Room.Wait("OnContentDataDownloaded")[0];
				Assert.Contains("Pump housing", Encoding.UTF8.GetString(data.blob, 0, data.size));
			}
		}

		[Fact]
		public void TwoUsersInARoomSeeWalkInChatAndWalkOut()
		{
			using (Client bob = Client.LogOn("bob@example.com", "bob-pass"))
			{
				bob.Events.Wait("OnRoomModelChanged");
				bob.EnterRoom(bob.mc.roomModel.Single(r => r.roomRecord.roomName.StartsWith("Design Review")).roomRecord.rid);
				using (Client alice = Client.LogOn("alice@example.com", "alice-pass"))
				{
					alice.Events.Wait("OnRoomModelChanged");
					alice.EnterRoom(alice.mc.roomModel.Single(r => r.roomRecord.roomName == "Design Review").roomRecord.rid);
					bob.Room.Wait("OnWalkIn", a => IsUser(a, 1001));
					alice.Room.Wait("OnWalkIn", a => IsUser(a, 1002));
					alice.loop.Run(() => alice.rc.SendChat(new ChatRecord("Alice Archer", "hello Bob", "", 1001, "en", DateTime.Now.ToFileTime(), ChatRecord.CHAT_TYPE.FREE_TEXT)));
					Assert.Equal("hello Bob", bob.Room.Wait("OnChatLine")[2]);
					alice.Room.Wait("OnChatLine", a => (string)a[2] == "hello Bob");
				}
				bob.Room.Wait("OnWalkOut", a => IsUser(a, 1001));
			}
		}
	}
}
