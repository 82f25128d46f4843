/*
 * Runs one encrypted, length-framed TCP link, either on a socket that is already connected (server
 * side) or by connecting out asynchronously (client side), with Init as the common start once a
 * socket exists. Received bytes pile up in readQueue, and checkForMessage cuts whole frames from
 * them, builds ObjectMsg objects with the cipher, answers link checks, pings and time syncs
 * itself, and posts every other valid message, time syncs included, to the IMessageReceiver.
 * Outgoing messages are finished with the cipher, queued in sendQueue and written one at a time:
 * the sending flag, checked under m_lockObject, allows only one BeginSend at once, and each
 * SendCallback starts the next. The client sends OP_IS_VALID_LINK at start and then every 5
 * seconds, and the server echoes each one; the first one each side receives marks the link valid
 * and posts a notice. Read, send and setup errors call ShutDown, which closes everything and posts
 * a shutdown notice that carries this socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Collections.Concurrent;
using System.Threading;

namespace Base
{
    public class TcpP2PSocket
    {
        /// <summary>
        /// Null on the client side until ConnectCallback runs Init, and set back to null by
        /// ShutDown; the callbacks check it so they stop work after shutdown.
        /// </summary>
        private System.Net.Sockets.Socket m_socket;
        /// <summary>
        /// Holds received bytes until whole frames can be cut from them; a frame split across two
        /// receives waits here until the rest arrives.
        /// </summary>
        private DataQueue readQueue = new DataQueue();
        /// <summary>
        /// Buffer and offset handed to every BeginReceive; its socket is set in Init.
        /// </summary>
        private StateObject m_readState = new StateObject();
        /// <summary>
        /// True from Init until ShutDown; most methods return early once it is false.
        /// </summary>
        public bool m_running;
        /// <summary>
        /// Set by onValidLink when the first OP_IS_VALID_LINK arrives and not cleared anywhere
        /// here; IsConnected needs both this and m_running.
        /// </summary>
        public bool m_valid;
        private IMessageReceiver m_msgReceiver;
        private object m_lockObject = new object();
        /// <summary>
        /// True while one BeginSend is outstanding; set in PostSend inside the lock and cleared in
        /// SendCallback, and volatile so the callback thread's write is seen by the next caller.
        /// </summary>
        private volatile bool sending;
        private ICipher m_cipher;
        private byte[] m_encryptionKey;
        private Timer m_timer;
        /// <summary>
        /// Messages already finished with the cipher and waiting to be written; ShutDown empties it
        /// without sending.
        /// </summary>
        private ConcurrentQueue<ObjectMsg> sendQueue = new ConcurrentQueue<ObjectMsg>();

        /// <summary>
        /// Decides which end of the link check this socket plays: only the client side (false)
        /// sends OP_IS_VALID_LINK and runs the ping timer, and only the server side echoes it.
        /// </summary>
        private bool m_serverSide = true;

        /// <summary>
        /// Wraps a socket that is already connected. The key is stored before Init because Init
        /// creates the cipher from it.
        /// </summary>
        public TcpP2PSocket(Socket socket, IMessageReceiver msgReceiver, bool serverSide, byte[] aEncryptionKey)
        {
            m_msgReceiver = msgReceiver;
            m_encryptionKey = aEncryptionKey;
            Init(socket, serverSide);
        }

        /// <summary>
        /// Client constructor: it starts an asynchronous connect and returns at once, so m_socket
        /// stays null and IsConnected stays false until ConnectCallback runs Init as the client
        /// side. If the socket cannot be created or the connect cannot start, this only logs and
        /// leaves m_running false; no shutdown notice is posted from here.
        /// </summary>
        public TcpP2PSocket(IMessageReceiver msgReceiver, System.Net.IPAddress ip, int port, byte[] aEncryptionKey)
        {
            try
            {
                Logger.DLog("TCP Cipher Try to connect to {0}:{1}", ip.ToString(), port);

                m_msgReceiver = msgReceiver;
                m_encryptionKey = aEncryptionKey;

                System.Net.Sockets.Socket sock = new System.Net.Sockets.Socket(ip.AddressFamily,
                    SocketType.Stream, ProtocolType.Tcp);

                IPEndPoint serverEndPoint = new IPEndPoint(ip, port);

                sock.BeginConnect(serverEndPoint, new AsyncCallback(ConnectCallback), sock);
            }
            catch (Exception ex)
            {
                m_running = false;
                Logger.DLog("TCP Cipher Error: Failed to create client side tcp socket.");
                Logger.e(LogCategory.Network, ex);
            }
        }

        /// <summary>
        /// Setting NoDelay turns off Nagle's algorithm, so small frames such as link checks go out
        /// without waiting to be merged. Before a client connect completes there is no socket and
        /// the call does nothing.
        /// </summary>
        public void TurnOffNagel()
        {
            if (m_socket!=null)
            {
                m_socket.NoDelay = true;
            }
        }

        /// <summary>
        /// A socket counts as connected only after Init has run (running) and after the first
        /// OP_IS_VALID_LINK has been received (valid).
        /// </summary>
        public bool IsConnected()
        {
            return m_valid && m_running;
        }
         
        /// <summary>
        /// Runs when the asynchronous connect ends; EndConnect throws if the connect failed, which
        /// leads to ShutDown and so to the shutdown notice.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                System.Net.Sockets.Socket sock = (System.Net.Sockets.Socket)ar.AsyncState;

                // Complete the connection. 
                sock.EndConnect(ar);

                Logger.DLog("TCP Cipher client connected to {0}", sock.RemoteEndPoint.ToString());

                Init(sock, false);
            }
            catch (Exception e)
            {
                Logger.DLog("TCP Cipher client side failed to connect.");
                Console.WriteLine(e.ToString());
                ShutDown();
            }
        }

        /// <summary>
        /// Common start for both constructors. The cipher is created from the key before the first
        /// read is posted, because checkForMessage needs it to read frames. The client sends its
        /// first OP_IS_VALID_LINK only after the read is posted, so the server's echo can be
        /// received. Any failure here shuts the link down.
        /// </summary>
        private void Init(Socket socket, bool serverSide)
        {
            m_socket = socket;
            m_serverSide = serverSide;
            m_running = true;
            m_readState.socket = m_socket;
            try
            {
                m_cipher = Cipher.CreateNewInstance();
                if (m_cipher == null)
                {
                    Logger.DLog("TCP Cipher Error: Can't make Cipher");
                    ShutDown();
                    return;
                }

                m_cipher.Create(m_encryptionKey);
                PostRead();

                if (!m_serverSide)
                {

                    ObjectMsg msg = new ObjectMsg(OpMessage.OP_IS_VALID_LINK);
                    SendNetworkMessage(msg);
                    // The timer repeats the link check; the server side has no timer and only
                    // answers.
                    startPingTimer();
                }
            }
            catch (Exception e)
            {
                Logger.DLog("TCP Cipher ERROR: Could NOT create Cipher");
                Logger.e(LogCategory.Network, e);
                ShutDown();
            }
        }

        /// <summary>
        /// Disposes any earlier timer first, so a second call does not leave two timers running.
        /// The first tick comes 5000 ms after the start and then every 5000 ms.
        /// </summary>
        private void startPingTimer()
        {
            if (m_timer != null)
            {
                m_timer.Dispose();
                m_timer = null;
            }
            TimerCallback callback = new TimerCallback(OnPingTimer);
            m_timer = new Timer(callback, this, 5000, 5000);
        }

        /// <summary>
        /// Runs on a timer thread. Once m_running is false, or on the server side, the callback
        /// disposes the timer so that the ticks stop.
        /// </summary>
        public void OnPingTimer(Object state)
        {
            if (m_running && !m_serverSide)
            {
                ObjectMsg msg = new ObjectMsg(OpMessage.OP_IS_VALID_LINK);
                SendNetworkMessage(msg);
            }
            else
            {
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
            }
        }


        /// <summary>
        /// Tears the link down so that new work stops first: m_running false makes the callbacks
        /// and SendNetworkMessage return early. Then the timer and socket are released, the cipher
        /// is destroyed, queued messages are dropped and the receiver is told, with this socket
        /// attached so it can tell which link ended.
        /// </summary>
        public void ShutDown()
        {
            Logger.DLog("TCP Cipher -- --- ShutDown");

            m_running = false;

            if (m_timer != null)
            {
                m_timer.Dispose();
                m_timer = null;
            }

            if (m_socket != null)
            {
                try
                {
                    // Shutdown ends both directions before Close releases the socket; errors here
                    // are only logged, so the rest of the cleanup still runs.
                    m_socket.Shutdown(SocketShutdown.Both);
                    m_socket.Close();

                }
                catch (Exception e)
                {
                  Logger.e(LogCategory.Network, e);
                }
                m_socket = null;
            }

            
          


            if (m_cipher != null)
            {
                m_cipher.Destroy();
                m_cipher = null;
            }


             ObjectMsg resultMsg;
            while (sendQueue.TryDequeue(out resultMsg)) {}

            // Notify parent
            if (m_msgReceiver != null)
            {
                ThreadMessage msg = new ThreadMessage((int)Util.MessageType.MESSAGE_TYPE_ON_CLIENT_SOCKET_SHUTDOWN);
                msg.Append(this);
                m_msgReceiver.PostThreadMessage(msg);
            }
        }

        /// <summary>
        /// Finishes the message on the caller's thread, then queues it and starts a write if none
        /// is outstanding; messages are dropped while not running. The cipher is read once into a
        /// local, so a ShutDown on another thread that nulls m_cipher cannot cause a null use
        /// between the check and FinishSend.
        /// </summary>
        public void SendNetworkMessage(ObjectMsg msg)
        {
            ICipher cipher = m_cipher;
            if (cipher==null)
            {
                Logger.DLog("TCP Cipher Error m_cipher == null");
                return;
            }
            if (m_running)
            {
                // OP_PING is finished without the cipher; every other opcode is encrypted.
                if (msg.OpCode==OpMessage.OP_PING)
                {
                    msg.FinishSend();
                }
                else
                {
                    msg.FinishSend(cipher);
                }
                sendQueue.Enqueue(msg);
                BeginPostSend();
            }
        }

        /// <summary>
        /// Posts one receive into the free part of m_readState's buffer; ReadCallback posts the
        /// next one, so the receives run one after another while the link runs.
        /// </summary>
        public void PostRead()
        {
            try
            {
                if (!m_running)
                {
                    return;
                }
                if (m_socket == null)
                {
                    return;
                }


                m_socket.BeginReceive(m_readState.buffer, m_readState.offset,
                    m_readState.freeSpace(), SocketFlags.None,
                    new AsyncCallback(ReadCallback),
                    m_readState);
            }
            catch (Exception e)
            {
                Logger.DLog("TCP Cipher Error: Can't PostRead");
                Logger.e(LogCategory.Network, e);
                ShutDown();
            }
        }

        /// <summary>
        /// Each completed receive appends its bytes to readQueue, handles every whole frame now
        /// buffered, and then posts the next receive. A result of zero bytes means the peer closed
        /// its side, and it leads to ShutDown.
        /// </summary>
        private void ReadCallback(IAsyncResult ar)
        {
            try
            {
                if (!m_running)
                {
                    return;
                }
                if (m_socket == null)
                {
                    return;
                }
                StateObject state = (StateObject)ar.AsyncState;
                if (state == null)
                {
                    Logger.DLog("TCP Cipher Error: ReadCallback No readstate");
                    ShutDown();
                }
                int bytesRead = 0;
               bytesRead = state.socket.EndReceive(ar);

                if (bytesRead > 0)
                {
                    readQueue.addData(state.buffer, bytesRead);
                    checkForMessage();
                    PostRead();
                }
                else
                {
                    Logger.DLog("TCP Cipher Error: bytesRead < 1");
                    ShutDown();
                }
            }
            catch (Exception e)
            {
                Logger.DLog("TCP Cipher Error: ReadCallback");
                Logger.e(LogCategory.Network, e);
                ShutDown();
            }
        }

        /// <summary>
        /// Starts the next write only when none is outstanding. The check of sending and the
        /// dequeue happen under the lock, so two threads that call this at once cannot both start a
        /// write.
        /// </summary>
        private void BeginPostSend()
        {
            lock (m_lockObject)
            {
                if (!sending && !sendQueue.IsEmpty)
                {
                    ObjectMsg nextMsg=null;
                    if(sendQueue.TryDequeue(out nextMsg))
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
        /// Clamps size to the array length, so BeginSend is never asked for more bytes than exist.
        /// sending is set before BeginSend because the callback can run before BeginSend returns.
        /// </summary>
        private void PostSend(byte[] byteData, int size)
        {
            if (!m_running)
            {
                return;
            }
            if (m_socket == null)
            {
                return;
            }
            if (size > byteData.Length)
            {
                size = byteData.Length;
            }

            try
            {
           
                if (size > 0)
                {
                    sending = true;
                    m_socket.BeginSend(byteData, 0, size, SocketFlags.None,
                        new AsyncCallback(SendCallback),
                        m_socket);
                }
            }
            catch (Exception e)
            {
                Logger.DLog("TCP Cipher Error: PostSend failed");
                Logger.e(LogCategory.Network, e);
                ShutDown();

            }

        }

        /// <summary>
        /// Completes one write, clears sending and takes the next queued message, so messages go
        /// out one at a time in queue order. A failed write shuts the link down.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            if (!m_running)
            {
                return;
            }
            if (m_socket == null)
            {
                return;
            }
            try
            {
                Socket sock = (Socket)ar.AsyncState;
                sock.EndSend(ar);
                sending = false;
                BeginPostSend();
            }
            catch (Exception e)
            {
                Logger.DLog("TCP Cipher Error: SendCallback failed");
                Logger.e(LogCategory.Network, e);
                ShutDown();
            }
        }

        /// <summary>
        /// Reports whether a whole frame is buffered. Byte 0 is skipped, and bytes 1 to 4 are read
        /// as a big-endian 32-bit size of the whole frame, which is compared with everything
        /// buffered; with fewer than 7 bytes it waits. Example: 12 bytes buffered whose bytes 1 to
        /// 4 are 00 00 00 0A give sizeMsg 10 and true, and the 2 extra bytes stay for the next
        /// frame. A size of zero or below also returns true, and checkForMessage treats it as a bad
        /// frame. More than 100,000,000 buffered bytes shut the link down.
        /// </summary>
        private bool peekMsg(out int sizeMsg)
        {
             sizeMsg = 0;
            int len=readQueue.length();
            if (len>100000000)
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

            int bufferWorkSpace=1;

            sizeMsg = (int)System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, bufferWorkSpace));
            return sizeMsg > len ? false : true;

        }

        /// <summary>
        /// Marks the link valid. The server answers every OP_IS_VALID_LINK with its own, so each of
        /// the client's 5-second checks gets a reply. The client does not answer, so the two sides
        /// do not bounce the message back and forth for ever. The receiver is told only once, when
        /// wasValid was still false.
        /// </summary>
        private void onValidLink()
        {
            if (!m_running)
            {
                return;
            }
  
            if (m_socket==null)
            {
                return;
            }
            bool wasValid=m_valid;
            m_valid = true;


            // Send valid back
            if (m_serverSide)
            {

                {
                    ObjectMsg msg = new ObjectMsg(OpMessage.OP_IS_VALID_LINK);
                    SendNetworkMessage(msg);
                }
            }

            // Need to do after sending messages since it locks.
            if (m_msgReceiver != null && !wasValid)
            {
                ThreadMessage msg = new ThreadMessage((int)Util.MessageType.MESSAGE_TYPE_ON_CLIENT_SOCKET_VALID);
                msg.Append(this);
                m_msgReceiver.PostThreadMessage(msg);
            }

        }

        /// <summary>
        /// Handles every whole frame buffered, oldest first. The bytes of each frame are removed
        /// from the queue before the frame is checked, so a frame that is not Valid is dropped and
        /// parsing moves on to the next. Link checks, keepalives and pings are handled here and not
        /// passed on.
        /// </summary>
        private void checkForMessage()
        {
            if (m_cipher == null)
            {
                Logger.DLog("TCP Cipher Error: No Cipher");
                return;
            }

            int sizeMsg=0;
           
            while (peekMsg(out sizeMsg))
            {
                if (sizeMsg < 1)
                {
                    Logger.DLog("TCP Cipher Error: Bad message received.");
                    ShutDown();
                    return; // Bad message.
                }

                ObjectMsg msg = new ObjectMsg(readQueue.takeData(sizeMsg), sizeMsg, m_cipher);
                
                if (msg.Valid)
                {
                    if (msg.OpCode == OpMessage.OP_IS_VALID_LINK)
                    {
                        onValidLink();
                        msg = null;
                    }
                    else if (msg.OpCode == OpMessage.OP_KEEPALIVE)
                    {
                        Logger.DLog("TCP Cipher rcvd OP_KEEPALIVE");
                        msg = null;
                    }
                    else if (msg.OpCode == OpMessage.OP_PING)
                    {
                        Logger.DLog("TCP Cipher rcvd OP_PING");
                        msg = null;
                        // The pong carries no payload and, since it is not OP_PING, is finished
                        // with the cipher.
                        ObjectMsg pong = new ObjectMsg(OpMessage.OP_PING_RESPONSE);
                        SendNetworkMessage(pong);

                    }
                    else
                    {
                        // A time sync is answered at once, echoing the sender's time and flags;
                        // the message is then rewound and is still posted to the receiver below.
                        if (msg.OpCode == OpMessage.OP_TIME_SYNC)
                        {
                            // this is a time sync msg
                            ulong recvClientTime = msg.ReadUInt64();
                            ushort _flags = msg.ReadUInt16();
                            ObjectMsg syncTime = new ObjectMsg(OpMessage.OP_TIME_SYNC_RESPONSE);
                            syncTime.SendUInt64(recvClientTime);
                            syncTime.SendUInt16(_flags);
                            SendNetworkMessage(syncTime);
                            msg.Rewind();
                        }
                        else if (msg.OpCode == OpMessage.OP_TIME_SYNC_TYPE_C || msg.OpCode == OpMessage.OP_TIME_SYNC_TYPE_D)
                        {
                            // this is a time sync msg
                            byte msgType = msg.ReadByte();
                            ulong recvClientTime = msg.ReadUInt64();
                            ushort _flags = msg.ReadUInt16();
                            ObjectMsg syncTime = new ObjectMsg(OpMessage.OP_TIME_SYNC_RESPONSE);
                            syncTime.SendUInt64(recvClientTime);
                            syncTime.SendUInt16(_flags);
                            SendNetworkMessage(syncTime);
                            msg.Rewind();
                        }

                        ThreadMessage m =new ThreadMessage((int)(Util.MessageType.MESSAGE_TYPE_ON_RECEIVE_NETWORK_MESSAGE));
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

    }
}
