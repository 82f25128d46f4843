/*
 * Runs an encrypted UDP link to one server on its own MyThread. Connect stores the target and
 * starts the thread; ThreadStarted creates the cipher, resolves the host and creates the client,
 * then posts MESSAGE_TYPE_UDP_CONNECTED, whose handler posts the first receive and the first ping.
 * Datagrams are appended to readQueue and cut into frames the same way as on the TCP link: pings
 * are answered, ping responses mark the link valid, keepalives are dropped and other valid
 * messages are posted to the IMessageReceiver. Sends are finished with the cipher plus the room
 * and user ids, queued, and written one at a time under the sending flag. A 5-second timer posts
 * ping requests to the thread, and a link that was valid is shut down once no ping response has
 * come for over 16 seconds; shutdown requests also go through the thread, whose handler closes the
 * client and stops it, while ThreadStopping releases the rest and tells the receiver.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Security.Authentication;
using System.Diagnostics;
using System.Timers;
using System.Threading;
using System.Collections.Concurrent;

namespace Base
{
    public class UdpSocket : MyThread
    {
        /// <summary>
        /// Created on the socket thread in ThreadStarted; until then SendNetworkMessage drops
        /// messages and checkForMessage does nothing.
        /// </summary>
        private ICipher m_cipher;
        private byte[] m_encryptionKey;
        /// <summary>
        /// The room id and the user id are passed to FinishSend with every outgoing message.
        /// </summary>
        private ulong m_roomId;
        private ulong m_userId;
        private IMessageReceiver m_msgReceiver;
        /// <summary>
        /// Created by the first SendPing. It raises Elapsed on a thread-pool thread, so its handler
        /// only posts a request.
        /// </summary>
        private System.Timers.Timer m_PingTimer;
        /// <summary>
        /// Set by the first ping response and cleared only when the 16-second silence check fires;
        /// read by IsValid.
        /// </summary>
        private bool m_validLink = false;
        /// <summary>
        /// Destination of every datagram; set in ConnectTo.
        /// </summary>
        private IPEndPoint m_targetEndPoint;

        /// <summary>
        /// Time since the last ping response; started at the first response and restarted at each
        /// later one.
        /// </summary>
        private Stopwatch lastValidTime = new Stopwatch();

        private string m_target;
        /// <summary>
        /// Replaced by the port given to Connect.
        /// </summary>
        private int m_port = 443;

        private UdpClient client;
        /// <summary>
        /// True while one BeginSend is outstanding; set in PostSend inside the lock and cleared in
        /// SendCallback.
        /// </summary>
        private volatile bool sending;
        private object m_lockObject = new object();

        /// <summary>
        /// Passed to every BeginReceive so ReadCallback can reach the client.
        /// </summary>
        private UdpState m_readState = new UdpState();

        private DataQueue readQueue = new DataQueue();
        private ConcurrentQueue<ObjectMsg> sendQueue = new ConcurrentQueue<ObjectMsg>();

        /// <summary>
        /// Only stores its arguments; no client or thread exists until Connect.
        /// </summary>
        public UdpSocket(IMessageReceiver msgReceiver, byte[] aEncryptionKey, ulong aRoomId, ulong aUserId)
            : base(null)
        {
            m_msgReceiver = msgReceiver;
            m_encryptionKey = aEncryptionKey;
            m_roomId = aRoomId;
            m_userId = aUserId;
        }

        /// <summary>
        /// Only stores the target. Resolving and creating the client happen on the new thread in
        /// ThreadStarted, and a failure there shows up as a shutdown notice, not as an exception
        /// here.
        /// </summary>
        public void Connect(string ipAddr, int port, string threadName)
        {
            m_target = ipAddr;
            m_port = port;
            StartThread(threadName);
        }

        /// <summary>
        /// Closes nothing itself: it posts a request to this socket's own thread so that the close
        /// and the stop happen there, which lets the receive, send and timer callbacks call it.
        /// </summary>
        private void ShutDown()
        {
            ThreadMessage m = new ThreadMessage((int)Util.MessageType.MESSAGE_TYPE_ON_UDP_SOCKET_SHUTDOWN);
            PostThreadMessage(m);
        }

        /// <summary>
        /// Messages are dropped while there is no cipher, that is before ThreadStarted or after
        /// ThreadStopping. The cipher is read once into a local, so ThreadStopping nulling the
        /// field on another thread cannot cause a null use after the check.
        /// </summary>
        public void SendNetworkMessage(ObjectMsg msg)
        {
            ICipher cipher = m_cipher;
            if (cipher == null)
            {
                return;
            }

            msg.FinishSend(cipher, (ulong)m_roomId, (ulong)m_userId);
            sendQueue.Enqueue(msg);

            BeginPostSend();
        }

        /// <summary>
        /// True while the thread runs, even before any ping response; IsValid tells whether the
        /// server has answered.
        /// </summary>
        public bool IsConnected()
        {
            return isRunning();
        }

        protected override void ThreadStarted()
        {
            Logger.DLog("UDP socket ThreadStarted id {0}", System.Threading.Thread.CurrentThread.ManagedThreadId);

            // Failing to create the cipher or to connect posts a shutdown request, which stops the
            // thread.
            m_cipher = Cipher.CreateNewInstance();
            if (m_cipher == null)
            {
                ShutDown();
                return;
            }
            m_cipher.Create(m_encryptionKey);
            // After a successful connect, ConnectTo posts MESSAGE_TYPE_UDP_CONNECTED, which starts
            // reading and sends the first ping.
            if (!ConnectTo(m_target, m_port))
            {
                ShutDown();
            }
        }

        /// <summary>
        /// Stops the timer first so no further ping requests are posted, then closes the client and
        /// destroys the cipher, and finally tells the receiver; any error is only logged.
        /// </summary>
        protected override void ThreadStopping()
        {
            try
            {
                lastValidTime.Stop();
                if (m_PingTimer != null)
                {
                    m_PingTimer.Stop();
                    m_PingTimer.Dispose();
                    m_PingTimer = null;
                }

                if (client != null)
                {
                    client.Close();
                    client = null;
                }

                
                if (m_cipher != null)
                {
                    m_cipher.Destroy();
                    m_cipher = null;
                }

                if (m_msgReceiver != null)
                {
                    ThreadMessage m2 = new ThreadMessage((int)Util.MessageType.MESSAGE_TYPE_ON_UDP_SOCKET_SHUTDOWN);
                    m_msgReceiver.PostThreadMessage(m2);
                }
            }
            catch (Exception e)
            {
                Logger.e(LogCategory.General, e);
            }
        }

        /// <summary>
        /// Handles three request types that this class posts to itself, so closing, the first read
        /// and the pings all run on the socket's thread.
        /// </summary>
        public override void OnThreadMessage(ThreadMessage tmsg)
        {
            if ((int)Util.MessageType.MESSAGE_TYPE_ON_UDP_SOCKET_SHUTDOWN == tmsg.m_opcode)
            {
                if (client!=null)
                {
                    client.Close();
                    client = null;
                }
                StopThread(5000);
            }
            else if ((int)Util.MessageType.MESSAGE_TYPE_UDP_CONNECTED == tmsg.m_opcode)
            {
                // Runs once; the read and the first ping start only if the client exists and the
                // thread still runs, since a shutdown may have been handled in between.
                do // try once
                {
                    if (client != null)
                    {
                        if (isRunning())
                        {
                            PostRead();
                            SendPing();
                        }
                    }
                } while (false);
            }
            else if ((int)Util.MessageType.MESSAGE_TYPE_UDP_SEND_PING == tmsg.m_opcode)
            {
                SendPing();
            }
        }

        /// <summary>
        /// Resolves the name, uses the first address returned and creates the client. It returns
        /// false on a null name, a port below 1, no address or any exception. The endpoint is built
        /// from m_port, which Connect set to the same value that is passed here as port.
        /// </summary>
        private bool ConnectTo(string machineName, int port)
        {
            if (machineName == null || port < 1)
            {
                return false;
            }

            try
            {

                Stopwatch st = new Stopwatch();
                st.Start();

                IPAddress targetAddr = null;
                IPAddress[] addresses = Dns.GetHostAddresses(machineName);
                if (addresses.Length > 0)
                {
                    targetAddr = addresses[0];
                }
                if (targetAddr == null)
                {
                    Logger.DLog("Failed DNS lookup for {0}", machineName);
                    return false;
                }

                st.Stop();
                TimeSpan ts = st.Elapsed;

                // Format and display the TimeSpan value. 
                string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                    ts.Hours, ts.Minutes, ts.Seconds,
                    ts.Milliseconds / 10);
                Logger.DLog("UDP DNS lookup for {0} took {1} and is {2}. ", machineName, elapsedTime, targetAddr.ToString());

                m_targetEndPoint = new IPEndPoint(targetAddr, m_port);
                // Any free local port: the server answers to the port a datagram came from.
                client = new UdpClient(0);
                // The receive state carries the client into ReadCallback.
                m_readState.u = client;

            }
            catch (Exception e)
            {
              
                Logger.DLog("Exception: {0}", e.Message);
                if (e.InnerException != null)
                {
                    Logger.DLog("Inner exception: {0}", e.InnerException.Message);
                }
                Logger.DLog("Failed to create UDP socket - closing.");

                client?.Close();
                client = null;

                return false;
            }
            Logger.DLog("UDP socket created. See if we can talk on it.");

            // The read and the first ping are started from this thread message, not here.
            ThreadMessage m = new ThreadMessage((int)Util.MessageType.MESSAGE_TYPE_UDP_CONNECTED);
            PostThreadMessage(m);

            return true;
        }

        /// <summary>
        /// Posts one receive; ReadCallback posts the next after it has handled the datagram.
        /// </summary>
        private void PostRead()
        {
            try
            {
                if (client != null)
                {
                    client.BeginReceive(new AsyncCallback(ReadCallback),m_readState);
                }

            }
            catch (Exception e)
            {
                Logger.e(LogCategory.General, e);
                ShutDown();
            }
        }


        /// <summary>
        /// Appends each datagram to readQueue and handles every whole frame buffered. e is a local
        /// copy of the state's endpoint, so EndReceive fills in the sender there and the UdpState
        /// field keeps its old value. An empty datagram shuts the link down.
        /// </summary>
        private void ReadCallback(IAsyncResult ar)
        {
            try
            {
                if (!isRunning())
                {
                    return;
                }
                UdpClient u  = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

                byte[] bytes = u.EndReceive(ar, ref e);

                int bytesRead = bytes.Length;

                if (bytesRead > 0)
                {
                    readQueue.addData(bytes, bytesRead);
                    checkForMessage();
                    PostRead();
                }
                else
                {
                    ShutDown();
                }
            }
            catch (Exception ex)
            {
                Logger.e(LogCategory.General, ex);
                ShutDown();
            }
        }


        /// <summary>
        /// Starts the next write only when none is outstanding; the check and the dequeue are under
        /// the lock, so two threads cannot both start a write.
        /// </summary>
        private void BeginPostSend()
        {
            lock (m_lockObject)
            {
                if (!sending && !sendQueue.IsEmpty)
                {
                    ObjectMsg nextMsg = null;
                    if (sendQueue.TryDequeue(out nextMsg))
                    {
                        int size = 0;

                        byte[] data = nextMsg.ToByteArray(out size);
                        if (size > 0)
                        {
                            PostSend(data, size);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// sending is set before BeginSend because the callback may run before BeginSend returns.
        /// </summary>
        private void PostSend(byte[] byteData, int size)
        {
            try
            {
                if (client != null)
                {
                    if (size > 0)
                    {
                        sending = true;
                        client.BeginSend(byteData, size, m_targetEndPoint, new AsyncCallback(SendCallback), client);
                    }
                }

            }
            catch (Exception e)
            {
                Logger.e(LogCategory.General, e);
                ShutDown();
            }
        }



        /// <summary>
        /// Completes one datagram, clears sending and takes the next queued message, so messages go
        /// out one at a time in queue order.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                UdpClient c = (UdpClient)ar.AsyncState;
                c.EndSend(ar);
                sending = false;
                BeginPostSend();
            }
            catch (Exception e)
            {
                Logger.e(LogCategory.Network, e);
                ShutDown();
            }
        }

        /// <summary>
        /// Same framing check as on the TCP link: bytes 1 to 4 are a big-endian whole-frame size,
        /// at least 7 bytes must be buffered, and more than 100,000,000 buffered bytes shut the
        /// link down. Example: a 20-byte datagram that holds two 10-byte frames yields both frames
        /// in a row in checkForMessage.
        /// </summary>
        private bool peekMsg(out int sizeMsg)
        {
            sizeMsg = 0;
            int len = readQueue.length();
            if (len > 100000000)
            {
                Logger.DLog("Bad messages received.");

                ShutDown();
                return false; // AKA bad message
            }
            if (len < 7)
            {
                return false;
            }

            byte[] data = readQueue.peekData();

            int bufferWorkSpace = 1;

            sizeMsg = (int)System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, bufferWorkSpace));
            return sizeMsg > len ? false : true;

        }


        /// <summary>
        /// Handles every whole frame buffered; a frame that is not Valid is removed and dropped.
        /// Only OP_PING_RESPONSE shows that the server answered this side's ping, so it alone calls
        /// onValidLink.
        /// </summary>
        private void checkForMessage()
        {
            if (m_cipher == null)
            {
                return;
            }
            int sizeMsg = 0;

            while (peekMsg(out sizeMsg))
            {
                if (sizeMsg < 1)
                {
                    Logger.DLog("Bad message received.");
                    ShutDown();
                    return; // Bad message.
                }
                ObjectMsg msg = new ObjectMsg(readQueue.takeData(sizeMsg), sizeMsg, m_cipher);
                if (msg.Valid)
                {
                    // The server pings with OP_PING. The pong echoes an 8-byte timestamp
                    // when there is one; a timestamp of zero is not echoed.
                    if (msg.OpCode == OpMessage.OP_PING)
                    {
                        ulong timestamp=0;
                        if(msg.CanReadBytes(8))
                        {
                            timestamp = msg.ReadUInt64();
                        }
                        ObjectMsg pongMsg = new ObjectMsg(OpMessage.OP_PING_RESPONSE);
                        if (timestamp > 0)
                        {
                            pongMsg.SendUInt64(timestamp);
                        }
                        SendNetworkMessage(pongMsg);
                    }
                    else if (msg.OpCode == OpMessage.OP_PING_RESPONSE)
                    {
                        onValidLink();
                        msg = null;
                    }
                    else if (msg.OpCode == OpMessage.OP_KEEPALIVE)
                    {
                        msg = null;
                    }
                    else
                    {
                        ThreadMessage m = new ThreadMessage((int)(Util.MessageType.MESSAGE_TYPE_ON_RECEIVE_NETWORK_MESSAGE));
                        m.Append(msg);

                        // Instead of calling the object, post a message instead.
                        if (m_msgReceiver != null)
                        {
                            m_msgReceiver.PostThreadMessage(m);
                        }
                    }
                }
            }
        }

        // Valid link means that we have sent and received a packet from server
        private void onValidLink()
        {
            // The first response posts MESSAGE_TYPE_ON_UDP_SOCKET_VALID and starts the stopwatch;
            // later responses restart it from zero, and that is the time the 16-second check in
            // SendPing measures.
            if (!m_validLink)
            {
                Logger.DLog("Valid UDP Link.");

                m_validLink = true;
                lastValidTime.Start();

                ThreadMessage m = new ThreadMessage((int)(Util.MessageType.MESSAGE_TYPE_ON_UDP_SOCKET_VALID));
                if (m_msgReceiver != null)
                {
                    m_msgReceiver.PostThreadMessage(m);
                }
            }
            else
            {
                lastValidTime.Restart();
            }
        }

        /// <summary>
        /// Sends one ping; the first call creates the auto-repeating 5-second timer, and later
        /// calls check for silence. Example: last response at 0 s, pings at 5, 10 and 15 s pass the
        /// check, and the ping at 20 s sees more than 16000 ms and shuts the link down. Before the
        /// first response m_validLink is false, so no timeout applies.
        /// </summary>
        private void SendPing()
        {
            if (client!=null)
            {
                if (isRunning())
                {
                    ObjectMsg msg = new ObjectMsg(OpMessage.OP_PING);
                    SendNetworkMessage(msg);

                    if (m_PingTimer == null)
                    {
                        m_PingTimer = new System.Timers.Timer(5000);
                        m_PingTimer.Elapsed += OnPingTimer;
                        m_PingTimer.AutoReset = true;
                        m_PingTimer.Enabled = true;
                    }
                    else
                    {
                        if (m_validLink && lastValidTime.ElapsedMilliseconds > 16000)
                        {
                            Logger.DLog("Not hearing any UDP for {0} .", lastValidTime.ElapsedMilliseconds / 1000);
                            m_validLink = false;
                            ShutDown();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Runs on a thread-pool thread; it only posts a request, so SendPing runs on the socket's
        /// thread.
        /// </summary>
        private void OnPingTimer(Object source, ElapsedEventArgs e)
        {
            if (isRunning())
            {
                ThreadMessage m = new ThreadMessage((int)Util.MessageType.MESSAGE_TYPE_UDP_SEND_PING);
                PostThreadMessage(m);
            }
        }

        public bool IsValid()
        {
            return m_validLink;
        }

        /// <summary>
        /// State handed to BeginReceive: u is the client that ConnectTo stores and ReadCallback
        /// reads from, and e is copied into the endpoint passed by reference to EndReceive; e
        /// starts as null.
        /// </summary>
        public class UdpState
        {
            public IPEndPoint e;
            public UdpClient u;
            public UdpState()
            {
            }
        }
    }
}
