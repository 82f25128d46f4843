// Stand-in room server: room entry, walk-in/out, chat, content kept in memory, room state, relays to the others or to one user, blob streams.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Base;
using Base.Content;
using Newtonsoft.Json;
using Vclient;
using static Base.Util;

namespace RoomServer
{
	public class RoomUser
	{
		public Link link;
		public User user;
		public string name;
		public string email;
		public byte platform;
		public string version;
		public string lang;
		public string timezone;
		public byte role;
		public byte[] permissions;
		public RoomState room;
		public Blobs blobs;
		public ushort blobStream;
		public ObjectMsg codecs;
		public UdpCipher cipher = new UdpCipher();
		public System.Net.IPEndPoint udp;
		public int relayed;
		public bool relaying;
		public bool configSent;
	}

	public class RoomState
	{
		public readonly Room room;
		public readonly List<RoomUser> users = new List<RoomUser>();
		public readonly List<ObjectMsg> chat = new List<ObjectMsg>();
		public readonly List<DBItem> items = new List<DBItem>();
		public readonly List<DBSubItem> subItems = new List<DBSubItem>();
		public readonly Dictionary<Guid, DBData> data = new Dictionary<Guid, DBData>();
		public readonly Dictionary<Guid, Dictionary<string, string>> tags = new Dictionary<Guid, Dictionary<string, string>>();
		public readonly Dictionary<Guid, List<string>> keywords = new Dictionary<Guid, List<string>>();
		public readonly Dictionary<Guid, DBData> uploads = new Dictionary<Guid, DBData>();
		public readonly HashSet<ulong> hands = new HashSet<ulong>();
		public readonly Dictionary<Guid, ObjectMsg> timers = new Dictionary<Guid, ObjectMsg>();
		public readonly Dictionary<Guid, DateTime> running = new Dictionary<Guid, DateTime>();
		public readonly Dictionary<Guid, Dictionary<ulong, int>> votes = new Dictionary<Guid, Dictionary<ulong, int>>();
		public Guid current;
		public Guid survey;
		public ObjectMsg recording;
		public readonly byte[] key = RandomNumberGenerator.GetBytes(32);

		public RoomState(Room aRoom)
		{
			room = aRoom;
			foreach (ContentSeed seed in room.content)
			{
				DBItem folder = seed.folder == null ? null : items.Find(i => i.name == seed.folder && i.type == CONTENT_TYPE.eUserFolder);
				if (seed.folder != null && folder == null)
				{
					folder = new DBItem { itemID = Guid.NewGuid(), name = seed.folder, type = CONTENT_TYPE.eUserFolder, sortIdx = items.Count };
					items.Add(folder);
				}
				DBItem item = new DBItem { itemID = Guid.NewGuid(), parentID = folder?.itemID ?? Guid.Empty, dataID = Guid.NewGuid(), name = seed.name, type = seed.type, sortIdx = items.Count };
				byte[] text = seed.data != null ? Convert.FromBase64String(seed.data) : Encoding.UTF8.GetBytes(seed.text ?? "");
				items.Add(item);
				data[item.dataID] = new DBData(item.dataID, seed.type, text, text.Length);
				foreach (SubItemSeed part in seed.subItems)
				{
					byte[] blob = Convert.FromBase64String(part.blob);
					byte[] bytes = part.data == null ? new byte[0] : Convert.FromBase64String(part.data);
					DBSubItem sub = new DBSubItem(Guid.NewGuid(), item.itemID, aRoom.id, part.type, blob, blob.Length, part.data == null ? Guid.Empty : Guid.NewGuid(), bytes.Length);
					subItems.Add(sub);
					if (part.data != null)
					{
						data[sub.dataID] = new DBData(sub.dataID, CONTENT_TYPE.eBackground, bytes, bytes.Length);
					}
				}
				tags[item.itemID] = new Dictionary<string, string>(seed.tags);
				keywords[item.itemID] = new List<string> { seed.name };
			}
		}
	}

	/// <summary>
	/// The blob stream of one room link: frames from the client are put back together and handled
	/// as if they came whole; frames to the client are cut into blobs.
	/// </summary>
	public class Blobs : StreamManager
	{
		private readonly Server m_server;
		private readonly RoomUser m_user;

		public Blobs(Server server, RoomUser user)
			: base(user.link, null)
		{
			m_server = server;
			m_user = user;
		}

		public override void SendNetworkMessage(ObjectMsg msg)
		{
			m_user.link.Send(msg);
		}

		public override void OnNetworkMessage(ObjectMsg msg)
		{
			m_server.OnRoomRequest(m_user, msg, true);
		}
	}

	public partial class Server
	{
		private enum Relay { All, Others, ToFirst, ToSecond }

