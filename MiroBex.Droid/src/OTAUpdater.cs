/*
 * Downloads an update package from the user's base URL into an app-specific external folder,
 * reports progress through MessagingCenter, and then hands the file to the system package
 * installer. The constructor starts bgDownload as a task and chains bgOnCompletion, which runs
 * whether the download succeeded or threw. bgDownload stores the target path in m_destPath, and
 * launchInstaller later reads it. Listeners on MSG_OTAUPDATE see type 1 with the expected length,
 * then type 2 with the running byte count after each chunk. The last message is type 3 when the
 * installer is launched, or type 4 or 5 on failure.
 */
using System.Threading.Tasks;
using Android.App;
using Base;

namespace MiroBex.Droid
{
    public partial class OTAUpdater
    {

        /// <summary>
        /// Payload of each MSG_OTAUPDATE message. m_length holds the total size for type 1, the
        /// bytes received so far for type 2, and 0 for the other types.
        /// </summary>
        public struct OTAMessage
        {
            public int m_type; // 0 start, 1 connecting, 2 progress, 3 launch, 4 fail, 5 launch fail
            public long m_length; // Download length
            public OTAMessage(int type, long length)
            {
                m_type = type;
                m_length = length;
            }
        }
        public const string MSG_OTAUPDATE = "OTAUpdate";
        private const string APKDIR = "Apks";
        private const int BUFSIZE = 0x4000;
        private const string APKTYPE = "application/vnd.android.package-archive";

        Activity m_activity;
        string m_destPath;
        /// <summary>
        /// Returns at once. The download and its completion handler run as tasks rather than on the
        /// calling thread.
        /// </summary>
        public OTAUpdater(Activity activity)
        {
            m_activity = activity;
            // Proceed on a background thread
            Task.Run(()=>{bgDownload();}).ContinueWith(t=>{bgOnCompletion(t);});
        }

        private void bgDownload()
        {
            string filePath = getApkDownloadUrl();
            string fileName = System.IO.Path.GetFileName(filePath);
            string apkDir = System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath, APKDIR);
            System.IO.Directory.CreateDirectory(apkDir);
            m_destPath = System.IO.Path.Combine(apkDir, fileName);
            // Every file in the folder is removed before downloading, including a leftover file
            // with the same name, so only the new package remains. Failures here are only logged,
            // and the download still goes ahead.
            cleanupApkDir(apkDir);
            // Download file
            Java.Net.URLConnection connection = new Java.Net.URL(App.s_userRecord.baseUrl + filePath).OpenConnection();
            // The reported length is sent with type 1 so listeners can size a progress display. It
            // is also compared with the received byte count at the end.
            long length = connection.ContentLength;
            Xamarin.Forms.MessagingCenter.Send(Xamarin.Forms.Application.Current as App, MSG_OTAUPDATE, new OTAMessage(1, length));
            Logger.Log(LogSeverity.info, LogCategory.osplat, "Downloading update to {0}", m_destPath);
            using (System.IO.Stream inStream = connection.InputStream)
            {
                using (Java.IO.FileOutputStream outFile = new Java.IO.FileOutputStream(m_destPath))
                {
                    long length_down = 0;
                    int len = 0;
                    byte[] buffer = new byte[BUFSIZE];
                    while (true)
                    {
                        len = inStream.Read(buffer, 0,  BUFSIZE);
                        // A read of 0 marks the end of the stream. Before that, each chunk is
                        // written and then followed by a type 2 message carrying the running
                        // total.
                        if (len == 0)
                            break;
                        outFile.Write(buffer, 0, len);
                        length_down += len;
                        Xamarin.Forms.MessagingCenter.Send(Xamarin.Forms.Application.Current as App, MSG_OTAUPDATE, new OTAMessage(2, length_down));
                    }
                    // Any difference between the bytes received and the reported length throws.
                    // That faults the task, so bgOnCompletion reports type 4 and no installer is
                    // started.
                    if(length_down != length)
                        throw new System.Exception("File size mismatch");
                }
            }

        }

        private void bgOnCompletion(Task t)
        {
            // t.Exception is the task's aggregate exception. Its message is logged and type 4 is
            // sent instead of launching the installer.
            if(t.IsFaulted)
            {
                Logger.Log(LogSeverity.error, LogCategory.osplat, t.Exception.Message);
                Xamarin.Forms.MessagingCenter.Send(Xamarin.Forms.Application.Current as App, MSG_OTAUPDATE, new OTAMessage(4, 0));
            }
            else
            {
                Xamarin.Forms.MessagingCenter.Send(Xamarin.Forms.Application.Current as App, MSG_OTAUPDATE, new OTAMessage(3, 0));
                launchInstaller();
            }

        }
        // Remove any existing APK files
        static private void cleanupApkDir(string apkDir)
        {
            try
            {
                var fileList = System.IO.Directory.GetFiles(apkDir);
                foreach(var f in fileList)
                {
                    Logger.Log(LogSeverity.info, LogCategory.osplat, "Removing old apk file {0}", f);
                    System.IO.File.Delete(f);
                }
            }
            catch (System.Exception e)
            {
                Logger.Log(LogSeverity.error, LogCategory.osplat, "Apk files could not be removed: {0}", e.Message);
            }
        }

        private void launchInstaller()
        {
            // Launch APK installer
            Android.Content.Context context = Android.App.Application.Context;
            try
            {
                string path = m_destPath;
                var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                Android.Net.Uri apkUri = null;

                //https://proandroiddev.com/intents-and-intent-filters-ACTION-VIEW-action-install-package-fd59ba11d18e
                if ((int)Android.OS.Build.VERSION.SdkInt <= 23)
                {
                    apkUri = Android.Net.Uri.FromFile(new Java.IO.File(path));
                }
                else
                {
                    // From API 24 on, a plain file URI handed to another app is rejected, so the
                    // file is exposed through a FileProvider. Its authority is the package name
                    // plus ".provider" and must match a provider declared for the app.
                    apkUri = AndroidX.Core.Content.FileProvider.GetUriForFile(
                        context,
                        context.ApplicationContext.PackageName + ".provider",
                        new Java.IO.File(path)
                    );
                }

                intent.SetDataAndType(apkUri, APKTYPE);
                intent.SetFlags(Android.Content.ActivityFlags.NewTask);
                // SetFlags replaces any earlier flags, so it has to come before AddFlags or the
                // read grant would be lost. The grant lets the installer read the content URI.
                intent.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission);

                m_activity.StartActivity(intent);
            }
            catch (System.Exception e)
            {
                // A failure to start the installer is reported as type 5, after type 3 has already
                // been sent.
                Logger.Log(LogSeverity.error, LogCategory.osplat, "Error launching installer - {0}", e.Message);
                Xamarin.Forms.MessagingCenter.Send(Xamarin.Forms.Application.Current as App, MSG_OTAUPDATE, new OTAMessage(5, 0));                
            }
        }


    }
}
