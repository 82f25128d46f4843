/*
 * Defines the common surface that each camera preview view implements, so the renderer can drive
 * USB, Camera2 or legacy previews through one type. Implementations report captured pictures back
 * through the SnapImageReady event.
 */
using System;
using Base;

namespace MiroBex.Droid
{
    public abstract class CameraPreviewBase : Android.Views.ViewGroup
    {
        public CameraPreviewRenderer _renderer;

        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);
        public abstract void OpenCamera();
        public abstract void EnableLight(bool isEnable);
        public abstract void CameraSnap();
        public abstract void CameraRotate();
        public abstract void CameraFaceDetect(bool isEnabled);
        public abstract void CameraZoom(int level);
        public abstract void Stop();
        public abstract void RequestCameraInfo();

        public event EventHandler<SnapImageDetails> SnapImageReady;

        public class SnapImageDetails : EventArgs
        {
            public string Name;
            public Android.Graphics.Bitmap SnapImage;
        }

        /// <summary>
        /// Subclasses call this because C# lets only the declaring class invoke an event; with no
        /// subscribers the null-conditional call does nothing.
        /// </summary>
        public void RaiseSnapImageReady(object sender, SnapImageDetails sbd)
        {
            this.SnapImageReady?.Invoke(sender, sbd);
        }

        public bool NeedKeyFrame { get; set; }
        public Vclient.RoomClient roomClient { get; set; }
        public Android.Hardware.CameraFacing cameraFacing { get; set; }
        public bool m_faceDetectionMode { get; set; }

        /// <summary>
        /// Used by the Xamarin.Android runtime when it wraps an existing Java peer.
        /// </summary>
        public CameraPreviewBase(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public CameraPreviewBase(Android.Content.Context ctx, CameraPreviewRenderer r) : base(ctx)
        {
            _renderer = r;
        }
    }
}
