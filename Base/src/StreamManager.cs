/*
 * Splits outgoing messages into numbered blobs per stream, paces their packets onto the network,
 * and reassembles incoming blobs into messages delivered in blob order. AddMessage queues a
 * message on its stream and starts a blob when the stream is idle. A 200 ms timer and each new
 * blob post a wake-up whose handling runs Transmit, which hands a few packets per call to
 * SendNetworkMessage. Acks read in on_OP_ACK_BLOB update and retire out-blobs, and onMsgSent then
 * starts the stream's next queued message. On the receiving side on_OP_NET_BLOB feeds receiveData,
 * ack() reports progress and on_OP_DEL_BLOB drops in-blobs, while SendNetworkMessage,
 * OnNetworkMessage and readyForMore are empty virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using static Base.Util;

namespace Base
{
	public class StreamManager : IMessageReceiver, IDisposable {
       	private List<NetBlob>		blobsIn;
		private List<NetBlob>		blobsOut;
		private List<Stream>		inStreams;
		private List<Stream>		outStreams;
		/// <summary>
		/// Scratch buffer for ack maps; on_OP_ACK_BLOB replaces it with the bytes it reads whenever
		/// a map is non-empty.
		/// </summary>
		byte[] 						tempMap = new byte[tempMapSize];
		/// <summary>
		/// Static, so one size is shared by every instance; it only grows, to the largest map size
		/// seen plus 128.
		/// </summary>
		private static int			tempMapSize = 256;
		private Util.SocketProtocol	protocol;
		private System.Timers.Timer	aTimer;
		/// <summary>
		/// Captured from the constructing thread; when present, all Transmit work is posted back to
		/// it rather than run on the timer's thread.
		/// </summary>
		private SynchronizationContext		m_syncContext = null;
		/// <summary>
		/// Cap on the count Transmit compares against: outstanding data across out-blobs plus one
		/// per packet sent in the current call.
		/// </summary>
		private int					trainSize;
		private IMessageReceiver	ownerThread;
        private Base.Metrics.StreamManagerCounters	instrumentation;

		// Instrumented variant
		public StreamManager(IMessageReceiver owner, Base.Metrics.StreamManagerCounters aInstrumentation ) {
			ownerThread = owner;
			m_syncContext = SynchronizationContext.Current;
			blobsIn		= new List<NetBlob>();
			blobsOut	= new List<NetBlob>();
			inStreams	= new List<Stream>();
			outStreams	= new List<Stream>();

			// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why OnTimer
			// only posts a wake-up instead of transmitting directly.
			aTimer = new System.Timers.Timer( 200.0); // Tick every 200 ms
			aTimer.Elapsed += OnTimer;
			aTimer.AutoReset = true;
			aTimer.Enabled = true;
			trainSize = StreamUtil.DEFAULT_TCP_MAXTRAINSIZE;
            instrumentation = aInstrumentation;
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Only logs that Dispose was skipped; Dispose(false) releases nothing, since the timer is
		/// only stopped on the disposing path.
		/// </summary>
		~StreamManager() {
			DisposeUtils.LogUndisposed(this);
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing) {
			// Dispose of Managed Objects
			if (disposing && aTimer != null) {
				aTimer.Stop();
				aTimer.Dispose();
				aTimer = null;
			}
		}
        
        /// <summary>
        /// Chooses the packet-train cap by protocol; the constructor starts with the TCP value.
        /// </summary>
        private void setProtocol(Util.SocketProtocol _protocol) {
        	protocol = _protocol;
        	if(protocol == Util.SocketProtocol.Tcp) {
        		trainSize = StreamUtil.DEFAULT_TCP_MAXTRAINSIZE;
        	} else {
        		trainSize = StreamUtil.DEFAULT_UDP_MAXTRAINSIZE;
        	}
        }

		public virtual void readyForMore(ushort aStreamId) {
		}

		public virtual void	OnNetworkMessage( ObjectMsg msg ) {
		}

		public virtual void SendNetworkMessage( ObjectMsg msg ) {
		}

		/**
		 * Post a outgoing message to stream aStreamId. Actual blob sdending is asynchronous
		 */
		public void AddMessage( ushort aStreamId, ObjectMsg msg ) {
			// The message is finished here before it goes into a blob, so callers may pass
			// messages that are still open.
			if( !msg.IsFinished()) {
				msg.FinishSend();
			}
			Stream aStream = FindOutGoingStream( aStreamId );
			if( aStream == null) {
				aStream = new Stream();
				aStream.streamId = aStreamId;
				aStream.nextBlobId = 0;
				outStreams.Add(aStream);
			}

			if( aStream != null ) {
				aStream.outGoingMessages.Add(msg);
				
				// Only one blob per stream is in flight; later messages wait in outGoingMessages
				// until onMsgSent releases the stream.
				if( !aStream.sending ) {
					ObjectMsg msg2 = aStream.TakeFirstOutGoingMsg();
					if( msg2 != null) {
						aStream.sending = true;
						SendMsg(aStream.streamId, aStream.GetNextBlobId(), msg2 );
					}
				}
			}
		}

		/// <summary>
		/// Every blob enters blobsOut here; its packets go out only when Transmit runs.
		/// </summary>
		private void SendMsg( ushort streamId, ushort blobId, ObjectMsg msg) {
			if( msg == null) {
				return;
			}
			NetBlob blob = new NetBlob( streamId, blobId, msg, (byte)protocol );

			blobsOut.Add(blob);
			TransmitAsync();
		}

		private void OnTimer(Object source, System.Timers.ElapsedEventArgs e ) {
			// Periodically transmit blobs, fill pipe
			TransmitAsync();
		}

		// post thread message to wake Transmit() up
		public void TransmitAsync() {
			// Opcode 12 is the one OnThreadMessage maps to Transmit; the two must stay in step.
			ThreadMessage wakeUp = new ThreadMessage( 12 );
			PostThreadMessage(wakeUp);
		}

		/// <summary>
		/// Runs on the captured context; exceptions are logged and swallowed so one failed pass
		/// does not stop later wake-ups.
		/// </summary>
		public void WakeUp( object state) {
			try {
				ThreadMessage tmsg = (ThreadMessage)state;
				OnThreadMessage(tmsg);
			}
			catch( Exception e) {
				Logger.DLog( "Error in StreamManager::WakeUp", new object[]{});
				Logger.e(LogCategory.Network,e);
			};
		}

		public void PostThreadMessage(ThreadMessage tmsg)
		{
			// With no context and no owner, the wake-up is dropped and only a later timer tick or
			// ack can lead to sending.
			if( m_syncContext != null) {
				m_syncContext.Post(WakeUp, tmsg);
			} else if( ownerThread != null) {
				tmsg.target = this;
				ownerThread.PostThreadMessage(tmsg);
			}
		}

		public void OnThreadMessage( ThreadMessage tmsg) {
			if( tmsg.m_opcode == 12 ) {
				Transmit();
			}
		}

		// If connection allows, send out blobs
		private void Transmit() {
			// Counts bytes still outstanding on all out-blobs, then adds one per packet sent;
			// sending stops when the total reaches trainSize.
			int nBytesOut=0;
			
			if( blobsOut.Count <1 ) {
				return;
			}
			
			// Count number of bytes already sent so far, see if more can be sent
			for( int i = 0; i < blobsOut.Count; i++) {
				NetBlob nbi = blobsOut[i];
				nBytesOut += nbi.Outstanding((int)nbi.pingtime);
			}

			int nPacketsSent = 0;
			int nBlobsSent=0;
			
			// Walks blobs in queue order, giving each a turn until it has nothing to send; for
			// example, with no outstanding data, two packets from the first blob end the call, or
			// one packet from each of two blobs if the first runs dry.
			while( nBytesOut < trainSize) {
				if( blobsOut.Count <= nBlobsSent ) {
					return;
				}
				NetBlob aBlob = blobsOut[nBlobsSent];
				long nowtime = aBlob.stopWatch.ElapsedMilliseconds;
				if( nowtime < 1 ) { nowtime = 1; }
				
				while( nBytesOut < trainSize ) {
					if( protocol == Util.SocketProtocol.Tcp) {
						// Both protocols get the same limit: the third attempt in one call
						// returns, so at most two packets go out per call.
						if( nPacketsSent > 1 ) {
							return; // Only 2 (for now) packets sent per cycle
						};
					} else { // Udp
						if( nPacketsSent > 1 ) {
							return; // Only 2 (for now) packets sent per cycle
						};
					}
					if( !transmitBlob( aBlob, nowtime, aBlob.pingtime ) ) {
						break; // nothing to send on this blob, let next blob have a turn
					}
					nBytesOut ++;
					nPacketsSent ++;
				}
				nBlobsSent ++;
			} // end while
		}

		/** try to send more data */
		/** @return true if packet sent, false if nothing to send */
		private bool transmitBlob( NetBlob b, long nowtime, long waitTime ) {
			int nidx, nbytes, offset;
			bool retransmit;
			// nbytes below 1 means this blob has no packet due now; retransmit marks a packet
			// being resent.
			byte[] datad = b.nextPacket(out nidx, out nbytes, out offset, out retransmit, nowtime, waitTime);

			// Create outgoing message

			if( nbytes < 1 ) {
				// Here sent means the stream was released for its next message, not that the blob
				// is acknowledged; it happens once per blob and only while blobsOut is below
				// DEFAULT_MAX_EMPTY_STREAM_OUTSTANDING.
				if (!b.sent) {
					if ( blobsOut.Count < StreamUtil.DEFAULT_MAX_EMPTY_STREAM_OUTSTANDING) { // OK to ask for more data
						b.sent = true;

						onMsgSent(b.streamId);
					}
				}
				return false;
			}

			if( retransmit ) {
				ObjectMsg nb;
				// A resent packet uses the same fields as opcode 21, prefixed by a random value in
				// 1..99 and followed by extra leading packet bytes.
				int randa = new System.Random().Next( 1, 100);

				nb = new ObjectMsg( (ushort)13582 );
				nb.SendUInt64( (ulong)randa);
				nb.SendUInt16( b.streamId);
				nb.SendUInt16( b.blobId);
				nb.SendInt32(nidx);
				nb.SendInt32(nbytes);
				nb.SendBytes(datad, offset, nbytes );
				nb.SendInt32( b.len);
				nb.SendByte( (byte)protocol);

				// create checksum-error
				randa = randa  % 20;
				// The extra length is randa modulo 20 clamped to 1..nbytes: randa 45 gives 5
				// bytes, randa 40 gives 0 and becomes 1, and a 3-byte packet caps it at 3.
				if( randa < 1) { randa = 1; }
				if( randa > nbytes) { randa = nbytes; }

				nb.SendBytes(datad, offset, randa);
				SendNetworkMessage(nb);
                if (instrumentation != null)
                {
                    if (protocol == Util.SocketProtocol.Tcp)
                    {
                        instrumentation.Tcp.AddError();
                    }
                    else
                    {
                        instrumentation.Udp.AddError();
                    }
                }
			} else {
				ObjectMsg nb;
				nb = new ObjectMsg( (ushort)21 );
				nb.SendUInt16( b.streamId);
				nb.SendUInt16( b.blobId);
				nb.SendInt32(nidx);
				nb.SendInt32(nbytes);
				nb.SendBytes(datad, offset, nbytes );
				nb.SendInt32( b.len);
				nb.SendByte( (byte)protocol);
				SendNetworkMessage(nb);
			}
			// Once needToSend reports nothing left for this blob, the stream is released early so
			// the next message can start before acks complete.
			if (!b.sent) {
				if( b.needToSend(nowtime, waitTime) < 1 ) {

					if ( blobsOut.Count < StreamUtil.DEFAULT_MAX_EMPTY_STREAM_OUTSTANDING) { // OK to ask for more data
						b.sent = true;

						onMsgSent(b.streamId);
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// Finds the out-stream by id, clears its sending flag and starts its next queued message
		/// as a new blob, then signals readyForMore.
		/// </summary>
		private void onMsgSent( ushort _streamId) { // message sent to net; by networkRoom; calls back
			for( int i = 0; i < outStreams.Count; i++) {
				Stream s = outStreams[i];
				if( s.streamId == _streamId) {
					s.sending = false;

					ObjectMsg nextMessage = s.TakeFirstOutGoingMsg();
					if( nextMessage != null) {
						s.sending = true;
						SendMsg(s.streamId, s.GetNextBlobId(), nextMessage);
					} else if ( blobsOut.Count < StreamUtil.DEFAULT_MAX_EMPTY_STREAM_OUTSTANDING) {
						readyForMore(_streamId);
					}
					
					readyForMore(_streamId);
					break;
				}
			}
		}

		/// <summary>
		/// Space means the stream has no queued message, no blob in flight and fewer than 4 blobs
		/// are pending overall; unknown streams report space.
		/// </summary>
		public bool hasSpace(ushort _streamId ) { // am I ready for more messages in queue?
			for( int i = 0; i < outStreams.Count; i++) {
				if( outStreams[i].streamId == _streamId) { // Number of messages hold multi-packet messages of any length
					bool space = false;
					if( outStreams[i].outGoingMessages.Count < 1 && !outStreams[i].sending && blobsOut.Count < 4) {
						space = true;
					}
					return space;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Reads streamId, blobId, packet index, packet length, packet bytes only when the length
		/// is positive, total blob size, then the protocol byte, the same order transmitBlob
		/// writes.
		/// </summary>
		public void on_OP_NET_BLOB( ObjectMsg msg) {
			ushort streamId = msg.ReadUInt16();
			ushort blobId = msg.ReadUInt16();
			int index = msg.ReadInt32();
			int len = msg.ReadInt32();

			byte[]data=null;
			if( len > 0) {
				data = msg.ReadBytes(len);
			}
			int size = msg.ReadInt32();
			
			byte bProtocol = msg.ReadByte();

			receiveData( streamId, blobId, index, data, len, size, bProtocol );
		}

		// retransmit error
		public void on_OP_NET_BLOB_ERROR( ObjectMsg msg) {
			// The leading random value is read and discarded; bytes after the protocol byte are
			// left unread.
			ulong randa = msg.ReadUInt64(); // rand num
			on_OP_NET_BLOB(msg);
		}

		public void on_OP_ACK_BLOB( ObjectMsg msg) {
			// Each entry holds streamId, blobId, a map length and the map bytes; the loop count
			// comes from the first field.
			ushort msgcount = msg.ReadUInt16();
			for( int j = 0; j < msgcount; j++) {
				ushort streamId = msg.ReadUInt16();
				ushort blobId = msg.ReadUInt16();
					int mapsize = msg.ReadInt32();
				// Example: a 300-byte map with tempMapSize 256 sets the size to 428 and allocates
				// a fresh buffer.
				if( mapsize > tempMapSize ) {
					tempMapSize = mapsize+128; tempMap = null; tempMap = new byte[tempMapSize];
				}
				if( mapsize > 0) {
					tempMap = msg.ReadBytes(mapsize);
				}

				// Find corresponding out-blob
				bool found=false;
				for( int i =0;i < blobsOut.Count; i++) {
					NetBlob nbi = blobsOut[i];
					if( nbi.streamId == streamId && nbi.blobId == blobId ) { // Found in SENDING queue
						found = true;
						// Udate packet status
						if( instrumentation != null)
                        {
							nbi.recvAck(tempMap, mapsize, protocol == Util.SocketProtocol.Tcp ? instrumentation.Tcp : instrumentation.Udp );
						} else {
							nbi.recvAck(tempMap, mapsize, null );
						}
						// done is set by recvAck; the blob is removed and opcode 23 tells the
						// receiver to drop its copy.
						if( nbi.done ) {
							// Blob done!
							bool sent = nbi.sent;
							blobsOut.RemoveAt(i);
							nbi = null;
							// we may have data to send on newly opened stream!
							// callback OnReadyForMore() if possible
							
							// Send out delete info
							ObjectMsg delMsg;
							delMsg = new ObjectMsg( (ushort)23 );
							delMsg.SendUInt16( streamId);
							delMsg.SendUInt16( blobId);

							SendNetworkMessage( delMsg);

							// If the stream was already released from transmitBlob, onMsgSent is
							// not called a second time for this blob.
							if( sent )
								break;
							
							onMsgSent(streamId);
						}
						break;
					}
				} // out for

				// Acks for unknown blobs still get a delete reply, so the receiver can discard
				// blobs this side no longer holds.
				if( !found) {
					ObjectMsg delMsg2;
					delMsg2 = new ObjectMsg( (ushort)23 );
					delMsg2.SendUInt16( streamId);
					delMsg2.SendUInt16( blobId);
					SendNetworkMessage( delMsg2 );
				}
			} // end for j

			// Removed blobs lower the outstanding total, so another Transmit pass may send more.
			TransmitAsync(); // we may have more to send now
		}

		// receiver side only
		public void on_OP_DEL_BLOB( ObjectMsg msg) {
			ushort streamId = msg.ReadUInt16();
			ushort blobId = msg.ReadUInt16();

			int count = blobsIn.Count;
			
			// Removing inside the loop is safe only because the loop breaks immediately after.
			for( int i = 0; i < count; i++) {
				NetBlob nbi = blobsIn[i];
				if( nbi.streamId == streamId && nbi.blobId == blobId ) {
					if( !nbi.done ) {
						Logger.DLog( " deleted unfinished blob", new object[]{} );
					}
					blobsIn.RemoveAt(i);
					nbi = null;
					break;
				}
			}
		}

		// received a blob. Data may be null if empty blob
		private void receiveData( ushort streamId, ushort blobId, int idx, byte[] data, int len, int totsize, byte bProtocol) {
			// Acks are re-requested for every packet, even duplicates of a finished blob, so the
			// sender learns of packets it may think lost.
			int count = blobsIn.Count;
			
			for( int i = 0; i < count; i++) {
				NetBlob nbi = blobsIn[i];
				if( nbi.streamId == streamId && nbi.blobId == blobId ) {
					nbi.needToSendAck = true;
					if( !nbi.done ) {
						if( nbi.addPacket(idx, data, len ) ) {
							// Blob done!
							nbi.done = true;
							int size=0;
							ObjectMsg message = new ObjectMsg( nbi.takeData( out size), size, (ICipher)null);

							// Send message in correct order
							recvMsg(streamId, blobId, message);
							
						}
					}
					return;
				}
			} // end for
				
			// New net-blob msg!
			NetBlob nb = new NetBlob( streamId, blobId, totsize, bProtocol );
			blobsIn.Add(nb);
			// The recursive call finds the just-added blob and handles the packet through the
			// branch above, recursing once at most.
			receiveData( streamId, blobId, idx, data, len, totsize, bProtocol );
		}
		
		// Message processing, handles separate streams
		private void recvMsg( ushort aStreamId, ushort aBlobId, ObjectMsg aMsg) {
			Stream aStream = FindIncomingStream(aStreamId);
			if( aStream == null) {
				aStream = new Stream();
				aStream.streamId = aStreamId;
				// Incoming streams expect blob 1 first; messages for other ids are buffered until
				// the gap fills.
				aStream.nextBlobId = (ushort)(1);
				inStreams.Add(aStream);
			}
			
			// Fast path only when nothing is buffered; otherwise the message joins the buffer and
			// sortMessages orders delivery.
			if( aBlobId == aStream.nextBlobId && aStream.incomingMsg.Count == 0) { // Correct order and no srored messages
				aStream.nextBlobId++;

				OnNetworkMessage( aMsg );
				
				return;
			}
			
			// Buffer message for next call
			MsgOrder order = new MsgOrder( aBlobId, aMsg );
			// Example: with nextBlobId 1, blob 2 is buffered; when blob 1 arrives the buffer is
			// non-empty, so it is buffered too and sortMessages delivers 1 then 2.
			aStream.incomingMsg.Add( order );
			
			sortMessages( aStream );
		}

		private void sortMessages( Stream stream) {
			MsgOrder toSend=null;
			
			// Find mssage with correct order
			int count = stream.incomingMsg.Count;
			
			// Each pass delivers at most one message with id nextBlobId; recursion repeats until
			// the next id is missing.
			for( int i = 0; i < count; i++) {
				MsgOrder msg = stream.incomingMsg[i];
				if( msg.idx == stream.nextBlobId) {
					toSend = msg;
					break;
				}
			}
			
			// nextBlobId is incremented before the hook runs, so a reentrant delivery sees the
			// updated expectation.
			if( toSend != null ) {
				// Send to receiver
				stream.nextBlobId++;
				OnNetworkMessage(toSend.msg);
				stream.incomingMsg.Remove(toSend);
				toSend = null;
			} else {
				return;
			}
			// recursive, in case we have more blobs to send
			sortMessages(stream);
		}

		/// <summary>
		/// Linear search by id; returns null when the stream has not been seen.
		/// </summary>
		public Stream FindIncomingStream( ushort aStreamId ) {
			int count = inStreams.Count;
			for( int i = 0; i < count; i++) {
				if( inStreams[i].streamId == aStreamId ) {
					return inStreams[i];
				}
			}
			return null;
		}

		public Stream FindOutGoingStream( ushort aStreamId ) {
			int count = outStreams.Count;
			for( int i = 0; i < count; i++) {
				if( outStreams[i].streamId == aStreamId ) {
					return outStreams[i];
				}
			}
			return null;
		}

		/* Receiver needs to send out acks when possible */
		public void ack() {
			// num must equal the number of entries written below, since on_OP_ACK_BLOB loops that
			// many times.
			ushort num=0;
			int i;
			for( i = 0; i < blobsIn.Count; i++) {
				if( blobsIn[i].needToSendAck ) {
					num ++;
				}
			}
			if( num == 0) { return; }
			
			ObjectMsg ack = new ObjectMsg( (ushort)22 );
			ack.SendUInt16( num);
			
			for( i = 0; i < blobsIn.Count; i++) {
				NetBlob b = blobsIn[i];
				if( b.needToSendAck ) {
					b.needToSendAck = false;
					ack.SendUInt16(b.streamId);
					// streamId is written here and sendAck appends the rest of the entry, which
					// on_OP_ACK_BLOB reads as blobId, map length and map.
					b.sendAck(ack);
				}
			}
			
			SendNetworkMessage(ack);
		}
    }
}
