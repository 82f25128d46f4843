using System;
using System.Runtime.InteropServices;

namespace MiroBex.Droid
{
    public class SilenceDetector : IDisposable
    {
        [DllImport("MyRoomNativeAndroid")]
        private static extern IntPtr vadCreate(int fs, int numFrames);
        [DllImport("MyRoomNativeAndroid")]
        private static extern void vadDestroy(IntPtr handle);
        [DllImport("MyRoomNativeAndroid")]
        private static extern bool vadIsSilent(IntPtr handle, IntPtr audio_frame);

        IntPtr _handle;

        public SilenceDetector()
        {
            _handle = IntPtr.Zero;
        }

        public void open(int fs, int numFrames)
        {
            _handle = vadCreate(fs, numFrames);
        }

        private void close()
        {
            if (_handle != IntPtr.Zero)
            {
                vadDestroy(_handle);
                // Zeroing the handle lets close run more than once, so a repeated Dispose never
                // frees the native detector twice.
                _handle = IntPtr.Zero;
            }
        }

        public bool isSilent(IntPtr inFrame)
        {
            return vadIsSilent(_handle, inFrame);
        }

        public bool isSilent(Java.Nio.ByteBuffer input)
        {
            var inFrame = input.GetDirectBufferAddress();
            return vadIsSilent(_handle, inFrame);
        }

        protected virtual void Dispose(bool disposing)
        {
            this.close();
        }

        ~SilenceDetector()
        {
            // Runs only when Dispose was skipped; logs that, then still frees the native detector.
            Base.DisposeUtils.LogUndisposed(this); Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The native detector is already freed, so the finalizer would only log a spurious
            // undisposed warning.
            GC.SuppressFinalize(this);
        }
    }
}
