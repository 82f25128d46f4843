/*
 * Shows a USB camera preview on a SurfaceView and turns its NV21 frames into QR decoding,
 * snapshots, face detection and encoded video sent through the room client. SurfaceChanged opens
 * the UVCCamera and creates the encoder. The camera then pushes each frame to OnFrame, which drops
 * the first few and passes the rest to OnPreviewFrame. OnPreviewFrame picks one path per frame: QR
 * or VisionAR grab, encoder re-creation, capacity or pacing drop, snapshot, background face
 * detection, or a plain SendFrame. Face results come back through OnFaceListReady, which draws on
 * an overlay view and keeps faceRects, the list sent with every frame. A one-second timer posts
 * FPS reports that retune the encoder frame rate.
 */
using System;
using System.Linq; 
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Text;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Graphics;
using Android.Renderscripts;
using Android.Views;
using Android.Hardware;
using Android.OS;
using Xamarin.Forms;
using static ZXing.RGBLuminanceSource;
using ZXing.Common;
using ZXing;

using Android.App;

using Base;
using static Base.Util;
using Vclient;
using MiroBex;

namespace MiroBex.Droid
{
        /// <summary>
        /// Sealed view that owns a UVCCamera, two stacked SurfaceViews and a DroidEncoder, and
        /// receives frames through IFrameCallback.OnFrame and surface events through
        /// ISurfaceHolderCallback.
        /// </summary>
        public sealed class CameraUsbPreview : CameraPreviewBase , ISurfaceHolderCallback, Com.Brisaren.Usb.IFrameCallback
        {
        
        /// <summary>
        /// Receives the camera preview; its holder is what SetPreviewDisplay is given in
        /// SurfaceChanged and CameraRotate.
        /// </summary>
        private SurfaceView mSurfaceView;
        /// <summary>
        /// Transparent overlay placed above the preview, used only to draw face ovals from
        /// OnFaceListReady.
        /// </summary>
        private SurfaceView mDrawingView;
        private Paint m_paint;

        private ISurfaceHolder mHolder;
        
        /// <summary>
        /// Chosen in OnMeasure from supportedPreviewSizes; the preview and encoder keep using
        /// mWidth and mHeight.
        /// </summary>
        private Com.Brisaren.Usb.Size mPreviewSize;

        /// <summary>
        /// Filled from UVCCamera.SupportedSizeList when a camera is assigned through Preview; null
        /// until then, which turns off size selection in OnMeasure and the dump in dumpResolutions.
        /// </summary>
        IList < Com.Brisaren.Usb.Size> supportedPreviewSizes;

        private Com.Brisaren.Usb.UVCCamera m_uvcCamera;

        /// <summary>
        /// Frame size shared by the camera, the native conversions, snapshots and the encoder. The
        /// constructor can raise it to 1280x720, and SurfaceChanged can swap width and height once.
        /// </summary>
        private int mWidth = 640;
        private int mHeight = 480;
        /// <summary>
        /// Degrees in steps of 90 (0, 90, 180, 270); divided by 90 it becomes the encoder Rotation.
        /// </summary>
        private int mPreviewRotation;

        private AndroidFaceDetector m_android_face_detector;
        private IWindowManager windowManager;

        /// <summary>
        /// These counters are static, so every instance of this view shares them; WakeUp turns them
        /// into per-second deltas.
        /// </summary>
        private static int totframes;
        private static int lastFrameCount;
        private static int lastTotframesProcessing;
        readonly int[] fpsRange = new int[2];

        private Stopwatch m_stopwatch = new Stopwatch();
        /// <summary>
        /// Stream id saved when the encoder is stopped for a key frame, so the next encoder goes on
        /// with the same stream.
        /// </summary>
        private ushort m_curStreamId = 1;
        System.Threading.Timer timer;
        private DroidEncoder mEncoder;

        /// <summary>
        /// Set by CameraSnap and consumed by OnPreviewFrame on the next frame that gets past the
        /// drop checks.
        /// </summary>
        private bool m_wantSnapShot;
        ImageFormatType mImageFormat;
        private List<Android.Graphics.Rect> faceRects = new List<Android.Graphics.Rect >();
        private System.Threading.SynchronizationContext m_syncContext;
        private bool m_disposed = false;
        private bool m_isGlass2;
        private bool m_glass2SizeSwapped;
        /// <summary>
        /// Passed to createEncoder as sameStream; true only between a key-frame restart in
        /// SendFrame and the next encoder creation.
        /// </summary>
        private bool m_restartEncoder;
        /// <summary>
        /// Counts frames seen while there is no encoder; the encoder is recreated once it passes 5.
        /// </summary>
        private int m_restart_counter;
        /// <summary>
        /// Number of frames OnFrame discards after construction before any frame is processed.
        /// </summary>
        int m_throwAwayPreviewFrames = 5;
        /// <summary>
        /// Downscale factor applied by makeBitmap and undone in OnFaceListReady. It stays at 1
        /// until makeBitmap runs, so rects from the GMS detector path are used unscaled.
        /// </summary>
        int m_face_scale = 1;
        /// <summary>
        /// Keeps one face-detection task running at a time. OnFaceListReady clears it, and so does
        /// the error path of the detection task.
        /// </summary>
        private bool m_detectionInProcess = false;
        /// <summary>
        /// Codec picked once in createEncoder while it still equals MC_NONE, then reused by every
        /// later encoder.
        /// </summary>
        MediaCodec m_codec;


        /// <summary>
        /// RenderScript context, YUV-to-RGB script, allocations and output bitmap, all created
        /// lazily and reused by ConvertYuvImageToBitmap across calls.
        /// </summary>
        RenderScript rs;
        ScriptIntrinsicYuvToRGB yuvToRgbIntrinsic;
        Android.Renderscripts.Type.Builder yuvType, rgbaType;
        Allocation yuvAllocation, rgbaAllocation;
        Bitmap bmpout;
        /// <summary>
        /// Rotated snapshot kept in face-detection mode until OnFaceListReady can draw the faces on
        /// it and send it.
        /// </summary>
        Bitmap m_snapshot_bitmap;
        private bool m_workingOnSnapShot;

        /// <summary>
        /// Repeating 200 ms timer that tells the UI a USB image is ready while the VisionAR service
        /// is active. Stop, Dispose and SurfaceDestroyed release it.
        /// </summary>
        private System.Timers.Timer m_visionARUSBImageTimer;

        
			/// <summary>
			/// Native conversion of an NV21 frame of the given size into the ARGB pixel buffer at
			/// argb.
			/// </summary>
			[DllImport("MyRoomNativeAndroid", EntryPoint="N21toARGB")]
			private static extern void N21toARGB(IntPtr argb,IntPtr nv21, int width, int height);

			/// <summary>
			/// Native ARGB rotation by degrees.
			/// </summary>
			[DllImport("MyRoomNativeAndroid", EntryPoint = "RotateARGB")]
			private static extern int RotateARGB(IntPtr src_argb, IntPtr dst_argb, int src_width, int src_height, int degrees);

        public bool IsPreviewing { get; set; }

