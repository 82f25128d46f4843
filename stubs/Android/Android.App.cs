// Stand-in for the Android host: Android.App, Android.Content and Android.Content.PM (context, activity lifecycle, services, intents, permissions, dialogs, notifications).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string Bluetooth = "android.permission.BLUETOOTH";
			public const string CallPhone = "android.permission.CALL_PHONE";
			public const string Camera = "android.permission.CAMERA";
			public const string Flashlight = "android.permission.FLASHLIGHT";
			public const string Internet = "android.permission.INTERNET";
			public const string ModifyAudioSettings = "android.permission.MODIFY_AUDIO_SETTINGS";
			public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
			public const string RecordAudio = "android.permission.RECORD_AUDIO";
			public const string SendSms = "android.permission.SEND_SMS";
		}
	}
}

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string AudioService = "audio";
		public const string CameraService = "camera";
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string LocationService = "location";
		public const string MediaProjectionService = "media_projection";
		public const string NotificationService = "notification";
		public const string TelephonyService = "phone";
		public const string WindowService = "window";

		static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();
		static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Owner)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
		static readonly Dictionary<Type, Android.App.Service> services = new Dictionary<Type, Android.App.Service>();
		static readonly Dictionary<IServiceConnection, Android.App.Service> bindings = new Dictionary<IServiceConnection, Android.App.Service>();

		public virtual Context ApplicationContext => Android.App.Application.Context;
		public virtual string PackageName => Android.App.Application.Package;
		public virtual PackageManager PackageManager => PackageManager.Instance;
		public virtual ContentResolver ContentResolver => ContentResolver.Instance;
		public virtual Java.IO.File FilesDir => Dir("files");
		public virtual Java.IO.File GetExternalFilesDir(string type) => Dir(Path.Combine("external", type ?? ""));
		public virtual void SetTheme(int resid) { }

		static Java.IO.File Dir(string sub)
		{
			var d = new Java.IO.File(Path.Combine(Android.App.Application.DataDirectory, sub));
			d.Mkdirs();
			return d;
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			lock (systemServices)
			{
				if (!systemServices.TryGetValue(name, out var s))
					systemServices[name] = s = name switch
					{
						AudioService => new Android.Media.AudioManager(),
						CameraService => new Android.Hardware.Camera2.CameraManager(),
						ClipboardService => new ClipboardManager(),
						ConnectivityService => new Android.Net.ConnectivityManager(),
						LocationService => new Android.Locations.LocationManager(),
						MediaProjectionService => new Android.Media.Projection.MediaProjectionManager(),
						NotificationService => new Android.App.NotificationManager(),
						TelephonyService => new Android.Telephony.TelephonyManager(),
						WindowService => new WindowManager(),
						_ => null,
					};
				return s;
			}
		}

		public virtual Permission CheckSelfPermission(string permission) => PackageManager.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;

		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (receivers)
				receivers.Add((receiver, filter, this));
			return null;
		}

		public virtual void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (receivers)
				receivers.RemoveAll(r => r.Receiver == receiver);
		}

		// Delivers the intent on the main thread to each receiver registered for its action.
		public virtual void SendBroadcast(Intent intent)
		{
			List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Owner)> targets;
			lock (receivers)
				targets = receivers.Where(r => r.Filter.Actions.Contains(intent.Action)).ToList();
			foreach (var t in targets)
				new Handler(Looper.MainLooper).Post(() => t.Receiver.OnReceive(t.Owner, intent));
		}

		// Another app's activity shows what it would open; an intent for one of this app's activities reaches it as a new intent.
		public virtual void StartActivity(Intent intent)
		{
			if (intent.Component != null && Android.App.Activity.Running.FirstOrDefault(a => a.GetType() == intent.Component) is Android.App.Activity a)
				new Handler(Looper.MainLooper).Post(() => a.DispatchNewIntent(intent));
			else
				Screen.Print("system opens " + intent);
		}

		public virtual ComponentName StartService(Intent service)
		{
			var s = Service(service);
			new Handler(Looper.MainLooper).Post(() => s.OnStartCommand(service, 0, 1));
			return new ComponentName(PackageName, service.Component.FullName);
		}

		public virtual ComponentName StartForegroundService(Intent service) => StartService(service);

		public virtual bool StopService(Intent name)
		{
			Android.App.Service s;
			lock (services)
				if (!services.Remove(name.Component, out s))
					return false;
			new Handler(Looper.MainLooper).Post(s.OnDestroy);
			return true;
		}

		public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			var s = Service(service);
			new Handler(Looper.MainLooper).Post(() =>
			{
				var binder = s.OnBind(service);
				lock (services)
					bindings[conn] = s;
				if (binder != null)
					conn.OnServiceConnected(new ComponentName(PackageName, service.Component.FullName), binder);
			});
			return true;
		}

		public virtual void UnbindService(IServiceConnection conn)
		{
			lock (services)
				bindings.Remove(conn);
		}

		// The running instance of a service of this app, created (and its OnCreate called) on first use.
		Android.App.Service Service(Intent intent)
		{
			if (intent.Component == null)
				throw new Java.Lang.IllegalStateException("Service Intent must be explicit: " + intent);
			lock (services)
			{
				if (services.TryGetValue(intent.Component, out var s))
					return s;
				services[intent.Component] = s = (Android.App.Service)Activator.CreateInstance(intent.Component, true);
				new Handler(Looper.MainLooper).Post(s.OnCreate);
				return s;
			}
		}
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { }
	}

	public sealed class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();
	}

	public interface IServiceConnection : IJavaObject
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public enum Bind { AutoCreate = 1 }

	[Flags]
	public enum ActivityFlags { ClearTop = 0x4000000, GrantReadUriPermission = 1, NewTask = 0x10000000, SingleTop = 0x20000000 }

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class IntentFilter : Java.Lang.Object
	{
		internal readonly List<string> Actions = new List<string>();
		public IntentFilter() { }
		public void AddAction(string action) => Actions.Add(action);
	}

	// An intent and its extras, kept as given.
	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";

		readonly Bundle extras = new Bundle();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = type; }

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string DataString => Data?.ToString();
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public Type Component { get; }
		public Bundle Extras => extras.Values.Count == 0 ? null : new Bundle(extras);

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent PutExtra(string name, string value) { extras.Values[name] = value; return this; }
		public Intent PutExtra(string name, string[] value) { extras.Values[name] = value; return this; }
		public Intent PutExtra(string name, int value) { extras.Values[name] = value; return this; }
		public Intent PutExtra(string name, bool value) { extras.Values[name] = value; return this; }
		public Intent PutExtra(string name, Java.Lang.Object value) { extras.Values[name] = value; return this; }
		public Intent PutStringArrayListExtra(string name, IList<string> value) { extras.Values[name] = value?.ToList(); return this; }
		public bool HasExtra(string name) => extras.Values.ContainsKey(name);
		public string GetStringExtra(string name) => extras.GetString(name);
		public int GetIntExtra(string name, int defaultValue) => extras.GetInt(name, defaultValue);
		public IList<string> GetStringArrayListExtra(string name) => extras.Values.TryGetValue(name, out var v) ? v as IList<string> : null;

		public override string ToString() => string.Join(" ", new[] { Action, Component?.Name, DataString, Type }.Where(s => s != null)
			.Concat(extras.Values.Select(p => p.Key + "=" + (p.Value is System.Collections.IEnumerable e && !(p.Value is string) ? string.Join(",", e.Cast<object>()) : p.Value))));
	}

	public interface IDialogInterface : IJavaObject { }

	public interface IDialogInterfaceOnCancelListener : IJavaObject
	{
		void OnCancel(IDialogInterface dialog);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { }
	}

	public class ClipData : Java.Lang.Object
	{
		ClipData(string label, string text) { Label = label; Text = text; }
		public string Label { get; }
		public string Text { get; }
		public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
	}

	public class ClipboardManager : Java.Lang.Object
	{
		public ClipData PrimaryClip { get; set; }
	}

	// The window manager's one display.
	internal sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}
}

