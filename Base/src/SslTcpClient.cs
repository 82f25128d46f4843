/*
 * Runs one client connection to a server on its own message thread, either directly or through an
 * HTTP proxy, and optionally wraps it in TLS. Connect starts the thread, and ThreadStarted opens
 * the socket and stream, then posts a connected message. That message's handler starts the read
 * loop and sends a heartbeat, whose echo marks the link valid and gives the round-trip time.
 * Outgoing messages pass through a concurrent queue that is drained one write at a time, guarded
 * by the sending flag. Incoming bytes collect in a DataQueue, are cut into length-prefixed
 * messages and handed to the IMessageReceiver as thread messages. A failure posts a stop message
 * to the client's own thread, and teardown closes the streams and notifies the receiver.
 */
using System;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Net.Security;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Collections;
using System.Timers;

namespace Base
{
	public class SslTcpClient : MyThread
	{
		/// <summary>
		/// Opcodes for thread messages posted to this thread or to the receiver; the MSG_ values
		/// below are opcodes of messages on the wire.
		/// </summary>
		private const int OPCODE_THREAD_STOP = 2;
		private const int OPCODE_THREAD_CONNECTED = 5;
		private const int OPCODE_THREAD_VALIDLINK = 1;
		private const int OPCODE_NETWORK_MESSAGE = 7;
		private const ushort MSG_HEARTBEAT = 65511;
		private const ushort MSG_WATCHDOG = 1;

		/// <summary>
		/// Held by BeginPostSend so that checking the sending flag and dequeuing happen as one
		/// step, which keeps at most one write in flight.
		/// </summary>
		private object m_lockObject = new object();

		/// <summary>
		/// Receives stop, valid-link and network-message thread messages; every use is
		/// null-checked, so the client also runs without a receiver.
		/// </summary>
		private IMessageReceiver m_msgReceiver;
		public int m_port = 443;
		private string m_proxyHost;
		private int m_proxyPort;
		public Util.SslStrategy m_sslStrategy = Util.SslStrategy.FULL_SSL_VALIDATION;
        public string m_target;
		public string m_name;
		/// <summary>
		/// One read state reused by every BeginRead; only one read is outstanding at a time,
		/// because ReadCallback posts the next read only after consuming the last one.
		/// </summary>
		private StateObject m_readState = new StateObject();

		public bool m_useProxy;
		private bool m_useSSL = true;

		/// <summary>
		/// Accumulates raw received bytes across reads, so a message split over several reads is
		/// reassembled before parsing.
		/// </summary>
		private DataQueue readQueue = new DataQueue();
		private TcpClient m_client;
		private SslStream m_sslStream;
		private NetworkStream m_NON_SSL_stream;

		private ConcurrentQueue<ObjectMsg> sendQueue = new ConcurrentQueue<ObjectMsg>();
		/// <summary>
		/// True while a WriteAsync is pending; set in PostSend and cleared in SendCallback. It is
		/// volatile because the completion runs on a pool thread.
		/// </summary>
		private volatile bool sending;

		private Stopwatch m_connectionSW; // measures the time it takes to connect to the server
		private Stopwatch m_pingSW; // measures the time it takes for the server to respond

		/// <summary>
		/// Filled when the connected message is handled, or when a direct connect fails, from the
		/// stopwatch started in Connect.
		/// </summary>
		public long m_connectionTimeMs;
		/// <summary>
		/// Round trip of the first heartbeat; stays 0 until its echo arrives.
		/// </summary>
		public long m_pingTimeMs;
		/// <summary>
		/// Set by ConnectTo when TLS authentication throws, while m_isDirectConnectFailed is set
		/// for any other direct connect failure; the proxy path sets neither.
		/// </summary>
		public bool m_isSslFailed = false;
		public bool m_isDirectConnectFailed = false;

		/// <summary>
		/// The proxy host stays null here, so a proxied connection discovers its proxy from system
		/// settings in ConnectProxy.
		/// </summary>
		public SslTcpClient( IMessageReceiver msgReceiver, bool useSSL = true, bool useProxy = false ) : base ( null )
		{
			m_msgReceiver = msgReceiver;
			m_useSSL = useSSL;
			m_useProxy = useProxy;
		}

		/// <summary>
		/// Supplying the proxy skips proxy discovery; this form always uses TLS.
		/// </summary>
		public SslTcpClient( IMessageReceiver msgReceiver, string proxyHost, int proxyPort ) : base ( null )
		{
			m_msgReceiver = msgReceiver;
			m_useSSL = true;
			m_useProxy = true;
			m_proxyHost = proxyHost;
			m_proxyPort = proxyPort;
        }

