using Base;

namespace Vclient
{
	/// <summary>
	/// The room link's names for OpMessage codes. Four names join the nearest code by meaning:
	/// the identified-item menu (OpMessage spells it _TIEM), a metric value (the client metrics
	/// message, same layout), the first Oculus data version (the mirror code) and a video key
	/// frame (OP_VIDEO, which VideoReceiver reads like OP_VIDEO_STREAM).
	/// </summary>
	public static class NetworkConstants
	{
		public const ushort OP_ACK_BLOB = OpMessage.OP_ACK_BLOB;
		public const ushort OP_AUDIO = OpMessage.OP_AUDIO;
		public const ushort OP_AVATAR_DATA_LIST = OpMessage.OP_AVATAR_DATA_LIST;
		public const ushort OP_AVRC_CONTROL_FINISHED = OpMessage.OP_AVRC_CONTROL_FINISHED;
		public const ushort OP_AVRC_CONTROL_REQUEST = OpMessage.OP_AVRC_CONTROL_REQUEST;
		public const ushort OP_AVRC_CONTROL_REQUEST_RESPONSE = OpMessage.OP_AVRC_CONTROL_REQUEST_RESPONSE;
		public const ushort OP_AVRC_ENABLE_CAMERA = OpMessage.OP_AVRC_ENABLE_CAMERA;
		public const ushort OP_AVRC_ENABLE_LIGHT = OpMessage.OP_AVRC_ENABLE_LIGHT;
		public const ushort OP_AVRC_ENABLE_MICROPHONE = OpMessage.OP_AVRC_ENABLE_MICROPHONE;
		public const ushort OP_AVRC_ENABLE_SPEAKER = OpMessage.OP_AVRC_ENABLE_SPEAKER;
		public const ushort OP_AVRC_GET_CAMERA_SNAP = OpMessage.OP_AVRC_GET_CAMERA_SNAP;
		public const ushort OP_AVRC_GET_SETTINGS = OpMessage.OP_AVRC_GET_SETTINGS;
		public const ushort OP_AVRC_GET_SETTINGS_RESPONSE = OpMessage.OP_AVRC_GET_SETTINGS_RESPONSE;
		public const ushort OP_AVRC_SET_CAMERA_RESOLUTION = OpMessage.OP_AVRC_SET_CAMERA_RESOLUTION;
		public const ushort OP_AVRC_SET_CAMERA_ZOOM = OpMessage.OP_AVRC_SET_CAMERA_ZOOM;
		public const ushort OP_AVRC_SET_MIC_VOLUME = OpMessage.OP_AVRC_SET_MIC_VOLUME;
		public const ushort OP_AVRC_SET_SPEAKER_VOLUME = OpMessage.OP_AVRC_SET_SPEAKER_VOLUME;
		public const ushort OP_CHAT_BULK = OpMessage.OP_CHAT_BULK;
		public const ushort OP_CHAT_DELETE = OpMessage.OP_CHAT_DELETE;
		public const ushort OP_CHAT_LINE = OpMessage.OP_CHAT_LINE;
		public const ushort OP_CHAT_TYPING = OpMessage.OP_CHAT_TYPING;
		public const ushort OP_CLEAR_TABLE = OpMessage.OP_CLEAR_TABLE;
		public const ushort OP_CLEAR_TABLE_CELLS = OpMessage.OP_CLEAR_TABLE_CELLS;
		public const ushort OP_CLOSE_PROFILE_ITEM = OpMessage.OP_CLOSE_PROFILE_ITEM;
		public const ushort OP_CODEC_INFO_LIST = OpMessage.OP_CODEC_INFO_LIST;
		public const ushort OP_CONTENT = OpMessage.OP_CONTENT;
		public const ushort OP_CONTENT_OPERATION_RESPONSE = OpMessage.OP_CONTENT_OPERATION_RESPONSE;
		public const ushort OP_CONTENT_POSITION = OpMessage.OP_CONTENT_POSITION;
		public const ushort OP_CONTENT_SIZE_CHANGED = OpMessage.OP_CONTENT_SIZE_CHANGED;
		public const ushort OP_DELETE_TABLE_COLUMNS = OpMessage.OP_DELETE_TABLE_COLUMNS;
		public const ushort OP_DELETE_TABLE_ROWS = OpMessage.OP_DELETE_TABLE_ROWS;
		public const ushort OP_DEL_BLOB = OpMessage.OP_DEL_BLOB;
		public const ushort OP_DISPLAY_MENU_FOR_IDENTIFIED_ITEM = OpMessage.OP_DISPLAY_MENU_FOR_IDENTIFIED_TIEM;
		public const ushort OP_EJECT = OpMessage.OP_EJECT;
		public const ushort OP_EJECT_ALL = OpMessage.OP_EJECT_ALL;
		public const ushort OP_EJECT_PARTICIPANTS = OpMessage.OP_EJECT_PARTICIPANTS;
		public const ushort OP_ENTER_ROOM = OpMessage.OP_ENTER_ROOM;
		public const ushort OP_ES_ROOM_ADD_USER = OpMessage.OP_ES_ROOM_ADD_USER;
		public const ushort OP_EVENTSVR_RESPONSE = OpMessage.OP_EVENTSVR_RESPONSE;
		public const ushort OP_EVENT_DELETED = OpMessage.OP_EVENT_DELETED;
		public const ushort OP_EVENT_END = OpMessage.OP_EVENT_END;
		public const ushort OP_EVENT_INFO = OpMessage.OP_EVENT_INFO;
		public const ushort OP_GET_CONTACTS_RESP = OpMessage.OP_GET_CONTACTS_RESP;
		public const ushort OP_GET_IDENTIFIABLE_KEY_WORDS_RESP = OpMessage.OP_GET_IDENTIFIABLE_KEY_WORDS_RESP;
		public const ushort OP_GET_INVITE_ROLES_AND_OPTIONS_RESP = OpMessage.OP_GET_INVITE_ROLES_AND_OPTIONS_RESP;
		public const ushort OP_GET_RECORDING_URL_RESP = OpMessage.OP_GET_RECORDING_URL_RESP;
		public const ushort OP_GET_ROOM_IMAGE_RESP = OpMessage.OP_GET_ROOM_IMAGE_RESP;
		public const ushort OP_HAND_DOWN = OpMessage.OP_HAND_DOWN;
		public const ushort OP_HAND_DOWN_ALL = OpMessage.OP_HAND_DOWN_ALL;
		public const ushort OP_HAND_UP = OpMessage.OP_HAND_UP;
		public const ushort OP_INSERT_TABLE_HEADER = OpMessage.OP_INSERT_TABLE_HEADER;
		public const ushort OP_LASER_INPUT = OpMessage.OP_LASER_INPUT;
		public const ushort OP_LAUNCH_FOR_ALL = OpMessage.OP_LAUNCH_FOR_ALL;
		public const ushort OP_MEETING_ROLE_CHANGED = OpMessage.OP_MEETING_ROLE_CHANGED;
		public const ushort OP_METRICVALUE = OpMessage.OP_CLIENT_METRICS;
		public const ushort OP_MIC_OFF = OpMessage.OP_MIC_OFF;
		public const ushort OP_MIC_ON = OpMessage.OP_MIC_ON;
		public const ushort OP_MODIFY_PROFILE_ITEM = OpMessage.OP_MODIFY_PROFILE_ITEM;
		public const ushort OP_MODIFY_TABLE_HEADER = OpMessage.OP_MODIFY_TABLE_HEADER;
		public const ushort OP_MODIFY_TABLE_ROW = OpMessage.OP_MODIFY_TABLE_ROW;
		public const ushort OP_MOVE_TO_ROOM = OpMessage.OP_MOVE_TO_ROOM;
		public const ushort OP_MOVIE_ENABLE_GREENSCREEN = OpMessage.OP_MOVIE_ENABLE_GREENSCREEN;
		public const ushort OP_MOVIE_POSITION = OpMessage.OP_MOVIE_POSITION;
		public const ushort OP_MOVIE_SET_VOLUME = OpMessage.OP_MOVIE_SET_VOLUME;
		public const ushort OP_MOVIE_STATE = OpMessage.OP_MOVIE_STATE;
		public const ushort OP_NEED_KEY_FRAME = OpMessage.OP_NEED_KEY_FRAME;
		public const ushort OP_NET_BLOB = OpMessage.OP_NET_BLOB;
		public const ushort OP_NET_BLOB_ERROR = OpMessage.OP_NET_BLOB_ERROR;
		public const ushort OP_NOTIFY_ROOM_RENAME = OpMessage.OP_NOTIFY_ROOM_RENAME;
		public const ushort OP_OCULUS_DATA = OpMessage.OP_OCULUS_DATA;
		public const ushort OP_OCULUS_DATA_V1 = OpMessage.OP_OCULUS_DATA_MIRROR;
		public const ushort OP_OPEN_PROFILE_ITEM = OpMessage.OP_OPEN_PROFILE_ITEM;
		public const ushort OP_OVERRIDE_PERMISSION_CHANGED = OpMessage.OP_OVERRIDE_PERMISSION_CHANGED;
		public const ushort OP_P2P_ACCEPT = OpMessage.OP_P2P_ACCEPT;
		public const ushort OP_P2P_CANCEL = OpMessage.OP_P2P_CANCEL;
		public const ushort OP_P2P_INVITE_V2 = OpMessage.OP_P2P_INVITE_V2;
		public const ushort OP_P2P_METRICS = OpMessage.OP_P2P_METRICS;
		public const ushort OP_P2P_REJECT = OpMessage.OP_P2P_REJECT;
		public const ushort OP_P2P_TRY = OpMessage.OP_P2P_TRY;
		public const ushort OP_PAUSE_VIDEO = OpMessage.OP_PAUSE_VIDEO;
		public const ushort OP_RECORDING = OpMessage.OP_RECORDING;
		public const ushort OP_RECORDING_FORCE_STOP = OpMessage.OP_RECORDING_FORCE_STOP;
		public const ushort OP_REC_SVR_STATUS = OpMessage.OP_REC_SVR_STATUS;
		public const ushort OP_REQUEST_REMOTE_CONTROL = OpMessage.OP_REQUEST_REMOTE_CONTROL;
		public const ushort OP_REQUEST_REMOTE_CONTROL_RESP = OpMessage.OP_REQUEST_REMOTE_CONTROL_RESP;
		public const ushort OP_REQUEST_SHARE_SCREEN = OpMessage.OP_REQUEST_SHARE_SCREEN;
		public const ushort OP_REQUEST_SHARE_SCREEN_RESP = OpMessage.OP_REQUEST_SHARE_SCREEN_RESP;
		public const ushort OP_RESPONSE = OpMessage.OP_RESPONSE;
		public const ushort OP_ROOM_DEL_USER = OpMessage.OP_ROOM_DEL_USER;
		public const ushort OP_ROOM_SETTINGS = OpMessage.OP_ROOM_SETTINGS;
		public const ushort OP_ROOM_USERS_HEALTH = OpMessage.OP_ROOM_USERS_HEALTH;
		public const ushort OP_ROOM_USER_HEALTH = OpMessage.OP_ROOM_USER_HEALTH;
		public const ushort OP_ROOM_USER_HEALTH_RESPONSE = OpMessage.OP_ROOM_USER_HEALTH_RESPONSE;
		public const ushort OP_SET_CURRENT_CONTENT = OpMessage.OP_SET_CURRENT_CONTENT;
		public const ushort OP_SET_ROOM_PERMISSIONS = OpMessage.OP_SET_ROOM_PERMISSIONS;
		public const ushort OP_SET_SEAT_ASSIGNMENT = OpMessage.OP_SET_SEAT_ASSIGNMENT;
		public const ushort OP_START_VIDEO = OpMessage.OP_START_VIDEO;
		public const ushort OP_STOP_VIDEO = OpMessage.OP_STOP_VIDEO;
		public const ushort OP_STREAM_FRAME = OpMessage.OP_STREAM_FRAME;
		public const ushort OP_SUPPORT_AGENT_CLIENT_REQUEST = OpMessage.OP_SUPPORT_AGENT_CLIENT_REQUEST;
		public const ushort OP_SURVEY_CLEAR = OpMessage.OP_SURVEY_CLEAR;
		public const ushort OP_SURVEY_DATA = OpMessage.OP_SURVEY_DATA;
		public const ushort OP_SURVEY_RESULTS = OpMessage.OP_SURVEY_RESULTS;
		public const ushort OP_SURVEY_SHARE = OpMessage.OP_SURVEY_SHARE;
		public const ushort OP_SURVEY_START = OpMessage.OP_SURVEY_START;
		public const ushort OP_SURVEY_STOP = OpMessage.OP_SURVEY_STOP;
		public const ushort OP_SYNC_TASK_STEP = OpMessage.OP_SYNC_TASK_STEP;
		public const ushort OP_TABLE_ROWS_INSERTED = OpMessage.OP_TABLE_ROWS_INSERTED;
		public const ushort OP_TEXT_NOTES = OpMessage.OP_TEXT_NOTES;
		public const ushort OP_TIMER_STATE = OpMessage.OP_TIMER_STATE;
		public const ushort OP_UPDATE_TABLE_CELL = OpMessage.OP_UPDATE_TABLE_CELL;
		public const ushort OP_USER_NAME_CHANGED = OpMessage.OP_USER_NAME_CHANGED;
		public const ushort OP_VIDEO_ANALYSIS_DATA = OpMessage.OP_VIDEO_ANALYSIS_DATA;
		public const ushort OP_VIDEO_ANNOTATION = OpMessage.OP_VIDEO_ANNOTATION;
		public const ushort OP_VIDEO_ANNOTATION_DEL = OpMessage.OP_VIDEO_ANNOTATION_DEL;
		public const ushort OP_VIDEO_ANNOTATION_DEL_ALL = OpMessage.OP_VIDEO_ANNOTATION_DEL_ALL;
		public const ushort OP_VIDEO_KEYFRAME = OpMessage.OP_VIDEO;
		public const ushort OP_VIDEO_STREAM = OpMessage.OP_VIDEO_STREAM;
		public const ushort OP_VIDEO_ZORDER = OpMessage.OP_VIDEO_ZORDER;
		public const ushort OP_VOIP_CONF_CANCEL = OpMessage.OP_VOIP_CONF_CANCEL;
		public const ushort OP_VOIP_CONF_REQUEST = OpMessage.OP_VOIP_CONF_REQUEST;
		public const ushort OP_VOIP_CONF_RESPONSE = OpMessage.OP_VOIP_CONF_RESPONSE;
		public const ushort OP_YES_NO = OpMessage.OP_YES_NO;
		public const ushort OP_YES_NO_CLEAR = OpMessage.OP_YES_NO_CLEAR;
		public const ushort OP_YES_NO_SHOW = OpMessage.OP_YES_NO_SHOW;
	}

