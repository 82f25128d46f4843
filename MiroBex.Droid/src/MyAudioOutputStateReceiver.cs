using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Vclient;

namespace MiroBex.Droid
{
    //see also: https://developer.android.com/guide/topics/connectivity/bluetooth/bt-audio
    public class MyAudioOutputStateReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Handles Bluetooth ACL connect/disconnect and wired headset plug broadcasts. Any other
        /// action returns without touching audio state.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;

            if (BluetoothDevice.ActionAclConnected == action)
            {
                onBluetoothDeviceState(true);
                return;
            }
            else if (BluetoothDevice.ActionAclDisconnected == action)
            {
                onBluetoothDeviceState(false);
                return;
            }
            else if ("android.intent.action.HEADSET_PLUG" != action)
            {
                return;
            }
            // HEADSET_PLUG reports 0 for unplugged and 1 for plugged. A missing "state" extra
            // reads as -1 and changes nothing.
            switch (intent.GetIntExtra("state", -1))
            {
                case 0:
                   onHeadsetState(false);
                    break;
                case 1:
                    onHeadsetState(true);
                    break;
                default:
                    break;
            }
        }

        private void onHeadsetState(bool bConnected)
        {
            // The flag is updated before the early returns, so it stays current even when no audio
            // output is running.
            AudioSpeaker.IsHeadsetPlugged = bConnected;

            //exact matching is in the audio .cpp, this is to handle changed output during a call
            if (Audio.s_theAudio == null || !Audio.s_theAudio.IsAudioOutputOn())
                return;
            
            var audioOutputMode = VSettings.load().AudioOutputMode;
            if (audioOutputMode != AudioOutputMode.HEADSET &&
                audioOutputMode != AudioOutputMode.AUTO
                )
                return;

// give the OS a little time to finish configuring additional devices                     
            Task.Run(() => {
                System.Threading.Thread.Sleep(2000);
                AudioSpeaker.ResumeAudioOutput();
            });
        }
        private void onBluetoothDeviceState(bool bConnected)
        {
            // Set for every ACL link change, before the early returns below.
            AudioSpeaker.IsBluetoothPlugged = bConnected;
            
            //exact matching is in the audio .cpp, this is to handle changed output during a call
            if (Audio.s_theAudio == null || !Audio.s_theAudio.IsAudioOutputOn())
                return;

            var audioOutputMode = VSettings.load().AudioOutputMode;
            if (audioOutputMode != AudioOutputMode.BLUETOOTH &&
                audioOutputMode != AudioOutputMode.AUTO
                ) 
                return;
            
            // give the OS a little time to finish configuring additional devices                     
            Task.Run(() => {
                System.Threading.Thread.Sleep(2000);
                AudioSpeaker.ResumeAudioOutput();
            });
        }
    }
}
