/*
 * Provides QR scanning to the shared UI through the Xamarin.Forms dependency service, using the
 * ZXing mobile scanner on the current main activity's application. ScanAsync races the scan
 * against a ten-second delay. It returns the scanned text, or an empty string when the scan yields
 * no result or time runs out.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MyRoomUtil;
using Android.Graphics;
using Java.Nio;
using ZXing.Common;
using ZXing.Mobile;
using Base;

[assembly: Xamarin.Forms.Dependency(typeof(MiroBex.Droid.QrScanningService))]
namespace MiroBex.Droid
{
    public class QrScanningService : IQrScanningService
    {
        async Task<string> IQrScanningService.ScanAsync()
        {
            MobileBarcodeScanner.Initialize(MainActivity.Instance.Application);

            // setup scanning settings
            var options = new MobileBarcodeScanningOptions();

            //create the scanner instance, with the default overlay of cross-hairs
            var scanner = new MobileBarcodeScanner();

            string sQrStr = "";
            //scan the data and hende the first event
            Logger.DLog("QrScanningService.ScanAsync() start scanning with timeout of 10 seconds...");

            int timeoutSecs = 10;
            var task = scanner.Scan(options);
            // Whichever task finishes first decides the outcome. On timeout the scanner is
            // cancelled, and the empty result looks the same as a scan that returned nothing.
            if (await Task.WhenAny(task, Task.Delay(timeoutSecs * 1000)) == task)
            {
                // task completed within timeout
                sQrStr = task.Result?.Text ?? ""; 
            }
            else
            {  
                // timeout logic
                Logger.DLog("QrScanningService.ScanAsync() canceling scanning...");
                scanner.Cancel();
                sQrStr = "";
            }
            
            Logger.DLog("QrScanningService.ScanAsync() scanning done. result text[{0}] ", sQrStr );
            return sQrStr;
        }
    }
}
