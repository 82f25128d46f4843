/*
 * Captures the device screen through MediaProjection into an ImageReader, converts each RGBA frame
 * to YUV in native code, and posts the frames to an H.264 DroidEncoder. Start asks the user for
 * capture permission through the activity when no projection exists. HandleActivityResult then
 * starts the screen-share service and, 100 ms later, gets the projection and calls
 * StartScreenShare. That method subscribes to key-frame requests, announces the new status, and
 * builds the reader, the virtual display and the encoder. Stop tears all of this down, stops the
 * service and announces the status again.
 */
using System;
using System.Linq;

using Android.Graphics;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Media.Projection;
using Android.Hardware.Display;
using Android.Media;
using Vclient;

namespace MiroBex.Droid
{
    public class ScreenShare : View, ImageReader.IOnImageAvailableListener
    {
        Context mContext;
        MainActivity mMainActivity;
        RoomClient mRoomClient;

        DroidEncoder mEncoder;

        // used to save the device screen size
        int mScreenDensity;
        int mDisplayWidth;
        int mDisplayHeight;

        // used to manage the media projection
        MediaProjectionManager mProjectionManager; 
        MediaProjection mMediaProjection; 
        /// <summary>
        /// HandleActivityResult ignores any result whose request code is not this value.
        /// </summary>
        public static int REQ_CODE_REQUEST_MEDIA_PROJECTION = 200;

        ImageReader mImageReader;
        Surface mSurface;
        VirtualDisplay mVirtualDisplay;

        Intent mStartServiceIntent;
        Intent mStopServiceIntent;

        public bool IsSharingScreen { get; private set; } = false;

        public ScreenShare(Context context,
                            MainActivity mainActivity,
                            RoomClient roomClient):base(context)
        {
            mContext = context;
            mMainActivity = mainActivity;
            mRoomClient = roomClient;
            mProjectionManager = (MediaProjectionManager)(mContext.GetSystemService(Context.MediaProjectionService));

            mStartServiceIntent = new Intent(mContext, typeof(ScreenShareService));
            mStartServiceIntent.SetAction("MiroBex.action.START_SCREEN_SHARE_SERVICE");
            mStartServiceIntent.PutExtra("MiroBex.extra.ROOM_NAME", roomClient.defaultRoomName);

            mStopServiceIntent = new Intent(mContext, typeof(ScreenShareService));
            mStopServiceIntent.SetAction("MiroBex.action.STOP_SCREEN_SHARE_SERVICE");
        }

        /// <summary>
        /// Calling this while already sharing does nothing. Stop sets mMediaProjection to null, so
        /// each start after a Stop asks for permission again.
        /// </summary>
        public void Start()
        {
            Base.Logger.DLog("ScreenShare.Start - mScreenSharing? {0} ", IsSharingScreen);

            if (IsSharingScreen)
                return;

            if (mMediaProjection == null)
            {
                Base.Logger.DLog("ScreenShare.Start - request permission");
                mMainActivity.StartActivityForResult(mProjectionManager.CreateScreenCaptureIntent(),
                    REQ_CODE_REQUEST_MEDIA_PROJECTION);
            }
            else
                StartScreenShare();
        }

        /// <summary>
        /// Every release step checks for null first, so Stop also works when sharing never began,
        /// as on a denied permission. The encoder is stopped before the projection, display and
        /// reader that feed it are released.
        /// </summary>
        public void Stop()
        {
            IsSharingScreen = false;
            Base.MessagingCenterX.Unsubscribe<RoomPage, String>(this, "NeedKeyFrame");

            if (mEncoder != null)
            {
                mEncoder.m_isRestart = false;
                mEncoder.Stop();
                mEncoder = null;
            }

            if (mMediaProjection != null)
            {
                mMediaProjection.Stop();
                mMediaProjection = null;
            }

            if (mVirtualDisplay != null)
            {
                mVirtualDisplay.Release();
                mVirtualDisplay = null;
            }

            mSurface = null;

            if (mImageReader != null)
            {
                mImageReader.Close();
                mImageReader = null;
            }

            mContext.StopService(mStopServiceIntent);

            // Sends false to anything that listens for the status change.
            Xamarin.Forms.MessagingCenter.Send<App, Boolean>((App)Xamarin.Forms.Application.Current, "ShareScreenStausChanged", IsSharingScreen);
        }