		// room messages whose only job is to reach everyone, the others, or the user named by the
		// first or second u64 (0 there: the others)
		private static readonly Dictionary<ushort, Relay> Relays = new Dictionary<ushort, Relay>
		{
			{ OpMessage.OP_AUDIO, Relay.Others }, { OpMessage.OP_VIDEO_STREAM, Relay.Others }, { OpMessage.OP_VIDEO, Relay.Others },
			{ OpMessage.OP_STREAM_FRAME, Relay.Others }, { OpMessage.OP_START_VIDEO, Relay.Others }, { OpMessage.OP_STOP_VIDEO, Relay.Others },
			{ OpMessage.OP_PAUSE_VIDEO, Relay.Others }, { OpMessage.OP_VIDEO_ANNOTATION, Relay.Others }, { OpMessage.OP_VIDEO_ANNOTATION_DEL, Relay.Others },
			{ OpMessage.OP_VIDEO_ANNOTATION_DEL_ALL, Relay.Others }, { OpMessage.OP_VIDEO_ZORDER, Relay.Others }, { OpMessage.OP_LASER_INPUT, Relay.Others },
			{ OpMessage.OP_CHAT_TYPING, Relay.Others }, { OpMessage.OP_MIC_ON, Relay.Others }, { OpMessage.OP_MIC_OFF, Relay.Others },
			{ OpMessage.OP_TEXT_NOTES, Relay.Others }, { OpMessage.OP_SYNC_TASK_STEP, Relay.Others }, { OpMessage.OP_OCULUS_DATA, Relay.Others },
			{ OpMessage.OP_OCULUS_DATA_MIRROR, Relay.Others }, { OpMessage.OP_VIDEO_ANALYSIS_DATA, Relay.Others },
			{ OpMessage.OP_SURVEY_SHARE, Relay.All }, { OpMessage.OP_SURVEY_DATA, Relay.All },
			{ OpMessage.OP_YES_NO_SHOW, Relay.All }, { OpMessage.OP_YES_NO_CLEAR, Relay.All }, { OpMessage.OP_LAUNCH_FOR_ALL, Relay.All },
			{ OpMessage.OP_CONTENT_POSITION, Relay.All }, { OpMessage.OP_MOVIE_POSITION, Relay.All }, { OpMessage.OP_MOVIE_STATE, Relay.All },
			{ OpMessage.OP_MOVIE_SET_VOLUME, Relay.All }, { OpMessage.OP_MOVIE_ENABLE_GREENSCREEN, Relay.All }, { OpMessage.OP_SET_SEAT_ASSIGNMENT, Relay.All },
			{ OpMessage.OP_INSERT_TABLE_HEADER, Relay.All }, { OpMessage.OP_MODIFY_TABLE_HEADER, Relay.All }, { OpMessage.OP_DELETE_TABLE_COLUMNS, Relay.All },
			{ OpMessage.OP_MODIFY_TABLE_ROW, Relay.All }, { OpMessage.OP_DELETE_TABLE_ROWS, Relay.All }, { OpMessage.OP_CLEAR_TABLE, Relay.All },
			{ OpMessage.OP_UPDATE_TABLE_CELL, Relay.All }, { OpMessage.OP_CLEAR_TABLE_CELLS, Relay.All }, { OpMessage.OP_OPEN_PROFILE_ITEM, Relay.Others },
			{ OpMessage.OP_MODIFY_PROFILE_ITEM, Relay.Others }, { OpMessage.OP_CLOSE_PROFILE_ITEM, Relay.Others },
			{ OpMessage.OP_NEED_KEY_FRAME, Relay.ToFirst }, { OpMessage.OP_P2P_ACCEPT, Relay.ToFirst },
			{ OpMessage.OP_P2P_INVITE_V2, Relay.ToSecond }, { OpMessage.OP_P2P_REJECT, Relay.ToSecond }, { OpMessage.OP_P2P_CANCEL, Relay.ToSecond },
			{ OpMessage.OP_REQUEST_REMOTE_CONTROL, Relay.ToSecond }, { OpMessage.OP_REQUEST_REMOTE_CONTROL_RESP, Relay.ToSecond },
			{ OpMessage.OP_REQUEST_SHARE_SCREEN, Relay.ToSecond }, { OpMessage.OP_REQUEST_SHARE_SCREEN_RESP, Relay.ToSecond },
			{ OpMessage.OP_VOIP_CONF_REQUEST, Relay.ToSecond }, { OpMessage.OP_VOIP_CONF_RESPONSE, Relay.ToSecond }, { OpMessage.OP_VOIP_CONF_CANCEL, Relay.ToSecond }
		};

		// relayed without a printed line: media and pointer traffic
		private static readonly HashSet<ushort> Quiet = new HashSet<ushort> { OpMessage.OP_AUDIO, OpMessage.OP_VIDEO_STREAM, OpMessage.OP_VIDEO,
			OpMessage.OP_STREAM_FRAME, OpMessage.OP_LASER_INPUT, OpMessage.OP_OCULUS_DATA, OpMessage.OP_OCULUS_DATA_MIRROR, OpMessage.OP_CHAT_TYPING };

		// media a peer link carries instead of the server
		private static readonly HashSet<ushort> Media = new HashSet<ushort> { OpMessage.OP_AUDIO, OpMessage.OP_VIDEO_STREAM, OpMessage.OP_VIDEO, OpMessage.OP_STREAM_FRAME };

