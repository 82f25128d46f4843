/*
 * Declares what a platform layer supplies: IDevice for device details, dialogs, camera, clipboard,
 * email and snapshots, ILocalize for culture, and the enums these calls use. Code gets an IDevice
 * through BaseDevice.CreateNewInstance. That factory delegate stays null until something assigns
 * it, so it must be set before its first use. Many enum members are aliases that share a value
 * with another name, so a switch can list only one name for each value.
 */
using System;
using System.Globalization;

namespace Base
{
    /// <summary>
    /// Success_Winner is 0 and the next five members count up from it. Each alias at the end reuses
    /// one of those six values; for example, Abandoned equals Success_Loser_Too_Slow, which is 1.
    /// </summary>
    public enum ConxResult
    {
        Success_Winner = 0,
        Success_Loser_Too_Slow,
        Fail_Host_Not_Found,
        Fail_Timeout,
        Fail_Invalid_Cert,
        Fail_No_RoundTrip,
        Winner = Success_Winner,
        Abandoned = Success_Loser_Too_Slow,
        FailConnection = Fail_Host_Not_Found,
        FailSSL = Fail_Invalid_Cert,
        ClosedByClient = Fail_No_RoundTrip
    }

    /// <summary>
    /// Ok, OkCancel and YesNo are 0, 1 and 2, and every other name is an alias for one of these
    /// three.
    /// </summary>
    public enum DialogBoxType { Ok, OkCancel, YesNo, OK = Ok, OK_CANCEL = OkCancel, YES_NO = YesNo, SELNO = YesNo, BtnType_OK = Ok, BtnType_CancelOK = OkCancel, BtnType_YesNo = YesNo }
    /// <summary>
    /// The btnNo a DialogButtonSelected gets: the first (accept) button 1, the second 2, close 0.
    /// </summary>
    public enum DialogBoxBtn { CLICKED_YES = 1, CLICKED_NO = 2 }
    public enum SnapshotUploadType { ContentChange }
    public delegate bool DialogButtonSelected(int btnNo);

    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
    
    public interface IDevice
    {
        void onStartUp();

        string GetStorageDir();
        string GetPermIniFilePath();

        string GetPNSToken();
        string GetManufacturer();
        string GetModel();
        string GetArchitecture();
        string GetVersion();
        string GetVersionRelease();
        string CreateDeviceId();
        string GetOLDSerialNumber();

        /// <summary>
        /// The maximum zoom comes back through the ref argument as well as through the int result.
        /// </summary>
        int GetCameraMaxZoom(ref int maxZoomLevel);
        /// <summary>
        /// Results come back through the ref arguments, not a return value.
        /// </summary>
        void GetCameraDetails(ref bool hasBackCamera, ref int backCameraMaxZoomFactor, ref bool hasFrontCamera, ref bool hasTorch);
        void GetStatusBarDetails(ref bool isVisible, ref double width, ref double height);
        bool IsCodecSupported(Util.MediaCodec codec, bool encodeOrDecode);
        bool IsIos();
        void TimedDialog(string title, string text, int seconds);
        object DisplayDialogBox(string title, string text, bool showCloseBtn, string acceptText, string cancelText, DialogButtonSelected func);
        object DisplayDialogBox(DialogBoxType type, string title, string text, bool showCloseBtn, DialogButtonSelected func);
        void CloseDialogBox(object dlg);
        void PlayRingtone();
        void CopyToClipboard(string desc, string data);
	    void LaunchEmailApp(string to, string subject, string body);
        /// <summary>
        /// Saves a picture of the named page to the file and calls back with its path; null where
        /// the platform cannot.
        /// </summary>
        Action<string, string, Action<string>> OnScreenDeviceSaveFile { get; }
        void updateSnap2Portal(string path, SnapshotUploadType type, int continuousSeconds);
    }

    public static class BaseDevice
    {
        public static Func<IDevice> CreateNewInstance;

        /// <summary>
        /// Maps dialog outcomes onto DialogBoxBtn numbers: Ok is 1 for the accept button and Cancel
        /// is 2 for the second button.
        /// </summary>
        public enum DialogBoxResultCode { Ok = (int)DialogBoxBtn.CLICKED_YES, Cancel = (int)DialogBoxBtn.CLICKED_NO }
    }
}