namespace Android.Content.PM
{
	public enum Permission { Granted = 0, Denied = -1 }
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
	public enum LaunchMode { SingleInstance = 3 }
	public enum ScreenOrientation { Unspecified = -1, FullSensor = 10 }
	[Flags]
	public enum ForegroundService { TypeMediaProjection = 32 }

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName;
	}

	// The package manager of the stand-in device. Granted is the table of permissions this app holds, kept in the app's data folder
	// as Android keeps it; RequestPermissions asks the person on the Screen for each one missing, unless AnswerRequests says how
	// to answer (true grants, false denies).
	public class PackageManager : Java.Lang.Object
	{
		public const string FeatureTouchscreen = "android.hardware.touchscreen";
		internal static readonly PackageManager Instance = new PackageManager();
		static string GrantedFile => Path.Combine(Android.App.Application.DataDirectory, "granted-permissions");
		public static readonly HashSet<string> Granted = new HashSet<string>(File.Exists(GrantedFile) ? File.ReadAllLines(GrantedFile) : new string[0]) { Android.Manifest.Permission.Internet };
		public static bool? AnswerRequests;
		public static readonly HashSet<string> Features = new HashSet<string> { FeatureTouchscreen, "android.hardware.camera", "android.hardware.camera.flash", "android.hardware.microphone" };

		public PackageInfo GetPackageInfo(string packageName, int flags)
			=> new PackageInfo { VersionName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version?.ToString(3) ?? "1.0.0" };

		public bool HasSystemFeature(string name) => Features.Contains(name);

		internal static void Request(Android.App.Activity activity, string[] permissions, int requestCode)
		{
			var results = new Permission[permissions.Length];
			void Next(int i)
			{
				if (i == permissions.Length)
				{
					activity.OnRequestPermissionsResult(requestCode, permissions, results);
					return;
				}
				void Answer(bool grant)
				{
					lock (Granted)
						if (grant && Granted.Add(permissions[i]))
						{
							Directory.CreateDirectory(Android.App.Application.DataDirectory);
							File.WriteAllLines(GrantedFile, Granted);
						}
					results[i] = grant ? Permission.Granted : Permission.Denied;
					Next(i + 1);
				}
				bool held;
				lock (Granted)
					held = Granted.Contains(permissions[i]);
				if (held || AnswerRequests.HasValue)
					Answer(held || AnswerRequests.Value);
				else
					Screen.Ask("permission", activity.PackageName, "Allow the app to use " + permissions[i].Substring(permissions[i].LastIndexOf('.') + 1) + "?", new[] { "Allow", "Deny" }, b => Answer(b == "Allow"));
			}
			new Handler(Looper.MainLooper).Post(() => Next(0));
		}
	}
}

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1 }
	public enum StartCommandResult { Sticky = 1 }
	[Flags]
	public enum StartCommandFlags { }
	public enum NotificationImportance { Low = 2, Default = 3 }
	[Flags]
	public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }
	public enum Importance { Foreground = 100, Background = 400 }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public bool MainLauncher { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
		public ForegroundService ForegroundServiceType { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { }
		public string[] Categories { get; set; }
		public string DataHost { get; set; }
		public string DataPathPrefix { get; set; }
		public string DataScheme { get; set; }
	}

	// The app's process: its context, package name and data folder ($ANDROID_DATA, else a folder under the user's local data).
	public class Application : Context
	{
		static readonly Application context = new Application();
		public static Context Context => context;
		public static string Package { get; set; } = (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();
		public static string DataDirectory => Path.Combine(Environment.GetEnvironmentVariable("ANDROID_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "android-standin"), Package);
		public override Context ApplicationContext => this;
	}

	// Calls an activity's lifecycle methods, as Android does; the program that plays Android uses it.
	public class Instrumentation : Java.Lang.Object
	{
		public void CallActivityOnCreate(Activity activity, Bundle icicle) { Activity.Running.Add(activity); activity.OnCreate(icicle); }
		public void CallActivityOnStart(Activity activity) => activity.OnStart();
		public void CallActivityOnRestart(Activity activity) => activity.OnRestart();
		public void CallActivityOnResume(Activity activity) => activity.OnResume();
		public void CallActivityOnPause(Activity activity) => activity.OnPause();
		public void CallActivityOnStop(Activity activity) => activity.OnStop();
		public void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.DispatchNewIntent(intent);

		public void CallActivityOnDestroy(Activity activity)
		{
			activity.OnDestroy();
			activity.IsDestroyed = true;
			Activity.Running.Remove(activity);
		}
	}

	public class Activity : Context
	{
		internal static readonly List<Activity> Running = new List<Activity>();
		internal bool resumed, started;

		public Intent Intent { get; set; } = new Intent(Android.Content.Intent.ActionMain);
		public Application Application => (Application)Android.App.Application.Context;
		public Window Window { get; } = new Window();
		public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
		public ScreenOrientation RequestedOrientation { get; set; }
		public Android.Media.Stream VolumeControlStream { get; set; }
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed { get; internal set; }

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { started = true; }
		protected internal virtual void OnRestart() { }
		protected internal virtual void OnResume() { resumed = true; }
		protected internal virtual void OnPause() { resumed = false; }
		protected internal virtual void OnStop() { started = false; }
		protected internal virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
		// As Android's: the back key, once released, goes back.
		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			if (keyCode != Keycode.Back)
				return false;
			OnBackPressed();
			return true;
		}
		public virtual void OnBackPressed() => Finish();

		internal void DispatchNewIntent(Intent intent) => OnNewIntent(intent);
		internal void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

		public void RequestPermissions(string[] permissions, int requestCode) => PackageManager.Request(this, permissions, requestCode);

		// Another activity answers: the screen-capture consent and the speech recognizer ask the person on the Screen; anything else is cancelled.
		public void StartActivityForResult(Intent intent, int requestCode)
		{
			if (intent.Action == Android.Media.Projection.MediaProjectionManager.ActionCapture)
				Screen.Ask("dialog", "Start recording or casting", "The app will have access to all information on the screen.", new[] { "Start now", "Cancel" },
					b => DispatchActivityResult(requestCode, b == "Start now" ? Result.Ok : Result.Canceled, b == "Start now" ? intent : null));
			else if (intent.Action == Android.Speech.RecognizerIntent.ActionRecognizeSpeech)
				Screen.Ask("prompt", "Speak now", intent.GetStringExtra(Android.Speech.RecognizerIntent.ExtraPrompt), new[] { "OK", "Cancel" }, text =>
				{
					text = text == "Cancel" ? null : text == "OK" ? "" : text;
					var data = new Intent();
					data.PutStringArrayListExtra(Android.Speech.RecognizerIntent.ExtraResults, new List<string> { text ?? "" });
					DispatchActivityResult(requestCode, text == null ? Result.Canceled : Result.Ok, text == null ? null : data);
				});
			else
			{
				Screen.Print("system opens " + intent);
				new Handler(Looper.MainLooper).Post(() => DispatchActivityResult(requestCode, Result.Canceled, null));
			}
		}

		// Android then pauses, stops and destroys the activity; so does this, on the main thread.
		public void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			Screen.Print("activity finishes");
			new Handler(Looper.MainLooper).Post(() =>
			{
				var i = new Instrumentation();
				if (resumed)
					i.CallActivityOnPause(this);
				if (started)
					i.CallActivityOnStop(this);
				if (!IsDestroyed)
					i.CallActivityOnDestroy(this);
			});
		}

		public void FinishAffinity() => Finish();
	}

	[Register("android/app/Service", DoNotGenerateAcw = true)]
	public abstract class Service : Context
	{
		static readonly Java.Interop.JniPeerMembers members = new XAPeerMembers("android/app/Service", typeof(Service));
		protected Service() { }
		protected Service(IntPtr javaReference, JniHandleOwnership transfer) { }
		public override Java.Interop.JniPeerMembers JniPeerMembers => members;
		protected override IntPtr ThresholdClass => members.JniPeerType.PeerReference.Handle;
		protected override System.Type ThresholdType => typeof(Service);
		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnDestroy() { }
		public void StartForeground(int id, Notification notification) => Screen.Print("notification " + notification);
		public void StopForeground(bool removeNotification) { }
		public void StopSelf() => StopService(new Intent(this, GetType()));
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title, Text;
		public PendingIntent ContentIntent;
		public override string ToString() => Title + ": " + Text;
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
		public string Id { get; }
		public string Description { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		internal static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
		public void CreateNotificationChannel(NotificationChannel channel) { lock (Channels) Channels[channel.Id] = channel; }
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		Context context;
		Intent intent;
		PendingIntent() { }
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { context = context, intent = intent };
		public void Send() => context.StartActivity(intent);
	}

	public class ActivityManager : Java.Lang.Object
	{
		public class RunningAppProcessInfo : Java.Lang.Object
		{
			public Importance Importance;
		}

		public static void GetMyMemoryState(RunningAppProcessInfo outState)
			=> outState.Importance = Activity.Running.Any(a => a.started && !a.IsFinishing) ? Importance.Foreground : Importance.Background;
	}

	// A dialog shows on the Screen; a button answered there runs its click handler on the main thread.
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal string Title, Message;
		internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Click)> Buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();
		ScreenDialog shown;

		public void SetCancelable(bool flag) { }

		public void Show()
		{
			if (shown != null)
				return;
			shown = Screen.Ask("dialog", Title, Message, Buttons.Select(b => b.Text).ToArray(), text =>
			{
				shown = null;
				var b = Buttons.FirstOrDefault(x => x.Text == text);
				b.Click?.Invoke(this, new DialogClickEventArgs(b.Which));
			});
		}

		public void Dismiss()
		{
			if (shown != null)
				Screen.Dismiss(shown);
			shown = null;
		}
	}

	public class AlertDialog : Dialog
	{
		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog = new AlertDialog();
			public Builder(Context context) { }
			public Builder SetTitle(string title) { dialog.Title = title; return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, -1, handler);
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, -2, handler);
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(text, -3, handler);
			public AlertDialog Create() => dialog;

			Builder Add(string text, int which, EventHandler<DialogClickEventArgs> handler)
			{
				if (text != null)
					dialog.Buttons.Add((text, which, handler));
				return this;
			}
		}
	}
}
