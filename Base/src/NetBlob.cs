using System;
using System.Diagnostics;

namespace Base
{
	/// <summary>
	/// One finished frame cut into packets of StreamUtil's cart size (TCP or UDP). The receiver
	/// acknowledges with the VBits map of the packets it holds, bit n for packet n, sent as
	/// u16 blobId, i32 mapSize, mapSize bytes. The sender sends a packet again while it is still
	/// unacknowledged pingtime ms after it went out.
	/// </summary>
	public class NetBlob
	{
		private const long MinWaitMs = 300;

		public ushort streamId;
		public ushort blobId;
		public int len;
		public bool sent;
		public bool done;
		public bool needToSendAck;
		public long pingtime = 1000;
		public Stopwatch stopWatch = Stopwatch.StartNew();

		private byte[] m_data;
		private int m_cartSize;
		private int m_packets;
		private VBits m_map;		// sender: acknowledged packets, receiver: received packets
		private int m_mapCount;
		private long[] m_sentAt;	// sender only; 0 = not sent yet

		public NetBlob(ushort aStreamId, ushort aBlobId, ObjectMsg msg, byte protocol)
		{
			streamId = aStreamId;
			blobId = aBlobId;
			m_data = msg.ToByteArray(out len);
			Init(protocol);
			m_sentAt = new long[m_packets];
		}

		public NetBlob(ushort aStreamId, ushort aBlobId, int totalSize, byte protocol)
		{
			streamId = aStreamId;
			blobId = aBlobId;
			len = totalSize;
			m_data = new byte[totalSize];
			Init(protocol);
		}

		private void Init(byte protocol)
		{
			m_cartSize = protocol == (byte)Util.SocketProtocol.SP_UDP ? StreamUtil.UDP_CART_SIZE : StreamUtil.TCP_CART_SIZE;
			m_packets = Math.Max(1, (len + m_cartSize - 1) / m_cartSize);
			m_map = new VBits(m_packets);
		}

		private int PacketSize(int idx)
		{
			return Math.Min(m_cartSize, len - idx * m_cartSize);
		}

		private bool IsDue(int idx, long now, long wait)
		{
			return m_sentAt[idx] == 0 || (!m_map.isSet(idx) && now - m_sentAt[idx] >= wait);
		}

		/// <summary>
		/// Packets sent less than pingTime ms ago and not acknowledged yet.
		/// </summary>
		public int Outstanding(int pingTime)
		{
			long now = stopWatch.ElapsedMilliseconds;
			int count = 0;
			for (int i = 0; i < m_packets; i++)
			{
				if (m_sentAt[i] > 0 && !m_map.isSet(i) && now - m_sentAt[i] < pingTime)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Picks the first packet never sent, else the first one due again (retransmit). Returns
		/// the blob's bytes with the packet at offset; nbytes is 0 when nothing is due.
		/// </summary>
		public byte[] nextPacket(out int idx, out int nbytes, out int offset, out bool retransmit, long now, long wait)
		{
			nbytes = 0;
			offset = 0;
			retransmit = false;
			for (idx = 0; idx < m_packets; idx++)
			{
				if (IsDue(idx, now, wait))
				{
					retransmit = m_sentAt[idx] != 0;
					m_sentAt[idx] = now;
					offset = idx * m_cartSize;
					nbytes = PacketSize(idx);
					break;
				}
			}
			return m_data;
		}

		public int needToSend(long now, long wait)
		{
			int count = 0;
			for (int i = 0; i < m_packets; i++)
			{
				if (IsDue(i, now, wait))
				{
					count++;
				}
			}
			return count;
		}

		public void recvAck(byte[] map, int mapSize, Metrics.RateCounter counter)
		{
			VBits acks = new VBits(map, m_packets, mapSize);
			long now = stopWatch.ElapsedMilliseconds;
			for (int i = 0; i < m_packets && (i >> 3) < mapSize; i++)
			{
				if (acks.isSet(i) && !m_map.isSet(i))
				{
					m_map.setBit(i);
					m_mapCount++;
					long rtt = now - m_sentAt[i];
					pingtime = Math.Max(MinWaitMs, 2 * rtt);
					if (counter != null)
					{
						counter.Add(rtt, PacketSize(i));
					}
				}
			}
			done = m_mapCount == m_packets;
		}

		/// <summary>
		/// Receiver side. True once the last missing packet has arrived.
		/// </summary>
		public bool addPacket(int idx, byte[] data, int nbytes)
		{
			if (idx < 0 || idx >= m_packets || m_map.isSet(idx))
			{
				return false;
			}
			if (nbytes > 0)
			{
				Array.Copy(data, 0, m_data, idx * m_cartSize, nbytes);
			}
			m_map.setBit(idx);
			m_mapCount++;
			return m_mapCount == m_packets;
		}

		public byte[] takeData(out int size)
		{
			size = len;
			return m_data;
		}

		public void sendAck(ObjectMsg msg)
		{
			msg.SendUInt16(blobId);
			msg.SendInt32(m_map.byteCount);
			msg.SendBytes(m_map.bitmap, m_map.byteCount);
		}
	}
}