		private readonly Dictionary<ulong, RoomState> m_rooms = new Dictionary<ulong, RoomState>();
		private readonly Dictionary<Link, RoomUser> m_roomUsers = new Dictionary<Link, RoomUser>();

		static Server()
		{
			for (ushort op = OpMessage.OP_AVRC_CONTROL_REQUEST; op <= OpMessage.OP_AVRC_GET_CAMERA_SNAP; op++)
			{
				Relays[op] = Relay.ToSecond;
			}
		}

		private void OnRoomMessage(Link link, ObjectMsg m)
		{
			RoomUser u;
			m_roomUsers.TryGetValue(link, out u);
			if (m.OpCode == (ushort)OP_FROM_CLIENT.ENTER_ROOM)
			{
				EnterRoom(link, m);
				return;
			}
			if (u == null)
			{
				Print("{0}: 0x{1:X4} refused, not in a room", link.name, m.OpCode);
				return;
			}
			if (!u.configSent)
			{
				SendClientConfig(u);
			}
			switch (m.OpCode)
			{
				case OpMessage.OP_NET_BLOB:
				case OpMessage.OP_NET_BLOB_ERROR:
					if (m.OpCode == OpMessage.OP_NET_BLOB_ERROR)
					{
						m.ReadUInt64();
					}
					u.blobStream = m.ReadUInt16();
					m.Rewind();
					if (m.OpCode == OpMessage.OP_NET_BLOB)
					{
						u.blobs.on_OP_NET_BLOB(m);
					}
					else
					{
						u.blobs.on_OP_NET_BLOB_ERROR(m);
					}
					u.blobs.ack();
					break;
				case OpMessage.OP_ACK_BLOB:
					u.blobs.on_OP_ACK_BLOB(m);
					break;
				case OpMessage.OP_DEL_BLOB:
					u.blobs.on_OP_DEL_BLOB(m);
					break;
				default:
					OnRoomRequest(u, m, false);
					break;
			}
		}

