using System;

namespace Base.Content
{
	/// <summary>
	/// Kind of a content item, sub-item or data block, sent as u16. The names after the first
	/// block are other names the pages use for the same kinds.
	/// </summary>
	public enum CONTENT_TYPE : ushort
	{
		unknown = 0,
		EMPTY = 1,
		eUserFolder = 2,
		eFileShareFolder = 3,
		eMail = 4,
		eBackground = 5,
		eFile = 6,
		eWhiteboard = 7,
		eMuteMyside = 8,
		eWID = 9,
		eTimerCenter = 10,
		eTimerLeft = 11,
		eSurveyCenter = 12,
		eSurveyLeft = 13,
		eURL = 14,
		eWebURL = 15,
		eWebURLTour = 16,
		eURLTour = 17,
		eWebContent = 18,
		eWhiteboardMemTable = 19,
		eMemoryTable = 20,
		eSharedFileURL = 21,
		eSharedAvatarURL = 22,
		eSharedFileList = 23,
		eSharedFileMemTable = 24,
		eTaskList = 25,
		eHostedVideo = 26,
		eTaskItem = 27,
		eTaskViewer = 28,
		eError = 29,
		MEDIA_CONTROL_INFO = 30,
		AUDIO = 31,
		VIDEO = 32,
		ANNOTATION = 33,
		WB_ZORDER = 34,
		ROOMITEM = 35,
		CONTENT_BOARD_ONFLY = 36,
		CONTENT_PHOTO_ONFLY = 37,

		UNKNOWN = unknown,
		None = eError,
		Folder = eUserFolder, CONTENT_TYPE_FOLDER = eUserFolder,
		CONTENT_TYPE_FOLDER_FAVORITE = eFileShareFolder,
		CONTENT_TYPE_VIDEOMAIL = eMail,
		IMAGE = eBackground, CT_IMAGE = eBackground, CONTENT_TYPE_IMAGE = eBackground,
		CONTENT_TYPE_FILE = eFile, DOCUMENT = eFile, UNKNOWNFILE = eFile, binary = eFile,
		CONTENT_TYPE_HTML = eWhiteboard, CONTENT_TYPE_NOTE = eWhiteboard, Notes = eWhiteboard, NOTES = eWhiteboard,
		CONTENT_TYPE_FAVORITE_HTML = eMuteMyside, CONTENT_TYPE_NOTE_TEXT = eMuteMyside, TEXT_NOTES = eMuteMyside, TaskJsonNotes = eMuteMyside,
		CONTENT_TYPE_WHITEBOARD = eWID, WHITEBOARD = eWID, WhiteboardJson = eWID,
		CONTENT_TYPE_TIMER = eTimerCenter, TIMER = eTimerCenter, Timer = eTimerCenter, COUNTDOWN = eTimerCenter,
		CONTENT_TYPE_FAVORITE_TIMER = eTimerLeft, TIMER_LEFT = eTimerLeft, LeftTimer = eTimerLeft, LEFTTIMER = eTimerLeft,
		CONTENT_TYPE_SURVEY = eSurveyCenter, SURVEY = eSurveyCenter, SURVEY_CENTER = eSurveyCenter, WygiwygSurvey = eSurveyCenter,
		CONTENT_TYPE_FAVORITE_SURVEY = eSurveyLeft, SURVEY_LEFT = eSurveyLeft, LeftWygiwygSurvey = eSurveyLeft, LEFTSURVEY = eSurveyLeft,
		CONTENT_TYPE_TASK_ITEM = eURL, Url = eURL,
		CONTENT_TYPE_FAVORITE_URL = eWebURL, UrlData = eWebURL,
		CONTENT_TYPE_WEBTOUR_HTML = eWebURLTour, SassUrl = eWebURLTour,
		CONTENT_TYPE_FAVORITE_WEBTOUR_HTML = eURLTour, HtmlSassUrl = eURLTour,
		CONTENT_TYPE_PROFILE_QUESTION = eWebContent, Profile = eWebContent, PROFILE = eWebContent, PRESENCE = eWebContent,
		CONTENT_TYPE_SURVEY_QUESTION_LIST = eWhiteboardMemTable,
		CONTENT_TYPE_PROFILE_QUESTION_TABLE = eMemoryTable, Table = eMemoryTable, TABLE = eMemoryTable, CT_TABLE = eMemoryTable,
		CONTENT_TYPE_FAVORITE_TASK_ITEM = eSharedFileURL,
		CONTENT_TYPE_FAVORITE_PROFILE_QUESTION = eSharedAvatarURL,
		CONTENT_TYPE_FAVORITE_SURVEY_QUESTION_LIST = eSharedFileList,
		CONTENT_TYPE_FAVORITE_PROFILE_QUESTION_TABLE = eSharedFileMemTable,
		TaskList = eTaskList, TASK = eTaskList, TASK_VIEW = eTaskList, CT_TASKVIEW = eTaskList,
		HostedVideo = eHostedVideo, CONTENT_TYPE_HOSTED_VIDEO = eHostedVideo,
		TaskJson = eTaskViewer,
		PcmAudio = AUDIO
	}

