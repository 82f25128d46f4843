/*
 * Xamarin.Forms renderer that backs the shared VideoFileView element with the Android
 * VideoFileView control and forwards the element's start, pause, restart and rename events to it.
 * When a new element is attached, it copies the item name and reads the width and height of a
 * fixed temporary MP4 in the device storage folder, so the metadata read expects that file to be
 * in place before the element is shown.
 */
using System;
using System.ComponentModel;
using Android.Widget;


using Base;

using MiroBex;
using MiroBex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static System.Net.Mime.MediaTypeNames;
using Android.Media;
using MediaController = Android.Widget.MediaController;
using Uri = Android.Net.Uri;


[assembly: Xamarin.Forms.ExportRenderer(typeof(MiroBex.VideoFileView), typeof(MiroBex.Droid.VideoFileViewRenderer))]
namespace MiroBex.Droid
{
	public class VideoFileViewRenderer : ViewRenderer<global::MiroBex.VideoFileView, Droid.VideoFileView>
	{
        private Droid.VideoFileView videoFileView;


		protected override void OnElementChanged (ElementChangedEventArgs<MiroBex.VideoFileView> e)
		{
			base.OnElementChanged (e);

			// The native control is created once and kept when the element is swapped.
			if (this.Control == null) {
                videoFileView = new Droid.VideoFileView (Context);

                SetNativeControl (videoFileView);
			}

			if (e.OldElement != null) {
                Logger.DLog(" --- OnElementChanged: OldElement  VideoFileViewRenderer-----");
			}

			if (e.NewElement != null) {
                Logger.DLog(" --- OnElementChanged: NewElement VideoFileViewRenderer -----");
                e.NewElement.StartVideo += this.OnStartVideo;
                e.NewElement.PauseVideo += this.OnPauseVideo;
                e.NewElement.RestartVideo += this.OnRestartVideo;
                e.NewElement.RenameVideo += this.OnRenameVideo;

                // The item name is copied before the metadata read fills in the size and path.
                videoFileView.itemName = e.NewElement.m_itemName;
                GetVideoMetaData();
			}
		}

        /// <summary>
        /// Get information about video,
        /// width, height do not match Samsung S9 values
        /// </summary>
        private void GetVideoMetaData()
        {
            // Always reads "myroom-temp.mp4" in the storage directory, whatever the element's item
            // name.
            string directory = BaseDevice.CreateNewInstance().GetStorageDir();
            String fullPath = System.IO.Path.Combine(directory, "myroom-temp.mp4");

            //MediaMetadataRetriever makes it easy to pull frames at known locations from media files, such as video files.
            MediaMetadataRetriever retriever = new MediaMetadataRetriever();
            retriever.SetDataSource(fullPath);
            // ExtractMetadata returns each dimension as a decimal string, which is parsed into the
            // control's width and height.
            videoFileView.videoW = int.Parse(retriever.ExtractMetadata(MetadataKey.VideoWidth));
            videoFileView.videoH = int.Parse(retriever.ExtractMetadata(MetadataKey.VideoHeight));
            videoFileView.fullPath = fullPath;
            // Release frees the retriever's native resources once both values are read.
            retriever.Release();

            Logger.DLog("Meta Data video file w:{0} h:{1}", videoFileView.videoW, videoFileView.videoH);
        }

        void OnStartVideo(object sender, EventArgs e)
        {
            videoFileView?.OnStartVideo();
        }

        void OnPauseVideo(object sender, EventArgs e)
        {
            videoFileView?.OnPauseVideo();
        }

        void OnRestartVideo(object sender, EventArgs e)
        {
            videoFileView?.OnRestartVideo();
        }

        void OnRenameVideo(object sender, EventArgs e)
        {
            // Only a RoomPage sender carries the new name; other senders are ignored, and the name
            // comes from the page's own VideoFileView rather than this renderer's element.
            RoomPage roomPage = sender as RoomPage;
            if (roomPage != null) {
                if (roomPage.m_videoFileView != null) {
                    this.videoFileView?.OnRenameVideo(roomPage.m_videoFileView.m_itemName);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Dropping the reference turns the forwarding handlers into no-ops if events still
            // arrive after disposal.
            this.videoFileView = null;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == "IsInForeground") {
                if (this.videoFileView != null) {
                    _ = ((MiroBex.VideoFileView)sender).IsInForeground;
                }
            }
        }

    }
}
