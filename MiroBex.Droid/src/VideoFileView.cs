/*
 * Plays one video file from fullPath in a child FileVideoView using Android's MediaPlayer. The
 * player is created when the child's surface is created and released when it is destroyed, so
 * fullPath and itemName must be set before the surface appears. Start, restart and resume all work
 * through seeks: OnSeekComplete starts playback after every completed seek. saveLocation carries
 * the paused position into the next OnStartVideo. On completion the position is reset and the app
 * is notified through MessagingCenter. Layout scales the surface from videoW and videoH to keep
 * the video's aspect ratio.
 */
using System;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Display;
using Android.Media;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Base;
using Java.Lang;
using Java.Nio;

namespace MiroBex.Droid
{
    public sealed class VideoFileView : ViewGroup, ISurfaceHolderCallback, MediaPlayer.IOnSeekCompleteListener, MediaPlayer.IOnErrorListener
    {                 
        public MediaPlayer mediaPlayer;
        private SynchronizationContext m_syncContext = null;
        public bool m_disposed = false;

        private FileVideoView mSurfaceView;
        private ISurfaceHolder mHolder;
        public int videoW;
        public int videoH;
        public string itemName;
        public string fullPath;
        /// <summary>
        /// The position in milliseconds that OnStartVideo seeks to. Pausing sets it and completion
        /// sets it back to zero.
        /// </summary>
        int saveLocation;

        public VideoFileView(Context context): base (context)
        {
            Logger.DLog(" --- new VideoFileView-----");
            Logger.DLog("---  VideoFileView thread ID: {0}", System.Threading.Thread.CurrentThread.ManagedThreadId);

            m_syncContext = SynchronizationContext.Current;

            mSurfaceView = new FileVideoView(context, this);
            AddView(mSurfaceView);

            mHolder = mSurfaceView.Holder;
            // This view receives the surface's callbacks, and those callbacks drive the player's
            // creation and release.
            mHolder.AddCallback(this);
            saveLocation = 0;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            Logger.DLog("VideoFileView:OnLayout changed={0} l={1} t={2} r={3} b={4}",
            changed, l, t, r, b);

            // hence Measure the size so that it is Laid out/rendered such that it appears on the screen.
            int wspec = MeasureSpec.MakeMeasureSpec((r - l), MeasureSpecMode.Exactly);
            int hspec = MeasureSpec.MakeMeasureSpec((b - t), MeasureSpecMode.Exactly);

            if (mSurfaceView != null)
            {
                mSurfaceView.Measure(wspec, hspec);

                // fill the whole screen 
                mSurfaceView.Layout(0, 0, (r - l), (b - t));

                // keepAspectRatio...
                float nw = (float)Width / (float)videoW;
                // nw and nh are the scales that fit the video to the view's width and height.
                // videoW and videoH must be non-zero here, or the float divisions give infinite or
                // NaN scales.
                float nh = (float)Height / (float)videoH;
                float nw2 = (float)Width / (float)videoH;
                float nh2 = (float)Height / (float)videoW;
                float newScale = (float) 1.0;
                // In landscape the video is scaled to fill the height unless that would overflow
                // the width, in which case the smaller scale is used; portrait mirrors this with
                // the width. For example, a 1920x1080 view with 1440x1080 video gives nh = 1.0;
                // 1440 does not exceed 1920, so the surface is 1440x1080.
                if (Width>Height)
                {
                    if ((nh * videoW)>Width)
                        newScale = System.Math.Min(nw, nh);
                    else
                        newScale = nh;
                } else
                {
                    if ((nw * videoH)>Height)
                        newScale = System.Math.Min(nw, nh);
                    else
                        newScale = nw;
                }

                int newW = (int)(videoW * newScale);
                int newH = (int)(videoH * newScale);

                // These bounds replace the full-size Layout above. The vertical offset is centred
                // in portrait and the horizontal offset in landscape.
                if (Width < Height) // portrait
                {
                    mSurfaceView.SetLeftTopRightBottom(Width - newW, (Height - newH) / 2, newW, (Height - newH) / 2 + newH);
                }
                else // landscape
                {
                    mSurfaceView.SetLeftTopRightBottom((Width - newW) / 2, Height - newH, (Width - newW) / 2 + newW, newH);
                }
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width = 0, height = 0;
            width = ResolveSize(SuggestedMinimumWidth, widthMeasureSpec);
            height = ResolveSize(SuggestedMinimumHeight, heightMeasureSpec);
            // The measured size reported is the video's own size, not one taken from the parent's
            // specs.
            SetMeasuredDimension(videoW, videoH);
        }

        public void OnStartVideo()
        {
            if (mediaPlayer!=null)
            {
                // The title card is cleared before seeking so the video is visible once
                // OnSeekComplete starts playback.
                mSurfaceView.SetTitle("");
                mSurfaceView.Invalidate();

                // Closest mode seeks to the frame at saveLocation rather than a nearby sync frame.
                // OnSeekComplete then calls Start.
                mediaPlayer.SeekTo(saveLocation, MediaPlayerSeekMode.Closest);
                Logger.DLog("media player seeking to {0}", saveLocation);
            }
        }

        public void OnRenameVideo(string title)
        {
            itemName = title;
            if (mSurfaceView!=null)
            {
                mSurfaceView.SetTitle(title);
                // The card is invalidated only when the player is not playing, so the new title is
                // repainted over a stopped frame.
                if ((mediaPlayer!=null) && (!mediaPlayer.IsPlaying))
                {
                    mSurfaceView.Invalidate();
                }
            }
        }

        public void OnRestartVideo()
        {
            if (mediaPlayer!=null)
            {
                mSurfaceView.SetTitle("");
                mSurfaceView.Invalidate();

                // OnSeekComplete restarts playback from zero. saveLocation is left alone, so a
                // later OnStartVideo still goes to the last pause point.
                mediaPlayer.SeekTo(0);
            }
        }

        public void OnPauseVideo()
        {
            if (mediaPlayer!=null)
            {
                mediaPlayer.Pause();
                // The position is read after Pause, so OnStartVideo resumes exactly where playback
                // stopped.
                saveLocation = mediaPlayer.CurrentPosition;
                Logger.DLog("media player paused at {0}", mediaPlayer.CurrentPosition);
            }
            else
            {
                Logger.DLog("media player deleted");
            }
        }

        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Android.Graphics.Format format, int width, int height)
        {
            Logger.DLog("VideoFileView SurfaceChanged");
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            Logger.DLog("VideoFileView SurfaceCreated");

            // There is one player per surface lifetime. SurfaceDestroyed nulls the field, so a
            // recreated surface builds a new player.
            if (mediaPlayer == null)
            {
                mediaPlayer = new MediaPlayer();
                mediaPlayer.Prepared += OnPrepared;

                mediaPlayer.SetDataSource(fullPath);
                // Preparation runs asynchronously, and the Prepared handler only logs. Playback
                // starts when a later seek completes, not when preparation finishes.
                mediaPlayer.PrepareAsync();

                mediaPlayer.SetDisplay(mHolder);

                mediaPlayer.Completion += OnCompletion;
                mediaPlayer.Info += OnInfo;
                mediaPlayer.Error += OnError;
                // itemName is shown as the title card until OnStartVideo or OnRestartVideo clears
                // it.
                mSurfaceView.SetTitle(itemName);
                mSurfaceView.Invalidate();
                mediaPlayer.SetOnSeekCompleteListener(this);
                mediaPlayer.SetOnErrorListener(this);
            }
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            try
            {
                // Stop throws IllegalStateException when the player is in a state that cannot be
                // stopped. The exception is caught so Release still runs.
                mediaPlayer.Stop();
            }
            catch (Java.Lang.IllegalStateException)
            {
                Logger.DLog("media player could not be stopped in its current state");
            }
            mediaPlayer.Release();
            // Nulling the field lets SurfaceCreated create a fresh player and turns the playback
            // methods into no-ops until then.
            mediaPlayer = null;
        }