	/// <summary>
	/// Content sub-opcodes (SqlMessage) and the room codes RoomClient.RoomMessages.cs names.
	/// </summary>
	public static class Opcodes
	{
		public const ushort SQL_getRoomTree_Result = SqlMessage.SQL_getRoomTree_Result;
		public const ushort SQL_getItem_Result = SqlMessage.SQL_getItem_Result;
		public const ushort SQL_getSubItems_Result = SqlMessage.SQL_getSubItems_Result;
		public const ushort SQL_getThumbNail_Result = SqlMessage.SQL_getThumbNail_Result;
		public const ushort SQL_getData_Result = SqlMessage.SQL_getData_Result;
		public const ushort SQL_addItem_Result = SqlMessage.SQL_addItem_Result;
		public const ushort SQL_addSubItem_Result = SqlMessage.SQL_addSubItem_Result;
		public const ushort SQL_delItem_Result = SqlMessage.SQL_delItem_Result;
		public const ushort SQL_delSubItem_Result = SqlMessage.SQL_delSubItem_Result;
		public const ushort SQL_delItemSubItems_Result = SqlMessage.SQL_delItemSubItems_Result;
		public const ushort SQL_modifyItemList = SqlMessage.SQL_modifyItemList;
		public const ushort SQL_modifyItem_Result = SqlMessage.SQL_modifyItem_Result;
		public const ushort SQL_modifySubItem_Result = SqlMessage.SQL_modifySubItem_Result;
		public const ushort SQL_modifyItemSubItem_Result = SqlMessage.SQL_modifyItemSubItem_Result;
		public const ushort SQL_modifyData_Result = SqlMessage.SQL_modifyData_Result;
		public const ushort SQL_delAllContent = SqlMessage.SQL_delAllContent;
		public const ushort SQL_getSearchTags_Result = SqlMessage.SQL_getSearchTags_Result;
		public const ushort SQL_modifySearchTags_Notify = SqlMessage.SQL_modifySearchTags_Notify;
		public const ushort OP_RECORDING_KEEP_ALIVE = OpMessage.OP_REC_KEEP_ALIVE;
		public const ushort OP_REQUEST_REMOTE_CONTROL = OpMessage.OP_REQUEST_REMOTE_CONTROL;
		public const ushort OP_REQUEST_REMOTE_CONTROL_RESP = OpMessage.OP_REQUEST_REMOTE_CONTROL_RESP;
		public const ushort OP_REQUEST_SHARE_SCREEN = OpMessage.OP_REQUEST_SHARE_SCREEN;
		public const ushort OP_REQUEST_SHARE_SCREEN_RESP = OpMessage.OP_REQUEST_SHARE_SCREEN_RESP;
	}

