using System;
using System.Runtime.InteropServices;
using System.Threading;


using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Media;

using Java.IO;
using Java.Nio;
using Java.Util.Concurrent;

using Base;


namespace MiroBex.Droid
{

	/// <summary>
	/// Decoder using MediaCodec class, a low-level API that required the library to manage the I/O class.
	/// </summary>

	internal class VideoDecoderMediaCodec : MyThread
	{
        /// <summary>
		/// The type of the codec.
		/// </summary>
        private Util.MediaCodec codecType = Util.MediaCodec.MC_H265;

        /// <summary>
        /// The media codec setup for encoding and decoding
        /// </summary>
        private MediaCodec mediaCodec = null;

		/// <summary>
		/// Desired mime type
		/// </summary>
		private string MIME_TYPE;

		/// <summary>
		/// True when the codec is up and running and can accept and produce data from input/output buffers
		/// </summary>
		private bool startedCodec = false;
    
        /// <summary>
        /// Keep track of the time stamp on the decoded frame.
        /// </summary>
        private long pTimeUs = 0;

        /// <summary>
        /// Managed byte array, used with direct byte buffer to avoid GC of data.
        /// </summary>
        private byte[] managedArray = null;
        /// <summary>
        /// How large is the managed array
        /// </summary>
        private int managedArrayAlloc = 0;

		/// <summary>
		/// These defaults are overwritten by Start before the decoder thread runs.
		/// </summary>
		private int mWidth = App.m_configSettings.GetDefaultCameraWidth();
        private int mHeight = App.m_configSettings.GetDefaultCameraHeight();

        private int m_discoveredWidth = 640;
        private int m_discoveredHeight = 480;

        private bool firstMsg = true;

		/// <summary>
		/// The SynchronizationContext of the owner thread, which receives callbacks.
		/// </summary>
		private SynchronizationContext ownerThread = null;

		/// <summary>
		/// The callback invoked to effect delivery of messages decoding, for example.
		/// </summary>
		private SendOrPostCallback ownerCallback = null;

        /// <summary>
        /// Holds information about each buffer.
        /// Indicates the position of the first valid byte, holds info about byte in bytebuffer.
        /// </summary>
        private MediaCodec.BufferInfo bufferInfo = new Android.Media.MediaCodec.BufferInfo();