        // delay public interface Connect
        public void DelayConnect( double timeoutMs, string ipAddr, int port, string name = "thread" )
        {
            m_target = ipAddr;
            m_port = port;
            m_name = name;
            // Values below 1 become 1 ms and values above 10000 fall back to 1000 ms, so 0 waits 1
            // ms and 25000 waits 1000 ms.
            if ( timeoutMs < 1 ) timeoutMs = 1;
            if ( timeoutMs > 10000 ) timeoutMs = 1000;

			// Create a timer
			System.Timers.Timer timer = new System.Timers.Timer();

			// Hook up the Elapsed event for the timer. 
			timer.Interval = timeoutMs;
			timer.Elapsed += OnDelayConnect;
			// One-shot: the timer fires once and OnDelayConnect disposes it, so each call creates
			// and releases its own timer.
			timer.AutoReset = false;

			// Start the timer
			timer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread from the timer and uses the target, port and name stored by
        /// DelayConnect.
        /// </summary>
        private void OnDelayConnect(object sender, EventArgs e)
        {
            Connect(m_target, m_port, m_name);
			// Stop and Dispose of timer system resources
			((System.Timers.Timer)sender).Dispose();
        }

        // public interface Connect
        public void Connect( string ipAddr, int port, string name = "thread" )
		{
			m_target = ipAddr;
			m_port = port;
			m_name = name;

            // Both stopwatches must exist before the thread starts, because ShutDown and the
            // connect paths read them.
            if ( m_connectionSW == null ) m_connectionSW = new Stopwatch();
            m_connectionSW.Reset();
            m_connectionTimeMs = 0;

            if (m_pingSW == null) m_pingSW = new Stopwatch();
            m_pingSW.Reset();
            m_pingTimeMs = 0;

            // Connection time runs from here until the connected message is handled, so it
            // includes thread start, DNS, TCP connect and TLS handshake.
            m_connectionSW.Start();

            StartThread( name );
		}
        
		/// <summary>
		/// Closes nothing itself; it queues a stop message so that teardown happens on this
		/// client's thread through OnThreadMessage. It requires Connect to have created both
		/// stopwatches.
		/// </summary>
		private void ShutDown( )
		{
            m_connectionSW.Stop();
            m_pingSW.Stop();
			ThreadMessage tm = new ThreadMessage( OPCODE_THREAD_STOP );
			PostThreadMessage( tm );
		}

		/// <summary>
		/// Callable from any thread: the message is finalized, queued, and sent after any write
		/// already in progress.
		/// </summary>
		public void SendNetworkMessage( ObjectMsg msg )
		{
			msg.FinishSend();
			
			// Enqueue for background send
			sendQueue.Enqueue( msg );

			// Trigger a send
			this.BeginPostSend();
		}

		/// <summary>
		/// Reports whether the worker thread is running, not the socket state, so a connect attempt
		/// still in progress also counts.
		/// </summary>
		public bool IsConnected( )
		{
			return isRunning( );
		}

		/// <summary>
		/// A failed connect queues a stop, which leads to ThreadStopping and the stop notice to the
		/// receiver.
		/// </summary>
		protected override void ThreadStarted( )
		{
            Logger.DLog( "TCP socket ThreadStarted id {0}", System.Threading.Thread.CurrentThread.ManagedThreadId );
			if ( m_useProxy )
			{
				if ( !ConnectProxy( ) ) ShutDown( );
			}
			else
			{
				if ( !ConnectTo( m_target, m_port ) ) ShutDown( );
			}
		}

		/// <summary>
		/// Disposes the TLS stream before the network stream and the client it wraps. It then sends
		/// the receiver a stop message carrying this instance, so the receiver can tell which
		/// client ended; exceptions here are only logged.
		/// </summary>
		protected override void ThreadStopping( )
		{
			try
			{
				if ( m_sslStream != null )
				{
					m_sslStream.Dispose( );					
					m_sslStream = null;
				}

				if ( m_NON_SSL_stream != null )
				{
					m_NON_SSL_stream.Close( );					
					m_NON_SSL_stream = null;
				}

				if ( m_client != null )
				{
					m_client.Close( );
					m_client = null;
				}

				if ( m_msgReceiver != null )
				{
					ThreadMessage tm = new ThreadMessage( OPCODE_THREAD_STOP );
					tm.Append( this );
					m_msgReceiver.PostThreadMessage( tm );
				}
			}
			catch ( Exception ex )
			{
				Logger.e( LogCategory.General, ex );
			}
		}

		/// <summary>
		/// A stop closes the socket first so pending reads and writes end, then waits up to 5000 ms
		/// for the thread.
		/// </summary>
		public override void OnThreadMessage( ThreadMessage tmsg )
		{
			if ( tmsg.m_opcode == OPCODE_THREAD_STOP )
			{
				if ( m_client != null )
				{
					m_client.Close( );
					m_client = null;
				}
				StopThread( 5000 );
			}
			else if ( tmsg.m_opcode == OPCODE_THREAD_CONNECTED && m_client != null && isRunning( ) && m_client.Connected )
			{
                // Reached only while the socket is still open and the thread still runs, because a
                // stop may have been handled in between.
                m_connectionTimeMs = m_connectionSW.ElapsedMilliseconds;
                PostRead( );

                // start the timer and send a ping msg.
                m_pingTimeMs = 0;
                // The ping clock starts just before the heartbeat is queued, and onValidLink stops
                // it when the heartbeat comes back.
                m_pingSW.Restart();
                ObjectMsg heartbeatMsg = new ObjectMsg( MSG_HEARTBEAT );
                SendNetworkMessage( heartbeatMsg );
            }
        }


        /// <summary>
        /// TLS callback. NO_VALIDATION accepts every certificate, and a clean policy result is
        /// always accepted. Any strategy other than FULL_SSL_VALIDATION accepts the certificate
        /// despite errors. Full validation rebuilds the chain with the two embedded certificates in
        /// the extra store and offline revocation, ignoring untrusted-root and unknown-revocation
        /// flags.
        /// </summary>
        private bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (m_sslStrategy == Util.SslStrategy.NO_VALIDATION )
            {
                return true;
            }

            Logger.DLog( "ValidateServerCertificate" );

            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            if ( m_sslStrategy != Util.SslStrategy.FULL_SSL_VALIDATION )
            {
                Logger.DLog( "We are not checking the chain" );
                return true;
            }

            X509Certificate2 rootCert = new X509Certificate2(Convert.FromBase64String("MIIG6zCCBdOgAwIBAgIDAbUbMA0GCSqGSIb3DQEBBQUAMIIBIjELMAkGA1UEBhMCVVMxEzARBgNVBAgTCkNhbGlmb3JuaWExEjAQBgNVBAcTCVJvc2V2aWxsZTEgMB4GA1UEChMXSGV3bGV0dC1QYWNrYXJkIENvbXBhbnkxHjAcBgNVBAsTFUhQIEVkdWNhdGlvbiBTZXJ2aWNlczE/MD0GA1UECxM2KGMpMjAwNSBIZXdsZXR0LVBhY2thcmQsIEluYy4sIEZvciBhdXRob3JpemVkIHVzZSBvbmx5MRkwFwYDVQQLExBSb290IENlcnRpZmljYXRlMSYwJAYDVQQDEx1IZXdsZXR0LVBhY2thcmQgVmlydHVhbCBSb29tczEkMCIGCSqGSIb3DQEJARYVVGVhbS1WQ0Bncm91cHMuaHAuY29tMB4XDTE0MDUwMTE5MzUyNFoXDTI0MDUwODE5MzUyNFowggE9MQswCQYDVQQGEwJVUzETMBEGA1UECBMKQ2FsaWZvcm5pYTESMBAGA1UEBxMJUm9zZXZpbGxlMSAwHgYDVQQKExdIZXdsZXR0LVBhY2thcmQgQ29tcGFueTEeMBwGA1UECxMVSFAgRWR1Y2F0aW9uIFNlcnZpY2VzMT8wPQYDVQQLEzYoYykyMDA1IEhld2xldHQtUGFja2FyZCwgSW5jLiwgRm9yIGF1dGhvcml6ZWQgdXNlIG9ubHkxHjAcBgNVBAsTFUNlcnRpZmljYXRlIEF1dGhvcml0eTE8MDoGA1UEAxMzSGV3bGV0dC1QYWNrYXJkIFZpcnR1YWwgUm9vbXMgQ2VydGlmaWNhdGUgQXV0aG9yaXR5MSQwIgYJKoZIhvcNAQkBFhVUZWFtLVZDQGdyb3Vwcy5ocC5jb20wggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQDJ5UodIAeMqHDl4V+aG968KPxuMq4wf7u5hueOV8wb2bgF5Egvvfp6muaiC3EHfadFCnQaKi5h+amXmwlSHV0tW0NXlUzljt0WZkui1FrStrEwEJjC5wZWQlrNHTrNwGlFnk+WfyqOGSSYCnIAL0eqd8oU6SRbqZCceFo1SEbOpVIYuBsIrTdbqOiJGRu3ntGsbJQAHvrCrltuQ1Hc9nkLu8n6rHfO4mrW4KdVzz7MBdzu4w9+xYCv4L3steN9oBMpTnZBiGP+F8VIe7jCMJSPQ+eUfMRtZ8/i6dyNZjT5T2333XTpVeVluSP1GjThAuKCBZ3HBOkzAm/F2zZdC4j5AgMBAAGjggIJMIICBTAPBgNVHRMBAf8EBTADAQH/MEQGCWCGSAGG+EIBDQQ3FjUiSFAgVmlydHVhbCBSb29tcyBDZXJpdGlmaWNhdGUgQXV0aG9yaXR5IENlcnRpZmljYXRlIjAdBgNVHQ4EFgQUIEhcpPkgGDB0aAnH1pYqdMIGnKcwggFWBgNVHSMEggFNMIIBSYAUlAc/Jg5eWTwbVz6xT9Agev4/DCKhggEqpIIBJjCCASIxCzAJBgNVBAYTAlVTMRMwEQYDVQQIEwpDYWxpZm9ybmlhMRIwEAYDVQQHEwlSb3NldmlsbGUxIDAeBgNVBAoTF0hld2xldHQtUGFja2FyZCBDb21wYW55MR4wHAYDVQQLExVIUCBFZHVjYXRpb24gU2VydmljZXMxPzA9BgNVBAsTNihjKTIwMDUgSGV3bGV0dC1QYWNrYXJkLCBJbmMuLCBGb3IgYXV0aG9yaXplZCB1c2Ugb25seTEZMBcGA1UECxMQUm9vdCBDZXJ0aWZpY2F0ZTEmMCQGA1UEAxMdSGV3bGV0dC1QYWNrYXJkIFZpcnR1YWwgUm9vbXMxJDAiBgkqhkiG9w0BCQEWFVRlYW0tVkNAZ3JvdXBzLmhwLmNvbYIDAbUaMA4GA1UdDwEB/wQEAwIC5DAjBgNVHREBAf8EGTAXgRVUZWFtLVZDQGdyb3Vwcy5ocC5jb20wDQYJKoZIhvcNAQEFBQADggEBAAyDE3N6rNVd14HMugqWilEmVg3o0aU5ujV4xg3rU+kgN1yZsZCDdZWsY4lCqKqJ2admbWUnHxR6/nwwOlb5mA6Qe4dxmno2rO7hnwVFogfFie7xrAQmP44FsQ2/6+ny7UFInj+GuAguIcu5OX56tDXiDv/GFOUx4AA7wbtM98ea3XsJW6kjMsRR7icCaE9o7yoTwXHVazKJ3bZMRkLOAEMPEknoNhGRzlhFjl7qmilfWpwtdHnYiEd/p/nB3YItgs4SW4UHH3KUfOIDg27xgM/OgQyzpFsp6mW1FbLfBDG+hqsOy3u6g6zhOGDocjtGod/tvc48tx5lSe4tzf3ABdY="));
            X509Certificate2 intermediateCert = new X509Certificate2(Convert.FromBase64String("MIIFYjCCBEqgAwIBAgIDAbUaMA0GCSqGSIb3DQEBBQUAMIIBIjELMAkGA1UEBhMCVVMxEzARBgNVBAgTCkNhbGlmb3JuaWExEjAQBgNVBAcTCVJvc2V2aWxsZTEgMB4GA1UEChMXSGV3bGV0dC1QYWNrYXJkIENvbXBhbnkxHjAcBgNVBAsTFUhQIEVkdWNhdGlvbiBTZXJ2aWNlczE/MD0GA1UECxM2KGMpMjAwNSBIZXdsZXR0LVBhY2thcmQsIEluYy4sIEZvciBhdXRob3JpemVkIHVzZSBvbmx5MRkwFwYDVQQLExBSb290IENlcnRpZmljYXRlMSYwJAYDVQQDEx1IZXdsZXR0LVBhY2thcmQgVmlydHVhbCBSb29tczEkMCIGCSqGSIb3DQEJARYVVGVhbS1WQ0Bncm91cHMuaHAuY29tMB4XDTE0MDUwMTE5MzUyNFoXDTI5MDUxMjE5MzUyNFowggEiMQswCQYDVQQGEwJVUzETMBEGA1UECBMKQ2FsaWZvcm5pYTESMBAGA1UEBxMJUm9zZXZpbGxlMSAwHgYDVQQKExdIZXdsZXR0LVBhY2thcmQgQ29tcGFueTEeMBwGA1UECxMVSFAgRWR1Y2F0aW9uIFNlcnZpY2VzMT8wPQYDVQQLEzYoYykyMDA1IEhld2xldHQtUGFja2FyZCwgSW5jLiwgRm9yIGF1dGhvcml6ZWQgdXNlIG9ubHkxGTAXBgNVBAsTEFJvb3QgQ2VydGlmaWNhdGUxJjAkBgNVBAMTHUhld2xldHQtUGFja2FyZCBWaXJ0dWFsIFJvb21zMSQwIgYJKoZIhvcNAQkBFhVUZWFtLVZDQGdyb3Vwcy5ocC5jb20wggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQCpIYXM35/6+0Zm1Ncydwd86fN2AupHQ68rTkklPBlvtcw+YcuX+D9IP79yqsIKGpW+Kh0TS5Euqr2H9M4Aw7U14P8NuyBz0jRfmiC/1kTEXlmbOUf+BLmEMBIzdAi1jycrrCCtC4c6LpCAkvRxJ2rsAipNIKMiJf/j6BiZX1g8EaENhRVIoKWXdxFldSqlNKeVvUvdJo442F+LAo6XcSz0S29YIAfRGegR67YNYqRMNXGnqrlMa/UEZU6IEaso8a6kXiTNhjMplDRVYcvKKXjofeEFjHm4RdVvi102WTVpbp8D5aQQht8DQKtmcV1UIbQu/KXmUZKK1wKmGePxC1oHAgMBAAGjgZwwgZkwDwYDVR0TAQH/BAUwAwEB/zAyBglghkgBhvhCAQ0EJRYjIkhQIFZpcnR1YWwgUm9vbXMgUm9vdCBDZXJ0aWZpY2F0ZSIwHQYDVR0OBBYEFJQHPyYOXlk8G1c+sU/QIHr+PwwiMA4GA1UdDwEB/wQEAwIB5jAjBgNVHREBAf8EGTAXgRVUZWFtLVZDQGdyb3Vwcy5ocC5jb20wDQYJKoZIhvcNAQEFBQADggEBAB0ZLpVZC3C9aTlnax375X+SZ9GUJAUN1897Zo9KDRroKDNvRQVAJ+JVwBjctZZ7HIaxZJOJXRMty3tZxvLbjHAo+Q6HJ/FjgoniF/UQGqNrIzqg0ZTZz6XJfhx9moqyFTZFdjRhKPdihRjl3CSbhVfpyjPvL1+lAFytvzy8d1BAPItSEi1sBZxKipm1RDLOpNNK/dOWmPCgkkQr5vNckD3TcFKjGFX0wVSG0h7ldqIq+PPOTsf/zu/P8y8se8PPlyFwCVAdDg4ES8NDeB/Pq0NRCm9G+IL27Zq8nCN70zRfG4mhZk5A/DrNk+DQ27DR6vblS+8xbOLy34Hakutgrl4="));
            X509Chain newchain = new X509Chain(true);
            newchain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            newchain.ChainPolicy.ExtraStore.Add(intermediateCert);
            newchain.ChainPolicy.ExtraStore.Add(rootCert);
            X509Certificate2 cert2 = new X509Certificate2(certificate);
            newchain.Build(cert2);

            // A host-name mismatch fails at once; every other policy error is judged from the
            // rebuilt chain.
            bool chainStatusOk = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0;
            foreach (X509ChainStatus status in newchain.ChainStatus)
            {
                // Example: a status of UntrustedRoot|OfflineRevocation masks to 0 and passes,
                // while PartialChain or NotTimeValid leaves a bit set and fails.
                if ((status.Status & ~(X509ChainStatusFlags.UntrustedRoot | X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation)) != 0)
                    chainStatusOk = false;
            }

            // Accepted only if the rebuilt chain has exactly three elements and its last element
            // has the same thumbprint as the second embedded certificate.
            if (chainStatusOk && newchain.ChainElements.Count == 3 &&
                newchain.ChainElements[newchain.ChainElements.Count - 1].Certificate.Thumbprint ==
                intermediateCert.Thumbprint)
            {
                Logger.DLog("Certificate chain ok");
                return true;
            }
            Logger.DLog("ERROR: Server Certificate chain");
            Logger.DLog(cert2.ToString());
            return false;
        }

