/*
 * Android-specific implementation of IDevice, registered as a Xamarin.Forms dependency so shared
 * code can resolve it. It covers storage paths, build and device identity, camera capabilities,
 * modal dialogs, audio, the clipboard, email and Bluetooth headset state. The static storage
 * directory set by setInternalStorageDir is shared by the storage getters and
 * buildPermIniFilePath, so it must be set before any of them is used. Dialogs are built on
 * MainActivity.Instance, and their button and timer callbacks all lock on typeof(AndroidDevice),
 * so a dialog is dismissed and reported at most once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;
using Android;
using Android.App;
using Android.App.Usage;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Hardware.Camera2;
using Android.Hardware.Usb;
using Android.Media;
using Android.OS;
using Android.OS.Storage;
using Android.Provider;
using Android.Systems;
using Android.Views;
using Android.Widget;
using Base;
using static Base.Util;
using Java.Lang.Reflect;
using Java.Util.Concurrent;
using MyRoomUtil;
using UVCCameraCommon;
using Vclient;
using Xamarin.Essentials;
using CameraFacing = Android.Hardware.CameraFacing;

[assembly: Xamarin.Forms.Dependency(typeof(MiroBex.Droid.AndroidDevice))]
namespace MiroBex.Droid
{
    public class AndroidDevice : IDevice
    {
        /// <summary>
        /// Adapts a plain C# delegate to the Java cancel-listener interface, so a dialog's cancel
        /// event can call back into managed code.
        /// </summary>
        public class MyCancelListener : Java.Lang.Object, Android.Content.IDialogInterfaceOnCancelListener
        {
            public delegate void OnCancelHandler();
            private OnCancelHandler _handler;
            public MyCancelListener(OnCancelHandler handler) => _handler = handler;
            /// <summary>
            /// A null handler turns the cancel into a no-op instead of throwing.
            /// </summary>
            public void OnCancel(IDialogInterface dialog) { _handler?.Invoke(); } 
        }

        /// <summary>
        /// Stays null until setInternalStorageDir runs; InternalStorageDir, GetStorageDir and
        /// buildPermIniFilePath all read it.
        /// </summary>
        private static String s_internalStorageDir = null;

        public AndroidDevice() : base() { }
        public void onStartUp() { }

        /// <summary>
        /// The path comes from the ApplicationData special folder, not from the context argument;
        /// call this once at startup, before any path is built from it.
        /// </summary>
        public static void setInternalStorageDir(Context ctx)
        {
            s_internalStorageDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            Logger.Log("Internal directory: " + s_internalStorageDir);
        }

        public static String InternalStorageDir { get { return s_internalStorageDir; } }
        public string GetStorageDir() { return s_internalStorageDir; }
        public bool IsIos() { return false; }
        public string GetPermIniFilePath() { return buildPermIniFilePath(); }

        /// <summary>
        /// Builds "&lt;storage&gt;/MyRoom/settings&lt;ReleaseType&gt;.ini" and creates the MyRoom
        /// folder if it is missing. For example, a package ending in "beta" gives settingsBeta.ini,
        /// and a package with no known suffix gives settings.ini. Path.Combine throws if the
        /// storage directory has not been set yet.
        /// </summary>
        public static String buildPermIniFilePath()
        {
            string releaseType = detectReleaseType();
            string fileName = "settings" + releaseType + ".ini";
            string appdir = Path.Combine(s_internalStorageDir, "MyRoom");
            Directory.CreateDirectory(appdir);
            string dstPath = Path.Combine(appdir, fileName);
            return dstPath;

        }

        /// <summary>
        /// A case-sensitive substring match on the manufacturer; the result also sets the ringtone
        /// volume and forces a 5x zoom entry in GetCameraDetails.
        /// </summary>
        public static bool IsRealwearDevice()
        {
            string manufacturer = Android.OS.Build.Manufacturer;
            return manufacturer.Contains("Real");       // "Realwear"
        }

        /// <summary>
        /// True for the manufacturer substring, or for either exact manufacturer paired with its
        /// model prefix below; all comparisons are case-sensitive.
        /// </summary>
        public static bool IsWearable()
        {
            string manufacturer = Android.OS.Build.Manufacturer;
            if (manufacturer.Contains("Real"))         // "Realwear"
                return true;

            string model = Android.OS.Build.Model;
            if ("Google".Equals(manufacturer) && model.StartsWith("Glass 2"))
                return true;
            if ("EPSON".Equals(manufacturer) && model.StartsWith("embt2"))
                return true;
            return false;
        }

        public string GetPNSToken() { return App.PNSToken; }
        public string GetManufacturer() { return Android.OS.Build.Manufacturer; }
        public string GetModel() { return Android.OS.Build.Model; }
        public string GetArchitecture() { return Android.OS.Build.CpuAbi; }
        public string GetVersion() { return ((int)Android.OS.Build.VERSION.SdkInt).ToString(); }

        public string GetVersionRelease() { return $"Android {Android.OS.Build.VERSION.Release} - API {GetVersion()}"; }
        /// <summary>
        /// Returns a new random GUID on every call, in the 36-character hyphenated "D" form, so
        /// callers must persist it to keep a stable id.
        /// </summary>
        public string CreateDeviceId()
        {
            System.Guid id = System.Guid.NewGuid();
            return id.ToString("D");
        }

        /// <summary>
        /// Off HMT it returns the literal "unknown". On HMT it reads the static KIRK_SN field of
        /// Settings.Global by Java reflection and uses that field's value as the settings key. If
        /// the field does not exist, reflection throws, and nothing here catches it.
        /// </summary>
        public string GetOLDSerialNumber()
        {
            if (! App.IsRunningOnHMT(App.s_userRecord))
                return "unknown";

            Java.Lang.Class cls = Java.Lang.Class.FromType(typeof(Android.Provider.Settings.Global));
            Field field = cls.GetDeclaredField("KIRK_SN");
            string sn = Android.Provider.Settings.Global.GetString(Android.App.Application.Context.ApplicationContext.ContentResolver, field.Get(null).ToString());
            return sn;
        }

        /// <summary>
        /// Matches the lower-cased package name against the suffixes in this order, so "Debug" wins
        /// before "Beta". "...beta2" does not end in "beta", so it reaches its own branch. The
        /// result is used only to build the settings file name.
        /// </summary>
        private static string detectReleaseType()
        {
            string pkg = Android.App.Application.Context.ApplicationContext.PackageName.ToLower();
            if (pkg.EndsWith("debug"))
                return "Debug";
            if (pkg.EndsWith("beta"))
                return "Beta";
            if (pkg.EndsWith("beta2"))
                return "Beta2";
            if (pkg.EndsWith("alpha"))
                return "Alpha";
            if (pkg.EndsWith("alpha1"))
                return "Alpha1";
            if (pkg.EndsWith("alpha2"))
                return "Alpha2";
            return string.Empty;
        }

        /// <summary>
        /// File.Delete does not throw if the file is already gone.
        /// </summary>
        private static void deleteLagacyFile(string file) { System.IO.File.Delete(file); }

        /// <summary>
        /// Opens the default camera only to read its zoom limit, then releases it. The value is
        /// written to the ref argument and also returned. It stays 0 when zoom is unsupported, the
        /// camera cannot be opened, or any exception is logged.
        /// </summary>
        public int GetCameraMaxZoom(ref int maxZoomLevel)
        {
            maxZoomLevel = 0;
            try
            {
                Camera camera = Camera.Open();
                if (camera != null)
                {
                    Camera.Parameters parameters = camera.GetParameters();
                    if (parameters != null && parameters.IsZoomSupported)
                    {
                        maxZoomLevel = parameters.MaxZoom;
                        Logger.DLog("max ZOOM ", "is " + maxZoomLevel.ToString());
                    }
                    camera.Release();
                    camera = null;
                }
            }
            catch (Exception ex) { Logger.DLog(ex.ToString()); }
            return maxZoomLevel;
        }

        /// <summary>
        /// Uses two passes. The first enumerates every camera's facing without opening any; the
        /// second opens the default camera to read zoom ratios and torch support. It also stores
        /// "Zoom-Nx" to ratio-index entries in the app properties so other code can look up the
        /// zoom index for a whole-number factor.
        /// </summary>
        public void GetCameraDetails(ref bool hasBackCamera,  ref int backCameraMaxZoomFactor, ref bool hasFrontCamera, ref bool hasTorch)
        {
            // The outputs are reset first, so a failure in either pass leaves them at no camera,
            // 1x zoom and no torch.
            hasBackCamera = false;
            backCameraMaxZoomFactor = 1;
            hasFrontCamera = false;
            hasTorch = false;

            Camera.CameraInfo cameraInfo = new Camera.CameraInfo();
            for (int i = 0; i < Camera.NumberOfCameras; i++)
            {
                Camera.GetCameraInfo(i, cameraInfo);
                if (cameraInfo.Facing == CameraFacing.Front)
                    hasFrontCamera = true;
                else if (cameraInfo.Facing == CameraFacing.Back)
                    hasBackCamera = true;
            }
            try
            {
                // The camera is opened only here and released after the parameters are read; an
                // exception before Release skips it and goes to the catch block.
                Camera camera = Camera.Open();
                if (camera != null)
                {
                    Camera.Parameters parameters = camera.GetParameters();
                    if (parameters != null)
                    {
                        /**
                         *  HTC-10: supported-zoom-ratios=100,125,150,175,200,225,250,275,300,325,350,375,400,425,450,475,500,525,550,575,600
                         *  Galaxy-A7: supported-zoom-ratios=100,106,113,119,130,150,173,200,233,280,326,400,466,600
                         *  Samsung-A8: supported-zoom-ratios=100,221,408
                         * 
                         *  For some cameras, the number of ratio sometimes doesn't follow the correct number.
                         *  For example, A8's 300% zoom might correspond to 287% instead. 
                         *  In this case, we would attempt to find the closest number by subtracting/adding up to 10.
                         *  If the closest number isn't close enough, we'll simply ignore it.
                         */
                        if (parameters.IsZoomSupported)
                        {
                            // The ratios are percentages indexed by zoom level, so a stored index
                            // is the level to request for that factor.
                            IList<Java.Lang.Integer> ratios = parameters.ZoomRatios;
                            if (ratios != null)
                            {
                                Console.WriteLine("max zoom = {0}, number of ratios: {1}", parameters.MaxZoom, ratios.Count);
                                int maxZoom = 0;
                                for (int i = 0; i < ratios.Count; i++)
                                {
                                    // A ratio within 10 of a multiple of 100 is snapped to it. On
                                    // the Galaxy-A7 list, 106 becomes 100 and overwrites "Zoom-1x"
                                    // with index 1, 200 maps to index 7, 400 to 11 and 600 to 13,
                                    // while 113, 233 or 466 are skipped.
                                    int ratio = (int)ratios[i];
                                    int remainder = ratio % 100;
                                    if (remainder != 0)     // ignore s1 : 100 if corresponds to 0% zoom.
                                    {
                                        if (remainder <= 10)
                                            ratio -= remainder;
                                        else if (remainder >= 90)
                                            ratio += (100 - remainder);
                                    }

                                    // A ratio still not a whole multiple, such as 221, adds no key
                                    // and leaves maxZoom at its previous value.
                                    if ((ratio % 100) == 0)
                                    {
                                        maxZoom = ratio / 100;
                                        string key = string.Format("Zoom-{0}x", maxZoom);           // only add valid zoom ratios
                                        Xamarin.Forms.Application.Current.Properties[key] = i;
                                    }
                                    // Assigned every iteration, so it ends as the factor of the
                                    // last snapped ratio in the list (6 for the A7 list above), or
                                    // 0 if none matched.
                                    backCameraMaxZoomFactor = maxZoom;
                                }
                            }

                            // This overrides whatever the ratio list produced: the factor becomes
                            // 5 and "Zoom-5x" is stored with index 99.
                            if (IsRealwearDevice())
                            {
                                int maxZoom = 5;
                                string key = string.Format("Zoom-{0}x", maxZoom);           // only add valid zoom ratios
                                Xamarin.Forms.Application.Current.Properties[key] = 99;
                                backCameraMaxZoomFactor = maxZoom;
                            }

                        }

                        // Get torch
                        var supportedFlashModes = parameters.SupportedFlashModes;
                        // Torch counts only if the default camera lists the torch flash mode;
                        // front-only cameras are not checked.
                        if (supportedFlashModes != null && supportedFlashModes.Contains(Camera.Parameters.FlashModeTorch))
                            hasTorch = true;
                    }
                    // Release frees the camera for other users; GetCameraMaxZoom follows the same
                    // open, read and release order.
                    camera.Release();
                    camera = null;
                }
            }
            catch (Exception ex) { Logger.DLog(ex.ToString()); }
            Logger.DLog("AndroidDevice.GetCameraDetails: hasBackCamera = {0}, hasFrontCamera = {1}, backCameraMaxZoomFactor = {2}, hasTorch = {3}",
                                hasBackCamera, hasFrontCamera, backCameraMaxZoomFactor, hasTorch);
        }

       
        /// <summary>
        /// Always reports a hidden status bar of zero size on Android.
        /// </summary>
        public void GetStatusBarDetails(ref bool isVisible, ref double width, ref double height)
        {
            isVisible = false;
            width = 0.0;
            height = 0.0;
        }

        /// <summary>
        /// Delegates entirely to DroidEncoder, where encodeOrDecode selects which direction is
        /// checked.
        /// </summary>
        public bool IsCodecSupported(Base.Util.MediaCodec codec, bool encodeOrDecode) { return DroidEncoder.isCodecSupported(codec, encodeOrDecode); }

        // MainActivity captures the screen for VisionAR itself (VisionARScreenCapture), so there is
        // no page capture here and updateSnap2Portal, reached only through it, has nothing to do.
        public Action<string, string, Action<string>> OnScreenDeviceSaveFile => null;
        public void updateSnap2Portal(string path, SnapshotUploadType type, int continuousSeconds) { }

        /// <summary>
        /// Shows an OK dialog that closes on the first of two events: a tap on OK or the timer
        /// expiring. Either path sends "TimerDlgDismissed" through MessagingCenter exactly once.
        /// </summary>
        public void TimedDialog(string title, string text, int seconds)
        {
            Dialog dlg = null;
            AlertDialog.Builder builder = new AlertDialog.Builder(MainActivity.Instance);
            builder.SetTitle(title);
            builder.SetMessage(text);
            builder.SetPositiveButton(MiroBex.Resx.AppResources.Button_OK, (s, a) => 
                        {
                            // The shared lock and the null check make the OK handler and the timer
                            // mutually exclusive; whichever runs second sees dlg as null and does
                            // nothing.
                            lock (typeof(AndroidDevice))
                            {
                                if (dlg != null)
                                {
                                    dlg.Dismiss();
                                    dlg = null;
                                    Xamarin.Forms.MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "TimerDlgDismissed");
                                }
                            }
                        });
            dlg = builder.Create();
            dlg.Show();

            // A one-shot System.Timers.Timer; its Elapsed handler runs on a thread-pool thread,
            // not the UI thread.
            System.Timers.Timer t = new System.Timers.Timer();
            t.Elapsed += delegate
                        {
                            lock (typeof(AndroidDevice))
                            {
                                if (dlg != null)
                                {
                                    dlg.Dismiss();
                                    dlg = null;
                                    Xamarin.Forms.MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "TimerDlgDismissed");
                                }
                            }
                        };
            // seconds must be positive, because an Interval of zero or less makes the timer throw;
            // 5 seconds gives 5000 ms.
            t.Interval = seconds * 1000;
            t.AutoReset = false;
            t.Start();
        }

        /// <summary>
        /// Every button first calls func with its DlgButton code, then dismisses the dialog. The
        /// negative button appears only when cancelText is non-null, and Close only when
        /// showCloseBtn is set. The returned Dialog can be passed to CloseDialogBox to close it
        /// from code.
        /// </summary>
        public object DisplayDialogBox(string title, string text, bool showCloseBtn, string acceptText, string cancelText, DialogButtonSelected func)
        {
            Dialog dlg = null;
            AlertDialog.Builder builder = new AlertDialog.Builder(MainActivity.Instance);
            builder.SetTitle(title);
            builder.SetMessage(text);
            string btn1 = acceptText;
            string btn2 = cancelText;
            // dlg is assigned before Show, so it is always set by the time a click can reach this
            // lambda.
            builder.SetPositiveButton(btn1, (s, a) => { lock (typeof(AndroidDevice)) { func?.Invoke((int)DlgButton.Btn1_Click); dlg.Dismiss(); } });
            if (btn2 != null)
                builder.SetNegativeButton(btn2, (s, a) => { lock (typeof(AndroidDevice)) { func?.Invoke((int)DlgButton.Btn2_Click); dlg.Dismiss(); } });
            if (showCloseBtn)
                builder.SetNeutralButton(MiroBex.Resx.AppResources.Label_Close, (s, a) => { lock (typeof(AndroidDevice)) { func?.Invoke((int)DlgButton.Btn_Close); dlg.Dismiss(); } });
            dlg = builder.Create();
            // The dialog is not cancelable, so back or outside taps cannot close it without func
            // being told which button ended it.
            dlg.SetCancelable(false);
            dlg.Show();
            return dlg;
        }

        /// <summary>
        /// Same flow as the overload above, but the button labels come from the dialog type. OK has
        /// one button, CancelOK and YesNo add a negative one, and any other type leaves btn1 null.
        /// </summary>
        public object DisplayDialogBox(DialogBoxType type, string title, string text, bool showCloseBtn, DialogButtonSelected func)
        {
            Dialog dlg = null;
            AlertDialog.Builder builder = new AlertDialog.Builder(MainActivity.Instance);
            builder.SetTitle(title);
            builder.SetMessage(text);
            String btn1 = null;
            String btn2 = null;
            switch (type)
            {
                case DialogBoxType.BtnType_OK: btn1 = MiroBex.Resx.AppResources.Button_OK; break;
                case DialogBoxType.BtnType_CancelOK: btn1 = MiroBex.Resx.AppResources.Button_OK; btn2 = MiroBex.Resx.AppResources.Button_Cancel; break;
                case DialogBoxType.BtnType_YesNo: btn1 = MiroBex.Resx.AppResources.Button_Yes; btn2 = MiroBex.Resx.AppResources.Button_No; break;
            }
            builder.SetPositiveButton(btn1, (s, a) => { lock (typeof(AndroidDevice)) { func?.Invoke((int)DlgButton.Btn1_Click); dlg.Dismiss(); } });
            if (btn2 != null)
                builder.SetNegativeButton(btn2, (s, a) => { lock (typeof(AndroidDevice)) { func?.Invoke((int)DlgButton.Btn2_Click); dlg.Dismiss(); } });
            if (showCloseBtn)
                builder.SetNeutralButton(MiroBex.Resx.AppResources.Label_Close, (s, a) => { lock (typeof(AndroidDevice)) { func?.Invoke((int)DlgButton.Btn_Close); dlg.Dismiss(); } });
            dlg = builder.Create();
            dlg.SetCancelable(false);
            dlg.Show();
            return dlg;
        }

        /// <summary>
        /// Anything that is not an Android Dialog, including null, is ignored.
        /// </summary>
        public void CloseDialogBox(object dlg)
        {
            Android.App.Dialog dialog = dlg as Android.App.Dialog;
            dialog?.Dismiss();
        }

        /// <summary>
        /// Reads the ring stream's current and maximum volume levels from the system AudioManager.
        /// </summary>
        public static void GetRingtoneVolume(out int max, out int cur)
        {
            AudioManager mgr = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
            cur = mgr.GetStreamVolume(Android.Media.Stream.Ring);
            max = mgr.GetStreamMaxVolume(Android.Media.Stream.Ring);
        }

        /// <summary>
        /// The level is in ring-stream units, up to the max from GetRingtoneVolume; zero or
        /// negative values return early, so this never silences the ringer.
        /// </summary>
        public static void SetRingtoneVolume(int required)
        {
            if (required <= 0)
                return;
            AudioManager mgr = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
#pragma warning disable CS0618
            mgr.SetStreamVolume(Android.Media.Stream.Ring, required, VolumeNotificationFlags.AllowRingerModes);
#pragma warning restore CS0618
        }

        /// <summary>
        /// Player gain as a fraction of the stream volume, computed once when the type is
        /// initialized: 0.1 on devices matching IsRealwearDevice, otherwise 0.05.
        /// </summary>
        private static float s_useRingtoneVol = IsRealwearDevice() ? 0.1f : 0.05f;
        /// <summary>
        /// Limits error logging to the first PlayRingtone failure for the life of the process.
        /// </summary>
        private static bool s_firstRingtoneError = true;
        public void PlayRingtone()
        {
            try
            {
                // Plays the default notification sound, not the ringtone. MediaPlayer.Create
                // returns null when it cannot prepare the sound, so that case plays nothing
                // silently.
                MediaPlayer player = MediaPlayer.Create(Android.App.Application.Context, Android.Provider.Settings.System.DefaultNotificationUri);
                if (player != null)
                {
                    player.SetVolume(s_useRingtoneVol, s_useRingtoneVol);
                    player.Start();
                }
            }
            catch (Exception ex) 
            {
                if (s_firstRingtoneError)
                {
                    s_firstRingtoneError = false;
                    Logger.e(LogCategory.RuntimeError, ex);
                }
            }
        }

        /// <summary>
        /// Replaces the primary clipboard contents with a plain-text clip labelled desc.
        /// </summary>
        public void CopyToClipboard(string desc, string data)
        {
            ClipboardManager mgr = (ClipboardManager)Android.App.Application.Context.GetSystemService(Context.ClipboardService);
            ClipData clip = ClipData.NewPlainText(desc, data);
            mgr.PrimaryClip = clip;
        }

        /// <summary>
        /// Only non-empty fields are attached, so any of to, subject or body can be left blank; the
        /// activity is started from MainActivity.Instance.
        /// </summary>
        public void LaunchEmailApp(string to, string subject, string body)
        {
            var email = new Intent(Intent.ActionSend);
            if (!string.IsNullOrEmpty(to))
                email.PutExtra(Intent.ExtraEmail, new string[] { to });
            if (!string.IsNullOrEmpty(subject))
                email.PutExtra(Intent.ExtraSubject, subject);
            if (!string.IsNullOrEmpty(body))
                email.PutExtra(Intent.ExtraText, body);
            // need this to prompts email client only
            email.SetType("message/rfc822");
            MainActivity.Instance.StartActivity(email);
        }

        /// <summary>
        /// False when there is no adapter or it is turned off; otherwise it checks the headset
        /// profile's connection state.
        /// </summary>
        public static bool IsBluetoothHeadsetConnected()
        {
            BluetoothAdapter btAdapter = BluetoothAdapter.DefaultAdapter;
            if (btAdapter == null)          // has no Bluetooth Adapter
                return false;
            if (! btAdapter.IsEnabled)      // Bluetooh adapater is disabled
                return false;

            return btAdapter.GetProfileConnectionState(ProfileType.Headset) == ProfileState.Connected;     
        }
    }
}
