// Stand-in for the Android host's libraries: AndroidX, Firebase, Play services, ZXing.Net.Mobile, NControl's renderer, the USB camera's Java classes, and the Java side of the glasses service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Interop;
using Xamarin.Forms.Platform.Android;

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
	}

	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context, string channelId) { }
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Builder SetChannelId(string channelId) => this;
			public Builder SetColor(int argb) => this;
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetDefaults(int defaults) => this;
			public Builder SetOngoing(bool ongoing) => this;
			public Builder SetPriority(int pri) => this;
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetVisibility(int visibility) => this;
			public Notification Build() => n;
		}
	}

	// Notifications show on the Screen; Posted holds those not yet cancelled (a person taps one there).
	public class NotificationManagerCompat : Java.Lang.Object
	{
		static readonly NotificationManagerCompat instance = new NotificationManagerCompat();
		public static readonly Dictionary<int, Notification> Posted = new Dictionary<int, Notification>();
		public static NotificationManagerCompat From(Context context) => instance;

		public void Notify(int id, Notification notification)
		{
			lock (Posted)
				Posted[id] = notification;
			Screen.Print("notification " + notification);
		}

		public void Cancel(int id) { lock (Posted) Posted.Remove(id); }
		public void CreateNotificationChannel(NotificationChannel channel) => new NotificationManager().CreateNotificationChannel(channel);
		public void DeleteNotificationChannel(string channelId) { lock (NotificationManager.Channels) NotificationManager.Channels.Remove(channelId); }
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
		public static Java.Util.Concurrent.IExecutor GetMainExecutor(Context context) => new MainExecutor();

		sealed class MainExecutor : Java.Lang.Object, Java.Util.Concurrent.IExecutor { }
	}

	public class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.Parse("content://" + authority + "/files" + file.AbsolutePath);
	}
}

namespace Firebase.Iid
{
	// The device's own push token: made on first use and kept in the app's data folder.
	public class FirebaseInstanceId : Java.Lang.Object
	{
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

		public string Token
		{
			get
			{
				string file = System.IO.Path.Combine(Android.App.Application.DataDirectory, "firebase-token");
				lock (this)
					if (!System.IO.File.Exists(file))
					{
						System.IO.Directory.CreateDirectory(Android.App.Application.DataDirectory);
						System.IO.File.WriteAllText(file, "fcm-" + Guid.NewGuid().ToString("N"));
					}
				return System.IO.File.ReadAllText(file);
			}
		}
	}
}

namespace Firebase.Messaging
{
	public class RemoteMessage : Java.Lang.Object
	{
		public RemoteMessage(IDictionary<string, string> data) { Data = data; }
		public IDictionary<string, string> Data { get; }
	}

	public abstract class FirebaseMessagingService : Service
	{
		public override IBinder OnBind(Intent intent) => null;
		public virtual void OnMessageReceived(RemoteMessage message) { }
		public virtual void OnNewToken(string token) { }
	}
}

namespace Android.Gms.Common
{
	public static class ConnectionResult
	{
		public const int Success = 0;
	}

	// The stand-in device has Play services.
	public class GoogleApiAvailability : Java.Lang.Object
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
		public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
		public bool IsUserResolvableError(int errorCode) => errorCode != ConnectionResult.Success;
		public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
	}
}

namespace Android.Gms.Vision
{
	public class Frame : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Frame frame = new Frame();
			public Builder SetImageData(Java.Nio.ByteBuffer data, int width, int height, int format) => this;
			public Builder SetRotation(int rotation) => this;
			public Frame Build() => frame;
		}
	}
}

namespace Android.Gms.Vision.Faces
{
	public enum FaceDetectionMode { Fast = 0 }
	public enum LandmarkDetectionType { None = 0 }

	public class Face : Java.Lang.Object
	{
		public PointF Position { get; } = new PointF();
		public float Width { get; }
		public float Height { get; }
	}