		public void OnRoomRequest(RoomUser u, ObjectMsg m, bool streamed)
		{
			RoomState room = u.room;
			Relay relay;
			if (Relays.TryGetValue(m.OpCode, out relay))
			{
				ulong to = 0;
				if (relay == Relay.ToFirst || relay == Relay.ToSecond)
				{
					to = m.ReadUInt64();
					to = relay == Relay.ToSecond ? m.ReadUInt64() : to;
				}
				List<RoomUser> targets = room.users.FindAll(x => relay == Relay.All || (to != 0 ? x.user.id == to : x != u));
				targets.ForEach(x => Send(x, m, streamed ? u.blobStream : (ushort)0));
				if (!Quiet.Contains(m.OpCode))
				{
					Print("room {0}: 0x{1:X4} from {2} passed to {3} user(s)", room.room.id, m.OpCode, u.user.id, targets.Count);
				}
				if (m.OpCode == OpMessage.OP_REQUEST_REMOTE_CONTROL_RESP || m.OpCode == OpMessage.OP_REQUEST_SHARE_SCREEN_RESP || m.OpCode == OpMessage.OP_AVRC_CONTROL_REQUEST_RESPONSE)
				{
					// after u64 from, u64 to (and u64 room): bool accepted
					_ = m.OpCode == OpMessage.OP_AVRC_CONTROL_REQUEST_RESPONSE ? m.ReadUInt64() : 0;
					Print("room {0}: {1} {2} the request of {3}", room.room.id, u.user.id, m.ReadBool() ? "accepts" : "declines", to);
				}
				if (Media.Contains(m.OpCode) && u.relayed++ == 0 && !u.relaying)
				{
					u.relaying = true;
					Print("room {0}: media of {1} relayed by the server", room.room.id, u.user.id);
				}
				return;
			}
			switch (m.OpCode)
			{
				case OpMessage.OP_CONTENT:
					ContentRequest(u, m);
					break;
				case OpMessage.OP_SET_CURRENT_CONTENT:
				{
					room.current = m.ReadGuid();
					byte area = m.ReadByte();
					Broadcast(room, null, OpMessage.OP_SET_CURRENT_CONTENT, r => { r.SendGuid(room.current); r.SendByte(area); });
					Print("room {0}: {1} shows item {2}", room.room.id, u.user.id, room.current);
					break;
				}
				case OpMessage.OP_CHAT_LINE:
				{
					ChatRecord chat = new ChatRecord();
					chat.recv(m);
					chat.userId = u.user.id;
					chat.displayName = u.name;
					ObjectMsg line = new ObjectMsg(OpMessage.OP_CHAT_LINE);
					chat.send(line);
					line.FinishSend();
					room.chat.Add(line);
					room.users.ForEach(x => x.link.Send(line));
					Print("room {0}: chat from {1}: {2}", room.room.id, u.user.id, chat.text);
					// a line in two contacts' 1:1 room flags the writer on the list of the one not in it
					foreach (Contact c in data.contacts.FindAll(c => c.contact == u.user.id && c.pendingChat == 0 && room.room.type == (ushort)RoomType.instantMsgRoomType
						&& room.room.members.Contains(c.owner) && !room.users.Exists(x => x.user.id == c.owner)))
					{
						c.pendingChat = 1;
						ContactsChanged(c.owner);
						Print("room {0}: {1} has a missed chat of {2}", room.room.id, c.owner, u.user.id);
					}
					break;
				}
				case OpMessage.OP_CHAT_DELETE:
					room.chat.Clear();
					Broadcast(room, null, OpMessage.OP_CHAT_DELETE, r => { });
					Print("room {0}: chat history deleted by {1}", room.room.id, u.user.id);
					break;
				case OpMessage.OP_HAND_UP:
				case OpMessage.OP_HAND_DOWN:
					if (m.OpCode == OpMessage.OP_HAND_UP)
					{
						room.hands.Add(u.user.id);
					}
					else
					{
						room.hands.Remove(u.user.id);
					}
					Broadcast(room, null, m.OpCode, r => r.SendUInt64(u.user.id));
					Print("room {0}: hand of {1} {2}", room.room.id, u.user.id, m.OpCode == OpMessage.OP_HAND_UP ? "up" : "down");
					break;
				case OpMessage.OP_HAND_DOWN_ALL:
					room.hands.Clear();
					Broadcast(room, null, m.OpCode, r => { });
					Print("room {0}: all hands down", room.room.id);
					break;
				case OpMessage.OP_USER_NAME_CHANGED:
					m.ReadUInt64();
					u.name = m.ReadString();
					Broadcast(room, null, m.OpCode, r => { r.SendUInt64(u.user.id); r.SendString(u.name); });
					Print("room {0}: {1} is now called '{2}'", room.room.id, u.user.id, u.name);
					break;
				case OpMessage.OP_YES_NO:
				{
					m.ReadGuid();
					m.ReadUInt64();
					m.ReadUInt16();
					byte state = m.ReadByte();
					Broadcast(room, null, m.OpCode, r => { r.SendGuid(Guid.Empty); r.SendUInt64(u.user.id); r.SendUInt16(0); r.SendByte(state); });
					Print("room {0}: yes/no of {1}: {2}", room.room.id, u.user.id, (YesNoState)state);
					break;
				}
				case OpMessage.OP_SURVEY_START:
				case OpMessage.OP_SURVEY_STOP:
				case OpMessage.OP_SURVEY_CLEAR:
				case OpMessage.OP_SURVEY_VOTE:
				case OpMessage.OP_SURVEY_CHANGE_VOTE:
					Survey(u, m);
					break;
				case OpMessage.OP_TIMER_START:
				case OpMessage.OP_TIMER_DATA:
				case OpMessage.OP_TIMER_STOP:
					Timer(u, m);
					break;
				case OpMessage.OP_RECORDING:
				{
					int state = m.ReadInt32();
					m.ReadUInt64();
					string title = m.ReadString();
					room.recording = new ObjectMsg(OpMessage.OP_RECORDING);
					room.recording.SendInt32(state);
					room.recording.SendUInt64(u.user.id);
					room.recording.SendString(title);
					room.recording.FinishSend();
					room.users.ForEach(x => x.link.Send(room.recording));
					Print("room {0}: recording '{1}' state {2} by {3}", room.room.id, title, state, u.user.id);
					break;
				}
				case OpMessage.OP_RECORDING_FORCE_STOP:
					room.recording = null;
					Broadcast(room, null, m.OpCode, r => r.SendUInt64(room.room.id));
					Print("room {0}: recording stopped by {1}", room.room.id, u.user.id);
					break;
				case OpMessage.OP_REC_KEEP_ALIVE:
					Print("room {0}: recording keep-alive from {1}", room.room.id, u.user.id);
					break;
				case OpMessage.OP_GET_RECORDING_URL:
				{
					m.ReadUInt64();
					m.ReadUInt64();
					Guid item = m.ReadGuid();
					Guid recording = m.ReadGuid();
					byte type = m.ReadByte();
					int custom = m.ReadInt32();
					string url = data.baseUrl + "/recordings/" + recording.ToString("N");
					Reply(u.link, OpMessage.OP_GET_RECORDING_URL_RESP, r =>
					{
						r.SendUInt64(room.room.id);
						r.SendUInt16(0);
						r.SendUInt64(u.user.id);
						r.SendGuid(item);
						r.SendGuid(recording);
						r.SendString(url);
						r.SendByte(1);
						r.SendInt32(custom);
						r.SendString(type == 1 ? "Watch the recording" : "Recording link");
						r.SendString(url);
					});
					Print("room {0}: hosted video URL {1}", room.room.id, url);
					break;
				}
				case OpMessage.OP_CODEC_INFO:
					u.codecs = m;
					SendCodecs(room);
					Print("room {0}: codecs of {1}", room.room.id, u.user.id);
					break;
				case OpMessage.OP_ROOM_USER_HEALTH:
				{
					m.ReadByte();
					byte health = m.ReadByte();
					long tick = (long)m.ReadUInt64();
					Reply(u.link, OpMessage.OP_ROOM_USER_HEALTH_RESPONSE, r => { r.SendByte(0); r.SendInt64(tick); });
					Print("room {0}: health of {1}: {2}", room.room.id, u.user.id, (RoomUserHealth)health);
					break;
				}
				case OpMessage.OP_GET_CONTACTS:
					Reply(u.link, OpMessage.OP_GET_CONTACTS_RESP, r => r.SendString(JsonConvert.SerializeObject(InviteContacts(u.user))));
					Print("room {0}: contacts to invite for {1}", room.room.id, u.user.id);
					break;
				case OpMessage.OP_GET_INVITE_ROLES_AND_OPTIONS:
				case OpMessage.OP_SEND_EMAIL_INVITE_TO_ROOM:
					Invitation(u, m);
					break;
				case OpMessage.OP_GET_IDENTIFIABLE_KEY_WORDS:
				{
					List<RoomClient.IdentifiableItem> list = room.items.Where(i => i.type != CONTENT_TYPE.eUserFolder).Select(i => new RoomClient.IdentifiableItem
						{ ItemId = i.itemID.ToString(), ItemFullName = i.name, KeywordPhrases = room.keywords.GetValueOrDefault(i.itemID) ?? new List<string>() }).ToList();
					Reply(u.link, OpMessage.OP_GET_IDENTIFIABLE_KEY_WORDS_RESP, r => r.SendString(JsonConvert.SerializeObject(list)));
					Print("room {0}: {1} identifiable items", room.room.id, list.Count);
					break;
				}
				case OpMessage.OP_UDP_REJECTED:
					u.udp = null;
					Print("room {0}: {1} has no UDP link any more", room.room.id, u.user.id);
					break;
				case OpMessage.OP_ROOM_EXIT_V2:
					Print("room {0}: {1} leaves", room.room.id, u.user.id);
					LeaveRoom(u);
					break;
				default:
					Print("room {0}: 0x{1:X4} from {2} accepted", room.room.id, m.OpCode, u.user.id);
					break;
			}
		}

