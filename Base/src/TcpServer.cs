using System;
using System.Net;
using System.Net.Sockets;

namespace Base
{
    /// <summary>
    /// Server class for incoming TCP connections.
    /// </summary>
    public class TcpServer : IDisposable
    {
        private Socket listener;

        private IMessageReceiver m_owner;
        private byte[] m_encryptionKey;
        private ulong m_roomId;
        private ulong m_userId;

        private int tot;

        // cleared to stop accepting connections
        private bool m_running = true;

        /// <summary>
        /// Constructor of the server.
        /// </summary>
        /// <param name="owner">The owner of the server</param>
        /// <param name="aEncryptionKey">the p2p encryption key</param>
        /// <param name="aRoomId">The roomID</param>
        /// <param name="aUserId">The userID</param>
        public TcpServer(IMessageReceiver owner, byte[] aEncryptionKey, ulong aRoomId, ulong aUserId)
        {
            m_owner = owner;
            m_encryptionKey = aEncryptionKey;
            m_roomId = aRoomId;
            m_userId = aUserId;

            Logger.DLog("TcpServer");
        }

        /// <summary>
        /// dispose the server object (call only once)
        /// Stop accepting and close the listener.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~TcpServer()
        {
            DisposeUtils.LogUndisposed(this);

            Dispose(false);
        }

        /// <summary>
        /// virtual dispose method
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The socket is only closed on the Dispose path; the finalizer leaves it alone.
            if (disposing)
            {
                // Cleared before Clean, so an accept callback that completes during shutdown
                // returns without re-arming.
                m_running = false;

                Clean();
            }
        }

        /// <summary>
        /// Start the listener and start a connection accepting task
        /// it will keep listeng for incoming connections.
        /// A previous listener is closed first.
        /// </summary>
        public int StartListening(string server, int port)
        {
            // A second call replaces the previous listener instead of leaving it bound.
            Clean();

            m_running = true;


            int localPort = 0;
            IPAddress svraddr = IPAddress.IPv6Any;
            IPEndPoint remote = new IPEndPoint(svraddr, port);

            listener = new Socket(svraddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // IPv4 + Ipv6 socket in one
                listener.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
                listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Bind(remote);
                // At most 10 pending connections wait to be accepted.
                listener.Listen(10);

                string ll = listener.LocalEndPoint.ToString();
                // With port 0 the system picks a free port, so the bound port is read back here.
                // If any setup step throws, 0 is returned.
                localPort = ((IPEndPoint)listener.LocalEndPoint).Port;

                Logger.DLog("TcpServer.  listen on {0}", ll);

                AcceptNextSocket();
            }
            catch (Exception ex)
            {
                Logger.DLog(ex.ToString());
            }
            return localPort;
        }

        /// <summary>
        /// begin an asynchronous accept of the next client,
        /// unless the server is stopped or the listener is cleaned
        /// </summary>
        public void AcceptNextSocket()
        {
            try
            {
                if (!m_running)
                    return;

                // Take new sockets

                Logger.DLog("TcpServer.  Listen async");

                if (listener != null)

                    listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
            }
            catch (Exception ex)
            {
                Logger.DLog(ex.ToString());
            }
        }
        public void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                if (!m_running)
                    return;

                Logger.DLog("TcpServer. AcceptCallback");

                // AsyncState is the listener that was passed to BeginAccept, not necessarily the
                // one in the field now.
                Socket namedPipeServer = (Socket)ar.AsyncState;
                if (namedPipeServer != null)
                {
                    if (listener != null)
                    {
                        Socket handler = namedPipeServer.EndAccept(ar);
                        if (handler != null)
                        {
                            tot++;

                            Logger.DLog("TcpServer. Take new socket tot{0}", tot);

                            new TcpP2PSocket(handler, m_owner, true, m_encryptionKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.DLog(ex.ToString());
            }

            // The accept is re-armed after every callback, even one that threw, so a single failed
            // accept does not end listening. AcceptNextSocket stops re-arming once m_running is
            // cleared.
            if (listener != null)
                AcceptNextSocket();
        }
        /// <summary>
        /// clean all vars, close listener
        /// </summary>
        public void Clean()
        {
            if (listener != null)
            {
                if (listener.Connected)
                    listener.Disconnect(true);
                listener.Close();
                listener.Dispose();
                // With the field null, AcceptCallback and AcceptNextSocket skip the closed socket.
                listener = null;
            }
        }
    }
}
