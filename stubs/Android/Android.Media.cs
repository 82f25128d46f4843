// Stand-in for the Android host: Android.Media (microphone and speaker paced in real time, a pass-through MediaCodec, media player, image readers, face detector, audio effects, screen projection).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Nio;
using Xamarin.Forms.Platform.Android;

namespace Android.Media
{
	public enum AudioSource { Mic = 1, VoiceCommunication = 7 }
	public enum ChannelIn { Mono = 16 }
	public enum ChannelOut { Mono = 4 }
	public enum Encoding { Pcm16bit = 2 }
	public enum AudioTrackMode { Stream = 1 }
	public enum Stream { VoiceCall = 0, Ring = 2, Music = 3 }
	public enum Mode { Normal = 0, InCommunication = 3 }
	[Flags]
	public enum VolumeNotificationFlags { ShowUi = 1, AllowRingerModes = 2 }
	public enum MediaError { }
	public enum MediaPlayerSeekMode { Closest = 3 }
	public enum MetadataKey { Duration = 9, VideoWidth = 18, VideoHeight = 19 }
	[Flags]
	public enum MediaCodecBufferFlags { None = 0, KeyFrame = 1, SyncFrame = 1, CodecConfig = 2 }
	[Flags]
	public enum MediaCodecConfigFlags { Encode = 1 }
	public enum MediaCodecCapabilities { Formatyuv420semiplanar = 21, Formatsurface = 0x7F000789 }
	public enum MediaCodecCapabilityType { Formatyuv420semiplanar = 21 }

