using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Base;
using Java.Nio;
using Vclient;
using MiroBex.Integration;
using static Base.Util;
using MediaCodec = Base.Util.MediaCodec;

namespace MiroBex.Droid
{
	/// <summary>
	/// The encoder thread behind the legacy and USB camera previews and screen share. Frames come
	/// as OPCODE_FRAME_TO_ENC messages (NV21 bytes, then the face rectangles or null); each is
	/// encoded with the chosen codec (VP8 by the native library, H.264/H.265 by Android's
	/// MediaCodec) and streamed to the room in the layout Camera2Encoder writes. The frame buffer
	/// goes back to the owner through listener as an OPCODE_FRAME_TO_ENC message.
	/// </summary>
	public class DroidEncoder : MyThread
	{
		const int IFRAME_INTERVAL = 10;
		const int BITRATE = 1000000;
		const long TIMEOUT_US = 10000;

		public ushort streamId;
		public bool m_isRestart;
		public bool m_faceDetectionMode;
		public StreamType mStreamType = StreamType.ST_VIDEO;
		public volatile bool NeedKeyFrame;
		public int FrameRate { get; set; } = 30;
		public Rotation Rotation { get; set; }
		public bool IsBGR { get; set; }
		public event EventHandler<ThreadMessage> listener;

		RoomClient m_roomClient;
		MediaCodec m_codecType;
		Handler m_mainThreadHandler;
		int m_width;
		int m_height;
		ImageFormatType m_imageFormat;

		VP8Codec.Encoder m_vp8;
		Android.Media.MediaCodec m_mediaCodec;
		Android.Media.MediaCodec.BufferInfo m_bufferInfo = new Android.Media.MediaCodec.BufferInfo();
		byte[] m_sps;
		long m_presentationTimeUs;
		int m_totframes;
		int m_fpsFrames;
		Stopwatch m_fpsWatch = new Stopwatch();

		public DroidEncoder(RoomClient roomClient, MediaCodec codec)
		{
			m_roomClient = roomClient;
			m_codecType = codec;
			if (roomClient != null)
			{
				streamId = roomClient.NextStreamId();
			}
			m_mainThreadHandler = new Handler(Looper.MainLooper);
		}

		public void Start(int width, int height, ImageFormatType format)
		{
			m_width = width;
			m_height = height;
			m_imageFormat = format;
			m_fpsWatch.Restart();
			StartThread("video encoder thread");
			SendVideoBeginMessageToRoom();
		}

		/// <summary>
		/// With m_isRestart set the room is not told, so the next encoder continues the stream.
		/// </summary>
		public void Stop()
		{
			StopThread(2000);
			if (m_isRestart == false && m_roomClient != null)
			{
				Logger.DLog("send OP_STOP_VIDEO streamId: {0}", streamId);
				ObjectMsg msgStop = new ObjectMsg((ushort)Param.App.OP_STOP_VIDEO);
				msgStop.SendUInt16(streamId);
				msgStop.SendUInt64(App.s_userRecord.userId);
				msgStop.SendByte((byte)mStreamType);
				msgStop.SendUInt64(m_roomClient.roomId);
				m_roomClient.StreamMessage(streamId, msgStop);
			}
		}

		/// <summary>
		/// Frames encoded per second since the previous call.
		/// </summary>
		public int Fps()
		{
			int frames = Interlocked.Exchange(ref m_fpsFrames, 0);
			double seconds = m_fpsWatch.Elapsed.TotalSeconds;
			m_fpsWatch.Restart();
			return seconds > 0 ? (int)(frames / seconds + 0.5) : 0;
		}

		static string MimeType(MediaCodec codec)
		{
			switch (codec)
			{
				case MediaCodec.MC_H264: return MediaFormat.MimetypeVideoAvc;
				case MediaCodec.MC_H265: return MediaFormat.MimetypeVideoHevc;
				case MediaCodec.MC_VP8:
				case MediaCodec.MC_SOFTVP8: return MediaFormat.MimetypeVideoVp8;
			}
			return null;
		}

