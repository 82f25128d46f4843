/*
 * Tracks Android runtime permissions for the app and asks the user for them. A static table maps
 * OSPermission values to an Android permission string and a status. RequestMissingPermission walks
 * the table and opens a prompt for one unknown permission at a time, and
 * OnRequestPermissionsResult records the answer and resumes the walk. Separately, the camera and
 * microphone checks return a Task<bool> that is completed either at once when the permission is
 * already held, or later from the result callback under request codes 201 and 202. Requests only
 * finish if OnRequestPermissionsResult receives the activity's permission results.
 */
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Runtime;
using Base;

[assembly: Xamarin.Forms.Dependency(typeof(MiroBex.Droid.OSPermissions))]
namespace MiroBex.Droid
{
    /// <summary>
    /// Registered with the Xamarin.Forms DependencyService by the assembly attribute above, so
    /// shared code reaches the instance members through ISystemPermissions, while the static
    /// members drive the sequential prompting.
    /// </summary>
    public class OSPermissions : ISystemPermissions
    {
        //we only need to know the status of P_CAMERA and P_RECORDAUDIO
        public enum OSPermissionStatus
        {
            /// <summary>
            /// Items start UNKNOWN, and only UNKNOWN items are prompted, so REQUESTED keeps an item
            /// from being asked again while its answer is pending.
            /// </summary>
            UNKNOWN = 0,
            REQUESTED,
            GRANTED,
            DENIED
        }

        /// <summary>
        /// Mutable record updated in place by RequestPermission and by the result callback; the
        /// dictionary holds the only reference.
        /// </summary>
        private class OSPermissionItem
        {
            public string androidPermission;
            public OSPermissionStatus status;
            public OSPermissionItem(string permission)
            {
                this.androidPermission = permission;
                this.status = OSPermissionStatus.UNKNOWN;
            }
        };

        /// <summary>
        /// Also used to map a request code back to its item, because RequestPermission sends the
        /// enum's integer value as the request code.
        /// </summary>
        private static System.Collections.Generic.Dictionary<OSPermission, OSPermissionItem> g_Items;

        //Android 6, API 23+: app prompted the user at runtime
        public static void RequestMissingPermission()
        {
            //request missing permission in sequence so that the user is not 
            //prompted multiple times consecutively when already prompted once

            foreach (System.Collections.Generic.KeyValuePair<OSPermission, OSPermissionItem> item in g_Items)
            {
                // Items already REQUESTED, GRANTED or DENIED are skipped, so calling the walk
                // again resumes after the last answered item.
                if (item.Value.status == OSPermissionStatus.UNKNOWN)
                {
                    // For an UNKNOWN item, false means a dialog was just opened; breaking keeps it
                    // to one dialog at a time, and the callback restarts the walk.
                    if (!RequestPermission(item.Key))
                        break;
                }
            }
        }

        public static bool RequestPermission(OSPermission ePerm)
        {
            // The dictionary indexer throws KeyNotFoundException for a value that is not in the
            // table.
            OSPermissionItem item = g_Items[ePerm];
            if (item.status == OSPermissionStatus.UNKNOWN)
            {
                string sPermission = item.androidPermission;
                Activity activity = MainActivity.Instance;
                // A permission that is already held is recorded as GRANTED without a dialog and
                // returns true, so the walk moves on to the next item.
                if (ContextCompat.CheckSelfPermission(activity, sPermission) == (int)Permission.Granted)
                {
                    item.status = OSPermissionStatus.GRANTED;
                    return true;
                }

                // Set before the asynchronous dialog opens, so a walk that starts before the
                // answer arrives does not ask again.
                item.status = OSPermissionStatus.REQUESTED;
                // The request code is the enum value, for example P_CAMERA's integer, which the
                // callback casts back to find this item.
                ActivityCompat.RequestPermissions(activity, new string[] { sPermission }, (int)ePerm);
                return false;
            }
            // Once asked, the method returns true only for GRANTED; both REQUESTED and DENIED give
            // false.
            return item.status == OSPermissionStatus.GRANTED;//proceed even if user has denied
        }