	// Finds no faces: the stand-in has no face detection.
	public class FaceDetector : Java.Lang.Object
	{
		public bool IsOperational => true;
		public Android.Util.SparseArray Detect(Android.Gms.Vision.Frame frame) => new Android.Util.SparseArray();

		public class Builder : Java.Lang.Object
		{
			public Builder(Context context) { }
			public Builder SetTrackingEnabled(bool tracking) => this;
			public Builder SetLandmarkType(LandmarkDetectionType landmarkType) => this;
			public Builder SetMode(FaceDetectionMode mode) => this;
			public FaceDetector Build() => new FaceDetector();
		}
	}
}

namespace Google.Android.Vision.Barcodes { internal static class Namespace { } }

namespace ZXing.Mobile
{
	public class MobileBarcodeScanningOptions { }

	// The scanner is the person typing the code's text into the Screen's prompt.
	public class MobileBarcodeScanner
	{
		ScreenDialog shown;
		public static void Initialize(Application app) { }

		public Task<ZXing.Result> Scan(MobileBarcodeScanningOptions options)
		{
			var done = new TaskCompletionSource<ZXing.Result>();
			shown = Screen.Ask("scanner", "Scan a code", "Type the text of the code in front of the camera", new[] { "Cancel" },
				text => done.TrySetResult(text == null || text == "Cancel" ? null : new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE)));
			return done.Task;
		}

		public void Cancel()
		{
			if (shown != null)
				Screen.Dismiss(shown);
		}
	}
}

namespace ZXing.Net.Mobile.Forms.Android
{
	public static class Platform
	{
		public static void Init() { }
	}
}

namespace NControl.Droid
{
	public static class NControlViewRenderer
	{
		public static void Init() { }
	}
}

namespace UVCCameraCommon { internal static class Namespace { } }
namespace Com.Brisaren.Usb.Encoder { internal static class Namespace { } }

namespace Com.Brisaren.Usb
{
	using Android.Hardware.Usb;

	public sealed class Size : Java.Lang.Object
	{
		public Size(int width, int height) { Width = width; Height = height; }
		public int Width { get; }
		public int Height { get; }
	}

	// Watches USB devices. Attach and Detach are the cable: the program that plays Android plugs a camera in or out with them.
	public class USBMonitor : Java.Lang.Object
	{
		static readonly List<UsbDevice> attached = new List<UsbDevice>();
		static readonly List<USBMonitor> registered = new List<USBMonitor>();
		readonly IOnDeviceConnectListener listener;

		public USBMonitor(Context context, IOnDeviceConnectListener listener) { this.listener = listener; }

		public interface IOnDeviceConnectListener : IJavaObject
		{
			void OnAttach(UsbDevice device);
			void OnDetach(UsbDevice device);
			void OnConnect(UsbDevice device, UsbControlBlock ctrlBlock, bool createNew);
			void OnDisconnect(UsbDevice device, UsbControlBlock ctrlBlock);
			void OnCancel(UsbDevice device);
		}

		public sealed class UsbControlBlock : Java.Lang.Object
		{
			internal UsbControlBlock(UsbDevice device) { Device = device; }
			public UsbDevice Device { get; }
		}

		public static void Attach(UsbDevice device)
		{
			lock (attached)
				attached.Add(device);
			Each(m => m.listener.OnAttach(device));
		}

		public static void Detach(UsbDevice device)
		{
			lock (attached)
				attached.Remove(device);
			Each(m => m.listener.OnDetach(device));
		}

		static void Each(Action<USBMonitor> a)
		{
			USBMonitor[] monitors;
			lock (registered)
				monitors = registered.ToArray();
			foreach (var m in monitors)
				new Handler(Looper.MainLooper).Post(() => a(m));
		}

		public void Register()
		{
			lock (registered)
				registered.Add(this);
			UsbDevice[] now;
			lock (attached)
				now = attached.ToArray();
			foreach (var d in now)
				new Handler(Looper.MainLooper).Post(() => listener.OnAttach(d));
		}

		public void Unregister() { lock (registered) registered.Remove(this); }

