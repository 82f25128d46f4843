using System;
using System.Collections.Generic;
using Base;

namespace Vclient
{
	/// <summary>
	/// One contact. Wire (see BuddyRecord): u64 buddyId, u64 groupId, string firstName, lastName,
	/// displayName, email, phone, country, company, byte presenceState, byte userMode,
	/// string presenceString, u64 imageTimeStamp, u64 chatRoomId, byte pendingState,
	/// byte pendingChat.
	/// </summary>
	public class Buddy
	{
		public ulong buddyId;
		public ulong groupId;
		public string firstName = "";
		public string lastName = "";
		public string displayName = "";
		public string email = "";
		public string phone = "";
		public string country = "";
		public string company = "";
		public Util.PresenceState presenceState = Util.PresenceState.OfflineState;
		public Util.UserMode userMode = Util.UserMode.OfflineMode;
		public string presenceString = "";
		public ulong imageTimeStamp;
		public byte[] imageBuf;
		public int imageSize;
		public ulong chatRoomId;
		public Util.PendingBuddyState pendingState;
		public int pendingChat;

		public string statusIconString
		{
			get
			{
				if (presenceState == Util.PresenceState.OfflineState || userMode == Util.UserMode.OfflineMode)
				{
					return "statusOffline.png";
				}
				if (presenceState == Util.PresenceState.AFKstate || userMode == Util.UserMode.AwayMode)
				{
					return "statusAway.png";
				}
				return userMode == Util.UserMode.DoNotDisturbMode ? "statusDoNotDisturb.png" : "statusAvailable.png";
			}
		}

		public void ChangePresenceState(Util.PresenceState aPresenceState, Util.UserMode aUserMode, string aPresenceString)
		{
			presenceState = aPresenceState;
			userMode = aUserMode;
			presenceString = aPresenceString ?? "";
		}

		public void send(ObjectMsg msg)
		{
			msg.SendUInt64(buddyId);
			msg.SendUInt64(groupId);
			msg.SendString(firstName);
			msg.SendString(lastName);
			msg.SendString(displayName);
			msg.SendString(email);
			msg.SendString(phone);
			msg.SendString(country);
			msg.SendString(company);
			msg.SendByte((byte)presenceState);
			msg.SendByte((byte)userMode);
			msg.SendString(presenceString);
			msg.SendUInt64(imageTimeStamp);
			msg.SendUInt64(chatRoomId);
			msg.SendByte((byte)pendingState);
			msg.SendByte((byte)pendingChat);
		}

		public void recv(ObjectMsg msg)
		{
			buddyId = msg.ReadUInt64();
			groupId = msg.ReadUInt64();
			firstName = msg.ReadString();
			lastName = msg.ReadString();
			displayName = msg.ReadString();
			email = msg.ReadString();
			phone = msg.ReadString();
			country = msg.ReadString();
			company = msg.ReadString();
			presenceState = (Util.PresenceState)msg.ReadByte();
			userMode = (Util.UserMode)msg.ReadByte();
			presenceString = msg.ReadString();
			imageTimeStamp = msg.ReadUInt64();
			chatRoomId = msg.ReadUInt64();
			pendingState = (Util.PendingBuddyState)msg.ReadByte();
			pendingChat = msg.ReadByte();
		}
	}

	public class BuddyGroup
	{
		public ulong groupId;
		public string groupName = "";
		public bool IsExpanded = true;
		public List<Buddy> buddies = new List<Buddy>();
	}

	/// <summary>
	/// The contact list. OP_GET_PRESENCE_INFO_RESP starts with it (RecvBuddies; SendBuddies writes
	/// the same): u64 userId, u16 seq, u16 nGroups, nGroups x {u64 groupId, string name},
	/// u16 nBuddies, nBuddies x Buddy. A buddy with a pendingState to answer (asked, declined,
	/// deleted) goes to pendingList, every other one, a contact the user asked among them, to its group.
	/// </summary>
	public class BuddyRecord
	{
		public bool ShowOfflineContacts = true;
		public bool ShowContactPictures = true;
		public List<BuddyGroup> buddyGroups = new List<BuddyGroup>();
		public List<Buddy> pendingList = new List<Buddy>();
		public int m_buddyCount;