        public CameraUsbPreview(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
            {
            }

        /// <summary>
        /// Setting a non-null camera loads its supported sizes and requests layout, so OnMeasure
        /// can pick a preview size. The getter is what the surface callbacks check before touching
        /// the camera.
        /// </summary>
        public Com.Brisaren.Usb.UVCCamera Preview
        {
            set
            {
                m_uvcCamera = value;
                if (m_uvcCamera != null)
                {
                    this.supportedPreviewSizes = this.Preview.SupportedSizeList;
                    this.RequestLayout();
                }

            }
            get
            {
                    return this.m_uvcCamera;
            }
        }

        /// <summary>
        /// Builds the two child views and the face detector, starts the FPS timer and creates the
        /// UVCCamera. The camera is not opened here; SurfaceChanged opens it.
        /// </summary>
        public CameraUsbPreview(Context context, CameraPreviewRenderer aRenderer) : base(context, aRenderer)
            {
            Logger.DLog(" --- new CameraUsbPreview  thread id {0}-----", Thread.CurrentThread.ManagedThreadId);
            // Captured so the thread-pool FPS timer can post WakeUp back to this thread. If the
            // constructing thread has no context, no FPS reports are posted.
            m_syncContext = SynchronizationContext.Current;
            // Large resolution switches the frame size from the 640x480 default to 1280x720 before
            // any camera or encoder uses it.
            if (VSettings.load(false).IsVideoLargeResolutionEnabled)
            {
                mWidth = 1280;
                mHeight = 720;
            }
            m_paint = new Paint(PaintFlags.AntiAlias);
            m_paint.Color = Android.Graphics.Color.CornflowerBlue;
            m_paint.SetStyle(Paint.Style.Fill);

            mSurfaceView = new SurfaceView(context);
            mDrawingView = new SurfaceView(context);
            // A transparent overlay set as a media overlay sits above the preview, so drawn ovals
            // show on top of the video without hiding it.
            mDrawingView.Holder.SetFormat(Format.Transparent);
            mDrawingView.SetZOrderMediaOverlay(true);
            AddView(mSurfaceView);
            AddView(mDrawingView);
            // Window manager fetched as a Java interface through JavaCast.
            windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

            IsPreviewing = false;


            // Registering this view as the holder callback makes SurfaceCreated, SurfaceChanged
            // and SurfaceDestroyed drive the camera lifecycle.
            mHolder = mSurfaceView.Holder;
            mHolder.AddCallback(this);
            mHolder.SetType(SurfaceType.PushBuffers);
            fpsRange[0]= 0; fpsRange[1] = 0;
            NeedKeyFrame = false;

            // Turns on the 65 ms frame pacing in OnPreviewFrame.
            if (App.IsRunningOnGlass2(App.s_userRecord))
            {
                m_isGlass2 = true;
            }
            m_android_face_detector= new AndroidFaceDetector(context);
            // Face results arrive asynchronously through this event and are handled in
            // OnFaceListReady.
            m_android_face_detector.FaceListener += OnFaceListReady;

            TimerCallback tcb = onTimer;
            // First fires after one second and then every second, calling onTimer with this view
            // as state.
            timer = new System.Threading.Timer(tcb, this, 1000, 1000);

            m_uvcCamera = new Com.Brisaren.Usb.UVCCamera();

            m_stopwatch.Start();
            // Clears any image left over from an earlier preview, so the VisionAR timer does not
            // report a stale frame.
            MainActivity.Instance.currentUSBImage = null;
        }

        /// <summary>
        /// Sets m_disposed first, and calls Stop only when disposing is true. The VisionAR timer is
        /// released on both paths, so a finalizer call stops it as well.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_disposed = true;
            if (disposing)
            {
                Stop();

            }
            if (m_visionARUSBImageTimer != null)
            {
                m_visionARUSBImageTimer.Stop();
                m_visionARUSBImageTimer.Dispose();
                m_visionARUSBImageTimer = null;
                MainActivity.Instance.currentUSBImage = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Tears down in order: FPS timer, VisionAR timer, encoder, then the camera (Close before
        /// Destroy). An exception is logged, and any later steps in the sequence are then skipped.
        /// </summary>
        public override void Stop()
        {
            Logger.DLog(" --- CameraUsbPreview Stop  -----");

            try
            {
                turnPerfMetrics(false);

                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }

                if (m_visionARUSBImageTimer != null)
                {
                    m_visionARUSBImageTimer.Stop();
                    m_visionARUSBImageTimer.Dispose();
                    m_visionARUSBImageTimer = null;
                    MainActivity.Instance.currentUSBImage = null;
                }

                if (mEncoder != null)
                {
                    // Clearing m_isRestart before Stop marks this as a final stop, unlike the
                    // key-frame restart in SendFrame, which sets it to true.
                    mEncoder.m_isRestart = false;
                    mEncoder.Stop();
                    mEncoder = null;
                }

                if (m_uvcCamera != null)
                {
                    m_uvcCamera.Close();

                    m_uvcCamera.Destroy();
                    m_uvcCamera = null;
                }
            }
            catch (Exception e)
            {
                Logger.DLog("Exception in CameraUsbPreview:Stop {0}", e);
            }
        }

        /// <summary>
        /// Runs on the thread whose SynchronizationContext was captured. For OPCODE_REPORT_FPS it
        /// finds how many frames RoomClient sent since the last report, publishes that with the
        /// encoder FPS as "Video_FPS", and sets the encoder frame rate. Other opcodes are ignored.
        /// </summary>
        public void WakeUp(Object state)
        {
            int totframes_delta;
            float totframes_flt;

            ThreadMessage msg = (ThreadMessage)state;
            switch (msg.m_opcode)
            {
                case ThreadMessage.OPCODE_REPORT_FPS:
                    totframes_flt = (float)totframes;
                    totframes_delta = totframes - lastFrameCount;
                    lastFrameCount = totframes;

                    int sent = RoomClient.TotalVideoFramesSent;
                    // Delta against the previous report, about one second earlier. For example,
                    // 1000 sent now and 985 last time gives 15.
                    int totalSent = sent - lastTotframesProcessing;
                    lastTotframesProcessing = sent;
                    
                    if (mEncoder != null)
                    {
                        int encFps = mEncoder.Fps();

                        var list = new List<int>();
                        list.Add(totalSent);
                        list.Add(encFps);

                        MessagingCenter.Send<CameraUsbPreview, List <int>>(this, "Video_FPS", list);
                    }

                    if (mEncoder != null)
                    {
                        mEncoder.IsBGR = false;

                        // With 16 or fewer frames sent in the last second the encoder goes down to
                        // 15 fps; with more it goes to 30. A delta of 15 gives 15 fps, and 20
                        // gives 30.
                        if (totalSent <= 16)
                        {
                            mEncoder.FrameRate = 15;
                        }
                        else
                        {
                            mEncoder.FrameRate = 30;
                        }
                    }
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Static so it can act as the TimerCallback. It runs on a thread-pool thread and only
        /// posts WakeUp, so all FPS work happens on the captured context.
        /// </summary>
        static void onTimer(Object state)
        {
            CameraUsbPreview cap = (CameraUsbPreview)state;

            ThreadMessage msg = new ThreadMessage(ThreadMessage.OPCODE_REPORT_FPS);
            if (cap.m_syncContext != null)
            {
                cap.m_syncContext.Post(cap.WakeUp, msg);
            }
        }


        public override void EnableLight(bool enable)
        {
            Logger.DLog("not implemented in UVC Camera");
        }

        /// <summary>
        /// Adds 90 degrees to the camera's current rotation, wrapping at 360 (270 becomes 0). It
        /// restarts the preview with the new rotation, because rotation, display, size and frame
        /// callback are all set again around StartPreview. The encoder gets the same rotation
        /// divided by 90.
        /// </summary>
        public override void CameraRotate()
        {
            Logger.DLog("rotating preview and encoding 90 degrees");

            if (m_uvcCamera != null)
            {
                mPreviewRotation = m_uvcCamera.Rotation + 90;
                if (mPreviewRotation >= 360)
                {
                    mPreviewRotation = mPreviewRotation - 360;
                }

                m_uvcCamera.StopPreview();
                m_uvcCamera.SetPreviewRotate(mPreviewRotation);
                m_uvcCamera.SetPreviewDisplay(mHolder);
                m_uvcCamera.SetPreviewSize(mWidth, mHeight, 5);
                m_uvcCamera.StartPreview();
                m_uvcCamera.SetFrameCallback(this, 5);
            }

            if (mEncoder != null)
            {
                // For example, 180 degrees gives 2, cast to Rotation.
                mEncoder.Rotation = (Base.Util.Rotation)(mPreviewRotation / 90);
            }
            RequestLayout();
        }


        /// <summary>
        /// Only raises a flag; OnPreviewFrame takes the snapshot from the next frame it processes.
        /// </summary>
        public override void CameraSnap()
        {
            if (m_uvcCamera != null)
            {
                m_wantSnapShot = true;
            }
        }

        public override void CameraFaceDetect(bool enable)
        {
            m_faceDetectionMode = false;
        }

			/// <summary>
			/// Looks up a per-level override in the app properties under a key of the form
			/// Zoom-{level}x; for level 2 the key is Zoom-2x. The stored value, not the argument,
			/// becomes the camera zoom. A missing key logs a warning and leaves the zoom as it is.
			/// An exception, such as a stored value that is not an int, is logged.
			/// </summary>
			public override void CameraZoom (int zoomLevel){
            try
            {
                if (m_uvcCamera!= null)
                {
                    string buildv = String.Format("Zoom-{0}x", zoomLevel);
                    if (App.Current.Properties.ContainsKey(buildv))
                    {
                        zoomLevel = (int)App.Current.Properties[buildv];
                        Logger.DLog("AndroidDevice.CameraZoom: key = {0}, zoomLevel = {1}", buildv, zoomLevel);
                        m_uvcCamera.Zoom = zoomLevel;
                    }
                    else
                    {
                        Base.Logger.Log(LogSeverity.warning, LogCategory.unknown, "AndroidDevice.CameraZoom: key not found in Application Properties = {0}", buildv);
                    }

                }
            }
            catch (Exception e)
            {
                Logger.DLog(((object)e).ToString());
            }
        }
            public override void OpenCamera()
            {
            }

            public override void RequestCameraInfo()
            {
                // The resource string gets width and height twice, once for each pair of
                // placeholders.
                string str = string.Format(MiroBex.Resx.AppResources.Label_VideoSnapRes, mWidth, mHeight, mWidth, mHeight);

                MessagingCenter.Send<App, string>((App)Xamarin.Forms.Application.Current, "CameraToastInfo", str);
            }
        public void turnPerfMetrics(bool onOrOff)
        {
        }

        public void MessageFromEncoder(Object sender, ThreadMessage e)
        {
        }

            /// <summary>
            /// Compresses the whole NV21 frame of size w by h to JPEG at quality 90 and returns the
            /// bytes.
            /// </summary>
            private byte[] ConvertYuvToJpeg(byte[] yuvData, int w, int h)
            {
                var image = new YuvImage(yuvData, ImageFormatType.Nv21, w, h, null);
                var stream = new MemoryStream();
                var quality = 90;//keep good quality to start with
                image.CompressToJpeg(new global::Android.Graphics.Rect(0, 0, w, h), quality, stream);

                return stream.ToArray();
            }

            public static Bitmap bytesToBitmap(byte[] imageBytes)
            {
                return BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
            }

            /// <summary>
            /// Converts with the RenderScript YUV-to-RGB intrinsic. The output bitmap and
            /// allocations are cached in fields and rebuilt only when the size changes or the YUV
            /// data grows, so every caller gets back the same Bitmap instance and must copy it
            /// before the next call.
            /// </summary>
            public Bitmap ConvertYuvImageToBitmap(Context context, YuvImage yuvImage)
            {
                int width = yuvImage.Width;
                int height = yuvImage.Height;

                if ((bmpout == null) || (bmpout.Width != width || bmpout.Height != height))
                {
                    bmpout = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                }
                if (rs == null)
                {
                    rs = RenderScript.Create(context);

                    yuvToRgbIntrinsic = ScriptIntrinsicYuvToRGB.Create(rs, Android.Renderscripts.Element.U8_4(rs));
                }

                // The 1-D byte allocation must hold the whole NV21 buffer; for 640x480 that is
                // 460800 bytes.
                if ((yuvAllocation == null) || (yuvAllocation.BytesSize < yuvImage.GetYuvData().Length))
                {
                    yuvType = new Android.Renderscripts.Type.Builder(rs, Android.Renderscripts.Element.U8(rs))
                            .SetX(yuvImage.GetYuvData().Length);
                    yuvAllocation = Allocation.CreateTyped(rs, yuvType.Create(), AllocationUsage.Script);
                }

                if ((rgbaAllocation == null) || (rgbaAllocation.BytesSize < (rgbaAllocation.Element.BytesSize * width * height)))
                {
                    rgbaType = new Android.Renderscripts.Type.Builder(rs, Android.Renderscripts.Element.RGBA_8888(rs))
                            .SetX(width)
                            .SetY(height);
                    rgbaAllocation = Allocation.CreateTyped(rs, rgbaType.Create(), AllocationUsage.Script);
                }

                yuvAllocation.CopyFrom(yuvImage.GetYuvData());
                yuvToRgbIntrinsic.SetInput(yuvAllocation);
                yuvToRgbIntrinsic.ForEach(rgbaAllocation);

                rgbaAllocation.CopyTo(bmpout);
                return bmpout;
            }

        /// <summary>
        /// Builds a downscaled, rotated bitmap of an NV21 frame for the bitmap face detector.
        /// Frames wider or taller than 1280 are quartered, all others halved. For example, 1280x720
        /// is halved to 640x360, and OnFaceListReady later multiplies the face rects by the same
        /// factor.
        /// </summary>
        public Bitmap makeBitmap(byte[] data)
        {
            YuvImage yuv = new YuvImage(data, ImageFormatType.Nv21, mWidth, mHeight, null);
            Bitmap bmp = ConvertYuvImageToBitmap(global::Android.App.Application.Context, yuv);
            int w = yuv.Width;
            int h = yuv.Height;

            if (w > 1280 || h > 1280)
                m_face_scale = 4;
            else
                m_face_scale = 2;
        
            int rotation = 0;
            // Maps the encoder rotation to degrees so the detector sees the frame the way the
            // encoder sends it. It needs mEncoder to be non-null.
            switch (mEncoder.Rotation)
            {
                case Base.Util.Rotation.NONE:
                    rotation = 0;
                    break;

                case Base.Util.Rotation.CCW_90:
                    rotation = 90;
                    break;

                case Base.Util.Rotation.FLIP:
                    rotation = 180;
                    break;

                case Base.Util.Rotation.CCW_270:
                    rotation = 270;
                    break;
            }

            var matrix = new Matrix();
            matrix.SetRotate(rotation);
                
            if (m_face_scale == 2)
                    matrix.PostScale(1.0f / 2.0f, 1.0f / 2.0f);

            if (m_face_scale == 4)
                    matrix.PostScale(1.0f / 4.0f, 1.0f / 4.0f);

            // The scale is applied after the rotation, so the result is the rotated frame at half
            // or quarter size.
            bmp = Bitmap.CreateBitmap(bmp, 0, 0, w, h, matrix, true);
            return bmp;
        }

        /// <summary>
        /// IFrameCallback entry point. It reads the direct buffer's native address and remaining
        /// length, and drops the first m_throwAwayPreviewFrames frames (5 at start) before passing
        /// frames to OnPreviewFrame.
        /// </summary>
        public void OnFrame(Java.Nio.ByteBuffer p0)
		{
            IntPtr physicalAddress;
            int buflen = p0.Remaining();
            physicalAddress = p0.GetDirectBufferAddress();

            if (m_throwAwayPreviewFrames > 0)
            {
                m_throwAwayPreviewFrames--;
                return;
            }
            OnPreviewFrame(physicalAddress, buflen);
        }

        /// <summary>
        /// Copies the native frame into a managed array, then chooses one path. First comes the QR
        /// or VisionAR grab, which returns early while a QR scan is pending. Next, with no encoder,
        /// the encoder is recreated after several frames. Then come the capacity and pacing drops,
        /// a direct snapshot, background face detection, and otherwise SendFrame.
        /// </summary>
        public void OnPreviewFrame(System.IntPtr ptr, int len)
        {
            unsafe
            {
                void* MyArrayPtr = ptr.ToPointer();
                byte[] byteArray = new byte[len];
                // The copy comes before the camera check, so the array outlives the native buffer
                // and can go to background tasks and the encoder.
                Marshal.Copy(ptr, byteArray, 0, len);

                if (m_uvcCamera == null)
                    return;

                if (App.m_isVisionARServiceActive || App.m_isUsingUSBCameraQRCode)
					{
                        string qr_result = HandleQRandGrabImage(byteArray);
                        if (qr_result != null)
                        {
                            // A decoded QR ends the scan: the flag is cleared, the text is stored
                            // for the UI, and the USB image reference is cleared before the result
                            // message is sent.
                            App.m_isUsingUSBCameraQRCode = false;
                            Logger.DLog("OnPreviewFrame: USB QR success {0}", qr_result);

                            App.m_USBCameraQRCodeText = qr_result;
                            MainActivity.Instance.currentUSBImage = null;
                            MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "USBCameraQRCodeResult");
                        }

                    if (App.m_isUsingUSBCameraQRCode)
                    {
                        return;
                    }
                }


                //restart the encoder after a few frames if it was stopped
                if (mEncoder == null)
                {
                    // A key-frame restart in SendFrame sets the counter to 1, so the counter
                    // reaches 6 on the fifth frame after that, and that frame creates the encoder.
                    // Every frame until then is dropped.
                    m_restart_counter++;
                    if (m_restart_counter > 5)
                    {
                        m_restart_counter = 0;
                        createEncoder(m_restartEncoder);
                    }
                    return;
                }

                // Counted before the capacity and pacing drops, so totframes includes frames
                // thrown away below.
                totframes++;

                //make sure there is space in the RoomClient buffers to send the data
                //if not then throw this frame away since we are out of capacity
                if (roomClient != null)
                {
                    // Frames are dropped, not queued, when RoomClient has no room on the encoder's
                    // stream.
                    if (!roomClient.hasSpace(mEncoder.streamId))
                    {
                        return;
                    }

                    if (m_isGlass2)
                    {
                        // The stopwatch restarts only for frames that pass this check, so at most
                        // one frame per 65 ms goes on; anything sooner is dropped.
                        if (m_stopwatch.ElapsedMilliseconds < 65) //dont process frame if it is too early, pause by returning
                        {
                            return;
                        }

                        m_stopwatch.Restart();
                    }
                }


                // If face detection is requested but the detector cannot run, preview and encoding
                // stop, and the UI is told on the main thread.
                if (m_faceDetectionMode && !m_android_face_detector.IsOperational)
                {
                    Stop();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "FaceDetectionNotSupported");
                    });
                    return;
                }

                // Outside face mode the snapshot is taken on the camera callback thread, and that
                // frame is not sent to the encoder.
                if (m_wantSnapShot && !m_faceDetectionMode)
                {
                    m_workingOnSnapShot = true;
                    m_wantSnapShot = false;

                    Snap(byteArray);

                    m_workingOnSnapShot = false;
                    return;
                }

                // In face mode detection runs on a background task, and new frames are dropped
                // while a detection is still in progress. A snapshot frame only goes to Snap and
                // the detector; other frames are detected and then sent.
                if (m_faceDetectionMode)
                {
                    if (m_detectionInProcess)
                        return;
                    
                    m_detectionInProcess = true;

                    if (m_wantSnapShot)
                    {
                        m_workingOnSnapShot = true;
                    }


                    Task.Run(() =>
                    {
                        try
                        {
                            if (m_wantSnapShot)
                            {
                                Snap(byteArray);
                                // The detector gets its own copy of the frame, separate from the
                                // array Snap converted.
                                byte[] snapData = (byte[])byteArray.Clone();
                                detectFaces(snapData);
                            }
                            else
                            {
                                detectFaces(byteArray);
                                SendFrame(byteArray);
                            }

                        }
                        catch (Exception e)
                        {
                            Logger.DLog(((object)e).ToString());
                            // On failure every in-progress flag is reset, so later frames can
                            // start detection or a snapshot again.
                            m_detectionInProcess = false;
                            m_wantSnapShot = false;
                            m_workingOnSnapShot = false;
                        }

                    });
                    return;
                }

                SendFrame(byteArray);
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread; it sends USBCameraImageReady only while the
        /// timer is still set, an image is stored and the VisionAR service is active.
        /// </summary>
        private void OnVisionARUSBImageTimer(object source, ElapsedEventArgs e)
        {

            if ((m_visionARUSBImageTimer == null) || (MainActivity.Instance.currentUSBImage == null))
                return;

            if (App.m_isVisionARServiceActive)
            {
                MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "USBCameraImageReady");
            }
        }

        /// <summary>
        /// Converts the frame to an ARGB bitmap. While VisionAR is active it stores a copy of that
        /// bitmap in MainActivity and starts the image timer if needed. While a QR scan is pending
        /// it runs a ZXing QR decode. It returns the decoded text, or null when there is no scan or
        /// any step throws, including a decode that finds no code.
        /// </summary>
        public unsafe string HandleQRandGrabImage(byte[] data)
        {
            string qr_result = null;
            Bitmap bmp = null;

            try
            {

				bmp = Bitmap.CreateBitmap(mWidth, mHeight, Bitmap.Config.Argb8888);
				IntPtr pixels = bmp.LockPixels();
				fixed (byte* p = &data[0])
				{
					IntPtr dataptr = (IntPtr)p;
					// Bytes per pixel taken from the row stride; for an ARGB_8888 bitmap 640 wide,
					// 2560 / 640 gives 4.
					int bytesperpixel = bmp.RowBytes / mWidth;

					N21toARGB(pixels, dataptr, mWidth, mHeight);
					// Swaps the first and third byte of every pixel in place, after the native
					// conversion has filled the buffer.
					RGBToBGR(pixels, bmp.ByteCount, bytesperpixel);
					bmp.UnlockPixels();
				}
			

				if (App.m_isVisionARServiceActive)
				{
                        // A copy is stored because the working bitmap is recycled in the finally
                        // block.
                        MainActivity.Instance.currentUSBImage = bmp.Copy(bmp.GetConfig(), false);

					if (m_visionARUSBImageTimer == null)
					{
						Logger.DLog("setting timer for usb images to send to VisionAR");
						// Every 200 ms, the UI is told a new image is ready while the vision AR
						// service is active. Stopping the timer also drops it, so the next image
						// starts a new one.
						m_visionARUSBImageTimer = new System.Timers.Timer(200);
						m_visionARUSBImageTimer.Elapsed += OnVisionARUSBImageTimer;
						m_visionARUSBImageTimer.AutoReset = true;
						m_visionARUSBImageTimer.Enabled = true;
					}
				}


				if (App.m_isUsingUSBCameraQRCode)
				{
					// Pixels are read as ints and copied byte for byte into a 4-bytes-per-pixel
					// array for an RGB32 luminance source.
					int[] storage = new int[bmp.Width * bmp.Height];
					bmp.GetPixels(storage, 0, bmp.Width, 0, 0, bmp.Width, bmp.Height);
					byte[] ARAY = new byte[storage.Length * 4];
					Buffer.BlockCopy(storage, 0, ARAY, 0, ARAY.Length);

					BinaryBitmap bitmap = new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(ARAY, bmp.Width, bmp.Height, BitmapFormat.RGB32)));

					qr_result = new ZXing.QrCode.QRCodeReader().decode(bitmap).Text;
				}

			}
			catch (Exception)
            {
            }
            finally
            {
                if (bmp != null)
                    bmp.Recycle();
            }
            return qr_result;

        }


