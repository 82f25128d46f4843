// Stand-in server's data, as data.json holds it; what changes while the server runs stays in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Content;
using Newtonsoft.Json;

namespace RoomServer
{
	public class Data
	{
		public string baseUrl = "";
		public Dictionary<string, string> clientUrls = new Dictionary<string, string>();
		public Dictionary<string, string> clientConfig = new Dictionary<string, string>();
		public ulong tryItRoom;
		public List<Organization> organizations = new List<Organization>();
		public List<User> users = new List<User>();
		public List<Device> devices = new List<Device>();
		public List<RoomGroup> roomGroups = new List<RoomGroup>();
		public List<Room> rooms = new List<Room>();
		public List<RoomKey> roomKeys = new List<RoomKey>();
		public List<ContactGroup> contactGroups = new List<ContactGroup>();
		public List<Contact> contacts = new List<Contact>();
		public List<Notification> notifications = new List<Notification>();

		public static Data Load(string path)
		{
			return JsonConvert.DeserializeObject<Data>(File.ReadAllText(path));
		}

		public User FindUser(ulong id)
		{
			return users.Find(u => u.id == id);
		}

		public Room FindRoom(ulong id)
		{
			return rooms.Find(r => r.id == id);
		}

		public RoomKey FindKey(string key)
		{
			return roomKeys.Find(k => string.Equals(k.key, key, StringComparison.OrdinalIgnoreCase) && (k.expires == null || k.expires > DateTime.Now));
		}

		public ulong MaxId()
		{
			return users.Select(u => u.id).Concat(rooms.Select(r => r.id)).Concat(roomGroups.Select(g => g.id))
				.Concat(contactGroups.Select(g => g.id)).Concat(notifications.Select(n => n.id)).DefaultIfEmpty().Max();
		}
	}

	public class Organization
	{
		public uint id;
		public string name;
	}

	public class User
	{
		public ulong id;
		public string email = "";
		public string password = "";
		public string first = "";
		public string last = "";
		public string phone = "";
		public string country = "";
		public string company = "";
		public string lang = "en";
		public uint org;
		public int maxOwnedRooms;
		public bool guest;
		// signs in on the portal (single sign-on) instead of with a password
		public bool sso;

		[JsonIgnore]
		public string DisplayName
		{
			get { return (first + " " + last).Trim(); }
		}
	}

	/// <summary>
	/// A device registered to an organisation logs on with its token as the user named here.
	/// A pending device waits for the user's acceptance; via is the token of the device that
	/// asked for an additional registration.
	/// </summary>
	public class Device
	{
		public string deviceId = "";
		public string token;
		public string name = "";
		public uint org;
		public ulong user;
		public bool pending;
		public string via;
	}

	public class RoomGroup
	{
		public ulong id;
		public ulong owner;
		public string name;
	}

	/// <summary>
	/// Owner, members and offered users by id; an organisation room is open to every user of
	/// the organisation. content seeds the room's content tree. type is a Util.RoomType number:
	/// an instant-message room (77) is two contacts' 1:1 room, not listed among the rooms.
	/// </summary>
	public class Room
	{
		public ulong id;
		public string name;
		public ulong owner;
		public ulong group;
		public uint org;
		public ushort type = (ushort)Base.Util.RoomType.StdVroomType;
		public ushort maxUsers = 25;
		public ulong contentLimit = 100000000;
		public List<ulong> members = new List<ulong>();
		public List<ulong> offered = new List<ulong>();
		public List<ulong> favorites = new List<ulong>();
		public List<ContentSeed> content = new List<ContentSeed>();
	}

	/// <summary>
	/// The item's data block is text, or data (base64) in the form the client reads it;
	/// subItems are its parts (whiteboard marks, task-list steps).
	/// </summary>
	public class ContentSeed
	{
		public string name;
		public CONTENT_TYPE type;
		public string text;
		public string data;
		public string folder;
		public Dictionary<string, string> tags = new Dictionary<string, string>();
		public List<SubItemSeed> subItems = new List<SubItemSeed>();
	}

	/// <summary>
	/// blob: the sub-item's own bytes, data: its data block (a step's picture), both base64.
	/// </summary>
	public class SubItemSeed
	{
		public CONTENT_TYPE type;
		public string blob;
		public string data;
	}

	/// <summary>
	/// type is a Util.RoomKeyType number, role a Util.MeetingRoleType number; no expiry is forever.
	/// </summary>
	public class RoomKey
	{
		public string key;
		public ulong room;
		public byte type = 5;
		public byte role = 3;
		public string description = "";
		public DateTime? expires;
	}

	public class ContactGroup
	{
		public ulong id;
		public ulong owner;
		public string name;
	}

	/// <summary>
	/// owner's entry for contact, with a Util.PendingBuddyState number (0: accepted); pendingChat:
	/// contact wrote in their 1:1 room while owner was not in it (in memory).
	/// </summary>
	public class Contact
	{
		public ulong owner;
		public ulong contact;
		public ulong group;
		public byte pending;
		public byte pendingChat;
	}

	public class Notification
	{
		public ulong id;
		public ulong user;
		public string url = "";
		public string headline = "";
		public string message = "";
		public bool expires;
	}
}
