/*
 * Shows a remote participant's video stream by decoding incoming frame messages into a bitmap that
 * a child VideoView draws. Frames arrive through OnVideoFrameMsg. H.264/H.265 payloads are copied
 * into a direct buffer and posted to a VideoDecoderMediaCodec, whose result comes back through
 * WakeUp, where the NV21 output is converted into the bitmap; VP8 payloads are decoded
 * synchronously by VP8Codec.Decoder straight into the bitmap. The processing flag keeps one H.26x
 * frame in flight at a time, with later ones held in frameQueue and pulled one by one as each
 * WakeUp finishes. Surface callbacks gate decoding, a one-second timer samples the frame rate, and
 * frames can carry face rectangles that are trimmed over time.
 */
using System.Collections.Generic;

using System;
using System.Runtime.InteropServices;
using System.Threading;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Runtime;
using Android.Webkit;
using Java.Lang;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Java.Nio;
using Base;
using static Base.Util;

namespace MiroBex.Droid
{
    public sealed class RemoteVideoView : ViewGroup, ISurfaceHolderCallback
    {
        IWindowManager windowManager;
        VideoView mSurfaceView;
        ISurfaceHolder mHolder;

        VP8Codec.Decoder vp8Decoder;

        /// <summary>
        /// Holds frames that arrive while the surface is not ready or while an H.26x frame is still
        /// being decoded; emptied whenever a frame arrives with the app in the background.
        /// </summary>
        Queue<ObjectMsg> frameQueue = new Queue<ObjectMsg>();
        /// <summary>
        /// Frames received during the last second, refreshed by OnTimer; starts at 15 until the
        /// first tick.
        /// </summary>
        int m_fps = 15;

        public MediaCodec codecType;
        public UInt64 mUserId;
        public UInt16 mStreamId;
        public string username;
        public Int32 videoW;
        public Int32 videoH;
        public Rotation rotationMode;

        /// <summary>
        /// Direct buffer receiving each compressed payload so its native address can be handed to
        /// the decoders; it only grows, to the largest payload seen plus 1024 bytes, with
        /// workingBufSize tracking its capacity.
        /// </summary>
        private Java.Nio.ByteBuffer workingBuf;
        /// <summary>
        /// Direct buffer the MediaCodec decoder's NV21 output goes into; reallocated lazily in
        /// DecodeH26x after CheckBitmapSize or WakeUp clears it.
        /// </summary>
        private Java.Nio.ByteBuffer decodedBuffer;
        private int workingBufSize = 0;

        /// <summary>
        /// True between SurfaceCreated and SurfaceDestroyed; while false, incoming frames are
        /// queued and decoder results dropped.
        /// </summary>
        private bool surceIsValid;
        /// <summary>
        /// Set when an H.26x frame is posted to the decoder and cleared in WakeUp, so frames are
        /// decoded one at a time.
        /// </summary>
        private bool processing;
        private VideoDecoderMediaCodec decoderMediaCodec;

        [DllImport("MyRoomNativeAndroid")]
        static extern void N21toARGB(/*unsigned */ IntPtr argb, /*unsigned */ IntPtr nv21, int width, int height);

        [DllImport("MyRoomNativeAndroid")]
        static extern int Write_Decoded_BMP_Header(IntPtr dpos, int _width, int _height, int _bpp);

        private System.Threading.SynchronizationContext m_syncContext;
        public bool m_disposed = false;
        /// <summary>
        /// Frame dimensions reported by the decoder in WakeUp; they can differ from the size in the
        /// message header and also feed the decodedBuffer size.
        /// </summary>
        private int m_discoveredWidth;
        private int m_discoveredHeight;
        private bool m_isBGR;
        /// <summary>
        /// Counts frames without faces; once it passes three, the oldest face rectangle is dropped
        /// and the count restarts.
        /// </summary>
        private int m_no_face_detection_count = 0;

        private Timer m_timer;
        private int m_frameCount = 0;

