namespace Base
{
	public static partial class Util
	{
		static public bool IsELLETOR = false;

		/// <summary>
		/// Side of a square control (app menu button), in device-independent pixels.
		/// </summary>
		public const double DefaultCtrlSize_DP = 48;

		/// <summary>
		/// The byte OP_ROOM_OFFER_RESPONSE_V2 carries.
		/// </summary>
		public enum YesNo
		{
			NO = 0,
			YES = 1
		}

		/// <summary>
		/// Link kinds for OP_GET_URL_FOR_LONG_ITEM.
		/// </summary>
		public enum UrlList
		{
			MYROOM_PORTAL = (int)UrlType.UserHomePage
		}

		public enum SubType
		{
			DeleteAccountRequest = (int)UrlType.DeleteAccount
		}

		/// <summary>
		/// Thread-message codes the room page's views send: 39 is the tap on a view (Notes, Table,
		/// UrlView, and the whiteboard as its WB_CLICKED), 50 asks App for a quick key.
		/// </summary>
		public enum PublicOpcodes
		{
			POPCODE_MOUSE = 39,
			POPCODE_RMS_REQ_QUICK_KEY = 50
		}

		public enum ROOMPAGE_MSG
		{
			OPEN_LAST_CONTENT = (int)PublicOpcodes.POPCODE_MOUSE
		}

		public enum ThreadMessageType
		{
			ENABLE_TASK_VIEW = (int)PublicOpcodes.POPCODE_MOUSE
		}

		/// <summary>
		/// The state OP_RECORDING carries.
		/// </summary>
		public enum RecordingState
		{
			OFF = 0,
			STARTED = 1,
			PAUSED = 2
		}
	}
}
