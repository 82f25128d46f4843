using System;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace MiroBex.Droid
{
	/// <summary>
	/// The elements of a Java byte[] reached through its handle without a copy, pinned until Dispose.
	/// </summary>
	public unsafe sealed class FastJavaByteArray : IDisposable
	{
		GCHandle m_pin;

		public FastJavaByteArray(IntPtr handle, bool readOnly)
		{
			byte[] array = (byte[])JNIEnv.GetArray(handle, JniHandleOwnership.DoNotTransfer, typeof(byte));
			m_pin = GCHandle.Alloc(array, GCHandleType.Pinned);
			Raw = (byte*)m_pin.AddrOfPinnedObject();
		}

		public byte* Raw { get; private set; }

		public void Dispose()
		{
			if (m_pin.IsAllocated)
			{
				m_pin.Free();
			}
			Raw = null;
		}
	}
}
