/*
 * Maintains one client's session with the manager service over a single SslTcpClient connection,
 * chosen by racing several connection probes. BeginConnect starts the probes. The first
 * TM_CONNECTED posted back becomes m_tcp_client and sends the handshake, and a successful
 * handshake reply fetches client URLs and may start an automatic logon. Incoming frames arrive as
 * TM_NETWORK thread messages and are dispatched by opcode in OnNetworkMessage. Each Rcv_ handler
 * reads fields strictly in wire order, then updates m_userRecord, buddyRecord, the room lists or
 * organizations, or forwards results to listener or vclientApi. Send methods build request frames
 * and drop them while no connection is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Timers;

using Base;
using Metrics = Base.Metrics;

namespace Vclient
{
    /// <summary>
    /// Implements IMessageReceiver so socket workers and the key-room timer can hand messages back
    /// through PostThreadMessage. All protocol handling then runs in OnThreadMessage on the thread
    /// that PostThreadMessage picks. The handlers take no locks around probes, roomModel or
    /// buddyRecord, so they depend on that single delivery path.
    /// </summary>
    public class ManagerClient : IMessageReceiver
    {
        /// <summary>
        /// Fallback receiver, used by PostThreadMessage only when no SynchronizationContext existed
        /// on the constructing thread. Messages forwarded to it are stamped with this instance as
        /// target when they have none, so the owner can route them back to OnThreadMessage.
        /// </summary>
        private IMessageReceiver m_threadOwner;
        /// <summary>
        /// Shared session state. The constructor and the logon, handshake and user-info handlers
        /// fill it, and nearly every Send method reads its logonToken, userId and clientInstanceId
        /// to build the common frame header.
        /// </summary>
        public UserRecord m_userRecord;
        private ILogger m_logger;
        /// <summary>
        /// Set by InitDeviceInfo when the global settings hold a non-empty DeviceToken. It decides
        /// whether a missing device id is freshly created or taken from the device's old serial
        /// number.
        /// </summary>
        public bool isRegistered;
        /// <summary>
        /// Set only when getClientInstanceId has to create and persist a new instance id.
        /// sendMessageForNewDevice clears it, so the new-device frame goes out at most once per
        /// instance.
        /// </summary>
        private bool m_isNewDevice;

        /// <summary>
        /// Optional UI callback interface set through SetVclientInterface. Every call on it is
        /// null-checked, and the room-keys response is forwarded unparsed to listener instead when
        /// it is null.
        /// </summary>
        IVclientManagerInterface vclientApi;

        // Users can use a Room Key to enter a room without having to login.  On a manager proxy connection
        // multiple windows can try to enter a key room. When the room entry response is returned from the MS
        // use the command id from the request to figure out the correct window. 
        private Dictionary<ushort, string> m_enterRoomWithKeyCmds;

        /// <summary>
        /// The probe that won the connection race; null means no usable connection.
        /// SendNetworkMessage drops frames while it is null, and isConnected also asks the client
        /// itself.
        /// </summary>
        private SslTcpClient m_tcp_client = null;
        /// <summary>
        /// Captured from the constructing thread. When present, every posted thread message is
        /// handled on that context, for example a UI thread, rather than on the socket or timer
        /// thread that posted it.
        /// </summary>
        private SynchronizationContext m_syncContext;

        /// <summary>
        /// Environment.TickCount taken when a logon-type request is sent. Zero means no measurement
        /// is pending, and Rcv_OP_LOGON_SUCCESS turns the elapsed time into a metric.
        /// </summary>
        private int logonStartTicks = 0;
        /// <summary>
        /// TickCount stamped when an enter-room request is sent. It is passed along with the
        /// enter-room response and reset to 0 afterwards.
        /// </summary>
        private int enterRoomStartTicks = 0;

        /// <summary>
        /// Swallows one TM_SOCKET_ERROR for a connection that this class stopped on purpose, such
        /// as the old socket in BeginConnect or one that failed the version handshake. The
        /// TM_ABOUT_TO_DIE branch clears it once it has been consumed.
        /// </summary>
        private bool m_suppressSocketErrors = false;

        /// <summary>
        /// Timer that fires at the soonest key-room expiry. CheckForExpiredKeyRooms disposes and
        /// rebuilds it on every run, so at most one instance exists, and setShutdown disposes it.
        /// </summary>
        private System.Timers.Timer keyRoomExpiresTimer = null;

        /// <summary>
        /// Named URLs from the last client-URLs response. The whole map is cleared and refilled
        /// each time a response arrives.
        /// </summary>
        public Dictionary<string, string> clientUrls;

        /// <summary>
        /// Number of profile-image replies still expected. SendProfileImageReq sets it, and each
        /// reply counts it down until it reaches zero.
        /// </summary>
        private int buddyImageRequests = 0;

        /// <summary>
        /// Capabilities from the last pre-authentication options response, keyed by capability
        /// byte. It is cleared both when the request is sent and when the reply arrives, so stale
        /// entries never survive a new query.
        /// </summary>
        private Dictionary<byte, string> m_preAuthenticationOptions;

        /// <summary>
        /// Receives most results as ThreadMessage objects via Util.SendNonThreadMessage. Each
        /// opcode's appended values form the contract the subscriber reads back in the same order.
        /// </summary>
        public event EventHandler<ThreadMessage> listener;
        /// <summary>
        /// Connection attempts still racing. An entry leaves the list when it wins, loses, dies or
        /// is stopped, and the TM_ABOUT_TO_DIE branch treats an empty list with no winner as total
        /// failure.
        /// </summary>
        private List<SslTcpClient> probes = new List<SslTcpClient>();
        public List<OrganizationRecord> organizations { get; set; }

        /// <summary>
        /// InitDeviceInfo runs before getClientInstanceId, so device id and manufacturer fields are
        /// set before the instance id is chosen. The logon token is reset to Guid.Empty so the
        /// client starts in the not-logged-in state that uploadLogFiles checks for.
        /// </summary>
        public ManagerClient(UserRecord userRecord, IMessageReceiver threadOwner = null, ILogger logger = null)
        {
            m_userRecord = userRecord;
            m_logger = (logger != null) ? logger : Logger.GetLogger();
            m_threadOwner = threadOwner;
            InitDeviceInfo();

            // Must run on the thread that should own protocol handling. If the constructor runs on
            // a thread without a context, this is null and PostThreadMessage falls back to
            // m_threadOwner.
            m_syncContext = System.Threading.SynchronizationContext.Current;

            m_userRecord.logonToken = Guid.Empty;
            m_userRecord.clientInstanceId = getClientInstanceId();

            m_enterRoomWithKeyCmds = new Dictionary<ushort, string>();

            roomModel = new List<RoomViewModel>();
            roomGroups = new List<RoomGroupRecord>();
            offeredRooms = new List<RoomRecord>();
            clientUrls = new Dictionary<string, string>();
            buddyRecord = new BuddyRecord();
            // Reads the global settings only to copy the two contact display preferences into the
            // fresh BuddyRecord.
            IVSettings roomsSettings = VSettings.load(false);
            buddyRecord.ShowOfflineContacts = roomsSettings.ShowOfflineContacts;
            buddyRecord.ShowContactPictures = roomsSettings.ShowContactPictures;
        }

        public UserRecord userRecord { get { return m_userRecord; } }

        /// <summary>
        /// After this, uploadLogFiles sees Guid.Empty and sends the logon-first variant. Send
        /// methods still build frames, but with an empty token and user id 0.
        /// </summary>
        public void resetUserRecord()
        {
            m_userRecord.logonToken = Guid.Empty;
            m_userRecord.userId = 0;
        }

        /// <summary>
        /// Each probe is removed from the list before it is stopped. A TM_ABOUT_TO_DIE that it
        /// posts afterwards therefore no longer finds it among the probes. The final Clear is a
        /// no-op once the loop has emptied the list.
        /// </summary>
        private void StopAllProbes()
        {
            while (probes.Count > 0)
            {
                SslTcpClient probe = probes[0];
                probes.RemoveAt(0);
                probe.StopThread(5000);
            }
            probes.Clear();
        }

        /// <summary>
        /// Restarts the connection race. Listeners first get TM_CHANGE_CONNECTION_STATUS, then any
        /// old probes and the old connection are stopped, and two or three new probes are started.
        /// Whichever reports TM_CONNECTED first becomes m_tcp_client in OnThreadMessage.
        /// </summary>
        public void BeginConnect()
        {
            // Set before the old socket is stopped so its death notice does not surface as a
            // socket error. The else branch below clears the flag again when no old socket exists,
            // because no death notice will come to consume it.
            m_suppressSocketErrors = true;
            Util.SendNonThreadMessage(new ThreadMessage(ThreadMessage.TM_CHANGE_CONNECTION_STATUS), listener, this);

            StopAllProbes();

            try {
                if (m_tcp_client != null)
                {
                    m_tcp_client.StopThread(5000);
                    m_tcp_client = null;
                }
                else
                {
                    m_suppressSocketErrors = false;
                }

                // The two default probes differ only in the third constructor flag and are named
                // for connecting without and with a proxy. Both target the same ServerInfo address
                // and port.
                SslTcpClient noProxyProbe = new SslTcpClient(this, true, false);
                probes.Add(noProxyProbe);
                noProxyProbe.Connect(ServerInfo.IPAddress, (int)ServerInfo.Port, "Manager Socket Thread");

                SslTcpClient proxyProbe = new SslTcpClient(this, true, true);
                probes.Add(proxyProbe);
                proxyProbe.Connect(ServerInfo.IPAddress, (int)ServerInfo.Port, "Manager Proxy Socket Thread");

                // A third probe is added only when ProxyHost and ProxyPort are both non-empty and
                // the port parses as an integer. For example, "8080" gives port 8080, while "80a"
                // fails TryParse and no manual probe is made.
                IVSettings settings = VSettings.load(false);
                if (settings != null)
                {
                    string proxyServer = settings.ProxyHost;
                    string proxyPort = settings.ProxyPort;
                    int proxyPortNum;

                    if (!string.IsNullOrEmpty(proxyServer) && !string.IsNullOrEmpty(proxyPort) && Int32.TryParse(proxyPort, out proxyPortNum))
                    {
                        m_logger.DLog("Mgr. Try Manual Proxy {0} {1}", proxyServer, proxyPortNum);
                        SslTcpClient manualProxyProbe = new SslTcpClient(this, proxyServer, proxyPortNum);
                        probes.Add(manualProxyProbe);
                        manualProxyProbe.Connect(ServerInfo.IPAddress, (int)ServerInfo.Port, "Manager Manual Proxy Socket Thread");
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception here stops any probes not yet created. Probes already started keep
                // running and can still win the race.
                m_logger.e(LogCategory.CatNetwork, exc);
            }
        }

        /// <summary>
        /// The shutdown frame is sent before disconnecting because SendNetworkMessage drops frames
        /// once m_tcp_client is null. Its single byte 0 marks this as not a reboot.
        /// </summary>
        public void setShutdown()
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_SHUTDOWN_CLIENT);
            msg.SendByte(0);  // Not a reboot
            SendNetworkMessage(msg);
            // The expiry timer is disposed so that no further TM_CHECK_EXPIRED_KEYROOMS is posted
            // after shutdown.
            if (keyRoomExpiresTimer != null)
            {
                keyRoomExpiresTimer.Stop();
                keyRoomExpiresTimer.Dispose();
                keyRoomExpiresTimer = null;
            }
            disconnectFromMgr();
        }

        /// <summary>
        /// Unlike BeginConnect and the handshake-failure path, this does not set
        /// m_suppressSocketErrors. A later TM_ABOUT_TO_DIE from this socket with no probes pending
        /// therefore reaches the listener as TM_SOCKET_ERROR.
        /// </summary>
        public void disconnectFromMgr()
        {
            if (m_tcp_client != null)
            {
                m_tcp_client.StopThread(5000);
                m_tcp_client = null;
            }
        }

        public bool isConnected()
        {
            return (m_tcp_client != null && m_tcp_client.IsConnected());
        }

        /// <summary>
        /// Chooses the handling thread. With a captured context the message is posted to it and
        /// runs later in handleThreadMsg. Otherwise it goes to m_threadOwner. If neither exists,
        /// the message is silently dropped.
        /// </summary>
        public void PostThreadMessage(ThreadMessage tmsg)
        {
            if (m_syncContext != null)
            {
                m_syncContext.Post(new SendOrPostCallback(handleThreadMsg), tmsg);
            }
            else if (m_threadOwner != null)
            {
                if (tmsg.target == null)
                {
                    tmsg.target = this;
                }
                m_threadOwner.PostThreadMessage(tmsg);
            }
        }

        /// <summary>
        /// SendOrPostCallback target; it only unboxes the state object and runs the normal handler
        /// on the context thread.
        /// </summary>
        public void handleThreadMsg(object state)
        {
            ThreadMessage tmsg = (ThreadMessage)state;
            OnThreadMessage(tmsg);
        }

        /// <summary>
        /// Central handler for messages posted from socket and timer threads. Network frames are
        /// dispatched by opcode, and connection events decide the probe race and socket-error
        /// reporting.
        /// </summary>
        public void OnThreadMessage(ThreadMessage tmsg)
        {
            if (tmsg.m_opcode == ThreadMessage.TM_NETWORK)
            {
                OnNetworkMessage((ObjectMsg)tmsg.NextMessage());
            }
            else if (tmsg.m_opcode == ThreadMessage.TM_CONNECTED)
            {
                // A null sender is ignored. Otherwise the probe leaves the race list, and only the
                // first one to connect while no connection is held becomes the client and starts
                // the handshake. Later ones are stopped immediately.
                SslTcpClient sender = (SslTcpClient)tmsg.NextMessage();
                if (sender == null) return;

                probes.Remove(sender);
                if (m_tcp_client == null)
                {
                    m_logger.DLog("MS Probe Winner.");
                    m_tcp_client = sender;
                    DoHandShake();
                }
                else
                {
                    m_logger.DLog("MS Probe too slow.");
                    sender.StopThread(5000);
                }
            }
            else if (tmsg.m_opcode == ThreadMessage.TM_CHECK_EXPIRED_KEYROOMS)
            {
                CheckForExpiredKeyRooms();
            }
            else if (tmsg.m_opcode == ThreadMessage.TM_ABOUT_TO_DIE)
            {
                // This death ends the session when it comes from the active client, or when no
                // client exists and this was the last probe, meaning every attempt failed. Deaths
                // of losing or surplus probes are only logged.
                SslTcpClient sender = (SslTcpClient)tmsg.NextMessage();
                if (sender == null) return;

                probes.Remove(sender);
                if (sender == m_tcp_client || (m_tcp_client == null && probes.Count < 1))
                {
                    m_tcp_client = null;
                    m_logger.DLog("MS connection stopped.");
                    // A pending suppression absorbs exactly this one notice and is then cleared,
                    // so the next unexpected death is reported normally.
                    if (!m_suppressSocketErrors)
                    {
                        Util.SendNonThreadMessage(new ThreadMessage(ThreadMessage.TM_SOCKET_ERROR), listener, this);
                    }
                    else
                    {
                        m_suppressSocketErrors = false;
                    }
                }
                else
                {
                    m_logger.DLog("Unused MS Probe stopped.");
                }
            }
        }

        private void sendToastMessage(string toast)
        {
            ThreadMessage notify = new ThreadMessage(ThreadMessage.TM_SHOW_TOAST);
            notify.Append(toast);
            Util.SendNonThreadMessage(notify, listener, this);
        }

        /// <summary>
        /// Serves both the self-upload and the logon-first upload replies. The frame body is not
        /// read, and only the fixed toast opcode is sent to the listener.
        /// </summary>
        private void Rcv_OP_UPLOAD_CAB_V2()
        {
            Util.SendNonThreadMessage(new ThreadMessage((ushort)ThreadMessage.TOAST_UPLOAD_LOG_RESULT), listener, this);
        }

        /// <summary>
        /// The zipped logs are built first, then the header depends on login state. With an empty
        /// token, only the client instance id and sequence are sent. Otherwise the token, user id,
        /// sequence and display name are sent. Both variants share the host, client type, platform,
        /// version, category and length-prefixed byte payload.
        /// </summary>
        public void uploadLogFiles(string name, string email, string phone, string caseId, string comments)
        {
            List<string> logFileNames;
            byte[] logFiles = m_logger.zipLogFiles(name, email, phone, caseId, comments, out logFileNames);
            ObjectMsg msg = null;

            if (m_userRecord.logonToken.Equals(Guid.Empty))
            {
                Logger.DLog("ManagerClient.uploadLogFiles - NOT logged in ");
                msg = new ObjectMsg((ushort)ObjectMsg.OP_UPLOAD_CAB_LOGONFIRST_V2);
                msg.SendGuid(m_userRecord.clientInstanceId);
                msg.SendUInt16(0);  // sequence number
            }
            else
            {
                Logger.DLog("ManagerClient.uploadLogFiles - is logged in ");
                msg = new ObjectMsg((ushort)ObjectMsg.OP_UPLOAD_CAB_V2);
                msg.SendGuid(m_userRecord.logonToken);
                msg.SendUInt64(m_userRecord.userId);
                msg.SendUInt16(0);  // sequence number
                msg.SendString(m_userRecord.displayName);
            }

            msg.SendString(Dns.GetHostName());
            msg.SendByte((byte)m_userRecord.clientType);
            msg.SendByte((byte)m_userRecord.platformCode);
            msg.SendString(Util.MyRoomVersion);
            msg.SendByte((byte)LogCategory.CatCab);
            // The length is written explicitly before the raw bytes so the receiver knows how many
            // bytes of zip data follow.
            msg.SendUInt32((uint)logFiles.Length);
            msg.SendBytes(logFiles, 0, logFiles.Length);

            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Location report carrying device manufacturer, model and device id, with the fixed
        /// sequence value 1000. SendLocationMobile instead sends the client instance id, sequence
        /// 1002 and a different opcode.
        /// </summary>
        public void SendLocationVRG(string coordinates, UserRecord userRecord)
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_USER_LOCATION_V2);
            msg.SendGuid(userRecord.logonToken);
            msg.SendUInt64(userRecord.userId);
            msg.SendUInt16(1000);
            msg.SendString(userRecord.manufacturer);      // manufacturer
            msg.SendString(userRecord.model);             // model
            msg.SendString(userRecord.deviceId);          // device_id
            msg.SendString(coordinates);                  // city/state
            SendNetworkMessage(msg);
        }

        public void SendLocationMobile(string coordinates, UserRecord userRecord)
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_USER_LOCATION_V3);
            msg.SendGuid(userRecord.logonToken);
            msg.SendUInt64(userRecord.userId);
            msg.SendUInt16(1002);
            msg.SendGuid(userRecord.clientInstanceId);
            msg.SendString(coordinates);                  // city/state
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Buddy requests share one header: logon token, user id and sequence 0. They differ only
        /// in the opcode and the trailing fields, here the search term.
        /// </summary>
        public void SendSearchForBuddy(string aEmailAcct)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_SEARCH_FOR_BUDDY);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);
            msg.SendString(aEmailAcct);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Like the search request, but it also sends the user's clientLang after the email.
        /// </summary>
        public void SendBuddyInvite(string aEmailAcct)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_BUDDY_INVITE);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);
            msg.SendString(aEmailAcct);
            msg.SendString(m_userRecord.clientLang);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// The key is appended only when it has visible characters. Null, "" or "  " all produce a
        /// frame that ends at the pulled flag.
        /// </summary>
        public void SendInviteToRoom(ulong aRoomId, ulong aInviteeId, Util.RoomType aRoomType, bool aPulled, string key = "")
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_INVITE_TO_ROOM);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);
            msg.SendUInt64(aRoomId);
            msg.SendUInt64(aInviteeId);
            msg.SendByte((byte)aRoomType);
            msg.SendBool(aPulled);
            if (!string.IsNullOrWhiteSpace(key))
            {
                msg.SendString(key);
            }
            SendNetworkMessage(msg);
        }

        public void SendAddBuddyGroup(string aGroupName)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_ADD_BUDDY_GROUP);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);
            msg.SendString(aGroupName);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Sends nothing when the group id is not in the local buddyRecord, so deleting an unknown
        /// group is a silent no-op.
        /// </summary>
        public void SendDeleteBuddyGroup(UInt64 aGroupId)
        {
            BuddyGroup group = buddyRecord.FindBuddyGroup(aGroupId);
            if (group != null)
            {
                ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_DELETE_BUDDY_GROUP);
                msg.SendGuid(m_userRecord.logonToken);
                msg.SendUInt64(m_userRecord.userId);
                msg.SendUInt16(0);
                msg.SendUInt64(aGroupId);
                SendNetworkMessage(msg);
            }
        }

        public void SendRenameBuddyGroup(UInt64 aGroupId, string aGroupName)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_RENAME_BUDDY_GROUP);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);
            msg.SendUInt64(aGroupId);
            msg.SendString(aGroupName);
            SendNetworkMessage(msg);
        }

        public void SendAddBuddy(UInt64 aGroupId, UInt64 aBuddyId)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_ADD_BUDDY);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);
            msg.SendUInt64(aGroupId);
            msg.SendUInt64(aBuddyId);
            SendNetworkMessage(msg);
        }

        public void SendDeleteBuddy(UInt64 aBuddyId)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_DELETE_BUDDY);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);
            msg.SendUInt64(aBuddyId);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// The wire order is buddy id then target group id, the reverse of the parameter order,
        /// followed by an empty string.
        /// </summary>
        public void SendMoveBuddy(UInt64 aToGroupId, UInt64 aBuddyId)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_MOVE_BUDDY);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);
            msg.SendUInt64(aBuddyId);
            msg.SendUInt64(aToGroupId);
            msg.SendString("");
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// The accept decision travels as a single byte, 1 for accepted and 0 for declined.
        /// </summary>
        public void SendAddBuddyResp(UInt64 aBuddyId, bool aAccepted)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_ADD_BUDDY_RESP);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);
            msg.SendUInt64(aBuddyId);
            if (aAccepted == true)
            {
                msg.SendByte(1);
            }
            else
            {
                msg.SendByte(0);
            }
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Unlike the other buddy requests, this frame has no logon token or sequence. It is just
        /// the user id, presence byte, mode byte and text.
        /// </summary>
        public void SendPresenceStatus(Util.PresenceState aPresenceState, Util.UserMode aUserMode, String aPresenceString)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_CHANGE_PRESENCE);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendByte((byte)aPresenceState);
            msg.SendByte((byte)aUserMode);
            msg.SendString(aPresenceString);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// TTFU_Selected_SnapCamera and MYROOM_SMARTPHONE_CAMERA are aliases sharing the values of
        /// CAMERA_SNAP and CAMERA_VIDEO, so both names serialize to the same integer in
        /// SendFeature.
        /// </summary>
        public enum FeatureUse
        {
            NONE = 0,
            RECORDING = 1,
            SURVEYS = 2,
            YES_NO_POLL = 3,
            MOVE_USER = 4,
            CAMERA_SNAP = 5,
            CAMERA_VIDEO = 6,
            FILE_TRANSFER = 7,
            BREAKOUT_ROOMS = 8,
            TTFU_Selected_SnapCamera = CAMERA_SNAP,
            MYROOM_SMARTPHONE_CAMERA = CAMERA_VIDEO
        };

        /// <summary>
        /// Plain data carrier for SendFeature. Every field is written to the frame, jsonInfo as a
        /// string.
        /// </summary>
        public class FeatureInfo
        {
            public ManagerClient.FeatureUse featureId;
            public DateTime startTime;
            public DateTime endTime;
            public ulong roomId;
            public uint quantity;
            public string jsonInfo;
        }

        /// <summary>
        /// The feature id is cast to Int32 before sending, so an alias such as
        /// MYROOM_SMARTPHONE_CAMERA is sent as 6. Sequence 1001 and the client instance id precede
        /// the feature fields.
        /// </summary>
        public void SendFeature(FeatureInfo fi)
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_USER_FEATURE_V2);
            msg.SendGuid(userRecord.logonToken);
            msg.SendUInt64(userRecord.userId);
            msg.SendUInt16(1001);
            msg.SendGuid(userRecord.clientInstanceId);
            msg.SendInt32((int)fi.featureId);
            msg.SendDateTime(fi.startTime);
            msg.SendDateTime(fi.endTime);
            msg.SendUInt64(fi.roomId);
            msg.SendUInt32(fi.quantity);
            msg.SendString(fi.jsonInfo);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Single exit point for outgoing frames. Without a winning connection, the frame is logged
        /// with its opcode and discarded; it is not queued, so requests made before the handshake
        /// succeeds are lost.
        /// </summary>
        public void SendNetworkMessage(ObjectMsg msg)
        {
            if (m_tcp_client != null)
            {
                m_tcp_client.SendNetworkMessage(msg);
            }
            else
            {
                Logger.DLog("ManagerClient.SendNetworkMessage: msg[opcode={0}] not sent", msg.OpCode);
            }
        }

        /// <summary>
        /// Dispatches by comparing the frame opcode against each known code in turn. Unmatched
        /// opcodes are only logged, and each handler is responsible for reading its frame body in
        /// wire order.
        /// </summary>
        public void OnNetworkMessage(ObjectMsg msg)
        {
            if (msg.OpCode == (ushort)ObjectMsg.OP_LOGON_SUCCESS)
            {
                Rcv_OP_LOGON_SUCCESS(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_MS_ENTER_ROOM_RES)
            {
                Rcv_OP_MS_ENTER_ROOM_RESPONSE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_MS_ENTER_ROOM_REFUSED)
            {
                Rcv_OP_MS_ENTER_ROOM_REFUSED(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_PRE_AUTH_RESPONSE)
            {
                Rcv_OP_PRE_AUTH_RESPONSE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_RESPONSE)
            {
                Rcv_OP_RESPONSE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_EVENTSVR_RESPONSE)
            {
                Rcv_OP_EVENTSVR_RESPONSE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_HANDSHAKE_RESP)
            {
                Rcv_OP_HANDSHAKE_RESP(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_DEVICE_REGKEY_CREATED)
            {
                Rcv_OP_DEVICE_REGKEY_CREATED(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_DEVICE_REGKEY_PENDING)
            {
                Rcv_OP_DEVICE_REGKEY_PENDING(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_SET_HW_INFO_TOKEN)
            {
                Rcv_OP_SET_HW_INFO_TOKEN(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_UPDATE_AVAILABLE)
            {
                Rcv_OP_UPDATE_AVAILABLE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_USER_INFO_RESP)
            {
                Rcv_OP_GET_USER_INFO_RESP(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_PRESENCE_INFO_RESP)
            {
                Rcv_OP_GET_PRESENCE_INFO_RESP(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_BUDDY_STATUS)
            {
                Rcv_OP_GET_BUDDY_STATUS(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_CHANGE_PRESENCE)
            {
                Rcv_OP_AFK_STATUS(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_NOTIFY_USER)
            {
                Rcv_OP_NOTIFY_USER(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_NOTIFY_USER_STANDARDIZED_MESSAGE)
            {
                Rcv_OP_NOTIFY_USER_STANDARDIZED_MESSAGE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_FETCH_USER_NOTIFY_INFO_RESP)
            {
                Rcv_OP_USER_NOTIFICATION_INFO(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_ROOM_LIST_RESPONSE_V2)
            {
                Rcv_OP_GET_ROOM_LIST_RESPONSE_V2(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_USER_ROOM_AND_KEY_RESPONSE)
            {
                Rcv_OP_GET_USER_ROOM_AND_KEY_LISTRESPONSE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_CLIENT_CONFIG_SETTINGS)
            {
                Rcv_OP_CLIENT_CONFIG_SETTINGS(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_SELF_UPLOAD_CAB_V2)
            {
                Rcv_OP_UPLOAD_CAB_V2();
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_UPLOAD_CAB_LOGONFIRST_V2)
            {
                Rcv_OP_UPLOAD_CAB_V2();
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_DEVICE_ORG_RESPONSE)
            {
                Rcv_OP_DEVICE_ORG_RESPONSE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_USER_INFO_CHANGED)
            {
                Rcv_OP_USER_INFO_CHANGED(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_INVITE_USER_WS)
            {
                Rcv_OP_RECEIVE_ROOM_INVITE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_MOVE_TO_ROOM)
            {
                Rcv_OP_MOVE_TO_ROOM(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_SPEECH_KEY_RESP)
            {
                Rcv_OP_GET_SPEECH_KEY_RESP(msg);
            }
            else if ((msg.OpCode == (ushort)ObjectMsg.OP_DO_TEXT_TRANS_RESP))
            {
                Rcv_OP_DO_TEXT_TRANS_RESP(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_PROFILE_IMAGE_RESP)
            {
                Rcv_OP_PROFILE_IMAGE_RESPONSE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_ROOM_KEYS_RESPONSE_V2)
            {
                Rcv_OP_GET_ROOM_KEYS_RESPONSE_V2(msg);
            }
            else if (msg.OpCode == (ushort)ThreadMessage.TM_LOGON_ELSEWHERE)
            {
                Rcv_OP_LOGON_ELSEWHERE();
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_ROOM_RESPONSE)
            {
                Rcv_OP_ROOM_RESPONSE();
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_ROOM_GROUP_RESPONSE)
            {
                Rcv_OP_ROOM_GROUP_RESPONSE();
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_CANCEL_DRAG_INTO_ROOM)
            {
                Rcv_OP_CANCEL_DRAG_INTO_ROOM(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_COMPLETE_ADDL_DEVICE_REG_RESPONSE)
            {
                Rcv_OP_ADDL_DEVICE_REGKEY_RESPONSE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_ADDL_DEVICE_REG_PENDING)
            {
                Rcv_OP_ADDL_DEVICE_REGISTRATION_PENDING(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_DEVICE_ORGANIZATIONS_RESPONSE)
            {
                Rcv_OP_DEVICE_ORGANIZATIONS_RESPONSE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_SUPPORT_AGENT_CLIENT_REQUEST)
            {
                Rcv_OP_SUPPORT_AGENT_CLIENT_REQUEST(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_CLIENT_URLS_RESPONSE)
            {
                Rcv_OP_GET_CLIENT_URLS_RESPONSE(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GET_ACCT_LOGON_INFO_RESP)
            {
                Rcv_OP_GET_ACCT_LOGON_INFO_RESP(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_SETUP_PORTAL_LOGON_RESP)
            {
                Rcv_OP_SETUP_PORTAL_LOGON_RESP(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_AUTHORIZATION_RESP)
            {
                Rcv_OP_AUTHORIZATION_RESP(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_PRESENCE_SEARCH_RESP)
            {
                Rcv_OP_PRESENCE_SEARCH_RESP(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_DECLINE_DRAG_INTO_ROOM)
            {
                Rcv_OP_DECLINE_DRAG_INTO_ROOM(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_URL_FOR_LONG_ITEM)
            {
                Rcv_OP_URL_FOR_LONG_ITEM(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GetPreAuthenticatedOptionsResponse)
            {
                Rcv_OP_GetPreAuthenticatedOptionsResponse(msg);
            }
            else if (msg.OpCode == (ushort)ObjectMsg.OP_GetTryItRoomRequestResponse)
            {
                Rcv_OP_GetTryItRoomRequestResponse(msg);
            }
            else
            {
                m_logger.DLog("Not handling that Network Message {0}", msg.OpCode);
            }
        }

        /// <summary>
        /// The frame is appended whole and unread, so the listener receives it at its current read
        /// position and parses it itself. The same pattern is used for the speech-key reply below.
        /// </summary>
        private void Rcv_OP_DO_TEXT_TRANS_RESP(ObjectMsg m)
        {
            ThreadMessage msgCopy = new ThreadMessage((ushort)ThreadMessage.TOANDFROM_OP_DO_TEXT_TRANS_RESP);
            msgCopy.Append(m);
            Util.SendNonThreadMessage(msgCopy, listener, this);
        }

        private void Rcv_OP_GET_SPEECH_KEY_RESP(ObjectMsg m)
        {
            ThreadMessage msgCopy = new ThreadMessage((ushort)ThreadMessage.TOANDFROM_OP_GET_SPEECH_KEY_RESP);
            msgCopy.Append(m);
            Util.SendNonThreadMessage(msgCopy, listener, this);
        }
        /// <summary>
        /// Fills device fields of the user record and restores or creates a device id. VPORTAL
        /// clients and processes without a registered device factory skip all of it. The
        /// registration state only matters when no id is stored: unregistered devices get a newly
        /// created id, and registered ones reuse the old serial number. In both cases the id is
        /// persisted to the local settings.
        /// </summary>
        private void InitDeviceInfo()
        {
            if (m_userRecord.clientType == Util.ClientType.CLIENTTYPE_VPORTAL)
                return;

#region SPECIAL_CASE
            if (BaseDevice.CreateNewInstance == null)
                return;
            IDevice device = BaseDevice.CreateNewInstance();
            device.onStartUp();

            IVSettings global_settings = VSettings.load(false);
            string devTokenCached = global_settings.DeviceToken;
            // A null or empty cached token leaves isRegistered false.
            if (devTokenCached != null && devTokenCached.Length > 0)
            {
                isRegistered = true;
            }

            IVSettings settings = VSettings.load(true);

            // restore device
            String strDevId = settings.DeviceId;
            m_userRecord.manufacturer = device.GetManufacturer();
            m_userRecord.model = device.GetModel();
            m_userRecord.osVersion = device.GetVersion();
            m_userRecord.version = device.GetVersionRelease();
            m_userRecord.deviceId = strDevId;

            if (!isRegistered)
            {
                if (m_userRecord.deviceId == null)
                {
                    m_userRecord.deviceId = device.CreateDeviceId();
                    settings.DeviceId = m_userRecord.deviceId;
                    settings.SaveSettings();
                }
            }
            else
            {
                if (m_userRecord.deviceId == null)
                {
                    m_userRecord.deviceId = device.GetOLDSerialNumber();
                    settings.DeviceId = m_userRecord.deviceId;
                    settings.SaveSettings();
                }
            }
#endregion
        }

        /// <summary>
        /// With no device token stored, it asks for pre-authentication options and requests a
        /// registration key. With a token, it signs on directly as DEVICE_KEY. Only null counts as
        /// missing here, so an empty stored token still takes the sign-on path.
        /// </summary>
        public void OnDeviceSignIn()
        {
            m_logger.DLog("OnDeviceSignIn");

            IVSettings global_settings = VSettings.load(false);
            string local_ip = Util.GetLocalIPAddress(m_userRecord.platformCode);
            string devToken = global_settings.DeviceToken;
            if (devToken == null)
            {
                string location = "";   //will be updated on MS

                SendGetPreAuthOptions(m_userRecord.clientType, m_userRecord.platformCode, m_userRecord.manufacturer, m_userRecord.model, m_userRecord.deviceId, location);
                SendRequestForDeviceKey(m_userRecord.clientType, m_userRecord.manufacturer, m_userRecord.model, m_userRecord.deviceId, location);
            }
            else
            {
                SendDeviceLogon(Util.MyRoomVersion,     //vroom version
                      m_userRecord.clientType,          //clientType        
                     m_userRecord.platformCode,         //platform
                     Util.LogonType.DEVICE_KEY,         //logonType
                    local_ip,                           //hostname/local_ip
                     devToken,                          //device_token
                     m_userRecord.clientType.ToString(),//VRG, VRT, vPortal
                     m_userRecord.manufacturer,         //manufacturer
                     m_userRecord.model,          //model
                     m_userRecord.deviceId,             //device_id
                     Guid.Empty);                       //previous logon token
            }

        }

        /// <summary>
        /// Runs after a successful handshake. Client URLs are always requested first. With
        /// automaticallyLogon set, the stored logonType picks email, key or device sign-on.
        /// Otherwise a VROOM user with an email but no federated keys gets an account-logon-info
        /// request.
        /// </summary>
        private void OnManagerConnected()
        {
            Logger.DLog("ManagerClient.OnManagerConnected(): m_userRecord.automaticallyLogon = {0}, m_userRecord.logonType = {1}",
                m_userRecord.automaticallyLogon, m_userRecord.logonType);

            SendGetClientUrls();

            if (m_userRecord.automaticallyLogon == true)
            {
                if (m_userRecord.logonType == Util.LogonType.VROOM)
                {
                    SendLogonByEmail(m_userRecord.email, m_userRecord.pwd);
                }
                else if (m_userRecord.logonType == Util.LogonType.LOGONKEY 
                    || m_userRecord.logonType == Util.LogonType.DEVICE_KEY)
                {
                    SendLogonBykey(
                        m_userRecord.Key,
                        m_userRecord.displayName,   //displayname given by skipdialog or anonDialog
                        m_userRecord.lang,              //current lang
                        m_userRecord.clientType);
                }
                else if (m_userRecord.logonType == Util.LogonType.DEVICE_TOKEN)
                {
                    OnDeviceSignIn();
                }
            }
            else if (m_userRecord.logonType == Util.LogonType.VROOM
                && m_userRecord.email.Length > 0)
            {
                Logger.DLog("ManagerClient.OnManagerConnected(): FederatedIdLogonKey.Length = {0}; FederatedIdAuthenticationKey.Length = {1} ",
                    m_userRecord.FederatedIdLogonKey.Length, m_userRecord.FederatedIdAuthenticationKey.Length);
                if (m_userRecord.FederatedIdLogonKey.Length == 0
                    && m_userRecord.FederatedIdAuthenticationKey.Length == 0)
                {
                    Logger.DLog("ManagerClient.OnManagerConnected(): get account logon info ");
                    SendGetAccountLogonInfo(m_userRecord.email);
                }
            }
        }

        /// <summary>
        /// Sent only by the probe that won. It carries the instance id, sequence 0, a zero
        /// encryption byte, client type, platform and client version, which the server answers with
        /// OP_HANDSHAKE_RESP.
        /// </summary>
        private void DoHandShake()
        {
            m_logger.DLog("Socket connected To MS");

            m_logger.DLog("Try to establish handshake protocol to MS.");
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_HANDSHAKE);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);
            msg.SendByte(0);  // don't need encryption
            msg.SendByte((byte)m_userRecord.clientType);
            msg.SendByte((byte)m_userRecord.platformCode);
            msg.SendString(Util.MyRoomVersion);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// The instance id and sequence are skipped. A status of 0 means success, and the base URL
        /// is stored whatever the status. Any non-zero status shows the bad-version toast and stops
        /// the connection with suppression set, so the closure is not reported again as a socket
        /// error.
        /// </summary>
        private void Rcv_OP_HANDSHAKE_RESP(ObjectMsg msg)
        {
            msg.ReadGuid();
            msg.ReadUInt16();
            ushort resp = msg.ReadUInt16();

            // new baseUrl
            m_userRecord.baseUrl = msg.ReadString();
            m_logger.DLog("received new base url: {0}", m_userRecord.baseUrl);

            if (resp == 0)
            {
                m_logger.DLog("Manager Socket Round trip success.");
                m_logger.DLog("MS Handshake Success");
                Util.SendNonThreadMessage(new ThreadMessage((ushort)ThreadMessage.TM_CONNECT), listener, this);
                OnManagerConnected();
            }
            else
            {
                m_logger.DLog("Handshake failed. Bad Version:");
                Util.SendNonThreadMessage(new ThreadMessage((ushort)ThreadMessage.TOAST_BAD_VERSION), listener, this);
                if (m_tcp_client != null)
                {
                    m_suppressSocketErrors = true;
                    m_tcp_client.StopThread(5000);
                    m_tcp_client = null;
                }
            }
        }

        private bool isNewerVersion(string latestVersion, string clientVersion)
        {
            string[] latest_version_array = latestVersion.Split('.');
            string[] client_version_array = clientVersion.Split('.');
            if ((latest_version_array.Length != 4) || (client_version_array.Length != 4))
            {
                m_logger.Log(LogSeverity.ERROR, LogCategory.CatNetwork, "Invalid version format: {0} {1}", latestVersion, clientVersion);
                return false;
            }
            int latest_version_number;
            int client_version_number;
            // first version number
            latest_version_number = Int32.Parse(latest_version_array[0]);
            client_version_number = Int32.Parse(client_version_array[0]);
            if (latest_version_number > client_version_number)
            {
                return true;
            }
            else if (latest_version_number < client_version_number) {
                return false;
            }
            // second version number
            latest_version_number = Int32.Parse(latest_version_array[1]);
            client_version_number = Int32.Parse(client_version_array[1]);
            if (latest_version_number > client_version_number)
            {
                return true;
            }
            else if (latest_version_number < client_version_number)
            {
                return false;
            }
            // third version number
            latest_version_number = Int32.Parse(latest_version_array[2]);
            client_version_number = Int32.Parse(client_version_array[2]);
            if (latest_version_number > client_version_number)
            {
                return true;
            }
            else if (latest_version_number < client_version_number)
            {
                return false;
            }
            // fourth version number
            latest_version_number = Int32.Parse(latest_version_array[3]);
            client_version_number = Int32.Parse(client_version_array[3]);
            if (latest_version_number > client_version_number)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// latestVersion is stored on the user record even when it is not newer. The settings box
        /// is requested only when isNewerVersion says the server's version is ahead of the reported
        /// client version.
        /// </summary>
        private void Rcv_OP_UPDATE_AVAILABLE(ObjectMsg msg)
        {
            string latestVersion = msg.ReadString();
            string clientVersion = msg.ReadString();
            m_userRecord.latestVersion = latestVersion;
            if (isNewerVersion(latestVersion, clientVersion))
            {
                m_logger.DLog("There's an update available: {0}, clientversion = {1}", latestVersion, clientVersion);
                Util.SendNonThreadMessage(new ThreadMessage((ushort)ThreadMessage.TM_SHOW_SETTINGS_BOX), listener, this);
            }
            return;
        }

        /// <summary>
        /// The user id is read only to advance past it. A non-null token is persisted globally, and
        /// SendLogonByEmail later sends it as hardware_token.
        /// </summary>
        private void Rcv_OP_SET_HW_INFO_TOKEN(ObjectMsg msg)
        {
            ulong userId = msg.ReadUInt64();
            string hardware_token = msg.ReadString();

            IVSettings global_settings = VSettings.load(false);
            if (global_settings != null && hardware_token != null)
            {
                global_settings.HardwareToken = hardware_token;
                global_settings.SaveSettings();
            }
        }

        /// <summary>
        /// The display name is captured before RecvData overwrites the record, so
        /// TM_DISPLAY_NAME_CHANGED fires only when the name actually differs, after the general
        /// user-info notice.
        /// </summary>
        private void Rcv_OP_GET_USER_INFO_RESP(ObjectMsg msg)
        {
            ulong userId = msg.ReadUInt64();
            ushort sequence = msg.ReadUInt16();
            string oldDisplayName = m_userRecord.displayName;
            m_userRecord.RecvData(msg);
            Util.SendNonThreadMessage(new ThreadMessage((ushort)ThreadMessage.TOANDFROM_GET_USER_INFO_RESP), listener, this);
            if (oldDisplayName != m_userRecord.displayName)
            {
                Util.SendNonThreadMessage(new ThreadMessage((ushort)ThreadMessage.TM_DISPLAY_NAME_CHANGED), listener, this);
            }
        }

        /// <summary>
        /// The buddy list is parsed with the stored collapsed-group names, and null becomes "". The
        /// custom status strings follow in the same frame, so RecvBuddies must consume exactly its
        /// part first.
        /// </summary>
        private void Rcv_OP_GET_PRESENCE_INFO_RESP(ObjectMsg msg)
        {
            string collapsedGroups = VSettings.load(false).CollapsedGroups;
            if (collapsedGroups == null)
                collapsedGroups = "";
            buddyRecord.RecvBuddies(msg, collapsedGroups);
            m_logger.DLog("Got my buddies, group count = " + buddyRecord.buddyGroups.Count.ToString()
                + ", buddies = " + buddyRecord.m_buddyCount.ToString());
            m_userRecord.RecvCustomStatusStrings(msg);

            // Every buddy's id and current image timestamp are collected for one image request.
            // The list-changed callback is then deferred until the image replies arrive; with no
            // buddies it fires immediately.
            Dictionary<ulong, ulong> imagesRequested = new Dictionary<ulong, ulong>();
            for (int i = 0; i < buddyRecord.buddyGroups.Count; i++)
            {
                for (int j = 0; j < buddyRecord.buddyGroups[i].buddies.Count; j++)
                {
                    Buddy buddy = buddyRecord.buddyGroups[i].buddies[j];
                    imagesRequested.Add(buddy.buddyId, buddy.imageTimeStamp);
                }
            }
            if (imagesRequested.Count > 0)
            {
                SendProfileImageReq(imagesRequested, Util.ContactImageType.SIZE_SMALL);
            }
            else
            {
                if (vclientApi != null)
                {
                    vclientApi.OnBuddyListChanged();
                }
            }

            // Pending buddy invitations are announced separately, after the list handling,
            // whenever any are present.
            if (buddyRecord.pendingList.Count > 0)
            {
                if (vclientApi != null)
                {
                    vclientApi.OnPendingBuddies();
                }
            }
        }

        /// <summary>
        /// The frame is a sequence of status entries, each a user id followed by presence, mode and
        /// text. The loop ends when the bytes run out or an id of 0 is read. Ids not in buddyRecord
        /// are read and skipped, and one list-changed callback fires at the end.
        /// </summary>
        private void Rcv_OP_GET_BUDDY_STATUS(ObjectMsg msg)
        {
            msg.ReadUInt64();   //initiating user id (my_id)
            ulong updateUserId = msg.ReadUInt64();
            while (updateUserId != 0) {
                Util.PresenceState aPresenceState = (Util.PresenceState) msg.ReadByte();
                Util.UserMode aUserMode = (Util.UserMode) msg.ReadByte();
                String aPresenceString = msg.ReadString();
                Buddy aBuddy = buddyRecord.FindBuddy(updateUserId);
                if (aBuddy != null)
                {
                    aBuddy.ChangePresenceState(aPresenceState, aUserMode, aPresenceString);
                }

                if (msg.HasMoreBytes())
                {
                    updateUserId = msg.ReadUInt64();
                }
                else
                {
                    updateUserId = 0;
                }
            }
            if (vclientApi != null)
            {
                vclientApi.OnBuddyListChanged();
            }
        }

        /// <summary>
        /// The search term is echoed back by the server. Result 1 carries the found user's fields,
        /// which must be read in this order; any other result reports failure with the original
        /// term.
        /// </summary>
        private void Rcv_OP_PRESENCE_SEARCH_RESP(ObjectMsg msg)
        {
            msg.ReadUInt64();  // my user id
            msg.ReadUInt16();  // sequence id
            string searchTerm = msg.ReadString();
            byte result = msg.ReadByte();
            if (result == 1)
            {
                // found user
                UInt64 foundUserId = msg.ReadUInt64();
                string searchFirstName = msg.ReadString();
                string searchLastName = msg.ReadString();
                string presenceString = msg.ReadString();
                string email = msg.ReadString();
                string companyName = msg.ReadString();
                // The shown name is first and last name joined by one space, so "Ann" and "" give
                // "Ann ".
                string foundUserName = searchFirstName + " " + searchLastName;
                UInt64 imageTimeStamp = msg.ReadUInt64();
                if (vclientApi != null)
                {
                    vclientApi.OnBuddySearchSuccess(foundUserId, foundUserName, presenceString, email, companyName, imageTimeStamp);
                }
            }
            else
            {
                // did not find user
                if (vclientApi != null)
                {
                    vclientApi.OnBuddySearchFailed(searchTerm);
                }
            }
        }

        /// <summary>
        /// Single-entry version of the buddy-status update. The presence fields are always read,
        /// even when the user is not a known buddy, and the list-changed callback fires either way.
        /// </summary>
        private void Rcv_OP_AFK_STATUS(ObjectMsg msg)
        {
            msg.ReadUInt64();   //initiating user id (my_id)
            ulong updateUserId = msg.ReadUInt64();
            Util.PresenceState aPresenceState = (Util.PresenceState)msg.ReadByte();
            Util.UserMode aUserMode = (Util.UserMode)msg.ReadByte();
            String aPresenceString = msg.ReadString();
            Buddy aBuddy = buddyRecord.FindBuddy(updateUserId);
            if (aBuddy != null)
            {
                aBuddy.ChangePresenceState(aPresenceState, aUserMode, aPresenceString);
            }
            if (vclientApi != null)
            {
                vclientApi.OnBuddyListChanged();
            }
        }
        
        /// <summary>
        /// Legacy notification: id, expiry flag as a byte where only 1 counts as true, URL name,
        /// headline and message. They are re-packed in that order for the toast.
        /// </summary>
        private void Rcv_OP_NOTIFY_USER(ObjectMsg msg)
        {
            m_logger.DLog("Notify User from xPortal.");

            msg.ReadUInt64();  // my user id
            ulong notifyId = msg.ReadUInt64();
            bool expires = msg.ReadByte() == 1 ? true : false;
            string urlName = msg.ReadString();
            string headline = msg.ReadString();
            string message = msg.ReadString();

            ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TOAST_NOTIFY_MESSAGE);
            tmsg.Append(notifyId);
            tmsg.Append(expires);
            tmsg.Append(urlName);
            tmsg.Append(headline);
            tmsg.Append(message);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// Standardized notification. The deprecated headline is read and discarded to keep the
        /// read position aligned. The count byte is appended before its strings so the listener
        /// knows how many to read.
        /// </summary>
        private void Rcv_OP_NOTIFY_USER_STANDARDIZED_MESSAGE(ObjectMsg msg)
        {
            m_logger.DLog("Got a user standardized notification from xPortal.");
            msg.ReadUInt64();  // my user id
            ulong notifyId = msg.ReadUInt64();
            uint severity = msg.ReadUInt32();
            bool expires = msg.ReadByte() == 1 ? true : false;
            msg.ReadString();  // deprecated headline
            byte messageCount = msg.ReadByte();
            List<string> strs = new List<string>();
            for (int i = 0; i < messageCount; i++)
            {
                strs.Add(msg.ReadString());
            }

            ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TOAST_STANDARDIZED_NOTIFY_MESSAGE);
            tmsg.Append(notifyId);
            tmsg.Append(severity);
            tmsg.Append(expires);
            tmsg.Append(messageCount);
            for (int i = 0; i < messageCount; i++)
                tmsg.Append(strs[i]);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// Replays notifications missed while offline. Each legacy entry and each standardized
        /// entry is sent to the listener as if it had just arrived.
        /// </summary>
        private void Rcv_OP_USER_NOTIFICATION_INFO(ObjectMsg msg)
        {
            m_logger.DLog("Got user notification info from xPortal.");

            msg.ReadUInt64();  // my user id
            msg.ReadUInt16();  // sequence id
            ushort oldNotifyCount = msg.ReadUInt16();
            for (int i = 0; i < oldNotifyCount; i++)
            {
                ulong notifyId = msg.ReadUInt64();
                bool expires = msg.ReadByte() == 1 ? true : false;
                string urlName = msg.ReadString();
                string headline = msg.ReadString();
                string message = msg.ReadString();

                ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TOAST_NOTIFY_MESSAGE);
                tmsg.Append(notifyId);
                tmsg.Append(expires);
                tmsg.Append(urlName);
                tmsg.Append(headline);
                tmsg.Append(message);
                Util.SendNonThreadMessage(tmsg, listener, this);
            }
            ushort standardNotifyCount = msg.ReadUInt16();
            // Standardized entries are capped at 5. For example, a count of 6 returns after the
            // legacy entries have already been dispatched, so none of the standardized ones are
            // shown.
            if (standardNotifyCount > 5)
            {
                m_logger.DLog("ERROR: bad standardNotifyCount from xportal");
                return;
            }
            for (int i = 0; i < standardNotifyCount; i++)
            {
                ulong notifyId = msg.ReadUInt64();
                uint severity = msg.ReadUInt32();
                bool expires = msg.ReadByte() == 1 ? true : false;
                msg.ReadString();  // deprecated headline
                byte messageCount = msg.ReadByte();
                List<string> strs = new List<string>();
                for (int j = 0; j < messageCount; j++)
                {
                    strs.Add(msg.ReadString());
                }

                ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TOAST_STANDARDIZED_NOTIFY_MESSAGE);
                tmsg.Append(notifyId);
                tmsg.Append(severity);
                tmsg.Append(expires);
                tmsg.Append(messageCount);
                for (int j = 0; j < messageCount; j++)
                    tmsg.Append(strs[j]);
                Util.SendNonThreadMessage(tmsg, listener, this);
            }
        }

        /// <summary>
        /// Key/value pairs are collected into a fresh dictionary. With a duplicate key, the first
        /// value wins and later ones are skipped. The dictionary object itself is handed to the
        /// listener.
        /// </summary>
        private void Rcv_OP_CLIENT_CONFIG_SETTINGS(ObjectMsg msg)
        {
            msg.ReadUInt64();  // my user id
            ushort settingsCount = msg.ReadUInt16();
            Dictionary<string, string> settings = new Dictionary<string, string>();
            for (int i = 0; i < settingsCount; i++)
            {
                string key = msg.ReadString();
                string val = msg.ReadString();
                Base.Logger.DLog("Rcv_OP_CLIENT_CONFIG_SETTINGS: [{0}, {1}] ", key, val);
                if (!settings.ContainsKey(key))
                {
                    settings.Add(key, val);
                }
            }

            ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TM_CLIENT_CONFIG_SETTINGS);
            tmsg.Append(settings);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// Rebuilds all room lists from scratch. Groups come first, then rooms. A room offered to
        /// this user whose ownerStatus is not "0" goes to offeredRooms; every other room becomes a
        /// view model. Rooms are sorted before the UI is told.
        /// </summary>
        private void Rcv_OP_GET_ROOM_LIST_RESPONSE_V2(ObjectMsg msg)
        {
            roomModel.Clear();
            roomGroups.Clear();
            offeredRooms.Clear();

            msg.ReadUInt64();  // my user id
            msg.ReadUInt16();  // sequence id
            UInt16 roomGroupsLen = msg.ReadUInt16();
            for (int rgx = 0; rgx < roomGroupsLen; rgx++)
            {
                ulong groupId = msg.ReadUInt64();
                string groupName = msg.ReadString();
                RoomGroupRecord rgRecord = new RoomGroupRecord(groupId, groupName);
                roomGroups.Add(rgRecord);
            }
            UInt16 roomListLen = msg.ReadUInt16();
            for (int rx = 0; rx < roomListLen; rx++)
            {
                RoomRecord roomRecord = new RoomRecord();
                roomRecord.RecvRoom(msg);
                // Removing by rid first means a room listed twice keeps only its later record.
                RemoveItemFromRoomModel(roomRecord.rid);
                if ((roomRecord.status == RoomRecord.VRRoomAccessStatus.RRAS_OfferedAccess) &&
                    (roomRecord.ownerStatus != "0"))
                {
                    offeredRooms.Add(roomRecord);
                }
                else
                {
                    RoomViewModel vm = new RoomViewModel();
                    vm.roomRecord = roomRecord;
                    roomModel.Add(vm);
                }
            }
            roomModel.Sort(RoomCompare);
            if (vclientApi != null)
            {
                vclientApi.OnRoomModelChanged();
            }
        }

        /// <summary>
        /// Same layout as the plain room list, followed by rooms reachable only through keys. A key
        /// room with the rid of an owned or offered room replaces that room's entry.
        /// </summary>
        private void Rcv_OP_GET_USER_ROOM_AND_KEY_LISTRESPONSE(ObjectMsg msg)
        {
            roomModel.Clear();
            roomGroups.Clear();
            offeredRooms.Clear();

            msg.ReadUInt64();  // my user id
            msg.ReadUInt16();  // sequence id
            UInt16 roomGroupsLen = msg.ReadUInt16();
            for (int rgx = 0; rgx < roomGroupsLen; rgx++)
            {
                ulong groupId = msg.ReadUInt64();
                string groupName = msg.ReadString();
                RoomGroupRecord rgRecord = new RoomGroupRecord(groupId, groupName);
                roomGroups.Add(rgRecord);
            }
            UInt16 roomListLen = msg.ReadUInt16();
            for (int rx = 0; rx < roomListLen; rx++)
            {
                RoomRecord roomRecord = new RoomRecord();
                roomRecord.RecvRoom(msg);
                RemoveItemFromRoomModel(roomRecord.rid);
                if ((roomRecord.status == RoomRecord.VRRoomAccessStatus.RRAS_OfferedAccess) && 
                    (roomRecord.ownerStatus != "0"))
                {
                    offeredRooms.Add(roomRecord);
                }
                else
                {
                    RoomViewModel vm = new RoomViewModel();
                    vm.roomRecord = roomRecord;
                    roomModel.Add(vm);
                }
            }

            UInt16 keyRoomListLen = msg.ReadUInt16();
            for (int rx = 0; rx < keyRoomListLen; rx++)
            {
                RoomRecord roomRecordKey = new RoomRecord();
                roomRecordKey.RecvRoomKeyAccess(msg);
                RemoveItemFromRoomModel(roomRecordKey.rid);
                RoomViewModel vm = new RoomViewModel();
                vm.roomRecord = roomRecordKey;
                roomModel.Add(vm);
            }
            // Expired key rooms are dropped and the expiry timer is re-armed before sorting, so
            // the UI never receives a room whose key has already lapsed.
            CheckForExpiredKeyRooms();
            roomModel.Sort(RoomCompare);
            if (vclientApi != null)
            {
                vclientApi.OnRoomModelChanged();
            }
        }

        /// <summary>
        /// Walks the room model from the end so removals do not shift entries still to be visited.
        /// Rooms whose expiry is in the past are removed. The soonest future expiry below
        /// DateTime.MaxValue sets a new timer, so a MaxValue expiry is treated as never expiring.
        /// The model-changed callback fires only when something was removed while a previous timer
        /// existed.
        /// </summary>
        public void CheckForExpiredKeyRooms()
        {
            DateTime keyRoomNow = DateTime.Now;
            bool found = false;
            double soonestExpires = 0;

            for (int rx = roomModel.Count - 1; rx >= 0; rx--)
            {
                RoomRecord roomRecordKey = roomModel[rx].roomRecord;
                if (roomRecordKey.roomKeyExpirationDateTime < keyRoomNow)
                {
                    RemoveItemFromRoomModel(roomRecordKey.rid);
                    if (keyRoomExpiresTimer != null)
                    {
                        found = true;
                    }
                }
                // set timer to soonest occurring expiry
                else if(roomRecordKey.roomKeyExpirationDateTime < DateTime.MaxValue)
                {
                    // The one-second margin makes the timer fire after expiry rather than just
                    // before it. For example, a key expiring 30 s from now gives 30000 + 1000 =
                    // 31000 ms.
                    long deltaTicks = roomRecordKey.roomKeyExpirationDateTime.Ticks - keyRoomNow.Ticks;
                    TimeSpan deltaTS = new TimeSpan(deltaTicks);
                    double milliSeconds = deltaTS.TotalMilliseconds + 1000;
                    if (soonestExpires == 0)
                    {
                        soonestExpires = milliSeconds;
                    }
                    else if (milliSeconds < soonestExpires)
                    {
                        soonestExpires = milliSeconds;
                    }
                    // check for overflow in conversion below, timer max is 2GB - 1
                    if (soonestExpires > 2147483647)
                    {
                        soonestExpires = 2147483647;
                    }
                    Logger.DLog("Managerclient.CheckForExpiredKeys(): room[{0}], exp in ms[{1}], soonest exp[{2}]", roomRecordKey.roomName, milliSeconds, soonestExpires);
                }
            }

            // The old timer is disposed even when no new one is needed, so a list with no expiring
            // rooms leaves no timer running.
            if (keyRoomExpiresTimer != null)
            {
                keyRoomExpiresTimer.Stop();
                keyRoomExpiresTimer.Dispose();
                keyRoomExpiresTimer = null;
            }
            if (soonestExpires > 0)
            {
                keyRoomExpiresTimer = new System.Timers.Timer(soonestExpires);
                keyRoomExpiresTimer.Elapsed += OnCheckKeyRoomExpiresTimer;
                keyRoomExpiresTimer.Start();
            }

            if (found && vclientApi != null)
            {
                vclientApi.OnRoomModelChanged(); 
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread by System.Timers.Timer. It only posts a message, so the
        /// actual check runs on the thread PostThreadMessage selects.
        /// </summary>
        private void OnCheckKeyRoomExpiresTimer(Object source, ElapsedEventArgs e)
        {
            ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TM_CHECK_EXPIRED_KEYROOMS);
            PostThreadMessage(tmsg);
        }

        /// <summary>
        /// Natural sort on names. Every digit run in both names is left-padded with zeros to the
        /// longest run found. For example, "Room 9" against "Room 10" has a longest run of 2,
        /// compares "Room 09" with "Room 10", and orders 9 first. Names without digits get length 0
        /// and are compared unchanged with culture-aware string.Compare.
        /// </summary>
        private static int RoomCompare(RoomViewModel x, RoomViewModel y)
        {
            string xName = x.Name;
            string yName = y.Name;
            int maxLength = new[] { xName, yName }.SelectMany(n => System.Text.RegularExpressions.Regex.Matches(n, @"\d+").Cast<System.Text.RegularExpressions.Match>().Select(digitChunk => (int?)digitChunk.Value.Length)).Max() ?? 0;
            string xPadded = System.Text.RegularExpressions.Regex.Replace(xName, @"\d+", m => m.Value.PadLeft(maxLength, '0'));
            string yPadded = System.Text.RegularExpressions.Regex.Replace(yName, @"\d+", m => m.Value.PadLeft(maxLength, '0'));
            return string.Compare(xPadded, yPadded);
        }

        /// <summary>
        /// Every reply counts down the outstanding counter, even for unknown users or a zero
        /// timestamp. Image bytes are read only for a known buddy with a positive timestamp and
        /// non-zero size. The list-changed callback fires once the count reaches zero.
        /// </summary>
        private void Rcv_OP_PROFILE_IMAGE_RESPONSE(ObjectMsg msg)
        {
            msg.ReadUInt64();  // my user id
            msg.ReadUInt16();  // sequence
            ulong userId = msg.ReadUInt64();
            ulong timeStamp = msg.ReadUInt64();
            if (buddyImageRequests > 0)
            {
                buddyImageRequests--;
            }
            // A zero timestamp means no image bytes follow, so nothing further is read.
            if (timeStamp > 0)
            {
                Buddy buddy = buddyRecord.FindBuddy(userId);
                if (buddy != null)
                {
                    byte defaultImage = msg.ReadByte();
                    msg.ReadByte();  // image type
                    uint imageSize = msg.ReadUInt32();
                   
                    if (imageSize > 0)
                    {
                        buddy.imageBuf = msg.ReadBytes((int)imageSize);
                        buddy.imageTimeStamp = timeStamp;
                        buddy.imageSize = (int)imageSize;
                        m_logger.DLog("received {0}'s profile image", buddy.displayName);
                    }
                }
            }
            if (buddyImageRequests == 0)
            {
                if (vclientApi != null)
                {
                    vclientApi.OnBuddyListChanged();
                }
            }
        }

        /// <summary>
        /// Without a vclientApi the untouched frame is forwarded to the listener and nothing is
        /// parsed here.
        /// </summary>
        private void Rcv_OP_GET_ROOM_KEYS_RESPONSE_V2(ObjectMsg msg)
        {
            if (vclientApi == null)
            {
                // vtest uses - queue for later processing
                ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TOANDFROM_OP_GET_ROOM_KEYS_RESPONSE_V2);
                tmsg.Append(msg);
                Util.SendNonThreadMessage(tmsg, listener, this);
                return;
            }

            msg.ReadUInt64();  // my user id
            msg.ReadUInt16();  // sequence id
            ulong roomId = msg.ReadUInt64();
            Util.RoomKeyType keyType = (Util.RoomKeyType)msg.ReadByte();
            ushort keysCount = msg.ReadUInt16();
            // Keys for a room not in the model are applied to a detached record that holds only
            // the rid. That record is handed to the callbacks but is not added to roomModel.
            RoomRecord roomRecord = GetRoomRecord(roomId);
            if (roomRecord == null)
            {
                roomRecord = new RoomRecord();
                roomRecord.rid = roomId;
            }

            // For instant and daily keys an empty reply clears the single stored key. Presentation
            // and persistent lists are always cleared before refilling, so the reply fully
            // replaces them.
            if (keysCount == 0)
            {
                if (keyType == Util.RoomKeyType.RKT_Instant)
                {
                    roomRecord.quickKey.Clear();
                }
                else if (keyType == Util.RoomKeyType.RKT_Daily)
                {
                    roomRecord.dayKey.Clear();
                }
            }
            if (keyType == Util.RoomKeyType.RKT_Presentation)
            {
                roomRecord.presentationKeys.Clear();
            }
            else if (keyType == Util.RoomKeyType.RKT_Persistent)
            {
                roomRecord.persistentKeys.Clear();
            }
            if (keysCount == 0)
            {
                if (vclientApi != null)
                {
                    vclientApi.OnRoomKeys(roomRecord, keyType);
                }
                return;
            }
            // Each key is stored by its own type byte, not the request type, so one reply can set
            // the quick key, the day key and list entries together.
            for (int i = 0; i < keysCount; i++)
            {
                RoomKeyInfo aKey = new RoomKeyInfo();
                aKey.keyType = (Util.RoomKeyType)msg.ReadByte();
                aKey.meetingRole = (Util.MeetingRoleType)msg.ReadByte();
                aKey.key = msg.ReadString();
                aKey.description = msg.ReadString();
                aKey.expires = msg.ReadUInt64();
                if (aKey.keyType == Util.RoomKeyType.RKT_Instant)
                {
                    roomRecord.quickKey = aKey;
                }
                else if (aKey.keyType == Util.RoomKeyType.RKT_Daily)
                {
                    roomRecord.dayKey = aKey;
                }
                else if (aKey.keyType == Util.RoomKeyType.RKT_Persistent)
                {
                    roomRecord.persistentKeys.Add(aKey);
                }
                else if (aKey.keyType == Util.RoomKeyType.RKT_Presentation)
                {
                    roomRecord.presentationKeys.Add(aKey);
                }
            }

            // Instant and daily requests report just the key string through OnQuickKey. Other
            // types hand the whole record to OnRoomKeys.
            if (keyType == Util.RoomKeyType.RKT_Instant)
            {
                if (vclientApi != null)
                {
                    vclientApi.OnQuickKey(roomRecord.rid, roomRecord.quickKey.key, Util.RoomKeyType.RKT_Instant);
                }
            }
            else if (keyType == Util.RoomKeyType.RKT_Daily)
            {
                if (vclientApi != null)
                {
                    vclientApi.OnQuickKey(roomRecord.rid, roomRecord.dayKey.key, Util.RoomKeyType.RKT_Daily);
                }
            }
            else
            {
                if (vclientApi != null)
                {
                    vclientApi.OnRoomKeys(roomRecord, keyType);
                }
            }
        }

        /// <summary>
        /// The duration is sent as a 16-bit value after the user's language.
        /// </summary>
        public void SendCreateRoomKeys(ulong roomId, Util.RoomKeyType keyType, ushort duration)
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_CREATE_ROOM_KEYS);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence id
            msg.SendUInt64(roomId);
            msg.SendByte((byte)keyType);
            msg.SendString(m_userRecord.lang);
            msg.SendUInt16(duration);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Switches the logon type to VROOM, stores the email and password in the global settings,
        /// and reads the stored hardware token before building the frame. When settings cannot be
        /// loaded, the hardware token stays null. The previous logon token is sent as well.
        /// </summary>
        public void SendLogonByEmail(string email, string pwd)
        {
            m_logger.DLog("SendLogonByEmail");
            m_userRecord.logonType = Util.LogonType.VROOM;
            string local_ip = Util.GetLocalIPAddress(m_userRecord.platformCode);

            // set & save email & pwd to settings
            string hardware_token = null;
            IVSettings settings = VSettings.load(false);
            if (settings != null)
            {
                hardware_token = settings.HardwareToken;
                settings.Email = email;
                settings.Password = pwd;
                settings.SaveSettings();
            }
            
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_LOGON_BY_EMAIL_V2);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence id
            msg.SendString(email);
            msg.SendString(pwd);
            msg.SendByte((byte)m_userRecord.clientType);
            msg.SendByte((byte)m_userRecord.platformCode);
            msg.SendString(Util.MyRoomVersion);
            msg.SendString(local_ip);
            msg.SendString(hardware_token);
            msg.SendGuid(m_userRecord.logonToken);

            // Language codes are mapped before sending: "zh" becomes "zh-cn", "zh_zho" becomes
            // "zh-tw", and anything else, such as "fr", passes through unchanged. The same mapping
            // recurs in several other logon-type requests below.
            string lang = m_userRecord.lang;
            if (String.Compare(lang, "zh") == 0)
            {
                msg.SendString("zh-cn");
            }
            else if (String.Compare(lang, "zh_zho") == 0)
            {
                msg.SendString("zh-tw");
            }
            else
            {
                msg.SendString(lang);
            }

            msg.SendString(m_userRecord.version);

            // The timer starts just before sending so the logon metric covers only the server
            // round trip.
            logonStartTicks = Environment.TickCount;
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Sent before login, so the frame is keyed by the client instance id. The reply comes back
        /// as OP_PRE_AUTH_RESPONSE with this command code.
        /// </summary>
        public void SendResetPassword(string email)
        {
            m_logger.DLog("SendResetPassword");
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_RESET_PASSWORD);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence id
            msg.SendString(email);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// One-shot: it returns at once unless getClientInstanceId just created a new id, and
        /// clears the flag before sending.
        /// </summary>
        public void sendMessageForNewDevice()
        {
            if (!m_isNewDevice)
            {
                return;
            }
            m_isNewDevice = false;
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_TRACK_NEW_DEVICE);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence id
            msg.SendString(m_userRecord.manufacturer);
            msg.SendString(m_userRecord.model);
            msg.SendString(string.Empty);
            msg.SendByte((byte)m_userRecord.clientType);
            msg.SendByte((byte)m_userRecord.platformCode);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// VRG clients get a fresh random id each time an instance is built. Other clients reuse
        /// the DeviceId from the global settings, creating and saving one in "N" form (32 hex
        /// digits) when it is absent and marking the device as new. The stored string must parse as
        /// a Guid.
        /// </summary>
        private Guid getClientInstanceId()
        {
            if (Util.IsVRG)
            {
                return Guid.NewGuid();
            }

            IVSettings settings = VSettings.load(windows_local: false);

            // create new instance id
            if (settings.DeviceId == null)
            {
                settings.DeviceId = Guid.NewGuid().ToString("N");
                settings.SaveSettings();
                m_isNewDevice = true;
            }
            return Guid.Parse(settings.DeviceId);
        }

        /// <summary>
        /// Switches the logon type to LOGONKEY. It sends the key, display name and mapped language,
        /// and afterwards stores a non-null display name in the global settings for later runs.
        /// </summary>
        public void SendLogonBykey(string key, string displayName, string lang, Util.ClientType clientType)
        {
            m_userRecord.logonType = Util.LogonType.LOGONKEY;
            m_logger.DLog("SendLogonBykey");
            string local_ip = Util.GetLocalIPAddress(m_userRecord.platformCode);
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_LOGON_BY_KEY);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence id
            msg.SendString(key);
            msg.SendString(displayName);
            if (String.Compare(lang, "zh") == 0)
            {
                msg.SendString("zh-cn");
            }
            else if (String.Compare(lang, "zh_zho") == 0)
            {
                msg.SendString("zh-tw");
            }
            else
            {
                msg.SendString(lang);
            }

            msg.SendByte((byte)clientType);
            msg.SendByte((byte)m_userRecord.platformCode);
            msg.SendString(Util.MyRoomVersion);
            msg.SendString(local_ip);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendString(m_userRecord.version);

            logonStartTicks = Environment.TickCount;
            SendNetworkMessage(msg);

            IVSettings settings = VSettings.load(windows_local: false);
            if (settings != null && displayName != null)
            {
                settings.Name = displayName;
                settings.SaveSettings();
            }
        }

        /// <summary>
        /// Resets the cached options so IsTryItAvailable reports false until the reply arrives. The
        /// old serial number is sent only from non-iOS devices, and a value of "unknown" in any
        /// letter case is sent as empty.
        /// </summary>
        public void SendGetPreAuthOptions(Util.ClientType clientType, Util.PlatformCode platformCode, string manufacturer, string model, string deviceId, string location)
        {
            m_logger.DLog("SendGetPreAuthOptions");
            if (m_preAuthenticationOptions == null)
            {
                m_preAuthenticationOptions = new Dictionary<byte, string>();
            }
            m_preAuthenticationOptions.Clear();

            IDevice device = BaseDevice.CreateNewInstance();
            string oldSerialNum = "";
            if (!device.IsIos())
            {
                oldSerialNum = device.GetOLDSerialNumber();
                if (String.Equals(oldSerialNum, "unknown", StringComparison.OrdinalIgnoreCase))
                {
                    oldSerialNum = "";
                }
            }

            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_GetPreAuthenticatedOptions);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence id
            msg.SendUInt16((ushort)(Util.IsVRG ? 2 : (ushort)clientType));  // vrg always sends "web"
            msg.SendUInt16((ushort)platformCode);
            msg.SendString(manufacturer);
            msg.SendString(model);
            msg.SendString(deviceId);
            msg.SendString(location);
            msg.SendString(oldSerialNum);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Asks for a trial room in the given language; the reply arrives as
        /// OP_GetTryItRoomRequestResponse.
        /// </summary>
        public void SendGetPreAuthTryIt(string lang)
        {
            m_logger.DLog("SendGetPreAuthOptions: lang[{0}] ", lang);

            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_GetTryItRoomRequest);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence id
            msg.SendString(lang);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Same device fields and serial-number rule as SendGetPreAuthOptions, without the platform
        /// code. For VRG the client type is forced to 2, matching the pre-auth request.
        /// </summary>
        public void SendRequestForDeviceKey(Util.ClientType clientType, string manufacturer, string model, string deviceId, string location)
        {
            IDevice device = BaseDevice.CreateNewInstance();
            string oldSerialNum = "";
            if (!device.IsIos())
            {
                oldSerialNum = device.GetOLDSerialNumber();
                if (String.Equals(oldSerialNum, "unknown", StringComparison.OrdinalIgnoreCase))
                {
                    oldSerialNum = "";
                }
            }

            m_logger.DLog("SendRequestForDeviceKey");
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_REQUEST_FOR_DEVICE_KEY);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence number
            msg.SendUInt16((ushort)(Util.IsVRG ? 2 : (ushort)clientType));
            msg.SendString(manufacturer);
            msg.SendString(model);
            msg.SendString(deviceId);
            msg.SendString(location);
            msg.SendString(oldSerialNum);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// The accept decision is sent as the caller's raw byte. A zero pre-auth response to this
        /// command starts device sign-on in the VRG branch of Rcv_OP_PRE_AUTH_RESPONSE.
        /// </summary>
        public void SendAcceptDeviceRegistration(string manufacturer, string model, string deviceId, string deviceToken, byte accept)
        {
            m_logger.DLog("SendAcceptDeviceRegistration");
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_COMPLETE_DEVICE_REGISTRATION);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence number
            msg.SendString(manufacturer);
            msg.SendString(model);
            msg.SendString(deviceId);
            msg.SendString(deviceToken);
            msg.SendByte(accept);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Generic device sign-on used both for the stored device token and for an organization
        /// token. Every argument is written in parameter order, followed by the mapped language and
        /// the app version, and the logon timer starts.
        /// </summary>
        public void SendDeviceLogon(string version,
            Util.ClientType clientType, 
            Util.PlatformCode platformCode, 
            Util.LogonType logonType, 
            string hostName,
            string deviceToken, 
            string deviceType, 
            string manufacturer,
            string model, 
            string deviceId,
            Guid logonToken)
        {
            m_logger.DLog("sendDeviceLogon");

            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_DEVICE_SIGN_ON);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence number

            msg.SendString(version);
            msg.SendByte((byte)clientType);
            msg.SendByte((byte)platformCode);
            msg.SendByte((byte)logonType);
            msg.SendString(hostName);
            msg.SendString(deviceToken);
            msg.SendString(deviceType);
            msg.SendString(manufacturer);
            msg.SendString(model);
            msg.SendString(deviceId);
            msg.SendGuid(logonToken);

            string lang = m_userRecord.lang;
            if (String.Compare(lang, "zh") == 0)
            {
                msg.SendString("zh-cn");
            }
            else if (String.Compare(lang, "zh_zho") == 0)
            {
                msg.SendString("zh-tw");
            }
            else
            {
                msg.SendString(lang);
            }
            msg.SendString(m_userRecord.version);

            logonStartTicks = Environment.TickCount;
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Records which key this window used before sending. The window id doubles as the 16-bit
        /// sequence id, so the enter-room response can be matched back to the key through
        /// m_enterRoomWithKeyCmds.
        /// </summary>
        public void SendEnterByKey(ushort roomWindowId, string key,
            Guid oldLogonToken,
            Guid oldRoomToken)
        {
            m_logger.DLog("Entering room with a key[{0}]", key);

            ushort windowId = roomWindowId;

            userRecord.roomEnterType = Util.RoomEnterType.INVITE_KEY;
            userRecord.roomType = Util.RoomType.CHAT;
            userRecord.chatBuddyId = 0;

            // Remove before Add, because Dictionary.Add throws on an existing key. A retry from
            // the same window simply replaces the earlier key.
            m_enterRoomWithKeyCmds.Remove(windowId);
            m_enterRoomWithKeyCmds.Add(windowId, key);
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_ENTER_ROOM_WITH_KEY_V2);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(windowId);  // sequence id
            msg.SendUInt32(roomWindowId);
            msg.SendString(key);
            msg.SendGuid(oldLogonToken);
            msg.SendGuid(oldRoomToken);

            enterRoomStartTicks = Environment.TickCount;
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// A room id of 0 is rejected locally. The previous logon token comes from the user record,
        /// not from a parameter, and the enter timer starts just before sending.
        /// </summary>
        public void SendEnterRoom(uint roomWindowId, ulong roomId, Guid oldRoomToken)
        {
            m_logger.DLog("Enter room id[{0}]", roomId);

            if(roomId == 0)
            {
                m_logger.DLog("ERROR: Room id is 0. Do not send message to server.");
                return;
            }

            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_ENTER_ROOM_V2);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence no.
            msg.SendUInt32(roomWindowId);
            msg.SendUInt64(roomId);
            msg.SendGuid(m_userRecord.OldLogonToken);
            msg.SendGuid(oldRoomToken);

            enterRoomStartTicks = Environment.TickCount;
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Entry after being moved by another user: it carries the initiator, target room and
        /// assigned role, plus both previous tokens.
        /// </summary>
        public void SendMovedEnterRoom(uint roomWindowId, ulong initiatingUserId, ulong roomId, Util.MeetingRoleType assignedRole,
            Guid _oldLogonToken,
            Guid _oldRoomToken)
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_MOVED_ENTER_ROOM_V2);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence no.
            msg.SendUInt32(roomWindowId);
            msg.SendUInt64(initiatingUserId);
            msg.SendUInt64(roomId);
            msg.SendByte((byte)assignedRole);
            msg.SendGuid(_oldLogonToken);
            msg.SendGuid(_oldRoomToken);

            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Like the moved entry but without a role. The room key is appended only when it has
        /// visible characters.
        /// </summary>
        public void SendPulledInEnterRoom(uint roomWindowId, ulong initiatingUserId, ulong roomId,
                                         Guid _oldLogonToken,
            Guid _oldRoomToken, string roomKey="")
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_PULLED_IN_ENTER_ROOM_V2);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence no.
            msg.SendUInt32(roomWindowId);
            msg.SendUInt64(initiatingUserId);
            msg.SendUInt64(roomId);
            msg.SendGuid(_oldLogonToken);
            msg.SendGuid(_oldRoomToken);
            if (!string.IsNullOrWhiteSpace(roomKey))
            {
                msg.SendString(roomKey);
            }

            SendNetworkMessage(msg);
        }
        private void GetUpgradesAvailable()
        {
        }

        /// <summary>
        /// forceRefresh is sent as a bool. Device-token logons and user-info change notices pass
        /// true, and email logons pass false.
        /// </summary>
        private void SendGetUserInfo(bool forceRefresh)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_GET_USER_INFO_V2);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence number
            msg.SendBool(forceRefresh);
            SendNetworkMessage(msg);
        }

        private void SendGetBuddies()
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_GET_PRESENCE_INFO_V2);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence number
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Requests the combined room and key list, answered by
        /// Rcv_OP_GET_USER_ROOM_AND_KEY_LISTRESPONSE, with the user's unmapped language.
        /// </summary>
        public void SendGetRooms(bool _force=false)
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_GET_USER_ROOM_AND_KEY_LIST);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence number
            msg.SendString(m_userRecord.lang);
            SendNetworkMessage(msg);
        }

        private void SendGetNotifications()
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_FETCH_USER_NOTIFY_INFO);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence number
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Needs a push token from the platform device. When none is available yet, nothing is
        /// sent.
        /// </summary>
        private void SendRegisterPushNotifications()
        {
            Logger.DLog("tell server to register us for push notifications");
            IDevice device = BaseDevice.CreateNewInstance();
            string pnsToken = device.GetPNSToken();
            if (pnsToken == null)
            {
                Logger.DLog("still don't have a pns token, giving up");
                return;
            }
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_REGISTER_PUSH_NOTIFICATIONS);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence number
            msg.SendUInt16((ushort)m_userRecord.platformCode);
            msg.SendString(pnsToken);
            msg.SendString(m_userRecord.manufacturer);
            msg.SendString(m_userRecord.model);
            SendNetworkMessage(msg);
        }

        public void SendUserNotificationAcknowledged(UInt64 aNotificationId)
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_ACK_USER_NOTIFY_V2);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence number
            msg.SendUInt64(aNotificationId);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Only the dictionary keys, the user ids, go on the wire; the timestamp values are not
        /// sent. The counter is overwritten rather than added to, so a second request before the
        /// first completes resets the expected reply count.
        /// </summary>
        public void SendProfileImageReq(Dictionary<UInt64, UInt64> imageRequest, Util.ContactImageType imageType)
        {
            if (imageRequest.Count > 0)
            {
                buddyImageRequests = imageRequest.Count;
                ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_PROFILE_IMAGE);
                msg.SendGuid(m_userRecord.logonToken);
                msg.SendUInt64(m_userRecord.userId);
                msg.SendUInt16(0);  // sequence number
                msg.SendByte((byte)imageType);
                msg.SendUInt32((uint)imageRequest.Count);   // userCount
                foreach (KeyValuePair<UInt64, ulong> img in imageRequest)
                {
                    msg.SendUInt64(img.Key);
                }
                SendNetworkMessage(msg);
            }
        }

        public void SendOfferRoomResponse(ulong aRoomId, ushort aResp)
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_ROOM_OFFER_RESPONSE_V2);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence no
            msg.SendUInt64(aRoomId);
            msg.SendByte((byte)aResp);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// The user's display name is appended so the requester can be told who declined.
        /// </summary>
        public void SendDeclineDragIntoRoom(ulong aRequestingUserId, ulong aRoomId)
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_DECLINE_DRAG_INTO_ROOM);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence no
            msg.SendUInt64(aRequestingUserId);
            msg.SendUInt64(aRoomId);
            msg.SendString(m_userRecord.displayName);
            SendNetworkMessage(msg);
        }

        private void SendGetDeviceOrganizationRequest()
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_GET_DEVICE_ORG_REQUEST);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Frame layout: version 1, then the metric's own encoding, then a trailing zero short.
        /// </summary>
        private void SendMetric(Metrics.MetricValue aMetric)
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_SELF_UPLOAD_METRICS);
            msg.SendUInt16(1);  // version
            aMetric.Send(msg);
            msg.SendUInt16(0);  // pad shorts at end
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Reads name/value pairs until it finds OrganizationName and stores it. Pairs after that
        /// match stay unread.
        /// </summary>
        private void Rcv_OP_DEVICE_ORG_RESPONSE(ObjectMsg msg)
        {
            msg.ReadUInt64();  // user id
            msg.ReadUInt16();  // sequence number
            UInt16 properties = msg.ReadUInt16();
            for (int i = 0; i < properties; i++)
            {
                string name = msg.ReadString();
                string value = msg.ReadString();
                if (name.Equals("OrganizationName"))
                {
                    m_userRecord.organizationName = value;
                    return;
                }
            }
        }

        /// <summary>
        /// Follow-up requests after a logon, chosen by logon type. Device-token logons fetch user
        /// info and rooms. Email logons fetch user info, buddies, rooms and notifications, register
        /// for push and request their own image. Other logons enter a room automatically when
        /// requested, by key if one is stored and otherwise by room id, always as window 0.
        /// </summary>
        public void OnLogonOk()
        {
            if (m_userRecord.logonType == Util.LogonType.DEVICE_TOKEN)
            {
                m_logger.DLog("ManagerClient.OnLogonOk() - send GetUserInfo");
                SendGetUserInfo(true);
                SendGetRooms();
            }
            else if (m_userRecord.logonType == Util.LogonType.VROOM)
            {
                GetUpgradesAvailable();
                SendGetUserInfo(false);
                SendGetBuddies();  

                SendGetRooms();

                SendGetNotifications();

                SendRegisterPushNotifications();

                // The user's own image is requested through the same path as buddy images, so its
                // reply decrements the same counter.
                Dictionary<UInt64, UInt64> myImage = new Dictionary<UInt64, UInt64>();
                myImage.Add(m_userRecord.userId, m_userRecord.myImageTimeStamp);
                SendProfileImageReq(myImage, Util.ContactImageType.SIZE_SMALL);
            }
            else if (m_userRecord.automaticallyEnterRoom)
            {
                if (m_userRecord.Key != null && m_userRecord.Key.Length > 0)
                {
                    SendEnterByKey(0,
                            m_userRecord.Key,
                            m_userRecord.OldLogonToken,
                            m_userRecord.OldRoomToken);
                }
                else
                {
                    SendEnterRoom(0, m_userRecord.CurrentRoomId,
                              m_userRecord.OldRoomToken);
                }
            }

            // Portal, stat and admin client types also ask for their organization, unless the
            // logon was by key.
            if ((m_userRecord.logonType != Util.LogonType.LOGONKEY)
                && (
                  (m_userRecord.clientType == Util.ClientType.CLIENTTYPE_VPORTAL) ||
                  (m_userRecord.clientType == Util.ClientType.CLIENTTYPE_VSTAT) ||
                  (m_userRecord.clientType == Util.ClientType.CLIENTTYPE_ADMINCLIENT)))
            {
                SendGetDeviceOrganizationRequest();
            }
        }

        /// <summary>
        /// The registration key and its expiry are passed on for display; the device id and
        /// sequence are skipped.
        /// </summary>
        private void Rcv_OP_DEVICE_REGKEY_CREATED(ObjectMsg msg)
        {
            m_logger.DLog("Reg key created, Show user. He needs to give this key to a Portal Admin");
            msg.ReadGuid();  // device id
            msg.ReadUInt16();  // sequence id
            string regKey = msg.ReadString();
            DateTime expirationDate = msg.ReadDateTime();

            ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TM_DEVICE_REGKEY_CREATED);
            tmsg.Append(regKey);
            tmsg.Append(expirationDate);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// Organization, manufacturer and model are passed on so the user can confirm the
        /// registration.
        /// </summary>
        private void Rcv_OP_DEVICE_REGKEY_PENDING(ObjectMsg msg)
        {
            m_logger.DLog("Admin accepted the reg key. User needs to acknowledge");
            msg.ReadGuid();  // device id
            string orgName = msg.ReadString();
            string manufacturer = msg.ReadString();
            string model = msg.ReadString();

            ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TM_DEVICE_REGKEY_PENDING);
            tmsg.Append(orgName);
            tmsg.Append(manufacturer);
            tmsg.Append(model);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// Stores the new session identity. OldLogonToken is set to the same token, and later
        /// enter-room requests send it as the previous token. The logon toast and OnLogonOk follow
        /// before the timing metric is computed.
        /// </summary>
        private void Rcv_OP_LOGON_SUCCESS(ObjectMsg msg)
        {
            int currentTimeInMillis = Environment.TickCount;

            m_userRecord.clientInstanceId = msg.ReadGuid();  // client instance id
            msg.ReadUInt16();  // sequence id
            m_userRecord.logonToken = msg.ReadGuid();
            m_userRecord.OldLogonToken = m_userRecord.logonToken;
            m_userRecord.userId = msg.ReadUInt64();
            m_userRecord.displayName = msg.ReadString();
            msg.ReadString();  // email - don't need it on client
            m_userRecord.myImageTimeStamp = msg.ReadUInt64();

            m_logger.DLog("User {0}, id {1} has successfully logged in.", m_userRecord.displayName, m_userRecord.userId);

            Util.SendNonThreadMessage(new ThreadMessage((ushort)ThreadMessage.TOAST_LOGONED), listener, this);
            OnLogonOk();

            // The metric is sent only when a start time exists and the tick count has not wrapped
            // past it. For example, a start of 1000 and now 3500 report 2500 ms. A gap above
            // 900000 ms is logged instead, and the start is cleared in every case.
            if (logonStartTicks > 0 && logonStartTicks < currentTimeInMillis)
            {
                int diff = currentTimeInMillis - logonStartTicks;
                if (diff > 900000)
                {
                    m_logger.Log(LogSeverity.WARN, LogCategory.CatNetwork, string.Format("Logon response time = {0} milliseconds will not be reported because it's too long (more than 15 minutes).", diff));
                }
                else
                {
                    SendMetric(new Metrics.MetricValue(Metrics.Id.LogOnResponse, diff));
                }
            }
            logonStartTicks = 0;
        }

        private void Rcv_OP_LOGON_ELSEWHERE()
        {
            Util.SendNonThreadMessage(new ThreadMessage((ushort)ThreadMessage.TOAST_LOGON_ELSEWHERE), listener, this);
        }

        /// <summary>
        /// Reply to requests sent before login, identified by the echoed command code. Both strings
        /// are always read. The non-VRG and VRG branches interpret command and response codes
        /// differently, and a zero response on a non-reset command in the non-VRG branch produces
        /// no message.
        /// </summary>
        private void Rcv_OP_PRE_AUTH_RESPONSE(ObjectMsg msg)
        {
            msg.ReadGuid();  // client instance id
            ushort sequence = msg.ReadUInt16();  // sequence id
            ushort commandCode = msg.ReadUInt16();  // command code
            ushort responseCode = msg.ReadUInt16();  // response code
            string result1 = "";
            string result2 = "";
            result1 = msg.ReadString();
            result2 = msg.ReadString();

            m_logger.DLog("PRE_AUTH RESPONSE: cmdid {0}, commandCode {1},  responseCode{2}",
                sequence,
                commandCode,
                responseCode);
            // Outside VRG, password-reset replies always go to their own toast with the raw
            // response code. Any other non-zero code becomes a logon-failed toast tagged with this
            // opcode.
            if (!Util.IsVRG)
            {
                if (commandCode == ObjectMsg.OP_RESET_PASSWORD)
                {
                    m_logger.DLog("Reset Password results");
                    ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_RESET_PASSWORD);
                    tmsg.Append(responseCode);
                    tmsg.Append(result1);
                    tmsg.Append(result2);
                    Util.SendNonThreadMessage(tmsg, listener, this);
                    logonStartTicks = 0;
                }
                else if (responseCode != 0)
                {
                    m_logger.DLog("Client registration failed.  Need to re-register client");
                    ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_LOGON_FAILED);

                    tmsg.Append((ushort)ObjectMsg.OP_PRE_AUTH_RESPONSE);
                    tmsg.Append(commandCode);
                    tmsg.Append(responseCode);
                    tmsg.Append(result1);
                    tmsg.Append(result2);
                    Util.SendNonThreadMessage(tmsg, listener, this);
                    logonStartTicks = 0;
                }
            }
            else  //IsVRG
            {
                // device token operations
                if (commandCode == 31087 && responseCode == 50)   //bad token
                {
                    // The device is sent back through the same registration path OnDeviceSignIn
                    // uses when no token is stored.
                    m_logger.DLog("Device token failed.  Need to re-register device");

                    string location = "";
                    SendGetPreAuthOptions(m_userRecord.clientType, m_userRecord.platformCode, m_userRecord.manufacturer, m_userRecord.model, m_userRecord.deviceId, location);
                    SendRequestForDeviceKey(m_userRecord.clientType, m_userRecord.manufacturer, m_userRecord.model, m_userRecord.deviceId, location);
                }
                else if (commandCode == ObjectMsg.OP_UPLOAD_CAB_LOGONFIRST_V2 && responseCode == 0)
                {
                    m_logger.DLog("Upload logs when not authenticated. Not an error.");
                }
                else if (commandCode == ObjectMsg.OP_COMPLETE_DEVICE_REGISTRATION && responseCode == 0)
                {
                    m_logger.DLog("Complete Device Registration response. ResponseCode == 0. Do device signin.");
                    OnDeviceSignIn();
                }
                else if (commandCode == ObjectMsg.OP_COMPLETE_ADDL_DEVICE_REG_PREAUTH && responseCode == 0)
                {
                    m_logger.DLog("Complete Additional Device Registration successful. Request organizations list.");
                    // request organizations list
                    string devTokenCached = VSettings.load(false).DeviceToken;
                    SendRequestForDeviceOrganizations(m_userRecord.deviceId, devTokenCached);
                }
                else
                {
                    // Any other command/response pair in the VRG branch, including other zero
                    // responses, is reported as a failed logon.
                    ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_LOGON_FAILED);
                    tmsg.Append((ushort)ObjectMsg.OP_PRE_AUTH_RESPONSE);
                    tmsg.Append(commandCode);
                    tmsg.Append(responseCode);
                    tmsg.Append(result1);
                    tmsg.Append(result2);
                    Util.SendNonThreadMessage(tmsg, listener, this);
                }
                logonStartTicks = 0;
            }
        }

        /// <summary>
        /// Generic server response. The two result strings are optional trailing fields, read only
        /// while bytes remain, and default to "".
        /// </summary>
        private void Rcv_OP_RESPONSE(ObjectMsg msg)
        {
            msg.ReadUInt64();  // user id
            ushort sequence = msg.ReadUInt16();  // sequence id
            ushort commandCode = msg.ReadUInt16();  // command code
            ushort responseCode = msg.ReadUInt16();  // response code
            string result1 = "";
            string result2 = "";
            if (msg.HasMoreBytes())
            {
                result1 = msg.ReadString();
            }
            if (msg.HasMoreBytes())
            {
                result2 = msg.ReadString();
            }

            // A successful push-registration reply is dropped silently, because it is the only
            // command answered this way on success.
            if (commandCode == (ushort)ObjectMsg.OP_REGISTER_PUSH_NOTIFICATIONS && responseCode == 0)
            {
                // VRoomMgr returns a Response upon success of this op, we don't need to pop up a messagebox telling user it succeeds
                return;
            }

            m_logger.DLog("ERROR: cmdid {0}, commandCode {1},  responseCode {2}",
                sequence,
                commandCode,
                responseCode);
            // Zero response codes for other commands are logged but produce no toast.
            if (responseCode != 0)
            {
                ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_ERROR_RESPONSE);
                tmsg.Append((ushort)ObjectMsg.OP_RESPONSE);
                tmsg.Append(commandCode);
                tmsg.Append(responseCode);
                tmsg.Append(result1);
                tmsg.Append(result2);
                Util.SendNonThreadMessage(tmsg, listener, this);
            }
        }

        /// <summary>
        /// Failures are mapped onto the generic error toast, with the sequence id placed where the
        /// command code normally goes and two empty strings as results.
        /// </summary>
        private void Rcv_OP_EVENTSVR_RESPONSE(ObjectMsg msg)
        {
            msg.ReadUInt64();  // room id
            msg.ReadUInt64();  // user id
            ushort sequence = msg.ReadUInt16();  // sequence id
            ushort responseCode = msg.ReadUInt16();  // response code

            if (responseCode != 0)
            {
                ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_ERROR_RESPONSE);
                tmsg.Append((ushort)ObjectMsg.OP_RESPONSE);
                tmsg.Append(sequence);
                tmsg.Append(responseCode);
                tmsg.Append("");
                tmsg.Append("");
                Util.SendNonThreadMessage(tmsg, listener, this);
            }
        }

        /// <summary>
        /// The largest frame. Every field must be read in this exact order to reach the trailing
        /// endpoints and limit. It records the current room id, pairs the reply with a key-room
        /// request by sequence, builds the endpoint list and packs everything for the listener.
        /// </summary>
        private void Rcv_OP_MS_ENTER_ROOM_RESPONSE(ObjectMsg msg)
        {
            msg.ReadUInt64(); // user id
            ushort sequence = msg.ReadUInt16();  // sequence id
            uint roomWindowId = msg.ReadUInt32();
            ulong roomId = msg.ReadUInt64();
            ulong ixveDorHash = msg.ReadUInt64();
            byte[] roomKey = msg.ReadBytes(32);
            string roomName = msg.ReadString();
            msg.ReadByte();
            Util.MeetingRoleType roomRole = (Util.MeetingRoleType)msg.ReadByte();
            string sid = msg.ReadString();
            string key = "";
            List<RoomConnectionEndPoint> endPointList = new List<RoomConnectionEndPoint>();
            string proxyHost = msg.ReadString();
            string proxyIp = msg.ReadString();
            string sessionId = msg.ReadString();
            m_userRecord.CurrentRoomId = roomId;
            m_logger.DLog("MS is letting me into a room. rid {0}, name {1}", roomId, roomName);

            // The proxy address is a length-prefixed byte run; a zero length leaves proxyAddr
            // null.
            int proxy_addr_len = (int)msg.ReadByte();
            byte[] proxyAddr = null;
            if (proxy_addr_len > 0)
            {
                proxyAddr = new byte[proxy_addr_len];
                proxyAddr = msg.ReadBytes(proxy_addr_len);
            }
            List<UserSetting> userSettings = new List<UserSetting>();
            UserSetting.ReadSettings(userSettings, ref msg);

            // Only non-zero sequences are looked up. Entries stored under window 0, as OnLogonOk
            // uses, are not consumed here, and key stays "".
            if (sequence != 0 && m_enterRoomWithKeyCmds.ContainsKey(sequence))
            {
                m_enterRoomWithKeyCmds.TryGetValue(sequence, out key);
                m_enterRoomWithKeyCmds.Remove(sequence);
            }
            Util.SslStrategy sslStrategy = (Util.SslStrategy)msg.ReadByte();

            // The first endpoint reuses the proxy host and IP read earlier and exists only when at
            // least one port follows. For example, numPorts 2 adds one endpoint with two ports.
            int numPorts = msg.ReadByte();
            if (numPorts > 0)
            {
                RoomConnectionEndPoint aEndPoint = new RoomConnectionEndPoint();
                aEndPoint.roomProxyServerDNS = proxyHost;
                aEndPoint.roomProxyServerIP = proxyIp;
                aEndPoint.sslStrategy = sslStrategy;
                for (int i = 0; i < numPorts; i++)
                {
                    ushort port = msg.ReadUInt16();
                    aEndPoint.ports.Add(port);
                    m_logger.Log(LogSeverity.INFO, LogCategory.CatNetwork, "Room Endpoint. DNS:{0}, IP:{1}, sslStrategy:{2}, port:{3}",
                        aEndPoint.roomProxyServerDNS, aEndPoint.roomProxyServerIP, aEndPoint.sslStrategy,
                        port);
                }
                endPointList.Add(aEndPoint);
            }
            UInt16 timeoutSeconds = msg.ReadUInt16();
            string timeoutMessage = msg.ReadString();

            byte endPointStrategy = msg.ReadByte();
            byte endPointCnt = msg.ReadByte();
            m_logger.Log(LogSeverity.INFO, LogCategory.CatNetwork, "numPorts = {0}, timeoutSeconds = {1}, timeoutMessage[{2}], endPointStrategy = {3}, endPointCnt = {4} ",
                numPorts, timeoutSeconds, timeoutMessage, endPointStrategy, endPointCnt);
            // Additional endpoints each carry their own DNS name, IP, TLS strategy and port list,
            // and are appended after the first.
            for (int i = 0; i < endPointCnt; i++)
            {
                RoomConnectionEndPoint anotherEndPoint = new RoomConnectionEndPoint();
                anotherEndPoint.roomProxyServerDNS = msg.ReadString();
                anotherEndPoint.roomProxyServerIP = msg.ReadString();
                anotherEndPoint.sslStrategy = (Util.SslStrategy)msg.ReadByte();
                byte numOfPorts = msg.ReadByte();
                for (int j = 0; j < numOfPorts; j++)
                {
                    ushort port = msg.ReadUInt16();
                    m_logger.Log(LogSeverity.INFO, LogCategory.CatNetwork, "{0}: port[{1}] ", j, port);
                    anotherEndPoint.ports.Add(port);
                    m_logger.Log(LogSeverity.INFO, LogCategory.CatNetwork, "Room Endpoint. DNS:{0}, IP:{1}, sslStrategy:{2}, port:{3}",
                        anotherEndPoint.roomProxyServerDNS, anotherEndPoint.roomProxyServerIP, anotherEndPoint.sslStrategy,
                        port);
                }
                endPointList.Add(anotherEndPoint);
            }
            // Participant limit is an optional trailing field and defaults to 0 when absent.
            ushort participantLimit = 0;
            if (msg.HasMoreBytes())
            {
                participantLimit = msg.ReadUInt16();
            }

            // The listener reads these values back in this order, so adding or moving one requires
            // a matching change on the receiving side. The enter timer is passed along raw and
            // then reset.
            ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_MS_ENTER_ROOM_RESPONSE);
            tmsg.Append(roomWindowId);
            tmsg.Append((ulong)roomId);
            tmsg.Append((ulong)ixveDorHash);
            tmsg.Append(roomKey);
            tmsg.Append((string)proxyHost);
            tmsg.Append((string)proxyIp);
            tmsg.Append((string)sessionId);
            tmsg.Append((string)roomName);
            tmsg.Append((string)key);
            tmsg.Append(roomRole);
            tmsg.Append((int)proxy_addr_len);
            tmsg.Append(proxyAddr);
            tmsg.Append(userSettings);
            tmsg.Append((Util.SslStrategy)sslStrategy);
            tmsg.Append((int)enterRoomStartTicks);
            tmsg.Append(timeoutSeconds);
            tmsg.Append(timeoutMessage);
            tmsg.Append(endPointList);
            tmsg.Append(participantLimit);
            tmsg.Append((string)sid);
            Util.SendNonThreadMessage(tmsg, listener, this);
            enterRoomStartTicks = 0;
        }

        /// <summary>
        /// The 16-bit value named message_length is used as the error code. An optional text
        /// follows.
        /// </summary>
        private void Rcv_OP_MS_ENTER_ROOM_REFUSED(ObjectMsg msg)
        {
            msg.ReadUInt64();  // user id
            msg.ReadUInt64();  // room id
            msg.ReadUInt32();  // room window id
            ushort message_length = msg.ReadUInt16();
            m_logger.DLog("ERROR: {0} Mgr Refused to let you in the room", message_length);
            string refuse_msg = "";
            if (msg.HasMoreBytes())
            {
                refuse_msg = msg.ReadString();
            }
            // Code 100 returns before RoomEnterRefused is raised, so subscribers never see this
            // case.
            if (message_length == 100)
            {
                refuse_msg = "Servers restarting.  Please try again.";
                return;
            }

            m_logger.DLog("Enter room refused - error message: {0} ", refuse_msg);
            RoomEnterRefused?.Invoke(this, new RoomEnterRefusedEventArgs { ErrorCode = message_length, ErrorMessage = refuse_msg });
        }

        /// <summary>
        /// Payload for RoomEnterRefused: the numeric refusal code and the text sent by the server,
        /// "" when absent.
        /// </summary>
        public class RoomEnterRefusedEventArgs : EventArgs
        {
            public ushort ErrorCode;               
            public string ErrorMessage;
        }
        public event EventHandler<RoomEnterRefusedEventArgs> RoomEnterRefused;

        /// <summary>
        /// The change byte is compared for exact values, not tested as bit flags. For example, 0x06
        /// requests only the room list, and 0x05 matches no branch.
        /// </summary>
        private void Rcv_OP_USER_INFO_CHANGED(ObjectMsg msg)
        {
            msg.ReadUInt64();  // does not apply to this user
            byte whatChanged = msg.ReadByte();
            m_logger.DLog("ManagerClient.Rcv_OP_USER_INFO_CHANGED() - whatChanged = {0}", whatChanged);

            if (whatChanged == 0x04)  // UserInfo
            {
                m_logger.DLog("ManagerClient.Rcv_OP_USER_INFO_CHANGED() - request UserInfo");
                SendGetUserInfo(true);
            }
            else if (whatChanged == 0x02 || whatChanged == 0x06)  // RoomsOwned or ISO quota change
            {
                m_logger.DLog("ManagerClient.Rcv_OP_USER_INFO_CHANGED() - request rooms list");
                SendGetRooms();
            }
            else if (whatChanged == 0x01)  // Buddies
            {
                SendGetBuddies();
            }
        }

        /// <summary>
        /// The inviter name and room key are optional trailing strings. A missing name falls back
        /// to "Another user" and a missing key to "".
        /// </summary>
        private void Rcv_OP_RECEIVE_ROOM_INVITE(ObjectMsg msg)
        {
            msg.ReadUInt64();  // my userId
            msg.ReadUInt16();
            ulong roomId = msg.ReadUInt64();
            ulong inviterId = msg.ReadUInt64();
            Util.RoomType roomType = (Util.RoomType)msg.ReadByte();
            bool pulled = msg.ReadBool();
            string invitor;
            if (msg.HasMoreBytes())
            {
                invitor = msg.ReadString();
            }
            else
            {
                invitor = "Another user";
            }
            string inRoomKey = "";
            if (msg.HasMoreBytes())
            {
                inRoomKey = msg.ReadString();
            }

            // Only EXPERIENCE rooms map to INVITE; every other room type maps to INVITE_NO_DIALOG.
            Util.RoomEnterType enterType;
            if (roomType == Util.RoomType.EXPERIENCE)
            {
                enterType = Util.RoomEnterType.INVITE;
            }
            else
            {
                enterType = Util.RoomEnterType.INVITE_NO_DIALOG;
            }

            m_logger.DLog("ManagerClient.Rcv_OP_RECEIVE_ROOM_INVITE() - rid = " + roomId.ToString() + ", roomType = " + roomType.ToString() + ", enterType = " + enterType.ToString() + ", invitor = " + invitor + ", roomKey = " + inRoomKey);
            ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TOAST_RECEIVE_ROOM_INVITE);
            tmsg.Append(roomId);
            tmsg.Append(inviterId);
            tmsg.Append(invitor);
            tmsg.Append(roomType);
            tmsg.Append(inRoomKey);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// Token, sequence and one id are skipped. The toast receives the room id first, then the
        /// target user.
        /// </summary>
        private void Rcv_OP_CANCEL_DRAG_INTO_ROOM(ObjectMsg msg)
        {
            msg.ReadGuid();  // Don't care about logon token
            ulong dragToUserId = msg.ReadUInt64();
            msg.ReadUInt16();
            msg.ReadUInt64();
            ulong dragRoomId = msg.ReadUInt64();

            ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TOAST_CANCEL_DRAG_INTO_REQUEST);
            tmsg.Append(dragRoomId);
            tmsg.Append(dragToUserId);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }
        
        /// <summary>
        /// Carries who moved the user, to which room and with what role. The listener is expected
        /// to answer with SendMovedEnterRoom.
        /// </summary>
        private void Rcv_OP_MOVE_TO_ROOM(ObjectMsg msg)
        {
            msg.ReadGuid();  // Don't care about logon token
            msg.ReadUInt64();
            msg.ReadUInt16();
            ulong initiatingUserId = msg.ReadUInt64();
            string initiatorName = msg.ReadString();
            ulong roomId = msg.ReadUInt64();
            ulong xraUserId = msg.ReadUInt64();
            string roomName = msg.ReadString();
            Util.MeetingRoleType assignedRoomRole = (Util.MeetingRoleType)msg.ReadByte();

            ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TOAST_MOVE_TO_ROOM);
            tmsg.Append(initiatingUserId);
            tmsg.Append(initiatorName);
            tmsg.Append(xraUserId);
            tmsg.Append(roomId);
            tmsg.Append(roomName);
            tmsg.Append(assignedRoomRole);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }
        
        /// <summary>
        /// Any room or room-group change reply simply refetches the full room and key list.
        /// </summary>
        private void Rcv_OP_ROOM_RESPONSE()
        {
            SendGetRooms(true);
        }

        private void Rcv_OP_ROOM_GROUP_RESPONSE()
        {
            SendGetRooms(true);
        }

        /// <summary>
        /// Rebuilds the capability map. The indexer is used, so a repeated capability byte keeps
        /// its last location string.
        /// </summary>
        private void Rcv_OP_GetPreAuthenticatedOptionsResponse(ObjectMsg msg)
        {
            if (m_preAuthenticationOptions == null)
            {
                m_preAuthenticationOptions = new Dictionary<byte, string>();
            }
            m_preAuthenticationOptions.Clear();

            msg.ReadGuid();  // device id
            msg.ReadUInt16();  // sequence number
            byte count = msg.ReadByte();
            m_logger.DLog("Rcv_OP_GetPreAuthenticatedOptionsResponse: cnt = {0} ", count);
            for (int i = 0; i < count; ++i)
            {
                byte cap = msg.ReadByte();
                string loc = msg.ReadString();

                m_preAuthenticationOptions[cap] = loc;
            }
        }

        /// <summary>
        /// Passes the trial room name and presence id to the listener.
        /// </summary>
        private void Rcv_OP_GetTryItRoomRequestResponse(ObjectMsg msg)
        {
            msg.ReadGuid();  // device id
            msg.ReadUInt16();  // sequence number
            string roomName = msg.ReadString();
            string onlinePresenceId = msg.ReadString();
            ThreadMessage notify = new ThreadMessage((ushort)ThreadMessage.TOAST_TRY_IT_REQUEST_RESPONSE);

            notify.Append(roomName);
            notify.Append(onlinePresenceId);
            Util.SendNonThreadMessage(notify, listener, this);
        }

        /// <summary>
        /// Registration key for an additional device, with its expiry, passed on for display.
        /// </summary>
        private void Rcv_OP_ADDL_DEVICE_REGKEY_RESPONSE(ObjectMsg msg)
        {
            msg.ReadUInt64();  // user id
            msg.ReadUInt16();  // sequence number
            string regKey = msg.ReadString();
            DateTime expirationDate = msg.ReadDateTime();
            m_logger.DLog("ManagerClient.Rcv_OP_ADDL_DEVICE_REGKEY_RESPONSE(): key = {0}, expire = {1}",
                regKey, expirationDate);

            ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_REGKEY_RESPONSE);
            tmsg.Append(regKey);
            tmsg.Append(expirationDate);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// The organization id is 32 bits wide on the wire. The organization and device names are
        /// passed on for confirmation.
        /// </summary>
        private void Rcv_OP_ADDL_DEVICE_REGISTRATION_PENDING(ObjectMsg msg)
        {
            msg.ReadUInt64();  // user id
            msg.ReadUInt16();  // sequence number
            uint orgId = msg.ReadUInt32();
            string orgName = msg.ReadString();
            string deviceName = msg.ReadString();
            m_logger.DLog("ManagerClient.Rcv_OP_ADDL_DEVICE_REGISTRATION_PENDING(): orgId = {0}, orgName = {1}, deviceName = {2}",
                orgId, orgName, deviceName);

            ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_DEVICE_REG_PENDING);
            tmsg.Append(orgId);
            tmsg.Append(orgName);
            tmsg.Append(deviceName);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// Replaces the organization list with the reply's records, creating the list on first use.
        /// The listener is only told to read organizations again.
        /// </summary>
        private void Rcv_OP_DEVICE_ORGANIZATIONS_RESPONSE(ObjectMsg msg)
        {
            if (organizations == null)
            {
                organizations = new List<OrganizationRecord>();
            }
            organizations.Clear();

            msg.ReadGuid();  // device id
            msg.ReadUInt16();  // sequence number
            UInt16 orgCount = msg.ReadUInt16();
            m_logger.DLog("ManagerClient.Rcv_OP_DEVICE_ORGANIZATIONS_RESPONSE(): orgCount = {0}", orgCount);
            for (int i = 0; i < orgCount; i++)
            {
                OrganizationRecord record = new OrganizationRecord();
                record.RecvOrganization(msg);
                m_logger.DLog("ManagerClient.Rcv_OP_DEVICE_ORGANIZATIONS_RESPONSE(): [{0}] id = {1}, name = {2}, is registration pending = {3}, device name = {4}",
                    i, record.Id, record.OrganizationName, record.IsRegistrationPending, record.DeviceName);
                organizations.Add(record);
            }

            Util.SendNonThreadMessage(new ThreadMessage((ushort)ThreadMessage.TOAST_DEVICE_ORGS_RESPONSE), listener, this);
        }

        /// <summary>
        /// Logged-in variant, keyed by logon token and user id, that asks for a key to register
        /// this device with another organization.
        /// </summary>
        public void SendRequestForAddlDeviceRegistrationKey(string deviceId, string deviceToken, string location)
        {
            m_logger.DLog("ManagerClient.SendRequestForAddlDeviceRegistrationKey()");
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_REQUEST_FOR_ADDL_DEV_REG_KEY);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence number
            msg.SendString(deviceId);
            msg.SendString(deviceToken);
            msg.SendString(location);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// The pre-auth variant identifies the client by instance id because no logon exists yet.
        /// The logged-in variant sends token and user id. A zero pre-auth reply fetches the
        /// organization list.
        /// </summary>
        public void SendCompleteAddlDeviceRegistration(uint organizationId, string deviceId, string deviceToken, byte accept, bool isPreAuth)
        {
            m_logger.DLog("ManagerClient.SendCompleteAddlDeviceRegistration(): orgId = {0}, deviceId = {1}, accept = {2}, deviceToken = {3}, isPreAuth = {4}",
                organizationId, deviceId, accept, deviceToken, isPreAuth);
            ObjectMsg msg = new ObjectMsg(isPreAuth ? ObjectMsg.OP_COMPLETE_ADDL_DEVICE_REG_PREAUTH : ObjectMsg.OP_COMPLETE_ADDL_DEVICE_REG);
            if (isPreAuth)
            {
                msg.SendGuid(m_userRecord.clientInstanceId);
            }
            else
            {
                msg.SendGuid(m_userRecord.logonToken);
                msg.SendUInt64(m_userRecord.userId);
            }
            msg.SendUInt16(0);  // sequence number
            msg.SendString(deviceId);
            msg.SendString(deviceToken);
            msg.SendUInt32(organizationId);
            msg.SendByte(accept);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Pre-auth request, keyed by instance id; the reply fills organizations.
        /// </summary>
        public void SendRequestForDeviceOrganizations(string deviceId, string deviceToken)
        {
            m_logger.DLog("ManagerClient.SendRequestForDeviceOrganizations()");
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_REQUEST_FOR_DEV_ORGS);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence number
            msg.SendString(deviceId);
            msg.SendString(deviceToken);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Records the chosen organization, then signs on with that organization's own device
        /// token. The organizations list must already have been filled by an organizations
        /// response.
        /// </summary>
        public void SendOrganizationLogon(uint organizationId)
        {
            m_logger.DLog("ManagerClient.SendOrganizationLogon(): org id = {0}", organizationId);
            m_userRecord.CurrentOrganizationId = organizationId;

            // get http info needed for the message
            string local_ip = Util.GetLocalIPAddress(m_userRecord.platformCode);

            string org_device_token = "";
            foreach (OrganizationRecord record in organizations)
            {
                if (record.Id == organizationId)
                {
                    org_device_token = record.DeviceToken;
                    break;
                }
            }
            m_logger.DLog("ManagerClient.SendOrganizationLogon: org device token exists? {0}", !String.IsNullOrEmpty(org_device_token));
            // With no matching organization or an empty token, nothing is sent, but
            // CurrentOrganizationId has already been changed.
            if (org_device_token.Length > 0)
            {
                SendDeviceLogon(Util.MyRoomVersion,     //vroom version
                      m_userRecord.clientType,          //clientType    
                     m_userRecord.platformCode,         //platform
                     Util.LogonType.DEVICE_KEY,         //logonType
                    local_ip,                          //hostname/local_ip
                     org_device_token,                  //org device token
                     m_userRecord.clientType.ToString(),//VRG, VRT, vPortal
                     m_userRecord.manufacturer,         //manufacturer
                     m_userRecord.model,          //model
                     m_userRecord.deviceId,             //device_id
                     Guid.Empty);                       //previous logon token
            }
        }


        /// <summary>
        /// Support request from a visitor. Request type 6 carries two extra strings, message and
        /// chat room name. For other types these stay "" and are still appended, so the listener
        /// always reads eight values.
        /// </summary>
        private void Rcv_OP_SUPPORT_AGENT_CLIENT_REQUEST(ObjectMsg msg)
        {
            string sessionInstanceId = msg.ReadString();
            ulong XrId = msg.ReadUInt64();
            ulong roomId = msg.ReadUInt64();
            string visitorName = msg.ReadString();
            string visitorId = msg.ReadString();
            ushort requestType = msg.ReadUInt16();
            string visitorMessage = "";
            string chatRoomName = "";
            if (requestType == 6) {
                visitorMessage = msg.ReadString();
                chatRoomName = msg.ReadString();
            }
            m_logger.DLog("ManagerClient Support Agent Request from {0}", visitorId);
            ThreadMessage notify = new ThreadMessage((ushort)ThreadMessage.TM_SUPPORT_AGENT_CLIENT_REQUEST);

            notify.Append(sessionInstanceId);
            notify.Append(XrId);
            notify.Append(roomId);
            notify.Append(visitorName);
            notify.Append(visitorId);
            notify.Append(requestType);
            notify.Append(visitorMessage);
            notify.Append(chatRoomName);
            Util.SendNonThreadMessage(notify, listener, this);
        }

        /// <summary>
        /// The logon token goes as a string here, not a Guid. The yes/no byte is widened to 16
        /// bits, and the sequence comes last rather than after the user id.
        /// </summary>
        public void SendSupportAgentClientResponse(string aInstanceId, ulong aRoomId, byte aYesNo, ushort requestType)
        {
            m_logger.DLog("ManagerClient.SendSupportAgentClientResponse");
            ObjectMsg msg = new ObjectMsg((ushort) ObjectMsg.OP_SUPPORT_AGENT_CLIENT_RESPONSE);
            msg.SendString(aInstanceId);
            msg.SendString(m_userRecord.logonToken.ToString());
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt64(aRoomId);
            msg.SendUInt16(aYesNo);
            msg.SendUInt16(0); // sequence id
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Sent on every successful handshake, before any logon, with the mapped language and
        /// client identity.
        /// </summary>
        public void SendGetClientUrls()
        {
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_GET_CLIENT_URLS);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  
            string lang = m_userRecord.lang;
            if (String.Compare(lang, "zh") == 0)
            {
                msg.SendString("zh-cn");
            }
            else if (String.Compare(lang, "zh_zho") == 0)
            {
                msg.SendString("zh-tw");
            }
            else
            {
                msg.SendString(lang);
            }
            msg.SendByte((byte)m_userRecord.clientType);
            msg.SendByte((byte)m_userRecord.platformCode);
            msg.SendString(Util.MyRoomVersion);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// The map is replaced completely by the reply's name/value pairs, then the listener is
        /// notified to read clientUrls.
        /// </summary>
        private void Rcv_OP_GET_CLIENT_URLS_RESPONSE(ObjectMsg msg)
        {
            msg.ReadGuid();

            msg.ReadUInt16();  // sequence number
            ushort numUrls = msg.ReadUInt16();
            clientUrls.Clear();
            for (int i = 0; i < numUrls; i++)
            {
                string name = msg.ReadString();
                string value = msg.ReadString();
                clientUrls.Add(name, value);
            }
            Util.SendNonThreadMessage(new ThreadMessage((ushort)ThreadMessage.TOAST_GET_CLIENT_URLS), listener, this);
        }

        /// <summary>
        /// Starts a portal-based logon for an email address. The logon timer runs until
        /// Rcv_OP_SETUP_PORTAL_LOGON_RESP clears it.
        /// </summary>
        public void SendSetupPortalLogon(string emailAddress)
        {
            m_logger.DLog("ManagerClient.SendSetupPortalLogon");
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_SETUP_PORTAL_LOGON);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence number
            msg.SendString(emailAddress);
            msg.SendByte((byte)m_userRecord.clientType);
            msg.SendByte((byte)m_userRecord.platformCode);
            msg.SendString(Util.MyRoomVersion);
            string lang = m_userRecord.lang;
            if (String.Compare(lang, "zh") == 0)
            {
                msg.SendString("zh-cn");
            }
            else if (String.Compare(lang, "zh_zho") == 0)
            {
                msg.SendString("zh-tw");
            }
            else
            {
                msg.SendString(lang);
            }
            logonStartTicks = Environment.TickCount;
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Clears the logon timer without reporting a metric. The portal URL and the two keys are
        /// passed on in wire order.
        /// </summary>
        private void Rcv_OP_SETUP_PORTAL_LOGON_RESP(ObjectMsg msg)
        {
            logonStartTicks = 0;
            m_logger.DLog("ManagerClient.Rcv_OP_SETUP_PORTAL_LOGON_RESP");
            msg.ReadGuid();
            msg.ReadUInt16();  // sequence number
            string portalUrl = msg.ReadString();
            string logonKey = msg.ReadString();
            string AuthenticationKey = msg.ReadString();

            ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_SETUP_PORTAL_LOGON_RESP);
            tmsg.Append(portalUrl);
            tmsg.Append(logonKey);
            tmsg.Append(AuthenticationKey);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }
        /// <summary>
        /// Used by OnManagerConnected when an email exists but no federated keys. Empty
        /// placeholders fill the token, device token and device type fields.
        /// </summary>
        public void SendGetAccountLogonInfo(string emailAddress)
        {
            m_logger.DLog("ManagerClient.SendGetAccountLogonInfo");
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_GET_ACCT_LOGON_INFO);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence number
            msg.SendString(emailAddress);
            msg.SendByte((byte)m_userRecord.clientType);
            msg.SendByte((byte)m_userRecord.platformCode);
            msg.SendString(Util.MyRoomVersion);
            msg.SendGuid(Guid.Empty);  // logonToken
            string local_ip = Util.GetLocalIPAddress(m_userRecord.platformCode);
            msg.SendString(local_ip);
            msg.SendString("");  // deviceToken
            msg.SendString("");  // deviceType
            string lang = m_userRecord.lang;
            if (String.Compare(lang, "zh") == 0)
            {
                msg.SendString("zh-cn");
            }
            else if (String.Compare(lang, "zh_zho") == 0)
            {
                msg.SendString("zh-tw");
            }
            else
            {
                msg.SendString(lang);
            }
            logonStartTicks = Environment.TickCount;
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Returns the account name, authentication strategy and a gateway string. The logon timer
        /// is cleared without reporting a metric.
        /// </summary>
        private void Rcv_OP_GET_ACCT_LOGON_INFO_RESP(ObjectMsg msg)
        {
            logonStartTicks = 0;
            msg.ReadGuid();
            msg.ReadUInt16();  // sequence number
            string accountName = msg.ReadString();
            Util.AuthenticationStrategy authStrategy = (Util.AuthenticationStrategy) msg.ReadByte();
            string msg_gw = msg.ReadString();
            m_logger.DLog("ManagerClient.Rcv_OP_GET_ACCT_LOGON_INFO_RESP - authStrategy = {0}", authStrategy);

            ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_ACCT_LOGON_INFO_RESP);
            tmsg.Append(accountName);
            tmsg.Append(authStrategy);
            tmsg.Append(msg_gw);

            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// Result of an authorization attempt: account name, 16-bit response code and gateway,
        /// passed on in that order.
        /// </summary>
        private void Rcv_OP_AUTHORIZATION_RESP(ObjectMsg msg)
        {
            logonStartTicks = 0;
            msg.ReadGuid();
            msg.ReadUInt16();  // sequence number
            string accountName = msg.ReadString();
            UInt16 responseCode = msg.ReadUInt16();
            string newGateway = msg.ReadString();
            m_logger.DLog("ManagerClient.Rcv_OP_AUTHORIZATION_RESP - responseCode = {0}", responseCode);

            ThreadMessage tmsg = new ThreadMessage((ushort)ThreadMessage.TOAST_AUTHORIZATION_RESP);
            tmsg.Append(accountName);
            tmsg.Append(responseCode);
            tmsg.Append(newGateway);

            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// Completes a federated logon with the stored logon and authentication keys. The real
        /// mapped language is the last field, after a placeholder empty string and an empty Guid.
        /// </summary>
        public void SendCompleteServerSideLogon()
        {
            m_logger.DLog("ManagerClient.SendCompleteServerSideLogon");
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_COMPLETE_SERVER_SIDE_LOGON);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence number
            msg.SendString(m_userRecord.FederatedIdLogonKey);
            msg.SendString(m_userRecord.FederatedIdAuthenticationKey);
            msg.SendByte((byte)m_userRecord.clientType);
            msg.SendByte((byte)m_userRecord.platformCode);
            msg.SendString(Util.MyRoomVersion);
            msg.SendGuid(Guid.Empty);  // logonToken
            string local_ip = Util.GetLocalIPAddress(m_userRecord.platformCode);
            msg.SendString(local_ip);
            msg.SendString("");  // deviceToken
            msg.SendString("");  // deviceType
            msg.SendString("");  // lang
            msg.SendGuid(Guid.Empty);  // UNUSED
            string lang = m_userRecord.lang;
            if (String.Compare(lang, "zh") == 0)
            {
                msg.SendString("zh-cn");
            }
            else if (String.Compare(lang, "zh_zho") == 0)
            {
                msg.SendString("zh-tw");
            }
            else
            {
                msg.SendString(lang);
            }
            logonStartTicks = Environment.TickCount;
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Reports a failed federated logon. The details dictionary is serialized with
        /// Newtonsoft.Json, so one entry "a"/"b" is sent as {"a":"b"}.
        /// </summary>
        public void SendFederatedIdentityFailed(string emailAddress, DateTime logonAttemptUTC, Int16 logonResult, Util.LogonType logonType, Dictionary<string, string> detailsJson)
        {
            m_logger.DLog("ManagerClient.SendFederatedIdentityFailed: email[{0}], startTime[{1}], logon result[{2}] ", emailAddress, logonAttemptUTC, logonResult);
            ObjectMsg msg = new ObjectMsg((ushort)ObjectMsg.OP_FEDERATED_ID_LOGON_FAILED);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendString(emailAddress);
            msg.SendDateTime(logonAttemptUTC);    // UTC date time
            msg.SendInt16(logonResult);
            string local_ip = Util.GetLocalIPAddress(m_userRecord.platformCode);
            msg.SendString(local_ip);
            msg.SendString("");  // deviceToken
            msg.SendByte((byte)logonType);
            msg.SendByte((byte)m_userRecord.clientType);
            msg.SendByte((byte)m_userRecord.platformCode);
            msg.SendString(Util.MyRoomVersion);
            msg.SendString(m_userRecord.osVersion);
            string serializedObject = Newtonsoft.Json.JsonConvert.SerializeObject(detailsJson);
            m_logger.DLog("ManagerClient.SendFederatedIdentityFailed: details json[{0}]", serializedObject);
            msg.SendString(serializedObject);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// Sends the email stored on the user record, not a parameter, keyed by instance id.
        /// </summary>
        public void SendResendEmailValidation()
        {
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_RESEND_EMAIL_VALIDATION);
            msg.SendGuid(m_userRecord.clientInstanceId);
            msg.SendUInt16(0);  // sequence number
            msg.SendString(userRecord.email);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// The favourite flag is sent as a bool after the room id.
        /// </summary>
        public void SendChangeRoomFavoriteStatus(ulong roomId, bool isFavorite)
        {
            m_logger.DLog("ManagerClient.SendChangeRoomFavoriteStatus(): roomId = {0}, isFavorite = {1} ", roomId, isFavorite);
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_ROOM_FAVORITE_STATUS);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence number
            msg.SendUInt64(roomId);
            msg.SendBool(isFavorite);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// All fields are read, but the decline is shown only when this user started the drag.
        /// </summary>
        private void Rcv_OP_DECLINE_DRAG_INTO_ROOM(ObjectMsg msg)
        {
            msg.ReadGuid();  // Don't care about logon token
            ulong dragToUserId = msg.ReadUInt64();
            msg.ReadUInt16();
            ulong dragFromUserId = msg.ReadUInt64();
            ulong dragRoomId = msg.ReadUInt64();
            string initiatorName = msg.ReadString();

            if (dragFromUserId == userRecord.userId)
            {
                ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TM_INVITE_DECLINED);
                tmsg.Append(dragRoomId);
                tmsg.Append(dragToUserId);
                tmsg.Append(initiatorName);
                Util.SendNonThreadMessage(tmsg, listener, this);
            }
        }

        /// <summary>
        /// Wire order is URL type then item id, the reverse of the parameter order. The reply
        /// arrives as OP_URL_FOR_LONG_ITEM.
        /// </summary>
        public void SendGetUrlForLongItem(ulong itemId, ushort urlType)
        {
            m_logger.DLog("SendGetUrlForLongItem: itemId = {0}, urlType = {1} ", itemId, urlType);
            ObjectMsg msg = new ObjectMsg(ObjectMsg.OP_GET_URL_FOR_LONG_ITEM);
            msg.SendGuid(m_userRecord.logonToken);
            msg.SendUInt64(m_userRecord.userId);
            msg.SendUInt16(0);  // sequence number
            msg.SendUInt16(urlType);
            msg.SendUInt64(itemId);
            SendNetworkMessage(msg);
        }

        /// <summary>
        /// The user id, URL type, item id and server name are forwarded in wire order.
        /// </summary>
        private void Rcv_OP_URL_FOR_LONG_ITEM(ObjectMsg msg)
        {
            ulong userId = msg.ReadUInt64();
            msg.ReadUInt16();  // sequence number
            UInt16 urlType = msg.ReadUInt16();
            ulong itemId = msg.ReadUInt64();
            string serverName = msg.ReadString();

            ThreadMessage tmsg = new ThreadMessage(ThreadMessage.TM_URL_FOR_LONG_ITEM);
            tmsg.Append(userId);
            tmsg.Append(urlType);
            tmsg.Append(itemId);
            tmsg.Append(serverName);
            Util.SendNonThreadMessage(tmsg, listener, this);
        }

        /// <summary>
        /// Linear scan by room id over the view models.
        /// </summary>
        private bool RoomModelContainsItem(ulong roomId)
        {
            for (int i = 0; i < roomModel.Count; i++)
            {
                if (roomModel[i].roomRecord.rid == roomId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first record with the room id, or null. Rcv_OP_GET_ROOM_KEYS_RESPONSE_V2
        /// relies on null to build a detached record.
        /// </summary>
        public RoomRecord GetRoomRecord (ulong roomId)
        {
            for (int i = 0; i < roomModel.Count; i++)
            {
                if (roomModel[i].roomRecord.rid == roomId)
                {
                    return roomModel[i].roomRecord;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes only the first match. The room-list handlers call it before every add, which
        /// keeps at most one entry per rid.
        /// </summary>
        private bool RemoveItemFromRoomModel(ulong roomId)
        {
            for (int i = 0; i < roomModel.Count; i++)
            {
                if (roomModel[i].roomRecord.rid == roomId)
                {
                    roomModel.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Filled only by the room-list responses, which clear and rebuild all three lists.
        /// </summary>
        public List<RoomGroupRecord> roomGroups { get; set; }
        /// <summary>
        /// Sorted by RoomCompare after each rebuild. CheckForExpiredKeyRooms removes expired key
        /// rooms from it.
        /// </summary>
        public List<RoomViewModel> roomModel { get; set; }
        /// <summary>
        /// Rooms offered to this user by an owner whose ownerStatus is not "0"; they are kept out
        /// of roomModel.
        /// </summary>
        public List<RoomRecord> offeredRooms { get; set; }

        /// <summary>
        /// Counts rooms whose ownerStatus is exactly "0", the same value the room-list handlers use
        /// to keep offered rooms in the main model.
        /// </summary>
        public int OwnedRoomsCount()
        {
            return roomModel.Where(r => r.roomRecord.ownerStatus == "0").Count();
        }

        /// <summary>
        /// Takes the first user setting with id 5003 and converts its value with Convert.ToInt32.
        /// With no such setting, the result is 0.
        /// </summary>
        public int MaxOwnedRoomsAllowed()
        {
            int roomsAllowed = 0;
            // get from user settings
            IEnumerable<UserSetting> setting = m_userRecord.userSettings.Where(u => u.m_settingId == 5003);
            if (setting != null && setting.Count() > 0)
            {
                roomsAllowed = Convert.ToInt32(setting.ElementAt(0).m_settingValue);
            }
            return roomsAllowed;
        }

        /// <summary>
        /// Setting this also changes how room-key replies are handled: while it is null they are
        /// forwarded raw to listener.
        /// </summary>
        public void SetVclientInterface(IVclientManagerInterface aVclientInterface)
        {
            vclientApi = aVclientInterface;
        }

        /// <summary>
        /// True only when the last pre-authentication options reply contained capability 1. It is
        /// false before any reply and right after a new request clears the map.
        /// </summary>
        public bool IsTryItAvailable()
        {
            bool tryIt = false;
            if (m_preAuthenticationOptions != null)
            {
                tryIt = m_preAuthenticationOptions.ContainsKey(1);
            }
            m_logger.DLog("IsTryItAvailable? {0} ", tryIt);
            return tryIt;
        }

        /// <summary>
        /// Replaced only in the constructor. RecvBuddies and presence updates mutate it in place.
        /// </summary>
        public BuddyRecord buddyRecord { get; set; }
    }
}