		private void EnterRoom(Link link, ObjectMsg m)
		{
			string ticketId = m.ReadString();
			string name = m.ReadString();
			ulong roomId = m.ReadUInt64();
			m.ReadUInt64();
			m.ReadInt32();
			m.ReadInt32();
			m.ReadString();
			ulong userId = m.ReadUInt64();
			string email = m.ReadString();
			m.ReadGuid();
			m.ReadGuid();
			m.ReadUInt64();
			byte platform = m.ReadByte();
			string version = m.ReadString();
			string lang = m.ReadString();
			string timezone = m.ReadString();
			Ticket ticket;
			if (!m_tickets.TryGetValue(ticketId, out ticket) || ticket.room != roomId || ticket.user.id != userId || m_roomUsers.ContainsKey(link))
			{
				Reply(link, OpMessage.OP_RESPONSE, r => { r.SendUInt64(userId); r.SendUInt16(0); r.SendUInt16(OpMessage.OP_ENTER_ROOM); r.SendUInt16((ushort)ResponseCode.UserHasNoRoomAccess); });
				Print("{0}: entry to room {1} refused, no ticket from the manager", link.name, roomId);
				return;
			}
			m_tickets.Remove(ticketId);
			RoomState room = m_rooms[roomId];
			RoomUser old = room.users.Find(x => x.user.id == userId);
			if (old != null)
			{
				LeaveRoom(old);
			}
			RoomUser u = new RoomUser { link = link, user = ticket.user, name = name, email = email, platform = platform, version = version,
				lang = lang, timezone = timezone, role = ticket.role, permissions = ticket.permissions, room = room };
			u.blobs = new Blobs(this, u);
			u.cipher.Create(ticket.key);
			m_roomUsers[link] = u;
			room.users.Add(u);
			Reply(link, OpMessage.OP_ENTER_ROOM, r => { r.SendUInt64(roomId); r.SendString(room.room.name); r.SendUInt16((ushort)RoomPort); r.SendGuid(Guid.NewGuid()); r.SendString("MiroBex stand-in room server"); });
			Reply(link, OpMessage.OP_ROOM_SETTINGS, r =>
			{
				r.SendString("");
				r.SendByte(0);
				r.SendUInt64(0);
				r.SendUInt16(0);
				r.SendUInt64(room.room.contentLimit);
				r.SendGuid(room.current);
				r.SendGuid(Guid.Empty);
				r.SendUInt16(60);
			});
			Reply(link, OpMessage.OP_ES_ROOM_ADD_USER, r => WriteUsers(r, room.users));
			Broadcast(room, u, OpMessage.OP_ES_ROOM_ADD_USER, r => WriteUsers(r, new List<RoomUser> { u }));
			Reply(link, OpMessage.OP_CHAT_BULK, r =>
			{
				r.SendInt32(room.chat.Count);
				foreach (ObjectMsg line in room.chat)
				{
					int len;
					byte[] bytes = line.ToByteArray(out len);
					r.SendInt32(len);
					r.SendBytes(bytes, len);
				}
			});
			foreach (ulong hand in room.hands)
			{
				Reply(link, OpMessage.OP_HAND_UP, r => r.SendUInt64(hand));
			}
			foreach (ObjectMsg timer in room.timers.Values)
			{
				link.Send(timer);
			}
			if (room.recording != null)
			{
				link.Send(room.recording);
			}
			if (room.users.Count == 2)
			{
				// the second user may invite the first to a peer link: its address as seen here
				Reply(link, OpMessage.OP_P2P_TRY, r => r.SendString(link.remote.Address.ToString()));
			}
			Print("room {0}: {1} '{2}' walks in ({3} in the room, {4} chat lines)", roomId, userId, name, room.users.Count, room.chat.Count);
			// entering the 1:1 room clears its missed chat
			foreach (Contact c in data.contacts.FindAll(c => c.owner == userId && c.pendingChat != 0 && room.room.type == (ushort)RoomType.instantMsgRoomType && room.room.members.Contains(c.contact)))
			{
				c.pendingChat = 0;
				ContactsChanged(userId);
			}
		}

