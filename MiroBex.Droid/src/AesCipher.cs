/*
 * Wraps a native cipher object from the MyRoomNativeAndroid library behind the ICipher interface.
 * Create passes the key bytes and a fixed number to the native side and stores the returned
 * handle. EncryptData and DecryptData pass a pointer into the caller's array at the given offset
 * and return the native result, or 0 when there is no handle. Destroy, Dispose and the finalizer
 * release the handle and reset it to zero, so later cipher calls return 0.
 */
using System;

namespace MiroBex.Droid
{
    public class AesCipher : Base.ICipher, IDisposable
    {
		private static readonly long AES_SECRET = 58934;

		IntPtr m_handle = IntPtr.Zero;

		[System.Runtime.InteropServices.DllImport("MyRoomNativeAndroid")]
		private extern static IntPtr aesCipherCreate(IntPtr key, int len, long secret);
		
		[System.Runtime.InteropServices.DllImport("MyRoomNativeAndroid")]
		private extern static void aesCipherDestroy(IntPtr handle);
		
		[System.Runtime.InteropServices.DllImport("MyRoomNativeAndroid")]
		private extern static int aesCipherEncrypt(IntPtr handle, IntPtr input, int inSize);
		
		[System.Runtime.InteropServices.DllImport("MyRoomNativeAndroid")]
		private extern static int aesCipherDecrypt(IntPtr handle, IntPtr input, int inSize);

		public void Create(byte[] encryptionKey)
		{
			unsafe
			{
				// Pinning stops the garbage collector from moving the array while native code
				// reads it through the pointer.
				fixed (void* p = encryptionKey)
				{
					var keyPtr = new IntPtr(p);
					this.m_handle = aesCipherCreate(keyPtr, encryptionKey.Length, AES_SECRET);
					// A zero handle is only logged, and no exception is thrown; EncryptData and
					// DecryptData then return 0.
					if (this.m_handle == IntPtr.Zero)
					{
						Base.Logger.DLog("failed to create UDP Cipher");
					}
				}
			}
		}

        public void Destroy()
        {
			Dispose();
		}

		public int EncryptData(ref byte[] data, int offset, int size)
        {
			int encSize = 0;
			if (this.m_handle != IntPtr.Zero)
			{
				unsafe
				{
					fixed (void* p = data)
					{
						var ptr = new IntPtr(p);
						// The native call starts offset bytes into the array; for example, offset
						// 4 makes it begin at the fifth byte and pass size bytes from there.
						ptr = IntPtr.Add(ptr, offset);
						encSize = aesCipherEncrypt(this.m_handle, ptr, size);
					}
				}
			}
			return encSize;
        }

        public int DecryptData(ref byte[] data, int offset, int size)
        {
			int decSize = 0;
			if (this.m_handle != IntPtr.Zero)
			{
				unsafe
				{
					fixed (void* p = data)
					{
						var ptr = new IntPtr(p);
						ptr = IntPtr.Add(ptr, offset);
						decSize = aesCipherDecrypt(this.m_handle, ptr, size);
					}
				}
			}
			return decSize;
		}
		#region IDisposable Support
		protected virtual void Dispose(bool disposing)
		{
			if (m_handle != IntPtr.Zero)
			{
				aesCipherDestroy(m_handle);
				// Zeroing the handle makes a second Dispose, or the finalizer, skip the native
				// destroy.
				this.m_handle = IntPtr.Zero;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~AesCipher()
		{
			// The finalizer only runs when Dispose was never called, because Dispose suppresses
			// finalization, so that case is logged before the handle is released.
			Base.DisposeUtils.LogUndisposed(this);

			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(false);
		}
		#endregion
	}
}
