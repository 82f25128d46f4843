/*
 * Xamarin.Forms renderer that puts a native camera preview behind the shared CameraPreview element
 * and relays camera commands to it. The constructor subscribes to RoomPage messages that forward
 * to whichever preview exists. OnElementChanged creates the preview once, choosing a USB, Camera2
 * or legacy implementation, then copies the room client, facing and face-detection settings into
 * it and opens the camera. Dispose removes the subscriptions and stops the preview. The size
 * properties pass through to the element, so preview code can read and write them via the
 * renderer.
 */
using System;
using Android.Content;
using Android.Runtime;
using MiroBex;
using Xamarin.Forms.Platform.Android;
using Base;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MiroBex.CameraPreview), typeof(MiroBex.Droid.CameraPreviewRenderer))]
namespace MiroBex.Droid
{
    public class CameraPreviewRenderer : ViewRenderer<MiroBex.CameraPreview, CameraPreviewBase>
    {
        /// <summary>
        /// Reads give 0 and writes are dropped while no element is attached; the three size
        /// properties below behave the same way.
        /// </summary>
        public int vidw
        {
            get
            {
                return Element == null ? 0 : Element.vidw;
            }
            set
            {
                if (Element != null)
                    Element.vidw = value;
            }
        }

        public int vidh
        {
            get
            {
                return Element == null ? 0 : Element.vidh;
            }
            set
            {
                if (Element != null)
                    Element.vidh = value;
            }
        }

        public int scaledChildWidth
        {
            get
            {
                return Element == null ? 0 : Element.scaledChildWidth;
            }
            set
            {
                if (Element != null)
                    Element.scaledChildWidth = value;
            }
        }

        public int scaledChildHeight
        {
            get
            {
                return Element == null ? 0 : Element.scaledChildHeight;
            }
            set
            {
                if (Element != null)
                    Element.scaledChildHeight = value;
            }
        }

        /// <summary>
        /// Refers to the same object as Control once SetNativeControl has run, and stays null until
        /// the first OnElementChanged, so every message handler checks it.
        /// </summary>
        public CameraPreviewBase cameraPreview = null;
        private bool m_disposed = false;

        public CameraPreviewRenderer()
        {
            // Messages that arrive before the preview exists are dropped; the string payload is
            // ignored and only the flag is set.
            Base.MessagingCenterX.Subscribe<RoomPage, string>(this, "NeedKeyFrame", (sender, arg) =>
            {
                if (cameraPreview != null)
                    cameraPreview.NeedKeyFrame = true;
            });

            Base.MessagingCenterX.Subscribe<RoomPage, bool>(this, "Enable_Light", (sender, arg) =>
            {
                if (cameraPreview != null)
                    cameraPreview.EnableLight(arg);
            });

            Base.MessagingCenterX.Subscribe<RoomPage>(this, "Camera_Snap", (sender) =>
            {
                if (cameraPreview != null)
                    cameraPreview.CameraSnap();
            });

            // The bool payload is ignored, so any Camera_Stop message stops the preview.
            Base.MessagingCenterX.Subscribe<RoomPage, bool>(this, "Camera_Stop", (sender, arg) =>
            {
                if (cameraPreview != null)
                    cameraPreview.Stop();
            });

            Base.MessagingCenterX.Subscribe<RoomPage, bool>(this, "Camera_Face_Detect", (sender, arg) =>
            {
                if (cameraPreview != null)
                    cameraPreview.CameraFaceDetect(arg);
            });

            Base.MessagingCenterX.Subscribe<RoomPage, int>(this, "Camera_Zoom", (sender, arg) =>
            {
                if (cameraPreview != null)
                    cameraPreview.CameraZoom(arg);
            });

            Base.MessagingCenterX.Subscribe<RoomPage>(this, "RequestCameraToastInfo", (sender) =>
            {
                if (cameraPreview != null)
                    cameraPreview.RequestCameraInfo();
            });
        }

