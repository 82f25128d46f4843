/*
 * Provides a camera preview view built from two stacked children: a Camera2Surface that does the
 * camera work, and a transparent SurfaceView drawn above it. Snap, zoom, light, face detection and
 * camera-info requests are forwarded to the Camera2Surface. OpenCamera, CameraRotate and Stop do
 * nothing here. OnLayout sizes both children to fill the whole view.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;

using Android.Media;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Nio;
using Java.Util;


namespace MiroBex.Droid.MRCamera2
{
    internal class Camera2Preview : CameraPreviewBase
    {

        Camera2Surface _view;
        public SurfaceView mDrawingView;

        /// <summary>
        /// Used when the runtime wraps an existing Java instance. It creates no children, which is
        /// why OnLayout checks both fields for null.
        /// </summary>
        public Camera2Preview(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public Camera2Preview(Context ctx, CameraPreviewRenderer r)
            : base(ctx, r)
        {
            _view = new Camera2Surface(ctx, this);
            AddView(_view);

            // A transparent format plus SetZOrderOnTop places this surface's window above the
            // camera surface, so drawings on it overlay the preview.
            mDrawingView = new SurfaceView(Context);
            mDrawingView.Holder.SetFormat(Format.Transparent);
            mDrawingView.DrawingCacheBackgroundColor = Color.Transparent;
            mDrawingView.SetZOrderOnTop(true);
            AddView(mDrawingView);
        }

        public override void OpenCamera()
        {
        }

        public override void CameraSnap()
        {
            _view.TakePhoto();
        }

        public override void CameraRotate()
        {

        }

        public override void CameraFaceDetect(bool isEnable)
        {

            _view.SetFaceDetection(isEnable);

            if (mDrawingView != null)
            {
                // LockCanvas can return null while the surface is not ready. In that case the
                // clear is skipped.
                Canvas canvas = mDrawingView.Holder.LockCanvas();
                if (canvas != null)
                {
                    // Clear mode erases everything drawn earlier, so toggling detection leaves an
                    // empty overlay.
                    canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);
                    mDrawingView.Holder.UnlockCanvasAndPost(canvas);
                }
            }
        }

        public override void CameraZoom(int arg)
        {
            _view.SetZoomLevel(arg);
        }

        public override void EnableLight(bool isEnable)
        {
            _view.EnableFlash(isEnable);
        }

        public override void Stop()
        {

        }

        public override void RequestCameraInfo()
        {
            _view.RequestCameraInfo();
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int msw, msh;
            // Exactly specs force each child to the view's own size. For example, with l=0 and
            // r=1080, the width is exactly 1080, and the child is laid out at local position 0,0.
            msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
            if (_view != null)
            {
                _view.Measure(msw, msh);
                _view.Layout(0, 0, r - l, b - t);
            }
            if (mDrawingView != null)
            {
                mDrawingView.Measure(msw, msh);
                mDrawingView.Layout(0, 0, r - l, b - t);
            }
        }

    }
}
