/*
 * Runs a direct TCP link between this client and one buddy, arranged through messages relayed by
 * the room client. Begin (inviting side) or Invited (invited side) resets all state, starts a
 * listener and a P2PStream, and sends the peer this side's addresses and listening port. The
 * invited side also dials out at once, so two sockets can exist: m_tcp_client for the outgoing
 * link and m_svr_socket for an accepted one. Socket events arrive as ThreadMessages posted to the
 * synchronization context captured at construction, where OnThreadMessage updates those two fields
 * and reports availability to the room client. Incoming blob traffic goes to the stream and other
 * messages pass up to the room client.
 */
using Base;
using static Base.Logger;
using System;
using System.Linq;
using System.Threading;
using System.Net;

namespace Vclient
{
    /// <summary>
    /// Passed as this to the listener, the sockets and the stream, so their events and messages
    /// come back through the methods below.
    /// </summary>
    public class P2P :Base.IMessageReceiver,IDisposable
    {
        /// <summary>
        /// Captured from the constructing thread; if that thread had no context it stays null and
        /// PostThreadMessage drops every event.
        /// </summary>
        SynchronizationContext m_syncContext = null;

        Base.TcpServer m_server = null;
        /// <summary>
        /// Incoming link: the first socket reported CONNECTED that is not m_tcp_client.
        /// </summary>
        Base.TcpP2PSocket m_svr_socket = null;
        /// <summary>
        /// Outgoing link created by ConnectAsClient.
        /// </summary>
        Base.TcpP2PSocket m_tcp_client = null;
        P2PStream m_stream = null;
        RoomClient m_roomClient = null;
        /// <summary>
        /// Kept so ConnectAsClient creates sockets with the same key the listener was given; Clean
        /// does not clear it.
        /// </summary>
        private byte[] m_encryptionKey = null;
        /// <summary>
        /// Counts accepted incoming connections for logging only; it is never reset.
        /// </summary>
        private int numconx = 0;

        /// <summary>
        /// Zero means no session; set by Begin and Invited, reset by Clean.
        /// </summary>
        ulong m_buddyId = 0;