        // thread function
        private bool FindProxy( Uri target )
		{
			Uri testProxy = WebRequest.DefaultWebProxy.GetProxy( target );
			if ( testProxy == target )
			{
				Uri target2 = new Uri( "https://www.google.com" );
				testProxy = WebRequest.GetSystemWebProxy( ).GetProxy( target2 );
				if ( testProxy == target2 ) testProxy = target;
			}
			if ( testProxy == null ) return false;

			if ( testProxy == target )
			{
				Logger.DLog( "Proxy NOT required for {0}", target );
				return false;
			}
			else
			{
				Logger.DLog( "Proxy Found. Host {0}, Port {1}", testProxy.Host, testProxy.Port );
				m_proxyHost = testProxy.Host;
				m_proxyPort = testProxy.Port;
			}
			return true;
		}

		/// <summary>
		/// Only the target and the proxy endpoint are used; the user name and password are not
		/// passed to HttpProxyClient.
		/// </summary>
		private TcpClient ProxyTcpClient( string targetHost, int targetPort, string httpProxyHost, int httpProxyPort, string proxyUserName, string proxyPassword )
		{
			HttpProxyClient httpProxy = new HttpProxyClient( httpProxyHost, httpProxyPort );
			//generate connection from dotnet
			return httpProxy.CreateConnection( targetHost, targetPort );
		}

