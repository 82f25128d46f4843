// Stand-in for the Android host: Android.Hardware (the legacy camera and Camera2, with a back and a front camera that give a moving test pattern), USB devices and virtual displays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Hardware
{
	public enum CameraFacing { Back = 0, Front = 1 }

	// Synthetic frames: a diagonal ramp that moves one step each frame, in the layouts the cameras give.
	internal static class TestPattern
	{
		public static void Nv21(Span<byte> frame, int width, int height, int n)
		{
			int ySize = width * height;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					frame[y * width + x] = (byte)(16 + ((x + y + n * 4) & 0xFF) * 219 / 255);
			frame.Slice(ySize, Math.Min(frame.Length, ySize * 3 / 2) - ySize).Fill(128);
		}

		public static void Rgba(Span<byte> frame, int width, int height, int n)
		{
			for (int i = 0, p = 0; i + 3 < frame.Length && p < width * height; i += 4, p++)
			{
				byte v = (byte)((p % width + p / width + n * 4) & 0xFF);
				frame[i] = v; frame[i + 1] = v; frame[i + 2] = v; frame[i + 3] = 255;
			}
		}
	}

	// Runs an action at a frame rate on its own thread until stopped.
	internal sealed class FrameClock
	{
		volatile bool running = true;
		public FrameClock(int fps, Action<int> frame)
		{
			new Thread(() =>
			{
				for (int n = 0; running; n++)
				{
					frame(n);
					Thread.Sleep(1000 / Math.Max(1, fps));
				}
			}) { IsBackground = true, Name = "camera" }.Start();
		}
		public void Stop() => running = false;
	}

	public sealed class Camera : Java.Lang.Object
	{
		static readonly HashSet<int> open = new HashSet<int>();
		public static int NumberOfCameras => 2;

		readonly int id;
		readonly Looper looper;
		readonly Queue<byte[]> buffers = new Queue<byte[]>();
		Parameters parameters;
		IPreviewCallback callback;
		FrameClock clock;

		Camera(int id) { this.id = id; looper = Looper.MyLooper() ?? Looper.MainLooper; parameters = new Parameters(this); }

		public static Camera Open() => Open(0);

		public static Camera Open(int cameraId)
		{
			lock (open)
				if (cameraId < 0 || cameraId >= NumberOfCameras || !open.Add(cameraId))
					throw new Java.Lang.RuntimeException("Fail to connect to camera service");
			return new Camera(cameraId);
		}

		public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo)
		{
			cameraInfo.Facing = (CameraFacing)cameraId;
			cameraInfo.Orientation = cameraId == 0 ? 90 : 270;
		}

		public Parameters GetParameters() => parameters.Clone(this);
		public void SetParameters(Parameters p) => parameters = p.Clone(this);
		public void SetDisplayOrientation(int degrees) { }
		public void SetPreviewDisplay(ISurfaceHolder holder) { }
		public void AddCallbackBuffer(byte[] buffer) { lock (buffers) buffers.Enqueue(buffer); }
		public void SetPreviewCallbackWithBuffer(IPreviewCallback cb) => callback = cb;

		// Each frame fills a buffer the app handed back, and reaches the callback on the looper of the thread that opened the camera.
		public void StartPreview()
		{
			if (clock != null)
				return;
			int w = parameters.PreviewSize.Width, h = parameters.PreviewSize.Height;
			clock = new FrameClock(parameters.fpsMax / 1000, n =>
			{
				byte[] b;
				lock (buffers)
					b = buffers.Count > 0 ? buffers.Dequeue() : null;
				if (b == null)
					return;
				TestPattern.Nv21(b, w, h, n);
				var cb = callback;
				new Handler(looper).Post(() => { if (clock != null) cb?.OnPreviewFrame(b, this); });
			});
		}

		public void StopPreview() { clock?.Stop(); clock = null; }

		public void Release()
		{
			StopPreview();
			lock (open)
				open.Remove(id);
		}

		public interface IPreviewCallback : IJavaObject
		{
			void OnPreviewFrame(byte[] data, Camera camera);
		}

		public class CameraInfo : Java.Lang.Object
		{
			public CameraFacing Facing;
			public int Orientation;
		}

		public class Size : Java.Lang.Object
		{
			public Size(Camera camera, int width, int height) { Width = width; Height = height; }
			public int Width;
			public int Height;
			public override bool Equals(object o) => o is Size s && s.Width == Width && s.Height == Height;
			public override int GetHashCode() => Width * 31 + Height;
		}

		public class Parameters : Java.Lang.Object
		{
			public const string FlashModeOff = "off";
			public const string FlashModeTorch = "torch";
			public const string FocusModeContinuousPicture = "continuous-picture";
			internal int fpsMax = 30000;
			readonly Camera camera;

			internal Parameters(Camera camera)
			{
				this.camera = camera;
				PreviewSize = new Size(camera, 640, 480);
				SupportedPreviewSizes = new List<Size> { new Size(camera, 1280, 720), new Size(camera, 640, 480), new Size(camera, 320, 240) };
			}

			internal Parameters Clone(Camera owner) => (Parameters)MemberwiseClone();

			public string FlashMode { get; set; } = FlashModeOff;
			public string FocusMode { get; set; } = "auto";
			public bool IsZoomSupported => true;
			public int MaxZoom => 4;
			public IList<Java.Lang.Integer> ZoomRatios => new List<Java.Lang.Integer> { new Java.Lang.Integer(100), new Java.Lang.Integer(150), new Java.Lang.Integer(200), new Java.Lang.Integer(300), new Java.Lang.Integer(400) };
			public int Zoom { get; set; }
			public ImageFormatType PreviewFormat { get; set; } = ImageFormatType.Nv21;
			public Size PreviewSize { get; private set; }
			public IList<Size> SupportedPreviewSizes { get; }
			public IList<string> SupportedFlashModes => new List<string> { FlashModeOff, FlashModeTorch };
			public IList<string> SupportedFocusModes => new List<string> { "auto", FocusModeContinuousPicture };
			public IList<int[]> SupportedPreviewFpsRange => new List<int[]> { new[] { 15000, 30000 }, new[] { 30000, 30000 } };
			public void SetPreviewSize(int width, int height) { if (SupportedPreviewSizes.Contains(new Size(camera, width, height))) PreviewSize = new Size(camera, width, height); }
			public void SetPictureSize(int width, int height) { }
			public void SetPreviewFpsRange(int min, int max) { fpsMax = max; }
		}
	}
}