	// The audio routing and stream volumes the app sets, kept.
	public class AudioManager : Java.Lang.Object
	{
		readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int>();
		public Mode Mode { get; set; }
		public bool SpeakerphoneOn { get; set; }
		public bool BluetoothScoOn { get; set; }
		public void StartBluetoothSco() { }
		public void StopBluetoothSco() { }
		public int GetStreamMaxVolume(Stream streamType) => streamType == Stream.VoiceCall ? 5 : 15;
		public int GetStreamVolume(Stream streamType) { lock (volumes) return volumes.TryGetValue(streamType, out var v) ? v : GetStreamMaxVolume(streamType) * 2 / 3; }
		public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags) { lock (volumes) volumes[streamType] = Math.Clamp(index, 0, GetStreamMaxVolume(streamType)); }
	}

	// The microphone: 16-bit samples at the rate asked for, in real time. Source, when set, is read as raw PCM16 at that rate (past its end the
	// microphone hears silence); without it, the microphone hears a 440 Hz test tone.
	public class AudioRecord : Java.Lang.Object
	{
		public static System.IO.Stream Source;
		static int sessions;
		readonly int sampleRate;
		DateTime start;
		long delivered;
		bool recording;

		public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
		{
			sampleRate = sampleRateInHz;
			AudioSessionId = Interlocked.Increment(ref sessions);
		}

		public int AudioSessionId { get; }
		public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat) => sampleRateInHz * 2 / 25;

		public void StartRecording()
		{
			recording = true;
			start = DateTime.UtcNow;
			delivered = 0;
		}

		public void Stop() => recording = false;
		public void Release() => recording = false;

		public async Task<int> ReadAsync(ByteBuffer audioBuffer, int sizeInBytes)
		{
			if (!recording)
				return -3;
			var due = start.AddSeconds((delivered + sizeInBytes) / (2.0 * sampleRate)) - DateTime.UtcNow;
			if (due > TimeSpan.Zero)
				await Task.Delay(due);
			var data = new byte[sizeInBytes];
			int n = 0;
			var src = Source;
			if (src != null)
				lock (src)
					while (n < sizeInBytes)
					{
						int r = src.Read(data, n, sizeInBytes - n);
						if (r <= 0)
							break;
						n += r;
					}
			else
				for (int i = 0; i + 1 < sizeInBytes; i += 2)
				{
					short v = (short)(8000 * Math.Sin((delivered + i) / 2 * 2 * Math.PI * 440 / sampleRate));
					data[i] = (byte)v;
					data[i + 1] = (byte)(v >> 8);
				}
			audioBuffer.Put(data, 0, sizeInBytes);
			delivered += sizeInBytes;
			return sizeInBytes;
		}
	}

	// The speaker: it plays in real time (a write waits while its buffer is full) and counts what it is given; Sound says what it plays
	// (null while no track plays).
	public class AudioTrack : Java.Lang.Object
	{
		static long audible;
		static int tracksPlaying;
		static DateTime lastAudible;
		public static long Audible => Interlocked.Read(ref audible);
		public static string Sound => tracksPlaying == 0 ? null : DateTime.UtcNow - lastAudible < TimeSpan.FromSeconds(1) ? "sound" : "silence";

		readonly int sampleRate, bufferSize;
		DateTime playStart;
		long written, playedBefore;
		bool playing;

		public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
		{
			sampleRate = sampleRateInHz;
			bufferSize = Math.Max(bufferSizeInBytes, 640);
		}

		public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat) => sampleRateInHz * 2 / 25;

		long Played => playing ? Math.Min(written, playedBefore + (long)((DateTime.UtcNow - playStart).TotalSeconds * sampleRate * 2)) : playedBefore;

		public void Play()
		{
			if (playing)
				return;
			playing = true;
			Interlocked.Increment(ref tracksPlaying);
			playStart = DateTime.UtcNow;
		}

		public void Stop()
		{
			playedBefore = written;
			if (playing)
				Interlocked.Decrement(ref tracksPlaying);
			playing = false;
		}

		public void Release() => Stop();

		public int Write(byte[] audioData, int offsetInBytes, int sizeInBytes)
		{
			while (playing && written - Played + sizeInBytes > bufferSize)
				Thread.Sleep(5);
			if (playing && written == Played)
			{
				playedBefore = written;
				playStart = DateTime.UtcNow;
			}
			written += sizeInBytes;
			for (int i = offsetInBytes; i + 1 < offsetInBytes + sizeInBytes; i += 2)
				if (audioData[i] != 0 || audioData[i + 1] != 0)
				{
					Interlocked.Add(ref audible, sizeInBytes);
					lastAudible = DateTime.UtcNow;
					break;
				}
			return sizeInBytes;
		}
	}

	public class MediaFormat : Java.Lang.Object
	{
		public const string KeyBitRate = "bitrate", KeyColorFormat = "color-format", KeyFrameRate = "frame-rate", KeyHeight = "height", KeyIFrameInterval = "i-frame-interval", KeyWidth = "width";
		public const string MimetypeVideoAvc = "video/avc", MimetypeVideoHevc = "video/hevc", MimetypeVideoVp8 = "video/x-vnd.on2.vp8";
		readonly Dictionary<string, int> ints = new Dictionary<string, int>();
		internal string Mime;
		public static MediaFormat CreateVideoFormat(string mime, int width, int height) { var f = new MediaFormat { Mime = mime }; f.SetInteger(KeyWidth, width); f.SetInteger(KeyHeight, height); return f; }
		public void SetInteger(string name, int value) => ints[name] = value;
		public int GetInteger(string name) => ints.TryGetValue(name, out var v) ? v : 0;
		public override string ToString() => "{mime=" + Mime + ", " + string.Join(", ", ints.Select(p => p.Key + "=" + p.Value)) + "}";
	}

	public class MediaCodecInfo : Java.Lang.Object
	{
		internal MediaCodecInfo(string name, bool encoder, string type) { Name = name; IsEncoder = encoder; this.type = type; }
		readonly string type;
		public string Name { get; }
		public bool IsEncoder { get; }
		public string[] GetSupportedTypes() => new[] { type };
	}

	// The stand-in device lists no encoders, so the app streams with its own VP8, and the H.264 and H.265 decoders (the
	// pass-through codec below) that draw what an Android sender encodes in hardware, such as a shared screen.
	public static class MediaCodecList
	{
		static readonly MediaCodecInfo[] codecs = { new MediaCodecInfo("c2.standin.avc.decoder", false, MediaFormat.MimetypeVideoAvc), new MediaCodecInfo("c2.standin.hevc.decoder", false, MediaFormat.MimetypeVideoHevc) };
		public static int CodecCount => codecs.Length;
		public static MediaCodecInfo GetCodecInfoAt(int index) => codecs[index];
	}

	// A codec that passes its input through: each queued buffer comes out as one output buffer with the same bytes and flags
	// (an encoder fed through its input surface gives one NV12 test-pattern frame per frame drawn).
	public class MediaCodec : Java.Lang.Object
	{
		public const int InfoTryAgainLater = -1, InfoOutputFormatChanged = -2, InfoOutputBuffersChanged = -3;

		public sealed class BufferInfo : Java.Lang.Object
		{
			public MediaCodecBufferFlags Flags;
			public int Offset;
			public int Size;
		}

		readonly string mime;
		readonly bool encoder;
		readonly object sync = new object();
		readonly Queue<int> freeInputs = new Queue<int>();
		readonly Queue<(int Index, int Size, MediaCodecBufferFlags Flags)> ready = new Queue<(int, int, MediaCodecBufferFlags)>();
		readonly Queue<int> freeOutputs = new Queue<int>();
		ByteBuffer[] inputs, outputs;
		MediaFormat format;
		bool formatSent;
		Surface inputSurface;

		MediaCodec(string mime, bool encoder) { this.mime = mime; this.encoder = encoder; }
		public static MediaCodec CreateDecoderByType(string type) => new MediaCodec(type, false);
		public static MediaCodec CreateEncoderByType(string type) => new MediaCodec(type, true);

		public MediaCodecInfo CodecInfo => new MediaCodecInfo("standin." + mime.Substring(mime.IndexOf('/') + 1) + (encoder ? ".encoder" : ".decoder"), encoder, mime);
		public MediaFormat OutputFormat => format;

		public void Configure(MediaFormat format, Surface surface, MediaCrypto crypto, MediaCodecConfigFlags flags)
		{
			this.format = format;
			int size = Math.Max(format.GetInteger(MediaFormat.KeyWidth) * format.GetInteger(MediaFormat.KeyHeight) * 3 / 2, 64 * 1024);
			inputs = Enumerable.Range(0, 4).Select(_ => ByteBuffer.AllocateDirect(size)).ToArray();
			outputs = Enumerable.Range(0, 4).Select(_ => ByteBuffer.AllocateDirect(size)).ToArray();
		}

		public Surface CreateInputSurface()
		{
			inputSurface = new Surface();
			inputSurface.Consumer = n =>
			{
				int w = format.GetInteger(MediaFormat.KeyWidth), h = format.GetInteger(MediaFormat.KeyHeight);
				int index = DequeueInputBuffer(0);
				if (index < 0)
					return;
				unsafe { Android.Hardware.TestPattern.Nv21(new Span<byte>((void*)inputs[index].GetDirectBufferAddress(), w * h * 3 / 2), w, h, n); }
				QueueInputBuffer(index, 0, w * h * 3 / 2, n * 66666L, n % 30 == 0 ? MediaCodecBufferFlags.KeyFrame : MediaCodecBufferFlags.None);
			};
			return inputSurface;
		}

		public void Start()
		{
			lock (sync)
				for (int i = 0; i < inputs.Length; i++)
				{
					freeInputs.Enqueue(i);
					freeOutputs.Enqueue(i);
				}
		}

		public void Stop() { lock (sync) { freeInputs.Clear(); freeOutputs.Clear(); ready.Clear(); } }
		public void Release() { Stop(); if (inputSurface != null) inputSurface.Consumer = null; }
		public void SetParameters(Bundle bundle) { }
		public ByteBuffer[] GetInputBuffers() => inputs;
		public ByteBuffer[] GetOutputBuffers() => outputs;
		public ByteBuffer GetOutputBuffer(int index) => outputs[index];

		public int DequeueInputBuffer(long timeoutUs)
		{
			lock (sync)
			{
				if (freeInputs.Count == 0)
					return InfoTryAgainLater;
				int i = freeInputs.Dequeue();
				inputs[i].Clear();
				return i;
			}
		}

		public void QueueInputBuffer(int index, int offset, int size, long presentationTimeUs, MediaCodecBufferFlags flags)
		{
			lock (sync)
			{
				if (freeOutputs.Count == 0)
				{
					freeInputs.Enqueue(index);
					return;
				}
				int o = freeOutputs.Dequeue();
				unsafe { new Span<byte>((void*)(inputs[index].GetDirectBufferAddress() + offset), size).CopyTo(new Span<byte>((void*)outputs[o].GetDirectBufferAddress(), outputs[o].Capacity())); }
				ready.Enqueue((o, size, flags));
				freeInputs.Enqueue(index);
				Monitor.PulseAll(sync);
			}
		}

		public int DequeueOutputBuffer(BufferInfo info, long timeoutUs)
		{
			lock (sync)
			{
				if (!formatSent)
				{
					formatSent = true;
					return InfoOutputFormatChanged;
				}
				if (ready.Count == 0 && timeoutUs > 0)
					Monitor.Wait(sync, TimeSpan.FromTicks(timeoutUs * 10));
				if (ready.Count == 0)
					return InfoTryAgainLater;
				var r = ready.Dequeue();
				info.Offset = 0;
				info.Size = r.Size;
				info.Flags = r.Flags;
				outputs[r.Index].Clear();
				outputs[r.Index].Limit(r.Size);
				return r.Index;
			}
		}

		public void ReleaseOutputBuffer(int index, bool render) { lock (sync) freeOutputs.Enqueue(index); }
	}

	public sealed class MediaCrypto : Java.Lang.Object { }

	// Reads the size and length of an MP4 file from its track and movie headers.
	public class MediaMetadataRetriever : Java.Lang.Object
	{
		byte[] data = Array.Empty<byte>();
		public void SetDataSource(string path) => data = File.ReadAllBytes(path);
		public void Release() => data = Array.Empty<byte>();

		public string ExtractMetadata(MetadataKey keyCode)
		{
			for (int i = 4; i + 92 < data.Length; i++)
			{
				if (keyCode == MetadataKey.Duration && Box(i, "mvhd"))
				{
					bool v1 = data[i + 4] == 1;
					long scale = Be(i + (v1 ? 24 : 16), 4), dur = Be(i + (v1 ? 28 : 20), v1 ? 8 : 4);
					return scale == 0 ? null : (dur * 1000 / scale).ToString();
				}
				if (keyCode != MetadataKey.Duration && Box(i, "tkhd"))
				{
					int at = i + (data[i + 4] == 1 ? 92 : 80);
					long w = Be(at, 4) >> 16, h = Be(at + 4, 4) >> 16;
					if (w > 0 && h > 0)
						return (keyCode == MetadataKey.VideoWidth ? w : h).ToString();
				}
			}
			return null;
		}

		bool Box(int i, string name) => data[i] == name[0] && data[i + 1] == name[1] && data[i + 2] == name[2] && data[i + 3] == name[3];
		long Be(int at, int n) { long v = 0; for (int k = 0; k < n && at + k < data.Length; k++) v = v << 8 | data[at + k]; return v; }
	}

	// Plays a file for as long as it lasts (no picture or sound reaches anyone); a notification sound plays on the Screen.
	public class MediaPlayer : Java.Lang.Object
	{
		public class InfoEventArgs : EventArgs
		{
			public MediaInfo What { get; }
		}

		public interface IOnErrorListener : IJavaObject { bool OnError(MediaPlayer mp, MediaError what, int extra); }
		public interface IOnSeekCompleteListener : IJavaObject { void OnSeekComplete(MediaPlayer mp); }

		public event EventHandler Prepared;
		public event EventHandler Completion;
		public event EventHandler<InfoEventArgs> Info;
		public event EventHandler Error;

		readonly Handler handler = new Handler(Looper.MyLooper() ?? Looper.MainLooper);
		IOnSeekCompleteListener seekListener;
		string source;
		int duration, position;
		DateTime startedAt;
		int run;

		public static MediaPlayer Create(Context context, Android.Net.Uri uri)
		{
			var p = new MediaPlayer { source = uri.ToString(), duration = 1000 };
			return p;
		}

		public bool IsPlaying { get; private set; }
		public int CurrentPosition => IsPlaying ? Math.Min(duration, position + (int)(DateTime.UtcNow - startedAt).TotalMilliseconds) : position;

		public void SetDataSource(string path)
		{
			if (!File.Exists(path))
				throw new Java.Lang.RuntimeException("java.io.IOException: " + path + " not found");
			source = path;
			var r = new MediaMetadataRetriever();
			r.SetDataSource(path);
			duration = int.TryParse(r.ExtractMetadata(MetadataKey.Duration), out var d) ? d : 0;
		}

		public void SetDisplay(ISurfaceHolder sh) { }
		public void SetVolume(float leftVolume, float rightVolume) { }
		public void SetOnErrorListener(IOnErrorListener listener) { }
		public void SetOnSeekCompleteListener(IOnSeekCompleteListener listener) => seekListener = listener;
		public void PrepareAsync() => handler.Post(() => Prepared?.Invoke(this, EventArgs.Empty));

		public void Start()
		{
			if (source != null && !source.StartsWith("/"))
				Screen.Print("sound " + source);
			position = CurrentPosition >= duration ? 0 : position;
			startedAt = DateTime.UtcNow;
			IsPlaying = true;
			int me = ++run;
			handler.PostDelayed(() =>
			{
				if (me != run || !IsPlaying)
					return;
				position = duration;
				IsPlaying = false;
				Completion?.Invoke(this, EventArgs.Empty);
			}, duration - position);
		}

		public void Pause() { position = CurrentPosition; IsPlaying = false; run++; }
		public void Stop() => Pause();
		public void Release() { Stop(); source = null; }

		public void SeekTo(int msec) => SeekTo(msec, MediaPlayerSeekMode.Closest);

		public void SeekTo(long msec, MediaPlayerSeekMode mode)
		{
			bool wasPlaying = IsPlaying;
			Pause();
			position = (int)Math.Clamp(msec, 0, duration);
			if (wasPlaying)
				Start();
			handler.Post(() => seekListener?.OnSeekComplete(this));
		}
	}

	public enum MediaInfo { }

	// Finds no faces: the stand-in has no face detection.
	public class FaceDetector : Java.Lang.Object
	{
		public FaceDetector(int width, int height, int maxFaces) { }
		public int FindFaces(Bitmap bitmap, Face[] faces) => 0;

		public class Face : Java.Lang.Object
		{
			public float EyesDistance() => 0;
			public void GetMidPoint(PointF point) { }
		}
	}

	public class Image : Java.Lang.Object
	{
		internal Image(int width, int height, Plane[] planes) { Width = width; Height = height; this.planes = planes; }
		readonly Plane[] planes;
		public int Width { get; }
		public int Height { get; }
		public Plane[] GetPlanes() => planes;
		public void Close() { }

		public class Plane : Java.Lang.Object
		{
			internal Plane(ByteBuffer buffer, int pixelStride, int rowStride) { Buffer = buffer; PixelStride = pixelStride; RowStride = rowStride; }
			public ByteBuffer Buffer { get; }
			public int PixelStride { get; }
			public int RowStride { get; }
		}
	}

	// Receives frames drawn into its surface: RGBA test-pattern images, or a JPEG for the JPEG format.
	public class ImageReader : Java.Lang.Object
	{
		public interface IOnImageAvailableListener : IJavaObject { void OnImageAvailable(ImageReader reader); }

		readonly ImageFormatType format;
		Image latest;
		IOnImageAvailableListener listener;
		Handler handler;

		ImageReader(int width, int height, ImageFormatType format)
		{
			Width = width;
			Height = height;
			this.format = format;
			Surface.Consumer = Draw;
		}

		public static ImageReader NewInstance(int width, int height, ImageFormatType format, int maxImages) => new ImageReader(width, height, format);
		public int Width { get; }
		public int Height { get; }
		public Surface Surface { get; } = new Surface();

		public void SetOnImageAvailableListener(IOnImageAvailableListener listener, Handler handler)
		{
			this.listener = listener;
			this.handler = handler ?? new Handler(Looper.MyLooper() ?? Looper.MainLooper);
		}

		public Image AcquireLatestImage()
		{
			var i = latest;
			latest = null;
			return i;
		}

		public void Close() => Surface.Consumer = null;

		void Draw(int n)
		{
			ByteBuffer buffer;
			if (format == ImageFormatType.Jpeg)
			{
				var bytes = new MemoryStream();
				using (var bmp = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888))
				{
					unsafe { Android.Hardware.TestPattern.Rgba(new Span<byte>((void*)bmp.LockPixels(), bmp.ByteCount), Width, Height, n); }
					bmp.Compress(Bitmap.CompressFormat.Jpeg, 90, bytes);
				}
				buffer = ByteBuffer.Wrap(bytes.ToArray());
				latest = new Image(Width, Height, new[] { new Image.Plane(buffer, 0, 0) });
			}
			else
			{
				buffer = ByteBuffer.AllocateDirect(Width * Height * 4);
				unsafe { Android.Hardware.TestPattern.Rgba(new Span<byte>((void*)buffer.GetDirectBufferAddress(), Width * Height * 4), Width, Height, n); }
				latest = new Image(Width, Height, new[] { new Image.Plane(buffer, 4, Width * 4) });
			}
			var l = listener;
			handler?.Post(() => l?.OnImageAvailable(this));
		}
	}
}

