// Stand-in for the Android host: Android.OS (the main looper and its message queue, handlers, build values), Android.Util, Android.Provider and Android.Net.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
	public static class SystemClock
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static long UptimeMillis() => clock.ElapsedMilliseconds;
	}

	// A thread's message loop. The program that plays Android calls Looper.PrepareMainLooper() and then Looper.Loop() on
	// its main thread; if it never does, the first use of MainLooper starts a thread that runs the main loop.
	// An exception thrown by a posted action ends Loop() with that exception, as it would end the app.
	public sealed class Looper : Java.Lang.Object
	{
		sealed class Entry { public long Due; public Action Run; }

		[ThreadStatic] static Looper current;
		static Looper main;
		static readonly object mainSync = new object();
		static readonly object startSync = new object();

		readonly object sync = new object();
		readonly List<Entry> queue = new List<Entry>();
		bool quit, quitSafely;

		Looper(Thread thread) { ManagedThread = thread; }

		public Thread ManagedThread { get; }
		public bool IsCurrentThread => Thread.CurrentThread == ManagedThread;

		public static Looper MyLooper() => current;

		public static Looper MainLooper
		{
			get
			{
				lock (startSync)
				{
					if (main == null)
					{
						var ready = new ManualResetEventSlim();
						new Thread(() => { PrepareMainLooper(); ready.Set(); Loop(); }) { IsBackground = true, Name = "main" }.Start();
						ready.Wait();
					}
					return main;
				}
			}
		}

		public static void Prepare()
		{
			if (current != null)
				throw new Java.Lang.RuntimeException("Only one Looper may be created per thread");
			current = new Looper(Thread.CurrentThread);
		}

		public static void PrepareMainLooper()
		{
			Prepare();
			lock (mainSync)
			{
				if (main != null)
					throw new Java.Lang.IllegalStateException("The main Looper has already been prepared.");
				main = current;
			}
		}

		public static void Loop()
		{
			var me = current ?? throw new Java.Lang.RuntimeException("No Looper; Looper.prepare() wasn't called on this thread.");
			SynchronizationContext.SetSynchronizationContext(new LooperContext(me));
			me.Run();
		}

		public void Quit() { lock (sync) { quit = true; Monitor.PulseAll(sync); } }
		public void QuitSafely() { lock (sync) { quitSafely = true; Monitor.PulseAll(sync); } }

		void Run()
		{
			while (true)
			{
				Entry next;
				lock (sync)
				{
					while (true)
					{
						if (quit || (quitSafely && (queue.Count == 0 || queue[0].Due > SystemClock.UptimeMillis())))
						{
							quit = quitSafely = false;
							return;
						}
						long wait = queue.Count == 0 ? Timeout.Infinite : queue[0].Due - SystemClock.UptimeMillis();
						if (wait <= 0 && queue.Count > 0)
							break;
						Monitor.Wait(sync, wait > int.MaxValue ? int.MaxValue : (int)wait);
					}
					next = queue[0];
					queue.RemoveAt(0);
				}
				next.Run();
			}
		}

		internal bool Enqueue(Action run, long due)
		{
			lock (sync)
			{
				if (quit || quitSafely)
					return false;
				var e = new Entry { Due = due, Run = run };
				int i = queue.FindIndex(q => q.Due > due);
				queue.Insert(i < 0 ? queue.Count : i, e);
				Monitor.PulseAll(sync);
				return true;
			}
		}

		sealed class LooperContext : SynchronizationContext
		{
			readonly Looper looper;
			public LooperContext(Looper looper) { this.looper = looper; }
			public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state), SystemClock.UptimeMillis());

			public override void Send(SendOrPostCallback d, object state)
			{
				if (looper.IsCurrentThread)
				{
					d(state);
					return;
				}
				using (var done = new ManualResetEventSlim())
				{
					looper.Enqueue(() => { try { d(state); } finally { done.Set(); } }, SystemClock.UptimeMillis());
					done.Wait();
				}
			}

			public override SynchronizationContext CreateCopy() => this;
		}
	}

	[Register("android/os/Handler", DoNotGenerateAcw = true)]
	public class Handler : Java.Lang.Object
	{
		static readonly Java.Interop.JniPeerMembers members = new XAPeerMembers("android/os/Handler", typeof(Handler));

		public interface ICallback : IJavaObject { }

		public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
		public Handler(Looper looper) { Looper = looper; }
		protected Handler(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Looper = Looper.MainLooper; }

		public Looper Looper { get; }
		public override Java.Interop.JniPeerMembers JniPeerMembers => members;
		protected override IntPtr ThresholdClass => members.JniPeerType.PeerReference.Handle;
		protected override System.Type ThresholdType => typeof(Handler);

		public bool Post(Action action) => Looper.Enqueue(action, SystemClock.UptimeMillis());
		public bool PostDelayed(Action action, long delayMillis) => Looper.Enqueue(action, SystemClock.UptimeMillis() + Math.Max(0, delayMillis));
	}

	public class HandlerThread : Java.Lang.Object
	{
		readonly Thread thread;
		readonly ManualResetEventSlim ready = new ManualResetEventSlim();
		Looper looper;

		public HandlerThread(string name)
		{
			thread = new Thread(() => { Looper.Prepare(); looper = Looper.MyLooper(); ready.Set(); Looper.Loop(); }) { IsBackground = true, Name = name };
		}

		public void Start() => thread.Start();
		public Looper Looper { get { ready.Wait(); return looper; } }
		public bool QuitSafely() { Looper.QuitSafely(); return true; }
		public void Join() => thread.Join();
	}

	public interface IBinder : IJavaObject { }

	[Register("android/os/Binder", DoNotGenerateAcw = true)]
	public class Binder : Java.Lang.Object, IBinder
	{
		static readonly Java.Interop.JniPeerMembers members = new XAPeerMembers("android/os/Binder", typeof(Binder));
		protected Binder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public override Java.Interop.JniPeerMembers JniPeerMembers => members;
		protected override IntPtr ThresholdClass => members.JniPeerType.PeerReference.Handle;
		protected override System.Type ThresholdType => typeof(Binder);
	}

	// Extras as Android keeps them: a map of names to values.
	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		public Bundle() { }
		public Bundle(Bundle b) { foreach (var p in b.Values) Values[p.Key] = p.Value; }
		public void PutInt(string key, int value) => Values[key] = value;
		public int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
	}

	public enum BuildVersionCodes { O = 26, Tiramisu = 33 }

	// The device the stand-in plays: an arm64 phone on Android 13, of the make and model MIROBEX_MANUFACTURER and MIROBEX_MODEL name.
	public static class Build
	{
		public static string Manufacturer => Environment.GetEnvironmentVariable("MIROBEX_MANUFACTURER") ?? "Standin";
		public static string Model => Environment.GetEnvironmentVariable("MIROBEX_MODEL") ?? "Standin Phone";
		public static string CpuAbi => "arm64-v8a";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
			public static string Release => "13";
		}
	}
}

