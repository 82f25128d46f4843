// Stand-in for the Android host: Bluetooth, location, speech, telephony, and the namespaces MiroBex.Droid names only in its usings.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Bluetooth
{
	public enum ProfileType { Headset = 1 }
	public enum ProfileState { Disconnected = 0, Connected = 2 }

	public class BluetoothDevice : Java.Lang.Object
	{
		public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
		public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
	}

	// The device's Bluetooth radio: on, with no headset connected.
	public class BluetoothAdapter : Java.Lang.Object
	{
		public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();
		public bool IsEnabled => true;
		public ProfileState GetProfileConnectionState(ProfileType profile) => ProfileState.Disconnected;
	}
}

namespace Android.Locations
{
	public enum Accuracy { Fine = 1 }
	public enum Availability { }

	public class Criteria : Java.Lang.Object
	{
		public Accuracy Accuracy { get; set; }
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider) { }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public interface ILocationListener : IJavaObject
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Bundle extras);
	}

	// The device's GPS: a single-update request waits (a listener's newer request replaces its older one) for the next fix, which Fix gives.
	public class LocationManager : Java.Lang.Object
	{
		static readonly Dictionary<ILocationListener, Looper> waiting = new Dictionary<ILocationListener, Looper>();

		public string GetBestProvider(Criteria criteria, bool enabledOnly) => "gps";

		public void RequestSingleUpdate(string provider, ILocationListener listener, Looper looper)
		{
			lock (waiting)
				waiting[listener] = looper ?? Looper.MyLooper() ?? Looper.MainLooper;
		}

		// A position fix: each waiting listener gets it on its looper; returns how many did.
		public static int Fix(double latitude, double longitude)
		{
			lock (waiting)
			{
				foreach (var w in waiting)
					new Handler(w.Value).Post(() => w.Key.OnLocationChanged(new Location("gps") { Latitude = latitude, Longitude = longitude }));
				int count = waiting.Count;
				waiting.Clear();
				return count;
			}
		}
	}
}

namespace Android.Speech
{
	public static class RecognizerIntent
	{
		public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
		public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
		public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
		public const string ExtraPartialResults = "android.speech.extra.PARTIAL_RESULTS";
		public const string ExtraPrompt = "android.speech.extra.PROMPT";
		public const string ExtraResults = "android.speech.extra.RESULTS";
		public const string ExtraSpeechInputCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_COMPLETE_SILENCE_LENGTH_MILLIS";
		public const string ExtraSpeechInputPossiblyCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_POSSIBLY_COMPLETE_SILENCE_LENGTH_MILLIS";
	}

	// Recognition is the person typing what they say into the Screen's prompt.
	public static class SpeechRecognizer
	{
		public static bool IsRecognitionAvailable(Context context) => true;
	}
}

namespace Android.Telephony
{
	public enum CallState { Offhook = 2 }
	[Flags]
	public enum PhoneStateListenerFlags { CallState = 32 }

	public abstract class PhoneStateListener : Java.Lang.Object
	{
		public virtual void OnCallStateChanged(CallState state, string incomingNumber) { }
	}

	public abstract class TelephonyCallback : Java.Lang.Object
	{
		public interface ICallStateListener : IJavaObject
		{
			void OnCallStateChanged(int state);
		}
	}

	// The phone line: no call comes in.
	public class TelephonyManager : Java.Lang.Object
	{
		public const string ExtraState = "state";
		public const string ExtraStateIdle = "IDLE";
		public const string ExtraStateRinging = "RINGING";
		public void Listen(PhoneStateListener listener, PhoneStateListenerFlags events) { }
		public void RegisterTelephonyCallback(Java.Util.Concurrent.IExecutor executor, TelephonyCallback callback) { }
	}
}

namespace Android.Telephony.Gsm { internal static class Namespace { } }
namespace Android.Webkit { internal static class Namespace { } }
namespace Android.Graphics.Drawables { internal static class Namespace { } }
namespace Android.Systems { internal static class Namespace { } }
namespace Android.OS.Storage { internal static class Namespace { } }
namespace Android.Nfc { internal static class Namespace { } }
namespace Android.App.Usage { internal static class Namespace { } }
namespace Android.InputMethodServices { public class Keyboard : Java.Lang.Object { } }
