// Stand-in server's commands that send what a presenter, a support agent or the portal would: a yes/no poll, control and share requests, support requests, notifications, survey votes.
using System;
using System.Linq;
using Base;
using Base.Content;

namespace RoomServer
{
	public partial class Server
	{
		// yesno: Guid, u64, u16, bool show; control and share: u64 from, u64 to; camera: u64 from,
		// u64 to, u64 room. From: the given user, else another user in the room (the client names
		// the requester from its room list)
		private void Ask(ulong userId, string what, ulong from)
		{
			RoomUser u = InRoom(userId);
			ushort op = what == "yesno" ? OpMessage.OP_YES_NO_SHOW : what == "control" ? OpMessage.OP_REQUEST_REMOTE_CONTROL
				: what == "share" ? OpMessage.OP_REQUEST_SHARE_SCREEN : what == "camera" ? OpMessage.OP_AVRC_CONTROL_REQUEST : (ushort)0;
			if (u == null || op == 0)
			{
				Print("ask: {0}", u == null ? "user " + userId + " is in no room" : "ask <user id> yesno|control|share|camera [<from user id>]");
				return;
			}
			from = from != 0 ? from : u.room.users.Find(x => x != u)?.user.id ?? 0;
			Reply(u.link, op, r =>
			{
				if (op == OpMessage.OP_YES_NO_SHOW)
				{
					r.SendGuid(Guid.Empty);
					r.SendUInt64(0);
					r.SendUInt16(0);
					r.SendBool(true);
					return;
				}
				r.SendUInt64(from);
				r.SendUInt64(userId);
				if (op == OpMessage.OP_AVRC_CONTROL_REQUEST)
				{
					r.SendUInt64(u.room.room.id);
				}
			});
			Print("ask: 0x{0:X4} ({1}) to {2} in room {3}, from {4}", op, what, userId, u.room.room.id, from);
		}

		// as a participant on the web votes: the answer's number (1: the first) in the survey running in the user's room
		private void Vote(ulong userId, int answer)
		{
			RoomUser u = InRoom(userId);
			if (u == null || u.room.survey == Guid.Empty)
			{
				Print("vote: {0}", u == null ? "user " + userId + " is in no room" : "no survey runs in room " + u.room.room.id);
				return;
			}
			int answers = Answers(u.room);
			if (answer < 1 || answer > answers)
			{
				Print("vote: the survey in room {0} has answers 1 to {1}", u.room.room.id, answers);
				return;
			}
			Vote(u.room, userId, u.room.survey, answer - 1);
		}

		// how many answers the room's running survey offers: its item's data as the survey view reads
		// it (results text, four flags, selection limit, question, then the answer count)
		private static int Answers(RoomState room)
		{
			DBItem item = room.items.Find(i => i.itemID == room.survey);
			if (item == null || !room.data.TryGetValue(item.dataID, out DBData data))
			{
				return 0;
			}
			ObjectMsg m = new ObjectMsg(data.blob, data.size, null);
			m.ReadString();
			for (int i = 0; i < 4; i++)
			{
				m.ReadBool();
			}
			m.ReadUInt32();
			m.ReadString();
			return (int)m.ReadUInt32();
		}

		// the user's link to the room it is in, if any
		private RoomUser InRoom(ulong userId)
		{
			return m_roomUsers.Values.FirstOrDefault(x => x.user.id == userId);
		}

		// string instance, u64 user, u64 room, string instance, string agent name (where
		// App.OnSupportAgentRequest reads them), u16 request type, [type 6: string message, string chat room]
		private void Support(ulong userId, ushort type)
		{
			MgrSession s = Online(userId);
			if (s == null)
			{
				Print("support: user {0} is not logged on", userId);
				return;
			}
			string instance = "support-" + NewId();
			ulong room = InRoom(userId)?.room.room.id ?? 0;
			Reply(s.link, ObjectMsg.OP_SUPPORT_AGENT_CLIENT_REQUEST, r =>
			{
				r.SendString(instance);
				r.SendUInt64(userId);
				r.SendUInt64(room);
				r.SendString(instance);
				r.SendString("Support Agent");
				r.SendUInt16(type);
				if (type == 6)
				{
					r.SendString("A question from support");
					r.SendString("");
				}
			});
			Print("support: request {0} type {1} to user {2}", instance, type, userId);
		}

		// u64 user, u64 id, byte expires, string url, string headline, string message; kept until
		// the user acknowledges it
		private void Notify(ulong userId, string headline, string message)
		{
			MgrSession s = Online(userId);
			if (s == null)
			{
				Print("notify: user {0} is not logged on", userId);
				return;
			}
			Notification n = new Notification { id = NewId(), user = userId, headline = headline, message = message, expires = true };
			data.notifications.Add(n);
			Reply(s.link, ObjectMsg.OP_NOTIFY_USER, r =>
			{
				r.SendUInt64(userId);
				r.SendUInt64(n.id);
				r.SendByte(1);
				r.SendString(n.url);
				r.SendString(headline);
				r.SendString(message);
			});
			Print("notify: notification {0} to user {1}: {2}: {3}", n.id, userId, headline, message);
		}
	}
}
