/*
 * Sends broadcast intents to the device's hands-free voice-control system. The setup and
 * voice-command methods act only when the manufacturer name contains a fixed substring.
 * initializeWearHFDevice sends an override for the mute-microphone command. VoiceCommands_Replace
 * publishes the app's help command list and then requests a UI refresh. The action-button and
 * refresh broadcasts are sent on any device.
 */
using System;
using Android.Content;
using Android.OS;

namespace MiroBex.Droid
{
    public class WearHFMic
    {
        private const string EXTRA_SOURCE_PACKAGE = "com.realwear.wearhf.intent.extra.SOURCE_PACKAGE";
        private const string ACTION_OVERRIDE = "com.realwear.wearhf.intent.action.OVERRIDE_COMMANDS";
        private const string EXTRA_COMMANDS = "com.realwear.wearhf.intent.extra.COMMANDS";

        private const string ACTION_HELP_TEXT = "com.realwear.wearhf.intent.action.UPDATE_HELP_COMMANDS";
        private const string EXTRA_TEXT = "com.realwear.wearhf.intent.extra.HELP_COMMANDS";

        private const string ACTION_REFRESH_BALLOON_NOS = "com.realwear.wearhf.intent.action.REFRESH_UI";
        private const string MAPPING_NOISE_CAPTURE = "com.realwear.mapping.NOISE_CAPTURE";
        private const string MAPPING_GO_HOME = "com.realwear.mapping.GO_HOME";
        private const string ACTION_BUTTON = "com.realwear.wearhf.intent.action.ACTION_BUTTON";
        private const string EXTRA_ACTION = "com.realwear.wearhf.intent.extra.ACTION";

        /// <summary>
        /// The manufacturer is checked once, when the type is initialised, using a case-sensitive
        /// substring test.
        /// </summary>
        private static bool s_isWearHFDevice = Build.Manufacturer.Contains("Real");

        public static bool IsWearHFDevice()
        {
            return s_isWearHFDevice;
        }

        public static void initializeWearHFDevice()
        {
            // On non-matching devices initialisation does nothing.
            if (!s_isWearHFDevice)
            {
                return;
            }

            // Remove unnecessary commands
            removeMuteMicrophoneCommand();
        }


        private static void removeMuteMicrophoneCommand()
        {
            var packageName = global::Android.App.Application.Context.ApplicationContext.PackageName;

            var intent = new Intent(ACTION_OVERRIDE);
            // The override intent names the command text and carries the app's package name as its
            // source.
            intent.PutExtra(EXTRA_COMMANDS, "Mute Microphone");
            intent.PutExtra(EXTRA_SOURCE_PACKAGE, packageName);
            global::Android.App.Application.Context.SendBroadcast(intent);
        }

        public static void VoiceCommands_Replace(params string[] cmds)
        {
            if (!s_isWearHFDevice)
            {
                return;
            }

            // Only the help-command broadcast is sent, followed by a refresh.
            VoiceCommands_UpdateHelp(cmds);
        }

        private static void VoiceCommands_UpdateHelp(string[] voiceCommands)
        {
            var helpCommands = new global::Android.Runtime.JavaList<Java.Lang.String>();

            var packageName = global::Android.App.Application.Context.ApplicationContext.PackageName;
           
            var intent = new Intent(ACTION_HELP_TEXT);
            // The caller's command strings go out as a string array-list extra, in the order
            // given.
            intent.PutStringArrayListExtra(EXTRA_TEXT, voiceCommands);
            intent.PutExtra(EXTRA_SOURCE_PACKAGE, packageName);
            global::Android.App.Application.Context.SendBroadcast(intent);

            // A UI refresh broadcast follows every help update.
            ForceUpateBalloonNumbers();
        }

        public static void ForceUpateBalloonNumbers()
        {
            // This broadcast carries no extras and is not checked against the device type.
            global::Android.App.Application.Context.SendBroadcast(new Intent(ACTION_REFRESH_BALLOON_NOS));
        }

        private static void SendSetActionButtonBroadcast(string buttonState)
        {
            var intent = new Intent(ACTION_BUTTON);
            intent.PutExtra(EXTRA_ACTION, buttonState);
            global::Android.App.Application.Context.SendBroadcast(intent);
        }

        public static void SetActionButtonToNoiseCapture(bool isSetToNoiseCapture)
        {
            // true selects the noise-capture mapping and false selects the go-home mapping for the
            // action button.
            SendSetActionButtonBroadcast(isSetToNoiseCapture ? MAPPING_NOISE_CAPTURE : MAPPING_GO_HOME);
        }
    }
}
