namespace MyRoom
{
	public enum MessageId
	{
		IDS_MSG_MYROOM_MESSAGE
	}

	/// <summary>
	/// Text for a message id, in the app's current language.
	/// </summary>
	public static class LangUtil
	{
		public static string GetMessage(MessageId aId)
		{
			switch (aId)
			{
				case MessageId.IDS_MSG_MYROOM_MESSAGE:
				default:
					return MiroBex.Resx.AppResources.Title_MyRoomMessage;
			}
		}
	}
}

namespace MiroBex
{
	public static class MyRoom
	{
		/// <summary>
		/// The menu entry that ContextMenu shows as a divider (HomePage adds it to its menus).
		/// </summary>
		public const string InsertSeparator = "InsertSeparator";
	}
}