		// thread function
		private bool ConnectProxy( )
		{
			// Uses the configured proxy if one was given, otherwise discovers one; when no proxy
			// is found it returns false without an exception.
			try
			{
				bool ok = false;
				if ( m_proxyHost == null )
				{
					ok = FindProxy( new Uri( "https://connect.example/" ) );
				}
				else
				{
					ok = true;
				}

				if ( ok )
				{
					m_client = ProxyTcpClient( m_target, m_port, m_proxyHost, m_proxyPort, "UserName", "Userppwd" );
					if ( m_useSSL )
					{
						// The TLS host name is the target, not the proxy, so the certificate name
						// check applies to the server behind the tunnel.
						m_sslStream = new SslStream( m_client.GetStream( ), false, ValidateServerCertificate, null );
						m_sslStream.AuthenticateAsClient( m_target );
					}
					else
					{
						m_NON_SSL_stream = m_client.GetStream( );
					}
					Logger.DLog( "Proxy TCP connected" );
					ThreadMessage tm = new ThreadMessage( OPCODE_THREAD_CONNECTED );
					PostThreadMessage( tm );
					return true;
				}
			}
			catch ( Exception ex )
			{
                Logger.DLog("ConnectProxy Exception");
				Logger.e( LogCategory.Network, ex );
				ShutDown( );
			}
			return false;
		}