        /// <summary>
        /// Quickly copies information from one unmanaged IntPtr to another.
        /// </summary>
        [DllImport("msvcrt.dll", SetLastError = false, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">Owner (thread context)</param>
        /// <param name="callback">Callback, to send (post) decoded data.</param>
        public VideoDecoderMediaCodec(Util.MediaCodec aCodecType, SynchronizationContext owner, SendOrPostCallback callback)
            : base()
        {
            ownerThread = owner;
            ownerCallback = callback;
            codecType = aCodecType;

            // Any codec type other than H.265 or H.264 is decoded as VP8.
            switch (codecType) {
                case Util.MediaCodec.MC_H265:
                    MIME_TYPE = "video/hevc";
                    break;
                case Util.MediaCodec.MC_H264:
                    MIME_TYPE = "video/avc";
                    break;
                default:
                    MIME_TYPE = "video/x-vnd.on2.vp8";
                    break;
            }
        }

        /// <summary>
		/// Start the decoder thread, setting any parameters that are needed.
		/// </summary>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public void Start (int aWidth, int aHeight)
		{
            // The discovered size starts as the requested size and is later replaced by the size
            // the decoder reports.
            mWidth = aWidth;
            mHeight = aHeight;

            m_discoveredWidth = mWidth;
            m_discoveredHeight = mHeight;

			StartThread ("video decoder thread");
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		public void Stop ()
		{
			// Waits up to 5000 ms for the thread to stop, then releases the codec; Clean is safe
			// to run twice because the codec field is cleared.
			StopThread (5000);
			Clean ();
		}

		/// <summary>
		/// Raises the thread started event.
		/// </summary>
		protected override void ThreadStarted ()
		{
			Logger.DLog ("Decoder ThreadStarted id {0}", Thread.CurrentThread.ManagedThreadId);
			// The codec is created on the decoder thread itself, so the same thread feeds and
			// drains it.
			Init ();
		}

		/// <summary>
		/// Raises the thread stopping event; and does some cleanup.
		/// </summary>
		protected override void ThreadStopping ()
		{
			Clean ();
		}
				
        /// <summary>
        /// Clean up resources, stop codec, release codec.
        /// </summary>
        private void Clean()
        {
            try
            {
                if (mediaCodec != null)
                {
                    // Stop must come before Release; failures are logged and the buffer is still
                    // dropped.
                    mediaCodec.Stop();
                    mediaCodec.Release();
                    mediaCodec = null;
                }
            }
            catch (Exception e)
            {
                Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);
            }

            managedArray = null;
            managedArrayAlloc = 0;

        }

        /// <summary>
        /// Initialize the media codec by creating and configuring the decoder for writing to a surface
        /// </summary>
        private void Init()
        {
            try
            {

                Logger.DLog("VideoDecoderMediaCodec.Init - mime = {0}, size = {1} x {2} ", MIME_TYPE, mWidth, mHeight);

                mediaCodec = MediaCodec.CreateDecoderByType(MIME_TYPE);

                MediaCodecInfo codecInfo = mediaCodec.CodecInfo;

                MediaFormat mediaFormat = MediaFormat.CreateVideoFormat(MIME_TYPE, mWidth, mHeight);

                // Asks for NV12-style semi-planar YUV output; no surface is passed, so frames come
                // back through output buffers.
                int colorFormat = (int)MediaCodecCapabilityType.Formatyuv420semiplanar;

                mediaFormat.SetInteger(MediaFormat.KeyColorFormat, colorFormat);
                mediaCodec.Configure(mediaFormat, null, null, 0);
                mediaCodec.Start();

                // Set only after Start succeeds, so a failed Init leaves messages being logged as
                // errors instead of decoded.
                startedCodec = true;
            }
            catch (Exception e)
            {
                Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);
            }
        }



        /// <summary>
        /// When receiving messages about video to decode, decode it and send results back to owner for rendering.
        /// </summary>
        /// <param name="tmsg">the message sent to this thread by its owner</param>
        public override void OnThreadMessage(ThreadMessage tmsg)
        {
            if (!isRunning())
            {
                // No more messages
                return;
            }

            // Opcode 21 carries, in order: encoded pointer, encoded size, original bytes, their
            // size, key-frame flag and the output buffer; reading order must match.
            if (tmsg.m_opcode == 21)
            {
                bool gotPicture = false;
                IntPtr encodedData = (IntPtr)tmsg.NextMessage();
                int encodedSize = (int)tmsg.NextMessage();
                byte[] origByte = (byte[])tmsg.NextMessage();
                int origByteSize = (int)tmsg.NextMessage();
                bool isKeyFrame = (bool)tmsg.NextMessage();

                //Get the next java.nio.ByteBuffer from the thread-safe queue
                // so that we can decode until it is released.
                ByteBuffer decodedBuffer = (ByteBuffer)tmsg.NextMessage();

                if (startedCodec)
                {
                    if (mediaCodec != null)
                    {
                        //Allow it a little more power, source is so fast that it can easily starve the unmanaged code.
                        // It is essential usleep on the encodedData or byte[] encodedData is given to the codec.
                        System.Threading.Thread.Sleep(10);

                        // ENcoder requires sent buffer size
                        if (firstMsg && (origByteSize > 0)) {
                            firstMsg = false;
                            IntPtr data = ByteBuffer.AllocateDirect(origByteSize).GetDirectBufferAddress();
                            Marshal.Copy(origByte, 0, data, origByteSize);
                            //Indicates that this buffer contains codec initialization data.
                            MediaCodecBufferFlags flags = MediaCodecBufferFlags.CodecConfig;
                            offerEncoder(data, origByteSize, flags);
                        }


                        MediaCodecBufferFlags iFrame = MediaCodecBufferFlags.None;
                        if (isKeyFrame) {
                            // Indicates that this buffer is a sync frame
                            iFrame = MediaCodecBufferFlags.KeyFrame;
                        }

                        offerEncoder(encodedData, encodedSize, iFrame);


                        // One frame in, then whatever output is ready is drained into the caller's
                        // buffer.
                        gotPicture = drainEncoder(decodedBuffer);
                    }
                }
                else
                {
                    Logger.DLog("--- Error ---  codec has not started up yet --- ");
                }

                // Send a response back to the rendering thread, indicating wether or not there was a picture decoded.
                ThreadMessage msg = new ThreadMessage(21);
                msg.Append(gotPicture);
                msg.Append(m_discoveredWidth);
                msg.Append(m_discoveredHeight);
                if (ownerThread != null)
                {
                    ownerThread.Post(ownerCallback, msg);
                }
            }
        }

        /// <summary>
        /// Offers data to the decoder by feeding byte[] to the input buffers
        /// </summary>
        public void offerEncoder(IntPtr input, int inputSize, MediaCodecBufferFlags flags)
        {
            ByteBuffer[] inputBuffers = null;

            try
            {
                // Get a input buffer index, 150 microsecond is timeout.
                int inputBufferIndex = mediaCodec.DequeueInputBuffer(150);

                if (inputBufferIndex == (int)MediaCodec.InfoTryAgainLater)
                {
                    Logger.DLog(" Try again Later");
                }
                else if (inputBufferIndex == (int)MediaCodec.InfoOutputBuffersChanged)
                {
                    Logger.DLog(" InfoOutputBuffersChanged");
                    //API =< 19
                    inputBuffers = mediaCodec.GetInputBuffers();
                }
                else if (inputBufferIndex == (int)MediaCodec.InfoOutputFormatChanged)
                {
                    MediaFormat mediaFormat = mediaCodec.OutputFormat;
                    Logger.DLog("decoder output format changed: {0}", mediaFormat);
                    //API =< 19
                    inputBuffers = mediaCodec.GetInputBuffers();
                }
                else if (inputBufferIndex >= 0)
                {
                    // API =< 19
                    if (inputBuffers == null)
                    {
                        inputBuffers = mediaCodec.GetInputBuffers();
                    }

                    // Get the that matches the index.
                    ByteBuffer buffer = inputBuffers[inputBufferIndex];

                    // A frame larger than the codec input buffer is dropped; the empty buffer is handed back.
                    if (inputSize > buffer.Capacity())
                    {
                        Logger.DLog("Encoded frame larger than codec input buffer, dropped.");
                        mediaCodec.QueueInputBuffer(inputBufferIndex, 0, 0, pTimeUs, MediaCodecBufferFlags.None);
                        return;
                    }

                    if (buffer.IsDirect)
                    {
                        IntPtr ptr = input;
                        // Copies straight into the codec's native memory; inputSize must not
                        // exceed the buffer capacity.
                        memcpy(buffer.GetDirectBufferAddress(), ptr, (UIntPtr)(uint)inputSize);
                    }
                    else
                    {
                        Logger.DLog("input is not direct. -- ");
                        // The scratch array only grows, so it is reused for any frame no larger
                        // than the biggest so far.
                        if (managedArrayAlloc < inputSize)
                        {
                            managedArrayAlloc = inputSize;
                            managedArray = new byte[managedArrayAlloc];
                        }
                        Marshal.Copy(input, managedArray, 0, inputSize);
                        buffer.Clear();
                        buffer.Put(managedArray, 0, inputSize);
                    }
                    mediaCodec.QueueInputBuffer(inputBufferIndex, 0, inputSize, pTimeUs, flags);

                    // Timestamps advance 30000 µs per queued buffer, about 33 fps, whatever the
                    // real frame rate.
                    pTimeUs += 30000;
                }
                else
                {
                    Logger.DLog("--- decode warning --- {0}", inputBufferIndex);
                }

            }
            catch (Exception e)
            {
                Logger.DLog("Decoder error {0}: {1}", e.GetType().Name, e.Message);
            }
        }

        /// <summary>
        /// Filling the output buffers with Decoded byte[]
        /// </summary>
        public bool drainEncoder(ByteBuffer decodedBuffer)
        {
            ByteBuffer[] outputBuffers = null;
            bool gotPicture = false;

            try
            {
                int outputBufferIndex = mediaCodec.DequeueOutputBuffer(bufferInfo, 150);

                if (outputBufferIndex == (int)MediaCodec.InfoOutputFormatChanged)
                {
                    MediaFormat mediaFormat = mediaCodec.OutputFormat;

                    // A zero or missing size keeps the previous discovered size.
                    int w = mediaFormat.GetInteger(MediaFormat.KeyWidth);
                    int h = mediaFormat.GetInteger(MediaFormat.KeyHeight);
                    if (w>0 && h>0) {
                        m_discoveredWidth=w;
                        m_discoveredHeight=h;
                    }
                    Logger.DLog("decoder output format changed: {0}", mediaFormat);
                }

                else if (outputBufferIndex == (int)MediaCodec.InfoOutputBuffersChanged)
                {
                    Logger.DLog("output buffers changed");
                    //API =< 19
                    outputBuffers = mediaCodec.GetOutputBuffers();
                }
                else
                {
                    // Drains every ready output buffer; each copy overwrites the previous one, so
                    // only the last frame remains.
                    while (outputBufferIndex >= 0)
                    {
                        // API =< 19
                        if (outputBuffers == null)
                        {
                            outputBuffers = mediaCodec.GetOutputBuffers();
                        }

                        // Get the that matches the index.
                        ByteBuffer buffer = outputBuffers[outputBufferIndex];

                        // Give up if the buffer is not large enough.
                        if (decodedBuffer.Capacity() < bufferInfo.Size)
                        {
                            Logger.DLog("Your video buffer was not large enough.");
                            mediaCodec.ReleaseOutputBuffer(outputBufferIndex, false);
                            return false;
                        }

                        if (buffer.IsDirect)
                        {
                            // Skips to the frame's offset within the codec buffer before copying.
                            IntPtr ptr = buffer.GetDirectBufferAddress() + bufferInfo.Offset;
                            memcpy(decodedBuffer.GetDirectBufferAddress(), ptr, (UIntPtr)(uint)bufferInfo.Size);
                        }
                        else
                        {

                            buffer.Position(bufferInfo.Offset);
                            buffer.Limit(bufferInfo.Offset + bufferInfo.Size);

                            buffer.Position(bufferInfo.Offset);
                            buffer.Limit(bufferInfo.Offset + bufferInfo.Size);

                            // for some reason Put does not work; decodedBuffer appears to be
                            // in the wrong place.
                            decodedBuffer.Position(0);
                            decodedBuffer.Put(buffer);
                        }

                        gotPicture = true;


                        // Buffers must be released or the codec runs out of output buffers; false
                        // means it is not rendered to a surface.
                        mediaCodec.ReleaseOutputBuffer(outputBufferIndex, false);



                        // The follow-up wait is shorter, 100 microseconds, so draining stops
                        // quickly when nothing more is ready.
                        outputBufferIndex = mediaCodec.DequeueOutputBuffer(bufferInfo, 100);

                        if (outputBufferIndex == (int)MediaCodec.InfoOutputFormatChanged)
                        {
                            MediaFormat mediaFormat = mediaCodec.OutputFormat;
                            Logger.DLog("encoder output format changed: {0}", mediaFormat);
                        }
                        if (outputBufferIndex == (int)MediaCodec.InfoOutputBuffersChanged)
                        {
                            Logger.DLog("output buffers changed");
                            //API =< 19
                            outputBuffers = mediaCodec.GetOutputBuffers();
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Logger.DLog("Decoder error {0}: {1}", e.GetType().Name, e.Message);
            }

            return gotPicture;
        }
	}

}
