/*
 * Turns telephony call-state callbacks into a "PhoneStateChanged" MessagingCenter message carrying
 * true only while a call is off-hook. TelephonyListener implements the newer TelephonyCallback
 * interface and TelephonyListenerOld the older PhoneStateListener. Both send the same message, so
 * subscribers see one format whichever listener is registered.
 */
using Android.Telephony;
using Android.Runtime;
using Android.Util;
using Android.OS;
using Android.Telephony.Gsm;
using Base;
using Xamarin.Forms;
using static Android.Telephony.TelephonyManager;

namespace MiroBex.Droid
{
    public class TelephonyListener : TelephonyCallback, TelephonyCallback.ICallStateListener
    {
        void TelephonyCallback.ICallStateListener.OnCallStateChanged(int state)
        {
            Logger.DLog("TelephonyListener.OnCallStateChanged() - state = {0}", state);
            // Ringing and idle both map to false.
            MessagingCenter.Send ((App)Xamarin.Forms.Application.Current, "PhoneStateChanged", (state == (int)CallState.Offhook ));

        }
    }

    public class TelephonyListenerOld : PhoneStateListener
    {
        public override void OnCallStateChanged ([GeneratedEnum] CallState state, string incomingNumber)
        {
            base.OnCallStateChanged (state, incomingNumber);
            Logger.DLog ("TelephonyListener.OnCallStateChanged() - state = {0}", state);
            MessagingCenter.Send ((App)Xamarin.Forms.Application.Current, "PhoneStateChanged", (state == CallState.Offhook));
        }

    }
}
