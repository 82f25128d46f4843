// Stand-in room server's UDP side on the room port: members' datagrams (u64 room, u64 user, then the frame) deciphered with the key the manager gave them, pings answered, audio relayed.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Base;

namespace RoomServer
{
	/// <summary>
	/// The scheme of MiroBex.Droid's native AesCipher: key = SHA-256(key bytes, secret 58934 as 8 little-endian
	/// bytes); AES-256-CTR over the region after its first 4 bytes, with the IV nonce (those 4 bytes,
	/// in clear) and 12 zero bytes.
	/// </summary>
	public class UdpCipher : ICipher
	{
		private const long Secret = 58934;
		private Aes m_aes;
		private uint m_nonce = (uint)RandomNumberGenerator.GetInt32(int.MaxValue);

		public void Create(byte[] encryptionKey)
		{
			byte[] key = new byte[encryptionKey.Length + 8];
			encryptionKey.CopyTo(key, 0);
			BinaryPrimitives.WriteInt64LittleEndian(key.AsSpan(encryptionKey.Length), Secret);
			m_aes = Aes.Create();
			m_aes.Key = SHA256.HashData(key);
		}

		public void Destroy()
		{
			m_aes.Dispose();
		}

		public int EncryptData(ref byte[] data, int offset, int size)
		{
			BinaryPrimitives.WriteUInt32BigEndian(data.AsSpan(offset), Interlocked.Increment(ref m_nonce));
			Ctr(data, offset, size);
			return size;
		}

		public int DecryptData(ref byte[] data, int offset, int size)
		{
			Ctr(data, offset, size);
			return size - 4;
		}

		private void Ctr(byte[] data, int offset, int size)
		{
			byte[] counter = new byte[16];
			byte[] pad = new byte[16];
			Array.Copy(data, offset, counter, 0, 4);
			for (int i = 4; i < size; i += 16)
			{
				m_aes.EncryptEcb(counter, pad, PaddingMode.None);
				for (int j = 0; j < 16 && i + j < size; j++)
				{
					data[offset + i + j] ^= pad[j];
				}
				for (int k = 15; k >= 0 && ++counter[k] == 0; k--)
				{
				}
			}
		}
	}

	public partial class Server
	{
		private UdpClient m_udp;

		private void ListenUdp()
		{
			m_udp = new UdpClient(new IPEndPoint(IPAddress.Parse(host), RoomPort));
			Task.Run(async () =>
			{
				while (true)
				{
					UdpReceiveResult r;
					try
					{
						r = await m_udp.ReceiveAsync().ConfigureAwait(false);
					}
					catch (Exception)
					{
						return;
					}
					lock (Sync)
					{
						try
						{
							OnDatagram(r.Buffer, r.RemoteEndPoint);
						}
						catch (Exception ex)
						{
							Print("udp {0}: {1}", r.RemoteEndPoint, ex.Message);
						}
					}
				}
			});
		}

		private void OnDatagram(byte[] d, IPEndPoint from)
		{
			RoomState room;
			ulong userId = BinaryPrimitives.ReadUInt64BigEndian(d.AsSpan(8));
			RoomUser u = m_rooms.TryGetValue(BinaryPrimitives.ReadUInt64BigEndian(d), out room) ? room.users.Find(x => x.user.id == userId) : null;
			ObjectMsg msg = u == null ? null : new ObjectMsg(d, 16, d.Length - 16, u.cipher);
			if (msg == null || !msg.Valid)
			{
				return;
			}
			if (u.udp == null)
			{
				Print("room {0}: {1} has a UDP link from {2}", room.room.id, userId, from);
			}
			u.udp = from;
			if (msg.OpCode == OpMessage.OP_PING)
			{
				ObjectMsg pong = new ObjectMsg(OpMessage.OP_PING_RESPONSE);
				if (msg.CanReadBytes(8))
				{
					pong.SendUInt64(msg.ReadUInt64());
				}
				SendUdp(u, pong);
			}
			else if (msg.OpCode != OpMessage.OP_PING_RESPONSE)
			{
				ObjectMsg plain = new ObjectMsg(msg.OpCode);
				plain.SendBytes(msg, msg.RemainingMessageSize);
				plain.FinishSend();
				OnRoomRequest(u, plain, false);
			}
		}

		// server datagrams carry the frame alone, its body enciphered
		private void SendUdp(RoomUser to, ObjectMsg msg)
		{
			msg.FinishSend(to.cipher);
			int len;
			byte[] bytes = msg.ToByteArray(out len);
			m_udp.Send(bytes, len, to.udp);
		}
	}
}
