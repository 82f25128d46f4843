/*
 * Collects the shared helpers and protocol enums used across the client. The helpers cover version
 * and title constants, typed readers for parsed JSON dictionaries, local address lookup, gzip and
 * deflate wrappers, a natural-order string comparer and platform string mapping. They also cover
 * an average level for audio buffers, bit tests on permission bitmaps and synchronous event
 * dispatch. Most enums carry alias members that share a number with a primary member, so several
 * names stand for one wire value. The permission enums hold bit positions, which
 * haveRoomPermission and doesUserHavePermission look up in byte arrays such as those kept on
 * UserRecord.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.IO.Compression;

namespace Base
{
	public static partial class Util
    {
        static public String MyRoomVersion = "12.09.0.0999"; //eg. 02.02.0.0041, second is bug fix number
        static public bool IsVRG          = true;
        static public bool IsVRGanalytics = false;
        /// <summary>
        /// Computed once when the class initializes. Static initializers run in text order, so
        /// IsVRG and IsVRGanalytics are already set by then. Changing those flags later does not
        /// change either title. With the values shown, both titles take the middle branch of their
        /// nested conditional.
        /// </summary>
        static public readonly String APP_SHORTTITLE =                       IsVRG ? IsVRGanalytics ? "VRG Analytics" : "VRG" : "MyRoom";
        static public readonly String APP_TITLE      =                       IsVRG ? IsVRGanalytics ? "DRARORO MyRoom Visual Remote Guidance Analytics" : "DRARORO MyRoom Visual Remote Guidance" : "DRARORO MyRoom Mobile Client";

        /// <summary>
        /// Values 0 to 5 are consecutive, while those from 8 upward are powers of two with gaps
        /// between them.
        /// </summary>
        public enum MyRoomApplicationType
        {
            AppTypeUnkown                = 0,
            ManagementServerType         = 1,
            EventServerType              = 2,
            OpCenterServerType           = 3,
            SIPGatewayType               = 4,
            ContentServerType            = 5,
            VRoomClientType              = 8,
            PortalType                   = 32,
            xPortalType                  = 64,
            MSProxyServerType            = 128,
            VASserverType                = 256     // mobile app server 
        }

        /// <summary>
        /// ERR_NO_ES_AVAIL and ERR_BUDDY_DUP_USERID share the value 4, so a received 4 can't be
        /// told apart by value alone, and ToString may print either name.
        /// </summary>
        public enum ErrorCode
        {
            ERR_NO_ES_AVAIL = 4,

            ERR_BUDDY_BAD_USERID = 2,
            ERR_BUDDY_BAD_EMAIL = 8,
            ERR_BUDDY_BAD_GRPID = 3,
            ERR_BUDDY_DUP_USERID = 4,
            ERR_BUDDY_NO_USER_ACCOUNT = 5,
            ERR_BUDDY_DELETE_FAILED = 6,
            ERR_BUDDY_XPORTAL_ERR = 7,

            ERR_CLIENT_NOT_ALLOWED_IN_ROOM = 57,

            ERR_TRANSLATIONSERVICEOFFLINE = 60,
            ERR_TARGET_LANG_NOT_AVAILABLE = 61,
            ERR_TRANSLATIONREQUESTFAILED = 62,

            ERR_ROOM_AT_MAX_USERS = 1016,
            ERR_SERVICE_RESTARTING = 100,
            ERR_NO_PERMISSION = 202
        }

        /// <summary>
        /// Returns the value only when it is boxed as exactly string. A missing key or any other
        /// type gives null.
        /// </summary>
        public static string GetString(string key, Dictionary<string, object> jsonObject)
        {
            object obj;
            if (jsonObject.TryGetValue(key, out obj) && obj.GetType() == typeof(string))
            {
                return (string) obj;
            }

            return null;
        }

        /// <summary>
        /// Accepts only values boxed as long; an int, double or string under the key gives 0. In
        /// the default unchecked context a negative long is reinterpreted bit for bit, so -1
        /// becomes 18446744073709551615.
        /// </summary>
        public static ulong GetUint64(string key, Dictionary<string, object> jsonObject)
        {
            object obj;
            if (jsonObject.TryGetValue(key, out obj) && obj.GetType() == typeof(long))
            {
                return (ulong) (long) obj;
            }

            return 0;
        }

        /// <summary>
        /// Unlike the other readers, this one accepts any value Convert.ToUInt16 can handle, such
        /// as int, long, double or a numeric string. A value out of range such as 70000, or text
        /// that isn't a number, throws inside Convert, is logged and gives 0. A missing key also
        /// gives 0.
        /// </summary>
        public static ushort GetUint16(string key, Dictionary<string, object> jsonObject)
        {
            object obj;
            ushort returnVal = 0;
            if (jsonObject.TryGetValue(key, out obj))
            {
                try
                {
                    // On a double, Convert rounds to the nearest integer and sends halves to the
                    // even number: 2.5 gives 2 and 3.5 gives 4.
                    returnVal = Convert.ToUInt16(obj);
                }

                catch (Exception e)
                {
                    Logger.e(LogCategory.General, e);
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Handles int, long and string values; any other type, or a missing key, gives 0.
        /// </summary>
        public static int GetInt(string key, Dictionary<string, object> jsonObject)
        {
            object obj;
            if (jsonObject.TryGetValue(key, out obj))
            {
                Type type = obj.GetType();
                if (obj.GetType() == typeof(int))
                {
                    return (int) obj;
                }
                else if (type == typeof(long))
                {
                    // A long outside the int range makes Convert.ToInt32 throw OverflowException,
                    // and it is not caught here.
                    return Convert.ToInt32((long) obj);
                }
                else if (type == typeof(string))
                {
                    // Non-numeric text makes Convert.ToInt32 throw FormatException to the caller.
                    return Convert.ToInt32((string) obj);
                }
            }

            return 0;
        }

        /// <summary>
        /// Only a boxed bool counts. The text true, the number 1 and a missing key all give false.
        /// </summary>
        public static bool GetBool(string key, Dictionary<string, object> jsonObject)
        {
            object obj;
            bool returnVal = false;
            if (jsonObject.TryGetValue(key, out obj))
            {
                if (obj.GetType() == typeof(bool))
                {
                    returnVal = (bool) obj;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// The names after LogonTypeDirectSAML are aliases of earlier values, except
        /// GuestEmailPassword and MassGuest, which add the new values 8 and 9. ToString of a shared
        /// value may print any of its names.
        /// </summary>
        public enum LogonType
        {
            LogonTypeUnknown = 0,
            LogonTypeRelogon = 1,
            LogonTypeEmail = 2,
            LogonTypeOpaque = 3,
            LogonTypeKey = 4,
            LogonTypeDevice = 5,
            LogonTypeServerSideLogon = 6,
            LogonTypeDirectSAML = 7,
            VROOM = LogonTypeEmail,
            LOGONKEY = LogonTypeKey,
            DEVICE_TOKEN = LogonTypeOpaque,
            DEVICE_KEY = LogonTypeDevice,
            Unknown = LogonTypeUnknown,
            Email = LogonTypeEmail,
            ManualEmail = LogonTypeEmail,
            FormSignIn = LogonTypeEmail,
            UsernameAndPassword = LogonTypeUnknown,
            Attendee = LogonTypeKey,
            QuickOrTryKey = LogonTypeKey,
            Key_Login = LogonTypeKey,
            Device = LogonTypeOpaque,
            DeviceSignIn = LogonTypeOpaque,
            Corporate = LogonTypeServerSideLogon,
            GuestEmailPassword = 8,
            MassGuest = 9
        }

        /// <summary>
        /// The members after MyRoomSDKTestClient are aliases of earlier values; for example,
        /// MobileMyRoom is 9 and CLIENTTYPE_VPORTAL is 18.
        /// </summary>
        public enum ClientType
        {
            DefaultClientType = 0,
            VRoomClient = 1,
            VisualRemoteGuidance = 2,
            VisualRemoteGuidanceController = 3,
            SupportTool = 4,
            Drone = 5,
            TestDriver = 6,
            AdminTool = 7,
            RecoverTool = 8,
            MyRoomClient = 9,
            IndigoClient = 10,
            OutlookPlugin = 11,
            MyRoomAssist = 12,
            Kiosk = 13,
            MyRoomBrowser = 14,
            ChromeExtension = 15,
            VRGanalytics = 16,
            RecordingBotClient = 17,
            BrowserClient = 18,
            HybridServer = 19,
            MiroBexR = 20,
            MyRoomSDKTestClient = 100,
            CLIENTTYPE_ADMINCLIENT = AdminTool,
            CLIENTTYPE_VSTAT = VRGanalytics,
            CLIENTTYPE_VPORTAL = BrowserClient,
            GlassVRG_Android = VisualRemoteGuidance,
            GlassVRG_MyRoom = VRGanalytics,
            MobileMyRoom = MyRoomClient
        }

        /// <summary>Gets the IP address on the local machine</summary>
        public static string GetLocalIPAddress(PlatformCode platform)
        {
            try
            {
                // On iOS the host name itself is returned and is not resolved to an address.
                if (platform == PlatformCode.PlatformIOS)
                {
                    return Dns.GetHostName();
                }
                else
                {
                    // Takes the first IPv4 address in resolver order and skips IPv6 entries. If
                    // there is none, or a lookup throws and is logged, the result is the text
                    // unknown.
                    IPAddress[] addrList = Dns.GetHostAddresses(Dns.GetHostName());
                    if (addrList != null)
                    {
                        foreach (IPAddress addr in addrList)
                        {
                            if (addr.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return addr.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.e(LogCategory.General, e);
            }

            return "unknown";
        }

        /// <summary>Compresses a byte array using GZipStream</summary>
        public static byte[] Compress(byte[] data, int size)
        {
            // Only the first size bytes of data are compressed, so a buffer that is only partly
            // filled can be passed in.
            using (MemoryStream m = new MemoryStream())
            {
                using (GZipStream gz = new GZipStream(m, CompressionMode.Compress))
                {
                    gz.Write(data, 0, size);
                }

                // ToArray runs after the inner using has disposed the GZipStream, which writes the
                // final block and footer at that point. MemoryStream.ToArray still works after the
                // gzip stream has closed it.
                return m.ToArray();
            }
        }

        /// <summary>Decompresses a byte array using GZipStream</summary>
        public static byte[] Decompress(byte[] data)
        {
            // Inflates the whole gzip stream into a growing buffer, so the output size doesn't
            // need to be known in advance.
            using (MemoryStream m = new MemoryStream(data))
            {
                using (GZipStream gz = new GZipStream(m, CompressionMode.Decompress))
                {
                    using (MemoryStream outStream = new MemoryStream())
                    {
                        gz.CopyTo(outStream);

                        return outStream.ToArray();
                    }
                }
            }
        }

        /// <summary>Compresses a byte array using DeflateStream</summary>
        public static byte[] ZlibCompress(byte[] data, int size)
        {
            // Follows the same pattern as Compress, but DeflateStream writes raw deflate data with
            // no gzip header or footer. The inner using must end before ToArray for the same
            // reason as in Compress.
            using (MemoryStream m = new MemoryStream())
            {
                using (DeflateStream gz = new DeflateStream(m, CompressionMode.Compress))
                {
                    gz.Write(data, 0, size);
                }

                return m.ToArray();
            }
        }

        /// <summary>Decompresses a byte array using DeflateStream</summary>
        public static byte[] ZlibDecompress(byte[] data)
        {
            // Inverse of ZlibCompress. Output from Compress carries a gzip header and belongs with
            // Decompress instead.
            using (MemoryStream m = new MemoryStream(data))
            {
                using (DeflateStream gz = new DeflateStream(m, CompressionMode.Decompress))
                {
                    using (MemoryStream outStream = new MemoryStream())
                    {
                        gz.CopyTo(outStream);

                        return outStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Orders strings so that embedded numbers compare by value, with file9 before file10. It
        /// pads every digit run to the same width and then compares the results as text.
        /// </summary>
        public sealed class NaturalStringComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // Length of the longest digit run found in either string. The int? cast makes Max
                // return null on an empty sequence instead of throwing, so strings with no digits
                // give 0 and get no padding.
                int maxDigitLength = new[] {x, y}
                    .SelectMany(l =>
                        Regex.Matches(l, @"\d+").Cast<Match>().Select(r => (int?) r.Value.Length)).Max() ?? 0;

                // Every digit run in both strings is zero-padded to that width: for file9 and
                // file10 the width is 2, giving file09 and file10. Runs that differ only in
                // leading zeros, such as a01 and a1, both become a01 and compare equal.
                string paddedX = Regex.Replace(x, @"\d+",
                    m => m.Value.PadLeft(maxDigitLength, '0'));
                string paddedY = Regex.Replace(y, @"\d+",
                    m => m.Value.PadLeft(maxDigitLength, '0'));

                // Compare using string.CompareOrdinal() if you want an
                // ordinal comparison instead of Windows-style sorting of
                // special characters
                return string.Compare(paddedX, paddedY);
            }
        }

        /// <summary>
        /// ST_ANY is the only member past the three concrete types that is not an alias; the names
        /// after it alias video or share.
        /// </summary>
        public enum StreamType
        {
            ST_VIDEO = 0,
            ST_SHARE = 1,
            ST_WHITEBOARD = 2,
            ST_ANY = 3,
            Video = ST_VIDEO,
            PRIMARY = ST_VIDEO,
            STREAM_TYPE_SHARE = ST_SHARE,
            Screen = ST_SHARE
        }

        public enum ContactImageType
        {
            ProfileImageType = 0,
            PresenceImageType = 1,
            SIZE_SMALL = ProfileImageType
        }

        // deprecated
        public enum RoomKeyType
        {
            KT_NONE = 0,
            KT_QUICK = 1,
            KT_DAY = 2,
            KT_EVENT = 3,
            KT_PRESENTATION = 4,
            KT_PERSISTENT = 5,
            RKT_Instant = KT_QUICK,
            RKT_Daily = KT_DAY,
            RKT_Presentation = KT_PRESENTATION,
            RKT_Persistent = KT_PERSISTENT
        }

        /// <summary>
        /// Poor, Ok and Fair alias Marginal and Adequate, while VeryGood and Tip are separate
        /// values, 6 and 7.
        /// </summary>
        public enum RoomUserHealth
        {
            Unknown = 0,
            Bad = 1,
            Marginal = 2,
            Adequate = 3,
            Good = 4,
            Excellent = 5,
            RUH_NotAvailable = Unknown,
            RUH_Bad = Bad,
            Poor = Marginal,
            Ok = Adequate,
            Fair = Adequate,
            VeryGood = 6,
            Tip = 7
        }

        public enum RoomSettings
        {
            RSmaxUsersInRoom = 5000,
            RmaxRecordMinutes = 5001,
            RSmaxDataSize = 5002
        }

        /// <summary>
        /// Every alias resolves to either 2 or 77, and case matters: CHAT is 2 while Chat is 77.
        /// UserRecord defaults to StdVroomType.
        /// </summary>
        public enum RoomType
        {
            UnknownRoomType = 0,
            StdVroomType = 2,
            BreakoutRoomType = 3,
            BackpackRoomType = 4,
            GrouppackRoomType = 5,
            SupportRoomType = 6,
            DemoOneRoomType = 41,
            DemoTwoRoomType = 42,
            DemoThreeRoomType = 43,
            DemoFourRoomType = 44,
            instantMsgRoomType = 77,
            deletedRoomType = 111,
            ROOM_MEETING = StdVroomType,
            EXPERIENCE = StdVroomType,
            CHAT = StdVroomType,
            MEDIA_ROOM = instantMsgRoomType,
            SES = StdVroomType,
            RT_PERSONAL = StdVroomType,
            Chat = instantMsgRoomType,
            IM = instantMsgRoomType,
            Messaging1To1 = instantMsgRoomType,
            MY_ROOM_REGULAR_IM = instantMsgRoomType,
            TemporaryChatRoom = instantMsgRoomType,
            VROOM_TYPE_PRIVATE = instantMsgRoomType,
            EndPoint = instantMsgRoomType
        }

        /// <summary>
        /// No member has the value 2. Unkonwn, RE_NONE and UserInitiated all equal RoomExitNormal
        /// (0).
        /// </summary>
        public enum RoomExitCode
        {
            RoomExitNormal = 0,
            RoomExitLostConnection = 1,
            RoomExitEventOver = 3,
            RoomExitEjected = 4,
            RoomExitAtCapacity = 5,
            RoomExitMoved = 6,
            RoomExitUpgrade = 7,
            RoomExitSwitchRoles = 8,
            LogonElsewhere = 9,
            ManagerCommand = 10,
            EXIT_LOGOUT = 11,
            Unkonwn = RoomExitNormal,
            RE_NONE = RoomExitNormal,
            UserInitiated = RoomExitNormal,
            LostNetwork = RoomExitLostConnection,
            LOST_CONNECTION = RoomExitLostConnection,
            EventExit = RoomExitEventOver,
            ROOM_EXIT_CODE_REMOVED_BY_OWNER = RoomExitEjected,
            MAX_CAPACITY_EXCEEDED = RoomExitAtCapacity
        }

        /// <summary>
        /// The aliases map onto the nine base values. For example, AttemptNormalRoomFirst equals
        /// RoomEnterChatRecipient (0), and CHAT equals RoomEnterPrivateChat (8).
        /// </summary>
        public enum RoomEnterType
        {
            RoomEnterChatRecipient = 0,
            RoomEnterContactList = 1,
            RoomEnterCommunity = 2,
            RoomEnterRoomList = 3,
            RoomEnterKeyType = 4,
            RoomEnterPulledIn = 5,
            RoomEnterMoved = 6,
            RoomEnterBreakout = 7,
            RoomEnterPrivateChat = 8,
            ENTER_ROOM_BY_CLICK = RoomEnterRoomList,
            ENTER_ROOM_BY_QUICK_INVITE = RoomEnterKeyType,
            INVITE_KEY = RoomEnterKeyType,
            INVITE = RoomEnterContactList,
            INVITE_NO_DIALOG = RoomEnterPulledIn,
            ENTER_ROOM_BY_ACCEPT_MEDIA_INVITE = RoomEnterChatRecipient,
            ENTER_ROOM_BY_MEDIA_INVITE = RoomEnterPrivateChat,
            ENTER_ROOM_BY_APP_INVITE = RoomEnterPrivateChat,
            Normal = RoomEnterRoomList,
            VROOM_ENTER_NORMAL = RoomEnterRoomList,
            RESERVE = RoomEnterRoomList,
            KEY_ENTER = RoomEnterKeyType,
            ENTERKEY = RoomEnterKeyType,
            PulledIn = RoomEnterPulledIn,
            AttemptNormalRoomFirst = RoomEnterChatRecipient,
            ROOMENTER_VOIP_CHAT = RoomEnterChatRecipient,
            CHAT = RoomEnterPrivateChat,
            ROOMENTER_TEXT_CHAT = RoomEnterPrivateChat
        }

        // single bit version of UserRoles
        public enum RoomPermissions
        {
            /// <summary>
            /// Each value is a bit index into the room permission bitmap. haveRoomPermission reads
            /// byte value/8 and the bit 7 - value%8 places below the most significant bit.
            /// RPallowVisionAR (115) is in byte 14 under mask 0x10, so the bitmap needs at least 15
            /// bytes to carry it. Values 104, 105 and 110 to 113 are unused.
            /// </summary>
            RPaddContent = 0,
            RPseeContent = 1,
            RPdeleteContent = 2,
            RPdeleteRoom = 3,
            RPeditRoom = 4,
            RPinviteUsers = 5,
            RPmanageUserAccess = 6,
            RPcreateQuickKeys = 7,
            RPscheduleEvents = 8,
            RPsnap = 9,
            RPemail = 10,
            RPprivateChat = 11,
            RPseeRoomChat = 12,
            RPwriteRoomChat = 13,
            RPuseVideoCamera = 14,
            RPhearRoomAudio = 15,
            RPuseMicrophone = 16,
            RPinitiateFileTransfer = 17,
            RPreceiveFileTransfer = 18,
            RPvideoVoiceMail = 19,
            RPaudioVoiceMail = 20,
            RPsip = 21,
            RPviewEvents = 22,
            RPpromoteDemoteUsers = 23,
            RPejectOtherUsers = 24,
            RPappShare = 25,
            RPviewDisplayedContent = 26,
            RPextendEvent = 27,
            RPviewQuestions = 28,
            RPaddQuestions = 29,
            RPdeleteQuestions = 30,
            RPseeHandouts = 31,
            RPraiseHand = 32,
            RPlowerOthersHands = 33,
            RPseePeopleList = 34,
            RPviewProfiles = 35,
            RPusePointer = 36,
            RPcreateAnnotations = 37,
            RPdeleteAnnotations = 38,
            RPcontrolCenterStage = 39,
            RPcreateNotes = 40,
            RPcreateSurveys = 41,
            RPtakeSurveys = 42,
            RPcanAnswerQuestions = 43,
            RPallowDisallowOtherUsersRoomSettings = 44,
            RPcreateTimers = 45,
            RPuseApplause = 46,
            RPcontrolYesNo = 47,
            RPuseYesNo = 48,
            RPclientSideRecording = 49,
            RPviewEventHistory = 50,
            RPviewSurveyHistory = 51,
            RPallowPersistentKeys = 52,
            RPallowMoveOthers = 53,
            RPcanRequestAvControl = 54,
            RPpresentationKeys = 55,
            RPseeAudienceDetail = 56,
            RPprintContent = 57,
            RPexportContent = 58,
            RPviewBreakouts = 59,
            RPmanageBreakouts = 60,
            RPeditStatusMsg = 61, //not for VisalMeet
            RPviewUrl = 62, //not for VRG
            RPcreateUrl = 63, //not for VRG
            RPeditUrl = 64, //not for VRG
            RPviewProfile = 65,
            RPcreateProfile = 66,
            RPeditProfile = 67,
            RPviewList = 68,
            RPcreateList = 69,
            RPeditList = 70,
            RPviewTable = 71,
            RPcreateTable = 72,
            RPeditTable = 73,
            RPviewChatHistory = 74,
            RPblockPrivateChat = 75,
            RPhomeButton = 76,
            RPcanRequestSystemInfo = 77,
            RPcanRequestReverseControl = 78, //not for VRG
            RPviewAttendanceReport = 79,
            RPcanHaveAudioRemoteControlled = 80, //not for VRG
            RPcanHaveVideoRemoteControlled = 81, //not for VRG
            RPcanHaveLightRemoteControlled = 82, //not for VRG
            RPcanBeRemoteControlled = 83, //not for VRG
            RPcanHaveMicVolumeRemoteControlled = 84, //not for VRG
            RPcanHaveSpeakerVolumeRemoteControlled = 85, //not for VRG
            RPuseBookmarks = 86,
            RPtextTranslation = 87,
            RPcanUseBreakouts = 88,
            RPspeechTrans = 89,
            RPcanUsePrivateChat = 90,
            RPallowWebClients = 91,
            RPseeCodecs = 92,
            RPcanUseVideoCamera = 93,
            RPcanRemoteControlSharing = 94,
            RPcanGiveSystemInfo = 95,
            RPviewHandsUpPanel = 96,
            RPconfigureRoomForParticipants = 97,
            RPcontrolTimers = 98,
            RPcontrolSurveys = 99, //not for VRG
            RPserverSideRecording = 100,
            RPcanDeleteChatHistory = 101,
            RPsetStartPage = 102,
            RPissueResolution = 103,
            RPcanAddContentTags = 106,
            RPcanModifyContentTags = 107,
            RPcanDeleteContentTags = 108,
            RPcanViewContentTags = 109,
            RPallowFacialBlurring = 114,
            RPallowVisionAR = 115,
            /// <summary>
            /// From here on every member aliases a bit above, so several names test the same bit.
            /// CAMERA, CAM_ON and RP_VIDEO_STATE all test bit 14.
            /// </summary>
            RP_VIDEO_STATE = RPuseVideoCamera,
            RP_AUDIO_STATE = RPuseMicrophone,
            CON = RPaddContent,
            CONTENT = RPseeContent,
            FileShareRead = RPseeContent,
            INVITE = RPinviteUsers,
            ROOM_INVITATION = RPinviteUsers,
            BROADCAST_INVITE_EMAIL = RPinviteUsers,
            FileShareWrite = RPinviteUsers,
            ManageMembers = RPmanageUserAccess,
            KEYQUICK = RPcreateQuickKeys,
            ROOM_PERMISSION_ROOM_INFO = RPcreateQuickKeys,
            VideoFileShareWrite = RPcreateQuickKeys,
            SNAPSHOT = RPsnap,
            Core_SendSnapshot = RPsnap,
            CHAT = RPseeRoomChat,
            ChatText = RPseeRoomChat,
            CAM_ON = RPuseVideoCamera,
            CAMERA = RPuseVideoCamera,
            HEAR = RPhearRoomAudio,
            SPEAK = RPuseMicrophone,
            SCREENSHARE = RPappShare,
            ScreenSharing = RPappShare,
            RAISEHAND = RPraiseHand,
            ROSTER = RPseePeopleList,
            ReadUserList = RPseePeopleList,
            Annotate = RPcreateAnnotations,
            ANNOTATIONS_ON_OWN_WHITEBOARD = RPcreateAnnotations,
            ANNOTATIONS_ON_ALL_WHITEBOARD = RPdeleteAnnotations,
            ClearMyAnnoPerm = RPdeleteAnnotations,
            CDOC = RPcontrolCenterStage,
            CONTENTS_CLOSE = RPcontrolCenterStage,
            CANCLOSE = RPcontrolCenterStage,
            OPENCONTENT = RPcontrolCenterStage,
            MANAGE_CONTENT = RPcontrolCenterStage,
            MANAGE_ROOMVIEW_TOOLS = RPcontrolCenterStage,
            PERM_ROOM_CHANGE_CONTENTS = RPcontrolCenterStage,
            ShareContent = RPcontrolCenterStage,
            PERMISSION_DRAW = RPcontrolCenterStage,
            wbpMarkup = RPcontrolCenterStage,
            ModifyTaskList = RPeditList,
            MANAGE_ROOMVIEWCONTENTS = RPeditList,
            PERM_WRTABLE = RPeditTable,
            TRANSLATE = RPtextTranslation,
            ReceiveTranslatedChatMessages = RPtextTranslation,
            CAMERA_ALLOWED = RPcanUseVideoCamera,
            PRESENT_ANY = RPviewHandsUpPanel,
            CRRECORD = RPserverSideRecording,
            REC = RPserverSideRecording,
            CoreMedia_Record = RPserverSideRecording,
            ViewRecordings = RPserverSideRecording,
            QueryUserStatus = RPissueResolution,
            ADD_CONTENT_TAGS = RPcanAddContentTags,
            MODIFY_CONTENT_TAGS = RPcanModifyContentTags,
            DELETE_CONTENT_TAGS = RPcanDeleteContentTags,
            wbpGroupItem = RPcanViewContentTags,
            CoreMedia_FaceDetection = RPallowFacialBlurring,
            VISIONAR_ALLOWED = RPallowVisionAR,
            VisionAR = RPallowVisionAR
        }

        /// <summary>
        /// Each member is a distinct power of two, so roles can be OR-ed into one integer;
        /// OwnerRole | AdminRole gives 3. The enum has no Flags attribute, so ToString of such a
        /// combination prints the number.
        /// </summary>
        public enum UserRole
        {
            UnknownUserRole = 0,
            OwnerRole = 1,
            AdminRole = 2,
            ContributorRole = 4,
            PresenterRole = 8,
            SchedulerRole = 16,
            AttendeeRole = 32,
            ReaderRole = 64,
            TechSupportRole = 128,
            PromotedPresenterRole = 256,
            DemotedToAttendeeRole = 512,
            PsgOwnerRole = 1024,
            PsgParticipantRole = 2048
        }

        public enum UserPermissions
        {
            /// <summary>
            /// Bit indexes into the user permission bitmap, read from the most significant bit by
            /// doesUserHavePermission. UPsip (22) sits in byte 2 under mask 0x02, so three bytes
            /// cover every member.
            /// </summary>
            UPemailBuddyUsers = 1,
            UPchatBuddyUser = 2,
            UPcanChangeVideoOptions = 3,
            UPcanChangeAudioOptions = 4,
            UPcanManageRoomGroups = 7,
            UPuseProfileImages = 9,
            UPprofileView = 10,
            UPcreateSkillProfile = 11,
            UPviewSkillProfile = 12,
            UPsearchforSkillProfile = 13,
            UPenterDuringBlackout = 14,
            UPallowReverseControl = 18,
            UPspeechTrans = 19,
            UPchangeOptions = 20,
            UPchangePersonalInfo = 21,
            UPsip = 22
        }


        public enum SocketProtocol
        {
            SP_TCP = 0,
            SP_UDP = 1,
            Tcp = SP_TCP
        }


        /// <summary>
        /// Values 2 and 13 have no member. LinuxDebian and LinuxRPM take 11 and 12, while
        /// PlatformLinux_Deprecated keeps 3.
        /// </summary>
        public enum PlatformCode
        {
            PlatformUnknown = 0,
            PlatformWin32 = 1,
            PlatformLinux_Deprecated = 3,
            PlatformMac = 4,
            PlatformWinNet = 5,
            PlatformWebOS = 6,
            PlatformIOS = 7,
            PlatformAndroid = 8,
            PlatformMerlin = 9,
            PlatformGoogleGlass = 10,
            LinuxDebian = 11,
            LinuxRPM = 12,
            Oculus = 14,
            Apple = PlatformMac,
            iOS = PlatformIOS,
            GlassOther = PlatformGoogleGlass
        }

        /// <summary>
        /// Matches exact, case-sensitive names, and LinuxUbuntu and LinuxDebian both give
        /// LinuxDebian. Any other text, including null, is logged as a warning and gives
        /// PlatformUnknown. Codes such as PlatformWinNet or Oculus are never produced here.
        /// </summary>
        public static PlatformCode platformStringToPlatform(string platformString)
        {
            PlatformCode platformCode = PlatformCode.PlatformUnknown;
            switch (platformString)
            {
                case "Windows":
                    platformCode = PlatformCode.PlatformWin32;
                    break;
                case "Mac":
                    platformCode = PlatformCode.PlatformMac;
                    break;
                case "iOS":
                    platformCode = PlatformCode.PlatformIOS;
                    break;
                case "Android":
                    platformCode = PlatformCode.PlatformAndroid;
                    break;
                case "LinuxRedhat":
                    platformCode = PlatformCode.LinuxRPM;
                    break;

                case "LinuxUbuntu":
                    platformCode = PlatformCode.LinuxDebian;
                    break;

                case "LinuxDebian":
                    platformCode = PlatformCode.LinuxDebian;
                    break;

                default:
                    Logger.Log(LogSeverity.WARN, LogCategory.General,
                        "Could not map platform string {0} to a known platform",
                        platformString);
                    platformCode = PlatformCode.PlatformUnknown;
                    break;
            }

            return platformCode;
        }

        /// <summary>
        /// Treats the buffer as 16-bit samples in machine byte order and returns the mean absolute
        /// value of the first 320, so aBuffer must hold at least 640 bytes. With every sample at
        /// +100 or -100, the result is 32000 / 320 = 100. The result lies between 0 and 32768, and
        /// the int total can't overflow because 320 * 32768 is about ten million.
        /// </summary>
        public static unsafe int GetAverageSignalLevel(byte[] aBuffer)
        {
            // fixed pins the array so the garbage collector can't move it while raw pointers walk
            // through it.
            fixed (byte* bufferStart = aBuffer)
            {
                int total = 0;
                int sampleCount = 320;
                short* sample = (short*) bufferStart;
                short* sampleEnd = sample + sampleCount;
                while (sample != sampleEnd)
                {
                    // Negative samples are subtracted, so the total is a sum of magnitudes. -32768
                    // is widened to int before the subtraction, so it adds 32768 without wrapping.
                    if (*sample < 0)
                    {
                        total -= *sample++;
                    }
                    else
                    {
                        total += *sample++;
                    }
                }

                // Integer division truncates, so a total of 639 gives 1.
                return total / sampleCount;
            }
        }

        public enum CameraFacing
        {
            Rear = 0,
            Front = 1,
            BACK = Rear,
            FRONT = Front,
            CameraFacing_Front = Front
        }

        /// <summary>
        /// SOFTWARE_TO_HW_ENCODER and HW_ENCODER_TO_SOFTWARE add the new values 6 and 7; the other
        /// trailing members are aliases.
        /// </summary>
        public enum MediaCodec
        {
            MC_NONE = 0,
            MC_VP8 = 1,
            MC_H264 = 2, //for encoder
            MC_BLADE = 3,
            MC_SOFTVP8 = 4,
            MC_H265 = 5, //for decoder
            Rtv = MC_VP8,
            V2 = MC_H264,
            Dct = MC_H265,
            h264 = MC_H264,
            NOT_SET = MC_NONE,
            MediaJPEG1MJPEG = MC_NONE,
            SOFTWARE = MC_SOFTVP8,
            SOFTWARE_TO_HW_ENCODER = 6,
            HW_ENCODER_TO_SOFTWARE = 7
        }

        /// <summary>
        /// Drops the first three characters of the name ToString returns, so a value named MC_VP8
        /// gives VP8.
        /// </summary>
        public static string CodecToString(this MediaCodec codec)
        {
            return codec.ToString().Substring(3);
        }

        public enum FrameType
        {
            FT_D = 0,
            FT_P = 1,
            FT_K = 2,
            FT_A = 3,
            FRAME_TYPE_UNKNOWN = FT_D, FRAME_TYPE_KEY = FT_K, IDR = FT_K
        }

        public enum AuthenticationStrategy
        {
            AskForPassword = 0,
            ServerFederatedIdentity = 1,
            ClientFederatedIdentity = 2,
            NoAcctCanCreate = 3,
            NoAcctCanRequestAdminCreate = 4,
            UserNameWithPassword = AskForPassword,
            ServerSide = ServerFederatedIdentity,
            NotFound = NoAcctCanCreate
        }

        public enum SslStrategy
        {
            NO_SSL = 0,
            FULL_SSL_VALIDATION = 1, //this VRoom app compares the server cert for us before allowing connection    
            CA_VALIDATION_ONLY = 2, //allows security domain authority servers with untrusted certs to work, as we dont fail the connection if server does not send a cert that is in our local cert store
            NO_VALIDATION = 3,
            TLS12 = FULL_SSL_VALIDATION
        }


        public enum SpeechKeyType
        {
            SpeechTransLegacyKey = 0,
            Text2TextKey = 1,
            Speech2TextKey = 2,
            Text2SpeechKey = 3,
            Speech2SpeechKey = 4
        }

        public enum SpeechRequestType
        {
            Text2Speech = 0,
            Text2Text = 1,
            Speech2Text = 2,
            GetAvailSpeak = 3,
            GetASRLangPairs = 4,
            GetTranslateLangs = 5
        }

        public enum SpeechRequestProvider
        {
            SpeechTransLegacy = 0,
            MyRoomServer = 1,
            MicrosoftAPI = 2,
            GoogleAPI = 3
        }

        // public so other projects can be smart about message encoding/decoding
        public enum MsgDataTypes
        {
            MsgDataTypeInt32 = 1,
            MsgDataTypeString = 2,
            MsgDataTypeBool = 3,
            MsgDataTypeTimeSpan = 4, //int32 under the hood
            MsgDataTypeByte = 5,
            MsgDataTypeInt16 = 6,
            MsgDataTypeInt64 = 7,
            MsgDataTypeTimeStamp = 8
        }

        public enum MoviePlayerState
        {
            MOVIE_PLAYING = 0,
            MOVIE_PAUSED = 1,
            MOVIE_STOPPED = 2
        }

        public enum MoviePlayerPosition
        {
            MOVIE_WALL_FRONT = 0,
            MOVIE_TABLE = 1
        }

        public enum ContentPosition
        {
            POS_WALL_FRONT = 0,
            POS_TABLE = 1
        }

        public enum PresenceState
        {
            PresentState = 0,
            AFKstate = 1,
            OfflineState = 2,
            VPRESENCE_ONLINE = PresentState,
            VISIBLE = PresentState,
            Offline = OfflineState,
            ofline = OfflineState
        }

        /// <summary>
        /// UnknownIfMyRoomUser and NotAMyRoomUser sit at 100 and 101, apart from the modes 0 to 3.
        /// RecvCustomStatusStrings casts a received byte to this type, so any byte value can be
        /// stored as a UserMode.
        /// </summary>
        public enum UserMode
        {
            AvailableMode = 0,
            AwayMode = 1,
            DoNotDisturbMode = 2,
            OfflineMode = 3,
            UnknownIfMyRoomUser = 100,
            NotAMyRoomUser = 101,
            Available = AvailableMode,
            available = AvailableMode,
            USERMODE_ONLINE = AvailableMode,
            Away = AwayMode,
            busy = AwayMode,
            USERMODE_AWAY = AwayMode,
            DoNotDisturb = DoNotDisturbMode,
            doNotDisturb = DoNotDisturbMode,
            USERMODE_DND = DoNotDisturbMode,
            appearOffline = OfflineMode,
            USERMODE_OFFLINE = OfflineMode
        }

        public enum UserInfoChangedType
        {
            UIChangedUnknown = 0,
            UIChangedBuddies = 1,
            UIChangedRooms = 2,
            UIChangedNotifications = 3,
            UIChangedUserInfo = 4,
            UIChangedMajor = 5,
            UIChangedRoomAccess = 6
        }

        /// <summary>
        /// UserRecord keeps an original and a current value of this type. participant and Member
        /// both equal ParticipantMeetingRole (3), and coparticipant equals
        /// DemotedToParticipantMeetingRole (5).
        /// </summary>
        public enum MeetingRoleType
        {
            UnspecifiedMeetingRole = 0,
            PresenterMeetingRole = 1,
            PromotedToPresenterMeetingRole = 2,
            ParticipantMeetingRole = 3,
            MovedMeetingRole = 4,
            DemotedToParticipantMeetingRole = 5,
            HeadCollaboratorMeetingRole = 6,
            CollaboratorMeetingRole = 7,
            participant = ParticipantMeetingRole,
            coparticipant = DemotedToParticipantMeetingRole,
            Member = ParticipantMeetingRole
        }

        public enum PermState
        {
            PermNotSet = 0,
            PermOn = 1,
            PermOff = 2
        }

        public enum PendingBuddyState
        {
            NotPending = 0,
            PendingAsking = 1,
            PendingAsked = 2,
            PendingRejection = 3,
            PendingDelete = 4,
            PendingConversation = 5,
            BUDDY_PENDING_APPROVAL = PendingAsked,
            BUDDY_PENDING_DECLINED = PendingRejection,
            BUDDY_PENDING_DELETE = PendingDelete,
            VPEND_NONE = NotPending,
            VPEND_PENDING = PendingAsking
        }

        /// <summary>
        /// Values count quarter turns, so degrees are value * 90; ROTATION_270 is 3. The many
        /// aliases all map onto these four values.
        /// </summary>
        public enum Rotation
        {
            ROTATION_0 = 0,
            ROTATION_90 = 1,
            ROTATION_180 = 2,
            ROTATION_270 = 3,
            None = ROTATION_0,
            Rotate90 = ROTATION_90,
            Rotate270 = ROTATION_270,
            R0 = ROTATION_0, R90 = ROTATION_90, R180 = ROTATION_180, R270 = ROTATION_270,
            NONE = ROTATION_0, CCW_90 = ROTATION_90, FLIP = ROTATION_180, CCW_270 = ROTATION_270,
            rotation_0 = ROTATION_0, rotation_90 = ROTATION_90, rotation_180 = ROTATION_180, rotation_270 = ROTATION_270,
            Rotation0 = ROTATION_0, Rotation_0 = ROTATION_0, Rotation90 = ROTATION_90, Rotation270 = ROTATION_270,
            DEGREES_0 = ROTATION_0, _90 = ROTATION_90, _180 = ROTATION_180, _270 = ROTATION_270
        }

        public enum EncodeType
        {
            ET_gsm = 0,
            ET_spx15 = 1,
            ET_spx20 = 2,
            ET_spx38 = 3,
            ET_spx62 = 4,
            ET_spx106 = 5,
            ET_SPX_VBR_16 = 6,
            ET_OPUS_VBR_16 = 7,
            ENCODE_OPUS = ET_OPUS_VBR_16, OPUS = ET_OPUS_VBR_16
        }

        /// <summary>
        /// Aliases map by value, not by name: Cancel is 3 (EventExtended) and Grace is 1
        /// (EventIsOver).
        /// </summary>
        public enum EndEventMsgType
        {
            EventDeleted = 0,
            EventIsOver = 1,
            EventEndingNoExtend = 2,
            EventExtended = 3,
            EventMoved = 4,
            EventEndingCanExtend = 5,
            Delete = EventDeleted,
            Grace = EventIsOver,
            Timer = EventEndingNoExtend,
            Cancel = EventExtended,
            Reschedule = EventMoved
        }

        /// <summary>
        /// Returns false for a null array or a zero count. Otherwise the index splits into a byte
        /// and a position, and the mask counts from the most significant bit: RPsnap (9) reads byte
        /// 1 with mask 0x40. This order is the reverse of VBits, which puts bit 0 in the lowest bit
        /// of its byte.
        /// </summary>
        public static bool haveRoomPermission(int permissionCount, byte[] permissions, RoomPermissions permission)
        {
            if (permissions == null)
            {
                return false;
            }

            if (permissionCount == 0)
            {
                return false;
            }

            // Shifting right by 3 divides by 8, so permission 115 gives byte 14.
            byte byteIndex = (byte) (((uint) permission) >> 3);
            byte permissionOffset = (byte) ((int) permission & 7);
            // Subtraction binds tighter than shift, so this is 1 << (7 - offset); offset 3 gives
            // 0x10.
            byte mask = (byte) (1 << 7 - permissionOffset);

            return (permissions[byteIndex] & mask) > 0;
        }

        /// <summary>
        /// Uses the same bit layout as haveRoomPermission, but with UserPermissions, and only a
        /// zero count returns false early. UPchatBuddyUser (2) reads byte 0 with mask 0x20.
        /// </summary>
        public static bool doesUserHavePermission(int permissionCount, byte[] permissions,
            UserPermissions permission)
        {
            if (permissionCount == 0)
            {
                return false;
            }

            byte byteIndex = (byte) (((uint) permission) >> 3);
            byte permissionOffset = (byte) ((int) permission & 7);
            byte mask = (byte) (1 << 7 - permissionOffset);

            return (permissions[byteIndex] & mask) > 0;
        }

        /// <summary>
        /// Calls every subscriber synchronously on the calling thread in subscription order,
        /// passing from as the sender. If one subscriber throws, the exception propagates and the
        /// later subscribers are not called.
        /// </summary>
        public static void SendNonThreadMessage(ThreadMessage e, EventHandler<ThreadMessage> handler,
            Object from)
        {
            if (handler == null)
                return;

            // The invocation list is a snapshot array, so subscribers added or removed by a
            // handler during the loop don't change this dispatch.
            Delegate[] invocationList = handler.GetInvocationList();

            foreach (Delegate del in invocationList)
            {
                var temp = del as EventHandler<ThreadMessage>;
                // Every entry in the list of an EventHandler<ThreadMessage> has that type, so the
                // as cast succeeds. The null-conditional call would skip any entry where it
                // didn't.
                temp?.Invoke(from, e);
            }
        }
	}
}
