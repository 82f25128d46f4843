/*
 * Listens for phone-state broadcasts and turns the app microphone off while a call rings, then
 * turns it back on once the phone returns to idle. When ringing starts with the mic on, a
 * "MicOnOff" false message goes out through MessagingCenter, and a flag records that this receiver
 * did the muting. The later idle state sends true only if that flag is set, so a mic the user had
 * off stays off.
 */
using System;
using Android.Content;
using Android.Telephony;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Xamarin.Forms;

namespace MiroBex.Droid
{

    public class MyRoomPhoneStateReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Set only when this receiver turned the mic off on ringing; it gates the restore on idle
        /// and is cleared afterwards.
        /// </summary>
        bool _wasMicTurnedOff;

        /// <summary>
        /// Registration is dynamic on the given activity, so broadcasts arrive only while that
        /// registration lives.
        /// </summary>
        public static void register (MainActivity ma)
        {
            var receiver = new MyRoomPhoneStateReceiver();
            var filter = new IntentFilter();
            filter.AddAction("android.intent.action.PHONE_STATE");
            ma.RegisterReceiver(receiver, filter);
        }

        public override void OnReceive (Context context, Intent intent)
        {
            Bundle extras = intent.Extras;
            if (extras == null)
                return;

            string state = extras.GetString(TelephonyManager.ExtraState);

            if (state == null)
                return;

            // Offhook matches neither branch, so for a ring followed by an answered call the flag
            // survives and the mic is restored at the final idle.
            if (state.Equals(TelephonyManager.ExtraStateRinging)) {
                if (!App.isMicOn)
                {
                    // Clearing here means a later idle won't turn on a mic the user had already
                    // switched off.
                    _wasMicTurnedOff = false;
                    return;
                }
                MessagingCenter.Send(Application.Current, "MicOnOff", false);
                _wasMicTurnedOff = true;
            } else if (state.Equals(TelephonyManager.ExtraStateIdle) && _wasMicTurnedOff) {
                    MessagingCenter.Send(Application.Current, "MicOnOff", true);
                _wasMicTurnedOff = false;
                }

            }        

    }
}