	/// <summary>
	/// Room link codes of RoomClient itself. udpMpdu is the media unit that may go by UDP or peer
	/// to peer: audio, the one media message sent with SendNetworkMessage.
	/// </summary>
	public enum OpCodes : ushort
	{
		udpMpdu = OpMessage.OP_AUDIO,
		udpRejected = OpMessage.OP_UDP_REJECTED,
		cryptoSeqVerifyReQ = OpMessage.OP_CRYPTO_SEQ_VERIFY,
		tcpMessageStreamFromClientReQ = OpMessage.OP_MESSAGE_STREAM_FROM_CLIENT,
		tcpMessageStreamFromServerReQ = OpMessage.OP_MESSAGE_STREAM_FROM_SERVER
	}

	public static class OPTYPES
	{
		public const ushort OP_AUDIO = OpMessage.OP_AUDIO;
	}

	/// <summary>
	/// Requests RoomClient sends; each reply comes back under the same code. GET_ITEM is an
	/// OP_CONTENT request whose first u16 is a DB_QUERY_TYPE.
	/// </summary>
	public enum OP_FROM_CLIENT : ushort
	{
		ENTER_ROOM = OpMessage.OP_ENTER_ROOM,
		GET_ITEM = OpMessage.OP_CONTENT,
		SELECTED_ITEM = OpMessage.OP_SET_CURRENT_CONTENT,
		GET_ROOM_IMAGE = OpMessage.OP_GET_ROOM_IMAGE
	}