		public void RecvBuddies(ObjectMsg msg, string collapsedGroups)
		{
			List<string> collapsed = new List<string>(collapsedGroups.Split(','));
			msg.ReadUInt64();	// my user id
			msg.ReadUInt16();	// sequence
			buddyGroups.Clear();
			pendingList.Clear();
			m_buddyCount = 0;
			int groupCount = msg.ReadUInt16();
			for (int i = 0; i < groupCount; i++)
			{
				BuddyGroup group = new BuddyGroup();
				group.groupId = msg.ReadUInt64();
				group.groupName = msg.ReadString();
				group.IsExpanded = !collapsed.Contains(group.groupId.ToString());
				buddyGroups.Add(group);
			}
			int buddyCount = msg.ReadUInt16();
			for (int i = 0; i < buddyCount; i++)
			{
				Buddy buddy = new Buddy();
				buddy.recv(msg);
				BuddyGroup group = FindBuddyGroup(buddy.groupId);
				if (buddy.pendingState != Util.PendingBuddyState.NotPending && buddy.pendingState != Util.PendingBuddyState.VPEND_PENDING)
				{
					pendingList.Add(buddy);
				}
				else if (group != null)
				{
					group.buddies.Add(buddy);
					m_buddyCount++;
				}
			}
		}

		public void SendBuddies(ObjectMsg msg, ulong userId, ushort seq)
		{
			msg.SendUInt64(userId);
			msg.SendUInt16(seq);
			msg.SendUInt16((ushort)buddyGroups.Count);
			List<Buddy> all = new List<Buddy>();
			foreach (BuddyGroup group in buddyGroups)
			{
				msg.SendUInt64(group.groupId);
				msg.SendString(group.groupName);
				all.AddRange(group.buddies);
			}
			all.AddRange(pendingList);
			msg.SendUInt16((ushort)all.Count);
			foreach (Buddy buddy in all)
			{
				buddy.send(msg);
			}
		}

		public Buddy FindBuddy(ulong aBuddyId)
		{
			foreach (BuddyGroup group in buddyGroups)
			{
				Buddy buddy = group.buddies.Find(b => b.buddyId == aBuddyId);
				if (buddy != null)
				{
					return buddy;
				}
			}
			return pendingList.Find(b => b.buddyId == aBuddyId);
		}

		public Buddy FindBuddyByEmail(string aEmail)
		{
			foreach (BuddyGroup group in buddyGroups)
			{
				Buddy buddy = group.buddies.Find(b => string.Equals(b.email, aEmail, StringComparison.OrdinalIgnoreCase));
				if (buddy != null)
				{
					return buddy;
				}
			}
			return null;
		}

		public BuddyGroup FindBuddyGroup(ulong aGroupId)
		{
			return buddyGroups.Find(g => g.groupId == aGroupId);
		}

		public BuddyGroup FindBuddyGroupByName(string aGroupName)
		{
			return buddyGroups.Find(g => g.groupName == aGroupName);
		}

		public ulong getFirstGroupId()
		{
			return buddyGroups.Count > 0 ? buddyGroups[0].groupId : 0;
		}

		public void DeletePendingBuddy(ulong aBuddyId)
		{
			pendingList.RemoveAll(b => b.buddyId == aBuddyId);
		}

		public void ToggleShowOfflineContacts()
		{
			ShowOfflineContacts = !ShowOfflineContacts;
		}

		public void ToggleShowContactPictures()
		{
			ShowContactPictures = !ShowContactPictures;
		}

		public void SetBuddyGroupExpanded(ulong aGroupId, bool aIsExpanded)
		{
			BuddyGroup group = FindBuddyGroup(aGroupId);
			if (group != null)
			{
				group.IsExpanded = aIsExpanded;
			}
		}

		public void ExpandAllBuddyGroups()
		{
			buddyGroups.ForEach(g => g.IsExpanded = true);
		}

		public void CollapseAllBuddyGroups()
		{
			buddyGroups.ForEach(g => g.IsExpanded = false);
		}
	}
}
