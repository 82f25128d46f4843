/*
 * Receives Firebase Cloud Messaging pushes and turns each into a system notification that opens
 * MainActivity, but only while the app is not in the foreground. OnMessageReceived checks this
 * process's importance through isApplicationInTheBackground and drops foreground arrivals after
 * logging them. SendNotification copies selected data keys into the launch intent and posts the
 * notification under a random id. New tokens are only logged.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Firebase.Messaging;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace MiroBex.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            Logger.DLog("a push notification has arrived");
            if (!isApplicationInTheBackground())
            {
                Logger.DLog("ignoring notification since we are foreground app");
                return;
            }
            
            Logger.DLog("sending push notification to user");
            this.SendNotification(message);
        }
        private void SendNotification(RemoteMessage message)
        {
            Intent intent = new Intent(this, typeof(MainActivity));
            // With ClearTop, tapping the notification closes any activities stacked above an
            // existing MainActivity in the task.
            intent.AddFlags(ActivityFlags.ClearTop);

            // Now process message data into info used when launching MyRoom embedded in MiroBex
            string? objmsg, expiration, alert, userId;
            // A key missing from the payload leaves its variable null, and that null is still put
            // into the extras. alert only becomes the notification text and is not passed on in
            // the intent.
            objmsg = expiration = alert = userId = null;
            message.Data.TryGetValue("objmsg", out objmsg);
            message.Data.TryGetValue("expiration", out expiration);
            message.Data.TryGetValue("alert", out alert);
            message.Data.TryGetValue("userid", out userId);
            
            intent.PutExtra("objmsg", objmsg);
            intent.PutExtra("expiration", expiration);
            
            intent.PutExtra("userid", userId);

            // The same random number is used as the PendingIntent request code and the
            // notification id, so separate pushes normally get separate entries instead of
            // replacing one another. OneShot lets the intent fire only once.
            var id = new Random().Next(0, 32000);
            var pendingIntent = PendingIntent.GetActivity(this, id, intent, PendingIntentFlags.OneShot);
            var notificationBuilder = new NotificationCompat.Builder(this, "DRARORO MyRoom NotificationChannel")
                .SetSmallIcon(Resource.Mipmap.ic_launcher_round)
                .SetContentTitle("DRARORO MyRoom Mobile")
                .SetContentText(alert)
                .SetAutoCancel(true)
                .SetDefaults(-1)
                .SetVisibility(1)
                .SetPriority(1)
                .SetContentIntent(pendingIntent)
                .SetChannelId("DRARORO MyRoom NotificationChannel");

            NotificationManagerCompat ncompat = NotificationManagerCompat.From(this);
            ncompat.Notify(id, notificationBuilder.Build());
        }

        //Called when a new token for the default Firebase project is generated.
        public override void OnNewToken(string token)
        {
            Logger.DLog("FCM token received");
        }

        private bool isApplicationInTheBackground()
        {
            // GetMyMemoryState fills the info object for this process. Any importance other than
            // Foreground counts as background, including visible or service states.
            var activityManager = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(activityManager);
            return activityManager.Importance != Importance.Foreground;
        }
    }
}