        //user responded to the request
        //note: first param: OSPermission.P_...
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // 201 and 202 are the camera and mic checks' own codes, apart from OSPermission's, so a
            // sequential prompt's answer never goes to a check's task.
            if (m_getCameraPermissionTask != null && requestCode == 201)
            {
                // An empty result array, as when the dialog is interrupted, counts as denied.
                Permission result = grantResults.Length > 0 ? grantResults[0] : Permission.Denied;
                bool bGranted = result == Permission.Granted;
                Logger.DLog("OSPermissions - after request, camera permission = {0}, granted? {1} ", result, bGranted);
                // The return that follows keeps codes 201 and 202 away from the table lookup
                // below.
                m_getCameraPermissionTask.SetResult(bGranted);
                return;
            }
            if (m_getMicPermissionTask != null && requestCode == 202)
            {
                Permission result = grantResults.Length > 0 ? grantResults[0] : Permission.Denied;
                bool bGranted = result == Permission.Granted;
                Logger.DLog("OSPermissions - after request, mic permission = {0}, granted? {1} ", result, bGranted);
                m_getMicPermissionTask.SetResult(bGranted);
                return;
            }
            // Any other code is cast back to OSPermission; a code missing from the table makes the
            // indexer throw.
            OSPermissionItem item = g_Items[(OSPermission)requestCode];
            // Only the first result is read, because RequestPermission asks for a single
            // permission per call.
            if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                item.status = OSPermissionStatus.GRANTED;
            else
                item.status = OSPermissionStatus.DENIED;

            //continue to prompt for un-handled permissions
            OSPermissions.RequestMissingPermission();
        }

        /// <summary>
        /// Duplicate keys are ignored and the first string is kept; a new item starts UNKNOWN, so
        /// the next walk prompts for it.
        /// </summary>
        public static void AddPermission(OSPermission ePerm, string androidPermStr)
        {
            if (!g_Items.ContainsKey(ePerm))
            {
                g_Items.Add(ePerm, new OSPermissionItem(androidPermStr));
            }
        }

        /// <summary>
        /// Runs once before the type is first used, so the table is filled before any static or
        /// instance member reads it.
        /// </summary>
        static OSPermissions()
        {
            var permissions = new System.Collections.Generic.Dictionary<OSPermission, OSPermissionItem>();
            permissions.Add(OSPermission.P_CAMERA, new OSPermissionItem(Android.Manifest.Permission.Camera));
            permissions.Add(OSPermission.P_RECORDAUDIO, new OSPermissionItem(Android.Manifest.Permission.RecordAudio));
            permissions.Add(OSPermission.P_FLASHLIGHT, new OSPermissionItem(Android.Manifest.Permission.Flashlight));
            permissions.Add(OSPermission.P_READPHONESTATE, new OSPermissionItem(Android.Manifest.Permission.ReadPhoneState));
            permissions.Add(OSPermission.P_MODIFYAUDIOSETTING, new OSPermissionItem(Android.Manifest.Permission.ModifyAudioSettings));
            permissions.Add(OSPermission.P_BLUETOOTH, new OSPermissionItem(Android.Manifest.Permission.Bluetooth));
            permissions.Add(OSPermission.P_INTERNET, new OSPermissionItem(Android.Manifest.Permission.Internet));
            permissions.Add(OSPermission.P_LOCATION, new OSPermissionItem(Android.Manifest.Permission.AccessFineLocation));
            permissions.Add(OSPermission.P_REQUESTINSTALLPACKAGE, new OSPermissionItem("android.permission.REQUEST_INSTALL_PACKAGES"));
            permissions.Add(OSPermission.READ_FRAME_BUFFER, new OSPermissionItem("android.permission.READ_FRAME_BUFFER"));
            permissions.Add(OSPermission.CAPTURE_VIDEO_OUTPUT, new OSPermissionItem("android.permission.CAPTURE_VIDEO_OUTPUT"));
            permissions.Add(OSPermission.CAPTURE_SECURE_VIDEO_OUTPUT, new OSPermissionItem("android.permission.CAPTURE_SECURE_VIDEO_OUTPUT"));
            g_Items = permissions;

            m_getCameraPermissionTask = null;
            m_getMicPermissionTask = null;
        }

