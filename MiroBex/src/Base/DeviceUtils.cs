/*
 * Picks one of three caller-supplied values by the platform Xamarin.Forms reports at runtime, so
 * shared code can vary a setting per platform without its own switch.
 */
using Xamarin.Forms;

namespace Base
{
    public class DeviceUtils
    {
        /// <summary>
        ///   Pick a value based upon device type.
        /// </summary>
        public static T OnPlatform<T>(T _iOS, T _android, T _win)
        {
            // Android's value is the fallback, so any platform string not matched below returns
            // _android.
            T result = _android;
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    result = _iOS;
                    break;
                case Device.Android:
                    result = _android;
                    break;
                // WPF and UWP share the Windows value.
                case Device.WPF:
                case Device.UWP:
                    result = _win;
                    break;
            }
            return result;
        }
    }
}