namespace Android.Hardware.Camera2
{
	using Android.Hardware.Camera2.Params;

	public enum CameraTemplate { Preview = 1, StillCapture = 2 }
	public enum CameraError { }
	public enum LensFacing { Front = 0, Back = 1 }
	public enum ControlAEMode { On = 1 }
	public enum ControlAEPrecaptureTrigger { Start = 1 }
	public enum ControlAEState { Converged = 2, FlashRequired = 4, Precapture = 5 }
	public enum ControlAFMode { Auto = 1, ContinuousPicture = 4 }
	public enum ControlAFState { Inactive = 0, FocusedLocked = 4, NotFocusedLocked = 5 }
	public enum ControlAFTrigger { Idle = 0, Start = 1, Cancel = 2 }
	public enum ControlAntibandingMode { Auto = 3 }
	public enum FlashMode { Off = 0, Torch = 2 }

	public sealed class CameraCharacteristics : Java.Lang.Object
	{
		public sealed class Key : Java.Lang.Object { internal Key() { } }
		public static readonly Key ControlAeAvailableTargetFpsRanges = new Key(), ControlAfAvailableModes = new Key(), LensFacing = new Key(),
			ScalerStreamConfigurationMap = new Key(), SensorInfoActiveArraySize = new Key(), SensorOrientation = new Key();

		readonly Dictionary<Key, Java.Lang.Object> values = new Dictionary<Key, Java.Lang.Object>();

		internal CameraCharacteristics(int id)
		{
			values[ControlAeAvailableTargetFpsRanges] = new Java.Lang.ArrayBox(new[] { new Android.Util.Range(15, 30), new Android.Util.Range(30, 30) });
			values[ControlAfAvailableModes] = new Java.Lang.ArrayBox(new[] { (int)ControlAFMode.Auto, (int)ControlAFMode.ContinuousPicture });
			values[LensFacing] = id == 1 ? (int)Camera2.LensFacing.Front : (int)Camera2.LensFacing.Back;
			values[ScalerStreamConfigurationMap] = new StreamConfigurationMap();
			values[SensorInfoActiveArraySize] = new Rect(0, 0, 1280, 720);
			values[SensorOrientation] = id == 1 ? 270 : 90;
		}

		public Java.Lang.Object Get(Key key) => values.TryGetValue(key, out var v) ? v : null;
	}

	public class CaptureRequest : Java.Lang.Object
	{
		public sealed class Key : Java.Lang.Object { internal Key() { } }
		public static readonly Key ControlAeAntibandingMode = new Key(), ControlAeMode = new Key(), ControlAePrecaptureTrigger = new Key(),
			ControlAeTargetFpsRange = new Key(), ControlAfMode = new Key(), ControlAfTrigger = new Key(), FlashMode = new Key(),
			JpegQuality = new Key(), ScalerCropRegion = new Key();

		internal readonly Dictionary<Key, Java.Lang.Object> Values = new Dictionary<Key, Java.Lang.Object>();
		internal readonly List<Surface> Targets = new List<Surface>();
		internal CameraTemplate Template;

		public sealed class Builder : Java.Lang.Object
		{
			readonly CaptureRequest request = new CaptureRequest();
			internal Builder(CameraTemplate template) { request.Template = template; }
			public void Set(Key key, Java.Lang.Object value) => request.Values[key] = value;
			public void AddTarget(Surface outputTarget) => request.Targets.Add(outputTarget);

			public CaptureRequest Build()
			{
				var r = new CaptureRequest { Template = request.Template };
				foreach (var p in request.Values) r.Values[p.Key] = p.Value;
				r.Targets.AddRange(request.Targets);
				return r;
			}
		}
	}

