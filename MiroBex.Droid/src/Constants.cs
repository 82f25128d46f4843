/*
 * Holds compile-time identifiers for the screen-share feature: an integer notification ID, a
 * notification channel ID, three intent action strings and one intent extra key, so every place
 * that uses them shares one spelling.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Firebase;
using Java.Util;
using Xamarin.Forms.PlatformConfiguration;
using ZXing.Mobile;
using static Android.InputMethodServices.Keyboard;
using Single = Java.Lang.Float;

namespace MiroBex.Droid
{
    public static class Constants
    {
        /// <summary>
        /// Being const, these values are copied into each referencing assembly at compile time, so
        /// changing one means rebuilding those assemblies too.
        /// </summary>
        public const int MR_SCREEN_SHARE_RUNNING_NOTIFICATION_ID = 10000;
        public const string MR_SCREEN_SHARE_CHANNEL_ID = "MyRoomScreenShareChannelId";
        public const string MR_ACTION_START_SERVICE = "MiroBex.action.START_SCREEN_SHARE_SERVICE";
        public const string MR_ACTION_STOP_SERVICE = "MiroBex.action.STOP_SCREEN_SHARE_SERVICE";
        public const string MR_ACTION_RETURN_TO_APP = "MiroBex.action.RETURN_TO_APP";
        public const string MR_INTENT_EXTRA_ROOM_NAME = "MiroBex.extra.ROOM_NAME";
    }
}
