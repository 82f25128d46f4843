// Stand-in management server: handshake, logons, device registration, user, rooms, contacts, notifications, room entry and invites.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Vclient;
using static Base.Util;

namespace RoomServer
{
	public class MgrSession
	{
		public Link link;
		public Guid cid;
		public Guid token;
		public User user;
		public List<string> keys = new List<string>();
		public PresenceState presence = PresenceState.OfflineState;
		public UserMode mode = UserMode.OfflineMode;
		public string presenceText = "";
		// a device in several organisations was given their list on this link
		public bool orgsListed;
	}

	// a room entry the manager granted: the room server admits the holder of the ticket
	public class Ticket
	{
		public User user;
		public ulong room;
		public byte role;
		public byte[] permissions;
		public byte[] key;
	}

	public class PendingRegistration
	{
		public Link link;
		public Guid cid;
		public string deviceId;
		public string name;
		public string via;
	}

	// a single sign-on waiting for the portal: auth is set once the user has signed in there
	public class PortalLogon
	{
		public Link link;
		public Guid cid;
		public User user;
		public string auth;
	}

	public partial class Server
	{
		private readonly Dictionary<Link, MgrSession> m_sessions = new Dictionary<Link, MgrSession>();
		private readonly Dictionary<string, Ticket> m_tickets = new Dictionary<string, Ticket>();
		private readonly Dictionary<string, PendingRegistration> m_registrations = new Dictionary<string, PendingRegistration>();
		private readonly Dictionary<string, PortalLogon> m_portalLogons = new Dictionary<string, PortalLogon>();
		// (user, room) -> who invited or moved the user there
		private readonly Dictionary<(ulong, ulong), ulong> m_invites = new Dictionary<(ulong, ulong), ulong>();
		private readonly HashSet<(ulong, ulong)> m_moves = new HashSet<(ulong, ulong)>();
		// user -> the push token the user's app registered
		private readonly Dictionary<ulong, string> m_pushTokens = new Dictionary<ulong, string>();

		private static readonly RoomPermissions[] ParticipantDenied = { RoomPermissions.RPdeleteContent, RoomPermissions.RPdeleteRoom,
			RoomPermissions.RPeditRoom, RoomPermissions.RPmanageUserAccess, RoomPermissions.RPpromoteDemoteUsers,
			RoomPermissions.RPejectOtherUsers, RoomPermissions.RPallowDisallowOtherUsersRoomSettings, RoomPermissions.RPallowMoveOthers };

		private void OnManagerMessage(Link link, ObjectMsg m)
		{
			MgrSession s;
			if (!m_sessions.TryGetValue(link, out s))
			{
				s = new MgrSession { link = link };
				m_sessions[link] = s;
			}
			switch (m.OpCode)
			{
				case ObjectMsg.OP_HANDSHAKE:
					s.cid = m.ReadGuid();
					Reply(link, ObjectMsg.OP_HANDSHAKE_RESP, r => { r.SendGuid(s.cid); r.SendUInt16(m.ReadUInt16()); r.SendUInt16(0); r.SendString(data.baseUrl); });
					Print("{0}: handshake", link.name);
					return;
				case ObjectMsg.OP_CHANGE_PRESENCE:
					m.ReadUInt64();
					SetPresence(s, (PresenceState)m.ReadByte(), (UserMode)m.ReadByte(), m.ReadString());
					return;
				case ObjectMsg.OP_SHUTDOWN_CLIENT:
					Print("{0}: client shuts down", link.name);
					return;
				case ObjectMsg.OP_FEDERATED_ID_LOGON_FAILED:
				{
					m.ReadGuid();
					string email = m.ReadString();
					m.ReadDateTime();
					short result = m.ReadInt16();
					Print("{0}: portal logon of {1} failed: {2}", link.name, email, (ResponseCode)result);
					return;
				}
				case ObjectMsg.OP_SELF_UPLOAD_METRICS:
					Print("{0}: 0x{1:X4} accepted", link.name, m.OpCode);
					return;
				case ObjectMsg.OP_SUPPORT_AGENT_CLIENT_RESPONSE:
				{
					// string instance, string token, u64 user, u64 room, u16 yes/no, u16 sequence
					string instance = m.ReadString();
					m.ReadString();
					ulong user = m.ReadUInt64();
					m.ReadUInt64();
					Print("{0}: support request {1}: user {2} answers {3}", link.name, instance, user, m.ReadUInt16() == 1 ? "yes" : "no");
					return;
				}
			}
			if (PreAuthRequest(link, s, m))
			{
				return;
			}
			Guid token = m.ReadGuid();
			ulong uid = m.ReadUInt64();
			ushort seq = m.ReadUInt16();
			if (s.user == null || token != s.token || uid != s.user.id)
			{
				Response(link, uid, seq, m.OpCode, ResponseCode.NotAuthenticated);
				Print("{0}: 0x{1:X4} refused, not logged on", link.name, m.OpCode);
				return;
			}
			UserRequest(link, s, m, seq);
		}