	public enum DB_QUERY_TYPE : ushort
	{
		GET_ROOM_TREE = SqlMessage.SQL_getRoomTree,
		COLUMNS_ID_LIST = SqlMessage.SQL_getItem,
		SUBITEM_ID_LIST = SqlMessage.SQL_getSubItems,
		FULL_BLOCK_ID = SqlMessage.SQL_getData
	}

	/// <summary>
	/// Codes RoomClient posts to itself. Sockets post 1, 2 and 7 (UdpSocket 3 and 4), so those
	/// keep their numbers; the rest stay clear of them and of StreamManager's 12.
	/// </summary>
	public enum ThreadOpcodes
	{
		setupProc = ThreadMessage.TM_CONNECTED,
		connectionClosed = ThreadMessage.TM_ABOUT_TO_DIE,
		udpReady = (int)Util.MessageType.MESSAGE_TYPE_ON_UDP_SOCKET_VALID,
		udpClosed = (int)Util.MessageType.MESSAGE_TYPE_ON_UDP_SOCKET_SHUTDOWN,
		networkMessage = ThreadMessage.TM_NETWORK,
		streamMsg = 100,
		postDelaySubitem,
		timeoutGetRecordingURLDisplay,
		calculateRoomNetworkHealth
	}

	public enum RoomUserHealthOpType : byte
	{
		HealthReport = 1
	}