        public P2P(RoomClient roomClient)
        {
            m_roomClient = roomClient;
            m_syncContext = SynchronizationContext.Current;

        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// The finalizer only logs and calls Dispose(false), which releases nothing, so sockets
        /// close only through an explicit Dispose or End.
        /// </summary>
        ~P2P() {
            DisposeUtils.LogUndisposed( this );
            Dispose( false );
        }

        protected virtual void Dispose( bool disposing) {
            if( disposing) {
                Clean();
            }
        }

        /// <summary>
        /// Tears down the stream, then the listener, then both sockets, nulling each field so a
        /// repeated call does nothing. Begin and Invited call it first so a new session never
        /// inherits sockets from the previous one.
        /// </summary>
        void Clean()
        {
            if (m_stream is not null) {
                m_stream.Dispose();
                m_stream = null;
            }
            if (m_server is not null) {
                m_server.Dispose();
                m_server = null;
            }
            if (m_svr_socket is not null) {
                m_svr_socket.ShutDown();
                m_svr_socket = null;
            }
            if (m_tcp_client is not null) {
                m_tcp_client.ShutDown();
                m_tcp_client = null;
            }
            m_buddyId = 0;
        }

        public void Begin(string myRemoteIpAddress, byte[] encryptionKey, ulong buddyId)
        {
            Clean();
            m_buddyId = buddyId;
            m_encryptionKey = encryptionKey;
            m_stream = new P2PStream(this);

            m_server = new Base.TcpServer( this, encryptionKey, m_roomClient.roomId, m_roomClient.userRecord.userId);
            // The listener's port comes back here and is the port the peer is told to connect to.
            int p2pMyPort = m_server.StartListening(" ", 0);
            DLog("Begin P2P. Send OP_P2P_INVITE_V2 to {0}", buddyId);

            IPAddress MyInternalIP = (IPAddress)null;
            IPAddress MyExternalIP = (IPAddress)null;

            try
            {
                string str = Base.Util.GetLocalIPAddress(m_roomClient.userRecord.platformCode);
                DLog("P2P.Begin - about to parse this IP: {0}", (object)str);
                MyInternalIP = IPAddress.Parse(str);
                MyExternalIP = IPAddress.Parse(myRemoteIpAddress);
            }
            catch (Exception ex)
            {
                ex.ToString();
                DLog("above IP string cannot be parsed---abandoning this P2P attempt");
                // On a parse failure nothing is sent, but the stream and listener created above
                // stay in place until the next Clean.
                return;
            }
            // Fields are written positionally, so this order is the wire layout: own id, buddy id,
            // a zero byte, internal IP with two zero shorts, external IP with two zero shorts,
            // listening port, platform code, version string.
            ObjectMsg Message = new ObjectMsg((ushort)14058);
            Message.SendUInt64(m_roomClient.userRecord.userId);
            Message.SendUInt64(buddyId);
            Message.SendByte((byte)0);
            Message.SendIPAddress(MyInternalIP);
            Message.SendUInt16((ushort)0);
            Message.SendUInt16((ushort)0);
            Message.SendIPAddress(MyExternalIP);
            Message.SendUInt16((ushort)0);
            Message.SendUInt16((ushort)0);
            Message.SendUInt16((ushort)p2pMyPort);
            Message.SendByte((byte)m_roomClient.userRecord.platformCode);
            Message.SendString(Util.MyRoomVersion);
            m_roomClient.SendNetworkMessage(Message);

        }

        public void End()
        {
            Clean();
        }

        /// <summary>
        /// Answers an invite with the same setup as Begin, then a reply and an immediate outgoing
        /// connection to the buddy's advertised address and port.
        /// </summary>
        public void Invited(System.Net.IPAddress buddyIP, int buddyPort, byte[] encryptionKey, ulong buddyId)
        {
            Clean();
            m_buddyId = buddyId;
            m_encryptionKey = encryptionKey;
            m_stream = new P2PStream(this);
            m_server = new Base.TcpServer(this, encryptionKey, m_roomClient.roomId, m_roomClient.userRecord.userId);
            int p2pMyPort = m_server.StartListening(" ", 0);

            DLog("P2P Invited. Send OP_P2P_ACCEPT to {0}", buddyId);

            string myLocalIpAddress = Util.GetLocalIPAddress(m_roomClient.userRecord.platformCode);
            // If parsing fails below, IPAddress.None remains and the reply is still sent with it
            // in both address slots.
            IPAddress myIP = IPAddress.None;
            try
            {
                myIP = IPAddress.Parse(myLocalIpAddress);
            }
            catch (Exception ex)
            {
                DLog("exception with IPAddress" + ex.ToString());
            }

            ObjectMsg Message = new ObjectMsg((ushort)14054);
            // Unlike Begin, the buddy id comes first and the own id second, and nothing follows
            // the port.
            Message.SendUInt64(buddyId);
            Message.SendUInt64(m_roomClient.userRecord.userId);
            Message.SendByte((byte)0);
            Message.SendIPAddress(myIP);
            Message.SendUInt16((ushort)0);
            Message.SendUInt16((ushort)0);
            Message.SendIPAddress(myIP);
            Message.SendUInt16((ushort)0);
            Message.SendUInt16((ushort)0);
            Message.SendUInt16((ushort)p2pMyPort);
            m_roomClient.SendNetworkMessage(Message);
            // speculatively connect--if they are behind a firewall i should really wait for
            // their P2P_READY (which means they've got a TCP connection established to us) before connecting to them
            ConnectAsClient(buddyIP, (int)buddyPort);
        }

        /// <summary>
        /// Replaces any existing outgoing socket; if creating the new one throws, the error is
        /// logged and m_tcp_client stays null.
        /// </summary>
        public void ConnectAsClient(System.Net.IPAddress ip, int port)
        {
            try
            {
                if (m_tcp_client is not null)
                {
                    m_tcp_client.ShutDown();
                    m_tcp_client = null;
                }

                m_tcp_client = new Base.TcpP2PSocket(this,ip, port, m_encryptionKey);
            }
            catch (Exception ex)
            {
                DLog("P2P Error: ConnectAsClientToPeer failed");
                e(LogCategory.NETWORK,ex);
            }
        }

        /// <summary>
        /// True if either direction is up; sending uses whichever one is connected.
        /// </summary>
        public bool IsConnected()
        {
            if (m_tcp_client is not null && m_tcp_client.IsConnected()) return true;
            if (m_svr_socket is not null && m_svr_socket.IsConnected()) return true;
            return false;
        }

        public bool hasSpace(ushort streamId)
        {
           // Without a session stream there is never space.
           if( m_stream is not null)
               return m_stream.hasSpace(streamId);
           return false;
        }

        //streaming call
        public void StreamMessage(ushort streamId, ObjectMsg msg)
        {
            // Messages are dropped, not queued, when there is no session or neither socket is
            // connected.
            if (m_stream is not null && IsConnected())
            {
                m_stream.AddMessage(streamId, msg);
            }
        }

        public void SendNetworkMessage(ObjectMsg msg)
        {
            // Prefers the outgoing socket, falls back to the accepted one, and drops the message
            // silently if neither is connected.
            if( m_tcp_client is not null && m_tcp_client.IsConnected())
            {
                m_tcp_client.SendNetworkMessage(msg);
                return;
            }
            if (m_svr_socket is not null && m_svr_socket.IsConnected())
            {
                m_svr_socket.SendNetworkMessage(msg);
            }
        }

        public void PostThreadMessage(ThreadMessage tmsg)
        {
            if (m_syncContext is not null)
            {
                // Moves handling onto the captured context's thread, so OnThreadMessage does not
                // run on the thread that posted the event.
                m_syncContext.Post(new SendOrPostCallback(this.handleThreadMsg), tmsg);
            }
        }

        public void handleThreadMsg(object state)
        {
            ThreadMessage tmsg = (ThreadMessage)state;
            OnThreadMessage(tmsg);
        }

        public void OnThreadMessage(ThreadMessage tmsg)
        {
            // Any exception while handling an event is logged and swallowed, so later events are
            // still processed.
            try
            {
                if (tmsg.m_opcode == (int)ThreadMessage.OP.CONNECTED)
                {
                    object ss = tmsg.NextMessage();
                    // Exact type match, so subclasses of TcpP2PSocket are not adopted.
                    if (ss.GetType() == typeof(TcpP2PSocket))
                    {
                        TcpP2PSocket connection = (TcpP2PSocket)ss;
                        // A CONNECTED event for the outgoing socket changes nothing; any other
                        // socket is taken as accepted by the listener. The first is kept and a
                        // different later one is shut down, so at most one incoming link is held.
                        if (connection != m_tcp_client)
                        {
                            if (m_svr_socket == null)
                            {
                                m_svr_socket = connection;
                                numconx++;

                                DLog("P2P: TCP connection from peer.{0}", numconx);
                            }
                            else
                            {
                                if (m_svr_socket != (TcpP2PSocket)connection)
                                {
                                    DLog("P2P: Already have a Socket !!!.  Shut it down.");
                                    connection.ShutDown();
                                }
                            }
                        }
                    }

                    // Reported for every CONNECTED event, whatever the payload type.
                    m_roomClient.P2PAvailable(IsConnected());
                }
                else if (tmsg.m_opcode == (int)ThreadMessage.OP.RUDP_CONNECTED)
                {
                    DLog("P2P: UDP connected");
                }
                else if (tmsg.m_opcode == (int)ThreadMessage.OP.DISCONNECTED)
                {
                    object dx = tmsg.NextMessage();
                    if (dx.GetType() == typeof(TcpP2PSocket))
                    {
                        m_roomClient.P2PAvailable(IsConnected());
                        TcpP2PSocket conx = (TcpP2PSocket)dx;
                        if (conx is null)
                        {
                            return;
                        }

                        // Clears whichever field holds the closed socket so IsConnected and
                        // SendNetworkMessage stop using it.
                        if (conx == m_tcp_client)
                        {
                            m_tcp_client = null;
                            DLog("P2P: Lost TCP Connection TO peer.");
                        }
                        else if (conx == m_svr_socket)
                        {
                            m_svr_socket = null;
                            DLog("P2P: Lost TCP Connection FROM peer.");
                        }
                        else
                        {
                            DLog("P2P: Unused peer tcp socket closed.");
                        }
                    }
                    // This final report reflects the state after the field was cleared.
                    m_roomClient.P2PAvailable(IsConnected());
                }
                else if (tmsg.m_opcode == (int)ThreadMessage.OP.NETWORK_MSG)
                {
                    OnNetworkMessage((ObjectMsg)tmsg.NextMessage());
                }
            }catch(Exception ex)
            {
                e(LogCategory.NETWORK, ex);
            }
        }

        public void OnNetworkMessage(ObjectMsg msg)
        {
            // With no session stream every incoming message is dropped, including ones that would
            // otherwise go to the room client.
            if (m_stream is not null)
            {
                switch (msg.OpCode)
                {
                    case Base.OPCode.OP_NET_BLOB:
                        // Data and error blobs are acknowledged after handling; ack and delete
                        // messages are not.
                        m_stream.on_OP_NET_BLOB(msg);
                        m_stream.ack();
                        break;
                    case Base.OPCode.OP_NET_BLOB_ERROR:
                        m_stream.on_OP_NET_BLOB_ERROR(msg);
                        m_stream.ack();
                        break;
                    case Base.OPCode.OP_ACK_BLOB:
                        m_stream.on_OP_ACK_BLOB(msg);
                        break;
                    case Base.OPCode.OP_DEL_BLOB:
                        m_stream.on_OP_DEL_BLOB(msg);
                        break;
                    case Base.OPCode.OP_PING_RESP:
                        // Ping responses are consumed here and not passed to the room client.
                        onPingResponse(msg);
                        break;
                    default:
                        m_roomClient.OnNetworkMessage(msg);
                        break;
                }
            }
        }

        private void onPingResponse(Base.ObjectMsg msg)
        {
            
        }
        public void readyForMore(ushort aStreamId)
        {
            // Passes readiness for aStreamId straight to the room client.
            m_roomClient.readyForMore(aStreamId);
        }

    }
}
