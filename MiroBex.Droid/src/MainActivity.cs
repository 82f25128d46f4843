/*
 * Hosts the Android side of a Xamarin.Forms app. OnCreate sets up logging, loads a native library,
 * installs platform factories, builds the App and then connects Android services to it. Most of
 * the traffic runs over messaging-center subscriptions. The shared App posts named messages, such
 * as toasts, location requests, updates, screen sharing and VisionAR display requests, and this
 * activity answers with Android calls. It sends locations, speech results and key presses back the
 * same way. A set of VisionAR methods renders chat text, screenshots, task items, content images
 * or USB camera frames into small bitmaps and writes them through the bound service. A ten-second
 * chat timer and the VisionARDisplayActive flag decide which of these may draw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Speech;
using Android.Locations;
using Android.Telephony;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Hardware.Camera2;
using ZXing.Net.Mobile.Forms.Android;
using Com.Brisaren.Usb;
using Com.Brisaren.Usb.Encoder;

using IT.Bellelio.Visionar.Visionarservice;

using Java.Util;
using Java.Interop;
using static Com.Brisaren.Usb.USBMonitor;
using Debug = System.Diagnostics.Debug;
using AndroidX.Core.Content;
using AndroidX.Core.App;

using Firebase.Iid;

using Xamarin.Essentials;
using System.Timers;
using Vclient;
using System.Threading;
using Base;
using Content = Base.Content;

namespace MiroBex.Droid
{
	/// <summary>
	/// SingleInstance, together with handled orientation and screen-size changes, keeps one
	/// instance alive across rotation, so the one-time setup in OnCreate is not rerun. The second
	/// filter sends https links whose path starts with /attend to this activity. CheckIntent then
	/// stores them on the App, both at launch and through OnNewIntent.
	/// </summary>
	[Activity(
		Theme = "@style/splashscreen",
		ScreenOrientation = ScreenOrientation.FullSensor,
		MainLauncher = true,
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
		LaunchMode = LaunchMode.SingleInstance
	)]
	[IntentFilter(
		new[] { Intent.ActionMain },
		Categories = new[] { Intent.CategoryLauncher, "com.google.android.glass.category.DIRECTORY" })]
	[IntentFilter(  // handle only HTTPS format attend URLs
		new[] { Intent.ActionView },
		Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault },
		DataScheme = "https",
		DataHost = "www.rooms.example",
		DataPathPrefix = "/attend"
	)]
	public class MainActivity : FormsAppCompatActivity, ILocationListener
	{
		// Created in OnCreate after Forms is initialised; it stays null when the native library
		// fails to load.
		private App m_app;

		/* usb camera */
		public Com.Brisaren.Usb.USBMonitor m_usbMonitor;

		/* visionar vars */
		public int VisionARChatLines = 0;
		// Chat messages currently on the VisionAR display, joined by newlines. VisionARChatLines
		// adds two per message, and OnVisionARChatTimer resets both.
		public string VisionARChatText = "";
		// Cleared when the USB listener is stopped.
		public USBMonitor.UsbControlBlock m_UsbControlBlock;
		// Non-null exactly while the USB monitor is running; OnStopStartUSBCameraListener uses it
		// as its on/off switch.
		public USBMonitor.IOnDeviceConnectListener onDeviceConnectListener;
		// Non-null from a VisionAR start request until the next stop request. It is the toggle for
		// OnStopStartVisionARService, and the VisionAR writes in this class go through its
		// VARService.
		public VisionServiceConnection visionServiceConnection;
		// True while chat, a screenshot, a task item or content is on the glasses, and while true,
		// incoming USB camera frames are not drawn. It is cleared by OnClearVisionARDisplay and by
		// glasses connect or disconnect.
		public Boolean VisionARDisplayActive = false;
		// Latest USB frame waiting to be drawn; ShowUSBCameraPreviewOnVisionAR nulls it after one
		// write attempt.
		public Android.Graphics.Bitmap currentUSBImage;
		// Non-null while a chat message is shown, which lasts until ten seconds after the last
		// message. Screenshot, content, task and USB-frame requests return early while it exists.
		public System.Timers.Timer m_visionARChatTimer;
		public Intent visionServiceIntent;
		// Pixel rows to cut from the top of a screenshot. GetAllChildViews sets it from the
		// toolbar height and leaves it 0 when no toolbar is found.
		private int visionCrop = 0;
		// Visible FrameLayout found by GetAllChildViews; when present, it is drawn instead of the
		// whole window.
		private Android.Views.View visionContentView;

		/* background location listener */
		private LocationManager m_locationManager;

		/* telephone listeners */
		private TelephonyManager m_telephonyManager;
		// Only one of the two listeners is created, chosen by API level in
		// InitializeTelephonyManager.
		private TelephonyListenerOld m_telephonyListenerOld;
		private TelephonyListener m_telephonyListener;

		// Registered near the end of OnCreate, then unregistered and set to null in OnDestroy.
		private MyRoomPhoneStateReceiver m_phoneStateReceiver;
		private MyAudioOutputStateReceiver m_btStateReceiver;

		// Set in OnCreate before the native library is loaded, so it is available even when
		// OnCreate returns early.
		internal static MainActivity Instance { private set; get; }

		protected override void OnCreate(Bundle bundle)
		{
			// Replaces the splash theme named in the Activity attribute before the base class
			// builds the window.
			SetTheme(Resource.Style.MainTheme);
			base.OnCreate(bundle);

			Xamarin.Essentials.Platform.Init(this, bundle);
			ZXing.Net.Mobile.Forms.Android.Platform.Init();
			Instance = this;

			// Set the log file directory
			Java.IO.File extDir = (int)Build.VERSION.SdkInt >= 19 ? this.ApplicationContext.GetExternalFilesDir(null) : null;
			// On API 19 and later the app-specific external files directory is used. When that
			// returns null, or on older devices, internal FilesDir is used instead, so logs go to
			// that directory's Logs folder.
			if (extDir == null) { extDir = this.ApplicationContext.FilesDir; }
			Logger.SetLogDir(Path.Combine(extDir.AbsolutePath, "Logs"));
			AndroidDevice.setInternalStorageDir(this.ApplicationContext);

			/* load the Myroom native framework */
			try
			{
				// If the native library fails to load, OnCreate returns before Forms and the App
				// are set up. m_app then stays null, and OnDestroy skips m_app.onExit.
				Java.Lang.Runtime.GetRuntime().LoadLibrary("MyRoomNativeAndroid");
			}
			catch (System.Exception e)
			{
				Logger.DLog(e.ToString());
				Toast.MakeText(this, "Error opening native library", ToastLength.Long).Show();
				return;
			}

			// Push setup runs only when IsVRGanalytics is false. The token is read after a
			// 4-second delay on a background continuation that is not awaited, so App.PNSToken
			// stays unset for at least that long.
			if (!Util.IsVRGanalytics)
			{
				// Get the PN token for the device
				Task.Delay(4000).ContinueWith(_ => { App.PNSToken = FirebaseInstanceId.Instance.Token; Logger.DLog("PNSToken={0}", App.PNSToken); });

				// create the Android notification channel needed for Android O
				if (!IsPlayServicesAvailable())
				{
					// IsPlayServicesAvailable may already have called Finish() at this point;
					// OnCreate still completes the remaining setup.
					Logger.DLog("This device does not have Google Play Services and cannot receive push notifications.");
				}
				else
				{
					CreateNotificationChannel();
				}
			}

			// install the Android AES cipher
			Base.Cipher.CreateNewInstance = () => { return (Base.ICipher)new AesCipher(); };

			// install the Android BaseDevice
			Base.BaseDevice.CreateNewInstance = () => { return (Base.IDevice)new AndroidDevice(); };

			// Overrides the FullSensor orientation from the Activity attribute at runtime and
			// leaves the choice to the system.
			RequestedOrientation = ScreenOrientation.Unspecified;

			// The server type comes from the package-name suffix and is set before
			// ServerInfo.IPAddress is read and logged below.
			ServerInfo.setServerType(detectReleaseType());

			// Forms must be initialised before the ViewInitialized hook, the renderer Init and
			// LoadApplication below.
			Xamarin.Forms.Forms.Init(this, bundle);
			this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);

			// Copies each Forms view's StyleId into the native view's ContentDescription, the
			// Android accessibility label. A blank StyleId leaves the label untouched.
			Xamarin.Forms.Forms.ViewInitialized += (object sender, Xamarin.Forms.ViewInitializedEventArgs e) =>
			{
				if (!string.IsNullOrWhiteSpace(e.View.StyleId))
				{
					e.NativeView.ContentDescription = e.View.StyleId;
				}
			};

			Util.MyRoomVersion = getApkVersion();

			string ipAddress = ServerInfo.IPAddress;
			Logger.Log(LogSeverity.INFO, LogCategory.SYSTEM, "Management Server: {0}", ipAddress); 

			NControl.Droid.NControlViewRenderer.Init();

			// The App is constructed only after the cipher and device factories above are
			// installed.
			m_app = new App();
			LoadApplication(m_app);

			// The USB camera monitor is started only when the App reports an arm64-v8a
			// architecture. The call toggles, and onDeviceConnectListener is still null here, so
			// this call starts it.
			if (m_app.m_deviceArch.Contains("arm64-v8a"))
			{
				OnStopStartUSBCameraListener();
			}

			// The location manager is only fetched here; a fix is requested later, once per
			// LocationRequested message.
			InitializeLocationManager();
			InitializeTelephonyManager();
			DetermineTouchSupport();

			// Shows any text the App sends as a long toast.
			MessagingCenterX.Subscribe<App, string>(this, "Toast", (sender, arg) => {
				Toast.MakeText(this, arg, ToastLength.Long).Show();
			});

			MessagingCenterX.Subscribe<App>(this, "LocationRequested", (sender) =>
			{
				OnLocationRequested();
			});

			MessagingCenterX.Subscribe<App>(this, "UpdateVersion", (sender) =>
			{
				Logger.Log(LogSeverity.INFO, LogCategory.UPDATE, "MainActivity: start download of latest version");
				// Only the constructor is called; the reference is not kept.
				OTAUpdater t = new OTAUpdater(this);
			});

			MessagingCenterX.Subscribe<App, OTAUpdater.OTAMessage>(this, "OTAUpdate", (sender, msg) =>
			{
				// Re-sends the updater's message to the Forms MessagingCenter as an object array
				// holding its type and length.
				Xamarin.Forms.MessagingCenter.Send<App, Object[]>(Xamarin.Forms.Application.Current as App, "OTAUpdate", new object[] { msg.m_type, msg.m_length });
			});

			MessagingCenterX.Subscribe<App>(this, "CloseApplication", (sender) =>
			{
				// Set before FinishAffinity so that OnKeyDown and OnKeyUp pass keys straight to
				// the base class while the task closes. FinishAffinity finishes this activity and
				// those below it in the same task.
				m_isExitingApp = true;
				this.FinishAffinity();
			});

			/* visionar subscriptions */
			MessagingCenter.Subscribe<App>(this, "VisionARButtonClicked", (sender) =>
			{
				// Each click toggles the VisionAR service on or off.
				OnStopStartVisionARService();
			});

			MessagingCenter.Subscribe<App, string>(this, "VisionARChatLine", (sender, msg) =>
			{
				// Chat lines draw even while a chat window is open. They mark the display active,
				// so USB frames stop drawing.
				VisionARDisplayActive = true;
				ShowVisionARChat(msg);
			});

			MessagingCenter.Subscribe<App>(this, "VisionARScreenCapture", (sender) =>
			{
				// Image requests are dropped while a chat window is open, so a chat stays up for
				// its full ten seconds; the next two handlers follow the same rule.
				if (m_visionARChatTimer != null) { return; }
				VisionARDisplayActive = true;
				TakeScreenShotForVisionAR();
			});

			MessagingCenter.Subscribe<App>(this, "VisionARContentShot", (sender) =>
			{
				if (m_visionARChatTimer != null) { return; }
				VisionARDisplayActive = true;
				TakeContentShotForVisionAR();
			});

			MessagingCenter.Subscribe<App>(this, "VisionARTaskViewShot", (sender) =>
			{
				if (m_visionARChatTimer != null) { return; }
				VisionARDisplayActive = true;
				TakeTaskViewShotForVisionAR();
			});

			MessagingCenter.Subscribe<App>(this, "VisionARClearScreen", (sender) =>
			{
				// Clears the glasses and lets USB camera frames draw again.
				OnClearVisionARDisplay();
				VisionARDisplayActive = false;
			});

			MessagingCenter.Subscribe<App>(this, "USBCameraImageReady", (sender) =>
			{
				// A USB frame is drawn only when no chat is open and nothing else is marked
				// active. Otherwise the frame is left in currentUSBImage.
				if (m_visionARChatTimer != null)
				{
					return;
				}
				if (!VisionARDisplayActive)
				{
					ShowUSBCameraPreviewOnVisionAR();
				}
			});

			/* wearable actions */
			MessagingCenterX.Subscribe<App, Xamarin.Forms.View>(this, "ApplyContentDesc", (sender, view) =>
			{
				// Applies the StyleId label on demand; if the view has no renderer yet, nothing
				// happens.
				var renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(view);
				if (renderer != null) { renderer.View.ContentDescription = view.StyleId; }
			});

			MessagingCenterX.Subscribe<VoiceCommandMgr>(this, "VoiceCommand", (sender) =>
			{
				// Voice commands are replaced only on WearHF devices; elsewhere the message is
				// ignored.
				if (!WearHFMic.IsWearHFDevice())
				{
					return;
				}
				WearHFMic.VoiceCommands_Replace(sender.GetCommands());
			});

			MessagingCenterX.Subscribe<App, bool>(this, "SetActionButtonToNoiseCapture", (sender, e) =>
			{
				if (!WearHFMic.IsWearHFDevice()) { return; }
				Logger.DLog("Droid.MainActivity - set action button to noise capture? {0} ", e);
				WearHFMic.SetActionButtonToNoiseCapture(e);
			});

			// screen sharing
			MessagingCenterX.Subscribe<Vclient.RoomClient, bool>(this, "ShareScreen", (rmClient, isStart) =>
			{
				Logger.DLog("MainActivity - share screen - start? {0} ", isStart);
				if (isStart)
				{
					// The ScreenShare object is created once and reused for later starts. A stop
					// request drops it, so the next start builds a new one bound to the RoomClient
					// that sent the message.
					if (mScreenShare == null)
					{
						mScreenShare = new ScreenShare(this.ApplicationContext, this, rmClient);
					}
					mScreenShare.Start();
				}
				else
				{
					if (mScreenShare != null)
					{
						mScreenShare.Stop();
						mScreenShare = null;
					}
				}
			});

			// Only VRG builds add the phone and SMS permissions and expose speech recognition.
			// These permissions are added here and requested by RequestMissingPermission at the
			// end of OnCreate.
			if (Util.IsVRGanalytics)
			{
				// android permissions for Droid.ActionDailExt and Droid.ActionTextExt
				OSPermissions.AddPermission(OSPermission.P_CALL_PHONE, Android.Manifest.Permission.CallPhone);
				OSPermissions.AddPermission(OSPermission.P_SEND_SMS, Android.Manifest.Permission.SendSms);

				// create and set the speech recognizer
				bool hasSpeechRecognition = SpeechRecognizer.IsRecognitionAvailable(this);
				Logger.DLog("Droid.MainActivity - hasSpeechRecognition = {0} ", hasSpeechRecognition);
				Xamarin.Forms.Application.Current.Properties["HasSpeechRecognition"] = hasSpeechRecognition;

				MessagingCenterX.Subscribe<App, string>(this, "StartSpeechRecognition", (sender, arg) =>
				{
					StartSpeechRecognition(arg);
				});
			}

			// Handles the launching intent by copying an attend link or push-notification extras
			// onto m_app, which must exist by this point.
			CheckIntent(this.Intent);

			// start system phone state listener
			IntentFilter filter = new IntentFilter();
			// The phone-state and audio-output receivers are registered for the activity's
			// lifetime and unregistered in OnDestroy.
			filter.AddAction("android.intent.action.PHONE_STATE");
			m_phoneStateReceiver = new MyRoomPhoneStateReceiver();
			this.RegisterReceiver(m_phoneStateReceiver, filter);
			
			// start system bluetooth state listener
			IntentFilter filter2 = new IntentFilter();
			// The ACL connect and disconnect actions cover Bluetooth devices; HEADSET_PLUG covers
			// wired headsets.
			filter2.AddAction("android.bluetooth.device.action.ACL_CONNECTED");
			filter2.AddAction("android.bluetooth.device.action.ACL_DISCONNECTED");
			filter2.AddAction("android.intent.action.HEADSET_PLUG");
			m_btStateReceiver = new MyAudioOutputStateReceiver();
			this.RegisterReceiver(m_btStateReceiver, filter2);

			// Runs after the VRG-only permissions have been added, so they are part of this
			// request.
			OSPermissions.RequestMissingPermission();
		}

		// Writes the bitmap as PNG to a fixed path and overwrites any earlier file; the quality
		// value of 100 has no effect for PNG, which is lossless.
		void ExportBitmapAsPNG(Bitmap bitmap)
		{
			System.IO.FileStream fs = new System.IO.FileStream("/sdcard/Android/data/com.draroro.myroom.vrg2.debug/files/test.png", System.IO.FileMode.Create);
			bitmap.Compress(Bitmap.CompressFormat.Png, 100, fs);
			fs.Close();
		}

		/* ************************************************************************ */
		/* USB Camera                                                               */
		/* ************************************************************************ */
		public void OnStopStartUSBCameraListener()
		{
			// start
			if (onDeviceConnectListener == null)
			{
				// Start branch: creates the listener and the monitor and registers for USB device
				// events. App.m_isUSBListernerActive mirrors the running state.
				Logger.DLog("starting the USB Listener");
				Logger.Log(LogSeverity.INFO, LogCategory.SYSTEM, "Starting USB Monitor");
				onDeviceConnectListener = new UsbListener();
				m_usbMonitor = new Com.Brisaren.Usb.USBMonitor(this, onDeviceConnectListener);
				m_usbMonitor.Register();
				App.m_isUSBListernerActive = true;
			}
			// stop
			else
			{
				// Stop branch: tells the Forms side that the camera was disconnected only if one
				// was attached. It then unregisters the monitor, disposes the listener and clears
				// every reference, so the next call starts fresh.
				Logger.DLog("stopping the USB Listener");
				if (App.m_isUSBCameraAttached)
				{
					Xamarin.Forms.MessagingCenter.Send<App, string>(Xamarin.Forms.Application.Current as App, "USBCameraDisconnected", null);
				}
				App.m_isUSBCameraAttached = false;
				App.m_isUSBListernerActive = false;
				m_usbMonitor.Unregister();
				onDeviceConnectListener.Dispose();
				onDeviceConnectListener = null;
				m_usbMonitor = null;
				this.m_UsbControlBlock = null;
			}
		}

		/* ************************************************************************ */
		/* VisionAR service                                                                */
		/* ************************************************************************ */
		public void OnClearVisionARDisplay()
		{
			// Marks the display inactive first, so USB frames may draw again even if the write
			// below fails.
			VisionARDisplayActive = false;
			try
			{
				// 419 by 138 matches the VisionAR screen size used in DrawStringonBitmap. The
				// zero-filled int array sets every pixel to 0, which in ARGB_8888 is fully
				// transparent black.
				int w = 419;
				int h = 138;
				Android.Graphics.Bitmap.Config conf = Android.Graphics.Bitmap.Config.Argb8888; // see other conf types
				Android.Graphics.Bitmap cbitmap = Android.Graphics.Bitmap.CreateBitmap(w, h, conf);
				int[] irgbs = new int[w * h];
				cbitmap.SetPixels(irgbs, 0, w, 0, 0, w, h);
				// With no service connection yet, this dereference throws and ends in the catch,
				// which only logs.
				if (visionServiceConnection.VARService.WriteImg(cbitmap) == VisionARService.WriteStatus.Success)
				{
					Logger.DLog("VisionAR clear screen OK");
				}
				else
				{
					Logger.DLog("VisionAR clear screen failed!!");
				}
			}
			catch (Exception e)
			{
				Logger.DLog("exception trying to clear VisionAR display!");
			}
		}

		// Toggles on visionServiceConnection. Starting both starts and binds the service, and
		// App.m_isVisionARServiceActive becomes true later, in OnVisionServiceConnected. Stopping
		// clears the display while the service is still bound, then unbinds, stops the service and
		// resets the flag.
		public void OnStopStartVisionARService()
		{
			// start
			if (visionServiceConnection == null)
			{
				Logger.DLog("starting the VisionAR Service");
				visionServiceConnection = new VisionServiceConnection(this);
				visionServiceIntent = new Intent(this, typeof(VisionARService));
				StartService(visionServiceIntent);
				BindService(visionServiceIntent, visionServiceConnection, Bind.AutoCreate);
			}
			// stop
			else
			{
				Logger.DLog("stopping the VisionAR Service");
				OnClearVisionARDisplay();
				UnbindService(visionServiceConnection);
				StopService(visionServiceIntent);
				visionServiceConnection = null;
				visionServiceIntent = null;
				App.m_isVisionARServiceActive = false;
			}
		}

		// Breadth-first walk of the view tree from v, using views as a first-in, first-out queue.
		// It resets both results, then stores the latest visible, non-zero-height FrameLayout in
		// visionContentView and a visible Toolbar's height in visionCrop. It stops as soon as both
		// are set. Types are matched by substring of the managed type's full name.
		void GetAllChildViews(Android.Views.View v)
		{
			visionContentView = null;
			visionCrop = 0;
			//get all top views of window content
			List<Android.Views.View> allChildren = new List<Android.Views.View>();
			List<Android.Views.View> views = new List<Android.Views.View>();
			views.Add(v);

			while (views.Count > 0)
			{
				Android.Views.View currentView = views[0];
				views.RemoveAt(0);  // remove first element in views
				allChildren.Add(currentView);

				Android.Views.ViewGroup vg;
				int nChildren;
				try
				{
					// Casting a view that is not a ViewGroup throws, and the catch treats that as
					// having no children. A ViewGroup whose window is not visible is not descended
					// into.
					vg = (Android.Views.ViewGroup)currentView;
					nChildren = vg.ChildCount;
					if (vg.WindowVisibility != ViewStates.Visible)
					{
						continue; // faster to jump around hidden views
					}
				}
				catch (Exception e)
				{
					continue; // View currentView is not a View group
				}

				for (int i = 0; i < nChildren; i++)
				{
					Android.Views.View child = vg.GetChildAt(i);
					views.Add(child);

					// Children are queued even when hidden, but only visible ones with height are
					// matched. A later FrameLayout replaces an earlier one until a toolbar has
					// also been found.
					if (child.Height != 0 && child.Visibility == ViewStates.Visible)  // skip View.Invisible and View.Gone
					{
						if (child.GetType().FullName.ToString().Contains("Android.Widget.FrameLayout"))
						{
							visionContentView = child;
						}

						// gets the toolbar that we crop from the app screenshot
						if (child.GetType().FullName.ToString().Contains("AndroidX.AppCompat.Widget.Toolbar"))
						{
							visionCrop = child.Height;
						}
						if (visionContentView != null && visionCrop > 0)
						{
							return;
						}
					}
				}
			}
		}

		// Draws the found content view, or the whole decor view if none was found, into a bitmap
		// of the same size, then cuts visionCrop rows off the top. Example: a 1200-pixel-high view
		// with no toolbar gets a guessed crop of 0.12 × 1200 = 144, leaving 1056 rows.
		public void TakeScreenShotForVisionAR()
		{
			Logger.DLog("taking screen shot for VisionAR");
			Android.Views.View rootView = Window.DecorView.RootView;
			GetAllChildViews(rootView);
			if (visionContentView != null)
			{
				rootView = visionContentView;
			}
			Android.Graphics.Bitmap b = Android.Graphics.Bitmap.CreateBitmap(rootView.Width, rootView.Height, Android.Graphics.Bitmap.Config.Argb8888);
			Canvas c = new Canvas(b);
			rootView.Draw(c);
			if (visionCrop == 0)
			{
				visionCrop = (int)(0.12 * rootView.Height); // just in case guess
			}
			Android.Graphics.Bitmap b2 = Android.Graphics.Bitmap.CreateBitmap(b, 0, visionCrop, b.Width, b.Height-visionCrop);

			if (visionServiceConnection.VARService.WriteImg(b2) == VisionARService.WriteStatus.Success)
			{
				Logger.DLog("VisionAR Screenshot successful!!");
			}
			else
			{
				Logger.DLog("VisionAR Screenshot failed!!");
			}
		}

		// Runs on a thread-pool thread once the one-shot timer elapses. It clears the glasses and
		// resets the chat text and the count, and returns at once if the timer was already
		// cleared.
		private void OnVisionARChatTimer(object source, ElapsedEventArgs e)
		{
			if (m_visionARChatTimer == null) { return; }

			OnClearVisionARDisplay();

			Logger.DLog("setting chat timer to null");
			m_visionARChatTimer = null;
			VisionARChatText = "";
			VisionARChatLines = 0;
		}

		public void ShowVisionARChat(string msg)
		{
			try
			{
				// The first message starts a one-shot 10-second timer and each later message
				// restarts it, so the chat stays until ten seconds after the last message.
				if (m_visionARChatTimer == null)
				{
					Logger.DLog("setting chat timer");
					m_visionARChatTimer = new System.Timers.Timer(10000);  //10.0 seconds
					m_visionARChatTimer.Elapsed += OnVisionARChatTimer;
					m_visionARChatTimer.AutoReset = false;
					m_visionARChatTimer.Enabled = true;
				}
				else
				{
					m_visionARChatTimer.Stop();
					m_visionARChatTimer.Interval = 10000;
					m_visionARChatTimer.Start();
				}

				// 6 lines max
				if (VisionARChatText.Length == 0)
				{
					VisionARChatText += msg;
					VisionARChatLines = 2;
				}
				else
				{
					VisionARChatText = VisionARChatText + "\n" + msg;
					VisionARChatLines += 2;
				}

				// Past the limit, everything up to and including the second newline is dropped,
				// which removes the two oldest messages when they contain no newlines themselves.
				// Example: m1\nm2\nm3\nm4 becomes m3\nm4. The counter is not lowered here; only
				// OnVisionARChatTimer resets it.
				if (VisionARChatLines > 6)
				{
					int i = VisionARChatText.IndexOf("\n");
					int j = VisionARChatText.IndexOf("\n", i + 1);
					VisionARChatText = VisionARChatText.Substring(j + 1);
				}

				// With no source image, the text gets the full 419-pixel width.
				Android.Graphics.Bitmap cbitmap = DrawStringonBitmap(null, VisionARChatText, true);
				if (visionServiceConnection.VARService.WriteImg(cbitmap) == VisionARService.WriteStatus.Success)
				{
					Logger.DLog("VisionAR Chat Line successful!!");
				}
				else
				{
					Logger.DLog("VisionAR Chat line failed!!");
				}
			}
			catch (Exception e)
			{
				Logger.DLog("exception: cannot write chat on vision ar display", e.ToString());
			}
		}

		// Lays out _string as bold 17-pixel black text on a white 419 by 138 canvas. When src is
		// given, a scaled copy of it fills the space to the right of the text column. The column
		// width depends on allText, a [V] prefix and the length of the text.
		public Android.Graphics.Bitmap DrawStringonBitmap(Android.Graphics.Bitmap src, string _string, bool allText)
		{
			int STRING_WIDTH = 280;
			if (allText) { STRING_WIDTH = 419; }

			int w = 419;  // visionar screen width
			int h = 138;  // visionar screen height

			//crop text if "[V]" prefixed
			if (_string.StartsWith("[V]", StringComparison.CurrentCultureIgnoreCase))
			{
				// A [V] prefix is removed, and the column keeps its base width: 280, or 419 when
				// allText is set.
				_string = _string.Remove(0, 3);
			}
			else
			{
				// user might want to have text only or might want to have empty screen with no text
				if (_string.Length == 0) { STRING_WIDTH = 0; }
				// Without the prefix, text under 40 characters, including empty text, gets an
				// 80-pixel column; longer text keeps the base width.
				if (_string.Length < 40) { STRING_WIDTH = 80; }
			}

			Android.Graphics.Bitmap scaledSrc = null;
			Android.Graphics.Bitmap dest = null;
			if (src != null)
			{
				// Example: a 100-character description with allText false keeps a 280-pixel
				// column, so src is scaled to 139 by 138 and drawn at x = 280. A 30-character one
				// gets an 80-pixel column and a 339 by 138 image. Scaling ignores the aspect
				// ratio.
				scaledSrc = Android.Graphics.Bitmap.CreateScaledBitmap(src, w - STRING_WIDTH, h, false);
				dest = Android.Graphics.Bitmap.CreateBitmap(scaledSrc.Width + STRING_WIDTH, scaledSrc.Height,
						Android.Graphics.Bitmap.Config.Argb8888);
			}
			else
			{
				// With no image, the text spans the full width, whatever width was chosen above.
				STRING_WIDTH = w;
				dest = Android.Graphics.Bitmap.CreateBitmap(w, h, Android.Graphics.Bitmap.Config.Argb8888);
			}

			Canvas cs = new Canvas(dest);
			cs.DrawColor(Android.Graphics.Color.White);
			Android.Text.TextPaint paint = new Android.Text.TextPaint();
			paint.Color = Android.Graphics.Color.Black;
			paint.SetTypeface(Android.Graphics.Typeface.DefaultBold);
			paint.TextSize = 17;
			paint.AntiAlias = true;
			paint.SetShadowLayer(1.0f, 0f, 1.0f, Android.Graphics.Color.White);

			// Text wraps 10 pixels short of the column width, for example at 270 for a 280 column.
			// StaticLayout.Builder needs API 23 or later.
			int textW = STRING_WIDTH - 10;


			var builder = Android.Text.StaticLayout.Builder.Obtain(_string, 0, _string.Length, paint, textW);

			builder.SetAlignment(Android.Text.Layout.Alignment.AlignNormal)
					.SetIncludePad(false);

			var layout = builder.Build();

			// Text is drawn from the top-left corner; lines below row 138 fall outside the bitmap
			// and are clipped.
			layout.Draw(cs);

			if (scaledSrc != null)
			{
				cs.DrawBitmap(scaledSrc, STRING_WIDTH, 0, null);
			}

			return dest;
		}

		public void TakeTaskViewShotForVisionAR()
		{
			Logger.DLog("building task step bitmap for VisionAR");

			if (App.m_rawTaskViewSubItem == null || App.m_rawTaskViewSubItem.blob == null)
			{
				Logger.DLog("error for VisionAR--task view sub item is null");
				return;
			}
			// The sub-item blob is read in a fixed order: an Int32, then the brief, then the
			// description. These reads sit outside the try.
			ObjectMsg ci = new ObjectMsg(App.m_rawTaskViewSubItem.blob, App.m_rawTaskViewSubItem.size);
			int itemType = ci.ReadInt32();
			String brief = ci.ReadString();
			String desc = ci.ReadString();

			try
			{
				String description = brief + "\n" + desc;
				// When both parts are empty the text is empty, and DrawStringonBitmap gives it an
				// 80-pixel column.
				if (brief.Length == 0 && desc.Length == 0)
				{
					description = "";
				}

				Android.Graphics.Bitmap src = null;
				// An image is attached only when the sub-item's data has type IMAGE; otherwise the
				// text spans the whole display.
				if (App.m_rawTaskViewSubItemData != null && App.m_rawTaskViewSubItemData != null && App.m_rawTaskViewSubItemData.type == Content.CONTENT_TYPE.IMAGE)
				{
					src = BitmapFactory.DecodeByteArray(App.m_rawTaskViewSubItemData.blob, 0, App.m_rawTaskViewSubItemData.size);
				}

				Android.Graphics.Bitmap cbitmap = DrawStringonBitmap(src, description, false);

				if (visionServiceConnection.VARService.WriteImg(cbitmap) == VisionARService.WriteStatus.Success)
				{
					Logger.DLog("VisionAR Task Item successful!!");
				}
				else
				{
					Logger.DLog("VisionAR Task Item failed!!");
				}
			}
			catch (Exception e)
			{
				Logger.DLog("exception: cannot write task view vision ar image {0}", e.ToString());
			}
		}

		public void TakeContentShotForVisionAR()
		{
			Logger.DLog("taking content image bitmap for VisionAR");

			// Image and document content are both decoded with BitmapFactory and sent as decoded.
			// Any other case, including no data, clears the display instead.
			if (App.m_rawVisionARImageData != null &&
				(App.m_rawVisionARImageData.type == Content.CONTENT_TYPE.IMAGE || App.m_rawVisionARImageData.type == Content.CONTENT_TYPE.DOCUMENT))
			{
				try
				{
					Android.Graphics.Bitmap b = BitmapFactory.DecodeByteArray(App.m_rawVisionARImageData.blob, 0, App.m_rawVisionARImageData.size);

					if (visionServiceConnection.VARService.WriteImg(b) == VisionARService.WriteStatus.Success)
					{
						Logger.DLog("VisionAR Content Shot successful!!");
					}
					else
					{
						Logger.DLog("VisionAR Content Shot failed!!");
					}
				}
				catch (Exception e)
				{
					Logger.DLog("exception: cannot write vision ar image");
				}
			}
			else
			{
				Logger.DLog("Note: there is no image data for VisionAR so clearning screen instead");
				OnClearVisionARDisplay();
			}
		}

		public void ShowUSBCameraPreviewOnVisionAR()
		{
			// Nothing is drawn unless a frame has been stored since the last write.
			if (currentUSBImage == null) { return; }

			try
			{
				if (visionServiceConnection.VARService.WriteImg(currentUSBImage) != VisionARService.WriteStatus.Success)
				{
					Logger.DLog("VisionAR USB preview image failed!!");
				}
			}
			catch (Exception e)
			{
				Logger.DLog("exception: cannot write vision usb image");
			}
			// Cleared even after a failed write, so each frame is offered to the display once.
			currentUSBImage = null;
		}

		// Resets the active flag so USB frames can draw on the newly connected display, then tells
		// the Forms App that the glasses are attached.
		public void OnVisionARGlassesConnected()
		{
			Logger.DLog("VisionAR glasses connected");
			VisionARDisplayActive = false;
			Xamarin.Forms.MessagingCenter.Send<App>(Xamarin.Forms.Application.Current as App, "VisionARGlassesAttached");
		}

		public void OnVisionARGlassesDisconnected()
		{
			VisionARDisplayActive = false;
			Logger.DLog("VisionARS glasses disconnected");
		}

		// Only the service connection is confirmed here; glasses are reported separately through
		// OnVisionARGlassesConnected.
		public void OnVisionServiceConnected()
		{
			Logger.DLog("VisionARService started--this does NOT mean glasses detected!!");
			App.m_isVisionARServiceActive = true;
		}

		// With LaunchMode SingleInstance, a later attend link or notification reaches the running
		// activity here rather than through OnCreate.
		protected override void OnNewIntent(Intent intent)
		{
			CheckIntent(intent);
			base.OnNewIntent(intent);
		}

		// Tears down the receivers, the telephony and location wrappers, the WearHF button
		// mapping, screen sharing and then the messaging subscriptions. Only after that are
		// MessagingCenterX.verify, the App's onExit and verifyClean called.
		protected override void OnDestroy()
		{
			Logger.DLog("Activity destroyed.");

			// shutdown the bluetooth receiver
			if (m_btStateReceiver != null)
			{
				this.UnregisterReceiver(m_btStateReceiver);
				m_btStateReceiver = null;
			}

			// shutdown the system phone listener
			if (m_phoneStateReceiver != null)
			{
				this.UnregisterReceiver(m_phoneStateReceiver);
				m_phoneStateReceiver = null;
			}

			// unregister telephone listener
			if (m_telephonyManager != null)
			{
				// UnregisterFromRuntime detaches the managed wrapper from its Java object; the
				// listener references are cleared with it.
				m_telephonyManager.UnregisterFromRuntime();
				m_telephonyManager = null;
				m_telephonyListener = null;
				m_telephonyListenerOld = null;
			}

			// unregister location manager
			if (m_locationManager != null)
			{
				m_locationManager.UnregisterFromRuntime();
				m_locationManager = null;
			}

			// restore action button on noise capture
			if (WearHFMic.IsWearHFDevice())
			{
				WearHFMic.SetActionButtonToNoiseCapture(false);
			}

			// stop screen sharing
			if (mScreenShare != null && mScreenShare.IsSharingScreen)
			{
				Logger.DLog("MainActivity.OnDestroy - stop screen sharing.");
				mScreenShare.Stop();
				mScreenShare = null;
			}

			// unsubscribe from Messaging.Center
			MessagingCenterX.Unsubscribe<App, string>(this, "Toast");
			MessagingCenterX.Unsubscribe<App>(this, "LocationRequested");
			MessagingCenterX.Unsubscribe<App>(this, "UpdateVersion");
			MessagingCenterX.Unsubscribe<App, OTAUpdater.OTAMessage>(this, "OTAUpdate");
			MessagingCenterX.Unsubscribe<App>(this, "CloseApplication");

			MessagingCenterX.Unsubscribe<App>(this, "VisionARScreenCapture");
			MessagingCenterX.Unsubscribe<App, string>(this, "VisionARChatLine");
			MessagingCenterX.Unsubscribe<App>(this, "VisionARContentShot");
			MessagingCenterX.Unsubscribe<App>(this, "VisionARButtonClicked");
			MessagingCenterX.Unsubscribe<App>(this, "USBCameraImageReady");

			MessagingCenterX.Unsubscribe<App, Xamarin.Forms.View>(this, "ApplyContentDesc");
			MessagingCenterX.Unsubscribe<VoiceCommandMgr>(this, "VoiceCommand");
			// Matches the condition under which OnCreate subscribed to StartSpeechRecognition.
			if (Util.IsVRGanalytics)
			{
				MessagingCenterX.Unsubscribe<App, string>(this, "StartSpeechRecognition");
			}
			MessagingCenterX.Unsubscribe<App, bool>(this, "SetActionButtonToNoiseCapture");
			MessagingCenterX.Unsubscribe<Vclient.RoomClient, bool>(this, "ShareScreen");

			MessagingCenterX.verify((Page)null, this);
			m_app?.onExit();
			MessagingCenterX.verifyClean();


			base.OnDestroy();
		}

		protected override void OnPause()
		{
			App.IsAppInForeground = false;
			Logger.DLog("Activity paused");
			// Asks the Forms side to turn the camera off whenever the activity leaves the
			// foreground.
			Xamarin.Forms.MessagingCenter.Send<Xamarin.Forms.Application, bool>(Xamarin.Forms.Application.Current, "CameraTurnOnOrOff", false);
			base.OnPause();
		}

		protected override void OnResume()
		{
			App.IsAppInForeground = true;
			Logger.DLog("Activity resumed");
			base.OnResume();

			// resume audio output if it was on
			if (Audio.s_theAudio != null)
			{
				// Speaker output is resumed only when an audio object exists and reports its
				// output as on.
				if (Audio.s_theAudio.IsAudioOutputOn())
				{
					AudioSpeaker.ResumeAudioOutput();
				}
			}
		}

		// Maps the lowercased package-name suffix to a server type, and the first match wins.
		// Debug, alpha and alpha1 give ALPHA; beta gives BETA; beta2 gives BETA2; alpha2 gives
		// ALPHA2; poc gives POC; anything else gives SANDBOX. Example: a name ending in beta2 does
		// not end with beta, so it reaches the BETA2 branch.
		private ServerType detectReleaseType()
		{
			string packageName = this.ApplicationContext.PackageName.ToLower();
			Logger.DLog("packageName = {0} ", packageName);
			if (packageName.EndsWith("debug"))
			{
				return ServerType.ALPHA;
			}
			else if (packageName.EndsWith("beta"))
			{
				return ServerType.BETA;
			}
			else if (packageName.EndsWith("beta2"))
			{
				return ServerType.BETA2;
			}
			else if (packageName.EndsWith("alpha"))
			{
				return ServerType.ALPHA;
			}
			else if (packageName.EndsWith("alpha1"))
			{
				return ServerType.ALPHA;
			}
			else if (packageName.EndsWith("alpha2"))
			{
				return ServerType.ALPHA2;
			}
			else if (packageName.EndsWith("poc"))
			{
				return ServerType.POC;
			}
			return ServerType.SANDBOX;
		}

		private string getApkVersion()
		{
			var context = this.ApplicationContext;
			var pkgName = context.PackageName;
			// Reads VersionName from the installed package; flags 0 asks for no extra package
			// data.
			var versionName = context.PackageManager.GetPackageInfo(pkgName, 0).VersionName;
			return versionName;
		}

		private void InitializeLocationManager()
		{

			m_locationManager = null;
			m_locationManager = (LocationManager)GetSystemService(Context.LocationService);
		}

		// Requests one fix for fine accuracy from the best enabled provider. With no enabled
		// provider nothing is requested and no LocationChanged message follows. The null looper
		// delivers the callback on the calling thread's looper.
		private void OnLocationRequested()
		{
			Logger.DLog("MainActivity.OnLocationRequested()");
			if (m_locationManager != null)
			{
				Criteria criteriaForLocationService = new Criteria { Accuracy = Accuracy.Fine };
				string bestProvider = m_locationManager.GetBestProvider(criteriaForLocationService, true);
				if (bestProvider != null)
				{
					m_locationManager.RequestSingleUpdate(bestProvider, this, null);
				}
			}
		}

		public void OnLocationChanged(Location location)
		{
			if (location != null)
			{
				Logger.DLog("MainActivity.OnLocationChanged(): lat = {0}, long = {1}", location.Latitude, location.Longitude);
				// The latitude and longitude use invariant culture formatting, so the decimal
				// separator is always a period.
				String hereAndNow = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", location.Latitude, location.Longitude);
				// Sent as "lat,long", for example 12.5,-3.25.
				Xamarin.Forms.MessagingCenter.Send<App, String>(Xamarin.Forms.Application.Current as App, "LocationChanged", hereAndNow);
			}
		}

		// This and the next two ILocationListener callbacks only log.
		public void OnProviderDisabled(string provider)
		{
			Logger.DLog("MainActivity.OnProviderDisabled(): " + provider + ".");
		}

		public void OnProviderEnabled(string provider)
		{
			Logger.DLog("MainActivity.OnProviderEnabled(): " + provider + ".");
		}

		public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
		{
			Logger.DLog("MainActivity.OnStatusChanged(): " + provider + " - " + status.ToString() + ".");
		}

		// Below API 31, a PhoneStateListener is attached for call-state changes. On 31 and later,
		// a TelephonyCallback on the main executor is registered, but only if READ_PHONE_STATE is
		// already granted. That check happens once, from OnCreate, and without the grant
		// m_telephonyManager stays null.
		private void InitializeTelephonyManager()
		{
			if ((int)Build.VERSION.SdkInt < 31)   // Build.VERSION_CODES.S
			{
				Logger.DLog("initializing telephony sdk less than 31");
				m_telephonyManager = GetSystemService(Context.TelephonyService) as TelephonyManager;
				m_telephonyListenerOld = new TelephonyListenerOld();
				m_telephonyManager.Listen(m_telephonyListenerOld, PhoneStateListenerFlags.CallState);
			}
			else
			{
				Logger.DLog("initializing telephony sdk 31 or greater");
				if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadPhoneState) == (int)Permission.Granted)
				{
					m_telephonyManager = GetSystemService(Context.TelephonyService) as TelephonyManager;
					m_telephonyListener = new TelephonyListener();
					m_telephonyManager.RegisterTelephonyCallback(ContextCompat.GetMainExecutor(this), m_telephonyListener);
					Logger.DLog("registering for telephony callbacks");
				}
				else
				{
					Logger.DLog("phone read state permission not granted");
				}
			}
		}

		private void DetermineTouchSupport()
		{
			// Stored as HasTouchSupport in Application.Properties.
			bool hasTouch = this.PackageManager.HasSystemFeature(PackageManager.FeatureTouchscreen);
			Logger.DLog("MainActivity - hasTouch = {0}", hasTouch);
			Xamarin.Forms.Application.Current.Properties["HasTouchSupport"] = hasTouch;
		}

		// While the app is exiting, keys go straight to the base class. On WearHF devices, the
		// first press event of the action button (key code 500) turns noise capture off.
		// RepeatCount 0 and m_isNoiseCaptureActive keep a held key from sending repeated calls.
		// The key is passed on to the base class in every case.
		public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (m_isExitingApp)
			{
				Logger.DLog("MainActivity.OnKeyDown(): exiting app. don't handle the button event ");
				return base.OnKeyDown(keyCode, e);
			}
			if (WearHFMic.IsWearHFDevice() && ((int)keyCode == HMT_ACTION_BUTTON_KEY_CODE))
			{
				if (e.RepeatCount == 0 && Audio.s_theAudio != null && m_isNoiseCaptureActive)
				{
					m_isNoiseCaptureActive = false;
					Logger.DLog("Action button DOWN: m_isNoiseCaptureActive? {0} ", m_isNoiseCaptureActive);
					Audio.s_theAudio.SetNoiseCaptureActive(m_isNoiseCaptureActive);
				}
			}
			return base.OnKeyDown(keyCode, e);
		}

		// Releasing the action button turns noise capture on if the flag says it is off. D-pad up
		// through centre (the Keycode range DpadUp to DpadCenter), left Shift and Enter are sent
		// to the App as KeyPressed and consumed by returning true.
		public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (m_isExitingApp)
			{
				Logger.DLog("MainActivity.OnKeyUp(): exiting app. don't handle the button event ");
				return base.OnKeyUp(keyCode, e);
			}
			// WearHF action button on side of HMT
			if (WearHFMic.IsWearHFDevice() && ((int)keyCode == HMT_ACTION_BUTTON_KEY_CODE))
			{
				if (e.RepeatCount == 0 && Audio.s_theAudio != null && !m_isNoiseCaptureActive)
				{
					m_isNoiseCaptureActive = true;
					Logger.DLog("Action button UP: m_isNoiseCaptureActive? {0} ", m_isNoiseCaptureActive);
					Audio.s_theAudio.SetNoiseCaptureActive(m_isNoiseCaptureActive);
				}
				return base.OnKeyUp(keyCode, e);
			}
			// Tab key is forwarded unless shift is pressed; it is consumed either way.
			else if (keyCode == Keycode.Tab)
			{
				if (!e.IsShiftPressed)
				{
					MessagingCenter.Send<App, int>(Xamarin.Forms.Application.Current as App, "KeyPressed", (int)Keycode.Tab);
				}
				return true;
			}
			// Forward the media button keys taken over at the OS level to Rooms.
			else if ((keyCode >= Keycode.DpadUp && keyCode <= Keycode.DpadCenter) ||
					  keyCode == Keycode.ShiftLeft || keyCode == Keycode.Enter)
			{
				MessagingCenter.Send<App, int>(Xamarin.Forms.Application.Current as App, "KeyPressed", (int)keyCode);
				return true;
			}
			return base.OnKeyUp(keyCode, e);
		}

		// Each permission result goes to both Xamarin.Essentials and OSPermissions.
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			OSPermissions.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		// A data URL containing "attend" is stored as the attend link. Otherwise the push extras
		// objmsg, expiration and userid are read, and all three are stored only when objmsg is
		// present, so the stored expiration and userid may be null. Example: a plain launcher
		// intent has neither a data URL nor objmsg, so nothing is stored.
		private void CheckIntent(Intent intent)
		{
			String dataString = intent?.DataString;
			if (!string.IsNullOrWhiteSpace(dataString) && dataString.Contains("attend"))
			{
				Logger.DLog("Attend link found:Droid.MainActivity.CheckIntent: action[{0}], data[{1}] ", intent?.Action, dataString);
				m_app.m_attendLink = dataString;
			}
			else
			{
				String objMsgStr = intent.GetStringExtra("objmsg");
				String expiration = intent.GetStringExtra("expiration");
				String userId = intent.GetStringExtra("userid");
				if (objMsgStr != null)
				{
					Logger.DLog("Push notification found in intent");
					m_app.m_pushNoteObjMsg = objMsgStr;
					m_app.m_pushNoteExpiration = expiration;
					m_app.m_pushNoteUserId = userId;
				}
			}
		}

		// Returns true only on ConnectionResult.Success. A user-resolvable error is only logged.
		// Any other failure also calls Finish(), which closes the activity after the current
		// lifecycle call instead of stopping it.
		public bool IsPlayServicesAvailable()
		{
			int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			if (resultCode != ConnectionResult.Success)
			{
				if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
				{
					Logger.DLog(GoogleApiAvailability.Instance.GetErrorString(resultCode));
				}
				else
				{
					Logger.DLog("This device is not supported for Google Push Services");
					Finish();
				}
				return false;
			}
			else
			{
				Logger.DLog("Google Play Services is available.");
				return true;
			}
		}

		/// <summary>
		/// Create the Android NotificationChannel, as required for Android O and above.
		/// NOTE: We are creating a default channel because we don't have a backend infrastructure
		/// to manage notification channels. The channel name is "DRARORO MyRoom NotificationChannel"
		/// </summary>
		void CreateNotificationChannel()
		{
			// Notification channels exist from API 26. The same string serves as the channel id
			// and the visible name, with default importance.
			if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
			{
				string channelName = "DRARORO MyRoom NotificationChannel";
				string channelDesc = string.Empty;
				var channel = new Android.App.NotificationChannel(channelName, channelName, NotificationImportance.Default)
				{
					Description = channelDesc
				};

				var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
				notificationManager.CreateNotificationChannel(channel);
				Logger.DLog("created Android notification channel");
			}
		}

		#region Google SpeechRecognizer - AreYaSure

		// Request code shared with OnActivityResult to recognise the speech result.
		readonly int REQ_CODE_SPEECH_INPUT = 100;
		// Launches the system speech UI for one free-form result in the default locale, showing
		// promptText. The silence extras end input after about 1 to 1.5 seconds of quiet, and the
		// result arrives in OnActivityResult. If recognition is unavailable, nothing is launched
		// and no results message is sent.
		private void StartSpeechRecognition(string promptText)
		{
			Logger.DLog("Droid.MainActivity.StartSpeechRecognition ");
			// Check to see if a recognition activity is present
			if (SpeechRecognizer.IsRecognitionAvailable(this))
			{
				Intent speechIntent = new Intent(RecognizerIntent.ActionRecognizeSpeech);
				speechIntent.PutExtra("android.speech.extra.LANGUAGE_MODEL", "free_form");
				speechIntent.PutExtra(RecognizerIntent.ExtraLanguage, Java.Util.Locale.Default);
				speechIntent.PutExtra(RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, 1000);
				speechIntent.PutExtra(RecognizerIntent.ExtraSpeechInputPossiblyCompleteSilenceLengthMillis, 1500);
				speechIntent.PutExtra(RecognizerIntent.ExtraMaxResults, 1);
				speechIntent.PutExtra(RecognizerIntent.ExtraPartialResults, true);
				speechIntent.PutExtra(RecognizerIntent.ExtraPrompt, promptText);

				StartActivityForResult(speechIntent, REQ_CODE_SPEECH_INPUT);
			}
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultVal, Intent data)
		{
			Logger.DLog("Droid.MainActivity.OnActivityResult(): requestCode = {0}, resultVal = {1}", requestCode, resultVal);
			// Speech results are sent only when the activity returned OK with data. The first
			// match is sent, or an empty string when the list is empty.
			if (requestCode == REQ_CODE_SPEECH_INPUT)
			{
				String results = "";
				if (resultVal == Result.Ok && data != null)
				{
					IList<string> res = data.GetStringArrayListExtra(RecognizerIntent.ExtraResults);
					if (res.Count > 0)
					{
						results = res[0];
					}
					MessagingCenter.Send<App, string>(Xamarin.Forms.Application.Current as App, "SpeechRecognitionResults", results);

				}
			}
			else if (requestCode == ScreenShare.REQ_CODE_REQUEST_MEDIA_PROJECTION && mScreenShare != null)
			{
				// Media-projection results go to ScreenShare only while a share object exists.
				mScreenShare.HandleActivityResult(requestCode, resultVal, data);
			}

			// The base call runs for every request code.
			base.OnActivityResult(requestCode, resultVal, data);
		}

		#endregion

		#region WearHF Action Button

		// Raw key code of the WearHF action button, compared against the Keycode cast to int.
		readonly int HMT_ACTION_BUTTON_KEY_CODE = 500;
		// Tracks the last state the key handlers sent to SetNoiseCaptureActive. It starts false,
		// so the first release, not the first press, makes the first call.
		bool m_isNoiseCaptureActive = false;
		bool m_isExitingApp = false; // true if user selected Exit in main menu or VRG Ganalytics after user confirms
		#endregion

		// Created on demand by the ShareScreen subscription and cleared on stop or in OnDestroy.
		ScreenShare mScreenShare = null;
	}
}