		// thread function
		private bool ConnectTo( string machineName, int port )
		{
			// First tries an IPv6 socket against all resolved addresses. Any failure there,
			// including DNS, closes that socket and falls back to TcpClient's own host-name
			// connect. Failures in the fallback or in TLS land in the outer catches, which record
			// elapsed time and a failure flag.
			try
			{
				if ( m_client != null )
				{
					m_client.Close( );
					m_client = null;
				}
                Logger.DLog("machineName {0}", machineName);
                try
                {
                    var addresslist = System.Net.Dns.GetHostAddresses(machineName);
                    foreach( var adr in addresslist )
                    {
                        Logger.DLog("ip family {0}, type {1}, addr {2}", adr.AddressFamily, adr.GetType(), adr.ToString()) ;
                    }
                    Logger.DLog("--- TRY All IPv6 Interfaces ---");
                    m_client = new TcpClient(AddressFamily.InterNetworkV6);
                    // Connect with an address array tries each address in turn until one succeeds.
                    m_client.Connect(addresslist, port);
                }
                catch(Exception ex)
                {
                    Logger.DLog("Exception: {0}", ex.Message);
                    if (m_client != null)
                    {
                        m_client.Close();
                        m_client = null;
                    }
                }

                if ( m_client == null )
                {
                    Logger.DLog("--- TRY IPv4 CONNECT ---");
                    m_client = new TcpClient(machineName, port);
                }

                // Disables Nagle's algorithm so small messages such as heartbeats go out without
                // delay.
                m_client.NoDelay = true; // we go for speed here...

                Logger.DLog("Tcp Direct socket connected to {0}:{1}", machineName, port);

				if ( m_useSSL )
				{
					m_sslStream = new SslStream( m_client.GetStream( ), false, ValidateServerCertificate, null );
                    Logger.DLog("SslStream built. AuthenticateAsClient");
                    // Authenticates against machineName, which is the name behind the mismatch
                    // flag in ValidateServerCertificate's policy errors.
                    m_sslStream.AuthenticateAsClient(machineName);
				}
				else
				{
					m_NON_SSL_stream = m_client.GetStream( );
				}
			}
			catch ( AuthenticationException e )
			{
                Logger.DLog("Exception: {0}", e.Message);
				if ( e.InnerException != null )
				{
                    Logger.DLog("Inner exception: {0}", e.InnerException.Message);
				}
				Logger.DLog( "Authentication failed - closing the connection." );
				if ( m_client != null )
				{
					m_client.Close( );
					m_client = null;
				}
                m_connectionTimeMs = m_connectionSW.ElapsedMilliseconds;
                // An AuthenticationException covers a rejected certificate or a failed handshake,
                // and is kept apart from other connect errors.
                m_isSslFailed = true;
				return false;
			}
			catch ( Exception ex )
			{
				Logger.DLog( "Connect Direct Exception" );
				Logger.e( LogCategory.Network, ex );
				if ( m_client != null )
				{
					m_client.Close( );
					m_client = null;
				}
                m_connectionTimeMs = m_connectionSW.ElapsedMilliseconds;
                m_isDirectConnectFailed = true;
				return false;
			}
			Logger.DLog( "TCP Direct connected" );
			ThreadMessage tm = new ThreadMessage( OPCODE_THREAD_CONNECTED );
			PostThreadMessage( tm );
			return true;
		}