        public void OnInfo(object sender, EventArgs e)
        {
            MediaPlayer.InfoEventArgs inArgs = (MediaPlayer.InfoEventArgs)e;
            Logger.DLog("event info = {0}", inArgs.What);
        }

        public void OnError(object sender, EventArgs e)
        {
            Logger.DLog("in mediaplayer error:{0}", e.ToString());

        }

        public void OnPrepared(object sender, EventArgs e)
        {
            Logger.DLog("in mediaplayer OnPrepared:{0}", e.ToString());
        }


        public void OnCompletion(object sender, EventArgs e)
        {
            // Resetting the position makes the next OnStartVideo play from the beginning.
            saveLocation = 0;
            // The cast requires Application.Current to be a MiroBex.App; any other type throws
            // InvalidCastException.
            Xamarin.Forms.MessagingCenter.Send<MiroBex.App>((MiroBex.App)Xamarin.Forms.Application.Current, "VideoFileEnded");
        }

        public void OnSeekComplete(MediaPlayer mp)
        {
            // Every completed seek starts playback, including those issued by OnStartVideo and
            // OnRestartVideo.
            mp.Start();
        }

        public bool OnError(MediaPlayer mp, [GeneratedEnum] MediaError what, int extra)
        {
            Logger.DLog("Android MediaPlayer error {0} {1}", what, extra);
            // Returning true marks the error as handled, and MediaPlayer then does not invoke the
            // completion callback for it.
            return true;
        }
    }
}
