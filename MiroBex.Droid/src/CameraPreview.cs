/*
 * Hosts an Android camera preview that feeds NV21 frames to a video encoder, with optional face
 * detection, snapshots and a torch. The camera is set up in SurfaceChanged, which runs it with a
 * small pool of reusable callback buffers. OnPreviewFrame either returns each buffer to the camera
 * or passes it through SendFrame to the DroidEncoder, which gives it back through
 * MessageFromEncoder. A one-second timer posts back to the constructing thread's synchronization
 * context so WakeUp can adjust the encoder frame rate. Face results come back through
 * OnFaceListReady, which draws ovals on a transparent overlay view and completes any pending
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;

using Android.Renderscripts;
using Android.Runtime;
using Android.Views;

using Xamarin.Forms;

using Vclient;
using Base;
using static Base.Util;
using MiroBex.Resx;
using System.IO;

using Camera = Android.Hardware.Camera;
using CameraFacing = Android.Hardware.CameraFacing;
using Color = Android.Graphics.Color;
using Element = Android.Renderscripts.Element;
using Matrix = Android.Graphics.Matrix;
using Rect = Android.Graphics.Rect;
using Type = Android.Renderscripts.Type;

namespace MiroBex.Droid
{
    /// <summary>
    /// Lays out two full-size child views: a surface for the camera preview and a transparent
    /// overlay above it that face ovals are drawn on.
    /// </summary>
    public sealed class CameraPreview : CameraPreviewBase, ISurfaceHolderCallback, Camera.IPreviewCallback
    {
        /// <summary>
        /// Native conversion from an NV21 buffer into a width x height ARGB pixel block; Snap
        /// passes it a locked bitmap's pixel pointer.
        /// </summary>
        [DllImport("MyRoomNativeAndroid", EntryPoint = "N21toARGB")]
        private static extern void N21toARGB([In] IntPtr argb, [In] IntPtr nv21, 
                                                int width, int height);

        /// <summary>
        /// Native ARGB rotation entry point.
        /// </summary>
        [DllImport("MyRoomNativeAndroid", EntryPoint = "RotateARGB")]
        private static extern int RotateARGB([In] IntPtr src_argb, [In] IntPtr dst_argb,
                                      int src_width, int src_height, int degrees);


        /// <summary>
        /// Capture width and height start from the config defaults and can be replaced by the
        /// constructor and by SurfaceChanged; the value left after SurfaceChanged is the preview
        /// size the camera actually accepted.
        /// </summary>
        private int mWidth = App.m_configSettings.GetDefaultCameraWidth();
        private int mHeight = App.m_configSettings.GetDefaultCameraHeight();
        /// <summary>
        /// Preview fps range chosen in OnMeasure, in the camera API's thousandths of a frame per
        /// second; {0, 0} means no range was chosen, and SurfaceChanged then leaves the camera
        /// default.
        /// </summary>
        private int[] fpsRange = new int[2];

        private SurfaceView mSurfaceView = null;
        /// <summary>
        /// Overlay surface that OnFaceListReady and CameraFaceDetect draw on and clear.
        /// </summary>
        private SurfaceView mDrawingView = null;
        private Paint m_paint = null;

        private ISurfaceHolder mHolder = null;

        /// <summary>
        /// True once SurfaceChanged has queued buffers and started the preview; SurfaceDestroyed
        /// clears it so the next SurfaceChanged restarts the preview.
        /// </summary>
        public bool IsPreviewing { get; set; }
        private Camera.Size mPreviewSize = null;

        /// <summary>
        /// Cached from the camera when Preview is assigned; OnMeasure and SurfaceChanged both
        /// depend on it.
        /// </summary>
        private IList<Camera.Size> supportedPreviewSizes = null;
        private IList<int[]> supportedPreviewFpsRange = null;

        private Camera mCamera = null;
        private AndroidFaceDetector m_android_face_detector = null;

        private IWindowManager windowManager = null;
        private System.Threading.Timer timer = null;
        private DroidEncoder mEncoder = null;
        /// <summary>
        /// Set by CameraSnap and consumed by the next preview frame that gets past the early
        /// returns in OnPreviewFrame.
        /// </summary>
        private bool m_wantSnapShot = false;
        private ImageFormatType mImageFormat;
        /// <summary>
        /// Captured in the constructor so timer ticks from a pool thread are posted back to the
        /// constructing thread.
        /// </summary>
        private SynchronizationContext m_syncContext = null;

        /// <summary>
        /// Set first thing in Dispose so late preview callbacks return at once.
        /// </summary>
        private bool m_disposed = false;
        private bool m_isGlass2 = false;

        // restart
        private bool m_restartEncoder = false;
        /// <summary>
        /// Counts preview frames while no encoder exists; OnPreviewFrame creates the encoder once
        /// it passes 5.
        /// </summary>
        private int m_restart_counter = 0;

        private Stopwatch m_stopwatch = new Stopwatch();
        /// <summary>
        /// Static counters, so they are shared by every instance of this class.
        /// </summary>
        private static int totframes = 0;
        private static int lastFrameCount = 0;
        private static int lastTotframesProcessing = 0;

        private bool m_detectionInProcess = false;
        /// <summary>
        /// Stream id kept across an encoder restart so the new encoder keeps sending on the same
        /// stream.
        /// </summary>
        private ushort m_curStreamId = 1;
        /// <summary>
        /// Chosen once in createEncoder while it is still MC_NONE, then reused on every later
        /// encoder restart.
        /// </summary>
        private Base.Util.MediaCodec m_codec;

        public static int myAngle;

        /// <summary>
        /// JNI constructor used by the Java runtime; it does none of the view, surface or timer
        /// setup that the context constructor performs.
        /// </summary>
        public CameraPreview(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public Camera Preview
        {
            get
            {
                return mCamera;
            }

            // Assigning a camera caches its supported preview sizes and fps ranges, and
            // RequestLayout makes OnMeasure run again so it can choose fpsRange from them.
            set
            {
                mCamera = value;
                if (mCamera != null)
                {
                    supportedPreviewSizes = Preview.GetParameters().SupportedPreviewSizes;
                    supportedPreviewFpsRange = Preview.GetParameters().SupportedPreviewFpsRange;
                    this.RequestLayout();
                }
            }
        }

        public override void CameraRotate()
        {
        }

        /// <summary>
        /// Builds the preview and overlay views, registers for surface events, and starts the
        /// one-second stats timer.
        /// </summary>
        public CameraPreview(Context context, CameraPreviewRenderer aRenderer) : base(context, aRenderer)
        {
            Logger.DLog(" --- new CameraPreview  thread id {0}-----", Thread.CurrentThread.ManagedThreadId);
            this.m_syncContext = System.Threading.SynchronizationContext.Current;

            // With large resolution enabled, 1280x720 replaces the config default; SurfaceChanged
            // can still fall back to another size if the camera does not support it.
            var videoSettings = VSettings.load(false);
            if (videoSettings.IsVideoLargeResolutionEnabled)
            {
                mWidth = 1280;
                mHeight = 720;
            }

            m_paint = new Paint(PaintFlags.AntiAlias);
            m_paint.Color = Color.CornflowerBlue;
            m_paint.SetStyle(Paint.Style.Fill);

            mSurfaceView = new SurfaceView(context);

            // The overlay is transparent and ordered as a media overlay so it shows above the
            // camera surface.
            mDrawingView = new SurfaceView(context);
            mDrawingView.Holder.SetFormat(Format.Transparent);
            mDrawingView.SetZOrderMediaOverlay(true);

            AddView(mSurfaceView);
            AddView(mDrawingView);

            windowManager = base.Context.GetSystemService(global::Android.Content.Context.WindowService).JavaCast<IWindowManager>();

            IsPreviewing = false;

            // install the deep green crazy callback
            this.mHolder = mSurfaceView.Holder;
            this.mHolder.AddCallback(this);
            // Push buffers are the surface type the older camera API expects for a preview
            // display.
            this.mHolder.SetType(SurfaceType.PushBuffers);

            fpsRange[0] = 0;
            fpsRange[1] = 0;

            NeedKeyFrame = false;

            if( App.IsRunningOnGlass2(App.s_userRecord))
            {
                m_isGlass2 = true;
            }

            m_android_face_detector = new AndroidFaceDetector(context);
            // Face results arrive on the detector's thread; OnFaceListReady moves the drawing work
            // to the main thread.
            m_android_face_detector.FaceListener += new EventHandler<FaceListEventArgs>(OnFaceListReady);

            TimerCallback tcb = new TimerCallback(onTimer);
            // First tick after 1000 ms, then every 1000 ms; the instance itself is passed as the
            // timer state.
            timer = new System.Threading.Timer(tcb, this, 1000, 1000);
            m_stopwatch.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread. It only posts opcode 12 to the captured context and does
        /// nothing when the constructor ran without one, in which case WakeUp never runs.
        /// </summary>
        private static void onTimer(Object state)
        {
            var engine = (CameraPreview)state;

            ThreadMessage tmsg = new ThreadMessage(12);
            if (engine.m_syncContext != null)
            {
                engine.m_syncContext.Post(engine.WakeUp, tmsg);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Set before Stop so OnPreviewFrame ignores any frame still in flight while the camera
            // shuts down.
            m_disposed = true;

            if (disposing)
                Stop();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Releases the timer, the encoder and the camera, in that order; each is nulled so a
        /// second call does nothing.
        /// </summary>
        public override void Stop()
        {
            Logger.DLog(" --- CameraPreview Stop  -----");
            this.turnPerfMetrics(false);

            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }

            if (mEncoder != null)
            {
                // Cleared so the encoder stops as a full stop, unlike the restart in SendFrame,
                // which sets it true.
                mEncoder.m_isRestart = false;
                mEncoder.Stop();
                mEncoder = null;
            }

            if (mCamera != null)
            {
                mCamera.StopPreview();
                mCamera.Release();
                mCamera = null;
            }
        }

        /// <summary>
        /// Runs on the captured context once a second. It compares the running count of frames sent
        /// with the previous tick to get frames per second, reports it together with the encoder's
        /// own fps, and sets the encoder rate.
        /// </summary>
        public void WakeUp(object state)
        {
            var msg = (ThreadMessage)state;

            switch (msg.m_opcode)
            {
                case 12:
                    lastFrameCount = totframes;

                    int thisRoundTotalProcessed = RoomClient.TotalVideoFramesSent;
                    // Example: 300 frames sent at the last tick and 320 now gives rate 20, so the
                    // encoder is set to 30; a rate of 16 or less drops it to 15.
                    int rate = thisRoundTotalProcessed - lastTotframesProcessing;
                    lastTotframesProcessing = thisRoundTotalProcessed;

                    if ( mEncoder != null )
                    {
                        var fps = mEncoder.Fps();
                        List<int> fpsInfo = new List<int>{rate, fps};
                        MessagingCenter.Send(this, "Video_FPS", fpsInfo);
                    }


                    if (mEncoder != null )
                    {
                        if ( rate <= 16)
                        {
                            mEncoder.FrameRate = 15;
                        }
                        else
                        {
                            mEncoder.FrameRate = 30;
                        }

                    }
                    break;
            }
        }

        #region override
        /// <summary>
        /// Switches between torch and off only when the device reports a flash and a camera is
        /// open; any failure from the camera is logged and ignored.
        /// </summary>
        public override void EnableLight(bool enable)
        {
            try
            {
                if (Android.App.Application.Context.PackageManager.HasSystemFeature("android.hardware.camera.flash") && mCamera != null )
                {
                    Camera.Parameters para = mCamera.GetParameters();

                    if (enable)
                    {
                        para.FlashMode = Camera.Parameters.FlashModeTorch;
                    }
                    else
                    {
                        para.FlashMode = Camera.Parameters.FlashModeOff;
                    }
                    mCamera.SetParameters(para);
                }
            }
            catch (Exception e)
            {
                Logger.DLog("Can't set the flashlight. {0}", e.Message);
            }
        }

        #region override
        /// <summary>
        /// Only raises the request flag; the actual capture happens in OnPreviewFrame on the next
        /// frame that reaches the snapshot check.
        /// </summary>
        public override void CameraSnap()
        {
            if (mCamera != null)
            {
                m_wantSnapShot = true;
                m_snapshot_bitmap = null;
            }
        }

        /// <summary>
        /// Pushes the mode to the encoder, wipes the overlay and drops remembered face rectangles,
        /// so ovals from an earlier session are not drawn again or sent with frames.
        /// </summary>
        public override void CameraFaceDetect(bool enable)
        {
            m_faceDetectionMode = enable;

            if (mEncoder != null)
            {
                mEncoder.m_faceDetectionMode = m_faceDetectionMode;
            }

            if (mDrawingView != null)
            {
                Canvas canvas = mDrawingView.Holder.LockCanvas();
                if (canvas != null)
                {
                    canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);
                    mDrawingView.Holder.UnlockCanvasAndPost(canvas);
                }
            }

            faceRects.Clear();
        }

        /// <summary>
        /// The argument is not a camera zoom index but a key: 2 looks up "Zoom-2x" in the Forms
        /// application properties, and the stored value is what goes to the camera.
        /// </summary>
        public override void CameraZoom(int zoomLevel)
        {
            try
            {
                if (mCamera != null)
                {
                    string key = String.Format("Zoom-{0}x", zoomLevel);
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey(key))
                    {
                        zoomLevel = (int)Xamarin.Forms.Application.Current.Properties[key];
                        Logger.DLog("AndroidDevice.CameraZoom: key = {0}, zoomLevel = {1}", key, zoomLevel);
                        Camera.Parameters para = mCamera.GetParameters();
                        para.Zoom = zoomLevel;
                        mCamera.SetParameters(para);
                    }
                    else
                    {
                        Logger.Log(LogSeverity.error, LogCategory.context, "AndroidDevice.CameraZoom: key not found in Application Properties = {0}", key);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.DLog(e.ToString());
            }
        }

        /// <summary>
        /// The facing enum value is used directly as the camera id.
        /// </summary>
        public override void OpenCamera()
        {
            int dir = (int)this.cameraFacing;

            //
            // Camera open will return null if it is  called multiple times
            Preview = Camera.Open(dir);
        }

        /// <summary>
        /// Width and height are passed twice to fill the placeholders of the resource format
        /// string.
        /// </summary>
        public override void RequestCameraInfo()
        {
            var info = String.Format(AppResources.Label_VideoSnapRes, mWidth, mHeight, mWidth, mHeight);
            MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "CameraToastInfo", info);
        }
        #endregion

        #region private methods
        public void turnPerfMetrics(bool onOrOff)
        {
        }

        #endregion

        /// <summary>
        /// The encoder hands each preview buffer back here with opcode 10 when it is done,
        /// returning it to the camera pool; without this the camera would run out of callback
        /// buffers.
        /// </summary>
        public void MessageFromEncoder(object sender, ThreadMessage e)
        {
            switch (e.m_opcode)
            {
                case 10:
                    {
                        byte[] buff = (byte[])e.NextMessage();
                        if (mCamera != null)
                        {
                            mCamera.AddCallbackBuffer(buff);
                        }
                    }
                    break;
            }
        }

        #endregion
        /// <summary>
        /// Compresses an NV21 frame of w x h into JPEG bytes at quality 90, covering the whole
        /// frame.
        /// </summary>
        private byte[] ConvertYuvToJpeg(byte[] yuvData, int w, int h)
        {
            YuvImage yuvImage = new YuvImage(yuvData, ImageFormatType.Nv21, w, h, null);
            MemoryStream stream = new MemoryStream();
            int quality = 90;

            yuvImage.CompressToJpeg(new Rect(0, 0, w, h), quality, stream);

            byte[] jpegData = stream.ToArray();
            return jpegData;
        }

        public static Bitmap bytesToBitmap(byte[] imageBytes)
        {
            return BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
        }

        private RenderScript rs = null;
        private ScriptIntrinsicYuvToRGB yuvToRgbIntrinsic = null;
        private Type.Builder yuvType = null;
        private Type.Builder rgbaType = null;
        private Allocation yuvAllocation = null;
        private Allocation rgbaAllocation = null;

        private Bitmap bmpout = null;

        /// <summary>
        /// Converts with a RenderScript YUV-to-RGB intrinsic. The script, the allocations and the
        /// output bitmap are cached in fields and rebuilt only when the frame size grows or
        /// changes, so a later call with the same size writes into the same bitmap that was
        /// returned before.
        /// </summary>
        public Bitmap ConvertYuvImageToBitmap(Context context, YuvImage yuvImage)
        {
            int w = yuvImage.Width;
            int h = yuvImage.Height;

            if (bmpout == null || bmpout.Width != w || bmpout.Height != h)
            {
                bmpout = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
            }

            if (rs == null)
            {
                rs = RenderScript.Create(context);
                yuvToRgbIntrinsic = ScriptIntrinsicYuvToRGB.Create(rs, Element.U8_4(rs));

            }

            // The input allocation is a flat byte array as long as the YUV data; it is recreated
            // only when a larger frame arrives.
            if (yuvAllocation == null || yuvAllocation.BytesSize < yuvImage.GetYuvData().Length)
            {
                yuvType = new Type.Builder(rs, Element.U8(rs)).SetX(yuvImage.GetYuvData().Length);
                yuvAllocation = Allocation.CreateTyped(rs, yuvType.Create(), AllocationUsage.Script);
            }

            // Resized when the output needs more bytes than the allocation holds: element size
            // times w times h.
            if (rgbaAllocation == null || rgbaAllocation.BytesSize < (rgbaAllocation.Element.BytesSize * w * h))
            {
                rgbaType = new Type.Builder(rs, Element.RGBA_8888(rs)).SetX(w).SetY(h);
                rgbaAllocation = Allocation.CreateTyped(rs, rgbaType.Create(), AllocationUsage.Script);
            }
            yuvAllocation.CopyFrom(yuvImage.GetYuvData());
            yuvToRgbIntrinsic.SetInput(yuvAllocation);
            yuvToRgbIntrinsic.ForEach(rgbaAllocation);
            rgbaAllocation.CopyTo(bmpout);
            return bmpout;
        }

        /// <summary>
        /// Builds a smaller, upright bitmap for the local face detector. It needs a live encoder,
        /// because the rotation is read from it, and it records the scale in m_face_scale so
        /// OnFaceListReady can map results back to frame coordinates.
        /// </summary>
        public Bitmap makeBitmap(byte[] data)
        {
            YuvImage yuv_image = new YuvImage(data, ImageFormatType.Nv21, mWidth, mHeight, null);

            //** convert YuvImage to Bitmap
            Bitmap bm = ConvertYuvImageToBitmap(Android.App.Application.Context, yuv_image);

            int width = yuv_image.Width;
            int height = yuv_image.Height;

            // Example: a 1920x1080 frame has width over 1280, so the scale is 4 and the bitmap
            // becomes 480x270 before rotation; 1280x720 uses scale 2 and gives 640x360.
            if (width > 1280 || height > 1280)
            {
                m_face_scale = 4;
            }
            else
            {
                m_face_scale = 2;
            };

            int degree = 0;
            switch(mEncoder.Rotation)
            {
                case Rotation.R0:
                    degree = 0;
                    break;
                case Rotation.R90:
                    degree = 90;
                    break;
                case Rotation.R180:
                    degree = 180;
                    break;
                case Rotation.R270:
                    degree = 270;
                    break;
            }

            // Rotation is applied first, then the downscale, in a single CreateBitmap pass.
            Matrix matrix = new Matrix();
            matrix.SetRotate(degree);
            if (m_face_scale == 2)
            {
                matrix.PostScale(.5f, .5f);
            }
            else if (m_face_scale == 4)
            {
                matrix.PostScale(.25f, .25f);
            }

            bm = Bitmap.CreateBitmap(bm, 0, 0, width, height, matrix, true);

            return bm;
        }

        /// <summary>
        /// Camera callback for each filled buffer. Each path either hands the buffer back with
        /// AddCallbackBuffer or passes it on toward the encoder; a buffer kept on neither path
        /// leaves the camera with one fewer buffer to fill.
        /// </summary>
        public void OnPreviewFrame(byte[] data, Camera camera)
        {
            if (m_disposed)
            {
                // already have pull the plug - no need to process 
                // not QC'ed well. When you come back from my room - 
                // this method is still relinquished even after stop
                return;
            }

            if (mCamera == null)
                return;

            // While no encoder exists, frames are returned unused. From a counter of 0 the encoder
            // is created on the sixth frame; after a key-frame restart the counter starts at 1, so
            // it is created on the fifth frame.
            if (mEncoder == null)
            {
                // This will be triggered once vclient is ready to accept data.
                m_restart_counter++;
                if (m_restart_counter > 5)
                {
                    m_restart_counter = 0;
                    createEncoder(m_restartEncoder);
                }
                mCamera.AddCallbackBuffer(data);
                return;
            }

            // Counted before any dropping, so totframes includes frames later skipped for lack of
            // room or by the throttle.
            totframes++;
            if( roomClient != null )
            {
                // Drops the frame when the room client reports no room for this stream.
                if (roomClient.hasSpace(mEncoder.streamId) == false)
                {
                    mCamera.AddCallbackBuffer(data);
                    return;
                }

                // Keeps at least 65 ms between accepted frames, which caps the rate near 15 fps
                // when App.IsRunningOnGlass2 reported true.
                if (m_isGlass2)
                {
                    // Glass 2 overheats when here are more then one client..
                    if (m_stopwatch.ElapsedMilliseconds < 65)
                    {
                        mCamera.AddCallbackBuffer(data);
                        return;
                    }
                    m_stopwatch.Restart();
                }
            }

            // With face detection requested but no working detector, the camera is stopped and the
            // app is told; this buffer is not handed back because Stop has released the camera.
            if (m_faceDetectionMode && !m_android_face_detector.IsOperational)
            {
                Stop();
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "FaceDetectionNotSupported");
                    return;
                });
                return;
            }

            // A snapshot still being built drops incoming frames.
            if (m_workingOnSnapShot )
            {
                mCamera.AddCallbackBuffer(data);
                return;
            }

            // Without face detection the snapshot is taken synchronously on this callback and the
            // frame is not sent to the encoder.
            if (m_wantSnapShot && !m_faceDetectionMode)
            {
                m_workingOnSnapShot = true;
                m_wantSnapShot = false;
                Snap(data);
                mCamera.AddCallbackBuffer(data);
                m_workingOnSnapShot = false;
                return;
            }

            // Only one detection runs at a time; frames that arrive meanwhile are returned without
            // being sent.
            if( m_faceDetectionMode  )
            {
                if (m_detectionInProcess)
                {
                    mCamera.AddCallbackBuffer(data);
                    return;
                }
                m_detectionInProcess = true;
                if( m_wantSnapShot)
                {
                    m_workingOnSnapShot = true;
                }
                // Detection runs on a pool thread. On the snapshot path the detector gets a copy
                // because the original buffer goes straight back to the camera and may be
                // refilled; otherwise the same buffer is detected on and then sent.
                Task.Run(() =>
                {
                    try
                    {
                        if (m_wantSnapShot)
                        {
                            Snap(data);
                            var clonedData = (byte[])data.Clone();
                            detectFaces(clonedData);
                            mCamera.AddCallbackBuffer(data);
                        }
                        else
                        {
                            detectFaces(data);
                            SendFrame(data);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.DLog(e.ToString());
                        // Resets every flag so the next frame can start a new detection or
                        // snapshot.
                        m_detectionInProcess = false;
                        m_wantSnapShot = false;
                        m_workingOnSnapShot = false;
                        mCamera.AddCallbackBuffer(data);
                    }
                });
                return;
            }

            SendFrame(data);
        }
        /// <summary>
        /// Queues the frame for the encoder thread, or returns the buffer when there is no encoder.
        /// </summary>
        public void SendFrame(byte[] data )
        {
            if (mEncoder != null)
            {
                // A key-frame request is met by stopping the encoder as a restart and letting
                // OnPreviewFrame build a new one on the same stream id a few frames later.
                if (NeedKeyFrame)
                {
                    NeedKeyFrame = false;
                    m_restart_counter = 1;
                    m_restartEncoder = true;

                    if (mEncoder != null)
                    {
                        mEncoder.m_isRestart = true;
                        m_curStreamId = mEncoder.streamId;
                        mEncoder.Stop();
                        mEncoder = null;
                    }
                    mCamera.AddCallbackBuffer(data);
                    return;
                }

                // Opcode 10 carries the frame buffer and the shared faceRects list; the encoder
                // owns the buffer until it sends it back through MessageFromEncoder.
                ThreadMessage msg = new ThreadMessage(10);
                msg.Append(data);
                msg.Append(faceRects);
                mEncoder.PostThreadMessage(msg);
            }
            else
            {
                mCamera.AddCallbackBuffer(data);
            }
        }

        /// <summary>
        /// Face rectangles in full-frame coordinates, kept across detections and sent with every
        /// frame; they are added and trimmed only inside the main-thread handler in
        /// OnFaceListReady.
        /// </summary>
        private List<Android.Graphics.Rect> faceRects = new List<Rect>();
        /// <summary>
        /// Multiplier from detector bitmap coordinates back to the frame; only makeBitmap changes
        /// it, so on the GMS path it stays at its starting value of 1.
        /// </summary>
        private int m_face_scale = 1;
        // CAUTION: e.list has to be under lock and can not be accessd in background thread !!!
        private void OnFaceListReady(object sender, FaceListEventArgs e)
        {
            if (!m_faceDetectionMode)
            {
                m_workingOnSnapShot = false;
                m_detectionInProcess = false;
                return;
            }

            // The list reference is captured here and read later on the main thread.
            List<Android.Graphics.Rect> faces = e.list;

            // Drawing, list upkeep and snapshot completion run on the main thread; every exit path
            // clears m_detectionInProcess so OnPreviewFrame can start the next detection.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (mEncoder == null)
                {
                    m_wantSnapShot = false;
                    m_workingOnSnapShot = false;
                    m_detectionInProcess = false;
                    return;
                }

                bool got_some_detection = false;

                // Draw circle around the detected face..
                if (mDrawingView != null && mEncoder != null)
                {
                    Canvas canvas = mDrawingView.Holder.LockCanvas();
                    if (canvas != null)
                    {
                        canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);
                        if (!m_faceDetectionMode)
                        {
                            mDrawingView.Holder.UnlockCanvasAndPost(canvas);
                            m_workingOnSnapShot = false;
                            m_detectionInProcess = false;
                            return;
                        }

                        // Scales each result back up: with m_face_scale 4, a rect
                        // (100,50)-(150,100) becomes (400,200)-(600,400).
                        foreach (Android.Graphics.Rect r in faces)
                        {
                            if (m_face_scale == 1)
                            {
                                faceRects.Add(r);
                            }
                            else
                            {
                                Android.Graphics.Rect rect = new Android.Graphics.Rect(r.Left * m_face_scale, r.Top * m_face_scale,
                                     r.Right * m_face_scale, r.Bottom * m_face_scale);
                                faceRects.Add(rect);
                            }
                        }

                        if (faces.Count > 0)
                        {
                            got_some_detection = true;
                            // Keeps at most twice as many rects as faces just found, removing the
                            // oldest first: one new face added to three old rects leaves the two
                            // most recent.
                            while (faceRects.Count > faces.Count * 2)
                            {
                                faceRects.RemoveAt(0);
                            }
                        }

                        // Maps each rect to overlay coordinates. For a front camera it is mirrored
                        // across the frame width, then it is widened by 5 on the left and top and
                        // 10 on the right and bottom, then scaled by view size over frame size.
                        foreach (Android.Graphics.Rect rect in faceRects)
                        {
                            Matrix matrix = new Matrix();

                            float sx, sy;   // scaling factor
                            int l = rect.Left;
                            int t = rect.Top;
                            int r = rect.Right;
                            int b = rect.Bottom;
                            int wh = rect.Width();

                            // mDrawingView.Width is in portrait, and mWidth (Width resolution)
                            // is in horizontal.  So, have to swap for portrait.
                            // We are in portrait  mode for glassin. So, use mHeight.
                            // And the mWidth is in landscape.
                            if (mEncoder.Rotation == Rotation.R90 || mEncoder.Rotation == Rotation.R270)
                            {
                                // Example with R0, a front camera, mWidth 1280 and a 640-wide
                                // overlay: a rect from 100 to 300 mirrors to 980-1180, widens to
                                // 975-1190, and scales by 0.5 to 487.5-595.
                                if (cameraFacing == CameraFacing.Front)
                                {
                                    l = mHeight - r;
                                }
                                sx = (float)mDrawingView.Width / mHeight;
                                sy = (float)mDrawingView.Height / mWidth;
                            }
                            else
                            {
                                if (cameraFacing == CameraFacing.Front)
                                {
                                    l = mWidth - r;
                                }
                                sx = (float)mDrawingView.Width / mWidth;
                                sy = (float)mDrawingView.Height / mHeight;
                            }

                            r = l + wh;
                            RectF scaledRect = new RectF(l - 5, t - 5, r + 10, b + 10);
                            matrix.SetScale(sx, sy);
                            matrix.MapRect(scaledRect);
                            canvas.DrawOval(scaledRect, m_paint);

                            if (!m_faceDetectionMode)
                            {
                                break;
                            }
                        }

                        mDrawingView.Holder.UnlockCanvasAndPost(canvas);
                    }
                }

                // When nothing was found, one old rect is dropped per callback, so ovals fade out
                // over a few detections rather than all at once.
                if (!got_some_detection && faceRects.Count > 0)
                {
                    faceRects.RemoveAt(0);
                }

                // The snapshot stored by Snap is completed here with the current rects drawn on
                // it.
                if (m_wantSnapShot && m_snapshot_bitmap != null)
                {
                    SendSnapWithFaces(faceRects);
                    m_wantSnapShot = false;
                    m_workingOnSnapShot = false;
                    m_detectionInProcess = false;
                }
                else
                {
                    m_detectionInProcess = false;
                }
            });
        }

        /// <summary>
        /// Skips the frame while the detector is still busy. The GMS path takes raw NV21 with size
        /// and rotation; the other path needs the rotated, downscaled bitmap from makeBitmap.
        /// </summary>
        public void detectFaces(byte[] data)
        {
            if (mDrawingView != null && m_android_face_detector != null)
            {
                if (m_android_face_detector.m_looking_for_faces)
                {
                    return;
                }

                if (m_android_face_detector.IsOperational)
                {
                    if (m_android_face_detector.UseGMS)
                    {
                        m_android_face_detector.Detect(data, mWidth, mHeight, mEncoder.Rotation);
                    }
                    else
                    {
                        var bm = makeBitmap(data);
                        m_android_face_detector.Detect(bm);
                    }
                }
            }
        }

        // CAUTION!! JNI call - takes long bytes to process.
        void
        ARGBtoNV21(Bitmap bmp, byte[] yuv)
        {
            // Wraps EncodeRGBtoYUV420SP with locked pixels; the yuv array must hold
            // width*height*3/2 bytes.
            int width = bmp.Width;
            int height = bmp.Height;
            var pixels = bmp.LockPixels();
            EncodeRGBtoYUV420SP(yuv, pixels, width, height);
            bmp.UnlockPixels();
        }

        /// <summary>
        /// Writes a full-resolution Y plane, then one V,U byte pair for every 2x2 block into the
        /// NV21 layout. Each 4-byte source pixel is read as R,G,B and its fourth byte is skipped;
        /// results are clamped to 0..255.
        /// </summary>
        unsafe private void EncodeRGBtoYUV420SP(byte[] yuv420sp, IntPtr argb, int width, int height)
        {
            // no exception handling 
            // logic copied from
            // https://stackoverflow.com/questions/5272388/extract-black-and-white-image-from-android-cameras-nv21-format

            byte* pixels = (byte*)argb;

            int frameSize = width * height;

            int yIndex = 0;
            // Chroma starts right after the luma plane: for a 4x2 image the Y bytes take indices
            // 0..7 and the two V,U pairs take 8..11.
            int uvIndex = frameSize;

            int R, G, B, Y, U, V;
            int index = 0;
            int i = 0;

            for (int j = 0; j < height; j++)
            {
                for (int k = 0; k < width; k++)
                {
                    R = pixels[index];
                    G = pixels[index + 1];
                    B = pixels[index + 2];

                    // Integer conversion example: white (255,255,255) gives Y = 219 + 16 = 235 and
                    // U = V = 128.
                    Y = ((66 * R + 129 * G + 25 * B + 128) >> 8) + 16;
                    U = ((-38 * R - 74 * G + 112 * B + 128) >> 8) + 128;
                    V = ((112 * R - 94 * G - 18 * B + 128) >> 8) + 128;

                    yuv420sp[yIndex++] = (byte)((Y < 0) ? 0 : ((Y > 255) ? 255 : Y));
                    // Chroma is written only on even rows at even pixel counts, so each pair
                    // stands for a 2x2 block.
                    if (j % 2 == 0 && i % 2 == 0)
                    {
                        yuv420sp[uvIndex++] = (byte)((V < 0) ? 0 : ((V > 255) ? 255 : V));
                        yuv420sp[uvIndex++] = (byte)((U < 0) ? 0 : ((U > 255) ? 255 : U));
                    }

                    i++;
                    index += 4;
                }
            }
        }

        // CAUTION -- JAVA ArrayLIST too big to read in .NET - crash.
        //            used FastJavaByteArray instead.
        unsafe private void SaveNV21AsJpegFile(IntPtr data)
        {
            // local variable
            var arraySize = mWidth * mHeight * 3 / 2;
            // NV21 holds 12 bits per pixel: 1280x720 needs 1,382,400 bytes.
            var bytes = new byte[arraySize];

            // Reads the Java byte array through a raw pointer and copies it into a managed array.
            FastJavaByteArray fba_data = new FastJavaByteArray(data, true);
            IntPtr rawPointer = new IntPtr((void*)fba_data.Raw);
            Marshal.Copy(rawPointer, bytes, 0, arraySize);
            var jpegBtyes = ConvertYuvToJpeg(bytes, mWidth, mHeight);

            // Always writes the same file name in the app's external files directory, so each call
            // replaces the previous image.
            var newFile = new Java.IO.File(Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath, "MyRoom.jpg");
            using (var stream = new Java.IO.FileOutputStream(newFile))
            {
                stream.Write(jpegBtyes);
            }
        }

        /// <summary>
        /// Snapshot held while face detection is running, completed with face circles in
        /// OnFaceListReady.
        /// </summary>
        private Bitmap m_snapshot_bitmap = null;
        /// <summary>
        /// Blocks further frames in OnPreviewFrame while a snapshot is being made.
        /// </summary>
        private bool m_workingOnSnapShot = false;

        /// <summary>
        /// Converts an NV21 frame to ARGB in native code, rotates it to match the encoder rotation,
        /// and then either raises the image at once or, in face-detection mode, keeps it for
        /// SendSnapWithFaces. It reads mEncoder.Rotation, so it needs a live encoder.
        /// </summary>
        unsafe private void Snap(byte[] data)
        {
            Logger.DLog("-- Snap Camera to Content --- ");

            try
            {
                // The bitmap size must match the frame in data, because the native call writes
                // mWidth x mHeight pixels into the locked pixels.
                Bitmap bm = Bitmap.CreateBitmap(mWidth, mHeight, Bitmap.Config.Argb8888);

                var pixelData = bm.LockPixels();

                fixed (byte* srcNV21_data = data)
                {
                    IntPtr ptr_dst_argb = pixelData;
                    IntPtr ptr_src_nv21 = new IntPtr(srcNV21_data);

                    N21toARGB(ptr_dst_argb, ptr_src_nv21, mWidth, mHeight);

                    bm.UnlockPixels();
                }

                // Snapshot has to support orientation.
                if (mEncoder.Rotation != Rotation.R0)
                {
                    // Building the bitmap with a 90 or 270 degree matrix swaps its width and
                    // height in the result.
                    Matrix matrix = new Matrix();

                    if (mEncoder.Rotation == Rotation.R90)
                    {
                        matrix.PostRotate(90);
                    }
                    else if (mEncoder.Rotation == Rotation.R180)
                    {
                        matrix.PostRotate(180);
                    }
                    else if (mEncoder.Rotation == Rotation.R270)
                    {
                        matrix.PostRotate(270);
                    }
                    var bitmap1 = Android.Graphics.Bitmap.CreateBitmap(bm, 0, 0, mWidth, mHeight, matrix, true);
                    bm = null;
                    bm = bitmap1;
                }

                if (m_faceDetectionMode)
                {
                    // We have to draw circles at the face detection area. 
                    // Later
                    m_snapshot_bitmap = bm;
                }
                else
                {
                    // Outside face-detection mode the snapshot is raised right away; the snapshot
                    // state flags are cleared by the caller in OnPreviewFrame.
                    var fileName = MiroBex.CameraPreview.buildSnapshotFileName("png");
                    RaiseSnapImageReady(this, new SnapImageDetails() { Name = fileName, SnapImage = bm });
                }
            }
            catch (Exception e)
            {
                Logger.DLog("Failed to create snap. {0}", e.Message);
                m_wantSnapShot = false;
                m_workingOnSnapShot = false;
            }

        }

        /// <summary>
        /// Draws a filled circle for each face on the stored snapshot, centred on the rect with a
        /// radius of half its width, and raises the image.
        /// </summary>
        private void SendSnapWithFaces(List<Android.Graphics.Rect> faces)
        {
            Logger.DLog("  -----  SendSnapWithFaces   ------");
            if (m_snapshot_bitmap != null)
            {
                var canvas = new Canvas(m_snapshot_bitmap);

                if (canvas != null)
                {
                    foreach (Android.Graphics.Rect rect in faces)
                    {
                        // Circles use the same paint as the overlay ovals, but the rects are in
                        // frame coordinates without the front-camera mirroring the overlay
                        // applies.
                        canvas.DrawCircle(rect.ExactCenterX(), rect.ExactCenterY(), rect.Width() / 2f, m_paint);
                    }
                }
            }

            // The image is raised even if no snapshot bitmap was stored, in which case SnapImage
            // is null.
            var fileName = MiroBex.CameraPreview.buildSnapshotFileName("png");
            RaiseSnapImageReady(this, new SnapImageDetails() { Name = fileName, SnapImage = m_snapshot_bitmap });
        }

        /// <summary>
        /// Any value other than 0, 90, 180 or 270 becomes R0.
        /// </summary>
        private static Rotation convertToRotationUnit(int degrees)
        {
            switch (degrees)
            {
                case 0:
                    return Rotation.R0;
                case 90:
                    return Rotation.R90;
                case 180:
                    return Rotation.R180;
                case 270:
                    return Rotation.R270;
                default:
                    return Rotation.R0;
            }
        }

        /// <summary>
        /// Combines the screen rotation with the camera sensor orientation. The result gives the
        /// angle for SetDisplayOrientation and the rotation the encoder applies to frames.
        /// </summary>
        private static void getRotationAngles(int cameraId, IWindowManager windowManager,
                                            out int orientationAngle, out Rotation encoderRotation)
        {
            int screenRotation = 0;

            // glass1 - landscape -> Rotation.0,  portrait -> Rotation.90
            // glass2 - Rotation is always set to landscape.
            SurfaceOrientation rotation = windowManager.DefaultDisplay.Rotation;
            switch (rotation)
            {
                case SurfaceOrientation.Rotation0:
                    screenRotation = 0;
                    break;
                case SurfaceOrientation.Rotation90:
                    screenRotation = 90;
                    break;
                case SurfaceOrientation.Rotation180:
                    screenRotation = 180;
                    break;
                case SurfaceOrientation.Rotation270:
                    screenRotation = 270;
                    break;
            }

            Camera.CameraInfo info = new Camera.CameraInfo();
            Android.Hardware.Camera.GetCameraInfo(cameraId, info);

            int displayAngle;
            // Front camera example: sensor 270 and screen 0 give 270 for the encoder and 90 for
            // the display; the display angle mirrors the sum.
            if (info.Facing == CameraFacing.Front)
            {
                displayAngle = (info.Orientation + screenRotation) % 360;
                displayAngle = (360 - displayAngle) % 360;  // compensate it.
                orientationAngle = displayAngle;
                // This undoes the compensation, so for a front camera the encoder gets (sensor +
                // screen) % 360.
                displayAngle = (360 - orientationAngle) % 360;
            }
            else
            {
                // Back camera example: sensor 90 and screen 0 give 90 for both display and
                // encoder.
                orientationAngle = (info.Orientation - screenRotation + 360) % 360;
                displayAngle = orientationAngle;
            }
            encoderRotation = convertToRotationUnit(displayAngle);
        }

        /// <summary>
        /// Builds and starts a new encoder only when none exists. sameStream keeps the old stream
        /// id after a key-frame restart; the encoder is started with the current capture size and
        /// format, so it should run after SurfaceChanged has set them.
        /// </summary>
        private void createEncoder(bool sameStream)
        {
            NeedKeyFrame = false;
            m_restartEncoder = false;
            if (mEncoder == null)
            {
                // Without a room client the codec falls back to H264.
                if (m_codec == Base.Util.MediaCodec.MC_NONE)
                {
                    if( roomClient != null )
                    {
                        m_codec = roomClient.getBestCompatibleEncoder();
                    }
                    else
                    {
                        m_codec = Base.Util.MediaCodec.MC_H264;
                    }
                }
                if (roomClient != null)
                {
                    roomClient.cameraCodecInUse = m_codec;
                }
                mEncoder = new DroidEncoder(roomClient, m_codec);
                mEncoder.m_isRestart = sameStream;
                mEncoder.m_faceDetectionMode = m_faceDetectionMode;

                // Lets the encoder return preview buffers to the camera through
                // MessageFromEncoder.
                mEncoder.listener += MessageFromEncoder;

                if( sameStream)
                {
                    Logger.DLog("Create new video Encoder. Keep same streamid: {0}", m_curStreamId);
                    mEncoder.streamId = m_curStreamId;
                }

                // Starts at 30 fps; WakeUp lowers it to 15 when throughput is low.
                mEncoder.FrameRate = 30;

                int unused;
                Rotation degress;
                getRotationAngles((int)cameraFacing, this.windowManager, out unused, out degress);

                mEncoder.Rotation = degress;

                mEncoder.Start(this.mWidth, this.mHeight, mImageFormat);
            }
        }

        private void dumpResolutions()
        {
            if (supportedPreviewSizes == null)
                return;

            Logger.DLog("Supported Sizes");
            for( int i = 0; i < supportedPreviewSizes.Count; i++)
            {
                int w = supportedPreviewSizes[i].Width;
                int h = supportedPreviewSizes[i].Height;

                Logger.DLog("w {0} h {1}", w, h);
            }
        }
        /// <summary>
        /// Sets up and starts the camera. It chooses a supported preview size, applies fps, focus
        /// and NV21, reads back what the camera accepted, creates the encoder, sets rotations and
        /// the renderer size, and on first start queues the callback buffers.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int w, int h)
        {
            Logger.DLog(" ---CameraPreview SurfaceChanged -- ");
            this.RequestLayout();

            dumpResolutions();

            if (mCamera == null)
                return;


            Camera.Parameters cameraParameters = null;
            try
            {
                cameraParameters = mCamera.GetParameters();
            }
            catch (Exception e)
            {
                Logger.Log(LogSeverity.fatal, LogCategory.context, "Camera GetParameters exception: {0}: {1}",
                    e.GetType().Name, e.Message);
                return;
            }
            
            // Width and height are swapped on every call when App.IsRunningOnGlass2 reports true.
            if (App.IsRunningOnGlass2(App.s_userRecord)  )
            {
                int tmp = this.mWidth;
                this.mWidth = this.mHeight;
                this.mHeight = tmp;
            }

            Camera.Size request_size = new Android.Hardware.Camera.Size(mCamera, this.mWidth, this.mHeight);
       
            // When the requested size is missing, it falls back to the first size 640 wide, then
            // the first 320 wide, then the first listed size; SuppotPreviewWidth sets mWidth and
            // mHeight itself when it matches.
            if (supportedPreviewSizes.Contains(request_size) == false)
            {
                if (SuppotPreviewWidth(640) == false &&      // Glass2.. which has that resolution
                    SuppotPreviewWidth(320) == false)      // nothing works..
                {
                    if (supportedPreviewSizes.Count > 0)
                    {
                        mWidth = supportedPreviewSizes[0].Width;
                        mHeight = supportedPreviewSizes[0].Height;
                    }
                    else
                    {   // never happen
                        Logger.Log(LogSeverity.fatal, LogCategory.context, "Failed to find Camera Preview Size");
                        return;
                    }
                }
            }

            cameraParameters.SetPreviewSize(mWidth, mHeight);
            cameraParameters.SetPictureSize(mWidth, mHeight);
            // Only applied when OnMeasure found a range; otherwise the camera keeps its default.
            if ( fpsRange[0] > 0 && fpsRange[1] > 0)
            {
                cameraParameters.SetPreviewFpsRange(fpsRange[0], fpsRange[1]);
            }

            if (cameraParameters.SupportedFocusModes.Contains(Camera.Parameters.FocusModeContinuousPicture))
            {
                cameraParameters.FocusMode = Android.Hardware.Camera.Parameters.FocusModeContinuousPicture;
                Logger.DLog(" --- Support video focus mode -");
            }

            // NV21 is required by the JPEG, bitmap and native conversion paths, which all assume
            // it.
            cameraParameters.PreviewFormat = Android.Graphics.ImageFormatType.Nv21;

            try
            {
                mCamera.SetParameters(cameraParameters);
            }
            catch (Exception e)
            {
                Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);
            }

            // Reads back the sizes actually set, because SetParameters may have thrown and left
            // the camera on other values.
            mWidth = cameraParameters.PreviewSize.Width;
            mHeight = cameraParameters.PreviewSize.Height;
            mImageFormat = cameraParameters.PreviewFormat;

            if (mEncoder == null)
            {
                createEncoder(m_restartEncoder);
            }
            
            int angle;
            Rotation degress;
            getRotationAngles((int)cameraFacing, this.windowManager, out angle, out degress);
            mEncoder.Rotation = degress;
            if (mCamera != null)
            {
                // The display angle differs from the encoder rotation for front cameras; see
                // getRotationAngles.
                mCamera.SetDisplayOrientation(angle);
            }
            _renderer.vidw = mWidth;
            _renderer.vidh = mHeight;
            // The renderer gets the upright frame size: for R90 or R270, 1280x720 is reported as
            // 720x1280.
            if (mEncoder.Rotation == Rotation.R90 || mEncoder.Rotation == Rotation.R270)
            {
                _renderer.vidw = mHeight;
                _renderer.vidh = mWidth;
            }
            else
            {
                _renderer.vidw = mWidth;
                _renderer.vidh = mHeight;
            }
            
            // if camera has called surface changed before calling surface created?
            if (!IsPreviewing)
            {
                // This makes sure the GC is not collecting the object.
                // glass1 crashes without this.
                int bitsPerPixel = ImageFormat.GetBitsPerPixel(cameraParameters.PreviewFormat);
                // Buffer size from bits per pixel: NV21 is 12 bits, so 1280x720 gives 1,382,400
                // bytes per buffer.
                int data_size = (cameraParameters.PreviewSize.Width *
                               cameraParameters.PreviewSize.Height *
                               bitsPerPixel) / 8;
                for(uint i = 0; i < NUM_PREVIEW_BUFFERS; i++ )
                {
                    byte[] btData = new byte[data_size];
                    mCamera.AddCallbackBuffer(btData);
                }

                // With-buffer mode makes the camera fill only buffers queued by AddCallbackBuffer,
                // so the two buffers here are the whole pool shared with the encoder.
                mCamera.SetPreviewCallbackWithBuffer(this);
                IsPreviewing = true;
                mCamera.StartPreview();
            }
        }

        /// <summary>
        /// Size of the preview buffer pool; each buffer held by the encoder or a detection task is
        /// one fewer for the camera to fill.
        /// </summary>
        static int NUM_PREVIEW_BUFFERS = 2;

        /// <summary>
        /// Finds the first supported size with this width and, as a side effect, switches mWidth
        /// and mHeight to it.
        /// </summary>
        private bool SuppotPreviewWidth(int aWidth)
        {
            for (int i = 0; i < supportedPreviewSizes.Count; i++)
            {
                Camera.Size size = supportedPreviewSizes[i];
                if (size.Width == aWidth)
                {
                    mWidth = size.Width;
                    mHeight = size.Height;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the size whose aspect ratio is within 0.1 of w/h and whose height is closest to h;
        /// if none is close enough in ratio, it picks the closest height of any size. Null input
        /// gives null.
        /// </summary>
        private Camera.Size GetOptimalPreviewSize(IList<Camera.Size> sizes, int w, int h)
        {
            double aspectTolerance = 0.1;

            double targetRatio = (double)w / (double)h;
            if (sizes == null)
                return null;

            Camera.Size optimalSize = null;
            double minDiff = Double.MaxValue;

            var targetHeight = h;

            // Example: for w=1920, h=1080 the target is about 1.78, so 1280x720 qualifies while
            // 640x480 (1.33) is skipped.
            foreach (Camera.Size size in sizes)
            {
                var ratio = (double)size.Width / size.Height;
                if (Math.Abs(ratio - targetRatio) > aspectTolerance)
                    continue;

                if (Math.Abs(size.Height - targetHeight) < minDiff)
                {
                    optimalSize = size;
                    minDiff = Math.Abs(size.Height - targetHeight);
                }
            }

            if (optimalSize == null)
            {
                minDiff = Double.MaxValue;

                foreach (Camera.Size size in sizes)
                {
                    if (Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = Math.Abs(size.Height - targetHeight);
                    }
                }
            }

            return optimalSize;
        }

        #region override

        /// <summary>
        /// Measures to the space offered and, with camera data cached, computes a preview size and
        /// chooses fpsRange for SurfaceChanged.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width = ResolveSize(SuggestedMinimumWidth, widthMeasureSpec);
            int height = ResolveSize(SuggestedMinimumHeight, heightMeasureSpec);

            SetMeasuredDimension(width, height);

            if (supportedPreviewSizes != null)
            {
                mPreviewSize = GetOptimalPreviewSize(supportedPreviewSizes, width, height);
            }

            // Starts from the first listed range, then takes the first range in list order that
            // contains 30, 20 or 15 fps. Each range is tested for all three rates before moving to
            // the next, so [15000,15000] listed before [7000,30000] wins.
            if(supportedPreviewFpsRange != null )
            {
                if( supportedPreviewFpsRange?.Count > 0 )
                {
                    fpsRange[0] = supportedPreviewFpsRange[0][0];
                    fpsRange[1] = supportedPreviewFpsRange[0][1];
                }
                foreach (int[] range in supportedPreviewFpsRange)
                {
                    if (30000 >= range[0] && 30000 <= range[1])
                    {
                        fpsRange[0] = range[0];
                        fpsRange[1] = range[1];
                        break;
                    }
                    if (20000 >= range[0] && 20000 <= range[1])
                    {
                        fpsRange[0] = range[0];
                        fpsRange[1] = range[1];
                        break;
                    }
                    if (15000 >= range[0] && 15000 <= range[1])
                    {
                        fpsRange[0] = range[0];
                        fpsRange[1] = range[1];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Both children fill the whole view, so overlay coordinates match the preview surface.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            int msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

            if (mSurfaceView != null)
            {
                mSurfaceView.Measure(msw, msh);
                mSurfaceView.Layout(0, 0, r - l, b - t);
            }

            if (mDrawingView != null)
            {
                mDrawingView.Measure(msw, msh);
                mDrawingView.Layout(0, 0, r - l, b - t);
            }
        }

        /// <summary>
        /// Binds the camera to the new surface; any exception from the camera is ignored.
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the preview but keeps the camera open; clearing IsPreviewing makes the next
        /// SurfaceChanged queue fresh buffers and start it again.
        /// </summary>
        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            Logger.DLog(" --- SurfaceDestroyed -- ");
            if (Preview != null)
            {
                Preview.StopPreview();
                IsPreviewing = false;
            }
        }
        #endregion
    }
}
