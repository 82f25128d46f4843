/*
 * Manages one client's connection to a meeting room and the background events that connection
 * raises. BeginConnect unpacks the room's entry data and starts a staggered race of SSL TCP probes
 * to every listed endpoint port and a tunnelled port-443 proxy. Each probe reports back as a
 * thread message; the first one to finish setup becomes the room's TCP link, and losers are
 * stopped and recorded as connection statistics. Outgoing traffic is routed per message to P2P,
 * UDP or TCP. Socket callbacks and timer ticks are posted to the captured synchronization context,
 * so OnThreadMessage handles them one at a time on the owning thread, including the periodic
 * network health reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using Base;
using static Base.Util;
using Base.Content;
using Metrics = Base.Metrics;
using System.Net.NetworkInformation;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using static Vclient.SubscriptionManager;
using static Vclient.RoomStream;
using Newtonsoft.Json;
using System.Net.Http;
using System.Linq.Expressions;

using System.Security.Authentication;
using System.Security.Cryptography;


namespace Vclient
{
    public partial class RoomClient : IMessageReceiver, IDisposable
    {
        #region class variables

        /// <summary>
        /// Shared by every RoomClient in the process; health calculations never reset it and
        /// instead keep their own snapshots and subtract them from it.
        /// </summary>
        private static int _totalVideoFramesSent;

        /// <summary>
        /// Read by the 5- and 30-second health intervals, which take the difference from their last
        /// snapshot to get frames sent in that interval.
        /// </summary>
        public static int TotalVideoFramesSent
        {
            get { return _totalVideoFramesSent; }
        }

        /// <summary>
        /// Static counter bump; every instance sees the same total.
        /// </summary>
        public static void IncrementTotalVideoFramesSent()
        {
            _totalVideoFramesSent++;
        }

        private UserRecord m_userRecord;               // reference to user properties
        private ILogger m_logger;

        // Media codec for the local camera we're sending
        public MediaCodec cameraCodecInUse;
        private MediaCodec _bestCodec = MediaCodec.h264;

        public List<ImageInfo> m_roomImages = new List<ImageInfo>();
        public List<ColorInfo> m_roomColors = new List<ColorInfo>();

        #region list of knowns for quicker compare
        /// <summary>
        /// Kept as a prebuilt list so items can be matched against it without rebuilding it.
        /// </summary>
        public List<IdentifiableItem> identifiableKeywords;
        #endregion

        /// <summary>
        /// One-shot helper for batched subitem requests; the postDelaySubitem handler disposes it
        /// and sets it to null after flushing the pending list.
        /// </summary>
        private System.Timers.Timer delaySubitemTimer;
        /// <summary>
        /// Created on the first probe win with a 5000 ms auto-reset interval, and reused on later
        /// reconnects; stopped when the active TCP link is lost or the client is disposed.
        /// </summary>
        private System.Timers.Timer networkHealthCalcTimer;

        private IVclientRoomInterface vclientApi;

        // state variables

        // connection state

        private bool requestedSelectedItemChange = false;

        // tcp
        private TcpP2PSocket m_tcp_cipher_client;
        /// <summary>
        /// The probe that won the connection race; null until a probe's setupProc message arrives
        /// and again after its connectionClosed message, which is what HaveTCP and the TCP send
        /// path test.
        /// </summary>
        private SslTcpClient m_tcp_client;
        /// <summary>
        /// Only meaningful once IsValid is true; SendNetworkMessage falls back to TCP while it is
        /// null or not yet valid.
        /// </summary>
        private UdpSocket m_udp_client;
        // list of probe attempts, each one to a different target server
        List<SslTcpClient> probes = new List<SslTcpClient>();

        // to be able to post back to primary thread
        private System.Threading.SynchronizationContext m_syncContext;

        // this is the handle of the thread that owns us (might be null)
        private IMessageReceiver m_threadOwner;

        // information we'll need (most come from enter room DB call) 

        private uint roomWindowId;
        /// <summary>
        /// Packed into the crypto verify request and the UDP socket, and logged with every probe.
        /// </summary>
        public ulong roomId;
        private RoomType m_roomType;
        private RoomEnterType m_roomEnterType;
        public ulong m_inviteeId; //when enter room type is private
        private ulong m_chatBuddyId; // when enter room type is 1:1 chat
        private ulong eventId;
        /// <summary>
        /// Passed to the UDP socket so datagrams use the same room key received in BeginConnect.
        /// </summary>
        private byte[] encryptionKey;
        private string esDNS;
        private string esIPstr;
        /// <summary>
        /// Resolved address used for the port-443 proxy probe and for UDP; taken from esDNS when
        /// set, otherwise from esIPstr.
        /// </summary>
        public string ES;
        /// <summary>
        /// Sent as the last field of the cryptoSeqVerifyReQ message once the cipher socket reports
        /// setup.
        /// </summary>
        private string roomEntryToken;

        public string defaultRoomName;
        private string quickKey;

        private MeetingRoleType meetingRole;
        private bool m_recording = false;
        public bool m_resolveIssueInProgress = false;

        public ushort m_maxRecordingMinutes;
        public int permissionCount;
        /// <summary>
        /// Raw permission bytes from the enter-room message; cleared to null on Dispose.
        /// </summary>
        public byte[] permissions = null;
        public PermState overrideMicPerm;
        public PermState overrideVideoPerm;

        private List<UserSetting> userSettings;

        public string m_friendly_name = null;

        /// <summary>
        /// Destination port for StartRoomUdp; it is 0 until something assigns the room's UDP port.
        /// </summary>
        ushort m_roomUdpPort = 0;
        private Guid roomToken;

        private RoomStream m_stream;
        /// <summary>
        /// Next free per-stream id; starts at IndividualStreamsBase because ids 0-15 are reserved
        /// for predefined streams.
        /// </summary>
        private ushort m_nextStreamId;




        /// <summary>
        /// Only written through SetSpeakerState in this class.
        /// </summary>
        private bool speakerEnabled = false; // gets set properly on EnterRoom

        private ContentCache cache;

        /// <summary>
        /// Set when Dispose starts; setupProc messages are ignored afterwards and a closed active
        /// link is logged as a normal shutdown instead of being reported as a lost connection.
        /// </summary>
        private bool shuttingDownOnPurpose = false;





        // Control Sharing

        public ulong m_requestorShareScreenUserId;

        public ulong m_AVRC_pendingControllerId;
        public ulong m_AVRC_ControllerId;
        public bool m_autoGrantControl;

        public List<UserRecord> users = new List<UserRecord>();


        Guid contentFolder = Guid.Empty;
        /// <summary>
        /// Ids of subitems already known to be current; cleared on Dispose along with the pending
        /// query lists below.
        /// </summary>
        List<Guid> subItemsHaveLatest = new List<Guid>();
        List<Guid> pendingSubItemQueries = new List<Guid>();
        List<Guid> pendingItemQueries = new List<Guid>();
        List<Guid> pendingDataQueries = new List<Guid>();

        /// <summary>
        /// Guarded by a lock because it is filled and drained from different threads; the
        /// postDelaySubitem handler requests every queued entry and then empties it.
        /// </summary>
        List<DBSubItem> delaySubItemList = new List<DBSubItem>();

        /// <summary>
        /// The selected item and the current content item are tracked separately and can differ.
        /// </summary>
        private Guid selectedItem = Guid.Empty; // id of item that is selected (not the same as 'current item')
        private Guid nextSelectedItem = Guid.Empty;

        private Guid currentContentID = Guid.Empty; // content for large content window
        private Guid centerContentID = Guid.Empty; // content for small top window
        private Guid leftContentID = Guid.Empty;      // content for small bottom window
        private Guid startupContentID = Guid.Empty;
        public CONTENT_TYPE m_centerContentType = CONTENT_TYPE.unknown;
        public CONTENT_TYPE m_leftContentType = CONTENT_TYPE.unknown;
        /// <summary>
        /// Timers for measuring how long content and its GUI take to start up.
        /// </summary>
        private Stopwatch contentStartUpTime = new Stopwatch();
        private Stopwatch contentGUIstartUpTime = new Stopwatch();

        // NOTE: 88KB causes LOH and frag issues
        private int uploadChunkSize = 8000;             //  8KB + overhead is better behavior for WAN upload

        private byte[] uploadBuffer;
        private int uploadBufferPos;
        private Guid m_uploadingContentId = Guid.Empty;

        #region foo

        public string m_roomLayout = "";

        #endregion

        public bool bTranslateChat = false;
        public string textTranslationToken;
        public DateTime translationTokenExpiration = DateTime.MinValue;

        // Speech to Text
        private SpeechRequestProvider speechProvider;
        private SpeechKeyType speechKeyType;

        /// <summary>
        /// Spacing in milliseconds between successive probe start times; BeginConnect resets it to
        /// 10 and raises any smaller supplied value to 10.
        /// </summary>
        private ushort m_connectionOffsetMS = 10;

        /// <summary>
        /// Zero disables the room connect timeout; otherwise BeginConnect arms m_rmConnectTimer for
        /// this many seconds.
        /// </summary>
        private ushort m_rmConnectTimeoutSeconds;
        private string m_rmConnectTimeoutErrorMsg = "";
        /// <summary>
        /// One-shot timer (AutoReset false) that fires OnRmConnectTimeout; created once and
        /// restarted by each BeginConnect.
        /// </summary>
        private System.Timers.Timer m_rmConnectTimer;

        public SslStrategy m_sslStrategy;
        #region p2p
        private bool m_p2pMode = false;
        private P2P m_p2p;
        public string m_myRemoteIpAddress = null;
        #endregion p2p

        #region Instrumentation support
        private readonly Metrics.RoomCounters m_instrumentation;
        /// <summary>
        /// Tick count passed in with BeginConnect; reset to 0 when the active room connection is
        /// lost.
        /// </summary>
        int enterRoomStartTicks = 0;

        /// <summary>
        /// Snapshot of TotalVideoFramesSent at the last 5-second health tick.
        /// </summary>
        int fiveSecondVideoFrames;
        /// <summary>
        /// Previous 5-second result, fed back into Health for the next tick.
        /// </summary>
        RoomUserHealth fiveSecondHealth;
        readonly Metrics.RoomCountedInterval _measurement5SecInterval;

        int thirtySecondVideoFrames;
        RoomUserHealth thirtySecondHealth;
        readonly Metrics.RoomCountedInterval _measurement30SecInterval;

        /// <summary>
        /// Accumulates lost connections from each 30-second interval and is zeroed every 60th tick,
        /// that is roughly every five minutes.
        /// </summary>
        int lostConnectionsInLastFiveMinutes = 0;

        /// <summary>
        /// Counts 5-second health ticks; multiples of 6 trigger the 30-second report and multiples
        /// of 60 reset the five-minute loss window.
        /// </summary>
        int measurementIntervalCount = 0;

        /// <summary>
        /// Previous readings of cumulative counters, so each 30-second report sends only the change
        /// since the last one.
        /// </summary>
        private ulong m_previousAudioGaps;
        private long m_previousBytesReceived;
        private long m_previousAudioBytesReceived;
        private long m_previousVideoBytesReceived;
        private int m_previousLostTCPconx;
        private int m_previousLostUDPconx;
        #endregion


        // Connection attempt statistics
        private List<ConnectionAttempt> m_connectionAttempts = new List<ConnectionAttempt>();

        /// <summary>
        /// Must be constructed on the thread whose SynchronizationContext should run the message
        /// handlers; if that context is null, messages go to threadOwner instead, and with neither
        /// they are dropped.
        /// </summary>
        public RoomClient(UserRecord userRecord, IVclientRoomInterface aVclientInterface, IMessageReceiver threadOwner = null, ILogger logger = null)
        {

            m_userRecord = userRecord;
            // Falls back to the shared logger when none is injected.
            m_logger = logger ?? Logger.GetLogger();
            vclientApi = aVclientInterface;

            m_threadOwner = threadOwner;

            // could capture them here if RoomClient were running on our WinForms 
            // thread - but since we're running on another background thread, we
            // need a way to pass references of the objects the chat thread needs on
            // to the chat thread itself.

            // capture it

            m_syncContext = SynchronizationContext.Current;

            m_tcp_cipher_client = null;
            m_tcp_client = null;
            m_udp_client = null;
            m_recording = false;
            m_resolveIssueInProgress = false;
#region p2p
            // P2P is created up front but is only used for sends once m_p2pMode is on and it
            // reports connected.
            m_p2p = new P2P(this);
#endregion p2p

            m_instrumentation = new Metrics.RoomCounters();

            // Starting both snapshots at the current global total means the first health intervals
            // count only frames sent after this client was created.
            fiveSecondVideoFrames = thirtySecondVideoFrames = TotalVideoFramesSent;

            fiveSecondHealth = thirtySecondHealth = RoomUserHealth.RUH_NotAvailable;
            _measurement5SecInterval = new Metrics.RoomCountedInterval(m_instrumentation);
            _measurement30SecInterval = new Metrics.RoomCountedInterval(m_instrumentation);

            // Stream queue shares the instrumentation's stream counters, so queued traffic shows
            // up in the same metrics.
            m_stream = new RoomStream(this, m_instrumentation.StreamCounters);

            // we use ids 0-15 for our "pre-defined" streams.
            m_nextStreamId = (ushort)MessageConnection.StreamConnectionId.IndividualStreamsBase;

            // View models are created here so Dispose can clear them without null checks.
            cache = new ContentCache();
            contentModel = new List<ContentViewModel>();
            chatModel = new ObservableCollection<ChatViewModel>();
            taskViewModel = new List<TaskViewModel>();
            // Default until BeginConnect overwrites it with the strategy from the enter-room
            // message.
            m_sslStrategy = SslStrategy.TLS12;
        }

        #region Dispose Pattern Implementation
        //---------------------DISPOSE PATTERN IMPLEMENTATION---------------------//
        // Reference: https://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.100).aspx
        // Dispose() calls Dispose(true)
        public void Dispose()
        {
            // Suppressing finalization after the explicit dispose keeps the finalizer from logging
            // this instance as undisposed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reached only if Dispose was never called; it logs the leak and calls Dispose(false),
        /// which releases nothing because every cleanup step is under the disposing branch.
        /// </summary>
        ~RoomClient()
        {
            DisposeUtils.LogUndisposed(this);
            Dispose(false);
        }

        // NOTE: Dispose(bool disposing) is executed in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.

        protected virtual void Dispose(bool disposing)
        {
            // If disposing equals true, dispose all managed
            // and unmanaged resources.
            if (disposing)
            {
                // Release disposable objects used by this instance here.

                shuttingDownOnPurpose = true;

                // Timers are stopped before the sockets so no new health or subitem messages are
                // posted during teardown.
                if (delaySubitemTimer != null)
                {
                    delaySubitemTimer.Stop();
                    delaySubitemTimer.Dispose();
                    delaySubitemTimer = null;
                }

                if (networkHealthCalcTimer != null)
                {
                    networkHealthCalcTimer.Stop();
                    networkHealthCalcTimer.Dispose();
                    networkHealthCalcTimer = null;
                }


#region p2p
                if (m_p2p != null)
                {
                    m_p2p.Dispose();
                    m_p2p = null;
                }
#endregion

                // Pending probes are stopped before the winning TCP client; each StopThread waits
                // up to 5000, so teardown can block for several such waits.
                StopAllProbes();

                // Release managed resources
                if (m_stream != null)
                {
                    // The stream queue is disposed before the TCP client it sends through.
                    m_stream.Dispose();
                    m_stream = null;
                }

                if (m_tcp_cipher_client != null)
                {
                    m_tcp_cipher_client.ShutDown();
                    m_tcp_cipher_client = null;
                }

                // Stopping the active client produces a connectionClosed message; because the flag
                // is already set, that message is logged as a normal shutdown.
                if (m_tcp_client != null)
                {
                    // 1 second is too soon for this to finish in most cases
                    m_tcp_client.StopThread(5000);
                    m_tcp_client = null;
                }
                if (m_udp_client != null)
                {
                    m_udp_client.StopThread(5000);
                    m_udp_client = null;
                }
                // Collections are cleared rather than set to null, so late messages that touch
                // them do not hit null references.
                taskViewModel.Clear();
                chatModel.Clear();
                contentModel.Clear();
                users.Clear();
                subItemsHaveLatest.Clear();
                pendingSubItemQueries.Clear();
                pendingItemQueries.Clear();
                pendingDataQueries.Clear();
                permissions = null;

                if (m_rmConnectTimer != null)
                {
                    m_rmConnectTimer.Stop();
                    m_rmConnectTimer.Dispose();
                    m_rmConnectTimer = null;
                }

            }
        }

        #endregion Dispose Pattern Implementation

        public UserRecord userRecord
        {
            get { return m_userRecord; }
        }

        /// <summary>
        /// Coparticipants count as participants here.
        /// </summary>
        public bool isParticipant()
        {
            return m_userRecord.currentMeetingRole == MeetingRoleType.participant || m_userRecord.currentMeetingRole == MeetingRoleType.coparticipant;
        }

        /// <summary>
        /// Whether we are shutting down via ShutDownThreads function.
        /// </summary>
        /// <returns></returns>
        public bool isClosing()
        {
            return shuttingDownOnPurpose;
        }

        /// <summary>
        /// Staggers probe start times by the number of probes already queued, including the one
        /// just added. With the default 10 ms offset, the first probe gets 10*(1-1)=0, raised to
        /// the 1 ms minimum, and the third probe gets 10*(3-1)=20 ms.
        /// </summary>
        private int getDelayTime()
        {
            int n = probes.Count;

            // Uses probes.Count after the caller has added the new probe, so the first probe gets
            // a zero product.
            int nDelayTime = m_connectionOffsetMS * (n - 1);
            if (nDelayTime < 1) nDelayTime = 1;
            if (nDelayTime > 10000) nDelayTime = 1000;

            return nDelayTime;

        }

        /// <summary>
        /// Starts one delayed SSL connect attempt and, if the loaded settings name a usable manual
        /// proxy, a second attempt through it; errors are logged, never thrown.
        /// </summary>
        private void StartProbe(string server, int port, SslStrategy _sslStrategy)
        {
            try
            {
                SslTcpClient c;

                // The true flag creates a direct probe; BeginConnect's 443 probe passes a third
                // flag for proxy mode.
                c = new SslTcpClient(this, true);
                c.m_sslStrategy = _sslStrategy;

                m_logger.DLog($"Try to connect to rId {roomId}, roomName {defaultRoomName}, ES {server}, port {port}");
                string windowName = string.Format("rid:{0}, roomName:{1}, port:{2}, Socket", roomId, defaultRoomName, port);
                // Added before getDelayTime so the delay counts this probe, and before connecting
                // so its setup or close message can find it in probes.
                probes.Add(c);
                int nDelayTime = getDelayTime();

                m_logger.DLog($"delay probe {probes.Count} by {nDelayTime} ms");
                // Returns immediately; the outcome arrives later as a setupProc or
                // connectionClosed thread message.
                c.DelayConnect(
                               nDelayTime,
                               server,
                               port,
                               windowName
                              );

                // If we have a vclient.custom.proxysettings file, we're told use that proxy and 
                // try it...

                IVSettings vsettings = VSettings.load(false);
                // The settings are loaded again for every endpoint port, so each direct probe can
                // get its own manual-proxy twin.
                if (vsettings != null)
                {
                    string sProxyHost = vsettings.ProxyHost;
                    string sProxyPort = vsettings.ProxyPort;
                    int iProxyPort = 0;

                    // Both host and port must be present and the port must parse as an integer;
                    // otherwise no proxy probe is added.
                    if (!string.IsNullOrEmpty(sProxyHost) && !string.IsNullOrEmpty(sProxyPort)
                        && int.TryParse(sProxyPort, out iProxyPort))
                    {
                        m_logger.DLog($"Room. Try Manual Proxy {sProxyHost} {iProxyPort}");

                        // The proxy host and port go to the constructor, while DelayConnect still
                        // names the room server as the final target.
                        SslTcpClient c2 = new SslTcpClient(this, sProxyHost, iProxyPort);
                        c2.m_sslStrategy = m_sslStrategy;
                        probes.Add(c2);
                        nDelayTime = getDelayTime();
                        c2.DelayConnect(
                                        nDelayTime,
                                        server,
                                        port,
                                        "Room Manual Proxy Socket Thread"
                                       );

                    }
                }

            }
            catch (Exception e)
            {
                m_logger.e(LogCategory.Error, e);
            }
        }

        /// <summary>
        /// Takes probes off the front one at a time and stops each, leaving the list empty for the
        /// next connection race.
        /// </summary>
        private void StopAllProbes()
        {
            // Each probe is removed before StopThread is called, so a close message it raises
            // later finds no list entry and is neither counted as an extra probe nor recorded as
            // an attempt.
            while (probes.Count > 0)
            {
                var probe = probes[0];
                probes.RemoveAt(0);
                probe.StopThread(5000);
            }
            probes.Clear();
        }

        /// <summary>
        /// Reads its arguments by position, so the sender must append them in exactly this order,
        /// with the connection offset and room layout as optional trailing values. It then tears
        /// down any earlier connection and starts a fresh probe race.
        /// </summary>
        public void BeginConnect(ThreadMessage e)
        {
            // Each NextMessage call consumes the next appended value; a wrong count or type here
            // throws an InvalidCastException.
            roomWindowId = (uint)e.NextMessage();
            roomId = (ulong)e.NextMessage();
            eventId = (ulong)e.NextMessage();
            encryptionKey = (byte[])e.NextMessage();

            esDNS = (string)e.NextMessage();
            esIPstr = (string)e.NextMessage();

            roomEntryToken = (string)e.NextMessage();

            defaultRoomName = (string)e.NextMessage();
            quickKey = (string)e.NextMessage();

            meetingRole = (MeetingRoleType)e.NextMessage();
            m_userRecord.SetCurrentMeetingRole(meetingRole);
            // Permission count and bytes arrive as separate values.
            permissionCount = (int)e.NextMessage();
            permissions = (byte[])e.NextMessage();
            userSettings = (List<UserSetting>)e.NextMessage();
            m_sslStrategy = (SslStrategy)e.NextMessage();
            enterRoomStartTicks = (int)e.NextMessage();
            m_rmConnectTimeoutSeconds = (ushort)e.NextMessage();
            m_rmConnectTimeoutErrorMsg = (string)e.NextMessage();

            // Every port of every endpoint becomes a probe, so two endpoints with three ports each
            // start six direct probes, plus any manual-proxy probes and the 443 proxy probe.
            List<RoomConnectionEndPoint> endPoints = (List<RoomConnectionEndPoint>)e.NextMessage();

            // Reset first so an older message without the optional offset does not keep the
            // previous room's value.
            m_connectionOffsetMS = 10;
            if (e.HasMore())
                m_connectionOffsetMS = (ushort)e.NextMessage();

            // Enforces a 10 ms minimum spacing, so a supplied 0 or 5 becomes 10.
            if (m_connectionOffsetMS < 10)
                m_connectionOffsetMS = 10;

            // Keeps the previous layout string when the message does not carry one.
            if (e.HasMore())
                m_roomLayout = (string)e.NextMessage();

            Logger.DLog("RoomClient.BeginConnect: timeout seconds = {0}, message = {1}",
                        m_rmConnectTimeoutSeconds, m_rmConnectTimeoutErrorMsg);

            // Old probes and clients are stopped before new ones start, so a late setupProc from a
            // previous attempt cannot become the winner.
            StopAllProbes();

            // The cipher socket uses ShutDown rather than a timed thread stop.
            if (m_tcp_cipher_client != null)
            {
                m_tcp_cipher_client.ShutDown();
                m_tcp_cipher_client = null;
            }

            // Clearing m_tcp_client reopens the race, because the next probe setup only wins while
            // it is null.
            if (m_tcp_client != null)
            {
                // 1 second is too soon for this to finish
                m_tcp_client.StopThread(5000);
                m_tcp_client = null;
            }

            // Logs the endpoint count; the per-port loop below starts one probe for each port of
            // each endpoint.
            Logger.DLog("RoomClient.BeginConnect: endPoints.Count = {0}", endPoints.Count);

            // Probes started here get increasing delays in loop order, so earlier endpoints and
            // ports are tried slightly sooner.
            foreach (RoomConnectionEndPoint endPoint in endPoints)
            {
                foreach (ushort port in endPoint.ports)
                {
                    // Always prefer to use dns. Don't resolve dns in vClient
                    string server = endPoint.roomProxyServerDNS;
                    // The DNS name is used when present, otherwise the IP; an endpoint with
                    // neither is skipped.
                    if (string.IsNullOrEmpty(server))
                        server = endPoint.roomProxyServerIP;
                    if (!string.IsNullOrEmpty(server))
                    {
                        Logger.DLog("RoomClient.BeginConnect: start probe - rmProxyServer[{0}], port[{1}], sslStrategy[{2}]... ", server, port, endPoint.sslStrategy);
                        StartProbe(server, port, endPoint.sslStrategy);
                    }
                }
            }

            // We will function better with dns addresses - vclient will resolve to an ip once, and 
            // that will reduce traffic at the server.  Currently, each "connect" results in a best-effort 
            // hostname lookup and reverse dns lookup.

            if (esDNS != null)
                ES = esDNS;
            else if (esIPstr != null)
                ES = esIPstr;
            else
            {
                // When no ES address is known, BeginConnect returns here, so the 443 proxy probe
                // and the connect timeout are not started, though the endpoint probes above
                // already run.
                m_logger.DLog("ERROR: ES address is Empty.");
                return;
            }

            // Use proxy mode to try an SSL connection by tunneling over standard web
            // ports if direct connection is blocked by a firewall.

            string windowName2 = string.Format("rid:{0}, roomName:{1}, port:{2}, ProxySocket", roomId, defaultRoomName, 443);
            {
                // The extra true flag puts this probe in proxy mode, tunnelling to ES on port 443,
                // and it joins the same race.
                SslTcpClient c2 = new SslTcpClient(this, true, true);
                c2.m_sslStrategy = m_sslStrategy;

                probes.Add(c2);
                int nDelayTime = getDelayTime();

                c2.DelayConnect(
                                nDelayTime,
                                ES,
                                443,
                                windowName2
                               );
            }

            // A timeout of 30 seconds gives an Interval of 30000 ms; the timer fires once unless
            // BeginConnect restarts it.
            if(this.m_rmConnectTimeoutSeconds != 0)
            {
                if (m_rmConnectTimer == null)
                {
                    m_rmConnectTimer = new System.Timers.Timer();
                    m_rmConnectTimer.Elapsed += new ElapsedEventHandler(OnRmConnectTimeout);
                    m_rmConnectTimer.AutoReset = false;
                }

                m_logger.DLog("start room connect timer[{0} seconds]", m_rmConnectTimeoutSeconds);
                m_rmConnectTimer.Interval = m_rmConnectTimeoutSeconds * 1000;
                m_rmConnectTimer.Start();
            }

        }

        public void StartRoomUdp()
        {
            // An existing valid UDP socket is kept as is.
            if (HaveUDP())
                return;

            // if for whatever reason we already have one, kill it.

            if (m_udp_client != null)
            {
                m_udp_client.StopThread(5000);
                m_udp_client = null;
            }

            // The UDP socket gets the room key, room id and user id from BeginConnect, and targets
            // ES on m_roomUdpPort.
            m_udp_client = new UdpSocket(this, encryptionKey, roomId, m_userRecord.userId);
            // always use DNS when possible ( handles Amazon dynamic IP dilemma ). Don't resolve dns in vClient
            m_udp_client.Connect(ES, (int)m_roomUdpPort, "Room_UDP_Thread");
        }

        /// <summary>
        /// Turns UDP off, tells the server, and notifies the UI so it can update.
        /// </summary>
        public void StopRoomUdp()
        {
            if (m_udp_client != null)
            {
                m_udp_client.StopThread(5000);
                m_udp_client = null;
            }

            // no more sending udp messages nor receiving their callbacks

            ObjectMsg m = new ObjectMsg((ushort)Vclient.OpCodes.udpRejected);
            // The rejection goes over TCP: the UDP client is already null, and only udpMpdu
            // opcodes use UDP anyway.
            SendNetworkMessage(m);

            // send VIE event so the UI can update
            vclientApi.OnUDPstatus();
        }

        private void StartRoomTcpCipher()
        {
        }

        public void SetSpeakerState(bool enable)
        {
            speakerEnabled = enable;
        }

        /// <summary>
        /// Post-increment: returns the current id and advances the counter, so the first call
        /// returns IndividualStreamsBase.
        /// </summary>
        public ushort NextStreamId()
        {
            return m_nextStreamId++;
        }
        /// <summary>
        /// Returns the id the next NextStreamId call will hand out, not the last one issued.
        /// </summary>
        public ushort CurrentStreamId()
        {
            return m_nextStreamId;
        }

        /// <summary>
        /// Asks whichever transport would carry the stream: P2P when P2P mode is on and connected,
        /// otherwise the room stream queue; with no stream it returns false.
        /// </summary>
        public bool hasSpace(ushort streamId)
        {
            if(m_p2pMode && m_p2p != null && m_p2p.IsConnected())
            {
                return m_p2p.hasSpace(streamId);
            }

            // Without a RoomStream there is no send buffer, so callers see no space.
            return (m_stream != null) ? m_stream.hasSpace(streamId) : false;
        }

        // p2p status from clientApi to vclientApi (save it as member variable later, probably, so OnP2Pstatus can be wrapped)
        public void P2PAvailable(bool on)
        {
            vclientApi.OnP2Pstatus(on);
        }

        /// <summary>
        /// Stream requests bypass the server over P2P only when P2P mode is on and connected and no
        /// issue resolution or recording is active; anything else is queued through the owning
        /// thread.
        /// </summary>
        public void StreamMessage(ushort streamId, ObjectMsg msg)
        {
            // Only the two stream request opcodes may use P2P; every other message takes the
            // thread-message path.
            if(m_p2p != null && !m_resolveIssueInProgress && !m_recording && m_p2pMode && (msg.OpCode == (ushort)Vclient.OpCodes.tcpMessageStreamFromClientReQ || msg.OpCode == (ushort)Vclient.OpCodes.tcpMessageStreamFromServerReQ) && m_p2p.IsConnected())
            {
                m_p2p.StreamMessage(streamId, msg);
            }
            else
            {

                // Posting instead of calling m_stream directly keeps stream queue access on the
                // owning thread, where the streamMsg handler adds it.
                ThreadMessage tmsgx = new ThreadMessage((int)ThreadOpcodes.streamMsg);
                tmsgx.Append(streamId);
                tmsgx.Append(msg);
                PostThreadMessage(tmsgx);
            }

        }

        public void SendNetworkMessage(ObjectMsg msg)
        {

            // the scenario in which we aren't both p2pMode and IsConnected is only during a connect.
            // or if we are trying to fix a p2p issue.
            if(!m_resolveIssueInProgress && !m_recording && m_p2pMode && msg.OpCode == (ushort)Vclient.OpCodes.udpMpdu && m_p2p.IsConnected())
            {
                // Returns here, so this message is not counted in the UDP or TCP instrumentation.
                m_p2p.SendNetworkMessage(msg);
                return;
            }
            // IsValid is checked, so udpMpdu falls back to TCP while UDP is still connecting or
            // has failed.
            if (m_udp_client != null && msg.OpCode == (ushort)Vclient.OpCodes.udpMpdu && m_udp_client.IsValid())
            {
                m_instrumentation.SentUdp(msg.MessageLength);
                m_udp_client.SendNetworkMessage(msg);
            }
            else if (m_tcp_client != null)
            {
                m_instrumentation.SentTcp(msg.MessageLength);
                m_tcp_client.SendNetworkMessage(msg);
            }
        }

        public void PostThreadMessage(ThreadMessage tmsg)
        {
            // we should have made sure sync context is present when we were created
            // and because we might have been created by a non GUI thread.
            if (m_syncContext != null)
            {
                // Post queues the call asynchronously on the captured context, so handlers run in
                // arrival order on that thread rather than on socket or timer threads.
                m_syncContext.Post(handleThreadMsg, tmsg);
            }
            else if (m_threadOwner != null) // hopefully this never needs to happen
            {
                // The owner needs a target to route the message back; this client is filled in
                // only when the sender left it empty.
                if (tmsg.target == null)
                    tmsg.target = this;     // not useful, but what else can we do?
                m_threadOwner.PostThreadMessage(tmsg);
            }

        }



        /// <summary>
        /// Entry point that the synchronization context invokes for each posted message.
        /// </summary>
        public void handleThreadMsg(object state)    // runs on current thread
        {
            ThreadMessage tmsg = (ThreadMessage)state;

            OnThreadMessage(tmsg);
        }

        /// <summary>
        /// Returns true if there is a UDP connection to the ES.  Direct (non-proxied) 
        /// connections only.
        /// </summary>
        /// <returns></returns>
        public bool HaveUDP()
        {
            return (m_udp_client != null && m_udp_client.IsValid());
        }

        /// <summary>
        /// Returns true if there is a TCP connection to the ES.  Proxy 
        /// connections are considered as TCP connections.
        /// </summary>
        /// <returns></returns>
        public bool HaveTCP()
        {
            // True only after a probe has won the race and is still connected; proxied links count
            // as TCP.
            return (m_tcp_client != null && m_tcp_client.IsConnected());
        }

        /// <summary>
        /// Returns true if there is a P2P connection to another participant.
        /// </summary>
        /// <returns></returns>
        public bool HaveP2P()
        {
            // Requires all three conditions, so P2P can exist and be connected while this still
            // returns false because P2P mode is off.
            return (m_p2p != null && m_p2pMode && m_p2p.IsConnected());
        }

        /// <summary>
        /// Dispatches posted messages by opcode: probe and cipher setup, socket closures, network
        /// and stream messages, delayed subitem flushes, recording timeouts and health ticks. Any
        /// exception is logged, so one bad message does not stop later messages.
        /// </summary>
        public void OnThreadMessage(ThreadMessage tmsg)
        {
            try
            {
                // The sender is the first appended value; a null sender is ignored.
                if (tmsg.m_opcode == (int)ThreadOpcodes.setupProc)
                {
                    object m = tmsg.NextMessage();
                    if (m == null)
                        return;

                    // Setups that arrive after Dispose started are ignored, so a late probe cannot
                    // become the active link during teardown.
                    if (shuttingDownOnPurpose)
                    {
                        return;
                    }

                    // The exact runtime type is compared, so a subclass of either socket type
                    // matches neither branch.
                    if (m.GetType() == typeof(TcpP2PSocket))
                    {
                        //Wait for this event to enable the Nagel algorithms
                        var client = (TcpP2PSocket)m;
                        // Setup from a cipher socket that is no longer current is ignored.
                        if (m_tcp_cipher_client == client)
                        {
                            m_logger.DLog("TCP Cipher Validated.");

                            if (m_tcp_cipher_client != null)
                            {
                                // Nagle is turned off only after the socket reports setup, before
                                // the first request is sent.
                                m_tcp_cipher_client.TurnOffNagel();     // more packets/sec, but they are smaller

                                // The verify request carries room id, user id and entry token, in
                                // that order.
                                ObjectMsg m1 = new ObjectMsg((ushort)Vclient.OpCodes.cryptoSeqVerifyReQ);
                                m1.SendUInt64(roomId);
                                m1.SendUInt64(userRecord.userId);
                                m1.SendString(roomEntryToken);
                                m_tcp_cipher_client.SendNetworkMessage(m1);
                            }
                        }
                    }
                    else if (m.GetType() == typeof(SslTcpClient))
                    {
                        // Removed whether it wins or loses, so probes.Count reaches zero once
                        // every attempt has been resolved.
                        SslTcpClient tcpc = (SslTcpClient)m;
                        probes.Remove(tcpc);

                        // Each probe result is recorded once; the 16-bit casts fit this telemetry
                        // record's field sizes.
                        var ca = new ConnectionAttempt
                        {
                            dns = tcpc.m_target,
                            port = (ushort)tcpc.m_port,
                            proxy = tcpc.m_useProxy ? (byte)1 : (byte)0,
                            connection_time_ms = (ushort)tcpc.m_connectionTimeMs,
                            ping_time_ms = (ushort)tcpc.m_pingTimeMs
                        };

                        // First setup wins; m_tcp_client stays set until that connection closes or
                        // BeginConnect clears it.
                        if (m_tcp_client == null)
                        {
                            // won!
                            ca.result = ConxResult.Winner;

                            // Assigned before OnConnectedToES so that TCP sends made from inside
                            // it use the new link.
                            m_tcp_client = tcpc;
                            m_logger.DLog($"Room Probe Winner. rId {roomId}, server {tcpc.m_target}, port {tcpc.m_port} ");

                            OnConnectedToES();

                            // Health ticks start only after a connection exists, so every interval
                            // measures a live link.
                            if (networkHealthCalcTimer == null)
                            {
                                networkHealthCalcTimer = new System.Timers.Timer(5000);
                                networkHealthCalcTimer.Elapsed += new ElapsedEventHandler(OnCalculateNetworkHealth);
                                networkHealthCalcTimer.AutoReset = true;
                            }
                            networkHealthCalcTimer.Start();
                        }
                        else
                        {
                            // Later probes are stopped with the same 5000 wait used elsewhere;
                            // their later close message finds no list entry and is not recorded a
                            // second time.
                            m_logger.DLog($"Room Probe too slow.");

                            ca.result = ConxResult.Abandoned;

                            // we lost the race, so shut this guy down
                            tcpc.StopThread(5000);
                        }
                        // Race statistics are sent once, when the last outstanding probe has
                        // either won, lost or closed.
                        m_connectionAttempts.Add(ca);

                        m_logger.Log(LogSeverity.Info, LogCategory.Telemetry, "Room probe connected - result = {0}, probes cnt = {1} ", ca.result, probes.Count);
                        if (probes.Count == 0)
                            SendRoomConnectionStats();

                    }
                }
                else if (tmsg.m_opcode == (int)ThreadOpcodes.udpReady)
                {
                    // Both UDP ready and UDP closed only prompt the UI to reread the status.
                    m_logger.DLog("Connected to Room with UDP socket.");
                    vclientApi.OnUDPstatus();
                }
                else if (tmsg.m_opcode == (int)ThreadOpcodes.udpClosed)
                {
                    vclientApi.OnUDPstatus();
                }
                else if (tmsg.m_opcode == (int)ThreadOpcodes.connectionClosed)
                {
                    // The closed socket is the first appended value.
                    object m = tmsg.NextMessage();
                    if (m.GetType() == typeof(TcpP2PSocket))
                    {
                        // Only the current cipher socket is cleared; a close from an older one is
                        // ignored.
                        if ((TcpP2PSocket)m == m_tcp_cipher_client)
                        {
                            m_tcp_cipher_client = null;
                            m_logger.DLog("TCP Cipher Lost Connection.");
                        }
                    }
                    else if (m.GetType() == typeof(SslTcpClient))
                    {
                        SslTcpClient tcpc = (SslTcpClient)m;

                        if (tcpc == null)
                            return;

                        // True only for a probe that never won; probes already stopped or removed
                        // return false.
                        bool isExtraProbe = probes.Remove(tcpc);    // if not found, we are stuck in the "Extra" connection state

                        // Losing the active link also ends P2P mode and stops health ticks, and
                        // the UI is told unless Dispose is in progress.
                        if (tcpc == m_tcp_client)
                        {
                            // Cleared first so HaveTCP turns false and sends stop using the closed
                            // client.
                            m_tcp_client = null;
                            TurnOffP2Pmode();

                            if (!shuttingDownOnPurpose)
                            {
                                m_logger.DLog("Room Error:  Lost Connection.");
                                m_instrumentation.TcpLost();
                                // Zeroing the start ticks keeps a later reconnect from being timed
                                // from the original room entry.
                                enterRoomStartTicks = 0;
                                vclientApi.OnLostRoomConnection();
                            }
                            else
                                m_logger.DLog("Normal Room shutdown.");

                            if (networkHealthCalcTimer != null)
                                networkHealthCalcTimer.Stop();
                        }
                        else if (isExtraProbe)
                        {
                            // Failure reasons take precedence: an SSL failure wins over a
                            // direct-connect failure, and a probe with neither is recorded as
                            // closed by the client.
                            var ca = new ConnectionAttempt
                            {
                                dns = tcpc.m_target,
                                port = (ushort)tcpc.m_port,
                                proxy = tcpc.m_useProxy ? (byte)1 : (byte)0,
                                connection_time_ms = (ushort)tcpc.m_connectionTimeMs,
                                ping_time_ms = (ushort)tcpc.m_pingTimeMs,
                                result = ConxResult.ClosedByClient
                            };
                            if (tcpc.m_isSslFailed)
                                ca.result = ConxResult.FailSSL;
                            else if (tcpc.m_isDirectConnectFailed)
                                ca.result = ConxResult.FailConnection;

                            m_connectionAttempts.Add(ca);
                            m_logger.Log(LogSeverity.Info, LogCategory.Telemetry, "Unused room probe closed - result = {0}, probes cnt = {1} ", ca.result, probes.Count);
                        }
                        // The race ends when the last probe closes, even if no probe ever won.
                        if (probes.Count == 0)
                            SendRoomConnectionStats();
                    }
                    // Called for every closure, including cipher sockets, so the UI always rereads
                    // the transport status.
                    vclientApi.OnUDPstatus();

                }
                else if (tmsg.m_opcode == (int)ThreadOpcodes.networkMessage)
                {
                    OnNetworkMessage((ObjectMsg)tmsg.NextMessage());
                }
                else if (tmsg.m_opcode == (int)ThreadOpcodes.streamMsg)
                {
                    // Stream messages need both the queue and a live TCP link; otherwise they are
                    // dropped with a warning.
                    if (m_stream != null && m_tcp_client != null)
                    {
                        ushort idm = (ushort)tmsg.NextMessage();
                        ObjectMsg msg = (ObjectMsg)tmsg.NextMessage();
                        m_stream.AddMessage(idm, msg);
                    }
                    else
                    {
                        m_logger.Log(LogSeverity.Warn, LogCategory.Telemetry, "Unable to send stream msg ");
                    }
                }


                // client has requested a delay between requesting each subitem
                // just to ease the spinner
                //
                if (tmsg.m_opcode == (int)ThreadOpcodes.postDelaySubitem)
                {
                    // Checked outside the else-if chain above, but since opcodes differ only one
                    // branch handles a given message.
                    lock (delaySubItemList)
                    {
                        foreach (DBSubItem dbSubItem in delaySubItemList)
                        {
                            // Each queued subitem is requested on the user's content stream.
                            AddSubItem(dbSubItem, m_userRecord.contentStreamId);
                        }
                        delaySubItemList.Clear();

                        if (delaySubitemTimer != null)
                        {
                            delaySubitemTimer.Stop();
                            delaySubitemTimer.Dispose();
                            delaySubitemTimer = null;
                        }
                    }
                }
                else if (tmsg.m_opcode == (int)ThreadOpcodes.timeoutGetRecordingURLDisplay)
                {
                    // Only relays the recording URL timeout to the client API.
                    vclientApi.OnGetRecordingURLTimeout();
                }
                else if (tmsg.m_opcode == (int)ThreadOpcodes.calculateRoomNetworkHealth)
                {
                    // Has its own catch so a failing health tick is logged under Error and later
                    // ticks keep running.
                    try
                    {
                        // A 5-second tick makes 60 ticks about five minutes; the window resets on
                        // ticks 0, 60, 120 and so on.
                        if (measurementIntervalCount % 60 == 0)
                            lostConnectionsInLastFiveMinutes = 0;

                        // The 5-second interval is updated on every tick; the 30-second one only
                        // on multiples of 6.
                        _measurement5SecInterval.Update();

                        // The global frame total is read once per tick so both intervals subtract
                        // from the same value.
                        int total = TotalVideoFramesSent;
                        int videoThisInterval = total - fiveSecondVideoFrames;
                        fiveSecondVideoFrames = total;

                        ulong audioGaps = 0;


                        // True on ticks 0, 6, 12 and so on, so the first 30-second report is sent
                        // on the very first tick.
                        if (measurementIntervalCount % 6 == 0)
                        {
                            // Each counter is cumulative: the delta since the last report is sent
                            // and the current value saved. For example, a reading of 900000 after
                            // 600000 reports 300000 bytes.
                            long bytesReceived = m_instrumentation.BytesReceived;
                            int bytesReceivedThisInterval = (int)(bytesReceived - m_previousBytesReceived);
                            m_previousBytesReceived = bytesReceived;

                            long audioBytesReceived = m_instrumentation.AudioBytesReceived;
                            int audioBytesReceivedThisInterval = (int)(audioBytesReceived - m_previousAudioBytesReceived);
                            m_previousAudioBytesReceived = audioBytesReceived;

                            long videoBytesReceived = m_instrumentation.VideoBytesReceived;
                            int videoBytesReceivedThisInterval = (int)(videoBytesReceived - m_previousVideoBytesReceived);
                            m_previousVideoBytesReceived = videoBytesReceived;

                            int lostTcpConnections = m_instrumentation.LostTcpConnections;
                            int lostTcpThisInt = lostTcpConnections - m_previousLostTCPconx;
                            m_previousLostTCPconx = lostTcpConnections;

                            int lostUdpConnections = m_instrumentation.LostUdpConnections;
                            int lostUdpThisInt = lostUdpConnections - m_previousLostUDPconx;
                            m_previousLostUDPconx = lostUdpConnections;

                            // The ping average covers only pings since the last 30-second report,
                            // because the samples are cleared right after.
                            int tcpAveragePing = (int)m_instrumentation.Pings.Average;
                            m_instrumentation.Pings.Clear();

                            // Audio gaps come from the client API as a running total and are
                            // turned into a per-interval difference like the others.
                            audioGaps = vclientApi.GetAudioGaps();
                            int audioGapsThisInterval = (int)(audioGaps - m_previousAudioGaps);
                            m_previousAudioGaps = audioGaps;

                            // Frame count for this 30-second window, passed to Health along with
                            // the interval length.
                            int framesThisInterval = total - thirtySecondVideoFrames;
                            thirtySecondVideoFrames = total;

                            // Lost connections in this 30-second interval are added to the
                            // five-minute window before health is graded.
                            _measurement30SecInterval.Update();
                            lostConnectionsInLastFiveMinutes += _measurement30SecInterval.LostConnections;

                            // The previous 30-second health goes in as the last argument.
                            RoomUserHealth uhealth = Health(_measurement30SecInterval, framesThisInterval, 30, thirtySecondHealth);
                            // Any lost connection in the last five minutes lowers the grade one
                            // enum step, but never when it is already RUH_Bad or below.
                            if(uhealth> RoomUserHealth.RUH_Bad && lostConnectionsInLastFiveMinutes > 0)
                            {
                                uhealth--;//Times network dropped at last 5 minutes, connection health sholud not be reported good.
                            }

                            // These seven metrics go to the server together with the 30-second
                            // health.
                            List<Metrics.MetricValue> values = new List<Metrics.MetricValue>();
                            values.Add(new Metrics.MetricValue(Metrics.Id.OutputAudioGapsCount, (int)audioGapsThisInterval));
                            values.Add(new Metrics.MetricValue(Metrics.Id.BytesPerSecAudioRx, (int)audioBytesReceivedThisInterval));
                            values.Add(new Metrics.MetricValue(Metrics.Id.BytesPerSecVideoRx, (int)videoBytesReceivedThisInterval));
                            values.Add(new Metrics.MetricValue(Metrics.Id.BytesPerSecRx, (int)bytesReceivedThisInterval));
                            values.Add(new Metrics.MetricValue(Metrics.Id.LostTCPcxn, lostTcpThisInt));
                            values.Add(new Metrics.MetricValue(Metrics.Id.LostUDPcxn, lostUdpThisInt));
                            values.Add(new Metrics.MetricValue(Metrics.Id.AverageTcpPingMs, tcpAveragePing));

                            // The 30-second result goes to the server; the 5-second result below
                            // only goes to the UI.
                            SendHealth(uhealth, values);
                            thirtySecondHealth = uhealth;
                        }
                        // Graded from the 5-second interval and its frame count, using the
                        // previous 5-second health.
                        RoomUserHealth health = Health(_measurement5SecInterval, videoThisInterval, 5, fiveSecondHealth);

                        vclientApi.OnNetworkHealth(health);

                        fiveSecondHealth = health;

                        // Incremented last, so the modulo checks above see 0 on the first tick.
                        measurementIntervalCount++;
                    }
                    catch (Exception e)
                    {
                        m_logger.e(LogCategory.Error, e);
                    }
                }
            }
            catch (Exception e)
            {
                // The outer catch logs under Telemetry; the health branch catches its own errors
                // first.
                m_logger.e(LogCategory.Telemetry, e);
            }

        }
        /// <summary>
        /// Timer callbacks run on a pool thread, so the tick is posted and the health calculation
        /// runs on the owning thread.
        /// </summary>
        void OnCalculateNetworkHealth(object source, ElapsedEventArgs e)
        {
            ThreadMessage tmsg = new ThreadMessage((int)ThreadOpcodes.calculateRoomNetworkHealth);
            PostThreadMessage(tmsg);
        }
        #endregion
    }
}