        /// <summary>
        /// Camera2 needs the setting and, when an element is given, hardware support for the room
        /// client's best compatible encoder; with no element the encoder check is skipped and the
        /// setting alone decides.
        /// </summary>
        private static bool OkToUseCamera2(MiroBex.CameraPreview preview)
        {
            if (!Settings.IsCamera2APIInUse)
                return false;
            if (preview == null)
                return true;
            return DroidEncoder.IsCodecSupportedInHardware(preview.roomClient.getBestCompatibleEncoder());
        }
/*
  OnElementChanged is called after the formsView's initial creation and when
  the formsView's page is popped off the stack.
*/
        protected override void OnElementChanged(ElementChangedEventArgs<MiroBex.CameraPreview> e)
        {
            base.OnElementChanged(e);

            CameraPreviewBase cpb = null;
            // Control is null only on the first call, so the native view is built once and kept
            // when the element changes.
            if (Control == null)
            {
                /*
                 * App.m_isUSBCameraAttached indicates whether the usb hardware is attached.
                 */
                if (Vclient.VSettings.load(false).IsUSBVideoEnabled && MainActivity.Instance.m_UsbControlBlock != null && App.m_isUSBCameraAttached)
                {
                    // USB capture is chosen when it is enabled in settings, the activity holds a
                    // USB control block and the device is attached; otherwise Camera2 or the
                    // legacy preview is used.
                    cpb = new CameraUsbPreview(Context, this);
                }
                else
                {
                    if (OkToUseCamera2(e.NewElement))
                        cpb = new Droid.MRCamera2.Camera2Preview(Context, this);
                    else
                        cpb = new CameraPreview(Context, this);
                }
                if (cpb is Droid.MRCamera2.Camera2Preview)
                    Logger.DLog("Using Camera2 API");
                SetNativeControl(cpb);
                cameraPreview = cpb;
            }

            if (e.OldElement != null)
            {
                Logger.DLog(" --- OnElementChanged: OldElement CameraPreviewRenderer -----");
            }

            if (e.NewElement != null)
            {
                Logger.DLog(" --- OnElementChanged: NewElement CameraPreviewRenderer -----");

                try
                {
                    cameraPreview.roomClient = e.NewElement.roomClient;
                    // The element's facing value is cast directly to the Android enum, which
                    // relies on both using the same numeric values.
                    cameraPreview.cameraFacing = (Android.Hardware.CameraFacing)e.NewElement.cameraFacing;
                    cameraPreview.m_faceDetectionMode = e.NewElement.faceDetectionMode;
                    // The settings are copied before OpenCamera so the implementation sees them
                    // when it starts; any exception is only logged, leaving the view without an
                    // open camera.
                    cameraPreview.OpenCamera();
                }
                catch (Exception ex)
                {
                    Logger.DLog("Camera is probably in use. {0}", ex.Message);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The flag keeps a second Dispose from repeating the unsubscribes and stopping the
            // preview again.
            if (!m_disposed)
            {
                m_disposed = true;

                // Every message subscribed in the constructor is removed with matching type
                // arguments before the preview is stopped.
                Base.MessagingCenterX.Unsubscribe<RoomPage, string>(this, "NeedKeyFrame");
                Base.MessagingCenterX.Unsubscribe<RoomPage, bool>(this, "Enable_Light");
                Base.MessagingCenterX.Unsubscribe<RoomPage, bool>(this, "Camera_Face_Detect");
                Base.MessagingCenterX.Unsubscribe<RoomPage>(this, "Camera_Snap");
                Base.MessagingCenterX.Unsubscribe<RoomPage, bool>(this, "Camera_Stop");
                Base.MessagingCenterX.Unsubscribe<RoomPage, int>(this, "Camera_Zoom");
                Base.MessagingCenterX.Unsubscribe<RoomPage>(this, "RequestCameraToastInfo");
                Base.MessagingCenterX.verify(null, this);

                cameraPreview.Stop();
            }
            base.Dispose(disposing);
        }
    }
}
