namespace Base
{
	/// <summary>
	/// The names ManagerClient and the sockets use for OpMessage codes.
	/// </summary>
	public partial class ObjectMsg
	{
		public const ushort OP_ACK_USER_NOTIFY_V2 = OpMessage.OP_USER_NOTIFY_ACKNOWLEDGE;
		public const ushort OP_ADDL_DEVICE_REG_PENDING = OpMessage.OP_ADDL_DEVICE_REG_PENDING;
		public const ushort OP_ADD_BUDDY = OpMessage.OP_PRESENCE_ADD_BUDDY;
		public const ushort OP_ADD_BUDDY_GROUP = OpMessage.OP_PRESENCE_ADD_GROUP;
		public const ushort OP_ADD_BUDDY_RESP = OpMessage.OP_PRESENCE_ADD_BUDDY_RESP;
		public const ushort OP_AUTHORIZATION_RESP = OpMessage.OP_AUTHORIZATION_RESP;
		public const ushort OP_BUDDY_INVITE = OpMessage.OP_PRESENCE_INVITE_USER;
		public const ushort OP_CANCEL_DRAG_INTO_ROOM = OpMessage.OP_CANCEL_DRAG_INTO_ROOM;
		public const ushort OP_CHANGE_PRESENCE = OpMessage.OP_AFK_STATUS;
		public const ushort OP_CLIENT_CONFIG_SETTINGS = OpMessage.OP_CLIENT_CONFIG_SETTINGS;
		public const ushort OP_COMPLETE_ADDL_DEVICE_REG = OpMessage.OP_ADDL_DEVICE_REG_COMPLETE;
		public const ushort OP_COMPLETE_ADDL_DEVICE_REG_PREAUTH = OpMessage.OP_ADDL_DEVICE_REG_COMPLETE_PRE_AUTH;
		public const ushort OP_COMPLETE_ADDL_DEVICE_REG_RESPONSE = OpMessage.OP_ADDL_DEVICE_REG_KEY_RESPONSE;
		public const ushort OP_COMPLETE_DEVICE_REGISTRATION = OpMessage.OP_DEVICE_COMPLETE_REG;
		public const ushort OP_COMPLETE_SERVER_SIDE_LOGON = OpMessage.OP_COMPLETE_SERVER_SIDE_LOGON;
		public const ushort OP_CREATE_ROOM_KEYS = OpMessage.OP_CREATE_ROOM_KEYS_V2;
		public const ushort OP_DECLINE_DRAG_INTO_ROOM = OpMessage.OP_DECLINE_DRAG_INTO_ROOM;
		public const ushort OP_DELETE_BUDDY = OpMessage.OP_PRESENCE_DEL_BUDDY;
		public const ushort OP_DELETE_BUDDY_GROUP = OpMessage.OP_PRESENCE_DEL_GROUP;
		public const ushort OP_DEVICE_REGKEY_CREATED = OpMessage.OP_DEVICE_REGKEY_CREATED;
		public const ushort OP_DEVICE_REGKEY_PENDING = OpMessage.OP_DEVICE_REGKEY_PENDING;
		public const ushort OP_DEVICE_SIGN_ON = OpMessage.OP_LOGON_OPAQUE;
		public const ushort OP_DO_TEXT_TRANS_RESP = OpMessage.OP_DO_TEXT_TRANS_RESP;
		public const ushort OP_ENTER_ROOM_V2 = OpMessage.OP_ENTER_ROOM_BY_ROOMID;
		public const ushort OP_ENTER_ROOM_WITH_KEY_V2 = OpMessage.OP_ENTER_BY_QUICK_KEY;
		public const ushort OP_EVENTSVR_RESPONSE = OpMessage.OP_EVENTSVR_RESPONSE;
		public const ushort OP_FEDERATED_ID_LOGON_FAILED = OpMessage.OP_FEDERATED_IDENTITY_FAILED;
		public const ushort OP_FETCH_USER_NOTIFY_INFO = OpMessage.OP_USER_NOTIFY_REQUEST;
		public const ushort OP_FETCH_USER_NOTIFY_INFO_RESP = OpMessage.OP_USER_NOTIFICATION_INFO;
		public const ushort OP_GET_ACCT_LOGON_INFO = OpMessage.OP_GET_ACCT_LOGON_INFO;
		public const ushort OP_GET_ACCT_LOGON_INFO_RESP = OpMessage.OP_GET_ACCT_LOGON_INFO_RESP;
		public const ushort OP_GET_BUDDY_STATUS = OpMessage.OP_GET_BUDDY_STATUS;
		public const ushort OP_GET_CLIENT_URLS = OpMessage.OP_GET_CLIENT_URLS_REQUEST;
		public const ushort OP_GET_CLIENT_URLS_RESPONSE = OpMessage.OP_GET_CLIENT_URLS_RESPONSE;
		public const ushort OP_GET_DEVICE_ORGANIZATIONS_RESPONSE = OpMessage.OP_GET_DEVICE_ORGANIZATIONS_RESPONSE;
		public const ushort OP_GET_DEVICE_ORG_REQUEST = OpMessage.OP_DEVICE_ORG_REQUEST;
		public const ushort OP_GET_DEVICE_ORG_RESPONSE = OpMessage.OP_DEVICE_ORG_RESPONSE;
		public const ushort OP_GET_PRESENCE_INFO_RESP = OpMessage.OP_GET_PRESENCE_INFO_RESP;
		public const ushort OP_GET_PRESENCE_INFO_V2 = OpMessage.OP_GET_PRESENCE_INFO;
		public const ushort OP_GET_ROOM_KEYS_RESPONSE_V2 = OpMessage.OP_GET_ROOM_KEYS_RESPONSE_V2;
		public const ushort OP_GET_ROOM_LIST_RESPONSE_V2 = OpMessage.OP_GET_ROOM_LIST_RESPONSE_V2;
		public const ushort OP_GET_SPEECH_KEY_RESP = OpMessage.OP_GET_SPEECH_KEY_RESP;
		public const ushort OP_GET_URL_FOR_LONG_ITEM = OpMessage.OP_GET_URL_FOR_LONG_ITEM;
		public const ushort OP_GET_USER_INFO_RESP = OpMessage.OP_GET_USER_INFO_RESP;
		public const ushort OP_GET_USER_INFO_V2 = OpMessage.OP_GET_USER_INFO;
		public const ushort OP_GET_USER_ROOM_AND_KEY_LIST = OpMessage.OP_GET_USER_ROOM_AND_KEY_LIST;
		public const ushort OP_GET_USER_ROOM_AND_KEY_RESPONSE = OpMessage.OP_GET_USER_ROOM_AND_KEY_LISTRESPONSE;
		public const ushort OP_GetPreAuthenticatedOptions = OpMessage.OP_GetPreAuthenticatedOptions;
		public const ushort OP_GetPreAuthenticatedOptionsResponse = OpMessage.OP_GetPreAuthenticatedOptionsResponse;
		public const ushort OP_GetTryItRoomRequest = OpMessage.OP_GetTryItRoomRequest;
		public const ushort OP_GetTryItRoomRequestResponse = OpMessage.OP_GetTryItRoomRequestResponse;
		public const ushort OP_HANDSHAKE = OpMessage.OP_HANDSHAKE;
		public const ushort OP_HANDSHAKE_RESP = OpMessage.OP_HANDSHAKE_RESP;
		public const ushort OP_INVITE_TO_ROOM = OpMessage.OP_INVITE_USER_TO_ROOM;
		public const ushort OP_INVITE_USER_WS = OpMessage.OP_RECEIVE_ROOM_INVITE;
		public const ushort OP_LOGON_BY_EMAIL_V2 = OpMessage.OP_LOGON_EMAIL_V2;
		public const ushort OP_LOGON_BY_KEY = OpMessage.OP_LOGON_KEY;
		public const ushort OP_LOGON_SUCCESS = OpMessage.OP_LOGON_SUCCESS;
		public const ushort OP_MOVED_ENTER_ROOM_V2 = OpMessage.OP_MOVED_ENTER_ROOM;
		public const ushort OP_MOVE_BUDDY = OpMessage.OP_PRESENCE_UPDATE_BUDDY;
		public const ushort OP_MOVE_TO_ROOM = OpMessage.OP_MOVE_TO_ROOM;
		public const ushort OP_MS_ENTER_ROOM_REFUSED = OpMessage.OP_MS_ENTER_ROOM_REFUSED;
		public const ushort OP_MS_ENTER_ROOM_RES = OpMessage.OP_MS_ENTER_ROOM_RESPONSE;
		public const ushort OP_NOTIFY_USER = OpMessage.OP_NOTIFY_USER;
		public const ushort OP_NOTIFY_USER_STANDARDIZED_MESSAGE = OpMessage.OP_NOTIFY_USER_STANDARDIZED_MESSAGE;
		public const ushort OP_PRESENCE_SEARCH_RESP = OpMessage.OP_PRESENCE_SEARCH_RESP;
		public const ushort OP_PRE_AUTH_RESPONSE = OpMessage.OP_PRE_AUTH_RESPONSE;
		public const ushort OP_PROFILE_IMAGE = OpMessage.OP_PROFILE_IMAGE_REQUEST;
		public const ushort OP_PROFILE_IMAGE_RESP = OpMessage.OP_PROFILE_IMAGE_RESPONSE;
		public const ushort OP_PULLED_IN_ENTER_ROOM_V2 = OpMessage.OP_ENTER_ROOM_PULLED_IN_V2;
		public const ushort OP_REGISTER_PUSH_NOTIFICATIONS = OpMessage.OP_REGISTER_PUSH_NOTIFICATIONS;
		public const ushort OP_RENAME_BUDDY_GROUP = OpMessage.OP_PRESENCE_RENAME_GROUP;
		public const ushort OP_REQUEST_FOR_ADDL_DEV_REG_KEY = OpMessage.OP_ADDL_DEVICE_REG_KEY_REQUEST;
		public const ushort OP_REQUEST_FOR_DEVICE_KEY = OpMessage.OP_DEVICE_REGKEY_REQUEST;
		public const ushort OP_REQUEST_FOR_DEV_ORGS = OpMessage.OP_GET_DEVICE_ORGANIZATIONS_REQUEST;
		public const ushort OP_RESEND_EMAIL_VALIDATION = OpMessage.OP_RESEND_ACTIVATION_EMAIL_V2;
		public const ushort OP_RESET_PASSWORD = OpMessage.OP_RESET_PASSWORD;
		public const ushort OP_RESPONSE = OpMessage.OP_RESPONSE;
		public const ushort OP_ROOM_FAVORITE_STATUS = OpMessage.OP_SET_ROOM_FAVORITE_STATUS;
		public const ushort OP_ROOM_GROUP_RESPONSE = OpMessage.OP_ROOM_GROUP_RESPONSE;
		public const ushort OP_ROOM_OFFER_RESPONSE_V2 = OpMessage.OP_OFFER_ROOM_ACCEPT_REJECT;
		public const ushort OP_ROOM_RESPONSE = OpMessage.OP_ROOM_RESPONSE;
		public const ushort OP_SEARCH_FOR_BUDDY = OpMessage.OP_PRESENCE_SEARCH;
		public const ushort OP_SELF_UPLOAD_CAB_V2 = OpMessage.OP_UPLOAD_CAB_V2;
		public const ushort OP_SELF_UPLOAD_METRICS = OpMessage.OP_CLIENT_METRICS;
		public const ushort OP_SETUP_PORTAL_LOGON = OpMessage.OP_SETUP_PORTAL_LOGON;
		public const ushort OP_SETUP_PORTAL_LOGON_RESP = OpMessage.OP_SETUP_PORTAL_LOGON_RESP;
		public const ushort OP_SET_HW_INFO_TOKEN = OpMessage.OP_SET_HW_INFO_TOKEN;
		public const ushort OP_SHUTDOWN_CLIENT = OpMessage.OP_SHUTDOWN_CLIENT;
		public const ushort OP_SUPPORT_AGENT_CLIENT_REQUEST = OpMessage.OP_SUPPORT_AGENT_CLIENT_REQUEST;
		public const ushort OP_SUPPORT_AGENT_CLIENT_RESPONSE = OpMessage.OP_SUPPORT_AGENT_CLIENT_RESPONSE;
		public const ushort OP_TRACK_NEW_DEVICE = OpMessage.OP_TRACK_NEW_DEVICE;
		public const ushort OP_UPDATE_AVAILABLE = OpMessage.OP_UPDATE_AVAILABLE;
		public const ushort OP_UPLOAD_CAB_LOGONFIRST_V2 = OpMessage.OP_UPLOAD_CAB_NO_AUTH;
		public const ushort OP_UPLOAD_CAB_V2 = OpMessage.OP_UPLOAD_CAB_V2;
		public const ushort OP_URL_FOR_LONG_ITEM = OpMessage.OP_URL_FOR_LONG_ITEM;
		public const ushort OP_USER_FEATURE_V2 = OpMessage.OP_FEATURE_USE;
		public const ushort OP_USER_INFO_CHANGED = OpMessage.OP_USER_INFO_CHANGED;
		public const ushort OP_USER_LOCATION_V2 = OpMessage.OP_LOCATION;
		public const ushort OP_USER_LOCATION_V3 = OpMessage.OP_LOCATION_MOBILE;

		public enum Opcode : ushort
		{
			OP_NETMSG_000 = OpMessage.OP_IS_VALID_LINK,
			OP_NETMSG_001 = OpMessage.OP_KEEPALIVE,
			OP_NETMSG_005 = OpMessage.OP_PING,
			OP_NETMSG_006 = OpMessage.OP_PING_RESPONSE,
			OP_NETMSG_018 = OpMessage.OP_TIME_SYNC,
			OP_NETMSG_10C = OpMessage.OP_TIME_SYNC_TYPE_C,
			OP_NETMSG_10D = OpMessage.OP_TIME_SYNC_TYPE_D,
			OP_NETMSG_900 = OpMessage.OP_TIME_SYNC_RESPONSE
		}
	}
}
