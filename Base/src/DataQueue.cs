using System;

namespace Base
{
	/// <summary>
	/// Received bytes not yet split into messages. The buffered data always starts at offset 0 of
	/// the array peekData returns.
	/// </summary>
	public class DataQueue
	{
		private byte[] m_data = new byte[16384];
		private int m_length;

		public void addData(byte[] data, int len)
		{
			if (m_length + len > m_data.Length)
			{
				Array.Resize(ref m_data, Math.Max(m_data.Length * 2, m_length + len));
			}
			Array.Copy(data, 0, m_data, m_length, len);
			m_length += len;
		}

		public int length()
		{
			return m_length;
		}

		public byte[] peekData()
		{
			return m_data;
		}

		public byte[] takeData(int len)
		{
			byte[] taken = new byte[len];
			Array.Copy(m_data, 0, taken, 0, len);
			m_length -= len;
			Array.Copy(m_data, len, m_data, 0, m_length);
			return taken;
		}
	}
}
