/*
 * Runs screen sharing as a foreground media-projection service that shows an ongoing notification
 * while sharing. A start intent reads an optional room name, creates the notification channel and
 * promotes the service to the foreground once. A stop intent leaves the foreground, stops the
 * service and resets its state. OnDestroy cancels the notification and deletes its channel, and
 * tapping the notification reopens MainActivity through a pending intent.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Base;

namespace MiroBex.Droid
{
    [Service(ForegroundServiceType = Android.Content.PM.ForegroundService.TypeMediaProjection)]
    public class ScreenShareService : Service
    {
        static readonly string TAG = typeof(ScreenShareService).FullName;
        /// <summary>
        /// Guards against a second start intent building another notification while already in the
        /// foreground.
        /// </summary>
        bool isStarted;
        /// <summary>
        /// Empty means no room name was supplied; the notification text then names the app instead
        /// of the room.
        /// </summary>
        string roomName = "";

        public override void OnCreate()
        {
            base.OnCreate();
            Logger.DLog("ScreenShareForegroundService.OnCreate: the service is initializing.");
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A null intent, which the system can deliver on a sticky restart, matches neither
            // action and falls through to the Sticky return.
            if (intent?.Action == "MiroBex.action.START_SCREEN_SHARE_SERVICE") {
                if (isStarted) {
                    Logger.DLog("ScreenShareForegroundService.OnStartCommand: The service is already running.");
                }
                else {
                    Logger.DLog("ScreenShareForegroundService.OnStartCommand: The service is starting.");
                    // Without the extra, roomName keeps its previous value, which is the empty
                    // string after a stop.
                    if (intent.HasExtra("MiroBex.extra.ROOM_NAME")) {
                        roomName = intent.GetStringExtra("MiroBex.extra.ROOM_NAME");
                        Logger.DLog("ScreenShareForegroundService.OnStartCommand: roomName = {0} ", roomName);
                    }
                    RegisterForegroundService();
                    isStarted = true;
                }
            }
            else if (intent?.Action == "MiroBex.action.STOP_SCREEN_SHARE_SERVICE") {
                Logger.DLog("ScreenShareForegroundService.OnStartCommand: The service is stopping.");
                StopForeground(true);
                StopSelf();
                isStarted = false;
                roomName = "";
            }
            // Sticky asks the system to recreate the service if it is killed, without redelivering
            // the last intent.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            Logger.DLog("ScreenShareForegroundService.OnDestroy: The started service is shutting down.");
            // The notification id 10000 and the channel id must match those used in
            // RegisterForegroundService and createNotificationChannel, or the cancel and delete
            // miss the posted notification.
            var notificationManager = NotificationManagerCompat.From(MainActivity.Instance.ApplicationContext);
            if (notificationManager != null) {
                notificationManager.Cancel(10000);
                notificationManager.DeleteNotificationChannel("MyRoomScreenShareChannelId");
            }
            isStarted = false;
            base.OnDestroy();
        }
        void RegisterForegroundService()
        {
           createNotificationChannel();

            Color c = new Color(1, 169, 130);

            // Example: roomName "Demo" gives the return-to-room label formatted with "Demo"; an
            // empty or whitespace-only name gives the return-to-app label with the app short
            // title.
            string notify_text = (string.IsNullOrWhiteSpace(roomName))
                ? string.Format(MiroBex.Resx.AppResources.Label_TapToReturnToApp, Util.APP_SHORTTITLE)
                : string.Format(MiroBex.Resx.AppResources.Label_TapToReturnToRoom, roomName);

            var notification = new NotificationCompat.Builder(this, "MyRoomScreenShareChannelId")
                .SetContentTitle(string.Format(MiroBex.Resx.AppResources.Label_SharingScreenWithApp, Util.APP_SHORTTITLE))
                .SetContentText(notify_text)
                .SetSmallIcon((Util.IsVRG) ? Resource.Drawable.mr_collab_logo : Resource.Drawable.myroom_logo)
                .SetColor(c.ToArgb())
                .SetContentIntent(BuildIntentToReturnToApp())
                .SetOngoing(true)
                .Build();

            // Enlist this instance of the service as a foreground service
            StartForeground(10000, notification);
        }

        /// <summary>
        /// SingleTop lets an existing MainActivity at the top of its task receive the intent
        /// instead of a new instance being created; UpdateCurrent refreshes any existing pending
        /// intent with request code 0, and Immutable keeps other apps from altering it.
        /// </summary>
        PendingIntent BuildIntentToReturnToApp()
        {
            Intent resultIntent = new Intent(this, typeof(MainActivity));
            resultIntent.SetAction("MiroBex.action.RETURN_TO_APP");

            resultIntent.SetFlags(ActivityFlags.SingleTop);

            const int requestCode = 0;
            PendingIntent resultPendingIntent =
                PendingIntent.GetActivity(this, requestCode, resultIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            return resultPendingIntent;
        }

        /// <summary>
        /// Returns false below Android O, which has no notification channels, or when no
        /// notification manager is obtained; RegisterForegroundService ignores the result.
        /// </summary>
        private bool createNotificationChannel() {
            bool created = false;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O) {
                // Create the NotificationChannel
                var name = MiroBex.Resx.AppResources.Label_ScreenShareNotificationCategory;
                // Low importance shows the notification without sound.
                var mChannel = new NotificationChannel("MyRoomScreenShareChannelId", name, NotificationImportance.Low);
                mChannel.Description = string.Empty;
                // Register the channel with the system; you can't change the importance
                // or other notification behaviors after this
                var notificationManager = NotificationManagerCompat.From(MainActivity.Instance.ApplicationContext);
                if (notificationManager != null) {
                    notificationManager.CreateNotificationChannel(mChannel);
                    created = true; 
                }
            }
            return created;
        }
    }
}