		/// <summary>
		/// Reads into the shared buffer from its offset up to its free space, passing the state
		/// object so ReadCallback can find the TLS stream.
		/// </summary>
		private void PostRead( )
		{
			try
			{
				if ( !m_running )
					return;

				if ( m_useSSL )
				{
					// Stored so that ReadCallback calls EndRead on the same stream that began the
					// read.
					m_readState.stream = m_sslStream;
					m_sslStream.BeginRead( m_readState.buffer, m_readState.offset, m_readState.freeSpace( ), ReadCallback, m_readState );
				}
				else
				{
					m_NON_SSL_stream.BeginRead( m_readState.buffer, m_readState.offset, m_readState.freeSpace( ), ReadCallback, m_readState );
				}
			}
			catch ( Exception ex )
			{
				Logger.e( LogCategory.Network, ex );
				ShutDown( );
			}
		}

		// read callback
		private void ReadCallback( IAsyncResult ar )
		{
			try
			{
				if ( !isRunning( ) )
					return;

                StateObject state = (StateObject)ar.AsyncState;
                if (state == null)
                {
                    ShutDown();
                }
                int bytesRead = 0;

				if ( m_useSSL )
				{
					SslStream stream = state.stream;
					
					if ( stream == null )
					{
						ShutDown();
					} 
					else
					{
						bytesRead = stream.EndRead( ar );
					}
				}
				else
				{
					bytesRead = m_NON_SSL_stream.EndRead( ar );
				}

				// Zero bytes means the peer closed the stream, so the connection is stopped
				// instead of reading again.
				if ( bytesRead > 0 )
				{
					// just add whatever we've got...
					readQueue.addData( state.buffer, bytesRead );
					// Look for a full message...
					checkForMessage( );
					// The next read starts only after all complete messages in the queue are
					// handled, so messages are delivered in arrival order.
					PostRead( );
				}
				else
				{
					ShutDown( );
				}
			}
			catch ( Exception readException )
			{
				Logger.e( LogCategory.Network, readException );
				ShutDown( );
			}
		}

