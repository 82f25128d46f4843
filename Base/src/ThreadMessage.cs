using System.Collections.Generic;

namespace Base
{
	/// <summary>
	/// A code plus the values appended to it, read back in the same order with NextMessage.
	/// Sockets post 1/2/7 to their owner; ManagerClient posts the TM_/TOAST_/TOANDFROM_ codes to
	/// the app, whose switch in App.MessageFromManager uses the same numbers.
	/// </summary>
	public class ThreadMessage
	{
		public enum OP
		{
			CONNECTED = 1,
			DISCONNECTED = 2,
			RUDP_CONNECTED = 3,
			NETWORK_MSG = 7
		}

		// socket to owner
		public const int TM_CONNECTED = 1;
		public const int TM_ABOUT_TO_DIE = 2;
		public const int TM_NETWORK = 7;

		// ManagerClient to app
		public const int TOAST_LOGONED = 6;
		public const int TOAST_MS_ENTER_ROOM_RESPONSE = 8;
		public const int TM_DEVICE_REGKEY_CREATED = 17;
		public const int TM_DEVICE_REGKEY_PENDING = 18;
		public const int TOAST_ERROR_RESPONSE = 20;
		public const int TOAST_LOGON_FAILED = 20;
		public const int TM_CLIENT_CONFIG_SETTINGS = 24;
		public const int TOAST_BAD_VERSION = 25;
		public const int TM_SHOW_SETTINGS_BOX = 26;
		public const int TM_SOCKET_ERROR = 27;
		public const int TM_SHOW_TOAST = 28;
		public const int TOANDFROM_GET_USER_INFO_RESP = 32;
		public const int TOAST_UPLOAD_LOG_RESULT = 33;
		public const int TOAST_RECEIVE_ROOM_INVITE = 34;
		public const int TOAST_MOVE_TO_ROOM = 35;
		public const int TM_CONNECT = 36;
		public const int TOANDFROM_OP_GET_ROOM_KEYS_RESPONSE_V2 = 38;
		public const int TOANDFROM_OP_DO_TEXT_TRANS_RESP = 38;
		public const int TOANDFROM_OP_GET_SPEECH_KEY_RESP = 38;
		public const int TOAST_LOGON_ELSEWHERE = 53;
		public const int TM_DISPLAY_NAME_CHANGED = 54;
		public const int TOAST_CANCEL_DRAG_INTO_REQUEST = 55;
		public const int TOAST_REGKEY_RESPONSE = 57;
		public const int TOAST_DEVICE_REG_PENDING = 58;
		public const int TOAST_DEVICE_ORGS_RESPONSE = 59;
		public const int TOAST_NOTIFY_MESSAGE = 60;
		public const int TOAST_STANDARDIZED_NOTIFY_MESSAGE = 61;
		public const int TM_SUPPORT_AGENT_CLIENT_REQUEST = 62;
		public const int TOAST_GET_CLIENT_URLS = 64;
		public const int TOAST_ACCT_LOGON_INFO_RESP = 65;
		public const int TOAST_SETUP_PORTAL_LOGON_RESP = 66;
		public const int TOAST_AUTHORIZATION_RESP = 67;
		public const int TOAST_RESET_PASSWORD = 68;
		public const int TM_INVITE_DECLINED = 70;
		public const int TM_CHANGE_CONNECTION_STATUS = 71;
		public const int TM_URL_FOR_LONG_ITEM = 72;
		public const int TOAST_TRY_IT_REQUEST_RESPONSE = 74;

		// internal to ManagerClient
		public const int TM_CHECK_EXPIRED_KEYROOMS = 80;
		// compared with the network opcode
		public const int TM_LOGON_ELSEWHERE = OpMessage.OP_LOGON_ELSEWHERE;

		// camera to encoder
		public const int OPCODE_FRAME_TO_ENC = 10;
		public const int OPCODE_REPORT_FPS = 12;

		public int m_opcode;
		public object target;
		private List<object> m_args = new List<object>();
		private int m_next;

		public ThreadMessage(int opcode)
		{
			m_opcode = opcode;
		}

		public void Append(object arg)
		{
			m_args.Add(arg);
		}

		/// <summary>
		/// The next appended value, or null once all have been read.
		/// </summary>
		public object NextMessage()
		{
			return m_next < m_args.Count ? m_args[m_next++] : null;
		}

		public bool HasMore()
		{
			return m_next < m_args.Count;
		}
	}
}