		// requests made before logon: Guid clientInstanceId, u16 sequence, ...
		private bool PreAuthRequest(Link link, MgrSession s, ObjectMsg m)
		{
			ushort op = m.OpCode;
			if (op != ObjectMsg.OP_GET_CLIENT_URLS && op != ObjectMsg.OP_LOGON_BY_EMAIL_V2 && op != ObjectMsg.OP_LOGON_BY_KEY
				&& op != ObjectMsg.OP_DEVICE_SIGN_ON && op != ObjectMsg.OP_GetPreAuthenticatedOptions && op != ObjectMsg.OP_REQUEST_FOR_DEVICE_KEY
				&& op != ObjectMsg.OP_COMPLETE_DEVICE_REGISTRATION && op != ObjectMsg.OP_GetTryItRoomRequest && op != ObjectMsg.OP_RESET_PASSWORD
				&& op != ObjectMsg.OP_REQUEST_FOR_DEV_ORGS && op != ObjectMsg.OP_COMPLETE_ADDL_DEVICE_REG_PREAUTH && op != ObjectMsg.OP_UPLOAD_CAB_LOGONFIRST_V2
				&& op != ObjectMsg.OP_GET_ACCT_LOGON_INFO && op != ObjectMsg.OP_TRACK_NEW_DEVICE && op != ObjectMsg.OP_RESEND_EMAIL_VALIDATION
				&& op != ObjectMsg.OP_SETUP_PORTAL_LOGON && op != ObjectMsg.OP_COMPLETE_SERVER_SIDE_LOGON)
			{
				return false;
			}
			Guid cid = m.ReadGuid();
			ushort seq = m.ReadUInt16();
			switch (op)
			{
				case ObjectMsg.OP_GET_CLIENT_URLS:
					Reply(link, ObjectMsg.OP_GET_CLIENT_URLS_RESPONSE, r =>
					{
						r.SendGuid(cid);
						r.SendUInt16(seq);
						r.SendUInt16((ushort)data.clientUrls.Count);
						foreach (KeyValuePair<string, string> url in data.clientUrls)
						{
							r.SendString(url.Key);
							r.SendString(url.Value);
						}
					});
					Print("{0}: client URLs ({1})", link.name, data.clientUrls.Count);
					break;
				case ObjectMsg.OP_LOGON_BY_EMAIL_V2:
				{
					string email = m.ReadString();
					string pwd = m.ReadString();
					User user = data.users.Find(u => !u.guest && string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));
					if (user == null || user.password.Length == 0 || user.password != pwd)
					{
						PreAuth(link, cid, seq, op, ResponseCode.LogOnFailed);
						Print("{0}: logon {1} refused, wrong e-mail or password", link.name, email);
						break;
					}
					LogonOk(s, cid, seq, user, "e-mail " + email);
					break;
				}
				case ObjectMsg.OP_LOGON_BY_KEY:
				{
					string key = m.ReadString();
					string name = m.ReadString();
					RoomKey roomKey = data.FindKey(key);
					if (roomKey == null)
					{
						PreAuth(link, cid, seq, op, ResponseCode.KeyInvalid);
						Print("{0}: logon with key {1} refused, no such key", link.name, key);
						break;
					}
					User guest = new User { id = NewId(), first = string.IsNullOrWhiteSpace(name) ? "Guest" : name, guest = true };
					data.users.Add(guest);
					LogonOk(s, cid, seq, guest, "room key " + key + " as guest", roomKey.key);
					break;
				}
				case ObjectMsg.OP_DEVICE_SIGN_ON:
				{
					m.ReadString();
					m.ReadByte();
					m.ReadByte();
					m.ReadByte();
					m.ReadString();
					string deviceToken = m.ReadString();
					Device device = data.devices.Find(d => d.token == deviceToken && !d.pending);
					if (device == null)
					{
						PreAuth(link, cid, seq, op, ResponseCode.DeviceNotRegistered);
						Print("{0}: device logon refused, unknown token", link.name);
						break;
					}
					// a device in more than one organisation is first given their list; the one chosen logs on with its own token
					List<Device> orgs = DeviceOrgs(device);
					if (!s.orgsListed && orgs.Count(d => !d.pending) > 1)
					{
						SendOrganizations(s, cid, seq, orgs);
						break;
					}
					LogonOk(s, cid, seq, data.FindUser(device.user), "device " + device.name);
					break;
				}
				case ObjectMsg.OP_GetPreAuthenticatedOptions:
				{
					Room tryIt = data.FindRoom(data.tryItRoom);
					Reply(link, ObjectMsg.OP_GetPreAuthenticatedOptionsResponse, r =>
					{
						r.SendGuid(cid);
						r.SendUInt16(seq);
						r.SendByte((byte)(tryIt != null ? 1 : 0));
						if (tryIt != null)
						{
							r.SendByte(1);
							r.SendString(tryIt.name);
						}
					});
					Print("{0}: pre-logon options (try-it {1})", link.name, tryIt != null ? "yes" : "no");
					break;
				}
				case ObjectMsg.OP_REQUEST_FOR_DEVICE_KEY:
				{
					m.ReadUInt16();
					string name = (m.ReadString() + " " + m.ReadString()).Trim();
					name = name.Length > 0 ? name : "Device";
					string key = NewKey(8);
					m_registrations[key] = new PendingRegistration { link = link, cid = cid, deviceId = m.ReadString(), name = name };
					Reply(link, ObjectMsg.OP_DEVICE_REGKEY_CREATED, r => { r.SendGuid(cid); r.SendUInt16(seq); r.SendString(key); r.SendDateTime(DateTime.Now.AddDays(1)); });
					Print("{0}: registration key {1} for device '{2}'; type: register {1} <organisation id>", link.name, key, name);
					break;
				}
				case ObjectMsg.OP_COMPLETE_DEVICE_REGISTRATION:
				{
					m.ReadString();
					m.ReadString();
					m.ReadString();
					string deviceToken = m.ReadString();
					bool accept = m.ReadByte() != 0;
					Device device = data.devices.Find(d => d.token == deviceToken && d.pending);
					if (device != null && !accept)
					{
						data.devices.Remove(device);
					}
					if (device != null && accept)
					{
						device.pending = false;
					}
					PreAuth(link, cid, seq, op, device != null && accept ? ResponseCode.Success : ResponseCode.DeviceNotRegistered);
					Print("{0}: device registration {1}", link.name, device == null ? "unknown" : accept ? "accepted" : "declined");
					break;
				}
				case ObjectMsg.OP_GetTryItRoomRequest:
				{
					Room tryIt = data.FindRoom(data.tryItRoom);
					RoomKey key = tryIt == null ? null : NewRoomKey(tryIt.id, RoomKeyType.KT_QUICK, MeetingRoleType.ParticipantMeetingRole, "try it", 60);
					Reply(link, ObjectMsg.OP_GetTryItRoomRequestResponse, r => { r.SendGuid(cid); r.SendUInt16(seq); r.SendString(key?.key ?? ""); r.SendString("Trial user"); });
					Print("{0}: try-it room key {1}", link.name, key?.key ?? "(none)");
					break;
				}
				case ObjectMsg.OP_RESET_PASSWORD:
				{
					string email = m.ReadString();
					User user = data.users.Find(u => !u.guest && string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));
					if (user != null)
					{
						user.password = NewKey(10);
					}
					PreAuth(link, cid, seq, op, user != null ? ResponseCode.Success : ResponseCode.UserNotFound);
					Print("{0}: reset password of {1}: {2}", link.name, email, user != null ? "new password " + user.password : "no such user");
					break;
				}
				case ObjectMsg.OP_REQUEST_FOR_DEV_ORGS:
				{
					m.ReadString();
					string selfToken = m.ReadString();
					SendOrganizations(s, cid, seq, DeviceOrgs(data.devices.Find(d => d.token == selfToken)));
					break;
				}
				case ObjectMsg.OP_COMPLETE_ADDL_DEVICE_REG_PREAUTH:
					CompleteAdditionalRegistration(m);
					PreAuth(link, cid, seq, op, ResponseCode.Success);
					break;
				case ObjectMsg.OP_UPLOAD_CAB_LOGONFIRST_V2:
					SaveLog(m, cid.ToString("N"));
					Reply(link, op, r => { });
					break;
				case ObjectMsg.OP_GET_ACCT_LOGON_INFO:
				{
					string email = m.ReadString();
					User user = data.users.Find(u => !u.guest && string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));
					AuthenticationStrategy how = user == null ? AuthenticationStrategy.NotFound : user.sso ? AuthenticationStrategy.ServerSide : AuthenticationStrategy.AskForPassword;
					Reply(link, ObjectMsg.OP_GET_ACCT_LOGON_INFO_RESP, r =>
					{
						r.SendGuid(cid);
						r.SendUInt16(seq);
						r.SendString(email);
						r.SendByte((byte)how);
						r.SendString("");
					});
					Print("{0}: how {1} logs on: {2}", link.name, email, user == null ? "no account" : user.sso ? "on the portal" : "password");
					break;
				}
				// answered as the log-in page reads it: e-mail, logon key, portal URL
				case ObjectMsg.OP_SETUP_PORTAL_LOGON:
				{
					string email = m.ReadString();
					User user = data.users.Find(u => u.sso && string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));
					string key = NewKey(16);
					string url = user == null ? "" : data.baseUrl + "/sso/" + key;
					if (user != null)
					{
						m_portalLogons[key] = new PortalLogon { link = link, cid = cid, user = user };
					}
					Reply(link, ObjectMsg.OP_SETUP_PORTAL_LOGON_RESP, r => { r.SendGuid(cid); r.SendUInt16(seq); r.SendString(email); r.SendString(key); r.SendString(url); });
					Print("{0}: portal logon of {1}: {2}", link.name, email, user == null ? "not a portal user" : url + "; once signed in there, type: authorize " + email);
					break;
				}
				case ObjectMsg.OP_COMPLETE_SERVER_SIDE_LOGON:
				{
					string key = m.ReadString();
					string auth = m.ReadString();
					PortalLogon p;
					if (!m_portalLogons.TryGetValue(key, out p) || p.auth == null || p.auth != auth)
					{
						PreAuth(link, cid, seq, op, ResponseCode.LogOnFailed);
						Print("{0}: portal logon refused, not authorised", link.name);
						break;
					}
					m_portalLogons.Remove(key);
					LogonOk(s, cid, seq, p.user, "portal " + p.user.email);
					break;
				}
				default:
					Print("{0}: 0x{1:X4} accepted", link.name, op);
					break;
			}
			return true;
		}

		// a log-on starts with only the room keys it logged on with, whoever used the link before
		private void LogonOk(MgrSession s, Guid cid, ushort seq, User user, string how, params string[] keys)
		{
			s.user = user;
			s.keys = new List<string>(keys);
			s.token = Guid.NewGuid();
			Reply(s.link, ObjectMsg.OP_LOGON_SUCCESS, r =>
			{
				r.SendGuid(cid);
				r.SendUInt16(seq);
				r.SendGuid(s.token);
				r.SendUInt64(user.id);
				r.SendString(user.DisplayName);
				r.SendString(user.email);
				r.SendUInt64(0);
			});
			Print("{0}: logon by {1}: user {2} '{3}'", s.link.name, how, user.id, user.DisplayName);
			SetPresence(s, PresenceState.PresentState, UserMode.AvailableMode, "");
		}

		// requests after logon; logon token, user id and sequence are read
		private void UserRequest(Link link, MgrSession s, ObjectMsg m, ushort seq)
		{
			User me = s.user;
			switch (m.OpCode)
			{
				case ObjectMsg.OP_GET_USER_INFO_V2:
					Reply(link, ObjectMsg.OP_GET_USER_INFO_RESP, r =>
					{
						r.SendUInt64(me.id);
						r.SendUInt16(seq);
						r.SendUInt64(me.id);
						r.SendString(me.first);
						r.SendString(me.last);
						r.SendString(me.DisplayName);
						r.SendString(me.lang);
						r.SendString(me.phone);
						r.SendString(me.country);
						r.SendString(me.email);
						r.SendString(me.company);
						r.SendUInt64(0);
						r.SendByte(0);
						r.SendByte(1);
						r.SendInt32((int)UserSetting.Id.USmaxOwnedRooms);
						r.SendByte((byte)MsgDataTypes.MsgDataTypeInt32);
						r.SendInt32(me.maxOwnedRooms);
					});
					Print("{0}: user info of {1}", link.name, me.id);
					break;
				case ObjectMsg.OP_GET_PRESENCE_INFO_V2:
					SendContacts(s, seq);
					break;
				case ObjectMsg.OP_PROFILE_IMAGE:
				{
					m.ReadByte();
					uint count = m.ReadUInt32();
					for (uint i = 0; i < count; i++)
					{
						ulong id = m.ReadUInt64();
						Reply(link, ObjectMsg.OP_PROFILE_IMAGE_RESP, r => { r.SendUInt64(me.id); r.SendUInt16(seq); r.SendUInt64(id); r.SendUInt64(0); });
					}
					Print("{0}: profile images of {1} users (none stored)", link.name, count);
					break;
				}
				case ObjectMsg.OP_GET_USER_ROOM_AND_KEY_LIST:
					SendRooms(s, seq);
					break;
				case ObjectMsg.OP_FETCH_USER_NOTIFY_INFO:
				{
					List<Notification> list = data.notifications.FindAll(n => n.user == me.id);
					Reply(link, ObjectMsg.OP_FETCH_USER_NOTIFY_INFO_RESP, r =>
					{
						r.SendUInt64(me.id);
						r.SendUInt16(seq);
						r.SendUInt16((ushort)list.Count);
						foreach (Notification n in list)
						{
							r.SendUInt64(n.id);
							r.SendByte((byte)(n.expires ? 1 : 0));
							r.SendString(n.url);
							r.SendString(n.headline);
							r.SendString(n.message);
						}
						r.SendUInt16(0);
					});
					Print("{0}: notifications of {1} ({2})", link.name, me.id, list.Count);
					break;
				}
				case ObjectMsg.OP_ACK_USER_NOTIFY_V2:
				{
					ulong id = m.ReadUInt64();
					int removed = data.notifications.RemoveAll(n => n.id == id && n.user == me.id);
					Print("{0}: notification {1} acknowledged{2}", link.name, id, removed > 0 ? "" : " (unknown)");
					break;
				}
				case ObjectMsg.OP_GET_URL_FOR_LONG_ITEM:
				{
					ushort type = m.ReadUInt16();
					ulong item = m.ReadUInt64();
					string url;
					data.clientUrls.TryGetValue(((UrlType)type).ToString(), out url);
					Reply(link, ObjectMsg.OP_URL_FOR_LONG_ITEM, r => { r.SendUInt64(me.id); r.SendUInt16(seq); r.SendUInt16(type); r.SendUInt64(item); r.SendString(url ?? ""); });
					Print("{0}: URL of {1}: {2}", link.name, (UrlType)type, url ?? "(none in clientUrls)");
					break;
				}
				case ObjectMsg.OP_REGISTER_PUSH_NOTIFICATIONS:
					m.ReadUInt16();
					m_pushTokens[me.id] = m.ReadString();
					Response(link, me.id, seq, m.OpCode, ResponseCode.Success);
					Print("{0}: push notifications registered for {1}: token {2}", link.name, me.id, m_pushTokens[me.id]);
					break;
				case ObjectMsg.OP_CREATE_ROOM_KEYS:
				{
					Room room = data.FindRoom(m.ReadUInt64());
					RoomKeyType type = (RoomKeyType)m.ReadByte();
					m.ReadString();
					ushort minutes = m.ReadUInt16();
					if (room == null || RoomStatus(me, room) < 0)
					{
						Response(link, me.id, seq, m.OpCode, room == null ? ResponseCode.RoomNotFound : ResponseCode.UserHasNoRoomAccess);
						Print("{0}: room key refused", link.name);
						break;
					}
					if (type == RoomKeyType.KT_QUICK || type == RoomKeyType.KT_DAY)
					{
						data.roomKeys.RemoveAll(k => k.room == room.id && k.type == (byte)type);
					}
					RoomKey made = NewRoomKey(room.id, type, type == RoomKeyType.KT_PRESENTATION ? MeetingRoleType.ParticipantMeetingRole : MeetingRoleType.CollaboratorMeetingRole,
						"made by " + me.DisplayName, minutes > 0 ? minutes : type == RoomKeyType.KT_DAY ? 24 * 60 : type == RoomKeyType.KT_QUICK ? 60 : 0);
					List<RoomKey> keys = data.roomKeys.FindAll(k => k.room == room.id && k.type == (byte)type && (k.expires == null || k.expires > DateTime.Now));
					Reply(link, ObjectMsg.OP_GET_ROOM_KEYS_RESPONSE_V2, r =>
					{
						r.SendUInt64(me.id);
						r.SendUInt16(seq);
						r.SendUInt64(room.id);
						r.SendByte((byte)type);
						r.SendUInt16((ushort)keys.Count);
						foreach (RoomKey k in keys)
						{
							r.SendByte(k.type);
							r.SendByte(k.role);
							r.SendString(k.key);
							r.SendString(k.description);
							r.SendUInt64(FileTime(k.expires));
						}
					});
					Print("{0}: room key {1} ({2}) for room {3}", link.name, made.key, type, room.id);
					break;
				}
				case ObjectMsg.OP_ROOM_FAVORITE_STATUS:
				{
					Room room = data.FindRoom(m.ReadUInt64());
					bool favorite = m.ReadBool();
					if (room != null)
					{
						room.favorites.Remove(me.id);
						if (favorite)
						{
							room.favorites.Add(me.id);
						}
					}
					Reply(link, ObjectMsg.OP_ROOM_RESPONSE, r => { r.SendUInt64(me.id); r.SendUInt16(seq); });
					Print("{0}: room {1} favourite {2}", link.name, room?.id, favorite);
					break;
				}
				case ObjectMsg.OP_ROOM_OFFER_RESPONSE_V2:
				{
					Room room = data.FindRoom(m.ReadUInt64());
					bool accepted = m.ReadByte() != 0;
					if (room != null && room.offered.Remove(me.id) && accepted)
					{
						room.members.Add(me.id);
					}
					Reply(link, ObjectMsg.OP_ROOM_RESPONSE, r => { r.SendUInt64(me.id); r.SendUInt16(seq); });
					Print("{0}: room offer {1} {2}", link.name, room?.id, accepted ? "accepted" : "declined");
					break;
				}
				case ObjectMsg.OP_ENTER_ROOM_V2:
				{
					uint win = m.ReadUInt32();
					Room room = data.FindRoom(m.ReadUInt64());
					int status = room == null ? -1 : RoomStatus(me, room);
					bool byKey = room != null && s.keys.Exists(k => data.FindKey(k)?.room == room.id);
					if (room == null || (status < 0 || status == (int)RoomRecord.VRRoomAccessStatus.RAoffered) && !byKey)
					{
						Refuse(s, room?.id ?? 0, win, room == null ? ResponseCode.RoomNotFound : ResponseCode.UserHasNoRoomAccess);
						break;
					}
					EnterRoom(s, seq, win, room, status == 0 ? MeetingRoleType.PresenterMeetingRole : MeetingRoleType.CollaboratorMeetingRole, "by id");
					break;
				}
				case ObjectMsg.OP_ENTER_ROOM_WITH_KEY_V2:
				{
					uint win = m.ReadUInt32();
					RoomKey key = data.FindKey(m.ReadString());
					Room room = key == null ? null : data.FindRoom(key.room);
					if (room == null)
					{
						Refuse(s, 0, win, ResponseCode.KeyInvalid);
						break;
					}
					if (!s.keys.Contains(key.key))
					{
						s.keys.Add(key.key);
					}
					EnterRoom(s, seq, win, room, RoomStatus(me, room) == 0 ? MeetingRoleType.PresenterMeetingRole : (MeetingRoleType)key.role, "by key " + key.key);
					break;
				}
				case ObjectMsg.OP_MOVED_ENTER_ROOM_V2:
				case ObjectMsg.OP_PULLED_IN_ENTER_ROOM_V2:
				{
					bool moved = m.OpCode == ObjectMsg.OP_MOVED_ENTER_ROOM_V2;
					uint win = m.ReadUInt32();
					ulong initiator = m.ReadUInt64();
					Room room = data.FindRoom(m.ReadUInt64());
					byte role = moved ? m.ReadByte() : (byte)MeetingRoleType.CollaboratorMeetingRole;
					m.ReadGuid();
					m.ReadGuid();
					RoomKey key = !moved && m.HasMoreBytes() ? data.FindKey(m.ReadString()) : null;
					role = key?.role ?? role;
					(ulong, ulong) pair = (me.id, room?.id ?? 0);
					bool allowed = moved ? m_moves.Remove(pair) : m_invites.Remove(pair) || key?.room == pair.Item2;
					if (room == null || !allowed)
					{
						Refuse(s, pair.Item2, win, ResponseCode.UserHasNoRoomAccess);
						break;
					}
					EnterRoom(s, seq, win, room, (MeetingRoleType)role, (moved ? "moved by " : "pulled in by ") + initiator);
					break;
				}
				case ObjectMsg.OP_INVITE_TO_ROOM:
				{
					Room room = data.FindRoom(m.ReadUInt64());
					ulong inviteeId = m.ReadUInt64();
					byte roomType = m.ReadByte();
					bool pulled = m.ReadBool();
					string key = m.HasMoreBytes() ? m.ReadString() : "";
					MgrSession invitee = Online(inviteeId);
					Action<ObjectMsg> invite = r =>
					{
						r.SendUInt64(inviteeId);
						r.SendUInt16(0);
						r.SendUInt64(room.id);
						r.SendUInt64(me.id);
						r.SendByte(roomType);
						r.SendBool(pulled);
						r.SendString(me.DisplayName);
						r.SendString(key);
					};
					if (room != null && invitee == null && m_pushTokens.TryGetValue(inviteeId, out string pushToken))
					{
						m_invites[(inviteeId, room.id)] = me.id;
						Print("{0}: {1} invites {2} to room {3}; push to {4}: {5}", link.name, me.id, inviteeId, room.id, pushToken, PushPayload(inviteeId, ObjectMsg.OP_INVITE_USER_WS, invite, me.DisplayName + " invites you to " + room.name));
						break;
					}
					if (room == null || invitee == null)
					{
						Response(link, me.id, seq, m.OpCode, room == null ? ResponseCode.RoomNotFound : ResponseCode.UserNotFound);
						Print("{0}: invite of {1} to room {2} refused: {3}", link.name, inviteeId, room?.id, room == null ? "no such room" : "not logged on");
						break;
					}
					m_invites[(inviteeId, room.id)] = me.id;
					Reply(invitee.link, ObjectMsg.OP_INVITE_USER_WS, invite);
					Print("{0}: {1} invites {2} to room {3}", link.name, me.id, inviteeId, room.id);
					break;
				}
				case ObjectMsg.OP_DECLINE_DRAG_INTO_ROOM:
				{
					ulong inviter = m.ReadUInt64();
					ulong roomId = m.ReadUInt64();
					m_invites.Remove((me.id, roomId));
					MgrSession other = Online(inviter);
					if (other != null)
					{
						Reply(other.link, ObjectMsg.OP_DECLINE_DRAG_INTO_ROOM, r =>
						{
							r.SendGuid(Guid.Empty);
							r.SendUInt64(me.id);
							r.SendUInt16(0);
							r.SendUInt64(inviter);
							r.SendUInt64(roomId);
							r.SendString(me.DisplayName);
						});
					}
					Print("{0}: {1} declines the invite of {2} to room {3}", link.name, me.id, inviter, roomId);
					break;
				}
				case ObjectMsg.OP_SEARCH_FOR_BUDDY:
				{
					string email = m.ReadString();
					User found = data.users.Find(u => !u.guest && u.id != me.id && string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));
					Reply(link, ObjectMsg.OP_PRESENCE_SEARCH_RESP, r =>
					{
						r.SendUInt64(me.id);
						r.SendUInt16(seq);
						r.SendString(email);
						r.SendByte((byte)(found != null ? 1 : 0));
						if (found != null)
						{
							r.SendUInt64(found.id);
							r.SendString(found.first);
							r.SendString(found.last);
							r.SendString(Online(found.id)?.presenceText ?? "");
							r.SendString(found.email);
							r.SendString(found.company);
							r.SendUInt64(0);
						}
					});
					Print("{0}: contact search {1}: {2}", link.name, email, found != null ? "user " + found.id : "not found");
					break;
				}
				case ObjectMsg.OP_BUDDY_INVITE:
				{
					string email = m.ReadString();
					User found = data.users.Find(u => !u.guest && string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));
					if (found != null)
					{
						AskContact(me, found, 0);
					}
					Print("{0}: invitation to {1}: {2}", link.name, email, found != null ? "contact request to user " + found.id : "e-mail sent");
					break;
				}
				case ObjectMsg.OP_ADD_BUDDY:
				{
					ulong groupId = m.ReadUInt64();
					User found = data.FindUser(m.ReadUInt64());
					if (found == null || data.contacts.Exists(c => c.owner == me.id && c.contact == found.id))
					{
						Response(link, me.id, seq, m.OpCode, found == null ? ResponseCode.BuddyInvalid : ResponseCode.BuddyExists);
						Print("{0}: add contact refused", link.name);
						break;
					}
					AskContact(me, found, groupId);
					Print("{0}: {1} asks {2} to be a contact", link.name, me.id, found.id);
					break;
				}
				case ObjectMsg.OP_ADD_BUDDY_RESP:
				{
					ulong asker = m.ReadUInt64();
					bool accepted = m.ReadByte() != 0;
					Contact mine = data.contacts.Find(c => c.owner == me.id && c.contact == asker);
					Contact theirs = data.contacts.Find(c => c.owner == asker && c.contact == me.id);
					if (accepted && mine != null)
					{
						mine.pending = (byte)PendingBuddyState.NotPending;
						mine.group = FirstGroup(me.id);
					}
					else
					{
						data.contacts.Remove(mine);
					}
					if (theirs != null)
					{
						theirs.pending = (byte)(accepted ? PendingBuddyState.NotPending : PendingBuddyState.PendingRejection);
					}
					ContactsChanged(me.id, asker);
					Print("{0}: {1} {2} the contact request of {3}", link.name, me.id, accepted ? "accepts" : "declines", asker);
					break;
				}
				case ObjectMsg.OP_MOVE_BUDDY:
				{
					ulong buddy = m.ReadUInt64();
					ulong group = m.ReadUInt64();
					Contact c = data.contacts.Find(x => x.owner == me.id && x.contact == buddy);
					if (c != null && data.contactGroups.Exists(g => g.id == group && g.owner == me.id))
					{
						c.group = group;
					}
					ContactsChanged(me.id);
					Print("{0}: contact {1} moved to group {2}", link.name, buddy, group);
					break;
				}
				case ObjectMsg.OP_DELETE_BUDDY:
				{
					ulong buddy = m.ReadUInt64();
					data.contacts.RemoveAll(c => c.owner == me.id && c.contact == buddy);
					Contact theirs = data.contacts.Find(c => c.owner == buddy && c.contact == me.id);
					if (theirs != null)
					{
						theirs.pending = (byte)PendingBuddyState.PendingDelete;
					}
					ContactsChanged(me.id, buddy);
					Print("{0}: contact {1} deleted", link.name, buddy);
					break;
				}
				case ObjectMsg.OP_ADD_BUDDY_GROUP:
				{
					string name = m.ReadString();
					if (data.contactGroups.Exists(g => g.owner == me.id && g.name == name))
					{
						Response(link, me.id, seq, m.OpCode, ResponseCode.BuddyGroupNameExists);
						break;
					}
					data.contactGroups.Add(new ContactGroup { id = NewId(), owner = me.id, name = name });
					ContactsChanged(me.id);
					Print("{0}: contact group '{1}' added", link.name, name);
					break;
				}
				case ObjectMsg.OP_RENAME_BUDDY_GROUP:
				{
					ulong groupId = m.ReadUInt64();
					ContactGroup group = data.contactGroups.Find(g => g.id == groupId && g.owner == me.id);
					string name = m.ReadString();
					if (group == null)
					{
						Response(link, me.id, seq, m.OpCode, ResponseCode.BuddyGroupInvalid);
						break;
					}
					group.name = name;
					ContactsChanged(me.id);
					Print("{0}: contact group {1} renamed '{2}'", link.name, group.id, name);
					break;
				}
				case ObjectMsg.OP_DELETE_BUDDY_GROUP:
				{
					ulong id = m.ReadUInt64();
					ResponseCode code = !data.contactGroups.Exists(g => g.id == id && g.owner == me.id) ? ResponseCode.BuddyGroupInvalid
						: data.contacts.Exists(c => c.owner == me.id && c.group == id && c.pending == 0) ? ResponseCode.BuddyGroupHasBuddies : ResponseCode.Success;
					if (code != ResponseCode.Success)
					{
						Response(link, me.id, seq, m.OpCode, code);
						Print("{0}: contact group {1} not deleted: {2}", link.name, id, code);
						break;
					}
					data.contactGroups.RemoveAll(g => g.id == id);
					ContactsChanged(me.id);
					Print("{0}: contact group {1} deleted", link.name, id);
					break;
				}
				case ObjectMsg.OP_UPLOAD_CAB_V2:
					SaveLog(m, me.id.ToString());
					Reply(link, m.OpCode, r => { });
					break;
				case ObjectMsg.OP_REQUEST_FOR_ADDL_DEV_REG_KEY:
				{
					string deviceId = m.ReadString();
					string token = m.ReadString();
					Device device = data.devices.Find(d => d.token == token);
					if (device == null)
					{
						Response(link, me.id, seq, m.OpCode, ResponseCode.DeviceNotRegistered);
						Print("{0}: additional registration refused, unknown device", link.name);
						break;
					}
					string key = NewKey(8);
					m_registrations[key] = new PendingRegistration { link = link, deviceId = deviceId.Length > 0 ? deviceId : device.deviceId, name = device.name, via = device.token };
					Reply(link, ObjectMsg.OP_COMPLETE_ADDL_DEVICE_REG_RESPONSE, r => { r.SendUInt64(me.id); r.SendUInt16(seq); r.SendString(key); r.SendDateTime(DateTime.Now.AddDays(1)); });
					Print("{0}: additional registration key {1} for device '{2}'; type: register {1} <organisation id>", link.name, key, device.name);
					break;
				}
				case ObjectMsg.OP_COMPLETE_ADDL_DEVICE_REG:
					CompleteAdditionalRegistration(m);
					Response(link, me.id, seq, m.OpCode, ResponseCode.Success);
					break;
				case ObjectMsg.OP_USER_LOCATION_V2:
				case ObjectMsg.OP_USER_LOCATION_V3:
				{
					// glasses: manufacturer, model, device id; phones: client instance id; then "latitude,longitude"
					string from = m.OpCode == ObjectMsg.OP_USER_LOCATION_V2 ? m.ReadString() + " " + m.ReadString() + " " + m.ReadString() : m.ReadGuid().ToString();
					Print("{0}: location of user {1} ({2}): {3}", link.name, me.id, from, m.ReadString());
					break;
				}
				default:
					Print("{0}: 0x{1:X4} accepted", link.name, m.OpCode);
					break;
			}
		}

		private void CompleteAdditionalRegistration(ObjectMsg m)
		{
			string deviceId = m.ReadString();
			string token = m.ReadString();
			uint org = m.ReadUInt32();
			bool accept = m.ReadByte() != 0;
			Device device = data.devices.Find(d => d.pending && d.org == org && (d.via == token || (deviceId.Length > 0 && d.deviceId == deviceId)));
			if (device != null)
			{
				device.pending = !accept;
				if (!accept)
				{
					data.devices.Remove(device);
				}
			}
			Print("additional registration to organisation {0} {1}", org, device == null ? "unknown" : accept ? "accepted" : "declined");
		}

		private void RegisterDevice(string key, uint orgId)
		{
			PendingRegistration reg;
			Organization org = data.organizations.Find(o => o.id == orgId);
			if (!m_registrations.TryGetValue(key, out reg) || org == null)
			{
				Print("register: {0}", org == null ? "no organisation " + orgId : "no pending key " + key);
				return;
			}
			m_registrations.Remove(key);
			User user = new User { id = NewId(), first = reg.name, org = org.id };
			data.users.Add(user);
			Device device = new Device { deviceId = reg.deviceId ?? "", token = Guid.NewGuid().ToString("N"), name = reg.name, org = org.id, user = user.id, pending = true, via = reg.via };
			data.devices.Add(device);
			if (reg.via == null)
			{
				Reply(reg.link, ObjectMsg.OP_DEVICE_REGKEY_PENDING, r => { r.SendGuid(reg.cid); r.SendString(org.name); r.SendString(device.name); r.SendString(device.token); });
			}
			else
			{
				MgrSession s;
				m_sessions.TryGetValue(reg.link, out s);
				Reply(reg.link, ObjectMsg.OP_ADDL_DEVICE_REG_PENDING, r => { r.SendUInt64(s?.user?.id ?? 0); r.SendUInt16(0); r.SendUInt32(org.id); r.SendString(org.name); r.SendString(device.name); });
			}
			Print("register: device '{0}' registered to '{1}' as user {2}, waiting for the device to accept", device.name, org.name, user.id);
		}

		// the device, and the devices registered to other organisations through it or with its device id
		private List<Device> DeviceOrgs(Device self)
		{
			return data.devices.Where(d => self != null && (d == self || d.via == self.token || (self.deviceId.Length > 0 && d.deviceId == self.deviceId))).ToList();
		}

		private void SendOrganizations(MgrSession s, Guid cid, ushort seq, List<Device> list)
		{
			s.orgsListed = true;
			Reply(s.link, ObjectMsg.OP_GET_DEVICE_ORGANIZATIONS_RESPONSE, r =>
			{
				r.SendGuid(cid);
				r.SendUInt16(seq);
				r.SendUInt16((ushort)list.Count);
				foreach (Device d in list)
				{
					r.SendUInt32(d.org);
					r.SendString(data.organizations.Find(o => o.id == d.org)?.name ?? "");
					r.SendString(d.token);
					r.SendBool(d.pending);
					r.SendString(d.name);
				}
			});
			Print("{0}: organisations of the device ({1})", s.link.name, list.Count);
		}

		// what the portal does once the user has signed in there (or refused the sign-in)
		private void Authorize(string email, bool deny)
		{
			string key = m_portalLogons.Keys.FirstOrDefault(k => m_portalLogons[k].auth == null && string.Equals(m_portalLogons[k].user.email, email, StringComparison.OrdinalIgnoreCase));
			if (key == null)
			{
				Print("authorize: no portal logon of {0} waits", email);
				return;
			}
			PortalLogon p = m_portalLogons[key];
			p.auth = deny ? "" : NewKey(16);
			if (deny)
			{
				m_portalLogons.Remove(key);
			}
			ResponseCode code = deny ? ResponseCode.OC_FEDERATED_IDENTITY_ACCESS_DENIED : ResponseCode.Success;
			Reply(p.link, ObjectMsg.OP_AUTHORIZATION_RESP, r => { r.SendGuid(p.cid); r.SendUInt16(0); r.SendString(p.user.email); r.SendUInt16((ushort)code); r.SendString(p.auth); });
			Print("authorize: {0} {1} on the portal", email, deny ? "refused" : "signed in");
		}

		private void MoveUser(ulong userId, ulong roomId)
		{
			MgrSession s = Online(userId);
			Room room = data.FindRoom(roomId);
			if (s == null || room == null)
			{
				Print("move: {0}", s == null ? "user " + userId + " is not logged on" : "no room " + roomId);
				return;
			}
			m_moves.Add((userId, roomId));
			Reply(s.link, ObjectMsg.OP_MOVE_TO_ROOM, r =>
			{
				r.SendGuid(s.token);
				r.SendUInt64(userId);
				r.SendUInt16(0);
				r.SendUInt64(0);
				r.SendString("Administrator");
				r.SendUInt64(roomId);
				r.SendUInt64(userId);
				r.SendString(room.name);
				r.SendByte((byte)MeetingRoleType.MovedMeetingRole);
			});
			Print("move: user {0} asked to move to room {1}", userId, roomId);
		}

		private void EnterRoom(MgrSession s, ushort seq, uint win, Room room, MeetingRoleType role, string how)
		{
			string ticket = Guid.NewGuid().ToString("N");
			byte[] permissions = Permissions(role);
			// the room's key: its users share it, as a peer link between two of them needs
			byte[] key = m_rooms[room.id].key;
			m_tickets[ticket] = new Ticket { user = s.user, room = room.id, role = (byte)role, permissions = permissions, key = key };
			Reply(s.link, ObjectMsg.OP_MS_ENTER_ROOM_RES, r =>
			{
				r.SendUInt64(s.user.id);
				r.SendUInt16(seq);
				r.SendUInt32(win);
				r.SendUInt64(room.id);
				r.SendUInt64(0);
				r.SendBytes(key, key.Length);
				r.SendString(room.name);
				r.SendByte(0);
				r.SendByte((byte)role);
				r.SendString("");
				r.SendString(host);
				r.SendString(host);
				r.SendString(ticket);
				r.SendByte((byte)permissions.Length);
				r.SendBytes(permissions, permissions.Length);
				r.SendByte(0);
				r.SendByte((byte)SslStrategy.CA_VALIDATION_ONLY);
				r.SendByte(1);
				r.SendUInt16((ushort)RoomPort);
				r.SendUInt16(30);
				r.SendString("The room server did not answer.");
				r.SendByte(0);
				r.SendByte(0);
			});
			Print("{0}: user {1} enters room {2} '{3}' {4} as {5}", s.link.name, s.user.id, room.id, room.name, how, role);
		}

		private void Refuse(MgrSession s, ulong roomId, uint win, ResponseCode code)
		{
			Reply(s.link, ObjectMsg.OP_MS_ENTER_ROOM_REFUSED, r =>
			{
				r.SendUInt64(s.user.id);
				r.SendUInt64(roomId);
				r.SendUInt32(win);
				r.SendUInt16((ushort)code);
				r.SendString(code.ToString());
			});
			Print("{0}: user {1} may not enter room {2}: {3}", s.link.name, s.user.id, roomId, code);
		}

		private static byte[] Permissions(MeetingRoleType role)
		{
			// one bit for each RoomPermissions number; the highest is 115
			byte[] bits = Enumerable.Repeat((byte)0xFF, 16).ToArray();
			if (role != MeetingRoleType.PresenterMeetingRole && role != MeetingRoleType.HeadCollaboratorMeetingRole)
			{
				foreach (RoomPermissions p in ParticipantDenied)
				{
					bits[(int)p >> 3] &= (byte)~(0x80 >> ((int)p & 7));
				}
			}
			return bits;
		}

		// owned 0, offered 1, accepted (member or organisation room) 2, none -1
		private int RoomStatus(User user, Room room)
		{
			if (room.owner == user.id)
			{
				return (int)RoomRecord.VRRoomAccessStatus.RAowned;
			}
			if (room.members.Contains(user.id) || (room.org != 0 && room.org == user.org))
			{
				return (int)RoomRecord.VRRoomAccessStatus.RAaccepted;
			}
			return room.offered.Contains(user.id) ? (int)RoomRecord.VRRoomAccessStatus.RAoffered : -1;
		}

		private void SendRooms(MgrSession s, ushort seq)
		{
			User me = s.user;
			List<RoomGroup> groups = data.roomGroups.FindAll(g => g.owner == me.id);
			List<Room> rooms = data.rooms.FindAll(r => RoomStatus(me, r) >= 0 && r.type != (ushort)RoomType.instantMsgRoomType);
			List<RoomKey> keys = s.keys.Select(k => data.FindKey(k)).Where(k => k != null && data.FindRoom(k.room) != null).ToList();
			Reply(s.link, ObjectMsg.OP_GET_USER_ROOM_AND_KEY_RESPONSE, r =>
			{
				r.SendUInt64(me.id);
				r.SendUInt16(seq);
				r.SendUInt16((ushort)groups.Count);
				foreach (RoomGroup g in groups)
				{
					r.SendUInt64(g.id);
					r.SendString(g.name);
				}
				r.SendUInt16((ushort)rooms.Count);
				foreach (Room room in rooms)
				{
					int status = RoomStatus(me, room);
					bool org = status == (int)RoomRecord.VRRoomAccessStatus.RAaccepted && !room.members.Contains(me.id);
					r.SendUInt64(room.id);
					r.SendUInt16((ushort)RoomType.StdVroomType);
					r.SendUInt64(status == 0 ? room.group : 0);
					r.SendString(room.name);
					r.SendByte((byte)status);
					r.SendUInt16(room.maxUsers);
					r.SendString("");
					r.SendBool(room.favorites.Contains(me.id));
					byte[] permissions = Permissions(status == 0 ? MeetingRoleType.PresenterMeetingRole : MeetingRoleType.CollaboratorMeetingRole);
					r.SendByte((byte)permissions.Length);
					r.SendBytes(permissions, permissions.Length);
					r.SendByte((byte)(status == 0 ? 1 : 2));
					r.SendString("OwnerStatus");
					r.SendString(status == 0 ? "0" : org ? "2" : "1");
					if (status != 0)
					{
						r.SendString("OwnerDescription");
						r.SendString(org ? data.organizations.Find(o => o.id == room.org)?.name ?? "" : data.FindUser(room.owner)?.DisplayName ?? "");
					}
				}
				r.SendUInt16((ushort)keys.Count);
				foreach (RoomKey k in keys)
				{
					Room room = data.FindRoom(k.room);
					r.SendString(k.key);
					r.SendUInt64(FileTime(k.expires));
					r.SendUInt64(room.id);
					r.SendString(room.name);
					r.SendUInt16((ushort)RoomType.StdVroomType);
					r.SendUInt64(0);
					r.SendBool(room.favorites.Contains(me.id));
				}
			});
			Print("{0}: rooms of {1} ({2} rooms, {3} groups, {4} key rooms)", s.link.name, me.id, rooms.Count, groups.Count, keys.Count);
		}

		private void SendContacts(MgrSession s, ushort seq)
		{
			User me = s.user;
			BuddyRecord record = new BuddyRecord();
			foreach (ContactGroup g in data.contactGroups.FindAll(g => g.owner == me.id))
			{
				record.buddyGroups.Add(new BuddyGroup { groupId = g.id, groupName = g.name });
			}
			foreach (Contact c in data.contacts.FindAll(c => c.owner == me.id))
			{
				User u = data.FindUser(c.contact);
				MgrSession online = Online(c.contact);
				Buddy buddy = new Buddy { buddyId = u.id, groupId = c.group, firstName = u.first, lastName = u.last, displayName = u.DisplayName,
					email = u.email, phone = u.phone, country = u.country, company = u.company, pendingState = (PendingBuddyState)c.pending, pendingChat = c.pendingChat };
				if (online != null && c.pending == 0)
				{
					buddy.ChangePresenceState(online.presence, online.mode, online.presenceText);
				}
				if (c.pending == 0)
				{
					buddy.chatRoomId = ChatRoom(me, u).id;
				}
				BuddyGroup group = record.FindBuddyGroup(c.group);
				if (buddy.pendingState != PendingBuddyState.NotPending || group == null)
				{
					record.pendingList.Add(buddy);
				}
				else
				{
					group.buddies.Add(buddy);
				}
			}
			Reply(s.link, ObjectMsg.OP_GET_PRESENCE_INFO_RESP, r =>
			{
				record.SendBuddies(r, me.id, seq);
				r.SendUInt32(0);
			});
			Print("{0}: contacts of {1} ({2} groups, {3} contacts)", s.link.name, me.id, record.buddyGroups.Count, record.buddyGroups.Sum(g => g.buddies.Count) + record.pendingList.Count);
		}

		private void AskContact(User me, User other, ulong groupId)
		{
			if (!data.contacts.Exists(c => c.owner == me.id && c.contact == other.id))
			{
				data.contacts.Add(new Contact { owner = me.id, contact = other.id, group = groupId != 0 ? groupId : FirstGroup(me.id), pending = (byte)PendingBuddyState.PendingAsking });
			}
			// a new request replaces a decline or delete the other side was still to be told of
			Contact theirs = data.contacts.Find(c => c.owner == other.id && c.contact == me.id);
			if (theirs != null && (theirs.pending == (byte)PendingBuddyState.PendingRejection || theirs.pending == (byte)PendingBuddyState.PendingDelete))
			{
				theirs.pending = (byte)PendingBuddyState.PendingAsked;
			}
			else if (theirs == null)
			{
				data.contacts.Add(new Contact { owner = other.id, contact = me.id, group = FirstGroup(other.id), pending = (byte)PendingBuddyState.PendingAsked });
			}
			ContactsChanged(me.id, other.id);
		}

		// two contacts' 1:1 room, made the first time it is asked for
		private Room ChatRoom(User a, User b)
		{
			Room room = data.rooms.Find(r => r.type == (ushort)RoomType.instantMsgRoomType && r.members.Contains(a.id) && r.members.Contains(b.id));
			if (room == null)
			{
				room = new Room { id = NewId(), name = a.DisplayName + ", " + b.DisplayName, type = (ushort)RoomType.instantMsgRoomType, members = { a.id, b.id } };
				data.rooms.Add(room);
				m_rooms[room.id] = new RoomState(room);
			}
			return room;
		}

		private ulong FirstGroup(ulong owner)
		{
			ContactGroup group = data.contactGroups.Find(g => g.owner == owner);
			if (group == null)
			{
				group = new ContactGroup { id = NewId(), owner = owner, name = "Contacts" };
				data.contactGroups.Add(group);
			}
			return group.id;
		}

		// tells each user logged on that its contact list changed (OP_USER_INFO_CHANGED, buddies)
		private void ContactsChanged(params ulong[] users)
		{
			foreach (ulong id in users)
			{
				MgrSession s = Online(id);
				if (s != null)
				{
					Reply(s.link, ObjectMsg.OP_USER_INFO_CHANGED, r => { r.SendUInt64(id); r.SendByte((byte)UserInfoChangedType.UIChangedBuddies); });
				}
			}
		}

		private void SetPresence(MgrSession s, PresenceState presence, UserMode mode, string text)
		{
			if (s.user == null)
			{
				return;
			}
			s.presence = presence;
			s.mode = mode;
			s.presenceText = text ?? "";
			foreach (Contact c in data.contacts.FindAll(c => c.contact == s.user.id && c.pending == 0))
			{
				MgrSession other = Online(c.owner);
				if (other != null)
				{
					Reply(other.link, ObjectMsg.OP_CHANGE_PRESENCE, r => { r.SendUInt64(c.owner); r.SendUInt64(s.user.id); r.SendByte((byte)presence); r.SendByte((byte)mode); r.SendString(s.presenceText); });
				}
			}
			Print("{0}: presence of {1}: {2} {3}", s.link.name, s.user.id, presence, mode);
		}

		private MgrSession Online(ulong userId)
		{
			return m_sessions.Values.FirstOrDefault(s => s.user != null && s.user.id == userId && !s.link.closed);
		}

		private RoomKey NewRoomKey(ulong roomId, RoomKeyType type, MeetingRoleType role, string description, int minutes)
		{
			RoomKey key = new RoomKey { key = NewKey(8), room = roomId, type = (byte)type, role = (byte)role, description = description,
				expires = minutes > 0 ? DateTime.Now.AddMinutes(minutes) : (DateTime?)null };
			data.roomKeys.Add(key);
			return key;
		}

		private static ulong FileTime(DateTime? expires)
		{
			return expires == null ? ulong.MaxValue : (ulong)expires.Value.ToFileTime();
		}

		// hostname, client type, platform, version, log category, u32 size, zip bytes
		private void SaveLog(ObjectMsg m, string who)
		{
			if (m.OpCode == ObjectMsg.OP_UPLOAD_CAB_V2)
			{
				m.ReadString();
			}
			string machine = m.ReadString();
			m.ReadByte();
			m.ReadByte();
			m.ReadString();
			m.ReadByte();
			int size = (int)m.ReadUInt32();
			Directory.CreateDirectory(m_logDir);
			string file = Path.Combine(m_logDir, string.Format("{0}-{1}-{2:yyyyMMdd-HHmmss}.zip", who, machine, DateTime.Now));
			File.WriteAllBytes(file, m.ReadBytes(size));
			Print("log upload from {0}: {1} ({2} bytes)", who, file, size);
		}

		private void PreAuth(Link link, Guid cid, ushort seq, ushort command, ResponseCode code)
		{
			Reply(link, ObjectMsg.OP_PRE_AUTH_RESPONSE, r => { r.SendGuid(cid); r.SendUInt16(seq); r.SendUInt16(command); r.SendUInt16((ushort)code); r.SendString(""); r.SendString(""); });
		}

		private void Response(Link link, ulong userId, ushort seq, ushort command, ResponseCode code)
		{
			Reply(link, ObjectMsg.OP_RESPONSE, r => { r.SendUInt64(userId); r.SendUInt16(seq); r.SendUInt16(command); r.SendUInt16((ushort)code); });
		}

		// the data of a push message as the app's messaging service reads it: the message (base64), for whom, until when (ticks since 1601, UTC), the alert
		private static string PushPayload(ulong userId, ushort op, Action<ObjectMsg> body, string alert)
		{
			ObjectMsg msg = new ObjectMsg(op);
			body(msg);
			msg.FinishSend();
			return System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, string> { ["objmsg"] = msg.ToBase64(), ["userid"] = userId.ToString(),
				["expiration"] = DateTime.UtcNow.AddHours(1).ToFileTimeUtc().ToString(), ["alert"] = alert },
				new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
		}

		private static void Reply(Link link, ushort op, Action<ObjectMsg> body)
		{
			ObjectMsg msg = new ObjectMsg(op);
			body(msg);
			link.Send(msg);
		}

		private void OnManagerClosed(Link link)
		{
			MgrSession s;
			if (m_sessions.TryGetValue(link, out s))
			{
				m_sessions.Remove(link);
				SetPresence(s, PresenceState.OfflineState, UserMode.OfflineMode, "");
			}
			Print("{0}: closed", link.name);
		}
	}
}