namespace Android.Util
{
	public static class Log
	{
		public static int Debug(string tag, string msg) { System.Diagnostics.Debug.WriteLine(tag + ": " + msg); return 0; }
	}

	public enum ComplexUnitType { Px = 0 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels;
		public int HeightPixels;
		public int DensityDpi;
		public float Density;
	}

	public sealed class Size : Java.Lang.Object
	{
		public Size(int width, int height) { Width = width; Height = height; }
		public int Width { get; }
		public int Height { get; }
		public override bool Equals(object o) => o is Size s && s.Width == Width && s.Height == Height;
		public override int GetHashCode() => Width * 31 + Height;
		public override string ToString() => Width + "x" + Height;
	}

	public sealed class Range : Java.Lang.Object
	{
		public Range(Java.Lang.Object lower, Java.Lang.Object upper) { Lower = lower; Upper = upper; }
		public Java.Lang.Object Lower { get; }
		public Java.Lang.Object Upper { get; }
		public override string ToString() => "[" + Lower + ", " + Upper + "]";
	}

	public class SparseArray : Java.Lang.Object
	{
		readonly SortedDictionary<int, Java.Lang.Object> items = new SortedDictionary<int, Java.Lang.Object>();
		public int Size() => items.Count;
		public Java.Lang.Object ValueAt(int index) => items.Values.ElementAt(index);
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;
		Uri(string text) { this.text = text; }
		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
		public override string ToString() => text;
	}

	// The stand-in device is always on a network: this machine's, which the stand-in server shares.
	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected => true;
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Global
		{
			// Global settings of the stand-in device; none is set unless a program sets it here.
			public static readonly Dictionary<string, string> Values = new Dictionary<string, string>();
			public static string GetString(Android.Content.ContentResolver resolver, string name) => Values.TryGetValue(name, out var v) ? v : null;
		}

		public static class System
		{
			public static Android.Net.Uri DefaultNotificationUri => Android.Net.Uri.Parse("content://settings/system/notification_sound");
		}
	}
}