		// the portal's client settings, on the manager link, once the app has handled the enter
		// reply (its first request on the room link): the app applies them to the room, which
		// starts UDP on the room's port
		private void SendClientConfig(RoomUser u)
		{
			u.configSent = true;
			MgrSession manager = Online(u.user.id);
			if (manager != null)
			{
				Reply(manager.link, ObjectMsg.OP_CLIENT_CONFIG_SETTINGS, r =>
				{
					r.SendUInt64(u.user.id);
					r.SendUInt16((ushort)data.clientConfig.Count);
					foreach (KeyValuePair<string, string> setting in data.clientConfig)
					{
						r.SendString(setting.Key);
						r.SendString(setting.Value);
					}
				});
			}
		}

		private void WriteUsers(ObjectMsg r, List<RoomUser> users)
		{
			r.SendInt32(users.Count);
			foreach (RoomUser x in users)
			{
				r.SendUInt64(x.user.id);
				r.SendString(x.name);
				r.SendString(x.email);
				r.SendUInt64(x.user.id);
				r.SendByte(x.platform);
				r.SendString(x.version);
				r.SendString(x.lang);
				r.SendString(x.timezone);
				r.SendByte(x.role);
				r.SendByte((byte)x.permissions.Length);
				r.SendBytes(x.permissions, x.permissions.Length);
			}
		}

		private void LeaveRoom(RoomUser u)
		{
			RoomState room = u.room;
			if (!room.users.Remove(u))
			{
				return;
			}
			m_roomUsers.Remove(u.link);
			u.blobs.Dispose();
			room.hands.Remove(u.user.id);
			Broadcast(room, null, OpMessage.OP_ROOM_DEL_USER, r => r.SendUInt64(u.user.id));
			SendCodecs(room);
			foreach ((ulong, ulong) invite in m_invites.Where(i => i.Value == u.user.id && i.Key.Item2 == room.room.id).Select(i => i.Key).ToList())
			{
				m_invites.Remove(invite);
				MgrSession invitee = Online(invite.Item1);
				if (invitee != null)
				{
					Reply(invitee.link, ObjectMsg.OP_CANCEL_DRAG_INTO_ROOM, r => { r.SendGuid(Guid.Empty); r.SendUInt64(invite.Item1); r.SendUInt16(0); r.SendUInt64(u.user.id); r.SendUInt64(room.room.id); });
					Print("room {0}: invite of {1} cancelled, the inviter left", room.room.id, invite.Item1);
				}
			}
			Print("room {0}: {1} walks out ({2} in the room)", room.room.id, u.user.id, room.users.Count);
		}

		private void OnRoomClosed(Link link)
		{
			RoomUser u;
			if (m_roomUsers.TryGetValue(link, out u))
			{
				LeaveRoom(u);
			}
			Print("{0}: closed", link.name);
		}

		// u32 n, n x the body of each user's OP_CODEC_INFO
		private void SendCodecs(RoomState room)
		{
			List<RoomUser> known = room.users.FindAll(x => x.codecs != null);
			if (known.Count == 0)
			{
				return;
			}
			Broadcast(room, null, OpMessage.OP_CODEC_INFO_LIST, r =>
			{
				r.SendUInt32((uint)known.Count);
				foreach (RoomUser x in known)
				{
					x.codecs.Rewind();
					r.SendBytes(x.codecs, x.codecs.RemainingMessageSize);
				}
			});
		}

		private void Survey(RoomUser u, ObjectMsg m)
		{
			RoomState room = u.room;
			m.ReadGuid();
			m.ReadUInt64();
			m.ReadUInt16();
			Guid survey = m.ReadGuid();
			if (m.OpCode == OpMessage.OP_SURVEY_VOTE || m.OpCode == OpMessage.OP_SURVEY_CHANGE_VOTE)
			{
				Vote(room, u.user.id, survey, m.ReadInt32());
				return;
			}
			room.votes.Remove(survey);
			// the survey running, which the vote command votes in
			room.survey = m.OpCode == OpMessage.OP_SURVEY_START ? survey : room.survey == survey ? Guid.Empty : room.survey;
			m.Rewind();
			Broadcast(room, null, m);
			Print("room {0}: survey {1} {2}", room.room.id, survey, m.OpCode == OpMessage.OP_SURVEY_START ? "started" : m.OpCode == OpMessage.OP_SURVEY_STOP ? "stopped" : "cleared");
		}