	public class CaptureResult : Java.Lang.Object
	{
		public sealed class Key : Java.Lang.Object { internal Key() { } }
		public static readonly Key ControlAeState = new Key(), ControlAfState = new Key();
		internal readonly Dictionary<Key, Java.Lang.Object> Values = new Dictionary<Key, Java.Lang.Object>();
		public Java.Lang.Object Get(Key key) => Values.TryGetValue(key, out var v) ? v : null;
	}

	// A capture is in focus and exposed at once.
	public sealed class TotalCaptureResult : CaptureResult
	{
		internal TotalCaptureResult()
		{
			Values[ControlAeState] = (int)ControlAEState.Converged;
			Values[ControlAfState] = (int)ControlAFState.FocusedLocked;
		}
	}

	public class CameraManager : Java.Lang.Object
	{
		public string[] GetCameraIdList() => new[] { "0", "1" };
		public CameraCharacteristics GetCameraCharacteristics(string cameraId) => new CameraCharacteristics(int.Parse(cameraId));
		public void OpenCamera(string cameraId, CameraDevice.StateCallback callback, Handler handler)
		{
			var device = new CameraDevice();
			(handler ?? new Handler(Looper.MainLooper)).Post(() => callback.OnOpened(device));
		}
	}

	public class CameraDevice : Java.Lang.Object
	{
		internal CameraDevice() { }
		public CaptureRequest.Builder CreateCaptureRequest(CameraTemplate templateType) => new CaptureRequest.Builder(templateType);

		public void CreateCaptureSession(IList<Surface> outputs, CameraCaptureSession.StateCallback callback, Handler handler)
		{
			var session = new CameraCaptureSession();
			(handler ?? new Handler(Looper.MainLooper)).Post(() => callback.OnConfigured(session));
		}

		public void Close() { }

		public abstract class StateCallback : Java.Lang.Object
		{
			public abstract void OnOpened(CameraDevice camera);
			public abstract void OnDisconnected(CameraDevice camera);
			public abstract void OnError(CameraDevice camera, CameraError error);
		}
	}

	// A session writes test-pattern frames into the surfaces of its repeating request, and answers single captures (a JPEG for an image reader).
	public class CameraCaptureSession : Java.Lang.Object
	{
		FrameClock repeating;
		internal CameraCaptureSession() { }

		public int SetRepeatingRequest(CaptureRequest request, CaptureCallback listener, Handler handler)
		{
			StopRepeating();
			var h = handler ?? new Handler(Looper.MainLooper);
			repeating = new FrameClock(15, n =>
			{
				Deliver(request, n);
				h.Post(() => listener?.OnCaptureCompleted(this, request, new TotalCaptureResult()));
			});
			return 1;
		}

		public int Capture(CaptureRequest request, CaptureCallback listener, Handler handler)
		{
			var h = handler ?? new Handler(Looper.MainLooper);
			h.Post(() =>
			{
				Deliver(request, 0);
				listener?.OnCaptureCompleted(this, request, new TotalCaptureResult());
			});
			return 1;
		}

		static void Deliver(CaptureRequest request, int n)
		{
			foreach (var s in request.Targets)
				s.Consumer?.Invoke(n);
		}

		public void StopRepeating() { repeating?.Stop(); repeating = null; }
		public void Close() => StopRepeating();

		public abstract class StateCallback : Java.Lang.Object
		{
			public abstract void OnConfigured(CameraCaptureSession session);
			public abstract void OnConfigureFailed(CameraCaptureSession session);
		}

		public abstract class CaptureCallback : Java.Lang.Object
		{
			public virtual void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult) { }
			public virtual void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result) { }
		}
	}
}

namespace Android.Hardware.Camera2.Params
{
	public sealed class StreamConfigurationMap : Java.Lang.Object
	{
		static Android.Util.Size[] Sizes => new[] { new Android.Util.Size(1280, 720), new Android.Util.Size(640, 480), new Android.Util.Size(320, 240) };
		public Android.Util.Size[] GetOutputSizes(int format) => Sizes;
		public Android.Util.Size[] GetOutputSizes(Java.Lang.Class klass) => Sizes;
	}
}

namespace Android.Hardware.Display
{
	[Flags]
	public enum VirtualDisplayFlags { AutoMirror = 16 }

	// A virtual display mirrors the screen into its surface: test-pattern RGBA frames, five a second.
	public sealed class VirtualDisplay : Java.Lang.Object
	{
		readonly FrameClock clock;
		internal VirtualDisplay(Surface surface) { clock = new FrameClock(5, n => surface?.Consumer?.Invoke(n)); }
		public void Release() => clock.Stop();
	}
}

namespace Android.Hardware.Usb
{
	public class UsbDevice : Java.Lang.Object
	{
		public UsbDevice(string deviceName, string productName) { DeviceName = deviceName; ProductName = productName; }
		public string DeviceName { get; }
		public string ProductName { get; }
	}

	public class UsbDeviceConnection : Java.Lang.Object { }
}
