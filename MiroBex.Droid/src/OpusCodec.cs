/*
 * Wraps an Opus encoder and decoder that live in the app's native library, calling its exported
 * functions through P/Invoke. Each wrapper owns one native handle. open creates the handle after
 * destroying any previous one, and Dispose or the finalizer destroys it. encode and decode pass
 * the native addresses of Java direct byte buffers straight to native code, so managed code copies
 * no audio data.
 */
using System;
using System.Runtime.InteropServices;

namespace MiroBex.Droid
{
    public class OpusCodec
    {
        /// <summary>
        /// Defined for callers to compare against the values returned by the native calls.
        /// </summary>
        public static int OPUS_OK = 0;

        public class Encoder : IDisposable
        {
            public static int OPUS_APPLICATION_VOIP = 2048;

            [DllImport("MyRoomNativeAndroid", EntryPoint = "opusEncoderCreate")]
            private static extern IntPtr opusEncoderCreate(int freqSample, int channels, int mode, int frameSize);

            [DllImport("MyRoomNativeAndroid", EntryPoint = "opusEncoderDestroy")]
            private static extern void opusEncoderDestroy(IntPtr handle);

            [DllImport("MyRoomNativeAndroid", EntryPoint = "opusEncoderEncode")]
            private static extern int opusEncoderEncode(IntPtr handle, IntPtr inBuf, int inSize, IntPtr outBuf, int outBufMaxSize);

            /// <summary>
            /// Zero means no encoder is open. close relies on this to skip the destroy call, which
            /// makes repeated closes harmless.
            /// </summary>
            private IntPtr _handle = IntPtr.Zero;

            public void open(int fs, int channels, int frameSize)
            {
                close();
                // Any earlier encoder is destroyed first, so calling open again with a new sample
                // rate, channel count or frame size does not leak the old native object.
                _handle = opusEncoderCreate(fs, channels, OPUS_APPLICATION_VOIP, frameSize);
            }

            private void close()
            {
                if (_handle != IntPtr.Zero)
                {
                    opusEncoderDestroy(_handle);
                    _handle = IntPtr.Zero;
                }
            }
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            /// <summary>
            /// Reached only when Dispose was not called, because Dispose suppresses finalization.
            /// The undisposed instance is logged, and the native encoder is still freed.
            /// </summary>
            ~Encoder()
            {
                Base.DisposeUtils.LogUndisposed(this);
                Dispose(false);
            }
            protected virtual void Dispose(bool disposing)
            {
                close();
            }

            /// <summary>
            /// GetDirectBufferAddress yields a usable address only for direct buffers, so both
            /// buffers must be allocated as direct. The lengths are passed unchanged, and the
            /// native result is returned as is.
            /// </summary>
            public int encode(Java.Nio.ByteBuffer input, int inputLength, Java.Nio.ByteBuffer output, int maxOutputLen)
            {
                IntPtr inBuf = input.GetDirectBufferAddress();
                IntPtr outBuf = output.GetDirectBufferAddress();
                return opusEncoderEncode(_handle, inBuf, inputLength, outBuf, maxOutputLen);
            }
        }//class Encoder

        public class Decoder : IDisposable
        {
            [DllImport("MyRoomNativeAndroid", EntryPoint = "opusDecoderCreate")]
            private static extern IntPtr opusDecoderCreate(int fs, int channels);

            [DllImport("MyRoomNativeAndroid", EntryPoint = "opusDecoderDestroy")]
            private static extern void opusDecoderDestroy(IntPtr handle);

            [DllImport("MyRoomNativeAndroid", EntryPoint = "opusDecoderDecode")]
            private static extern int opusDecoderDecode(IntPtr handle, IntPtr inFrame, int inFrameSize, IntPtr outFrame, int outFrameMaxSize, int decodeFEC);

            private IntPtr _handle = IntPtr.Zero;

            public void open(int fs, int channels)
            {
                close();
                _handle = opusDecoderCreate(fs, channels);
            }
            private void close()
            {
                if (_handle != IntPtr.Zero)
                {
                    opusDecoderDestroy(_handle);
                    _handle = IntPtr.Zero;
                }
            }
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            ~Decoder()
            {
                Base.DisposeUtils.LogUndisposed(this);
                Dispose(false);
            }
            protected virtual void Dispose(bool disposing)
            {
                close();
            }

            /// <summary>
            /// Accepts input already held in native memory, for callers that have a raw pointer
            /// rather than a ByteBuffer. Only the output must be a direct buffer.
            /// </summary>
            public int decode(IntPtr inFrame, int inputLength, Java.Nio.ByteBuffer output, int outputFrameSize, int decodeFEC)
            {
                IntPtr outBuf = output.GetDirectBufferAddress();
                return opusDecoderDecode(_handle, inFrame, inputLength, outBuf, outputFrameSize, decodeFEC);
            }
            public int decode(Java.Nio.ByteBuffer input, int inputLength, Java.Nio.ByteBuffer output, int outputFrameSize, int decodeFEC)
            {
                IntPtr inBuf = input.GetDirectBufferAddress();
                IntPtr outBuf = output.GetDirectBufferAddress();
                return opusDecoderDecode(_handle, inBuf, inputLength, outBuf, outputFrameSize, decodeFEC);
            }
        }//class Decoder
    }//class OpusCodec

}