	/// <summary>
	/// A node of the room's content tree.
	/// Wire: Guid itemID, Guid parentID, Guid dataID, u16 type, string name, i32 sortIdx.
	/// </summary>
	public class DBItem
	{
		public Guid itemID;
		public Guid parentID;
		public Guid dataID;
		public string name = string.Empty;
		public CONTENT_TYPE type;
		public int sortIdx;

		public void send(ObjectMsg msg)
		{
			msg.SendGuid(itemID);
			msg.SendGuid(parentID);
			msg.SendGuid(dataID);
			msg.SendUInt16((ushort)type);
			msg.SendString(name);
			msg.SendInt32(sortIdx);
		}

		public void recv(ref ObjectMsg msg)
		{
			itemID = msg.ReadGuid();
			parentID = msg.ReadGuid();
			dataID = msg.ReadGuid();
			type = (CONTENT_TYPE)msg.ReadUInt16();
			name = msg.ReadString();
			sortIdx = msg.ReadInt32();
		}
	}

	/// <summary>
	/// A part of an item (annotation, z-order, thumbnail...) with its own small blob.
	/// Wire: Guid subitemID, Guid itemID, Guid dataID, u64 roomId, u16 type, i32 dataSize,
	/// i32 size, size bytes.
	/// </summary>
	public class DBSubItem
	{
		public Guid subitemID;
		public Guid itemID;
		public Guid dataID;
		public ulong roomId;
		public CONTENT_TYPE type;
		public int dataSize;
		public byte[] blob = new byte[0];
		public int size;

		public DBSubItem()
		{
		}

		public DBSubItem(DBSubItem other)
			: this(other.subitemID, other.itemID, other.roomId, other.type, other.blob, other.size, other.dataID, other.dataSize)
		{
		}

		public DBSubItem(Guid aSubitemId, Guid aItemId, ulong aRoomId, CONTENT_TYPE aType, byte[] aBlob, int aSize, Guid aDataId = default(Guid), int aDataSize = 0)
		{
			subitemID = aSubitemId;
			itemID = aItemId;
			roomId = aRoomId;
			type = aType;
			dataID = aDataId;
			dataSize = aDataSize;
			blob = new byte[aSize];
			if (aSize > 0)
			{
				Array.Copy(aBlob, blob, aSize);
			}
			size = aSize;
		}

		public void send(ObjectMsg msg)
		{
			msg.SendGuid(subitemID);
			msg.SendGuid(itemID);
			msg.SendGuid(dataID);
			msg.SendUInt64(roomId);
			msg.SendUInt16((ushort)type);
			msg.SendInt32(dataSize);
			msg.SendInt32(size);
			msg.SendBytes(blob, size);
		}

		public void recv(ref ObjectMsg msg)
		{
			subitemID = msg.ReadGuid();
			itemID = msg.ReadGuid();
			dataID = msg.ReadGuid();
			roomId = msg.ReadUInt64();
			type = (CONTENT_TYPE)msg.ReadUInt16();
			dataSize = msg.ReadInt32();
			size = msg.ReadInt32();
			blob = size > 0 ? msg.ReadBytes(size) : new byte[0];
		}
	}

	/// <summary>
	/// The data block of an item. Wire: Guid dataID, i32 type, i32 size, size bytes (the layout
	/// OP_TEXT_NOTES carries too). Empty when size is 0.
	/// </summary>
	public class DBData
	{
		public Guid dataID;
		public CONTENT_TYPE type;
		public byte[] blob = new byte[0];
		public int size;

		public DBData()
		{
		}

		public DBData(Guid aDataId, CONTENT_TYPE aType, byte[] aBlob, int aSize)
		{
			dataID = aDataId;
			type = aType;
			setData(aBlob, aSize);
		}

		/// <summary>
		/// Types whose data never changes once stored, so a cached copy stays good.
		/// </summary>
		public static bool ImmutableObject(CONTENT_TYPE aType)
		{
			switch (aType)
			{
				case CONTENT_TYPE.eBackground:
				case CONTENT_TYPE.eFile:
				case CONTENT_TYPE.eMail:
				case CONTENT_TYPE.eWID:
				case CONTENT_TYPE.eHostedVideo:
				case CONTENT_TYPE.AUDIO:
				case CONTENT_TYPE.VIDEO:
					return true;
				default:
					return false;
			}
		}

		public bool isEmpty()
		{
			return size == 0;
		}

		public void setData(byte[] aBlob, int aSize)
		{
			blob = new byte[aSize];
			if (aSize > 0)
			{
				Array.Copy(aBlob, blob, aSize);
			}
			size = aSize;
		}

		public void clearData()
		{
			blob = new byte[0];
			size = 0;
		}

		public void send(ObjectMsg msg)
		{
			msg.SendGuid(dataID);
			msg.SendInt32((int)type);
			msg.SendInt32(size);
			msg.SendBytes(blob, size);
		}

		public void recv(ref ObjectMsg msg)
		{
			dataID = msg.ReadGuid();
			type = (CONTENT_TYPE)msg.ReadInt32();
			size = msg.ReadInt32();
			blob = size > 0 ? msg.ReadBytes(size) : new byte[0];
		}
	}
}