        public void HandleActivityResult(int requestCode, Result resultVal, Intent data)
        {
            if (requestCode != REQ_CODE_REQUEST_MEDIA_PROJECTION)
                return;

            if (resultVal != Result.Ok)
            {
                Base.Logger.DLog("Cannot do screen share ");
                Stop();
            }
            else
            {
                // On Android O and later, the service is started with StartForegroundService.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    Base.Logger.DLog("StartForegroundSrv: Build.VERSION.SdkInt = {0} - start foreground service", Build.VERSION.SdkInt);
                    mContext.StartForegroundService(mStartServiceIntent);
                }
                else
                {
                    Base.Logger.DLog("StartForegroundSrv: Build.VERSION.SdkInt = {0} - start service", Build.VERSION.SdkInt);
                    mContext.StartService(mStartServiceIntent);
                }
                

                // The projection is fetched only after the service start has been requested and
                // 100 ms have passed. A Handler created without a looper runs the callback on the
                // current thread's looper.
                var handler = new Handler();
                handler.PostDelayed(() => {
                    mMediaProjection = mProjectionManager.GetMediaProjection((int)resultVal, data);
                    StartScreenShare();

                }, 100);
            }
        }

        void StartScreenShare()
        {
            Base.Logger.DLog("ScreenShare.StartScreenShare");

            if (mMediaProjection == null)
                return;

            // Subscribed at each start, because Stop drops the subscription.
            Base.MessagingCenterX.Subscribe<RoomPage, String>(this, "NeedKeyFrame", (sender, arg) =>
            {
                if (IsSharingScreen && mEncoder != null)
                {
                    Base.Logger.DLog("ScreenShare - get a key frame ");
                    mEncoder.NeedKeyFrame = true;
                }
            });

            // The status is set and broadcast before the capture objects exist, so the key-frame
            // handler must also check that mEncoder is not null.
            IsSharingScreen = true;
            Xamarin.Forms.MessagingCenter.Send<App, Boolean>((App)Xamarin.Forms.Application.Current, "ShareScreenStausChanged", IsSharingScreen);

            Android.Util.DisplayMetrics metrics = new Android.Util.DisplayMetrics();
            mMainActivity.WindowManager.DefaultDisplay.GetMetrics(metrics);
            Base.Logger.DLog(" metrics - width = {0}, ht = {1} ", metrics.WidthPixels, metrics.HeightPixels);

            // The display metrics give only the density. The capture size is fixed at 800×800
            // whatever the real screen size is.
            mScreenDensity = (int)(metrics.DensityDpi);

            int checkSize = 800;
            mDisplayWidth = checkSize;
            mDisplayHeight = checkSize;

            if (mImageReader == null)
            {
                // The reader holds at most 5 images, so each acquired image must be closed, which
                // OnImageAvailable does in its finally block.
                mImageReader = ImageReader.NewInstance(mDisplayWidth, mDisplayHeight, (Android.Graphics.ImageFormatType)Android.Graphics.Format.Rgba8888, 5);
                mImageReader.SetOnImageAvailableListener(this, null);

                mSurface = mImageReader.Surface;
            }

            mVirtualDisplay = CreateVirtualDisplay();
            createEncoder();
            // The encoder gets the same 800×800 size and an NV21 format, which matches the W×H×3/2
            // frames that OnImageAvailable produces.
            this.mEncoder.Start(mDisplayWidth, mDisplayHeight, Android.Graphics.ImageFormatType.Nv21);
        }