        //////////////////////////////////////////////////////////////////////////////////////////
        //interface ISystemPermissions implementation
        private static TaskCompletionSource<bool> m_getCameraPermissionTask = null;
        public Task<bool> CheckAndRequestCameraPermission()
        {
            // A new source replaces any earlier one, so the callback completes only the most
            // recent camera check.
            m_getCameraPermissionTask = new TaskCompletionSource<bool>();
            Activity activity = MainActivity.Instance;
            Permission permissionStatus = ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.Camera);
 
            // When the permission is already held, the task is completed synchronously and the
            // caller gets a finished task.
            if (permissionStatus == Permission.Granted)
            {
                Logger.DLog("OSPermissions.CheckAndRequestCameraPermission(): camera permission granted. ");
                m_getCameraPermissionTask.SetResult(true);
            }
            else
            {
                Logger.DLog("OSPermissions.CheckAndRequestCameraPermission(): camera permission = {0}. request permission... ", permissionStatus);
                // Code 201 sends the answer to this task in the callback instead of to the
                // permission table.
                ActivityCompat.RequestPermissions(activity, new[] { Android.Manifest.Permission.Camera }, 201);
            }
            return m_getCameraPermissionTask.Task;
        }

        /// <summary>
        /// After this, a code-201 answer no longer matches the camera branch of
        /// OnRequestPermissionsResult.
        /// </summary>
        public void CheckAndRequestCameraPermissionCleanup()
        {
            m_getCameraPermissionTask = null;
        }

        /// <summary>
        /// Reads the current grant without prompting and without touching the task or the table.
        /// </summary>
        public bool HasCameraPermission()
        {
            Permission permissionStatus = ContextCompat.CheckSelfPermission(MainActivity.Instance, Android.Manifest.Permission.Camera);
            return permissionStatus == Permission.Granted;
        }

        private static TaskCompletionSource<bool> m_getMicPermissionTask = null;
        /// <summary>
        /// Works like the camera check, but for RecordAudio under request code 202.
        /// </summary>
        public Task<bool> CheckAndRequestMicrophonePermission()
        {
            m_getMicPermissionTask = new TaskCompletionSource<bool>();
            Activity activity = MainActivity.Instance;
            Permission permissionStatus = ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.RecordAudio);

            if (permissionStatus == Permission.Granted)
            {
                Logger.DLog("OSPermissions.GetMicrphonePermission(): RecordAudio permission granted. ");
                m_getMicPermissionTask.SetResult(true);
            }
            else
            {
                Logger.DLog("OSPermissions.GetMicrphonePermission(): RecordAudio permission = {0}. request permission... ", permissionStatus);
                ActivityCompat.RequestPermissions(activity, new[] { Android.Manifest.Permission.RecordAudio }, 202);
            }
            return m_getMicPermissionTask.Task;
        }

        /// <summary>
        /// After this, a code-202 answer no longer matches the microphone branch of
        /// OnRequestPermissionsResult.
        /// </summary>
        public void CheckAndRequestMicrophonePermissionCleanup()
        {
            m_getMicPermissionTask = null;
        }

        /// <summary>
        /// Reads the current RecordAudio grant without prompting and leaves the pending task
        /// untouched.
        /// </summary>
        public bool HasMicrophonePermission()
        {
            Permission permissionStatus = ContextCompat.CheckSelfPermission(MainActivity.Instance, Android.Manifest.Permission.RecordAudio);
            return permissionStatus == Permission.Granted;
        }

    }
}