namespace Android.Media.Audiofx
{
	// The stand-in device has no platform audio effects, so the app uses its own echo canceller.
	public abstract class AudioEffect : Java.Lang.Object
	{
		public int SetEnabled(bool enabled) => 0;
	}

	public class AcousticEchoCanceler : AudioEffect
	{
		public static bool IsAvailable => false;
		public static AcousticEchoCanceler Create(int audioSession) => null;
	}

	public class NoiseSuppressor : AudioEffect
	{
		public static NoiseSuppressor Create(int audioSession) => null;
	}

	public class AutomaticGainControl : AudioEffect
	{
		public static AutomaticGainControl Create(int audioSession) => null;
	}
}

namespace Android.Media.Projection
{
	public class MediaProjectionManager : Java.Lang.Object
	{
		internal const string ActionCapture = "android.media.projection.action.CAPTURE";
		public Intent CreateScreenCaptureIntent() => new Intent(ActionCapture);
		public MediaProjection GetMediaProjection(int resultCode, Intent resultData) => resultCode == (int)Android.App.Result.Ok && resultData?.Action == ActionCapture ? new MediaProjection() : null;
	}

	public class MediaProjection : Java.Lang.Object
	{
		public Android.Hardware.Display.VirtualDisplay CreateVirtualDisplay(string name, int width, int height, int dpi, DisplayFlags flags, Surface surface, Java.Lang.Object callback, Handler handler)
			=> new Android.Hardware.Display.VirtualDisplay(surface);
		public void Stop() { }
	}
}
