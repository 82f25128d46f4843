/*
 * Wraps a native VP8 decoder and encoder, each held as an opaque handle from the native library.
 * open creates the handle after destroying any previous one, the public methods pass it to native
 * calls, and Dispose or the finalizer destroys it. The encoder reuses one direct ByteBuffer for
 * output and grows it to the largest input size seen. It unpacks the native result into a byte
 * count and a key-frame flag in an EncodedFrame. Decoded frames are written by native code into an
 * Android Bitmap through the JNI environment.
 */
using System;
using System.Runtime.InteropServices;
using Android.Graphics;
using Base;
using Java.Lang;
using Java.Nio;
using Java.Util;
using Exception = System.Exception;

namespace MiroBex.Droid
{
    public class VP8Codec
    {
        public class Decoder : System.IDisposable
        {
            /// <summary>
            /// IntPtr.Zero means no native decoder exists; close checks for it and open replaces
            /// it.
            /// </summary>
            IntPtr _theDecoder;

            [DllImport("MyRoomNativeAndroid", EntryPoint = "vp8DecoderCreate")]
            extern static IntPtr vp8DecoderCreate();

            [DllImport("MyRoomNativeAndroid", EntryPoint = "vp8DecoderDestroy")]
            extern static void vp8DecoderDestroy(IntPtr handle);

            [DllImport("MyRoomNativeAndroid", EntryPoint = "vp8DecoderDecode")]
            extern static void vp8DecoderDecode(IntPtr handle, IntPtr pInput, int inputLength);

            [DllImport("MyRoomNativeAndroid", EntryPoint = "vp8DecoderSkipAllFrames")]
            extern static void vp8DecoderSkipAllFrames(IntPtr handle);

            [DllImport("MyRoomNativeAndroid", EntryPoint = "vp8DecoderGetDecodedFrame")]
            extern static bool vp8DecoderGetDecodedFrame(IntPtr handle, IntPtr jnienv, IntPtr bitmap);

            public Decoder()
            {
                _theDecoder = IntPtr.Zero;
            }

            public void open()
            {
                // Reopening destroys the previous native decoder first, so repeated open calls do
                // not leak handles.
                close();
                _theDecoder = vp8DecoderCreate();
            }

            void close()
            {
                if (_theDecoder != IntPtr.Zero)
                {
                    vp8DecoderDestroy(_theDecoder);
                    // Zeroing the handle makes a second close, or Dispose after close, a no-op
                    // instead of a second destroy.
                    _theDecoder = IntPtr.Zero;
                }
            }

            public void decode(IntPtr input, int inputLength)
            {
                // The pointer and length go straight to native code; nothing on the managed side
                // copies or checks them.
                vp8DecoderDecode(_theDecoder, input, inputLength);
            }

            public void skipAllFrames()
            {
                vp8DecoderSkipAllFrames(_theDecoder);
            }

            public bool getNextFrame(Bitmap bitmap)
            {
                // The current JNI environment and the bitmap's Java handle let native code write
                // pixels into the Bitmap directly. The native bool comes back unchanged.
                bool ret = vp8DecoderGetDecodedFrame(_theDecoder, Android.Runtime.JNIEnv.Handle, bitmap.Handle);
                return ret;
            }

            protected virtual void Dispose(bool disposing)
            {
                close();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~Decoder()
            {
                // Reaching the finalizer means Dispose was never called, so this is logged first.
                // Dispose(false) only touches the IntPtr field, which makes it usable here.
                DisposeUtils.LogUndisposed(this);
                Dispose(false);
            }
        }

        public class Encoder : System.IDisposable
        {
            IntPtr _theEncoder;
            /// <summary>
            /// One buffer is shared by every EncodedFrame returned. Each encode call overwrites it,
            /// so a frame's Data must be consumed before the next encode.
            /// </summary>
            ByteBuffer _outBuf;
            int _bufSize;

            [DllImport("MyRoomNativeAndroid", EntryPoint = "vp8EncoderCreate")]
            extern static IntPtr vp8EncoderCreate(int width, int height, int kfMaxDist, int bitRate);

            [DllImport("MyRoomNativeAndroid", EntryPoint = "vp8EncoderDestroy")]
            extern static void vp8EncoderDestroy(IntPtr handle);

            [DllImport("MyRoomNativeAndroid", EntryPoint = "vp8EncoderEncode")]
            extern static long vp8EncoderEncode(IntPtr handle, IntPtr pInput, int inSize, IntPtr pOutput, bool forceKeyFrame, int rotationAngle);

            public Encoder()
            {
                _theEncoder = IntPtr.Zero;
                _outBuf = null;
                _bufSize = 0;
            }

            public void open(int width, int height, int kfMaxDist, int bitRate)
            {
                close();
                _theEncoder = vp8EncoderCreate(width, height, kfMaxDist, bitRate);
            }

            void close()
            {
                if (_theEncoder != IntPtr.Zero)
                {
                    vp8EncoderDestroy(_theEncoder);
                    // Dropping the buffer with the encoder makes the first encode after a reopen
                    // allocate a fresh one.
                    _outBuf = null;
                    _bufSize = 0;
                    _theEncoder = IntPtr.Zero;
                }
            }

            protected virtual void Dispose(bool disposing)
            {
                close();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            ~Encoder()
            {
                DisposeUtils.LogUndisposed(this);
                Dispose(false);
            }

            /// <summary>
            /// Data is the encoder's shared buffer, and only its first Size bytes belong to this
            /// frame.
            /// </summary>
            public class EncodedFrame
            {
                public ByteBuffer Data;
                public int Size;
                public bool IsKeyFrame;
            }

            public EncodedFrame encode(IntPtr inBuf, int inSize, bool forceKeyFrame, int rotationAngle)
            {
                // The output buffer's capacity comes from the input size and only ever grows.
                // Inputs of 460800 and then 115200 bytes both use the 460800-byte buffer.
                if (inSize > _bufSize)
                {
                    _outBuf = ByteBuffer.AllocateDirect(inSize);
                    _bufSize = inSize;
                }

                // Rewind sets the position back to zero without changing the limit, so the caller
                // gets the buffer positioned at the start.
                _outBuf.Rewind();

                long encInfo = vp8EncoderEncode(_theEncoder, inBuf, inSize, _outBuf.GetDirectBufferAddress(), forceKeyFrame, rotationAngle);
                // The native result packs two values. The low 32 bits hold the output byte count
                // and bits 32 to 39 hold the key-frame flag. For example, 0x0000000100001F40 gives
                // 8000 bytes and a key frame.
                int outSize = (int)(encInfo & 0xffffffff);

                // A zero or negative byte count means this input produced no output, and the
                // caller receives null.
                if (outSize < 1)
                {
                    return null;
                }
                bool isKF = ((byte)((encInfo >> 32) & 0xff) == 0x01);

                return new EncodedFrame { Data = _outBuf, Size = outSize, IsKeyFrame = isKF };
            }
        }
    }
}