		// Android asks the person whether the app may use the device.
		public bool RequestPermission(UsbDevice device)
		{
			Screen.Ask("permission", "USB", "Allow the app to access " + device.ProductName + "?", new[] { "OK", "Cancel" }, b =>
			{
				if (b == "OK")
					listener.OnConnect(device, new UsbControlBlock(device), true);
				else
					listener.OnCancel(device);
			});
			return false;
		}
	}

	// A UVC camera: once opened and previewing it gives NV21 test-pattern frames of the preview size to its frame callback (an IFrameCallback), fifteen a second.
	public class UVCCamera : Java.Lang.Object
	{
		Android.Hardware.FrameClock clock;
		IJavaObject callback;
		USBMonitor.UsbControlBlock block;
		int width = 640, height = 480;

		public IList<Size> SupportedSizeList => new List<Size> { new Size(640, 480), new Size(1280, 720), new Size(320, 240) };
		public int Rotation { get; private set; }
		public int Zoom { get; set; }

		public void Open(USBMonitor.UsbControlBlock ctrlBlock) => block = ctrlBlock ?? throw new Java.Lang.RuntimeException("java.lang.NullPointerException: ctrlBlock");
		public void SetPreviewDisplay(ISurfaceHolder holder) { }
		public void SetPreviewRotate(int rotation) => Rotation = rotation % 360;
		public void SetPreviewSize(int width, int height, int mode) { this.width = width; this.height = height; }
		public void SetFrameCallback(IJavaObject callback, int pixelFormat) => this.callback = callback;

		public void StartPreview()
		{
			if (block == null)
				throw new Java.Lang.IllegalStateException("camera not opened");
			if (clock != null)
				return;
			var frame = Java.Nio.ByteBuffer.AllocateDirect(width * height * 3 / 2);
			int w = width, h = height;
			clock = new Android.Hardware.FrameClock(15, n =>
			{
				unsafe { Android.Hardware.TestPattern.Nv21(new Span<byte>((void*)frame.GetDirectBufferAddress(), w * h * 3 / 2), w, h, n); }
				frame.Clear();
				JavaVM.CallJava(callback, "onFrame", frame);
			});
		}

		public void StopPreview() { clock?.Stop(); clock = null; }
		public void Close() { StopPreview(); block = null; }
		public void Destroy() => Close();
	}
}

namespace Android.Hardware
{
	using Java.Interop;

	// The Java side of the glasses' service library: the service binds through its binder; images written to the glasses show on the Screen;
	// the glasses are connected as soon as a listener is set.
	public static unsafe class Glasses
	{
		const string Service = "it/bellelio/visionar/visionarservice/VisionARService";

		internal static void Define()
		{
			JavaVM.Define(Service, "onBind", (self, args) =>
			{
				var binder = JavaVM.New(Service + "$VARBinder");
				JavaVM.Get(binder).Fields["service"] = JavaVM.HandleOf(self);
				return binder;
			});
			JavaVM.Define(Service + "$VARBinder", "getService", (self, args) => self.Fields["service"]);
			JavaVM.Define(Service, "setVisionARListener", (self, args) =>
			{
				self.Fields["listener"] = JavaVM.PeerOf(args[0].l);
				if (args[0].l != IntPtr.Zero)
					new Handler(Looper.MainLooper).Post(() => JavaVM.CallJava(args0(self, "listener"), "onConnect"));
				return null;
			});
			JavaVM.Define(Service, "StartTouchpad", (self, args) => null);
			JavaVM.Define(Service, "writeImg", (self, args) =>
			{
				var bmp = JavaVM.PeerOf(args[0].l) as Bitmap;
				Screen.Print("glasses show an image " + bmp?.Width + "x" + bmp?.Height);
				return JavaVM.StaticField(Service + "$writeStatus", "SUCCESS.L" + Service + "$writeStatus;");
			});
		}

		static object args0(JavaObject self, string field) => self.Fields.TryGetValue(field, out var v) ? v : null;
	}
}