		// send handler. Send one msg...
		private void BeginPostSend( )
		{
            // Sends at most one message per call; SendCallback calls this again after each write,
            // so the queue drains one message at a time.
            lock (m_lockObject)
            {
				if ( !sending && ( sendQueue.IsEmpty == false ) )
				{
					ObjectMsg sendMsg = null;

					// Dequeue previously built messages and convert them to a send stream
					if ( sendQueue.TryDequeue( out sendMsg ) )
					{
						int size = 0;
						var bytes = sendMsg.ToByteArray( out size );
						// A message that serializes to zero bytes is dropped.
						if ( size > 0 )
						{
							PostSend( bytes, size );
						}
					}
				}
			}
		}

		private void PostSend( byte[] byteData, int size )
		{
			if ( !m_running )
				return;

			try
			{
				if ( m_useSSL )
				{
					if ( m_client != null && m_sslStream != null && size > 0 )
					{
						sending = true;
						// The finished Task is passed to SendCallback as its IAsyncResult.
						m_sslStream.WriteAsync( byteData, 0, size ).ContinueWith( SendCallback );
					}
				}
				else 
				{
					if ( m_client != null && m_NON_SSL_stream != null && size > 0 )
					{
						sending = true;
						m_NON_SSL_stream.WriteAsync( byteData, 0, size ).ContinueWith( SendCallback );
					}
				}
			}
			catch ( Exception sendException )
			{
				Logger.e( LogCategory.Network, sendException );
				ShutDown( );
			}

		}