        public RemoteVideoView(Android.Content.Context context)
                : base(context)
        {
            Logger.DLog(" --- new RemoteVideoView-----");
            Logger.DLog("---  RemoteVideoView thread ID: {0}", System.Threading.Thread.CurrentThread.ManagedThreadId);
            // Captured on the constructing thread and handed to the decoder together with WakeUp.
            m_syncContext = System.Threading.SynchronizationContext.Current;
            this.windowManager = Context.GetSystemService("window").JavaCast<IWindowManager>();

            mSurfaceView = new VideoView(context, this);
            AddView(mSurfaceView);

            mHolder = mSurfaceView.Holder;
            mHolder.AddCallback(this);

            // Fires every second on a thread-pool thread to turn m_frameCount into m_fps.
            m_timer = new Timer(new TimerCallback(OnTimer), this, 1000, 1000);
        }

        protected override void Dispose(bool disposing)
        {
            // Set first so that a WakeUp arriving during teardown returns early and the renderer
            // stops forwarding frames.
            m_disposed = true;
            surceIsValid = false;

            if (m_timer != null)
            {
                m_timer.Dispose();
                m_timer = null;
            }

            if (decoderMediaCodec != null)
            {
                decoderMediaCodec.Stop();
                decoderMediaCodec = null;
            }
            if (vp8Decoder != null)
            {
                vp8Decoder.Dispose();
                vp8Decoder = null;
            }
            frameQueue.Clear();

            decodedBuffer = null;
            workingBuf = null;
            if(mSurfaceView != null)
            {
                this.RemoveView(mSurfaceView);
                mSurfaceView.Dispose();
                mSurfaceView = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Constructor used by the Xamarin runtime when wrapping an existing Java instance; it sets
        /// up no surface, decoder or timer.
        /// </summary>
        public RemoteVideoView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
                : base(handle, transfer)
        {

        }

        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Android.Graphics.Format format, int width, int height)
        {
            // Asks for a new layout so the child surface is re-measured to the new size.
            this.RequestLayout();
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            surceIsValid = true;
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            surceIsValid = false;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The child surface always fills this view's whole area; e.g. bounds l=10, r=650 give
            // it a width of 640 laid out from 0.
            var width = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            var height = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

            if (mSurfaceView != null)
            {
                mSurfaceView.Measure(width, height);
                mSurfaceView.Layout(0, 0, r - l, b - t);
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // An exact spec gives its own size; otherwise the suggested minimum is used unless an
            // at-most spec is smaller.
            int w = ResolveSize(SuggestedMinimumWidth, widthMeasureSpec);
            int h = ResolveSize(SuggestedMinimumHeight, heightMeasureSpec);

            SetMeasuredDimension(w, h);
        }

        public void OnVideoFrameMsg(ObjectMsg msg)
        {
            // Counted before any checks, so frames dropped in the background still count towards
            // m_fps.
            m_frameCount++;

            // In the background nothing is decoded and all queued frames are discarded, including
            // the current one.
            if (App.IsAppInForeground == false)
            {
                Logger.DLog("Droid.RemoteVideoView.OnVideoFrameMsg - app is in background. clear frame queue. ");
                frameQueue.Clear();
                return;
            }
            // Before the surface exists every frame, of either style, is kept for later.
            if (surceIsValid == false)
            {
                frameQueue.Enqueue(msg);
                return;
            }

            // New-style frames are queued first so they keep arrival order; one is pulled only
            // when no decode is in flight, otherwise WakeUp drains the queue.
            if (msg.OpCode == (byte)AppMsgCode.RETURN_DECODER_FRAME || msg.OpCode == (byte)AppMsgCode.RETURN_DECODER_FRAME_INSERT_FIX)
            {
                frameQueue.Enqueue(msg);
                if (processing == false)
                {
                    ObjectMsg rmsg = frameQueue.Dequeue();
                    DecodeNewStyleMessage(rmsg);
                }
            }

            // Old-style frames are decoded synchronously; anything already queued is decoded
            // first, in order, through the old-style parser.
            if (msg.OpCode == (byte)AppMsgCode.INDIVIDUAL_VIDEO_FRAME)
            {
                while (frameQueue.Count > 0)
                {
                    ObjectMsg rmsg = frameQueue.Dequeue();
                    DecodeOldStyleMessage(rmsg);
                }
                DecodeOldStyleMessage(msg);
            }
        }

        private void DecodeNewStyleMessage(ObjectMsg msg)
        {
            if (processing == true)
            {
                return;
            }
            // Header layout: version, a 64-bit and a 16-bit field that are skipped, frame type,
            // codec, width, height, rotation, a reserved byte and the BGR flag, followed by
            // codec-specific data.
            byte version = msg.ReadByte();

            msg.ReadUInt64();
            msg.ReadUInt16();
            FrameType frameType = (FrameType)msg.ReadByte();
            MediaCodec mediaCodec = (MediaCodec)msg.ReadByte();
            UInt16 width = msg.ReadUInt16();
            UInt16 height = msg.ReadUInt16();
            Rotation r = (Rotation)msg.ReadByte();

            byte reserved = msg.ReadByte();

            bool isBGR = msg.ReadBool();

            int spsSize = 0;

            // For H.26x the header continues with a one-byte length and the SPS bytes; version 1
            // also carries a PPS the same way.
            if (mediaCodec == MediaCodec.MC_H264 || mediaCodec == MediaCodec.MC_H265)
            {
                spsSize = msg.ReadByte();
                byte[] sps = msg.ReadBytes(spsSize);

                if (version == 1)
                {
                    int ppsSize = msg.ReadByte();
                    byte[] pps = msg.ReadBytes(ppsSize);

                    // Joins SPS and PPS into one buffer with a four-byte 00 00 00 01 start code
                    // before each; e.g. spsSize 10 and ppsSize 4 give 22 bytes, SPS at 4..13,
                    // start code at 14..17, PPS at 18..21. The leading zeros come from the new
                    // array.
                    int newSize = 4 + spsSize + 4 + ppsSize;
                    byte[] data = new byte[newSize];

                    Array.Copy(sps, 0, data, 4, spsSize);
                    Array.Copy(pps, 0, data, 4 + spsSize + 4, ppsSize);
                    int i = 4 + spsSize;
                    data[i + 0] = data[i + 1] = data[i + 2] = data[i + 3] = 0;
                    data[3] = 1;
                    data[i + 3] = 1; // for decoder

                    sps = data;
                    spsSize = newSize;
                }

                // Only IDR frames are flagged as key frames.
                bool keyframe = (frameType == FrameType.IDR);
                DecodeH26x(msg, version, (int)width, (int)height, sps, spsSize, keyframe, r, isBGR);
                return;
            }

            if (mediaCodec == MediaCodec.MC_VP8)
            {
                DecodeVp8(msg, version, (int)width, (int)height, r, isBGR);
            }
        }

        private void DecodeOldStyleMessage(ObjectMsg msg)
        {
            // Old-style header: source id, stream id, key-frame flag, codec, width, height; it has
            // no parameter sets, rotation or BGR flag, so version 1, no rotation and RGB order are
            // assumed.
            UInt64 src = msg.ReadUInt64();
            ushort streamid = msg.ReadUInt16();
            bool kf = msg.ReadBool();
            MediaCodec mediacodec = (MediaCodec)msg.ReadByte();
            UInt16 w = msg.ReadUInt16();
            UInt16 h = msg.ReadUInt16();

            if (mediacodec == MediaCodec.MC_H264 || mediacodec == MediaCodec.MC_H265)
            {
                DecodeH26x(msg, 1, (int)w, (int)h, null, 0, kf, Rotation.DEGREES_0, false);
                return;
            }

            // Any codec other than H.264/H.265 goes to the VP8 path.
            DecodeVp8(msg, 1, (int)w, (int)h, Rotation.DEGREES_0, false);
        }

        private static void OnTimer(object state)
        {
            RemoteVideoView me;

            me = (RemoteVideoView)state;
            // Frames counted since the previous tick become the rate; e.g. 12 frames in the last
            // second give m_fps 12.
            me.m_fps = me.m_frameCount;
            me.m_frameCount = 0;
        }

        /// <summary>
        /// Trims mSurfaceView.faceRects, which grows by every rectangle a frame carries, with the
        /// oldest entries at the front.
        /// </summary>
        private void RemoveOldFaces(int faceCount)
        {
            // Remove old faces if no faces are detected 
            if (faceCount < 1)
            {
                // Not reset when faces appear, so empty frames accumulate across frames with faces
                // until the count passes three.
                m_no_face_detection_count++;
            }

            if (faceCount < 1)
            {
                // Every fourth counted empty frame removes one oldest rectangle, so old faces fade
                // out gradually.
                if (m_no_face_detection_count > 3)
                {
                    m_no_face_detection_count = 0;
                    if (mSurfaceView.faceRects.Count > 0)
                    {
                        mSurfaceView.faceRects.RemoveAt(0);
                    }
                }
            }
            else
            {
                // Remove old faces which have not been updated
                if (m_fps < 1)
                {
                    m_fps = 1;
                }
                // Keeps only the newest faceCount * 4 rectangles, about four frames' worth; e.g.
                // with 2 faces and 11 entries, the 3 oldest are removed, leaving 8.
                while (mSurfaceView.faceRects.Count > 0 && mSurfaceView.faceRects.Count > (faceCount * 4))
                {
                    mSurfaceView.faceRects.RemoveAt(0);
                }
            }
        }

        private void DecodeH26x(ObjectMsg msg, byte version, int vw, int vh, byte[] sps, int spsSize, bool keyframe,
            Rotation rotation, bool isBGR)
        {
            bool changedSize = false;
            // Records whether size or rotation changed, which forces the bitmap check below.
            if (videoW != vw || videoH != vh || rotationMode != rotation)
            {
                changedSize = true;
            }
            videoW = vw;
            videoH = vh;
            rotationMode = rotation;
            m_isBGR = isBGR;

            // The MediaCodec decoder is created once, with the first frame's size and the codec
            // type set by the renderer.
            if (decoderMediaCodec == null)
            {
                decoderMediaCodec = new VideoDecoderMediaCodec(codecType, m_syncContext, WakeUp);
                decoderMediaCodec.Start(vw, vh);
            }

            // Body layout: payload length, payload, a 64-bit value, then for version above 2 a
            // face count and four ints per face. A length of 0 or less skips the frame entirely.
            int workingBufUsedSize = msg.ReadInt32();
            if (workingBufUsedSize > 0)
            {
                if (workingBufUsedSize > workingBufSize)
                {
                    // Grows with 1024 bytes of slack; e.g. a 5000-byte payload arriving with a
                    // smaller buffer allocates 6024.
                    workingBufSize = workingBufUsedSize + 1024;
                    workingBuf = null;
                    workingBuf = Java.Nio.ByteBuffer.AllocateDirect(workingBufSize);
                }

                if (workingBuf == null)
                {
                    return;
                }

                IntPtr pMsg = workingBuf.GetDirectBufferAddress();
                if (msg.ReadBytes(pMsg, workingBufUsedSize) == true)
                {
                    UInt64 t = msg.ReadUInt64();

                    if (version > 2)
                    {
                        // Version 3 and up append face rectangles; older versions clear the list
                        // instead.
                        int count = msg.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            int left = msg.ReadInt32();
                            int top = msg.ReadInt32();
                            int right = msg.ReadInt32();
                            int bottom = msg.ReadInt32();
                            mSurfaceView.faceRects.Add(new Android.Graphics.Rect(left, top, right, bottom));
                        }
                        RemoveOldFaces(count);
                    }
                    else
                    {
                        mSurfaceView.faceRects.Clear();
                    }

                    if (mSurfaceView != null)
                    {
                        // CheckBitmapSize may drop decodedBuffer, so it runs before the allocation
                        // just below.
                        if (changedSize == true || mSurfaceView.bitmap == null)
                        {
                            CheckBitmapSize(vw, vh, rotation);
                        }

                        if (decodedBuffer == null)
                        {
                            // NV21 takes 1.5 bytes per pixel, plus 50000 bytes spare; e.g. 640x480
                            // gives 307200 * 3 / 2 + 50000 = 510800 bytes.
                            int dstLen = System.Math.Max(vw * vh, m_discoveredWidth * m_discoveredHeight) * 3 / 2;
                            dstLen += 50000;
                            decodedBuffer = ByteBuffer.AllocateDirect(dstLen);
                        }

                        // Set before posting so further frames queue until WakeUp reports back.
                        // The message carries payload address and length, parameter sets and their
                        // length, key-frame flag and the output buffer, appended in this order.
                        processing = true;
                        ThreadMessage message = new ThreadMessage((int)AppMsgCode.ANDROID_DECODER_FRAME);
                        message.Append(pMsg);
                        message.Append(workingBufUsedSize);
                        message.Append(sps);
                        message.Append(spsSize);
                        message.Append(keyframe);
                        message.Append(decodedBuffer);
                        decoderMediaCodec.PostThreadMessage(message);
                    }
                }
            }
        }

        private void DecodeVp8(ObjectMsg msg, byte version, int vw, int vh, Rotation rotation, bool isBGR)
        {
            // Unlike DecodeH26x, this path does not track size changes and checks the bitmap on
            // every frame.
            videoW = vw;
            videoH = vh;
            rotationMode = rotation;

            var msgSize = msg.ReadInt32();
            if (msgSize > 0)
            {
                if (msgSize > workingBufSize)
                {
                    workingBufSize = msgSize + 1024;
                    workingBuf = null;
                    workingBuf = Java.Nio.ByteBuffer.AllocateDirect(workingBufSize);
                }
                // Payload bytes go straight into the direct buffer's native memory.
                IntPtr pMsg = workingBuf.GetDirectBufferAddress();
                if (msg.ReadBytes(pMsg, msgSize))
                {
                    var t = msg.ReadUInt64();

                    if (version > 2)
                    {
                        int count = msg.ReadInt32();
                        for (int i = 0; i < count; i++)
                        {
                            int left = msg.ReadInt32();
                            int top = msg.ReadInt32();
                            int right = msg.ReadInt32();
                            int bottom = msg.ReadInt32();
                            mSurfaceView.faceRects.Add(new Android.Graphics.Rect(left, top, right, bottom));
                        }

                        RemoveOldFaces(count);
                    }
                    else
                    {
                        mSurfaceView.faceRects.Clear();
                    }

                    if (mSurfaceView != null)
                    {
                        // Decoding runs synchronously on this thread: the payload is decoded and
                        // the next frame written into the bitmap, which CheckBitmapSize has sized
                        // to vw x vh.
                        CheckBitmapSize(vw, vh, rotation);
                        if (vp8Decoder == null)
                        {
                            vp8Decoder = new VP8Codec.Decoder();
                            vp8Decoder.open();
                        }
                        vp8Decoder.decode(pMsg, msgSize);
                        vp8Decoder.getNextFrame(mSurfaceView.bitmap);
                        // if sysID is android, codec is VPX, isBGR is true
                        if (isBGR)
                        {
                            // Here red and blue are swapped when isBGR is true, the opposite of
                            // the MediaCodec path in WakeUp. bytesPerPixel is row bytes over
                            // width, 4 for ARGB_8888 rows without padding.
                            IntPtr data = mSurfaceView.bitmap.LockPixels();
                            int bytesPerPixel = mSurfaceView.bitmap.RowBytes / vw;
                            RGBToBGR(data, mSurfaceView.bitmap.ByteCount, bytesPerPixel);
                            mSurfaceView.bitmap.UnlockPixels();
                        }
                        // Schedules a redraw of the surface view with the new bitmap.
                        mSurfaceView.Invalidate();
                    }
                }
            }
        }

        // bytes : R,G,B,A  RGBA
        private unsafe void RGBToBGR(IntPtr data, int len, int bytesPerPixel)
        {
            // Swaps the first and third byte of each pixel and leaves the others; with 4 bytes per
            // pixel that is bytes 0 and 2, then 4 and 6, and so on. len is the bitmap's full byte
            // count.
            int i1;
            int i2;
            byte* ptr = (byte*)data;
            for (int i = 0; i < len; i += bytesPerPixel)
            {
                i1 = i;
                i2 = i + 2;
                byte t = ptr[i1];
                ptr[i1] = ptr[i2];
                ptr[i2] = t;
            }
        }

        // Make sure bitmap surface is correct size
        private void CheckBitmapSize(int vw, int vh, Rotation rotation)
        {

            // A missing bitmap means fresh state: the VP8 decoder and decodedBuffer are dropped so
            // they are rebuilt for the new size.
            if (mSurfaceView.bitmap == null)
            {
                if (vp8Decoder != null)
                {
                    vp8Decoder.Dispose();
                    vp8Decoder = null;
                }
                if (decodedBuffer != null)
                {
                    decodedBuffer = null;
                }
                mSurfaceView.bitmap = Bitmap.CreateBitmap(vw, vh, Bitmap.Config.Argb8888);
            }

            // Just ensure suface to the right bitmap width and height
            if (mSurfaceView.bitmap.Width != vw || mSurfaceView.bitmap.Height != vh)
            {
                // If we are here, the codec changed dimensions
                // mid-stream; update the decoder to reflect these changes
                if (vp8Decoder != null)
                {
                    vp8Decoder.Dispose();
                    vp8Decoder = null;
                }
                if (decodedBuffer != null)
                {
                    decodedBuffer = null;
                }

                if (mSurfaceView.bitmap != null)
                {
                    mSurfaceView.bitmap.Dispose();
                }

                mSurfaceView.bitmap = null;
                // The old bitmap is disposed above before one at the new size replaces it.
                mSurfaceView.bitmap = Bitmap.CreateBitmap(vw, vh, Bitmap.Config.Argb8888);
            }

            // Rotation is applied on every call, even when the size is unchanged.
            mSurfaceView.SetRotation(rotation);
        }

        public void WakeUp(object state)
        {
            // Once the surface is gone the decoded result is dropped, but processing is cleared so
            // later frames can still be posted.
            if (surceIsValid == false)
            {
                processing = false;
                return;
            }

            ThreadMessage message = (ThreadMessage)state;
            if (message.m_opcode == (int)AppMsgCode.ANDROID_DECODER_FRAME)
            {
                // The reply carries a success flag and the dimensions the decoder found, read in
                // that order.
                var success = (bool)message.NextMessage();
                m_discoveredWidth = (int)message.NextMessage();
                m_discoveredHeight = (int)message.NextMessage();
                if (success == true)
                {
                    if (decodedBuffer != null)
                    {
                        IntPtr pDecoded = decodedBuffer.GetDirectBufferAddress();
                        if(mSurfaceView.bitmap != null && m_discoveredWidth > 0 && m_discoveredHeight > 0)
                        {
                            // A size mismatch only rebuilds the bitmap and drops decodedBuffer;
                            // this frame is not drawn, and the next DecodeH26x allocates a buffer
                            // sized from the discovered dimensions.
                            if (mSurfaceView.bitmap.Width != m_discoveredWidth || mSurfaceView.bitmap.Height != m_discoveredHeight)
                            {
                                CheckBitmapSize(m_discoveredWidth, m_discoveredHeight, rotationMode);
                            }
                            else if (decodedBuffer.Capacity() < (long)m_discoveredWidth * m_discoveredHeight * 3 / 2)
                            {
                                // decoded frame is larger than the buffer; allocate a new one for the next frame
                                decodedBuffer = null;
                            }
                            else
                            {
                                // The native helper converts the NV21 output into the bitmap's
                                // ARGB pixels while they are locked.
                                IntPtr bitmappixels = mSurfaceView.bitmap.LockPixels();
                                N21toARGB(bitmappixels, pDecoded, m_discoveredWidth, m_discoveredHeight);
                                // now check isBGR
                                if (m_isBGR == false)
                                {
                                    // Red and blue are swapped when the sender did not mark the
                                    // frame as BGR.
                                    int bytesPerPixel = mSurfaceView.bitmap.RowBytes / mSurfaceView.bitmap.Width;
                                    RGBToBGR(bitmappixels, mSurfaceView.bitmap.ByteCount, bytesPerPixel);
                                }
                                mSurfaceView.bitmap.UnlockPixels();
                            }
                        }

                        mSurfaceView.Invalidate();
                    }
                }

                // Cleared even when decoding failed, so queued frames can still be posted.
                processing = false;

                // Pulls one queued frame; if the surface is no longer valid it is discarded rather
                // than re-queued.
                if (frameQueue.Count > 0)
                {
                    ObjectMsg rmsg = frameQueue.Dequeue();
                    if (surceIsValid == true)
                    {
                        DecodeNewStyleMessage(rmsg);
                    }
                }
            }
        }
    }
}
