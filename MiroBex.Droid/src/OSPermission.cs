/*
 * Numeric codes for kinds of permission, numbered consecutively from 0x65 through 0x73.
 */
namespace MiroBex.Droid
{
    public enum OSPermission
    {

        /// <summary>
        /// Each value is explicit, so reordering the members does not change any code.
        /// </summary>
        P_CAMERA                    = 0x00000065,
        P_RECORDAUDIO               = 0x00000066,
        P_FLASHLIGHT                = 0x00000067,
        P_READPHONESTATE            = 0x00000068,
        P_MODIFYAUDIOSETTING        = 0x00000069,
        P_BLUETOOTH                 = 0x0000006A,
        P_INTERNET                 = 0x0000006B,
        P_LOCATION                 = 0x0000006C,
        P_REQUESTINSTALLPACKAGE   = 0x0000006D,
        P_WRITE_EXTERNAL_STORAGE     = 0x0000006E,
        P_CALL_PHONE = 0x0000006F,
        P_SEND_SMS = 0x00000070,
        READ_FRAME_BUFFER = 0x00000071,
        CAPTURE_VIDEO_OUTPUT = 0x00000072,
        CAPTURE_SECURE_VIDEO_OUTPUT = 0x00000073
    }
}
