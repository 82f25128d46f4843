using System.Collections.Generic;
using Base;

namespace Vclient
{
	public class MySize
	{
		public int width;
		public int height;

		public MySize(int aWidth, int aHeight)
		{
			width = aWidth;
			height = aHeight;
		}
	}

	/// <summary>
	/// Where a timer or survey shows: the main area (0) or the left one (1), the target byte of
	/// a selected item.
	/// </summary>
	public enum DisplayArea : byte
	{
		LocalDisplay = 0,
		LeftDisplay = 1,
		RIGHT = LocalDisplay,
		LEFT = LeftDisplay
	}

	public enum ContentUploadState
	{
		Uploading,
		Finished,
		Failed
	}

	/// <summary>
	/// The invite lists below arrive as JSON (OP_GET_CONTACTS_RESP,
	/// OP_GET_INVITE_ROLES_AND_OPTIONS_RESP), read into these classes by name.
	/// </summary>
	public class InviteContactModel
	{
		public string Name { get; set; }
		public string Email { get; set; }
		public string Phone { get; set; }
		public ulong ContactId { get; set; }
		public string RoleId { get; set; }
	}

	public class InviteContactsGroup
	{
		public string Type { get; set; }
		public string Name { get; set; }
		public List<InviteContactModel> Contacts { get; set; }
		public List<InviteContactsGroup> ChildGroups { get; set; }
	}

	public class InviteOptionDetails
	{
		public enum InviteType
		{
			EMAIL = 0,
			MYROOM_POPUP = 1
		}

		public InviteType Type { get; set; }
	}

	public class InviteRole
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string InviteKey { get; set; }
		public List<InviteOptionDetails> Options { get; set; } = new List<InviteOptionDetails>();
	}

	public class InviteeRolesOptions
	{
		public ulong InviteeUserId { get; set; }
		public string InviteeEmail { get; set; }
		public string InviteeDescription { get; set; }
		public Util.UserMode InviteeMyRoomStatus { get; set; }
		public List<InviteRole> InviteRolesOptions { get; set; } = new List<InviteRole>();
	}

	/// <summary>
	/// One line of the menu the server offers for an identified item (JSON, read by name).
	/// Parameters carry the line's values, e.g. ItemId, RoomId or Url.
	/// </summary>
	public class IdentifiedItemMenuItem
	{
		public enum MenuType
		{
			LABEL_MENU = 0,
			SEPARATOR = 1,
			CONTENT_LIST_ITEM = 2,
			MOVE_TO_ROOM_MENU = 3,
			CONTACT_PERSON_MENU = 4,
			LIST_ITEM_CLICK = 5,
			BROWSER_LINK = 6
		}

		public uint Id { get; set; }
		public string DisplayName { get; set; }
		public MenuType Type { get; set; }
		public Dictionary<string, object> Parameters { get; set; }
	}

	/// <summary>
	/// The request code and error code of OP_CONTENT_OPERATION_RESPONSE.
	/// </summary>
	public enum ContentRequestCodes : ushort
	{
		eGET_SEARCH_TAGS = SqlMessage.SQL_getSearchTags,
		eMODIFY_SEARCH_TAG = SqlMessage.SQL_modifySearchTags
	}

	public enum ErrorMessages : ushort
	{
		eNO_ITEM_PERMISSION = (ushort)Util.ErrorCode.ERR_NO_PERMISSION
	}
}