        /// <summary>
        /// Queues the frame and the current faceRects list on the encoder thread. If the base class
        /// asked for a key frame, this frame is not sent; the encoder is stopped in restart mode
        /// with its stream id saved, and OnPreviewFrame recreates it on that same stream a few
        /// frames later.
        /// </summary>
        public void SendFrame(byte[] data)
        {
            if (mEncoder != null)
            {
                if (NeedKeyFrame)
                {
                    NeedKeyFrame = false;
                    m_restart_counter = 1;
                    m_restartEncoder = true;

                    //restart new encoding work flow on next cycle with the same stream id
                    if (mEncoder != null)
                    {
                        mEncoder.m_isRestart = true;
                        m_curStreamId = mEncoder.streamId;
                        mEncoder.Stop();
                        mEncoder = null;
                    }
                    return;
                }

                ThreadMessage msg = new ThreadMessage(ThreadMessage.OPCODE_FRAME_TO_ENC);
                msg.Append(data);
                // The same list object is appended each time, and OnFaceListReady keeps changing
                // it afterwards.
                msg.Append(faceRects);
                mEncoder.PostThreadMessage(msg);

            }
        }

            /// <summary>
            /// Detector event handler. If face mode is off it only clears the in-progress flag.
            /// Otherwise it does all drawing, list updates and snapshot completion on the main
            /// thread, and it clears m_detectionInProcess on every way out of that work except an
            /// unhandled exception.
            /// </summary>
            private void OnFaceListReady(object sender, FaceListEventArgs e)
            {
                if (!m_faceDetectionMode)
                {
                    m_detectionInProcess = false;
                    return;
                }

                List<Android.Graphics.Rect> faces = e.list;

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (mEncoder == null)
                    {
                        m_wantSnapShot = false;
                        m_workingOnSnapShot = false;
                        m_detectionInProcess = false;
                        return;
                    }

                    bool new_faces = false;
                    if (mDrawingView != null && mEncoder != null)
                    {
                        Canvas canvas = mDrawingView.Holder.LockCanvas();
                        if (canvas != null)
                        {
                            // The overlay is cleared on each result, so ovals from the previous
                            // result disappear.
                            canvas.DrawColor(Android.Graphics.Color.Transparent, PorterDuff.Mode.Clear);

                            if (!m_faceDetectionMode) //as may toggled by UI anytime, must check again in loop
                            {
                                mDrawingView.Holder.UnlockCanvasAndPost(canvas);
                                m_detectionInProcess = false;
                                return;
                            }


                            //resize faces if scale was 2 or 4 and add to our list
                            foreach (Android.Graphics.Rect rect in faces)
                            {
                                if (m_face_scale == 1)
                                {
                                    faceRects.Add(rect);
                                }
                                else
                                {
                                    // Undoes the makeBitmap downscale; with scale 2 a rect
                                    // (10,20,50,60) becomes (20,40,100,120) in frame pixels.
                                    Android.Graphics.Rect s = new Android.Graphics.Rect(rect.Left * m_face_scale, rect.Top * m_face_scale, rect.Right * m_face_scale, rect.Bottom * m_face_scale);
                                    faceRects.Add(s);
                                }
                            }

                            if (faces.Count > 0)
                            {
                                new_faces = true;

                                //drop the oldest rects from our list
                                while (faceRects.Count > faces.Count * 2)
                                {
                                    faceRects.RemoveAt(0);
                                }
                            }

                            foreach (Android.Graphics.Rect rect in faceRects)
                            {
                                Matrix mtrx = new Matrix();

                                float scaleX; float scaleY;

                                int left = rect.Left;
                                int top = rect.Top;
                                int right = rect.Right;
                                int bottom = rect.Bottom;
                                int sx = rect.Width();

                                // At 90 or 270 degrees the frame is displayed with swapped axes,
                                // so the view's width is scaled against mHeight and its height
                                // against mWidth. A front camera mirrors left across that axis,
                                // and right is then rebuilt from the original width.
                                if ((mEncoder.Rotation == Base.Util.Rotation.CCW_90) || (mEncoder.Rotation == Base.Util.Rotation.CCW_270))
                                {
                                    if (cameraFacing == Android.Hardware.CameraFacing.Front)
                                        left = mHeight - right;
                                    scaleX = (float)mDrawingView.Width / mHeight;
                                    scaleY = (float)mDrawingView.Height / mWidth;
                                }

                                else
                                {
                                    if (cameraFacing == Android.Hardware.CameraFacing.Front)
                                        left = mWidth - right;
                                    scaleX = (float)mDrawingView.Width / mWidth;
                                    scaleY = (float)mDrawingView.Height / mHeight;
                                }

                                right = left + sx;


                                // Widens the oval by 5 pixels on the top-left and 10 on the
                                // bottom-right before it is scaled into view coordinates.
                                RectF rectF = new RectF(left - 5, top - 5, right + 10, bottom + 10);

                                mtrx.SetScale(scaleX, scaleY);
                                mtrx.MapRect(rectF);

                                canvas.DrawOval(rectF, m_paint);   //faster, use rounded

                                if (!m_faceDetectionMode) //as may toggled by UI anytime, must check again in loop
                                {
                                    break;
                                }
                            }

                            mDrawingView.Holder.UnlockCanvasAndPost(canvas);
                        }
                    }

                    // With no faces in this result one old rect is dropped per callback, so the
                    // drawn ovals go away over the next results.
                    if ((!new_faces) && (faceRects.Count > 0))  //fade out slowly
                    {
                        faceRects.RemoveAt(0);
                    }

                    // In face mode a snapshot finishes here: the faces are drawn on the stored
                    // snapshot bitmap and it is sent, then the snapshot flags are cleared.
                    if (m_wantSnapShot)
                    {
                        SendSnapWithFaces(faceRects);
                        m_wantSnapShot = false;
                        m_workingOnSnapShot = false;
                        m_detectionInProcess = false;

                    }
                    else
                        m_detectionInProcess = false;

                });
            }

            /// <summary>
            /// Starts a detection unless the detector is still busy or cannot run. The GMS path
            /// takes raw NV21 with the encoder rotation; the other path takes a downscaled rotated
            /// bitmap from makeBitmap. Both need mEncoder to be non-null.
            /// </summary>
            public void detectFaces(byte[] data)
            {

                if (mDrawingView != null && m_android_face_detector != null)
                {
                    if (m_android_face_detector.m_looking_for_faces)
                       return;


                    if (m_android_face_detector.IsOperational)
                    {

                        if (m_android_face_detector.UseGMS)
                        {
                            m_android_face_detector.Detect(data, mWidth, mHeight, mEncoder.Rotation);
                        }
                        else
                        {
                            Bitmap bmp = makeBitmap(data);
                            m_android_face_detector.Detect(bmp);
                        }
                    }

                }
            }

        /// <summary>
        /// Encodes the bitmap's pixels into the NV21 buffer while the pixels are locked. The buffer
        /// must hold width * height * 3 / 2 bytes.
        /// </summary>
        private void ARGBtoNV21(Bitmap bmp, byte[] yuv)
        {
            int w = bmp.Width;
            int h = bmp.Height;

            IntPtr pixels = bmp.LockPixels();
            EncodeRGBtoYUV420SP(yuv, pixels, w, h);
            bmp.UnlockPixels();
        }


        /// <summary>
        /// Writes width*height Y bytes, followed by interleaved V,U pairs starting at frameSize.
        /// Each input pixel is 4 bytes, read as R, G, B at offsets 0 to 2; the fourth byte is
        /// skipped.
        /// </summary>
        private unsafe void EncodeRGBtoYUV420SP(byte[] yuv420sp, IntPtr argb, int width, int height)
        {
            byte* ARGB = (byte*)argb.ToPointer();
            int frameSize = width * height;

            int yIndex = 0;
            int uvIndex = frameSize;

            int R, G, B, Y, U, V;
            int index = 0, argbIndex = 0;

            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {

                    R = ARGB[argbIndex];
                    G = ARGB[argbIndex + 1];
                    B = ARGB[argbIndex + 2];


                    // well known RGB to YUV algorithm
                    Y = ((66 * R + 129 * G + 25 * B + 128) >> 8) + 16;
                    U = ((-38 * R - 74 * G + 112 * B + 128) >> 8) + 128;
                    V = ((112 * R - 94 * G - 18 * B + 128) >> 8) + 128;

                    // NV21 has a plane of Y and interleaved planes of VU each sampled by a factor of 2
                    //    meaning for every 4 Y pixels there are 1 V and 1 U.  Note the sampling is every other
                    //    pixel AND every other scanline.
            
                    yuv420sp[yIndex++] = (byte)((Y < 0) ? 0 : ((Y > 255) ? 255 : Y));
                    // Chroma is written for even rows when the running pixel count is even. index
                    // counts across the whole frame, so its parity follows the column only when
                    // width is even. For 640x480 this gives 320*240 pairs, 153600 bytes after the
                    // 307200 Y bytes.
                    if (j % 2 == 0 && index % 2 == 0)
                    {
                        yuv420sp[uvIndex++] = (byte)((V < 0) ? 0 : ((V > 255) ? 255 : V));
                        yuv420sp[uvIndex++] = (byte)((U < 0) ? 0 : ((U > 255) ? 255 : U));
                    }

                    index++;
                    argbIndex = argbIndex + 4;
                }
            }
        }

        /// <summary>
        /// Writes ConvertYuvToJpeg output as MyRoom.jpg in the app's external files directory.
        /// </summary>
        private void SaveNV21AsJpegFile(byte[] data)
        {
            byte[] bt = null;
            byte[] outp = Enumerable.ToArray(new byte[data.Length]);
            bt = ConvertYuvToJpeg(outp, mWidth, mHeight);
            using (var v = new Java.IO.FileOutputStream(new Java.IO.File(Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath, "MyRoom.jpg")))
            {
                v.Write(bt);
            }
        }

        /// <summary>
        /// Steps through len bytes, bytesPerPixel at a time, swapping bytes 0 and 2 of each pixel
        /// in place. len must be a multiple of bytesPerPixel for the last swap to stay in bounds.
        /// </summary>
        private unsafe void RGBToBGR(IntPtr data, int len, int bytesPerPixel)
        {

            byte* ARGB = (byte*)(void*)data;
            for (int j = 0; j < len; j += bytesPerPixel)
            {

                int indexR = 0 + j;
                int indexB = 2 + j;


                byte a = ARGB[indexR];
                byte b = ARGB[indexB];

                ARGB[indexR] = b;
                ARGB[indexB] = a;
            }
        }
            
            /// <summary>
            /// Converts an NV21 frame to a bitmap and rotates it to match the encoder rotation. In
            /// face mode it stores the result for SendSnapWithFaces; otherwise it raises
            /// SnapImageReady on the main thread with a png name. Failures are logged, and no
            /// snapshot is raised for them.
            /// </summary>
            private unsafe void Snap(byte[] data)
            {
                Logger.DLog( "-- Snap Camera to Content --- ");
                try
                {
                    Bitmap bitmap = Bitmap.CreateBitmap(mWidth, mHeight, Bitmap.Config.Argb8888);
                    IntPtr pixels = bitmap.LockPixels();
                    fixed (byte* p = &data[0])
                    {
                        IntPtr dataptr = (IntPtr)p;
                        int bytesperpixel = bitmap.RowBytes / mWidth;

                        N21toARGB(pixels, dataptr, mWidth, mHeight);
                        RGBToBGR(pixels, bitmap.ByteCount, bytesperpixel);
                        bitmap.UnlockPixels();
                    }


					//rotate snapshot frame if needed
					if (mEncoder.Rotation != Base.Util.Rotation.NONE)
					{
						Matrix matrix = new Matrix();
						// rotate the Bitmap
						if (mEncoder.Rotation == Base.Util.Rotation.CCW_90)
						{
							matrix.PostRotate((float)90);
						}
						else if (mEncoder.Rotation == Base.Util.Rotation.FLIP)
						{
							matrix.PostRotate((float)180);
						}
						else if (mEncoder.Rotation == Base.Util.Rotation.CCW_270)
						{
							matrix.PostRotate((float)270);
						}

						// The rotated copy replaces the unrotated bitmap, which is only dropped
						// from the variable and not recycled.
						Bitmap newBitmap = Bitmap.CreateBitmap(bitmap, 0, 0, mWidth, mHeight, matrix, true);
						bitmap = null;
						bitmap = newBitmap;
					}

                    if (m_faceDetectionMode)
                    {
                        m_snapshot_bitmap = bitmap;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            string snapName = MiroBex.CameraPreview.buildSnapshotFileName("png");
							CameraPreviewBase.SnapImageDetails msg = new CameraPreviewBase.SnapImageDetails
							{
								Name = snapName,
								SnapImage = bitmap
							};
							RaiseSnapImageReady(this, msg);
                        });
                    }

				}
				catch (Exception e)
                {
                Logger.DLog("Failed to create snap. {0}", e.Message);
                }
            }

            /// <summary>
            /// Draws a filled circle on the stored snapshot for each face, centred on the rect with
            /// half its width as radius. It then raises SnapImageReady on the main thread with that
            /// bitmap. The rects are in frame pixels because OnFaceListReady scaled them back.
            /// </summary>
            private void SendSnapWithFaces(List<Android.Graphics.Rect> faces)
            {
                Logger.DLog("  -----  SendSnapWithFaces   ------");

                if (m_snapshot_bitmap != null)
                {
                    Canvas canvas = new Canvas(m_snapshot_bitmap);


                    if (canvas != null)
                    {
                        foreach (Android.Graphics.Rect rect in faces)
                        {
                            canvas.DrawCircle(rect.ExactCenterX(), rect.ExactCenterY(), rect.Width() / 2f, m_paint);
                        }
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    string snapName = MiroBex.CameraPreview.buildSnapshotFileName("png");
					CameraPreviewBase.SnapImageDetails msg = new CameraPreviewBase.SnapImageDetails
					{
						Name = snapName,
						SnapImage = m_snapshot_bitmap
					};
					RaiseSnapImageReady(this, msg);
                });
            }

            #region SurfaceView methods
        /// <summary>
        /// Takes the size the parent allows and, once camera sizes are known, picks the preview
        /// size closest to it through GetOptimalPreviewSize.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {

            var width = ResolveSize(SuggestedMinimumWidth, widthMeasureSpec);
            var height = ResolveSize(SuggestedMinimumHeight, heightMeasureSpec);
            SetMeasuredDimension(width, height);

            if (supportedPreviewSizes != null)
            {
                mPreviewSize = GetOptimalPreviewSize(supportedPreviewSizes, width, height);
            }
        }

            /// <summary>
            /// Gives both child views the full bounds of this view, so the overlay lines up exactly
            /// with the preview.
            /// </summary>
            private void OnLayoutOriginal(bool changed, int l, int t, int r, int b)
            {
                //for size handler for surface .
                int width_s = Android.Views.View.MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                int height_s = Android.Views.View.MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

                if (mSurfaceView != null)
                {
                    mSurfaceView.Measure(width_s, height_s);
                    mSurfaceView.Layout(0, 0, r - l, b - t);
                }
                if (mDrawingView != null)
                {
                    mDrawingView.Measure(width_s, height_s);
                    mDrawingView.Layout(0, 0, r - l, b - t);
                }
            }

            /// <summary>
            /// Layout uses the full-size placement, not the aspect-preserving one.
            /// </summary>
            protected override void OnLayout(bool changed, int l, int t, int r, int b)
            {
                    OnLayoutOriginal(changed, l, t, r, b);
            }


            /// <summary>
            /// Aspect-preserving placement. It uses the rotated frame size (width and height
            /// swapped at 90 or 270 degrees), publishes both scaled sizes to the renderer, and
            /// centres both children along whichever axis leaves room.
            /// </summary>
            private void OnLayoutScaled(bool changed, int l, int t, int r, int b)
            {
            Logger.DLog("mdebug CameraUSBPreview onLayout {0} l={1} t={2} r={3} b={4}",changed,l,t,r,b);
            Logger.DLog("mdebug rotation={0}",mPreviewRotation);
            int width = r - l;
            int height = b - t;

            int previewWidth;
            int previewHeight;
            if (mPreviewRotation == 90 || mPreviewRotation == 270)
            {
                previewWidth = mHeight;
                previewHeight = mWidth;
            }
            else
            {
                previewWidth = mWidth;
                previewHeight = mHeight;
			    }



            // Example: a 1080x1920 view and a 640x480 frame give a scaled height of 810 and a
            // scaled width of 2560.
            int scaledChildHeight = previewHeight * width / previewWidth;
            int scaledChildWidth = previewWidth * height / previewHeight;

            _renderer.scaledChildWidth = scaledChildWidth;
            _renderer.scaledChildHeight = scaledChildHeight;
            Logger.DLog("mdebug previewWidth={0}  previewHeight={1}",previewWidth, previewHeight);
            Logger.DLog("mdebug width={0} height={1} scaledChildWidth={2} scaledChildHeight={3}", width, height, scaledChildWidth, scaledChildHeight);

            // For that example, 1080*480 is not more than 1920*640, so the children fill the width
            // and sit between y 555 and 1365.
            if (width * previewHeight > height * previewWidth)
            {
                if (mSurfaceView != null)
                {
                    mSurfaceView.Layout((width - scaledChildWidth) / 2, 0, (width + scaledChildWidth) / 2, height);
                }
                if (mDrawingView != null)
                { 
                 mDrawingView.Layout((width - scaledChildWidth) / 2, 0, (width + scaledChildWidth) / 2, height);
                }
                Logger.DLog("mdebug calling layout with {0} {1} {2} {3}", (width - scaledChildWidth) / 2, 0, (width + scaledChildWidth) / 2, height);
            }
            else
                 {
                     if (mSurfaceView != null)
                     {
                         mSurfaceView.Layout(0, (height - scaledChildHeight) / 2, width, (height + scaledChildHeight) / 2);
                     }
                     if (mDrawingView != null)
                     {
                         mDrawingView.Layout(0, (height - scaledChildHeight) / 2, width, (height + scaledChildHeight) / 2);
                     }

                 Logger.DLog("mdebug calling layout with {0} {1} {2} {3}", 0, (height - scaledChildHeight)/2, width, (height + scaledChildHeight)/2);
            }
        }



        #endregion SurfaceView methods

        #region implement SurfaceHolder callback

        /// <summary>
        /// Attaches the new surface to an existing camera; exceptions are ignored.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
            {
                try
                {

                    if (Preview != null)
                    {
                        Preview.SetPreviewDisplay(holder);
                    }
                }
                catch (Exception )
                {
                }
            }

            /// <summary>
            /// Stops the VisionAR timer, stops the preview and closes the camera, but keeps the
            /// camera object. IsPreviewing is cleared so the next SurfaceChanged opens it again.
            /// </summary>
            public void SurfaceDestroyed(ISurfaceHolder holder)
            {
                Logger.DLog(" --- SurfaceDestroyed -- ");
                if (Preview != null)
                {
                    if (m_visionARUSBImageTimer != null)
                    {
                        m_visionARUSBImageTimer.Stop();
                        m_visionARUSBImageTimer.Dispose();
                        m_visionARUSBImageTimer = null;
                    }
                    try
                    {
                        IsPreviewing = false;
                        Preview.StopPreview();
                        Preview.Close();
                    }
                    catch (Exception ex)
                    {
                        Logger.DLog("exception stopping usb preview {0}", ex);
                    }
                }
        }
            /// <summary>
            /// Does nothing if an encoder exists. Otherwise it clears the key-frame and restart
            /// flags, picks the codec on first use (the room client's best match, or H264 without a
            /// client), and starts a DroidEncoder at 30 fps with the current rotation and frame
            /// size. With sameStream it reuses the stream id saved by SendFrame.
            /// </summary>
            private void createEncoder(bool sameStream)
            {
                NeedKeyFrame = false;
                m_restartEncoder = false;
                if (mEncoder == null)
                {
                if (m_codec == MediaCodec.MC_NONE)
                {
                    if (roomClient != null)
                    {
                        m_codec = roomClient.getBestCompatibleEncoder();
                    }
                    else
                        m_codec = MediaCodec.MC_H264;

                }
                if (roomClient != null)
                {
                    roomClient.cameraCodecInUse = m_codec;
                }

                mEncoder = new DroidEncoder(roomClient, m_codec);
                mEncoder.m_isRestart = sameStream;
                mEncoder.m_faceDetectionMode = m_faceDetectionMode;
                mEncoder.listener += new System.EventHandler<ThreadMessage>(MessageFromEncoder);
                mEncoder.IsBGR = false;
                if (sameStream)
                {
                    Logger.DLog("Create new video Encoder. Keep same streamid: {0}", m_curStreamId);
                    mEncoder.streamId = m_curStreamId;
                }

                mEncoder.FrameRate = 30;
                    mEncoder.Rotation = (Base.Util.Rotation)(mPreviewRotation / 90) ;
                    mEncoder.Start(mWidth, mHeight, mImageFormat);
                }

            }

            /// <summary>
            /// Logs every supported preview size; it returns quietly when no camera sizes are
            /// loaded.
            /// </summary>
            private void dumpResolutions()
            {
                if (supportedPreviewSizes == null)
                {
                    return;
                }

                Logger.DLog("Supported Sizes");
                for (int i = 0; i < supportedPreviewSizes.Count; i++)
                {
                    int w = supportedPreviewSizes[i].Width;
                    int h = supportedPreviewSizes[i].Height;
                    Logger.DLog("w {0} h {1}", w, h);
                }
            }

        /// <summary>
        /// Handles size changes and first start. It requests layout, swaps width and height once
        /// when App.IsRunningOnGlass2 reports true, and ensures an encoder exists. It tells the
        /// renderer the displayed frame size, and opens and starts the camera if it is not already
        /// previewing.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, Format format, int w, int h)
            {
            Logger.DLog("---CameraUsbPreview SurfaceChanged -- ");

            RequestLayout();

            dumpResolutions();

            if (m_uvcCamera == null)
                return;

            // On Glass2 the width and height are swapped once, the first time this callback runs.
            if (App.IsRunningOnGlass2(App.s_userRecord) && !m_glass2SizeSwapped)
            {
                m_glass2SizeSwapped = true;
                int temp = mWidth;
                mWidth = mHeight;
                mHeight = temp;
            }
			// The encoder must exist before the renderer dimensions below, which read its
			// rotation.
			if (mEncoder == null)
			{
				createEncoder(m_restartEncoder);
			}

			_renderer.vidw = mWidth;
			_renderer.vidh = mHeight;
			// At 90 or 270 degrees the renderer gets the frame with width and height swapped;
			// 640x480 is reported as 480x640.
			if ((mEncoder.Rotation == Base.Util.Rotation.CCW_90) || (mEncoder.Rotation == Base.Util.Rotation.CCW_270))
			{
				_renderer.vidw = mHeight;
				_renderer.vidh = mWidth;
			}
			else
			{
				_renderer.vidw = mWidth;
				_renderer.vidh = mHeight;
			}
			if (!IsPreviewing)
                {
                    try
                    {
                        // Opens the camera with the USB control block held by MainActivity, then
                        // attaches the display, rotation and size before StartPreview. The frame
                        // callback is set after the preview starts.
                        m_uvcCamera.Open(MainActivity.Instance.m_UsbControlBlock);

                        m_uvcCamera.SetPreviewDisplay(mHolder);
                        m_uvcCamera.SetPreviewRotate(mPreviewRotation);
                        m_uvcCamera.SetPreviewSize(mWidth, mHeight, 5);
                        m_uvcCamera.StartPreview();
                        m_uvcCamera.SetFrameCallback(this, 5);
                    }
                    catch (Exception )
                    {
                    Logger.DLog("ERROR!!! Exception while opening USB camera");
                    }

                    // Set even when opening failed, so later SurfaceChanged calls do not retry the
                    // open.
                    IsPreviewing = true;

                }


            }

            /// <summary>
            /// Takes the first supported size with the given width, stores its width and height as
            /// the frame size, and returns true. It returns false and keeps the size when none
            /// match. supportedPreviewSizes must be non-null.
            /// </summary>
            private bool SuppotPreviewWidth(int aWidth)
            {
                for (int i = 0; i < supportedPreviewSizes.Count; i++)
                {
                Com.Brisaren.Usb.Size sz = supportedPreviewSizes[i];
                    if (sz.Width == aWidth)
                    {

                        mWidth = sz.Width;
                        mHeight = sz.Height;
                        return true;
                    }
                }

                return false;
            }
            /// <summary>
            /// Returns the size whose height is closest to h among sizes within 0.1 of the w/h
            /// aspect ratio. Failing that, it returns the closest height among all sizes, or null
            /// for a null or empty list. For 1280x720 the target ratio is about 1.78, so 640x480
            /// (1.33) is skipped and 1280x720 matches exactly.
            /// </summary>
            private Com.Brisaren.Usb.Size GetOptimalPreviewSize(IList<Com.Brisaren.Usb.Size> sizes, int w, int h)
            {
                const double AspectTolerance = 0.1;
                // If h is 0 and w is positive the target ratio is infinity, every size fails the
                // tolerance test, and the height-only fallback decides.
                double targetRatio = (double)w / h; ;
                if (sizes == null)
                    return null;

            Com.Brisaren.Usb.Size optimalSize = null;
            double minDiff = double.MaxValue;

                //image views can be anything.
                int targetHeight = h;

                // Try to find an size match aspect ratio and size
                foreach (Com.Brisaren.Usb.Size size in sizes)
                {
                    double ratio = (double)size.Width / size.Height;
                    if (System.Math.Abs(ratio - targetRatio) > AspectTolerance)
                        continue;


                    // Strict less-than means that among sizes equally close in height, the first
                    // in the list wins.
                    if (Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = System.Math.Abs(size.Height - targetHeight);
                    }
                }

                // Cannot find the one match the aspect ratio, ignore the requirement
                if (optimalSize == null)
                {
                    minDiff = double.MaxValue;
                    foreach (Com.Brisaren.Usb.Size size in sizes)
                    {
                        if (System.Math.Abs(size.Height - targetHeight) < minDiff)
                        {
                            optimalSize = size;
                            minDiff = System.Math.Abs(size.Height - targetHeight);
                        }
                    }
                }



                return optimalSize;
            }



        #endregion SurfaceHolder callback
    }

}