		// send callback
		private void SendCallback( IAsyncResult ar )
		{
			// Once the client is stopped, no further sends are started and queued messages stay in
			// the queue.
			if ( !m_running )
				return;

			try
			{
				// We are done sending, so clear the flag and attempt to send again since we will not get
				// any other updates to send until the above send message has been recieved by the client.
				sending = false;
				this.BeginPostSend( ); // send all messages queued..
			}
			catch ( Exception stopEx )
			{
				Logger.e( LogCategory.Network, stopEx );
				ShutDown();
			}
		}

		// read support
		private bool peekMsg( out int sizeMsg )
		{
			// Returns true when a whole message is buffered; sizeMsg is the total message length,
			// header included.
			sizeMsg = 0;
			int rlen = readQueue.length( );

			if ( rlen > 100000000 ) // 100 megs, something is wrong
			{
				Logger.DLog( "Bad messages received." );
				ShutDown( );
				return false;
			}

			// Fewer than 7 buffered bytes cannot hold the header, so parsing waits for more data.
			if ( rlen < 7 ) return false;

			byte[] data = readQueue.peekData( );
			int offsetNetworkWrapperTotalSize = 1; // TAG_TLV_LENGTH OFFSET

			// Bytes 1 to 4 hold the total size in network byte order. For example, 00 00 01 00
			// there gives 256; with 200 bytes buffered the method returns false and waits.
			sizeMsg = System.Net.IPAddress.NetworkToHostOrder( BitConverter.ToInt32( data, offsetNetworkWrapperTotalSize ) );

			return sizeMsg <= rlen;
		}

		/// <summary>
		/// Called when the heartbeat comes back: it records the round trip and tells the receiver
		/// the link works.
		/// </summary>
		private void onValidLink()
		{
            Logger.DLog("Valid Link.");
            m_pingTimeMs = m_pingSW.ElapsedMilliseconds;
            m_pingSW.Stop();
            if (m_msgReceiver != null)
			{
				ThreadMessage msg = new ThreadMessage( OPCODE_THREAD_VALIDLINK );
				msg.Append( this );
				m_msgReceiver.PostThreadMessage( msg );
			}
		}

		/// <summary>
		/// Takes every complete message from the read queue. A size below 1 stops the connection,
		/// because taking zero bytes would repeat forever.
		/// </summary>
		private void checkForMessage( )
		{
			int sizeMsg = 0;
			while ( peekMsg( out sizeMsg ) )
			{
				if ( sizeMsg < 1 )
				{
					Logger.DLog( "Bad message received." );
					ShutDown( );
					return;
				}

				// The bytes are removed before validity is checked, so an invalid message is
				// consumed and dropped.
				ObjectMsg msgIn = new ObjectMsg( readQueue.takeData( sizeMsg ), sizeMsg, null );
				if ( msgIn.Valid )
				{
					if ( msgIn.OpCode == MSG_HEARTBEAT )
					{
						onValidLink();
						msgIn = null; // discard it...
					} 
					else if ( msgIn.OpCode == MSG_WATCHDOG )
					{
						msgIn = null; // discard it...
					}
					else
					{
						// All other opcodes go to the receiver as network messages; without a
						// receiver they are discarded.
						ThreadMessage tm = new ThreadMessage( OPCODE_NETWORK_MESSAGE );
						tm.Append( msgIn );
						if ( m_msgReceiver != null )
						{
							m_msgReceiver.PostThreadMessage( tm );
						}
						
					}
				}
			}
		}

		private static Hashtable certificateErrors = new Hashtable( );
	}
}
