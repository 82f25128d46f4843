namespace Base
{
    /// <summary>
    /// Wire codes for every message that clients and servers exchange. Each value is sent as a
    /// 16-bit code, so both ends must agree on it. Changing a value breaks peers built with the old
    /// one, and two names sharing a value cannot be told apart on receipt.
    /// </summary>
    public static class OpMessage
    {
        /// <summary>
        /// OP packets are normally sent framed with a 22-byte overhead.  This mirror message will come back
        /// unmodified to tell us if the stream is still in-tact.
        /// </summary>
        public const ushort OP_IS_VALID_LINK = 0xffe7;

        /// <summary>
        /// ManagementServer
        /// This command is sent by both sides of the connection every 5 seconds. Either side should expect messages and kick the player if 15 seconds goes by without a packet of some kind.
        /// Client
        /// Every 5 seconds after authentication/extension
        /// </summary>
        public const ushort OP_KEEPALIVE = 0x0001;

        /// <summary>
        /// This is a request for a ping over a particular connection (normally a UDP connection).
        /// </summary>
        public const ushort OP_PING = 0x000f;

        /// <summary>
        /// Ack is an empty message. Its sole function is to tell you if a packet was received or not.
        /// </summary>
        public const ushort OP_ACK = 0x0384;

        /// <summary>
        /// This is the reply to a ping request.  The current time in 100usec ticks for the client is in the response.  When the server receives this 
        /// response, it can calculate the latency to the client.  This data may be sent to the monitoring server as well.
        /// </summary>
        public const ushort OP_PING_RESPONSE = 0x0010;

        /// <summary>
        /// This is sent to inform the client of a support codec to use for audio
        /// </summary>
        public const ushort OP_CODEC_INFO = 0x002a;

        /// <summary>
        /// This is sent to inform the client of a support codec to use for audio
        /// </summary>
        public const ushort OP_CODEC_INFO_LIST = 0x002c;

        /// <summary>
        /// Version 10.9 Client
        /// </summary>
        public const ushort OP_ENTER_BY_QUICK_KEY_Deprecated10_9 = 0x795c;

        /// <summary>
        /// Version 11.0 Client
        /// </summary>
        public const ushort OP_ENTER_BY_QUICK_KEY = 0x7a4f;

        /// <summary>
        /// Logon codes 0x7964 through 0x7971 sit in one range. OP_LOGON_SUCCESS (0x7964) is
        /// numerically below OP_LOGON_KEY (0x7968), so the order of the codes does not follow the
        /// order of the steps.
        /// </summary>
        public const ushort OP_LOGON_KEY = 0x7968;

        /// <summary>
        /// 0x7964 sits near OP_GET_USER_INFO_RESP (0x7965) and OP_GET_PRESENCE_INFO_RESP (0x7950),
        /// which are replies in the same 0x79xx range.
        /// </summary>
        public const ushort OP_LOGON_SUCCESS = 0x7964;

        /// <summary>
        /// Unlike the other logon codes, this one lives in the low 0x04xx range, next to
        /// OP_DISCONNECT_SESSION_V2 (0x04A6).
        /// </summary>
        public const ushort OP_LOGON_ELSEWHERE = 0x049f;

        /// <summary>
        /// 0x7a55 is close to the client entry codes OP_ENTER_BY_QUICK_KEY (0x7a4f) and
        /// OP_ENTER_ROOM_BY_ROOMID (0x7a51).
        /// </summary>
        public const ushort OP_MS_ENTER_ROOM_RESPONSE = 0x7a55;

        /// <summary>
        /// Generic reply codes sit together just below the handshake: OP_EVENTSVR_RESPONSE 0x270d,
        /// OP_PRE_AUTH_RESPONSE 0x270e, OP_RESPONSE 0x270f. OP_CONTENT_OPERATION_RESPONSE (0x2708)
        /// is nearby.
        /// </summary>
        public const ushort OP_RESPONSE = 0x270f;

        public const ushort OP_EVENTSVR_RESPONSE = 0x270d;

        public const ushort OP_PRE_AUTH_RESPONSE = 0x270e;

        /// <summary>
        /// The handshake is 0x2710 and its reply is the next value, 0x2711.
        /// </summary>
        public const ushort OP_HANDSHAKE = 0x2710;

        public const ushort OP_HANDSHAKE_RESP = 0x2711;

        /// <summary>
        /// Used by Enterprise Server
        /// </summary>
        public const ushort OP_ES_REQ_ENTER_ROOM = 0x79d2;

        /// <summary>
        /// Used by client, but ES responds with OP_ES_REQ_ENTER_ROOM
        /// </summary>
        public const ushort OP_ENTER_ROOM = 0x012c;

        /// <summary>
        /// Room setting and room image codes. The image reply (0x7aa3) is the request code plus
        /// one.
        /// </summary>
        public const ushort OP_ROOM_SETTINGS = 0x7983;

        public const ushort OP_GET_ROOM_IMAGE = 0x7aa2;

        public const ushort OP_GET_ROOM_IMAGE_RESP = 0x7aa3;

        /// <summary>
        /// The per-user health request (0xbe) and its reply (0xbf) are adjacent.
        /// OP_ROOM_USERS_HEALTH (0xc0), which differs only by the plural, is a separate code.
        /// </summary>
        public const ushort OP_ROOM_USER_HEALTH = 0xbe;

        public const ushort OP_ROOM_USER_HEALTH_RESPONSE = 0xbf;
        

        /// <summary>
        /// when UploadItem fails
        /// </summary>
        public const ushort OP_NET_BLOB_ERROR = 0x350e;

        /// <summary>
        /// when UploadItem begins
        /// </summary>
        public const ushort OP_NET_BLOB = 0x15;

        /// <summary>
        /// when UploadItem completes
        /// </summary>
        public const ushort OP_ACK_BLOB = 0x16;

        /// <summary>
        /// when DeleteItem is requested
        /// </summary>
        public const ushort OP_DEL_BLOB = 0x17;

        /// <summary>
        /// content blob may be delivered in multiple chunks
        /// </summary>
        public const ushort OP_STREAM_FRAME = 0x18;

        /// <summary>
        /// Video
        /// </summary>
        public const ushort OP_VIDEO_STREAM = 0x6c;

        /// <summary>
        /// OP_VIDEO (0x6d) follows OP_VIDEO_STREAM (0x6c). The start/stop/pause codes are 0x64 to
        /// 0x66, and the annotation codes that follow are 0x67 to 0x69.
        /// </summary>
        public const ushort OP_VIDEO = 0x6d;

        /// <summary>
        /// when StartVideo
        /// </summary>
        public const ushort OP_START_VIDEO = 0x64;

        /// <summary>
        /// when StopVideo
        /// </summary>
        public const ushort OP_STOP_VIDEO = 0x65;

        /// <summary>
        /// when PauseVideo
        /// </summary>
        public const ushort OP_PAUSE_VIDEO = 0x66;

        /// <summary>
        /// when GetFrameDirect needs a keyframe
        /// </summary>
        public const ushort OP_NEED_KEY_FRAME = 0x27;

        /// <summary>
        /// 0x6a sits between the video annotation codes (0x67 to 0x69) and OP_VIDEO_ZORDER (0x6b).
        /// </summary>
        public const ushort OP_CANT_HEAR_UDP = 0x6a;

        /// <summary>
        /// Audio test uses the high value 0xa63b, far from OP_AUDIO (0x2b).
        /// </summary>
        public const ushort OP_AUDIO_TEST = 0xa63b;

        // Audio

        public const ushort OP_AUDIO = 0x2b;

        /// <summary>
        /// The hand codes are consecutive. OP_HAND_DOWN_ALL (0x3a) follows the single-user
        /// OP_HAND_DOWN (0x39).
        /// </summary>
        public const ushort OP_HAND_UP = 0x38;

        public const ushort OP_HAND_DOWN = 0x39;

        public const ushort OP_HAND_DOWN_ALL = 0x3a;

        /// <summary>
        /// Seat set (0xc5) and get (0xc6) are adjacent.
        /// </summary>
        public const ushort OP_SET_SEAT_ASSIGNMENT = 0xc5;

        public const ushort OP_GET_SEAT_ASSIGNMENT = 0xc6;

        // Movie Stuff

        public const ushort OP_CONTENT_POSITION = 0x6b6b; // sent to all in the room

        /// <summary>
        /// Movie codes run consecutively from OP_CONTENT_POSITION 0x6b6b through
        /// OP_MOVIE_ENABLE_GREENSCREEN 0x6b6f.
        /// </summary>
        public const ushort OP_MOVIE_POSITION = 0x6b6c; // sent to all in the room

        public const ushort OP_MOVIE_STATE = 0x6b6d; // sent to all in the room

        public const ushort OP_MOVIE_SET_VOLUME = 0x6b6e; // sent to all in the room

        public const ushort OP_MOVIE_ENABLE_GREENSCREEN = 0x6b6f; // sent to all in the room

        public const ushort OP_SYNC_TASK_STEP = 0x1c41; // only send from TVR to VRG clients

        // Content

        public const ushort OP_CONTENT = 0x02bc;

        /// <summary>
        /// Setting the current content (0x02bd) is OP_CONTENT (0x02bc) plus one.
        /// </summary>
        public const ushort OP_SET_CURRENT_CONTENT = 0x02bd;

        /// <summary>
        /// Chat line, bulk and delete are 0xc8, 0xc9 and 0xca. Typing is 0x13b, outside that run.
        /// </summary>
        public const ushort OP_CHAT_LINE = 0x00c8;

        public const ushort OP_CHAT_BULK = 0x00c9;

        public const ushort OP_CHAT_TYPING = 0x013b;

        public const ushort OP_CHAT_DELETE = 0x00ca;

        /// <summary>
        /// The upload begin, upload and no-zlib upload codes are 0x23, 0x26 and 0x29. The values in
        /// between (0x27, 0x28) belong to OP_NEED_KEY_FRAME and OP_RECORDING.
        /// </summary>
        public const ushort OP_CONTENT_UPLOAD_BEGIN = 0x23;

        /// <summary>
        /// The payload of this code is distinguished from OP_CONTENT_UPLOAD_NO_ZLIB only by the
        /// code itself.
        /// </summary>
        public const ushort OP_CONTENT_UPLOAD = 0x26;

        public const ushort OP_CONTENT_UPLOAD_NO_ZLIB = 0x29;

        /// <summary>
        /// The plural form (0xc0) is distinct from OP_ROOM_USER_HEALTH (0xbe) and its reply (0xbf).
        /// </summary>
        public const ushort OP_ROOM_USERS_HEALTH = 0x00c0;

        /// <summary>
        /// This is in the 0x7dxx range with the buddy status and identified-item codes.
        /// </summary>
        public const ushort OP_NOTIFY_ROOM_RENAME = 0x7da7;

        // device registration messages
        public const ushort OP_DEVICE_REGKEY_REQUEST = 0x7a25; // from the device

        /// <summary>
        /// The registration sequence runs from request 0x7a25, through created 0x7a26 or pending
        /// 0x7a27, to complete 0x7a28.
        /// </summary>
        public const ushort OP_DEVICE_REGKEY_CREATED = 0x7a26; // from MS to the device

        public const ushort OP_DEVICE_REGKEY_PENDING = 0x7a27; // from MS to the device

        public const ushort OP_DEVICE_COMPLETE_REG = 0x7a28; // from the device to MS

        /// <summary>
        /// Heartbeat request (0x7a2a) and response (0x7a2b) are adjacent. The device logon code
        /// (0x7a2e) follows after OP_CLIENT_CONFIG_SETTINGS (0x7a2d).
        /// </summary>
        public const ushort OP_DEVICE_HEARTBEAT_REQUEST = 0x7a2a; // from the device to MS

        public const ushort OP_DEVICE_HEARTBEAT_RESPONSE = 0x7a2b; // from MS to the device

        // notify the server of a devices push notification ID so that the server can 
        // send out device notifications to the device.
        public const ushort OP_REGISTER_PUSH_NOTIFICATIONS = 0x7aa0;

        // device registration messages
        public const ushort OP_DEVICE_LOGON = 0x7a2e; // from the device to MS

        // Logon_RequestKeyUsingSpecificPassword
        public const ushort OP_LOGON_OPAQUE = 0x796f;

        /// <summary>
        /// OP_LOGON_OPAQUE (0x796f), OP_RESEND_ACTIVATION_EMAIL_V2 (0x7970) and this code (0x7971)
        /// are consecutive.
        /// </summary>
        public const ushort OP_LOGON_EMAIL_V2 = 0x7971;

        /// <summary>
        /// Password reset, hardware token and user info requests sit in the 0x79xx range. The
        /// OP_GET_USER_INFO reply is 0x7965, not this code plus one.
        /// </summary>
        public const ushort OP_RESET_PASSWORD = 0x7922;

        public const ushort OP_SET_HW_INFO_TOKEN = 0x7957;

        /// <summary>
        /// The request is 0x793b and its reply is OP_GET_USER_INFO_RESP (0x7965).
        /// </summary>
        public const ushort OP_GET_USER_INFO = 0x793b;

        // Presence Server and Management Server
        public const ushort OP_GET_PRESENCE_INFO = 0x791c;

        /// <summary>
        /// The room list request is 0x79e5 and its reply is OP_GET_ROOM_LIST_RESPONSE_V2 (0x79e6).
        /// </summary>
        public const ushort OP_GET_ROOM_LIST_V2 = 0x79e5;

        /// <summary>
        /// Permission, role and event change codes sit in 0x797f to 0x7994.
        /// </summary>
        public const ushort OP_SET_ROOM_PERMISSIONS = 0x797f;

        public const ushort OP_MEETING_ROLE_CHANGED = 0x7982;

        public const ushort OP_EVENT_INFO = 0x7985;

        public const ushort OP_EVENT_END = 0x7986;

        public const ushort OP_EVENT_DELETED = 0x7989;

        public const ushort OP_OVERRIDE_PERMISSION_CHANGED = 0x7994;

        /// <summary>
        /// The request is 0x79aa and the URL reply is the next value, 0x79ab.
        /// </summary>
        public const ushort OP_GET_URL_FOR_LONG_ITEM = 0x79aa;

        public const ushort OP_URL_FOR_LONG_ITEM = 0x79ab;

        // Notification System
        // Tell the server that a user's client received a notification for another user 
        // (used for combating spam)
        public const ushort OP_NOTIFY_USER = 0x5604; // 22020;

        // a client requests a standardized message
        public const ushort OP_NOTIFY_USER_STANDARDIZED_MESSAGE = 0x5605; // 22021

        // acknowledge that this client has read the message, so don't send it to me anymore
        public const ushort OP_USER_NOTIFY_ACKNOWLEDGE = 0x5606; // 22022

        // get notification for the authenticated user since that last read one
        public const ushort OP_USER_NOTIFY_REQUEST = 0x5607; // 22023

        // information about a notification, can be unread or a re-send
        public const ushort OP_USER_NOTIFICATION_INFO = 0x5608; // 22024

        /// <summary>
        /// 0x5655 is 22101 in decimal, matching the decimal numbering of the notification codes
        /// above (0x5604 = 22020). The reply is OP_PROFILE_IMAGE_RESPONSE (0x794e), in a different
        /// range.
        /// </summary>
        public const ushort OP_PROFILE_IMAGE_REQUEST = 0x5655; // 22101

        /// <summary>
        /// if there's a pending client update, push this down to the client
        /// </summary>
        public const ushort OP_UPDATE_AVAILABLE = 0x795a;

        /// <summary>
        /// These reply codes are not their request codes plus one. Look each pair up by name.
        /// </summary>
        public const ushort OP_GET_USER_INFO_RESP = 0x7965;

        public const ushort OP_GET_PRESENCE_INFO_RESP = 0x7950;

        /// <summary>
        /// Room offer and drag codes. Decline (0x7a5d) and cancel (0x7a5e) are adjacent.
        /// </summary>
        public const ushort OP_OFFER_ROOM_ACCEPT_REJECT = 0x79f1;

        public const ushort OP_DECLINE_DRAG_INTO_ROOM = 0x7a5d;

        public const ushort OP_CANCEL_DRAG_INTO_ROOM = 0x7a5e;

        // Spot Status
        public const ushort OP_REGISTER_CLIENT_INST = 0x7a5f;

        /// <summary>
        /// This uses uppercase hex. The value is the same as 0x7d04.
        /// </summary>
        public const ushort OP_GET_BUDDY_STATUS = 0x7D04;

        // Live Board
        // current summary message
        public const ushort OP_AFK_STATUS = 0x0049;

        /// <summary>
        /// Live board codes. Timer codes run 0x79ae to 0x79b1, survey codes 0x79b3 to 0x79ba, and
        /// yes/no codes 0x79bb to 0x79bd. 0x79b2 is not used here.
        /// </summary>
        public const ushort OP_TEXT_NOTES = 0x003c;

        public const ushort OP_TIMER_START = 0x79ae;

        public const ushort OP_TIMER_STOP = 0x79af;

        public const ushort OP_TIMER_DATA = 0x79b0;

        public const ushort OP_TIMER_STATE = 0x79b1;

        public const ushort OP_SURVEY_START = 0x79b3;

        public const ushort OP_SURVEY_STOP = 0x79b4;

        public const ushort OP_SURVEY_SHARE = 0x79b5;

        public const ushort OP_SURVEY_VOTE = 0x79b6;

        public const ushort OP_SURVEY_CHANGE_VOTE = 0x79b7;

        public const ushort OP_SURVEY_RESULTS = 0x79b8;

        public const ushort OP_SURVEY_CLEAR = 0x79b9;

        public const ushort OP_SURVEY_DATA = 0x79ba;

        /// <summary>
        /// The avatar and headset data codes are consecutive, 0x7d4b to 0x7d4d.
        /// </summary>
        public const ushort OP_AVATAR_DATA_LIST = 0x7d4b;

        public const ushort OP_OCULUS_DATA_MIRROR = 0x7d4c;

        public const ushort OP_OCULUS_DATA = 0x7D4D;

        public const ushort OP_YES_NO_SHOW = 0x79bb;

        public const ushort OP_YES_NO = 0x79bc;

        public const ushort OP_YES_NO_CLEAR = 0x79bd;

        /// <summary>
        /// Presence group and buddy codes are consecutive, 0x7927 to 0x7930. The search reply is
        /// 0x7951, not 0x792b.
        /// </summary>
        public const ushort OP_PRESENCE_ADD_GROUP = 0x7927;

        public const ushort OP_PRESENCE_RENAME_GROUP = 0x7928;

        public const ushort OP_PRESENCE_DEL_GROUP = 0x7929;

        public const ushort OP_PRESENCE_SEARCH = 0x792a;

        public const ushort OP_PRESENCE_SEARCH_RESP = 0x7951;

        public const ushort OP_PRESENCE_INVITE_USER = 0x792c;

        public const ushort OP_PRESENCE_ADD_BUDDY = 0x792d;

        public const ushort OP_PRESENCE_ADD_BUDDY_RESP = 0x792e;

        public const ushort OP_PRESENCE_UPDATE_BUDDY = 0x792f;

        public const ushort OP_PRESENCE_DEL_BUDDY = 0x7930;

        public const ushort OP_USER_NAME_CHANGED = 0x79c4;

        /// <summary>
        /// Room list, group and room replies, from 0x79e6 to 0x79ed.
        /// </summary>
        public const ushort OP_GET_ROOM_LIST_RESPONSE_V2 = 0x79e6;

        public const ushort OP_ROOM_GROUP_RESPONSE = 0x79e8;

        public const ushort OP_ROOM_RESPONSE = 0x79ed;

        public const ushort OP_PROFILE_IMAGE_RESPONSE = 0x794e;

        /// <summary>
        /// Room entry variants are 0x7a50 to 0x7a52. OP_MOVE_TO_ROOM is 0x79c7, outside that run.
        /// </summary>
        public const ushort OP_ENTER_ROOM_BY_ROOMID = 0x7a51;

        public const ushort OP_MOVED_ENTER_ROOM = 0x7a52;

        public const ushort OP_MOVE_TO_ROOM = 0x79C7;

        public const ushort OP_ENTER_ROOM_PULLED_IN_V2 = 0x7a50;

        public const ushort OP_ROOM_EXIT_V2 = 0x79cc;

        /// <summary>
        /// Request room key(s) for room ID 
        /// </summary>
        public const ushort OP_CREATE_ROOM_KEYS_V2 = 0x79ce;

        /// <summary>
        /// The reply (0x79cf) is OP_CREATE_ROOM_KEYS_V2 (0x79ce) plus one.
        /// </summary>
        public const ushort OP_GET_ROOM_KEYS_RESPONSE_V2 = 0x79cf;

        public const ushort OP_CLIENT_METRICS = 0x59d8;

        /// <summary>
        /// The refusal shares the low range with OP_EJECT (0x82 to 0x84). The successful reply is
        /// OP_MS_ENTER_ROOM_RESPONSE (0x7a55).
        /// </summary>
        public const ushort OP_MS_ENTER_ROOM_REFUSED = 0x0091;

        /// <summary>
        /// The add (0x79d3) and delete (0x01f6) codes are in different ranges. OP_ES_ROOM_ADD_USER
        /// follows OP_ES_REQ_ENTER_ROOM (0x79d2).
        /// </summary>
        public const ushort OP_ES_ROOM_ADD_USER = 0x79d3;

        public const ushort OP_ROOM_DEL_USER = 0x01f6;

        /// <summary>
        /// The laser code (0x37) sits just below the hand codes (0x38 to 0x3a).
        /// </summary>
        public const ushort OP_LASER_INPUT = 0x0037;

        /// <summary>
        /// Between the device heartbeat reply (0x7a2b) and OP_DEVICE_LOGON (0x7a2e).
        /// </summary>
        public const ushort OP_CLIENT_CONFIG_SETTINGS = 0x7a2d;

        /// <summary>
        /// OP_REQUEST_REMOTE_CONTROL: sent from one client to another. Includes the content ID,
        /// and an optional string for client to client communication
        /// </summary>
        public const ushort OP_REQUEST_REMOTE_CONTROL = 0x7990;

        /// <summary>
        /// OP_REQUEST_REMOTE_CONTROL_RESP: sent back from tje responding client to the accepted client.
        /// includes a yes/no response and an optional string for client to client communication
        /// </summary>
        public const ushort OP_REQUEST_REMOTE_CONTROL_RESP = 0x7991;

        /// <summary>
        /// OP_REQUEST_SHARE_SCREEN: sent from one client to another if sharing some content
        /// cannot be satisfied by viewing a remote client share screen or video. include
        /// the ID of the content that cannot complete the share request if any.
        /// </summary>
        public const ushort OP_REQUEST_SHARE_SCREEN = 0x78eb;

        /// <summary>
        /// OP_REQUEST_SHARE_SCREEN_RESP: sent in response to the OP_REQUEST_SHARE_SCREEN to
        /// indicate whether the request will be honored or not.
        /// </summary>
        public const ushort OP_REQUEST_SHARE_SCREEN_RESP = 0x78ec;

        /// <summary>
        /// Annotation add, delete and delete-all are consecutive, 0x67 to 0x69.
        /// </summary>
        public const ushort OP_VIDEO_ANNOTATION = 0x67;

        public const ushort OP_VIDEO_ANNOTATION_DEL = 0x68;

        public const ushort OP_VIDEO_ANNOTATION_DEL_ALL = 0x69;

        // When there are multiple videos mixed in a room, this messages tells each client what the 
        // rendering order will be for the videos.
        public const ushort OP_VIDEO_ZORDER = 0x6b;

        /// <summary>
        /// Opens a ContentTable item based on a contentId and a profileItemId.
        /// </summary>
        public const ushort OP_OPEN_PROFILE_ITEM = 0x7a12;

        /// <summary>
        /// Updates the state of a ContentTable, allowing request to make changes to content.
        /// </summary>
        public const ushort OP_MODIFY_PROFILE_ITEM = 0x7a13;

        /// <summary>
        /// Closes the ContentTable item based on a contentId and a profileItemId. Clears editing
        /// state for a table if it's in that state.
        /// </summary>
        public const ushort OP_CLOSE_PROFILE_ITEM = 0x7a14;

        /// <summary>
        /// VRG -> VRS, VRG -> All clients
        /// This message is used to send all data for the table type content.
        /// </summary>
        public const ushort OP_TABLE_ITEM = 0x77;

        /// <summary>
        /// Client to Server, only factilitator has permission to make this request.
        /// A client can insert a complete new header for a table, regardless of whether one
        /// exists already.
        /// </summary>
        public const ushort OP_INSERT_TABLE_HEADER = 0x7a17;

        /// <summary>
        /// Not Currently implemented.
        /// Client to Server
        /// A client can modify an existing header for a table, regardless of whether one
        /// exists already. (Modify Column Names/Types)
        /// </summary>
        public const ushort OP_MODIFY_TABLE_HEADER = 0x7a18;

        /// <summary>
        /// Not Currently implemented.
        /// OP for deleting the TableHeader Info.
        /// Client to Server
        /// client can delete table columns for an existing table.
        /// </summary>
        public const ushort OP_DELETE_TABLE_COLUMNS = 0x7a19;

        /// <summary>
        /// Client to Server
        /// Only factilitator can insert rows into an existing table.
        /// </summary>
        public const ushort OP_INSERT_TABLE_ROWS = 0x7A1A;

        /// <summary>
        /// Server to Client
        /// Returns success or failure of the operation, if it fails the previous added rows should also fail.
        /// </summary>
        public const ushort OP_TABLE_ROWS_INSERTED = 0x7a1b;

        /// <summary>
        /// Not Currently implemented.
        /// Client to Server
        /// Only factilitator can modify rows in an existing table.
        /// </summary>
        public const ushort OP_MODIFY_TABLE_ROW = 0x7a1c;

        /// <summary>
        /// Not Currently implemented.
        /// Client to Server
        /// Only factilitator can delete rows of an existing table.
        /// </summary>
        public const ushort OP_DELETE_TABLE_ROWS = 0x7a1d;

        /// <summary>
        /// Not Currently implemented.
        /// Client to Server
        /// Only factilitator can clear the entire content in the table, but not the 
        /// </summary>
        public const ushort OP_CLEAR_TABLE = 0x7a1e;

        /// <summary>
        /// Client to Server
        /// Any user can update a cell contained in a table.
        /// </summary>
        public const ushort OP_UPDATE_TABLE_CELL = 0x7A1F;

        /// <summary>
        /// Client to Server
        /// Any user can clear contents of a cells selected, if no row is selected,
        /// it clears all cells that are selected. 
        /// Not Currently Implemented.
        /// </summary>
        public const ushort OP_CLEAR_TABLE_CELLS = 0x7A20;

        /// <summary>
        /// Client to Server. Request remote control of another participant's devices
        /// </summary>
        public const ushort OP_AVRC_CONTROL_REQUEST = 0x7A31;

        /// <summary>
        /// Server to Client. Response to AVRC Control Request.
        /// one message for the controller and many messages for those that will be controlled.
        /// </summary>
        public const ushort OP_AVRC_CONTROL_REQUEST_RESPONSE = 0x7A32;

        /// <summary>
        /// Client to Server. Request the current remote control settings of another user.
        /// </summary>
        public const ushort OP_AVRC_GET_SETTINGS = 0x7A33;

        /// <summary>
        /// Server to Client. Send all the remote control setting settings to the requesting client.
        /// </summary>
        public const ushort OP_AVRC_GET_SETTINGS_RESPONSE = 0x7A34;

        /// <summary>
        /// Client to Server. Change the mute state of the specified user's microphone(s)
        /// </summary>
        public const ushort OP_AVRC_ENABLE_MICROPHONE = 0x7A35;

        /// <summary>
        /// Client to Server. Change the mute state of the specified user's speakers
        /// </summary>
        public const ushort OP_AVRC_ENABLE_SPEAKER = 0x7A36;

        /// <summary>
        /// Client to Server. Change the state of the specified user's camera(s)
        /// </summary>
        public const ushort OP_AVRC_ENABLE_CAMERA = 0x7A37;

        /// <summary>
        /// Client to Server. Change the volume of the specified user's microphone(s)
        /// </summary>
        public const ushort OP_AVRC_SET_MIC_VOLUME = 0x7A38;

        /// <summary>
        /// Client to Server. Change the volume of the specified user's speaker(s)
        /// </summary>
        public const ushort OP_AVRC_SET_SPEAKER_VOLUME = 0x7A39;

        /// <summary>
        /// Client to Server. Change the volume of the specified user's camera(s)
        /// </summary>
        public const ushort OP_AVRC_SET_CAMERA_ZOOM = 0x7A3A;

        /// <summary>
        /// Client to Server. Set the resolution AND FrameRate used by the camera(s) of the specified user
        /// </summary>
        public const ushort OP_AVRC_SET_CAMERA_RESOLUTION = 0x7A3B;

        /// <summary>
        /// Client to Server. Request to reset the remote control state.
        /// </summary>
        public const ushort OP_AVRC_CONTROL_FINISHED = 0x7A3C;

        /// <summary>
        /// Client to Server. Turn on/off the room light
        /// </summary>
        public const ushort OP_AVRC_ENABLE_LIGHT = 0x7A3D;

        /// <summary>
        /// Client to Server. Ask for a snap shot from the current camera stream
        /// </summary>
        public const ushort OP_AVRC_GET_CAMERA_SNAP = 0x7A3E;

        /// <summary>
        /// Client to Server. Request the current settings to be sent.
        /// </summary>
        public const ushort OP_GET_CLIENT_URLS_REQUEST = 0x7A3F;

        /// <summary>
        /// Server to Client. Send client urls to requested clients
        /// </summary>
        public const ushort OP_GET_CLIENT_URLS_RESPONSE = 0x7A40;

        /// <summary>
        /// The upload codes for authenticated and unauthenticated callers are adjacent, 0x7972 and
        /// 0x7973.
        /// </summary>
        public const ushort OP_UPLOAD_CAB_V2 = 0x7972;

        public const ushort OP_UPLOAD_CAB_NO_AUTH = 0x7973;

        /// <summary>
        /// Eject codes are consecutive: single 0x82, all 0x83, participants 0x84.
        /// </summary>
        public const ushort OP_EJECT = 0x0082;

        public const ushort OP_EJECT_ALL = 0x0083;

        public const ushort OP_EJECT_PARTICIPANTS = 0x0084;

        /// <summary>
        /// Desktop (0x7a22) and mobile (0x7a60) location codes are in different places in the
        /// range.
        /// </summary>
        public const ushort OP_LOCATION = 0x7a22;

        public const ushort OP_LOCATION_MOBILE = 0x7A60;

        /// <summary>
        /// Device organisation request (0x7a41) and response (0x7a42) follow the client URL codes.
        /// A separate pair, 0x7a6d and 0x7a6e, covers the plural form.
        /// </summary>
        public const ushort OP_DEVICE_ORG_REQUEST = 0x7A41;

        public const ushort OP_DEVICE_ORG_RESPONSE = 0x7A42;

        /// <summary>
        /// This sits in the presence range right after OP_PRESENCE_DEL_BUDDY (0x7930).
        /// </summary>
        public const ushort OP_USER_INFO_CHANGED = 0x7931;

        /// <summary>
        /// This is in the 0x0Dxx range, unlike the other invite codes (0x08AE, 0x7a8c).
        /// </summary>
        public const ushort OP_RECEIVE_ROOM_INVITE = 0x0D05;

        /// <summary>
        /// The recording codes are spread out: 0x28, 0x5742, 0x7a65 and 0x7a66 for the URL request
        /// and reply, 0x7a69, and 0x45ac.
        /// </summary>
        public const ushort OP_RECORDING = 0x28;

        public const ushort OP_REC_KEEP_ALIVE = 0x5742;

        public const ushort OP_GET_RECORDING_URL = 0x7A65;

        public const ushort OP_GET_RECORDING_URL_RESP = 0x7A66;

        public const ushort OP_REC_SVR_STATUS = 0x7A69;

        public const ushort OP_RECORDING_FORCE_STOP = 0x45AC;

        public const ushort OP_BLOCK_PRIVATE_CHAT = 0x7A24;

        /// <summary>
        /// Speech key request and reply are adjacent. The translation request, its reply and the
        /// usage report are 0x7a74 to 0x7a76.
        /// </summary>
        public const ushort OP_GET_SPEECH_KEY = 0x7A46;

        public const ushort OP_GET_SPEECH_KEY_RESP = 0x7A47;

        public const ushort OP_DO_TEXT_TRANS = 0x7A74;

        public const ushort OP_DO_TEXT_TRANS_RESP = 0x7A75;

        public const ushort OP_TEXT_TO_TEXT_USAGE = 0x7A76;

        /// <summary>
        /// The reply (0x7a49) is the request plus one.
        /// </summary>
        public const ushort OP_GET_USER_ROOM_AND_KEY_LIST = 0x7A48;

        public const ushort OP_GET_USER_ROOM_AND_KEY_LISTRESPONSE = 0x7A49;

        public const ushort OP_CONTENT_SIZE_CHANGED = 0x7A4C;

        /// <summary>
        /// Session disconnect shares the 0x04xx range with OP_LOGON_ELSEWHERE (0x049f) and the VoIP
        /// codes (0x047e to 0x0480).
        /// </summary>
        public const ushort OP_DISCONNECT_SESSION_V2 = 0x04A6;

        /// <summary>
        /// client tries to escalate call to p2p voip conference
        /// </summary>
        public const ushort OP_VOIP_CONF_REQUEST = 0x047E;

        /// <summary>
        /// Request, response and cancel are consecutive, 0x047e to 0x0480.
        /// </summary>
        public const ushort OP_VOIP_CONF_RESPONSE = 0x047F;

        public const ushort OP_VOIP_CONF_CANCEL = 0x0480;

        /// <summary>
        /// For logging collaboration feature use
        /// </summary>
        public const ushort OP_FEATURE_USE = 0x7A61;

        /// <summary>
        /// The P2P codes skip 0x36e5: try is 0x36e4, then accept through invite run 0x36e6 to
        /// 0x36ea.
        /// </summary>
        public const ushort OP_P2P_TRY = 0x36E4;

        public const ushort OP_P2P_ACCEPT = 0x36E6;

        public const ushort OP_P2P_REJECT = 0x36E7;

        public const ushort OP_P2P_CANCEL = 0x36E8;

        public const ushort OP_P2P_METRICS = 0x36E9;

        public const ushort OP_P2P_INVITE_V2 = 0x36EA;

        /// <summary>
        /// The request is 0x7a6f, the highest of this group. Its response is 0x7a6a, not the
        /// request plus one. Pending is 0x7a6b, complete 0x7a6c, and the pre-auth complete is
        /// 0x7a70.
        /// </summary>
        public const ushort OP_ADDL_DEVICE_REG_KEY_REQUEST = 0x7A6F;

        public const ushort OP_ADDL_DEVICE_REG_KEY_RESPONSE = 0x7A6A;

        public const ushort OP_ADDL_DEVICE_REG_PENDING = 0x7A6B;

        public const ushort OP_ADDL_DEVICE_REG_COMPLETE = 0x7A6C;

        public const ushort OP_ADDL_DEVICE_REG_COMPLETE_PRE_AUTH = 0x7A70;

        /// <summary>
        /// The plural organisations request and response are 0x7a6d and 0x7a6e, separate from
        /// OP_DEVICE_ORG_REQUEST.
        /// </summary>
        public const ushort OP_GET_DEVICE_ORGANIZATIONS_REQUEST = 0x7A6D;

        public const ushort OP_GET_DEVICE_ORGANIZATIONS_RESPONSE = 0x7A6E;

        /// <summary>
        /// Each support agent, account logon and portal logon request is followed by its reply at
        /// the next value, 0x7a71 to 0x7a7c.
        /// </summary>
        public const ushort OP_SUPPORT_AGENT_CLIENT_REQUEST = 0x7A71;

        public const ushort OP_SUPPORT_AGENT_CLIENT_RESPONSE = 0x7A72;

        public const ushort OP_GET_ACCT_LOGON_INFO = 0x7A79;

        public const ushort OP_GET_ACCT_LOGON_INFO_RESP = 0x7A7A;

        public const ushort OP_SETUP_PORTAL_LOGON = 0x7A7B;

        public const ushort OP_SETUP_PORTAL_LOGON_RESP = 0x7A7C;

        /// <summary>
        /// The federated logon codes run from 0x7a7d to 0x7a80.
        /// </summary>
        public const ushort OP_FEDERATED_IDENTITY_FAILED = 0x7A7D;

        public const ushort OP_AUTHORIZATION_RESP = 0x7A7E;

        public const ushort OP_COMPLETE_SERVER_SIDE_LOGON = 0x7A7F;

        public const ushort OP_AUTHORIZATION_FINISHED = 0x7A80;

        /// <summary>
        /// The invite codes are spread out: 0x08ae, then 0x7a87 and 0x7a88 for the options request
        /// and reply, 0x7a8c for email, and 0x7a8f to 0x7a9c for contacts and roles.
        /// </summary>
        public const ushort OP_INVITE_USER_TO_ROOM = 0x08AE;

        public const ushort OP_GET_INVITE_OPTIONS = 0x7A87;

        public const ushort OP_GET_INVITE_OPTIONS_RESP = 0x7A88;

        public const ushort OP_SEND_EMAIL_INVITE_TO_ROOM = 0x7A8C;

        public const ushort OP_GET_CONTACTS = 0x7A8F;

        public const ushort OP_GET_CONTACTS_RESP = 0x7A90;

        public const ushort OP_GET_INVITE_ROLES = 0x7A99;

        public const ushort OP_GET_INVITE_ROLES_RESP = 0x7A9A;

        public const ushort OP_GET_INVITE_ROLES_AND_OPTIONS = 0x7A9B;

        public const ushort OP_GET_INVITE_ROLES_AND_OPTIONS_RESP = 0x7A9C;

        /// <summary>
        /// The identified-item and analytics codes are consecutive, 0x7d0b to 0x7d12.
        /// </summary>
        public const ushort OP_ITEM_IDENTIFIED = 0x7D0B;

        public const ushort OP_DISPLAY_MENU_FOR_IDENTIFIED_TIEM = 0x7D0C;

        public const ushort OP_MENU_CLICKED_EVENT = 0x7D0D;

        public const ushort OP_GET_IDENTIFIABLE_KEY_WORDS = 0x7D0E;

        public const ushort OP_GET_IDENTIFIABLE_KEY_WORDS_RESP = 0x7D0F;

        public const ushort OP_ANALYTICS_START = 0x7D10;

        public const ushort OP_ANALYTICS_STOP = 0x7D11;

        public const ushort OP_ANALYTICS_ERROR = 0x7D12;

        /// <summary>
        /// The analysis data (0x7a8a) and image (0x7a8b) codes sit between the invite options reply
        /// (0x7a88) and the email invite (0x7a8c).
        /// </summary>
        public const ushort OP_VIDEO_ANALYSIS_DATA = 0x7A8A;

        public const ushort OP_VIDEO_ANALYSIS_IMAGE = 0x7A8B;

        public const ushort OP_RESEND_ACTIVATION_EMAIL_V2 = 0x7970;

        public const ushort OP_CONTENT_OPERATION_RESPONSE = 0x2708;

        public const ushort OP_SET_ROOM_FAVORITE_STATUS = 0x79EF;

        public const ushort OP_LAUNCH_FOR_ALL = 0x7D79;

        public const ushort OP_ROOM_CONX_STATS = 0x7AB0;

        /// <summary>
        /// Mic on (0x96) and off (0x97) are adjacent in the low range.
        /// </summary>
        public const ushort OP_MIC_ON = 0x96;

        public const ushort OP_MIC_OFF = 0x97;

        /// <summary>
        /// Each pre-auth request is followed by its response at the next value: 0x7ab4/0x7ab5 and
        /// 0x7ab6/0x7ab7. They are declared out of numeric order.
        /// </summary>
        public const ushort OP_GetPreAuthenticatedOptions = 0x7AB4;

        public const ushort OP_GetTryItRoomRequest = 0x7AB6;

        public const ushort OP_GetPreAuthenticatedOptionsResponse = 0x7AB5;

        public const ushort OP_GetTryItRoomRequestResponse = 0x7AB7;

        /// <summary>
        /// Numbers given to names the client uses that had none. OP_TIME_SYNC carries u64 time,
        /// u16 flags; _TYPE_C and _TYPE_D carry a type byte first. Each is answered with
        /// OP_TIME_SYNC_RESPONSE u64 time, u16 flags.
        /// </summary>
        public const ushort OP_SHUTDOWN_CLIENT = 0x7AB8;

        public const ushort OP_TRACK_NEW_DEVICE = 0x7AB9;

        public const ushort OP_TIME_SYNC = 0x0118;

        public const ushort OP_TIME_SYNC_TYPE_C = 0x010C;

        public const ushort OP_TIME_SYNC_TYPE_D = 0x010D;

        public const ushort OP_TIME_SYNC_RESPONSE = 0x0900;

        /// <summary>
        /// Numbers given to the room link's own codes (Vclient.OpCodes): the client stopping UDP
        /// (empty), the cipher link's verify request (u64 roomId, u64 userId, string entry token),
        /// and the two stream message kinds that may go peer to peer.
        /// </summary>
        public const ushort OP_UDP_REJECTED = 0x7ABA;

        public const ushort OP_CRYPTO_SEQ_VERIFY = 0x7ABB;

        public const ushort OP_MESSAGE_STREAM_FROM_CLIENT = 0x7ABC;

        public const ushort OP_MESSAGE_STREAM_FROM_SERVER = 0x7ABD;
    }
}
