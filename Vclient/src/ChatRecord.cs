using Base;

namespace Vclient
{
	/// <summary>
	/// One chat line, the body of OP_CHAT_LINE (and of each frame in OP_CHAT_BULK): string
	/// displayName, string text, string fontFamily, u64 userId, string lang, i64 fileTime (the
	/// sender's DateTime.ToFileTime), byte type.
	/// </summary>
	public class ChatRecord
	{
		public enum CHAT_TYPE : byte
		{
			FREE_TEXT = 0
		}

		public string displayName = "";
		public string text = "";
		public string fontFamily = "";
		public ulong userId;
		public string lang = "";
		public long fileTime;
		public CHAT_TYPE type;

		public ChatRecord()
		{
		}

		public ChatRecord(string aDisplayName, string aText, string aFontFamily, ulong aUserId, string aLang, long aFileTime, CHAT_TYPE aType)
		{
			displayName = aDisplayName;
			text = aText;
			fontFamily = aFontFamily;
			userId = aUserId;
			lang = aLang;
			fileTime = aFileTime;
			type = aType;
		}

		public void send(ObjectMsg msg)
		{
			msg.SendString(displayName);
			msg.SendString(text);
			msg.SendString(fontFamily);
			msg.SendUInt64(userId);
			msg.SendString(lang);
			msg.SendInt64(fileTime);
			msg.SendByte((byte)type);
		}

		public void recv(ObjectMsg msg)
		{
			displayName = msg.ReadString();
			text = msg.ReadString();
			fontFamily = msg.ReadString();
			userId = msg.ReadUInt64();
			lang = msg.ReadString();
			fileTime = msg.ReadInt64();
			type = (CHAT_TYPE)msg.ReadByte();
		}
	}
}