		static MediaCodecInfo FindCodec(string mimeType, bool encoder)
		{
			for (int i = 0; i < MediaCodecList.CodecCount; i++)
			{
				MediaCodecInfo info = MediaCodecList.GetCodecInfoAt(i);
				if (info.IsEncoder != encoder)
				{
					continue;
				}
				foreach (string type in info.GetSupportedTypes())
				{
					if (type.Equals(mimeType, StringComparison.InvariantCultureIgnoreCase))
					{
						return info;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// VP8 is always there (native library); H.264/H.265 need an Android codec of that type.
		/// </summary>
		public static bool isCodecSupported(MediaCodec codec, bool encodeOrDecode)
		{
			if (codec == MediaCodec.MC_VP8 || codec == MediaCodec.MC_SOFTVP8)
			{
				return true;
			}
			if (codec == MediaCodec.MC_H264 || codec == MediaCodec.MC_H265)
			{
				return FindCodec(MimeType(codec), encodeOrDecode) != null;
			}
			return false;
		}

		/// <summary>
		/// True when an encoder for the codec exists that is not one of Android's software ones.
		/// </summary>
		public static bool IsCodecSupportedInHardware(MediaCodec codec)
		{
			string mimeType = MimeType(codec);
			MediaCodecInfo info = mimeType == null ? null : FindCodec(mimeType, true);
			return info != null && !info.Name.StartsWith("OMX.google.") && !info.Name.StartsWith("c2.android.");
		}

		protected override void ThreadStarted()
		{
			Logger.DLog("DroidEncoder started: codec {0}, {1} x {2}, format {3}", m_codecType, m_width, m_height, m_imageFormat);
			if (m_codecType == MediaCodec.MC_H264 || m_codecType == MediaCodec.MC_H265)
			{
				string mimeType = MimeType(m_codecType);
				m_mediaCodec = Android.Media.MediaCodec.CreateEncoderByType(mimeType);
				MediaFormat format = MediaFormat.CreateVideoFormat(mimeType, m_width, m_height);
				format.SetInteger(MediaFormat.KeyBitRate, BITRATE);
				format.SetInteger(MediaFormat.KeyFrameRate, FrameRate);
				format.SetInteger(MediaFormat.KeyColorFormat, (int)MediaCodecCapabilities.Formatyuv420semiplanar);
				format.SetInteger(MediaFormat.KeyIFrameInterval, IFRAME_INTERVAL);
				m_mediaCodec.Configure(format, null, null, MediaCodecConfigFlags.Encode);
				m_mediaCodec.Start();
			}
			else
			{
				m_vp8 = new VP8Codec.Encoder();
				m_vp8.open(m_width, m_height, IFRAME_INTERVAL * FrameRate, BITRATE / 1000);
			}
		}

		protected override void ThreadStopping()
		{
			if (m_mediaCodec != null)
			{
				m_mediaCodec.Stop();
				m_mediaCodec.Release();
				m_mediaCodec = null;
			}
			if (m_vp8 != null)
			{
				m_vp8.Dispose();
				m_vp8 = null;
			}
		}

		public override void OnThreadMessage(ThreadMessage tmsg)
		{
			if (tmsg.m_opcode != ThreadMessage.OPCODE_FRAME_TO_ENC)
			{
				return;
			}
			byte[] data = (byte[])tmsg.NextMessage();
			List<Rect> faces = tmsg.NextMessage() as List<Rect>;
			try
			{
				bool forceKeyFrame = NeedKeyFrame;
				NeedKeyFrame = false;
				if (m_mediaCodec != null)
				{
					EncodeMediaCodec(data, forceKeyFrame, faces);
				}
				else if (m_vp8 != null)
				{
					EncodeVp8(data, forceKeyFrame, faces);
				}
			}
			finally
			{
				ThreadMessage done = new ThreadMessage(ThreadMessage.OPCODE_FRAME_TO_ENC);
				done.Append(data);
				listener?.Invoke(this, done);
			}
		}

		unsafe void EncodeVp8(byte[] data, bool forceKeyFrame, List<Rect> faces)
		{
			VP8Codec.Encoder.EncodedFrame frame;
			fixed (byte* p = data)
			{
				// Rotation travels in the header and the receiver turns the picture, as with
				// Camera2, so the frame is encoded as the camera gives it.
				frame = m_vp8.encode((IntPtr)p, data.Length, forceKeyFrame || m_totframes == 0, 0);
			}
			if (frame != null)
			{
				SendFrame(frame.Data.GetDirectBufferAddress(), frame.Size, frame.IsKeyFrame, faces);
			}
		}

		unsafe void EncodeMediaCodec(byte[] data, bool forceKeyFrame, List<Rect> faces)
		{
			if (forceKeyFrame)
			{
				Bundle b = new Bundle();
				b.PutInt("request-sync", 0);
				m_mediaCodec.SetParameters(b);
			}

			int inputIndex = m_mediaCodec.DequeueInputBuffer(TIMEOUT_US);
			if (inputIndex >= 0)
			{
				ByteBuffer input = m_mediaCodec.GetInputBuffers()[inputIndex];
				int size = Math.Min(data.Length, m_width * m_height * 3 / 2);
				byte* dst = (byte*)input.GetDirectBufferAddress();
				int lumaSize = m_width * m_height;
				// The codec takes YUV420 semi-planar with U first; NV21 has V first.
				fixed (byte* src = data)
				{
					Buffer.MemoryCopy(src, dst, input.Capacity(), Math.Min(lumaSize, size));
					for (int i = lumaSize; i + 1 < size; i += 2)
					{
						dst[i] = src[i + 1];
						dst[i + 1] = src[i];
					}
				}
				m_mediaCodec.QueueInputBuffer(inputIndex, 0, size, m_presentationTimeUs, MediaCodecBufferFlags.None);
				m_presentationTimeUs += 1000000L / Math.Max(FrameRate, 1);
			}

			int outputIndex = m_mediaCodec.DequeueOutputBuffer(m_bufferInfo, 0);
			while (outputIndex >= 0 || outputIndex == Android.Media.MediaCodec.InfoOutputFormatChanged || outputIndex == Android.Media.MediaCodec.InfoOutputBuffersChanged)
			{
				if (outputIndex >= 0)
				{
					IntPtr output = m_mediaCodec.GetOutputBuffer(outputIndex).GetDirectBufferAddress() + m_bufferInfo.Offset;
					if ((m_bufferInfo.Flags & MediaCodecBufferFlags.CodecConfig) != 0)
					{
						// SPS/PPS: kept and put in front of every frame, as Camera2Encoder does.
						m_sps = new byte[m_bufferInfo.Size];
						System.Runtime.InteropServices.Marshal.Copy(output, m_sps, 0, m_bufferInfo.Size);
					}
					else if (m_bufferInfo.Size > 0)
					{
						SendFrame(output, m_bufferInfo.Size, (m_bufferInfo.Flags & MediaCodecBufferFlags.KeyFrame) != 0, faces);
					}
					m_mediaCodec.ReleaseOutputBuffer(outputIndex, false);
				}
				outputIndex = m_mediaCodec.DequeueOutputBuffer(m_bufferInfo, 0);
			}
		}

		void SendVideoBeginMessageToRoom()
		{
			if (m_isRestart)
			{
				Logger.DLog("DON'T send OP_START_VIDEO. Same streamId: {0}", streamId);
				m_isRestart = false;
				return;
			}
			if (m_roomClient != null)
			{
				Logger.DLog("send OP_START_VIDEO streamId: {0}", streamId);
				ObjectMsg msg = new ObjectMsg((ushort)Param.App.OP_START_VIDEO);
				msg.SendUInt16(streamId);
				msg.SendUInt64(App.s_userRecord.userId);
				msg.SendByte((byte)mStreamType);
				msg.SendByte((byte)WireCodec());
				msg.SendString(App.s_userRecord.displayName);
				msg.SendInt32(m_width);
				msg.SendInt32(m_height);
				m_roomClient.StreamMessage(streamId, msg);
			}
		}

		MediaCodec WireCodec()
		{
			return m_codecType == MediaCodec.MC_SOFTVP8 ? MediaCodec.MC_VP8 : m_codecType;
		}

		/// <summary>
		/// The frame message of Camera2Encoder.ProcessSingleFrame, posted on the main looper.
		/// </summary>
		void SendFrame(IntPtr data, int size, bool keyFrame, List<Rect> faces)
		{
			if (m_roomClient == null)
			{
				return;
			}
			if (!keyFrame && m_totframes == 0)
			{
				keyFrame = true;
			}
			MediaCodec codecType = WireCodec();
			bool withFaces = m_faceDetectionMode;
			uint payloadSize = (uint)size + 64 + (uint)(m_sps != null ? m_sps.Length : 0) + (withFaces ? 80u : 0u);
			ObjectMsg msg = new ObjectMsg((ushort)(withFaces ? Param.App.OP_FRAME_WITH_FACE : Param.App.OP_FRAME), payloadSize);
			msg.SendByte((byte)(withFaces ? 3 : 2));
			msg.SendUInt64(App.s_userRecord.userId);
			msg.SendUInt16(streamId);
			msg.SendByte((byte)(keyFrame ? FrameType.FRAME_TYPE_KEY : FrameType.FRAME_TYPE_UNKNOWN));
			msg.SendByte((byte)codecType);
			msg.SendUInt16((ushort)m_width);
			msg.SendUInt16((ushort)m_height);
			msg.SendByte((byte)Rotation);
			msg.SendByte((byte)FrameRate);
			msg.SendBool(IsBGR);
			if (codecType == MediaCodec.MC_H264 || codecType == MediaCodec.MC_H265)
			{
				int spsSize = m_sps != null ? m_sps.Length : 0;
				msg.SendByte((byte)spsSize);
				msg.SendBytes(m_sps, spsSize);
			}
			msg.SendInt32(size);
			msg.SendBytes(data, size);
			msg.SendUInt64(m_roomClient.roomId);
			if (withFaces)
			{
				Rect[] rects = faces != null ? faces.ToArray() : new Rect[0];
				msg.SendInt32(rects.Length);
				foreach (Rect r in rects)
				{
					msg.SendInt32(r.Left);
					msg.SendInt32(r.Top);
					msg.SendInt32(r.Right);
					msg.SendInt32(r.Bottom);
				}
			}
			ushort id = streamId;
			m_mainThreadHandler.Post(() =>
			{
				m_roomClient.StreamMessage(id, msg);
			});
			m_totframes++;
			Interlocked.Increment(ref m_fpsFrames);
			RoomClient.IncrementTotalVideoFramesSent();
		}
	}
}
