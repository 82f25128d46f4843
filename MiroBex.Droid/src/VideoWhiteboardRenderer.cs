/*
 * Renders the VideoWhiteboard element and drives snapshot and rotate requests on the camera
 * previews among its child views. A snap request subscribes to each CameraPreviewRenderer's
 * preview and asks it to capture. When an image arrives, the handler unsubscribes, checks the
 * room's content limit and draws every other child view, scaled, over the camera frame. It then
 * builds an 80 x 60 thumbnail, encodes both images as PNG and hands them to SnapshotUpload.
 * Failures surface through the element's SnapViewFailed event or the room client's content-limit
 * error.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MiroBex;
using MiroBex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Base;
using Android.Graphics;

using Google.Android.Vision.Barcodes;
using Android.Hardware.Camera2;


using Java.Util.Concurrent;

using Android.Hardware;
using Android.OS;
using Xamarin.Forms.Xaml;
using Java.Util.Concurrent.Locks;
using Camera = Android.Hardware.Camera;
using CameraFacing = Android.Hardware.CameraFacing;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MiroBex.VideoWhiteboard), typeof(MiroBex.Droid.VideoWhiteboardRenderer))]
namespace MiroBex.Droid
{
    internal class VideoWhiteboardRenderer : ViewRenderer<VideoWhiteboard, global::Android.Views.View>
    {
        private VideoWhiteboard vwb;
        /// <summary>
        /// Taken from the element on attach; OnSnapImageReady needs it for the content-limit check
        /// and the upload.
        /// </summary>
        private Vclient.RoomClient roomClient;

        public VideoWhiteboardRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged (ElementChangedEventArgs<VideoWhiteboard> e)
        {

            base.OnElementChanged (e);

            // Unsubscribing the old element stops a replaced element from triggering snaps or
            // rotations on this renderer.
            if (e.OldElement != null) {
                e.OldElement.SnapView -= this.OnSnapView;
                e.OldElement.RotateView -= this.onRotateView;
            }


            if (e.NewElement != null) {
                vwb = e.NewElement;
                roomClient = e.NewElement.rmClient;
                e.NewElement.SnapView += this.OnSnapView;
                e.NewElement.RotateView += onRotateView;
            }
        }

        /// <summary>
        /// Every camera preview child is asked to snap, so with several previews the ready handler
        /// runs once per delivered image.
        /// </summary>
        void OnSnapView (object sender, EventArgs e)
        {
            if (ViewGroup != null) {

                for (int i = 0; i < ViewGroup.ChildCount; i++) {
                    CameraPreviewRenderer srv = ViewGroup.GetChildAt (i) as CameraPreviewRenderer;

                    if ((srv != null) && (srv.cameraPreview != null)) {
                        // The subscription is one-shot: OnSnapImageReady removes it, so repeated
                        // snap requests do not stack handlers on a preview that has delivered.
                        srv.cameraPreview.SnapImageReady += this.OnSnapImageReady;
                        srv.cameraPreview.CameraSnap();
                    }
                }
            }
        }

        void onRotateView(object sender, EventArgs e)
        {
            if (ViewGroup != null) {

                for (int i = 0; i < ViewGroup.ChildCount; i++) {
                    CameraPreviewRenderer srv = ViewGroup.GetChildAt (i) as CameraPreviewRenderer;

                    if ((srv != null) && (srv.cameraPreview != null)) {
                        srv.cameraPreview.CameraRotate();
                    }
                }
            }
        }

        void OnSnapImageReady(object sender, CameraPreviewBase.SnapImageDetails e)
        {
            
            CameraPreviewBase cp = sender as CameraPreviewBase;
            if (cp != null) {
                // Removed before any checks, so the handler detaches even when the snap fails or
                // is rejected.
                cp.SnapImageReady -= this.OnSnapImageReady;
            }

            if (e.SnapImage == null) {
                Logger.Log (LogSeverity.Error, LogCategory.VideoStream, "VideoWhiteboardRender.OnSnapImageReady: ERROR - no image for snapshot ");
                vwb.SnapViewFailed?.Invoke(vwb, new EventArgs());
                return;
            }

            // The content-limit check runs before any composing or encoding, so a rejected snap
            // does no PNG work.
            if (!roomClient.IsUnderContentLimit(0)) {
                roomClient.onContentLimitError();
                Logger.Log (LogSeverity.Error, LogCategory.VideoStream,
                    "VideoWhiteboardRender.OnSnapImageReady: Content limit exceeded, cannot create snap - " +
                    @"details: name[{0}], snapshot size[{1} x {2}] ",
                    e.Name,
                    e.SnapImage.Width,
                    e.SnapImage.Height);
                return;
            }

            // Covert Snap Image to Bitmap before extracting bytes
            // Use an Android canvas object (built with the snap image), to compose a complete image from the view group's child views
            if (ViewGroup != null) {
                // The canvas draws straight onto the snapped bitmap, so the overlays become part
                // of e.SnapImage and of the uploaded image.
                Android.Graphics.Canvas canvas = new Android.Graphics.Canvas (e.SnapImage);
                for (int i = 0; i < ViewGroup.ChildCount; i++) {
                    global::Android.Views.View childView = ViewGroup.GetChildAt (i);
                    // Camera preview children are skipped because their frame is already the base
                    // image.
                    if (!(childView is CameraPreviewRenderer)) {
                        Android.Graphics.Bitmap bitmap = Android.Graphics.Bitmap.CreateBitmap (childView.Width, childView.Height, Bitmap.Config.Argb8888);
                        Android.Graphics.Canvas childCanvas = new Android.Graphics.Canvas (bitmap);
                        childView.Draw (childCanvas);

                        // Example: a 1080 x 1920 child over a 640 x 480 snap is scaled to 640 x
                        // 480 and drawn at the origin, so overlays are stretched to the frame
                        // regardless of aspect ratio.
                        Android.Graphics.Bitmap resizedChildBitmap = Android.Graphics.Bitmap.CreateScaledBitmap (bitmap, e.SnapImage.Width, e.SnapImage.Height, true);

                        canvas.DrawBitmap (resizedChildBitmap, 0, 0, null);
                    }
                }
            }


            // The thumbnail is taken after compositing, so it shows the overlays too, and it is
            // always 80 x 60 whatever the snap's aspect ratio.
            Android.Graphics.Bitmap mThumbBitmap = Android.Graphics.Bitmap.CreateScaledBitmap (e.SnapImage, 80, 60, true);

            MemoryStream stream = new MemoryStream ();
            // PNG is lossless, so the quality value 90 has no effect on the output.
            e.SnapImage.Compress (Android.Graphics.Bitmap.CompressFormat.Png, 90, stream);
            byte[] mImageBytes = stream.ToArray ();

            MemoryStream stream2 = new MemoryStream ();
            mThumbBitmap.Compress (Android.Graphics.Bitmap.CompressFormat.Png, 90, stream2);
            byte[] mThumbBytes = stream2.ToArray ();

            Logger.Log (LogSeverity.Info, LogCategory.VideoStream,
                "VideoWhiteboardRender.OnSnapImageReady: ready to upload snap - name[{0}], size[{1} x {2}] ",
                e.Name,
                e.SnapImage.Width,
                e.SnapImage.Height);
            // The width and height passed are those of the full snap, not the thumbnail.
            SnapshotUpload.Instance.Upload (roomClient, e.Name, mImageBytes, mThumbBytes, e.SnapImage.Width, e.SnapImage.Height);

        }


    }
}