        VirtualDisplay CreateVirtualDisplay()
        {
            // The display mirrors the screen at the fixed size onto the reader's surface, and each
            // rendered frame calls OnImageAvailable.
            return mMediaProjection.CreateVirtualDisplay("ScreenSharing", mDisplayWidth, mDisplayHeight,
                    mScreenDensity, (Android.Views.DisplayFlags)Android.Hardware.Display.VirtualDisplayFlags.AutoMirror, mSurface,
                    null, null);
        }

        void createEncoder()
        {
            // An existing encoder is reused; only a new one gets the screen-stream settings and 30
            // fps.
            if (this.mEncoder == null)
            {
                this.mEncoder = new DroidEncoder(mRoomClient, Base.Util.MediaCodec.MC_H264);
                this.mEncoder.m_isRestart = false;
                this.mEncoder.m_faceDetectionMode = false;
                this.mEncoder.mStreamType = Base.Util.StreamType.Screen;
                this.mEncoder.FrameRate = 30;
                this.mEncoder.Rotation = Base.Util.Rotation.Rotation_0;
            }
        }


        [System.Runtime.InteropServices.DllImport("MyRoomNativeAndroid")]
        static extern void Rgba_8888toYuv(IntPtr src_rbga, IntPtr dst_yuv, int width, int height, int pixelStride, int rowStride);

        public void OnImageAvailable(ImageReader reader)
        {
            Image image = null;
            try
            {
                // AcquireLatestImage skips any older frames still queued, so a slow conversion
                // drops frames rather than falling behind.
                image = reader.AcquireLatestImage();

                if (image != null)
                {
                    if (image.GetPlanes()[0].Buffer == null)
                    {
                        Base.Logger.DLog("ScreenShare.OnImageAvailable: no image data");
                        // Returning here still runs the finally block, so the image is closed.
                        return;
                    }

                    // Rows can be padded, so rowStride can exceed width × pixelStride. Both
                    // strides go to the native converter so it can walk the rows correctly.
                    int pixelStride = image.GetPlanes()[0].PixelStride;
                    int rowStride = image.GetPlanes()[0].RowStride;

                    Java.Nio.ByteBuffer buffer = image.GetPlanes()[0].Buffer;
                    byte[] data = new byte[buffer.Remaining()];
                    buffer.Get(data);

                    // A 4:2:0 YUV frame needs a full-size Y plane plus chroma at half that size:
                    // for 800×800 this is 640000 + 320000 = 960000 bytes.
                    byte[] dst_data = new byte[image.Width * image.Height * 3 / 2];

                    unsafe
                    {
                        // Pinning both arrays keeps their addresses fixed while the native code
                        // reads and writes them.
                        fixed (byte* psrc_data = data)
                        fixed (byte* pdst_data = dst_data)
                        {
                            IntPtr src_rgba = (IntPtr)psrc_data;
                            IntPtr dst_yuv = (IntPtr)pdst_data;

                            Rgba_8888toYuv(src_rgba, dst_yuv, image.Width, image.Height, pixelStride, rowStride);
                        }

                    }

                    data = null;
                    SendFrame(dst_data);
                }
            }
            catch (System.Exception e)
            {
                // On any exception the frame is logged and dropped, and capture carries on with
                // the next image.
                Base.Logger.DLog("ScreenShare.OnImageAvailable: EXCEPTION = {0} ", e.Message);
            }
            finally
            {
                if (image != null)
                    image.Close();
            }
        }

        /// <summary>
        /// Wraps the frame in a message with id 10, adds a null entry after it, and posts it to the
        /// encoder's thread. Frames that arrive when no encoder exists are dropped.
        /// </summary>
        public void SendFrame(byte[] data)
        {
            if (mEncoder != null)
            {
                Base.ThreadMessage request = new Base.ThreadMessage(10);
                request.Append(data);
                request.Append(null);

                mEncoder.PostThreadMessage(request);
            }
        }
    }
}
