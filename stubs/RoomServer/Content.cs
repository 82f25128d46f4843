// Stand-in room server's content store: the room tree, items, sub-items, data blocks and search tags, kept in memory (OP_CONTENT).
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Content;
using static Base.Util;

namespace RoomServer
{
	public partial class Server
	{
		private void ContentRequest(RoomUser u, ObjectMsg m)
		{
			RoomState room = u.room;
			ushort request = m.ReadUInt16();
			string done;
			switch (request)
			{
				case SqlMessage.SQL_getRoomTree:
					Reply(u.link, OpMessage.OP_CONTENT, r =>
					{
						r.SendUInt16(SqlMessage.SQL_getRoomTree_Result);
						r.SendInt32(room.items.Count);
						room.items.ForEach(i => i.send(r));
					});
					done = "room tree, " + room.items.Count + " items";
					break;
				case SqlMessage.SQL_getItem:
				{
					Guid id = m.ReadGuid();
					DBItem item = room.items.Find(i => i.itemID == id);
					if (item == null && id == Guid.Empty)
					{
						// the client's "no item" (closed content), which it shows itself: not an error
						done = "no item";
						break;
					}
					if (item == null)
					{
						ContentError(u, request, ResponseCode.ItemNotFound);
						done = "item not found";
						break;
					}
					Reply(u.link, OpMessage.OP_CONTENT, r => { r.SendUInt16(SqlMessage.SQL_getItem_Result); item.send(r); });
					done = "item " + item.name;
					break;
				}
				case SqlMessage.SQL_getSubItems:
				{
					Guid id = m.ReadGuid();
					List<DBSubItem> subs = room.subItems.FindAll(s => s.itemID == id);
					Reply(u.link, OpMessage.OP_CONTENT, r =>
					{
						r.SendUInt16(SqlMessage.SQL_getSubItems_Result);
						r.SendGuid(id);
						r.SendInt32(subs.Count);
						subs.ForEach(s => s.send(r));
					});
					done = subs.Count + " sub-items of " + id;
					break;
				}
				case SqlMessage.SQL_getData:
				{
					Guid id = m.ReadGuid();
					DBData block;
					if (!room.data.TryGetValue(id, out block))
					{
						block = new DBData { dataID = id, type = (CONTENT_TYPE)m.ReadUInt16() };
					}
					Reply(u.link, OpMessage.OP_CONTENT, r => { r.SendUInt16(SqlMessage.SQL_getData_Result); block.send(r); });
					done = "data " + id + ", " + block.size + " bytes";
					break;
				}
				case SqlMessage.SQL_addItem:
				case SqlMessage.SQL_addItemAndData:
				{
					DBItem item = new DBItem();
					item.recv(ref m);
					if (request == SqlMessage.SQL_addItemAndData)
					{
						int total = m.ReadInt32();
						int offset = m.ReadInt32();
						int n = m.ReadInt32();
						DBData upload;
						if (!room.uploads.TryGetValue(item.itemID, out upload))
						{
							upload = new DBData(item.dataID, item.type, new byte[total], total);
							room.uploads[item.itemID] = upload;
						}
						Array.Copy(m.ReadBytes(n), 0, upload.blob, offset, n);
						if (offset + n < total)
						{
							done = "upload of " + item.name + ", " + (offset + n) + " of " + total + " bytes";
							break;
						}
						room.uploads.Remove(item.itemID);
						room.data[item.dataID] = upload;
						ContentError(u, request, ResponseCode.Success);
					}
					item.sortIdx = room.items.Count;
					room.items.RemoveAll(i => i.itemID == item.itemID);
					room.items.Add(item);
					ContentResult(room, SqlMessage.SQL_addItem_Result, item.send);
					done = "item " + item.name + " added";
					break;
				}
				case SqlMessage.SQL_addSubItem:
				case SqlMessage.SQL_modifySubItem:
				{
					bool store = request == SqlMessage.SQL_addSubItem || m.ReadBool();
					DBSubItem sub = new DBSubItem();
					sub.recv(ref m);
					if (store)
					{
						room.subItems.RemoveAll(s => s.subitemID == sub.subitemID);
						room.subItems.Add(sub);
					}
					ContentResult(room, request == SqlMessage.SQL_addSubItem ? SqlMessage.SQL_addSubItem_Result : SqlMessage.SQL_modifySubItem_Result, sub.send);
					done = "sub-item " + sub.subitemID + (store ? " stored" : " passed on");
					break;
				}
				case SqlMessage.SQL_modifyItem:
				{
					DBItem item = new DBItem();
					item.recv(ref m);
					int at = room.items.FindIndex(i => i.itemID == item.itemID);
					if (at < 0)
					{
						ContentError(u, request, ResponseCode.ItemNotFound);
						done = "item not found";
						break;
					}
					room.items[at] = item;
					ContentResult(room, SqlMessage.SQL_modifyItem_Result, item.send);
					done = "item " + item.name + " changed";
					break;
				}
				case SqlMessage.SQL_modifyItemList:
				{
					List<DBItem> changed = new List<DBItem>();
					DBItem item = new DBItem();
					item.recv(ref m);
					while (item.itemID != Guid.Empty)
					{
						Guid id = item.itemID;
						int at = room.items.FindIndex(i => i.itemID == id);
						if (at >= 0)
						{
							room.items[at] = item;
							changed.Add(item);
						}
						item = new DBItem();
						item.recv(ref m);
					}
					ContentResult(room, SqlMessage.SQL_modifyItemList, r => { changed.ForEach(i => i.send(r)); new DBItem().send(r); });
					done = changed.Count + " items changed";
					break;
				}
				case SqlMessage.SQL_modifyData:
				{
					DBData block = new DBData();
					block.recv(ref m);
					room.data[block.dataID] = block;
					ContentResult(room, SqlMessage.SQL_modifyData_Result, block.send);
					done = "data " + block.dataID + " changed";
					break;
				}
				case SqlMessage.SQL_delItem:
				case SqlMessage.SQL_delSubItem:
				case SqlMessage.SQL_delItemSubItems:
				case SqlMessage.SQL_delAllContent:
					done = DeleteContent(u, m, request);
					break;
				case SqlMessage.SQL_getSearchTags:
				{
					Guid id = m.ReadGuid();
					Dictionary<string, string> tags = room.tags.GetValueOrDefault(id) ?? new Dictionary<string, string>();
					List<string> words = room.keywords.GetValueOrDefault(id) ?? new List<string>();
					Reply(u.link, OpMessage.OP_CONTENT, r =>
					{
						r.SendUInt16(SqlMessage.SQL_getSearchTags_Result);
						r.SendGuid(id);
						r.SendInt32(tags.Count);
						foreach (KeyValuePair<string, string> tag in tags)
						{
							r.SendString(tag.Key);
							r.SendString(tag.Value);
						}
						r.SendInt32(words.Count);
						words.ForEach(r.SendString);
					});
					done = "search tags of " + id;
					break;
				}
				case SqlMessage.SQL_modifySearchTags:
				{
					Guid id = m.ReadGuid();
					Dictionary<string, string> tags = new Dictionary<string, string>();
					int count = m.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						string tag = m.ReadString();
						tags[tag] = m.ReadString();
					}
					List<string> words = new List<string>();
					count = m.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						words.Add(m.ReadString());
					}
					room.tags[id] = tags;
					room.keywords[id] = words;
					Broadcast(room, u, OpMessage.OP_CONTENT, r => { r.SendUInt16(SqlMessage.SQL_modifySearchTags_Notify); r.SendGuid(id); });
					done = "search tags of " + id + " changed";
					break;
				}
				default:
					done = "request " + request + " accepted";
					break;
			}
			Print("room {0}: content for {1}: {2}", room.room.id, u.user.id, done);
		}

		private string DeleteContent(RoomUser u, ObjectMsg m, ushort request)
		{
			RoomState room = u.room;
			if (!haveRoomPermission(u.permissions.Length, u.permissions, RoomPermissions.RPdeleteContent))
			{
				ContentError(u, request, ResponseCode.NoUserPrivilege);
				return "delete refused, no permission";
			}
			if (request == SqlMessage.SQL_delAllContent)
			{
				room.items.Clear();
				room.subItems.Clear();
				room.data.Clear();
				ContentResult(room, SqlMessage.SQL_delAllContent, r => { });
				return "all content deleted";
			}
			Guid id = m.ReadGuid();
			if (request == SqlMessage.SQL_delItem)
			{
				DBItem item = room.items.Find(i => i.itemID == id);
				room.items.Remove(item);
				room.subItems.RemoveAll(s => s.itemID == id);
				if (item != null)
				{
					room.data.Remove(item.dataID);
				}
				ContentResult(room, SqlMessage.SQL_delItem_Result, r => r.SendGuid(id));
				return "item " + id + " deleted";
			}
			if (request == SqlMessage.SQL_delSubItem)
			{
				room.subItems.RemoveAll(s => s.subitemID == id);
				ContentResult(room, SqlMessage.SQL_delSubItem_Result, r => r.SendGuid(id));
				return "sub-item " + id + " deleted";
			}
			// the deleted ids, then the ids kept
			List<Guid> delete = new List<Guid>();
			int count = m.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				delete.Add(m.ReadGuid());
			}
			List<DBSubItem> gone = room.subItems.FindAll(s => s.itemID == id && delete.Contains(s.subitemID));
			room.subItems.RemoveAll(gone.Contains);
			ContentResult(room, SqlMessage.SQL_delItemSubItems_Result, r =>
			{
				r.SendGuid(id);
				r.SendInt32(gone.Count);
				gone.ForEach(s => { r.SendGuid(s.subitemID); r.SendGuid(s.dataID); });
			});
			return gone.Count + " sub-items of " + id + " deleted";
		}

		// an OP_CONTENT result to everyone in the room
		private void ContentResult(RoomState room, ushort result, Action<ObjectMsg> body)
		{
			Broadcast(room, null, OpMessage.OP_CONTENT, r => { r.SendUInt16(result); body(r); });
		}

		// u16 request, u16 code, string message
		private void ContentError(RoomUser u, ushort request, ResponseCode code)
		{
			Reply(u.link, OpMessage.OP_CONTENT_OPERATION_RESPONSE, r => { r.SendUInt16(request); r.SendUInt16((ushort)code); r.SendString(code == ResponseCode.Success ? "" : code.ToString()); });
		}
	}
}
