/*
 * Receives USB device events from the USBMonitor and tracks whether a USB camera is usable. Attach
 * asks the monitor for permission. Connect, which follows a granted permission, marks the camera
 * attached and stores its control block on MainActivity. Detach clears the flag and broadcasts
 * "USBCameraDisconnected". Devices whose product name contains the "bravaVoFb" text, compared
 * ignoring case, are skipped at attach and connect.
 */
using System;

using Java.Lang;
using Com.Brisaren.Usb;
using Xamarin.Essentials;
using Xamarin.Forms;
using Base;


namespace MiroBex.Droid
{
    /// <summary>
    /// Usb listener.
    /// </summary>

    public class UsbListener : Java.Lang.Object, USBMonitor.IOnDeviceConnectListener
    {
        public void OnAttach(Android.Hardware.Usb.UsbDevice p0)
        {
            // A null device or product name would break the name check below, so such devices are
            // ignored.
            if ((p0 == null) || (p0.ProductName==null)) {
                Logger.DLog("something is wrong with this USB connection--not going to try to connect");
                return;
            }
            Logger.DLog("usb device has been attached:{0} {1}", p0.ProductName, p0.DeviceName);
            if (!p0.ProductName.Contains("bravaVoFb", StringComparison.CurrentCultureIgnoreCase)) {
                // The permission request is posted to the main thread rather than made on the
                // callback's thread.
                MainThread.BeginInvokeOnMainThread(() => {
                    MainActivity.Instance.m_usbMonitor.RequestPermission(p0);
                });
            }
        }

        public void OnCancel(Android.Hardware.Usb.UsbDevice p0)
        {

        }

        public void OnConnect(Android.Hardware.Usb.UsbDevice p0, USBMonitor.UsbControlBlock p1, bool p2)
        {
            if (!p0.ProductName.Contains("bravaVoFb", StringComparison.CurrentCultureIgnoreCase)) {
                Logger.DLog("We have USB Permission:usb device onSoftwareConnect:{0}", p0.ProductName);
                App.m_isUSBCameraAttached = true;
                // This control block is not cleared on detach or disconnect; only the attached
                // flag changes there.
                MainActivity.Instance.m_UsbControlBlock = p1;
            }
        }

        public void OnDetach(Android.Hardware.Usb.UsbDevice p0)
        {
            Logger.DLog("usb device has been physically detached:{0}", p0.ProductName);
            App.m_isUSBCameraAttached = false;
            // The null string payload only selects the MessagingCenter overload, so subscribers
            // get the event with no data.
            MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "USBCameraDisconnected", (string)null);
        }

        public void OnDisconnect(Android.Hardware.Usb.UsbDevice p0, USBMonitor.UsbControlBlock p1)
        {
            Logger.DLog("usb device OnSoftwareDisconnect:{0}", p0.ProductName);
        }
    }
}