	public static class MessageConnection
	{
		/// <summary>
		/// Stream ids below IndividualStreamsBase are kept for fixed streams (content uses 5).
		/// </summary>
		public enum StreamConnectionId : ushort
		{
			IndividualStreamsBase = 16
		}
	}
}

namespace Vclient.Messages
{
	/// <summary>
	/// Result codes of room and manager replies, as Base.ResponseCode numbers them.
	/// </summary>
	public enum ResultCode : ushort
	{
		Ok = (ushort)ResponseCode.Success,
		USER_CREDENTIALS_INVALID = (ushort)ResponseCode.LogOnFailed,
		USER_DISABLED = (ushort)ResponseCode.UserLockedOut,
		USER_CHANGE_PASSWORD = (ushort)ResponseCode.NeedChangePassword,
		ESIGN_EULA = (ushort)ResponseCode.NeedEulaAcknowledge,
		ESIGN_WORKFLOW = (ushort)ResponseCode.NeedCustomWorkflowStep,
		INVITE_NOT_YET_VALID = (ushort)ResponseCode.KeyIsNotYetValid,
		INVITE_EXPIRED = (ushort)ResponseCode.KeyExpired,
		INVITE_INVALID = (ushort)ResponseCode.KeyInvalid,
		REGISTRATION_TOKEN_NOT_FOUND = (ushort)ResponseCode.DeviceNotRegistered,
		USER_ACCOUNT_EXPIRED = (ushort)ResponseCode.LicenseExpired,
		REGISTRATION_FAILED = (ushort)ResponseCode.InvalidLicense,
		ESIGN_REJECT = (ushort)ResponseCode.DeviceDisabled,
		FEATURE_NOT_AVAILABLE = (ushort)ResponseCode.NoUserPrivilege
	}

	/// <summary>
	/// The manager replies that carry an error for the app's error text.
	/// </summary>
	public enum OperationCode : ushort
	{
		PRE_AUTH_ERROR = OpMessage.OP_PRE_AUTH_RESPONSE,
		RESPONSE_ERROR = OpMessage.OP_RESPONSE
	}

	/// <summary>
	/// The command code of such a reply: the client request it answers.
	/// </summary>
	public static class C2S
	{
		public enum Command : ushort
		{
			clientESign = OpMessage.OP_LOGON_EMAIL_V2,
			initSessionInvite = OpMessage.OP_LOGON_KEY,
			clientGetParameters = OpMessage.OP_LOGON_OPAQUE,
			clientSessionInit = OpMessage.OP_DEVICE_REGKEY_REQUEST,
			enterRoom = OpMessage.OP_ENTER_ROOM_BY_ROOMID,
			joinRoom = OpMessage.OP_ENTER_BY_QUICK_KEY,
			setSessionParameters = OpMessage.OP_ENTER_ROOM_PULLED_IN_V2,
			setParameter = OpMessage.OP_MOVED_ENTER_ROOM
		}
	}
}