		// a user's answer (0: the first); everyone gets the counts of each answer
		private void Vote(RoomState room, ulong userId, Guid survey, int answer)
		{
			if (!room.votes.ContainsKey(survey))
			{
				room.votes[survey] = new Dictionary<ulong, int>();
			}
			room.votes[survey][userId] = answer;
			Dictionary<ulong, int> votes = room.votes[survey];
			Broadcast(room, null, OpMessage.OP_SURVEY_RESULTS, r =>
			{
				r.SendGuid(survey);
				r.SendInt32(room.users.Count);
				r.SendInt32(votes.Count);
				for (int i = 0; i < 10; i++)
				{
					r.SendInt32(votes.Values.Count(v => v == i));
				}
			});
			Print("room {0}: {1} votes answer {2} in survey {3}", room.room.id, userId, answer + 1, survey);
		}

		// start and data: Guid, byte area, string name, string time, u32 max seconds, bool count up;
		// stop: Guid, bool remove. Everyone gets the timer's state (OP_TIMER_STATE as the room page
		// reads it: Guid, area, name, time, max seconds, minutes left (counting down) or run
		// (counting up), count up, running, closed), and each minute while it runs (MinuteTick);
		// later arrivals get the timers still open.
		private void Timer(RoomUser u, ObjectMsg m)
		{
			RoomState room = u.room;
			Guid id = m.ReadGuid();
			ObjectMsg last;
			room.timers.TryGetValue(id, out last);
			ObjectMsg state = new ObjectMsg(OpMessage.OP_TIMER_STATE);
			state.SendGuid(id);
			bool closed = false;
			if (m.OpCode == OpMessage.OP_TIMER_STOP)
			{
				closed = m.ReadBool();
				if (last != null)
				{
					last.Rewind();
					last.ReadGuid();
					state.SendByte(last.ReadByte());
					state.SendString(last.ReadString());
					state.SendString(last.ReadString());
					state.SendUInt32(last.ReadUInt32());
					state.SendUInt32(last.ReadUInt32());
					state.SendBool(last.ReadBool());
				}
				else
				{
					state.SendByte(0);
					state.SendString("");
					state.SendString("");
					state.SendUInt32(0);
					state.SendUInt32(0);
					state.SendBool(false);
				}
				state.SendBool(false);
			}
			else
			{
				state.SendByte(m.ReadByte());
				state.SendString(m.ReadString());
				state.SendString(m.ReadString());
				uint max = m.ReadUInt32();
				bool countUp = m.ReadBool();
				state.SendUInt32(max);
				state.SendUInt32(countUp ? 0 : (max + 59) / 60);
				state.SendBool(countUp);
				state.SendBool(m.OpCode == OpMessage.OP_TIMER_START);
			}
			state.SendBool(closed);
			state.FinishSend();
			room.timers.Remove(id);
			room.running.Remove(id);
			if (!closed)
			{
				room.timers[id] = state;
			}
			if (m.OpCode == OpMessage.OP_TIMER_START)
			{
				room.running[id] = DateTime.Now;
			}
			room.users.ForEach(x => x.link.Send(state));
			Print("room {0}: timer {1} {2} by {3}", room.room.id, id, m.OpCode == OpMessage.OP_TIMER_STOP ? closed ? "closed" : "stopped" : "set", u.user.id);
		}

		// each minute: a running timer's state again; at its maximum it stops. And the users whose
		// media was relayed and no longer is (a peer link carries it)
		private void MinuteTick(RoomState room)
		{
			foreach (KeyValuePair<Guid, DateTime> run in room.running.ToList())
			{
				ObjectMsg last = room.timers[run.Key];
				last.Rewind();
				ObjectMsg state = new ObjectMsg(OpMessage.OP_TIMER_STATE);
				state.SendGuid(last.ReadGuid());
				state.SendByte(last.ReadByte());
				state.SendString(last.ReadString());
				state.SendString(last.ReadString());
				uint max = last.ReadUInt32();
				last.ReadUInt32();
				bool countUp = last.ReadBool();
				uint elapsed = (uint)(DateTime.Now - run.Value).TotalSeconds;
				uint left = max > elapsed ? max - elapsed : 0;
				bool running = left > 0 || (countUp && max == 0);
				uint minutes = countUp ? (max == 0 ? elapsed : max - left) / 60 : (left + 59) / 60;
				state.SendUInt32(max);
				state.SendUInt32(minutes);
				state.SendBool(countUp);
				state.SendBool(running);
				state.SendBool(false);
				state.FinishSend();
				room.timers[run.Key] = state;
				if (!running)
				{
					room.running.Remove(run.Key);
				}
				room.users.ForEach(x => x.link.Send(state));
				Print("room {0}: timer {1} at {2} minute(s){3}", room.room.id, run.Key, minutes, running ? "" : ", stopped");
			}
			foreach (RoomUser x in room.users)
			{
				if (x.relaying && x.relayed == 0)
				{
					x.relaying = false;
					Print("room {0}: media of {1} no longer relayed by the server", room.room.id, x.user.id);
				}
				x.relayed = 0;
			}
		}

