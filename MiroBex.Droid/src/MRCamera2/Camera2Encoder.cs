/*
 * Turns camera frames into a compressed video stream using an Android MediaCodec encoder fed
 * through an input Surface, and sends each encoded frame to a room client as a message.
 * CreateEncoder picks the codec, the output size and a frame-rate range from the camera
 * characteristics. It then configures and starts the codec and announces the stream.
 * configureTarget must then route capture requests to the encoder surface, and ProcessFrame is
 * polled to drain ready output buffers into frame messages. Stop releases the codec and announces
 * the end of the stream unless a restart is pending. UpdateRotationAngle sets the rotation tag
 * stamped on every frame.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Base;
using static Base.Util;
using Java.Lang;
using Java.Nio;
using MiroBex.Integration;
using Vclient;
using static System.Linq.Enumerable;
using MediaCodec = Android.Media.MediaCodec;
using Rect = Android.Graphics.Rect;
using Size = Android.Util.Size;
using Surface = Android.Views.Surface;
using Type = MiroBex.Integration.Type;

namespace MiroBex.Droid.MRCamera2
{
	class Camera2Encoder
	{
		public ushort m_streamId;
		public Android.Views.SurfaceOrientation m_orientation;
		public Android.Util.Range m_currentFPSRange;
		public bool IsBGR { get; set; }
		public bool IsRestart { get; set; }

		/// <summary>
		/// Filled by other code; each face-mode frame drains the whole queue, so every queued
		/// rectangle is sent with exactly one frame.
		/// </summary>
		public ConcurrentQueue<Rect> faceRects = new ConcurrentQueue<Rect>();
		/// <summary>
		/// Reused for every dequeue; ProcessSingleFrame reads Size, Offset and Flags as filled by
		/// the most recent DequeueOutputBuffer call.
		/// </summary>
		MediaCodec.BufferInfo m_bufferInfo = new MediaCodec.BufferInfo();

		const int IFRAME_INTERVAL = 10; // 10 seconds between keyframes
		/// <summary>
		/// Bits per second, passed as KeyBitRate (1,000,000 = 1 Mbit/s).
		/// </summary>
		const int BITRATE = 1000000; // BIT
		Base.Util.MediaCodec m_codecType;
		Camera2Surface m_parent;
		RoomClient m_roomClient;
		Size m_videoSize;
		Android.Media.MediaCodec m_encoder;
		Surface m_encoderSurface;
		/// <summary>
		/// Counts frames sent; zero marks the first frame, which is forced to be tagged as a
		/// keyframe.
		/// </summary>
		int m_totframes;

		/// <summary>
		/// For h264/h265, the bytes of the first output buffer, kept and copied into every later
		/// frame message.
		/// </summary>
		byte [] m_sps;
		public Base.Util.Rotation Rotation { get; set; } = Base.Util.Rotation.rotation_90;

		Handler m_mainThreadHandler;

		public static Camera2Encoder CreateEncoder(CameraCharacteristics characteristics, RoomClient roomClient, Camera2Surface parent)
		{
			Camera2Encoder encoder = new Camera2Encoder();
			encoder.m_parent = parent;
			encoder.m_roomClient = roomClient;

			// The chosen codec is also recorded on the room client before the codec type is
			// checked below.
			encoder.m_codecType = roomClient.getBestCompatibleEncoder();
			roomClient.cameraCodecInUse = encoder.m_codecType;

			encoder.m_streamId = roomClient.NextStreamId();
            encoder.m_mainThreadHandler = new Handler(Looper.MainLooper);


			// Get Capability and Select Camera Input Size which meets VR Camera Minimum Requirement
			StreamConfigurationMap map = (StreamConfigurationMap)characteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap);
			// Sizes the camera can deliver to a MediaCodec target; the one nearest in length to
			// the desired size becomes the encoded frame size.
			Size[] vSizes = map.GetOutputSizes(Class.FromType(typeof(MediaCodec)));
			Size desiredLength = Camera2Utils.GetDesiredStreamingVideoSize();
			encoder.m_videoSize = Camera2Utils.FindNearestSizeByLength(vSizes, desiredLength);


			string mimeType = null;
			switch (encoder.m_codecType)
			{
				case Base.Util.MediaCodec.h264:
					mimeType = MediaFormat.MimetypeVideoAvc;
					break;
				case Base.Util.MediaCodec.MC_H265:
					mimeType = MediaFormat.MimetypeVideoHevc;
					break;
				case Base.Util.MediaCodec.MC_VP8:
					mimeType = MediaFormat.MimetypeVideoVp8;
					break;
				default:
					// Any other codec value returns null after a stream id was already taken;
					// callers must handle a null encoder.
					return null;
			}

            // Ranges are sorted by lower bound in ascending order, so the loop below logs them
            // from highest to lowest.
            var ranges = characteristics.Get(CameraCharacteristics.ControlAeAvailableTargetFpsRanges).ToArray<Android.Util.Range>().OrderBy(y => (int)y.Lower).ToArray();

			for (int i = (ranges.Length - 1); i >= 0; i--)
			{
				var range = ranges[i];
				Logger.Log($"Supported FPS: {range}");
			}
            var largeResEnabled = VSettings.load(false).IsVideoLargeResolutionEnabled;
            // Targets 15 fps when large resolution is enabled, otherwise 30; the result indexes
            // the sorted array.
            var nearestFPSIndex = Camera2Utils.FindNearestFrameRangeIndex(ranges, largeResEnabled? 15 : 30);

            var frameRange = encoder.m_currentFPSRange = ranges[nearestFPSIndex];

            Android.Media.MediaCodec codec = Android.Media.MediaCodec.CreateEncoderByType(mimeType);
			MediaFormat format = MediaFormat.CreateVideoFormat(mimeType, encoder.m_videoSize.Width, encoder.m_videoSize.Height);

			// Set some required properties. The media codec may fail if these aren't defined.
			format.SetInteger(MediaFormat.KeyBitRate, BITRATE);
            // Uses the range's lower bound, e.g. 15 for [15, 30]; the same value is sent as the
            // framerate byte of every frame.
            format.SetInteger(MediaFormat.KeyFrameRate, (int)frameRange.Lower);
            // Surface input means frames come from CreateInputSurface, which MediaCodec requires
            // after Configure and before Start.
            format.SetInteger(MediaFormat.KeyColorFormat, (int)Android.Media.MediaCodecCapabilities.Formatsurface);
			format.SetInteger(MediaFormat.KeyIFrameInterval, IFRAME_INTERVAL);
			codec.Configure(format, null, null, Android.Media.MediaCodecConfigFlags.Encode);
			encoder.m_encoder = codec;
			encoder.m_encoderSurface = encoder.m_encoder.CreateInputSurface();
			encoder.m_encoder.Start();

			encoder.SendVideoBeginMessageToRoom();
			return encoder;
		}

		/// <summary>
		/// The surface is released before the codec; nulling m_encoder makes ProcessFrame return at
		/// once afterwards.
		/// </summary>
		public void Stop()
		{
			if (m_encoderSurface != null)
			{
				m_encoderSurface.Release();
				m_encoderSurface = null;
			}
			if (m_encoder != null)
			{
				m_encoder.Stop();
				m_encoder.Release();
				m_encoder = null;
			}
			// A pending restart suppresses OP_STOP_VIDEO so the same stream id stays live on the
			// room side.
			if (IsRestart == false)
			{
				Base.Logger.DLog("send OP_STOP_VIDEO streamId: {0}", m_streamId);
				ObjectMsg msgStop = new ObjectMsg((ushort)Param.App.OP_STOP_VIDEO);
				msgStop.SendUInt16(m_streamId);
				msgStop.SendUInt64(App.s_userRecord.userId);
				msgStop.SendByte((byte)Type.user.user_member);
				msgStop.SendUInt64(m_roomClient.roomId);
				m_roomClient.StreamMessage(m_streamId, msgStop);
			}
			else
			{
				Base.Logger.DLog("DON'T send. OP_STOP_VIDEO. streamId: {0}, m_isRestart:{1}", m_streamId, IsRestart);
			}
		}

		/// <summary>
		/// Asks the codec to emit a sync frame soon via the "request-sync" parameter on API 19+; a
		/// null encoder is skipped and exceptions are only logged.
		/// </summary>
		public void RequestKeyFrame()
		{
            try
            {
                if ((int)Build.VERSION.SdkInt >= 19)
				{
				    Bundle b = new Bundle();
                    b.PutInt("request-sync", 0);
				    m_encoder?.SetParameters(b);
				}
            }
            catch (System.Exception ex)
            {
                Base.Logger.DLog("{0}: {1}", ex.GetType().Name, ex.Message);
            }
        }

		/// <summary>
		/// Must be called after CreateEncoder when building the capture session: it fixes the
		/// auto-exposure FPS range to the chosen one and adds the encoder surface both as a request
		/// target and as a session output.
		/// </summary>
		public void configureTarget(Android.Hardware.Camera2.CaptureRequest.Builder builder, List<Surface> surfaces)
		{
			var fps = m_currentFPSRange;
			Base.Logger.Log($"Starting FPS: {fps}");

			builder.Set(CaptureRequest.ControlAeTargetFpsRange, fps);

			builder.AddTarget(m_encoderSurface);
			surfaces.Add(m_encoderSurface);
		}

		public Size VideoSize
		{
			get
			{
				return m_videoSize;
			}
		}
		void SendVideoBeginMessageToRoom()
		{
			// Consumes the restart flag, so a later Stop sends OP_STOP_VIDEO normally.
			if (IsRestart)
			{
				Base.Logger.DLog("DON'T send OP_START_VIDEO. Same streamId: {0}", m_streamId);
				IsRestart = false;
				return;
			}
			Base.Logger.DLog("send OP_START_VIDEO streamId: {0}", m_streamId);

			// Software VP8 is announced as plain VP8.
			Base.Util.MediaCodec codecType = m_codecType == Base.Util.MediaCodec.MC_VP8 || m_codecType == Base.Util.MediaCodec.MC_SOFTVP8 ? Base.Util.MediaCodec.MC_VP8 : m_codecType;

			if (m_roomClient != null)
			{
				ObjectMsg msg = new ObjectMsg((ushort)Param.App.OP_START_VIDEO);
				msg.SendUInt16(m_streamId);
				msg.SendUInt64(App.s_userRecord.userId);
				msg.SendByte((byte)Type.user.user_member);
				msg.SendByte((byte)codecType);
				msg.SendString(App.s_userRecord.displayName);
				msg.SendInt32(m_videoSize.Width);
				msg.SendInt32(m_videoSize.Height);
				m_roomClient.StreamMessage(m_streamId, msg);
			}
		}

		/// <summary>
		/// For h264/h265 the first buffer is stored in m_sps and not sent. Payload size is an
		/// estimate: frame size + 64 + SPS length, plus 80 in face mode; e.g. a 5000-byte frame
		/// with a 30-byte SPS gives 5094, or 5174 with faces.
		/// </summary>
		void ProcessSingleFrame(ByteBuffer outputBuffer, bool faceDetectionMode)
		{
			if (m_sps == null)
			{
				if (m_codecType == Base.Util.MediaCodec.h264 || m_codecType == Base.Util.MediaCodec.MC_H265)
				{
					m_sps = new byte[m_bufferInfo.Size];
					outputBuffer.Get(m_sps, 0, m_bufferInfo.Size);
					return;
				}
			}

			// Checked before this frame is queued; if there was no space, the flush wait happens
			// after sending.
			bool flush = !m_roomClient.hasSpace(m_streamId);

			// update keyframe for first packet.
			var keyFrame = m_bufferInfo.Flags == MediaCodecBufferFlags.KeyFrame || m_bufferInfo.Flags == MediaCodecBufferFlags.SyncFrame;
			// Guarantees the first sent frame is tagged as a key frame even if the codec flags do
			// not say so.
			if(!keyFrame && m_totframes == 0)
			{
				keyFrame = true;
			}

			FrameType frameType = keyFrame ? FrameType.FRAME_TYPE_KEY : FrameType.FRAME_TYPE_UNKNOWN;

            Base.Util.MediaCodec codecType = m_codecType == Base.Util.MediaCodec.MC_VP8 || m_codecType == Base.Util.MediaCodec.MC_SOFTVP8 ? Base.Util.MediaCodec.MC_VP8 : m_codecType;
            int framerate = (int)m_currentFPSRange.Lower;

			uint payloadSize = (uint)m_bufferInfo.Size + 64;
			if (m_sps != null)
			{
				payloadSize += (uint)m_sps.Length;
			}

			byte command;
			ObjectMsg msg;
			// Command byte 3 marks face frames and 2 marks plain frames; the field order below is
			// the wire layout.
			if (faceDetectionMode)
			{
				payloadSize += 80;
				msg = new ObjectMsg((ushort)Param.App.OP_FRAME_WITH_FACE, payloadSize);
				command = 3;
			}
			else
			{
				command = 2;
				msg = new ObjectMsg((ushort)Param.App.OP_FRAME, payloadSize);
			}
			msg.SendByte(command);
			msg.SendUInt64(App.s_userRecord.userId);
			msg.SendUInt16(m_streamId);
			msg.SendByte((byte)frameType);
			msg.SendByte((byte)codecType);
			msg.SendUInt16((ushort)m_videoSize.Width);
			msg.SendUInt16((ushort)m_videoSize.Height);
			msg.SendByte((byte)Rotation);
			msg.SendByte((byte)framerate);
			msg.SendBool(IsBGR);

			if (codecType == Base.Util.MediaCodec.h264 || codecType == Base.Util.MediaCodec.MC_H265)
			{
				// SPS length is written as a single byte, so it must stay under 256 bytes.
				msg.SendByte((byte)m_sps.Length);
				msg.SendBytes(m_sps, m_sps.Length);
			}

			msg.SendInt32(m_bufferInfo.Size);
			// A direct buffer is read through its native address plus Offset. Otherwise Get copies
			// from the current position, which ProcessFrame set to Offset.
			if (outputBuffer.IsDirect)
			{
				IntPtr data = outputBuffer.GetDirectBufferAddress() + m_bufferInfo.Offset;
				msg.SendBytes(data, m_bufferInfo.Size);
			}
			else
			{
				byte[] data = new byte[m_bufferInfo.Size];
				outputBuffer.Get(data, 0, m_bufferInfo.Size);
				msg.SendBytes(data, m_bufferInfo.Size);
			}
			msg.SendUInt64(m_roomClient.roomId);

			if (faceDetectionMode)
			{
				// An empty queue still writes a count of 0 with no rectangles.
				var faceRectList = new List<Rect>();
				Rect faceRect;
				while (faceRects.TryDequeue(out faceRect))
				{
					faceRectList.Add(faceRect);
				}
				var rectCount = faceRectList.Count;
				msg.SendInt32(rectCount);
				foreach (var item in faceRectList)
				{
					msg.SendInt32(item.Left);
					msg.SendInt32(item.Top);
					msg.SendInt32(item.Right);
					msg.SendInt32(item.Bottom);
				}
			}
			// The message is built on the calling thread, but the send runs later on the main
			// looper.
			m_mainThreadHandler.Post(() =>
			{
				m_roomClient.StreamMessage(m_streamId, msg);
			});

			m_totframes++;
			RoomClient.IncrementTotalVideoFramesSent();

			if (flush)
			{
				// Called when the room client reported no space before this frame, after the frame
				// has been posted.
				m_parent.waitUntilNetworkFlushed(m_streamId);
			}
		}

		/// <summary>
		/// Non-blocking drain: a timeout of 0 returns a negative code when nothing is ready, which
		/// ends the loop. Position and Limit restrict each buffer to its valid bytes before it is
		/// processed.
		/// </summary>
		public void ProcessFrame(bool faceDetectionMode)
		{
			if (m_encoder == null) return;
			if (m_bufferInfo == null) return;

			int outputBufferId = m_encoder.DequeueOutputBuffer(m_bufferInfo, 0);
			while (outputBufferId >= 0)
			{
				ByteBuffer outputBuffer = m_encoder.GetOutputBuffer(outputBufferId);

				outputBuffer.Position(m_bufferInfo.Offset);
				outputBuffer.Limit(m_bufferInfo.Offset + m_bufferInfo.Size);
				ProcessSingleFrame(outputBuffer, faceDetectionMode);

				if (m_encoder == null) return; // encoder was released while the frame was being processed
				m_encoder.ReleaseOutputBuffer(outputBufferId, false);
				outputBufferId = m_encoder.DequeueOutputBuffer(m_bufferInfo, 0);
			}
		}

		/// <summary>
		/// camId indexes the system camera id list and must be within its range. The display
		/// rotation is stored in m_orientation, with 90 and 270 swapped for front cameras.
		/// </summary>
		public void UpdateRotationAngle(int camId)
		{
			CameraManager manager = (CameraManager)Application.Context.GetSystemService(Context.CameraService);
			string[] cameraList = manager.GetCameraIdList();
			string cameraId = cameraList[camId];
			CameraCharacteristics characteristics = manager.GetCameraCharacteristics(cameraId);
			int orientation = (int)characteristics.Get(CameraCharacteristics.SensorOrientation);
			int facing = (int)characteristics.Get(CameraCharacteristics.LensFacing);
			SurfaceOrientation windowOrientation = MainActivity.Instance.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay.Rotation;
			m_orientation = windowOrientation;
			int degreeOfOrientation = 0;
			switch (windowOrientation)
			{
				case SurfaceOrientation.Rotation0:
					degreeOfOrientation = 0;
					break;
				case SurfaceOrientation.Rotation90:
					degreeOfOrientation = 90;
					break;
				case SurfaceOrientation.Rotation180:
					degreeOfOrientation = 180;
					break;
				case SurfaceOrientation.Rotation270:
					degreeOfOrientation = 270;
					break;
			}
			int rotation;
			if (facing == (int)LensFacing.Front)
			{
				if (m_orientation == SurfaceOrientation.Rotation90)
				{
					m_orientation = SurfaceOrientation.Rotation270;
				}
				else if (m_orientation == SurfaceOrientation.Rotation270)
				{
					m_orientation = SurfaceOrientation.Rotation90;
				}
				// The two subtractions below cancel, so the front result equals (sensor + display)
				// % 360; e.g. sensor 270, display 90 gives 0, and sensor 270, display 0 gives 270.
				int sum = (orientation + degreeOfOrientation) % 360;
				rotation = (360 - sum) % 360;
				rotation = (360 - rotation) % 360; // compensate the mirror
			}
			else
			{ // back-facing
				// E.g. sensor 90, display 0 gives 90; sensor 90, display 270 gives 180.
				rotation = (orientation - degreeOfOrientation + 360) % 360;
			}
			// Only multiples of 90 are mapped; any other value leaves rotation_0.
			Base.Util.Rotation rotate = Base.Util.Rotation.rotation_0;
			switch (rotation)
			{
				case 0:
					rotate = Base.Util.Rotation.rotation_0;
					break;
				case 90:
					rotate = Base.Util.Rotation.rotation_90;
					break;
				case 180:
					rotate = Base.Util.Rotation.rotation_180;
					break;
				case 270:
					rotate = Base.Util.Rotation.rotation_270;
					break;
			}
			Rotation = rotate;
		}
	}
}