		// u64 roomId, u64 userId, u64 inviteeUserId, string email, string phone, string roleId, [string roomKey]
		private void Invitation(RoomUser u, ObjectMsg m)
		{
			m.ReadUInt64();
			m.ReadUInt64();
			ulong inviteeId = m.ReadUInt64();
			string email = m.ReadString();
			m.ReadString();
			m.ReadString();
			User invitee = inviteeId != 0 ? data.FindUser(inviteeId) : data.users.Find(x => !x.guest && string.Equals(x.email, email, StringComparison.OrdinalIgnoreCase));
			if (m.OpCode == OpMessage.OP_SEND_EMAIL_INVITE_TO_ROOM)
			{
				Print("room {0}: invitation e-mail to {1} with key {2}", u.room.room.id, invitee?.email ?? email, m.ReadString());
				return;
			}
			MgrSession online = invitee == null ? null : Online(invitee.id);
			InviteeRolesOptions options = new InviteeRolesOptions { InviteeUserId = invitee?.id ?? 0, InviteeEmail = invitee?.email ?? email,
				InviteeDescription = invitee?.DisplayName ?? email, InviteeMyRoomStatus = online != null ? online.mode : UserMode.OfflineMode };
			foreach (MeetingRoleType role in new[] { MeetingRoleType.CollaboratorMeetingRole, MeetingRoleType.ParticipantMeetingRole })
			{
				RoomKey key = data.roomKeys.Find(k => k.room == u.room.room.id && k.role == (byte)role && k.type == (byte)RoomKeyType.KT_PERSISTENT)
					?? NewRoomKey(u.room.room.id, RoomKeyType.KT_PERSISTENT, role, "invitations", 0);
				InviteRole option = new InviteRole { Id = ((int)role).ToString(), Name = role == MeetingRoleType.ParticipantMeetingRole ? "Participant" : "Collaborator", InviteKey = key.key };
				option.Options.Add(new InviteOptionDetails { Type = InviteOptionDetails.InviteType.EMAIL });
				// an offline invitee with a push token gets the in-app invitation pushed
				if (online != null || (invitee != null && m_pushTokens.ContainsKey(invitee.id)))
				{
					option.Options.Add(new InviteOptionDetails { Type = InviteOptionDetails.InviteType.MYROOM_POPUP });
				}
				options.InviteRolesOptions.Add(option);
			}
			Reply(u.link, OpMessage.OP_GET_INVITE_ROLES_AND_OPTIONS_RESP, r => r.SendString(JsonConvert.SerializeObject(options)));
			Print("room {0}: invite roles for {1}", u.room.room.id, options.InviteeEmail);
		}

		private InviteContactsGroup InviteContacts(User me)
		{
			InviteContactsGroup root = new InviteContactsGroup { Type = "Root", Name = "Contacts", Contacts = new List<InviteContactModel>(), ChildGroups = new List<InviteContactsGroup>() };
			foreach (ContactGroup g in data.contactGroups.FindAll(g => g.owner == me.id))
			{
				root.ChildGroups.Add(new InviteContactsGroup { Type = "Group", Name = g.name, ChildGroups = new List<InviteContactsGroup>(),
					Contacts = data.contacts.FindAll(c => c.owner == me.id && c.group == g.id && c.pending == 0).Select(c => data.FindUser(c.contact))
						.Select(x => new InviteContactModel { Name = x.DisplayName, Email = x.email, Phone = x.phone, ContactId = x.id, RoleId = "" }).ToList() });
			}
			return root;
		}

		private void Send(RoomUser to, ObjectMsg m, ushort stream)
		{
			if (stream != 0)
			{
				to.blobs.AddMessage(stream, m);
			}
			else if (to.udp != null && m.OpCode == OpMessage.OP_AUDIO)
			{
				int len;
				byte[] bytes = m.ToByteArray(out len);
				ObjectMsg datagram = new ObjectMsg(m.OpCode);
				datagram.SendBytes(bytes, ObjectMsg.HeaderLength, len - ObjectMsg.HeaderLength);
				SendUdp(to, datagram);
			}
			else
			{
				to.link.Send(m);
			}
		}

		private void Broadcast(RoomState room, RoomUser except, ushort op, Action<ObjectMsg> body)
		{
			ObjectMsg msg = new ObjectMsg(op);
			body(msg);
			msg.FinishSend();
			Broadcast(room, except, msg);
		}

		private void Broadcast(RoomState room, RoomUser except, ObjectMsg msg)
		{
			room.users.FindAll(x => x != except).ForEach(x => x.link.Send(msg));
		}
	}
}
