/*
 * Runs an Android Camera2 preview inside a TextureView and takes still photos from it. When the
 * texture becomes available, the view opens the camera picked by the parent's facing value. It
 * sizes itself and a JPEG ImageReader from the encoder's video size, then opens one capture
 * session whose outputs are the preview texture, any encoder targets and the reader. Zoom, flash,
 * focus and exposure settings are held in shared fields, and setUpCaptureRequestBuilder writes
 * them into every rebuilt preview or still request. A photo is a state machine in mState:
 * TakePhoto locks focus, MySnapshotCaptureCallback walks the focus and exposure states to a still
 * capture, and unlockFocus restarts the preview. While face detection is on, preview frames are
 * copied, scaled down, rotated, mirrored and passed to a detector, and the results are drawn over
 * the view and queued for the encoder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading.Tasks;
using System.IO;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware.Camera2;
using Android.Media;
using Android.Util;
using Android.Views;
using Android.Runtime;

using Java.Lang;
using Java.Nio;

using Base;
using Vclient;
using MiroBex.Resx;

namespace MiroBex.Droid.MRCamera2
{
	/// <summary>
	/// The view registers itself as its own SurfaceTexture listener, so the texture's lifecycle
	/// opens and closes the camera. Its fields are read and written from the main thread, from the
	/// background HandlerThread and from Task.Run face detection.
	/// </summary>
	internal class Camera2Surface : TextureView, TextureView.ISurfaceTextureListener
	{
		private const string TAG_IMAGER = "Imager";
		
        /// <summary>
        /// Multiplies the 200-pixel border that setUpCaptureRequestBuilder cuts from each side of
        /// the sensor's active array. Because it starts at 1, even the default crop is already
        /// inset by 200 pixels.
        /// </summary>
        private int mZoomLevel = 1;
        /// <summary>
        /// Receives the JPEG still captures. It is created in imagerOpenCameraInit and disposed in
        /// imagerClose. Its Surface is added to the session outputs in startPreviewSession and is
        /// the only target of the still request.
        /// </summary>
        private ImageReader mImageReader;

        /// <summary>
        /// Values held in mState. MySnapshotCaptureCallback moves forward through them. Only
        /// unlockFocus and startPreviewSession set the state back to STATE_PREVIEW, which is also
        /// the default value on construction.
        /// </summary>
        enum CaptureState
            {
            STATE_PREVIEW,          // Camera is dSisplaying preview
            STATE_WAITING_LOCK,     // Waiting for focus to be ready
            STATE_WAITING_PRECAPTURE,    // Waiting for the exposure to be ready
            STATE_WAITING_NON_PRECAPTURE, // Waiting for the exposure state to change
            STATE_PICTURE_TAKEN,    // Still picture was taken
            }

        /// <summary>
        /// setUpCaptureRequestBuilder calls this after it has set the shared zoom, flash, focus and
        /// exposure keys. The caller can then add its own keys and build or submit the request.
        /// </summary>
        private delegate void CaptureRequestReady(CaptureRequest.Builder captureRequestBuilder);

        private CaptureState mState;
        /// <summary>
        /// Written only by MySnapshotCaptureCallback: true when a result arrives while mState is
        /// STATE_PREVIEW, and false for every other state.
        /// </summary>
        private bool        mIsInPreview = false;

        private MySnapshotCaptureCallback mCaptureCallback;
        private MyOnImageAvailableListener m_imageAvailableListener;

        /// <summary>
        /// Creates the single snapshot callback that every lockFocus and runPrecaptureSequence
        /// capture reuses. The constructor calls this, so the callback exists before TakePhoto can
        /// run.
        /// </summary>
        void imagerConstruct()
            {
            mCaptureCallback = new MySnapshotCaptureCallback(this);
			}

        /// <summary>
        /// Releases the reader's buffers. After this call, startPreviewSession, captureStillPicture
        /// and RequestCameraInfo with UseMaxResSnapshot have no reader until openCamera runs again.
        /// </summary>
        void imagerClose()
            {
            if (mImageReader != null)
                {
                mImageReader.Dispose();
                mImageReader = null;
                }
			}

        /// <summary>
        /// The same format is used to query the supported sizes and to create the reader, so the
        /// chosen size is one the camera can deliver as JPEG.
        /// </summary>
        const ImageFormatType IMG_FORMAT = ImageFormatType.Jpeg;

        /// <summary>
        /// Target width for downsampling decoded snapshots in sendImageAsJpg. It reads m_encoder,
        /// so it needs an open encoder.
        /// </summary>
        private int desiredW()
            {
			return m_encoder.VideoSize.Width;
			}

        private int desiredH()
            {
			return m_encoder.VideoSize.Height;
			}

        /// <summary>
        /// Picks the still size and builds the reader. When App.IsRunningOnHMT is true, the largest
        /// size by area is used; otherwise the size nearest the encoder's video size is used. The
        /// listener runs on the background handler.
        /// </summary>
        private void imagerOpenCameraInit(Android.Hardware.Camera2.Params.StreamConfigurationMap map)
            {
            Android.Util.Size[] sizes = map.GetOutputSizes((int)IMG_FORMAT);
            Android.Util.Size theSize;

            if (App.IsRunningOnHMT(App.s_userRecord))
                { theSize = Camera2Utils.GetLargestSizeByArea(sizes); }
            else
                { theSize = Camera2Utils.FindNearestSizeByLength(sizes, m_encoder.VideoSize); }

            // Allowing two images means one can be decoded while the next is queued. saveImage
            // closes each image to free its slot for the reader.
            mImageReader = ImageReader.NewInstance(theSize.Width, theSize.Height, IMG_FORMAT, 2);
            m_imageAvailableListener = new MyOnImageAvailableListener(this);
            mImageReader.SetOnImageAvailableListener(m_imageAvailableListener, mBackgroundHandler);
			}
		
		/// <summary>
		/// Does nothing while a sequence is already running. Otherwise only the focus lock starts
		/// here, and every later step continues from capture callbacks.
		/// </summary>
		public void TakePhoto()
            {
            if (isCapturingPhoto())
                { return; }

			lockFocus();
 			}

        /// <summary>
        /// Only unlockFocus and startPreviewSession clear this condition, so a sequence that never
        /// reaches the still capture leaves TakePhoto refusing new requests.
        /// </summary>
        private bool isCapturingPhoto()
            {
            // A capture counts as running while the state has left STATE_PREVIEW; unlockFocus
            // returns it to STATE_PREVIEW once the still is taken.
            return (mState != CaptureState.STATE_PREVIEW);
            }

        /// <summary>
        /// The session and the builder exist only after startPreviewSession and
        /// MyCameraCaptureStateCallback have run. A call before that returns early and leaves
        /// mState at STATE_PREVIEW, so TakePhoto can be tried again.
        /// </summary>
        private void lockFocus()
            {
            Log.Debug(TAG_IMAGER, "lockFocus");

            if ((mPreviewSession == null) ||
                (mPreviewBuilder == null)) {
                return;
            }

            // This is how to tell the camera to lock focus.
            mPreviewBuilder.Set(CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Start);

            // Tell #mCaptureCallback to wait for the lock.
            mState = CaptureState.STATE_WAITING_LOCK;

            // Tell the camera to begin the exposure sequence!
            mPreviewSession.Capture(mPreviewBuilder.Build(), mCaptureCallback, mBackgroundHandler);
        }

		/// <summary>
		/// Runs when the still capture completes. The state is reset before the post, so TakePhoto
		/// accepts a new photo even before the preview has restarted on the main looper.
		/// </summary>
		private void unlockFocus()
            {
            Log.Debug(TAG_IMAGER, "unlockFocus");

            if ((mPreviewSession == null) ||
                (mPreviewBuilder == null))
                {
                return;
                }

            mState = CaptureState.STATE_PREVIEW;

            new Handler(Looper.MainLooper).Post(()=> 
                {
                // Reset the auto-focus trigger
                mPreviewBuilder.Set(CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Cancel);
                // mPreviewRequest was built earlier by updatePreview, so the Cancel trigger
                // written just above is not part of this repeating request. The trigger stays on
                // mPreviewBuilder until setUpCaptureRequestBuilder sets it back to Idle.
                mPreviewSession.SetRepeatingRequest(mPreviewRequest, new MyPreviewCaptureCallback(this), mBackgroundHandler);
                } );
        }

        /// <summary>
        /// Called from MySnapshotCaptureCallback when focus has locked but exposure has not
        /// converged. It sends a one-shot AE precapture trigger through the same shared builder and
        /// snapshot callback.
        /// </summary>
        private void runPrecaptureSequence()
            {
            Log.Debug(TAG_IMAGER, "runPrecaptureSequence");

            if ((mPreviewSession == null) ||
                (mPreviewBuilder == null))
                {
                return;
                }

            mPreviewBuilder.Set(CaptureRequest.ControlAePrecaptureTrigger, (int)ControlAEPrecaptureTrigger.Start);
            mState = CaptureState.STATE_WAITING_PRECAPTURE;
            mPreviewSession.Capture(mPreviewBuilder.Build(), mCaptureCallback, mBackgroundHandler);
            }

        /// <summary>
        /// Builds a new StillCapture request, not one from the preview builder, and targets only
        /// the ImageReader, so the frame arrives as JPEG in MyOnImageAvailableListener. The current
        /// zoom, flash and focus settings are copied in through setUpCaptureRequestBuilder.
        /// </summary>
        private void captureStillPicture()
            {
            if (mPreviewSession == null)
                { return; }

            Logger.DLog("Camera2 - captureStillPicture", new object[] { });

            var windowManager = base.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

            CaptureRequest.Builder captureBuilder = mCameraDevice.CreateCaptureRequest(CameraTemplate.StillCapture);
            Surface ss = mImageReader.Surface;
            captureBuilder.AddTarget(ss);

            setUpCaptureRequestBuilder(captureBuilder, true, captureRequestBuilder =>
                {
                // The JpegQuality key holds a byte, hence the sbyte cast. 100 is the top of its 1
                // to 100 range.
                captureRequestBuilder.Set(CaptureRequest.JpegQuality, (sbyte) 100);

                // The repeating preview stops here. It resumes only when this capture completes
                // and unlockFocus posts SetRepeatingRequest. A null handler delivers the
                // completion on the calling thread's looper.
                mPreviewSession.StopRepeating();
                mPreviewSession.Capture(captureRequestBuilder.Build(), new GenericSessionCallback(()=>
                    {
                    Logger.DLog("Camera2 - captureStillPicture - capturing done. unlockFocus() ", new object[] { });
                    unlockFocus();
                    }), null);
                });
			}

        /// <summary>
        /// Base angle per display rotation, used only for the back camera in getOrientation.
        /// </summary>
        static Dictionary<SurfaceOrientation, int> ORIENTATIONS = new Dictionary<SurfaceOrientation, int>()
			{
			{ SurfaceOrientation.Rotation0, 90 },
			{ SurfaceOrientation.Rotation90, 0 },
			{ SurfaceOrientation.Rotation180, 270 },
			{ SurfaceOrientation.Rotation270, 180 },
			};

        /// <summary>
        /// Returns the clockwise angle that sendImageAsJpg applies to a still so it appears upright
        /// for the current display rotation and sensor mounting.
        /// </summary>
        private int getOrientation()
            {
			var rotation = MainActivity.Instance.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay.Rotation;

			int imgangle;
			if(_parent.cameraFacing == Android.Hardware.CameraFacing.Back)
				{
				// Example: Rotation0 with a sensor at 90 gives (90+90+270)%360 = 90. Rotation90
				// with the same sensor gives (0+90+270)%360 = 0.
				imgangle = (ORIENTATIONS[rotation] + mSensorOrientation + 270) % 360;
				}
			else
				{
				// shouldn't switch 0 <-> 3,  and 2<->1 for front cam/portrait
				int index = (int)rotation * 90; // change enum to orientation value
				// Example: Rotation90 has enum value 1, so index becomes -90. With a sensor at
				// 270, the angle is (270+90+360)%360 = 0; at Rotation0 it stays 270.
				index = -index;

				imgangle = (mSensorOrientation - index + 360) % 360;
				}

			Log.Debug(TAG_IMAGER, string.Format("Camera rotation: {0}. Sensor: {1}. Image angle: {2}", rotation, mSensorOrientation, imgangle));
			return imgangle;
			}		

		/// <summary>
		/// The owning preview. It supplies the camera facing, face-detection mode, room client,
		/// renderer, drawing overlay and the key-frame flag.
		/// </summary>
		private Camera2Preview _parent;
        private AndroidFaceDetector m_android_face_detector;
        /// <summary>
        /// Cached in the constructor for detectFaces. The other methods fetch their own window
        /// manager each time they are called.
        /// </summary>
        private IWindowManager windowManager;

        /// <summary>
        /// Order matters here: the listener is set before any texture callback can arrive, and the
        /// background thread is started before openCamera passes mBackgroundHandler to the reader
        /// and session.
        /// </summary>
        public Camera2Surface(Context ctx, Camera2Preview parent) : base(ctx)
            {
            _parent = parent;

            SurfaceTextureListener = this;
            imagerConstruct();

            windowManager = ctx.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();

            startBackgroundThread();

            m_android_face_detector = new AndroidFaceDetector(ctx);
            // Results from this detector are for live preview frames. The still-image detector is
            // a separate instance inside MyOnImageAvailableListener.
            m_android_face_detector.FaceListener += OnFaceListReady;
            
            m_paint = new Paint(PaintFlags.AntiAlias);
            m_paint.Color = Color.CornflowerBlue;
            m_paint.SetStyle(Paint.Style.Fill);
        }
        
        /// <summary>
        /// Face rectangles in video coordinates, scaled back up from the detector image.
        /// updateFaceList trims and appends them, OnFaceListReady drops the oldest when nothing is
        /// found, and facePainting draws every entry.
        /// </summary>
        public List<Rect> faceRects = new List<Rect>();

        /// <summary>
        /// The detector may report on its own thread, so list changes and drawing are posted to the
        /// main thread. The mode is checked again there because detection may have been switched
        /// off in between.
        /// </summary>
        private void OnFaceListReady(System.Object sender, FaceListEventArgs e)
            {
            List<Rect> faces = e.list;

            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                if (_parent.m_faceDetectionMode == false)
                    { return; }
                if (m_encoder != null)
                    {
                    if (faces.Count() > 0)
                        { updateFaceList(faces); }
                    else
                        {
                        // An empty result removes only one old rectangle per callback, so drawn
                        // ovals disappear over several frames instead of all at once.
                        if (faceRects.Count > 0)
                            { faceRects.RemoveAt(0); }
                        }
                    facePainting();
                    }
                });
            }

        /// <summary>
        /// Allows only one background detection task at a time. It is set on the UI callback thread
        /// and cleared inside the task.
        /// </summary>
        private bool m_detectionInProcess = false;
        
        /// <summary>
        /// Called for every new preview frame. Frames that arrive while a task is still running are
        /// skipped. The flag is cleared on both the normal and the exception path, so one failing
        /// frame does not stop detection.
        /// </summary>
        public void OnSurfaceTextureUpdated(SurfaceTexture surface)
            {
            if ((_parent.m_faceDetectionMode == true) &&
                (m_detectionInProcess == false))
                {
                m_detectionInProcess = true;
                Task.Run(() =>
                    {
                    try
                        {
                        detectFaces();
                        m_detectionInProcess = false;
                        }
                    catch (System.Exception e)
                        {
                        Logger.DLog(e.ToString(), new object[] {});
                        m_detectionInProcess = false;
                        }
                    });
                }
            }

        /// <summary>
        /// Reused NV21 buffer. It is reallocated only when the rotated bitmap's pixel count
        /// changes.
        /// </summary>
        private byte[] m_yuv_data = null;
        private int m_face_img_w = 0, m_face_img_h = 0;
        /// <summary>
        /// Divisor from video size to detector image size. updateFaceList multiplies by it to map
        /// results back, so both must use the same value for a given frame.
        /// </summary>
        private int m_face_scale = 2;
        /// <summary>
        /// Cached copy of the view at detector size. A size change replaces it and skips that
        /// frame.
        /// </summary>
        private Bitmap m_view_bitmap = null;

        /// <summary>
        /// Copies the current view into a small bitmap, rotates and mirrors it, then hands it to
        /// the detector, either as a Bitmap or as NV21 bytes. Results come back later through
        /// OnFaceListReady.
        /// </summary>
        public void detectFaces()
            {
            if ((m_encoder == null) ||
                (m_android_face_detector == null))
                { return; }

            // previous detection still running
            if (m_android_face_detector.m_looking_for_faces)
                { return; }

            var rotation = windowManager.DefaultDisplay.Rotation;

            // large views are scaled down further before detection
            if ((Width > 1280) || (Height > 1280))
                { m_face_scale = 4; }
            else
                { m_face_scale = 2; }

            // match the video aspect to the view aspect
            int videoW = m_encoder.VideoSize.Width;
            int videoH = m_encoder.VideoSize.Height;
            bool videoIsLandscape = videoW > videoH;
            bool viewIsLandscape = Width > Height;
            // Example: a 1280x720 video on a 720x1280 portrait view is swapped to 720x1280. Height
            // 1280 is not above 1280, so the scale is 2, giving 360x640, which is already even.
            if (videoIsLandscape != viewIsLandscape)
                {
                videoW = m_encoder.VideoSize.Height;
                videoH = m_encoder.VideoSize.Width;
                }

            // Example of the larger scale: a 1080x1920 video on a 1080x1920 view uses scale 4 and
            // gives 270x480.
            videoW /= m_face_scale;
            videoH /= m_face_scale;

            // keep both dimensions even for the YUV conversion
            if (videoW % 2 != 0)
                { videoW++; }
            if (videoH % 2 != 0)
                { videoH++; }

            int imgW = videoW;
            int imgH = videoH;
            // On 90 and 270 display rotations, the width and height of the captured bitmap are
            // swapped relative to the scaled video size.
            if ((rotation == SurfaceOrientation.Rotation90) ||
                (rotation == SurfaceOrientation.Rotation270))
                {
                imgW = videoH;
                imgH = videoW;
                }

            // size changed, allocate a new bitmap and detect on the next frame
            if ((m_face_img_w != imgW) || (m_face_img_h != imgH))
                {
                // A size change only reallocates and returns. Detection resumes on the next frame,
                // once the cached size matches. GetBitmap(w, h) fills the new bitmap with the
                // current view content scaled to that size.
                if (m_view_bitmap != null)
                    {
                    m_view_bitmap.Recycle();
                    m_view_bitmap = null;
                    }

                m_face_img_w = imgW;
                m_face_img_h = imgH;
                m_view_bitmap = GetBitmap(m_face_img_w, m_face_img_h);
                return;
                }

            try
                {
                // Refills the cached bitmap with the current view content. An
                // IllegalStateException from this copy skips the frame without detecting.
                GetBitmap(m_view_bitmap);
                }
            catch (Java.Lang.IllegalStateException)
                {
                return;
                }

            bool mirror = true;
            // The frame is always mirrored before detection. updateFaceList and facePainting
            // mirror the results back to match.
            Bitmap faceBitmap = rotateBitmap(ref m_view_bitmap, rotation, imgW, imgH, mirror);

            if (m_android_face_detector.IsOperational)
                {
                // In the NV21 path the bitmap is already upright, so rotation 0 is passed to the
                // detector.
                if (m_android_face_detector.UseGMS)
                    {
                    // Example: a 360x640 bitmap needs 345,600 bytes, which is 230,400 luma bytes
                    // plus 115,200 bytes of interleaved chroma.
                    int yuvSize = faceBitmap.Width * faceBitmap.Height * 3 / 2;
                    if ((m_yuv_data == null) || (m_yuv_data.Length != yuvSize))
                        { m_yuv_data = new byte[yuvSize]; }

                    ARGBtoNV21(faceBitmap, m_yuv_data);
                    m_android_face_detector.Detect(m_yuv_data, faceBitmap.Width, faceBitmap.Height, Base.Util.Rotation.Rotation0);
                    return;
                    }

                m_android_face_detector.Detect(faceBitmap);
                }
            }

        /// <summary>
        /// The mirror is applied before the rotation. For 90 and 270 the vertical axis is flipped,
        /// which becomes a horizontal flip after the quarter turn, so every rotation ends up
        /// mirrored left to right. Any other rotation value leaves the matrix as identity.
        /// </summary>
        public static Bitmap rotateBitmap(ref Bitmap bitmap, SurfaceOrientation rotation, int scaleW, int scaleH, bool mirror)
            {
            float degree = 0;
            Matrix matrix = new Matrix();
            if (rotation == SurfaceOrientation.Rotation0)
                {
                if (mirror)
                    { matrix.PreScale(-1, 1); }
                }
            else if (rotation == SurfaceOrientation.Rotation90)
                {
                degree = -90;
                if (mirror)
                    { matrix.PreScale(1, -1); }
                }
            else if (rotation == SurfaceOrientation.Rotation180)
                {
                degree = -180;
                if (mirror)
                    { matrix.PreScale(-1, 1); }
                }
            else if (rotation == SurfaceOrientation.Rotation270)
                {
                degree = -270;
                if (mirror)
                    { matrix.PreScale(1, -1); }
                }

            matrix.PostRotate(degree);
            // Because of the transform, the result is normally a new bitmap. On 90 and 270 its
            // width and height are swapped relative to the input; filtering is off, so pixels are
            // mapped without smoothing.
            return Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
            }

        /// <summary>
        /// Horizontal flip only. The caller receives a newly created bitmap.
        /// </summary>
        public static Bitmap mirrorBitmap(Bitmap bitmap)
            {
            Matrix matrix = new Matrix();
            matrix.PreScale(-1, 1);
            bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, false);
            return bitmap;
            }

        /// <summary>
        /// Pins the bitmap's pixel memory so the pointer stays valid during the conversion. yuv
        /// must hold at least width*height*3/2 bytes.
        /// </summary>
        private void ARGBtoNV21(Bitmap bmp, byte[] yuv)
            {
            int bmpWidth = bmp.Width;
            int bmpHeight = bmp.Height;

            IntPtr nativePixels = bmp.LockPixels();

            EncodeRGBtoYUV420SP(yuv, nativePixels, bmpWidth, bmpHeight);

            bmp.UnlockPixels();
            }

        /// <summary>
        /// Converts with integer luma and chroma formulas into NV21 layout: a full-size Y plane,
        /// then one interleaved chroma pair for each 2x2 pixel block.
        /// </summary>
        unsafe void EncodeRGBtoYUV420SP(byte[] yuv420sp, IntPtr argb, int width, int height)
            {
            byte* pArgb = (byte*)argb.ToPointer();

            int frameSize = width * height;

            // Y is written from offset 0 and chroma from frameSize. Example: for 360x640, chroma
            // starts at byte 230,400.
            int yIndex = 0;
            int uvIndex = frameSize;

            int R, G, B;
            int Y, U, V;
            int pixel = 0;
            int index = 0;

            for (int j = 0; j < height; j++)
                {
                for (int i = 0; i < width; i++)
                    {
                    // calculate pixel color R, G, B,  skipping Alpha
                    R = pArgb[index];
                    G = pArgb[index + 1];
                    B = pArgb[index + 2];

                    // calculate YUV value
                    Y = ((66 * R + 129 * G + 25 * B + 128) >> 8) + 16;
                    V = ((-38 * R - 74 * G + 112 * B + 128) >> 8) + 128;
                    // The value held in V uses the blue-weighted coefficients and the one in U the
                    // red-weighted ones. U is written first, so each pair is stored red-difference
                    // then blue-difference, the order NV21 expects.
                    U = ((112 * R - 94 * G - 18 * B + 128) >> 8) + 128;

                    // YYYY/nUUUU/VVVV
                    yuv420sp[yIndex++] = (byte)((Y < 0) ? 0 : ((Y > 255) ? 255 : Y));

                    // half in height and in width
                    if (j % 2 == 0 && pixel % 2 == 0) 
                        {
                        // Chroma is taken from the top-left pixel of each 2x2 block. pixel counts
                        // across rows, so its parity matches the column parity only because
                        // detectFaces keeps widths even.
                        yuv420sp[uvIndex++] = (byte)((U < 0) ? 0 : ((U > 255) ? 255 : U));
                        yuv420sp[uvIndex++] = (byte)((V < 0) ? 0 : ((V > 255) ? 255 : V));
                        }
                    pixel++;
                    // Each source pixel takes 4 bytes and there is no per-row step, so the pixel
                    // memory is read as tightly packed rows.
                    index += 4;
                    }
                }
            }

        /// <summary>
        /// Degrees from the camera characteristics, read in openCamera and used by getOrientation.
        /// </summary>
        private int mSensorOrientation;
        
        /// <summary>
        /// Aspect ratio for OnMeasure. Zero means no ratio is set yet, and the view takes whatever
        /// size it is given.
        /// </summary>
        private int m_ratioWidth = 0, m_ratioHeight = 0;
        private CameraDevice mCameraDevice;
        /// <summary>
        /// Shared builder that lockFocus, runPrecaptureSequence and updatePreview all edit. Trigger
        /// keys left on it carry over into the next request built from it.
        /// </summary>
        private CaptureRequest.Builder mPreviewBuilder;
        /// <summary>
        /// The last built repeating request. It is set only in updatePreview and replayed by
        /// unlockFocus.
        /// </summary>
        private CaptureRequest mPreviewRequest;
		private Paint m_paint;
        
        /// <summary>
        /// Maps the preview buffer onto the view. On 90 and 270 it fits the buffer's rectangle,
        /// scales so the buffer covers the view and rotates about the centre. Example: on
        /// Rotation90 with a 1920x1080 view and a 1280x720 preview, the scale is max(1080/720,
        /// 1920/1280) = 1.5 and the rotation is 90*(1-2) = -90.
        /// </summary>
        private void configureTransform(int viewWidth, int viewHeight, Android.Util.Size previewSize)
            {
            if (previewSize == null)
                { return; }

            var windowManager = base.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            var rotation = windowManager.DefaultDisplay.Rotation;

            Android.Graphics.Matrix frameMatrix = new Matrix();
            RectF viewRect = new RectF(0, 0, viewWidth, viewHeight);
            RectF bufferRect = new RectF(0, 0, previewSize.Height, previewSize.Width);
            float centerX = viewRect.CenterX();
            float centerY = viewRect.CenterY();

            if (((int)SurfaceOrientation.Rotation90 == (int)rotation) ||
                ((int)SurfaceOrientation.Rotation270 == (int)rotation))
                {
                bufferRect.Offset(centerX - bufferRect.CenterX(), centerY - bufferRect.CenterY());
                frameMatrix.SetRectToRect(viewRect, bufferRect, Matrix.ScaleToFit.Fill);
                float scale = System.Math.Max((float)viewHeight/(float)previewSize.Height, (float)viewWidth/(float)previewSize.Width);
                frameMatrix.PostScale(scale, scale, centerX, centerY);
                frameMatrix.PostRotate(90 * ((int)rotation - 2), centerX, centerY);
                }
            else if (((int)SurfaceOrientation.Rotation180 == (int)rotation))
                { frameMatrix.PostRotate(90 * ((int)rotation - 4), centerX, centerY); }

		    SetTransform(frameMatrix);

            if (m_encoder != null)
                {
                // Only the facing value is passed on. The encoder uses it to refresh its own
                // rotation angle after every transform change.
                m_encoder.UpdateRotationAngle((int)_parent.cameraFacing);
                }
            }

		/// <summary>
		/// The texture's first availability is the only trigger shown for opening the camera.
		/// </summary>
		public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
            {
            openCamera(width, height);
            }

        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
            {
            closeCamera();
            return true; // Ownership of the texture is transferred back to the caller.
            }

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height)
            {
            // Re-applies the transform with the stored preview size. A null size, before
            // openCamera has set it, is ignored.
            configureTransform(width, height, mVideoPreviewSize);
            }

		protected override void Dispose(bool disposing)
            {
            // The camera is closed before the handler thread stops, so close work can still use
            // the thread while it is alive.
            closeCamera();
            stopBackgroundThread();
            base.Dispose(disposing);
            }

        HandlerThread mBackgroundThread;
        Android.OS.Handler mBackgroundHandler;

        /// <summary>
        /// Gives the camera callbacks, the reader listener and OnImageAvailable's posted work their
        /// own looper thread.
        /// </summary>
        void startBackgroundThread()
            {
            mBackgroundThread = new HandlerThread("CameraBackground");
            mBackgroundThread.Start();
            mBackgroundHandler = new Android.OS.Handler(mBackgroundThread.Looper);
            }

        void stopBackgroundThread()
            {
            if (mBackgroundThread == null)
                { return; }

            // QuitSafely lets messages that are already due finish. Join then blocks until the
            // thread ends, and only after that are the fields cleared.
            mBackgroundThread.QuitSafely();
            mBackgroundThread.Join();
            mBackgroundThread = null;
            mBackgroundHandler = null;
            }

        CameraCaptureSession mPreviewSession;
        FlashMode mFlashMode = FlashMode.Off;
		
        Android.Util.Size mVideoPreviewSize; // preview size being currently used by camera
        /// <summary>
        /// The sensor's active array. setUpCaptureRequestBuilder shrinks it for the zoom crop, so
        /// zoom is meaningful only after openCamera.
        /// </summary>
        Android.Graphics.Rect mStartBounds;

        /// <summary>
        /// Set-up order matters. First the characteristics and the encoder are read, because the
        /// view's aspect ratio, the renderer size and the ImageReader size all come from the
        /// encoder's video size. Then the transform is applied, and only then is the device opened.
        /// </summary>
        void openCamera(int width, int height)
            {
            CameraManager cm = (CameraManager)(Android.App.Application.Context.GetSystemService(Context.CameraService));
            string[] cameraIds = cm.GetCameraIdList();

		    int camFacing = (int) _parent.cameraFacing; // LensFacing.Back/0 Normal/Front, LensFacing.Front/1 Back
		    // The facing value is used directly as an index into the id list.
		    string camId = cameraIds[camFacing];

			// which orientation we are in
            var windowManager = base.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            var rotation = windowManager.DefaultDisplay.Rotation;

            mCharacteristics = cm.GetCameraCharacteristics(camId);

            m_encoder = Camera2Encoder.CreateEncoder(mCharacteristics, _parent.roomClient, this);
            if (m_encoder == null)
                {
                Logger.DLog("Camera2Surface.openCamera - m_encoder is null.", new object[] { });
                // Returning here leaves the camera unopened and no ImageReader created.
                return;
                }

            Android.Hardware.Camera2.Params.StreamConfigurationMap map = (Android.Hardware.Camera2.Params.StreamConfigurationMap)mCharacteristics.Get(CameraCharacteristics.ScalerStreamConfigurationMap);
            mVideoPreviewSize = m_encoder.VideoSize;

            mStartBounds = (Android.Graphics.Rect) mCharacteristics.Get(CameraCharacteristics.SensorInfoActiveArraySize);
            mSensorOrientation = (int)mCharacteristics.Get(CameraCharacteristics.SensorOrientation);

            // In portrait rotations the view ratio follows the video size as given, and in
            // landscape rotations it is swapped.
            if (rotation == SurfaceOrientation.Rotation0 ||
                rotation == SurfaceOrientation.Rotation180)
                { setAspectRatio(mVideoPreviewSize.Width, mVideoPreviewSize.Height); }
            else
                { setAspectRatio(mVideoPreviewSize.Height, mVideoPreviewSize.Width); }

            // update video size if orientation is landscape
            Android.Util.Size videoSize = m_encoder.VideoSize;
		    // The renderer gets the video dimensions swapped in landscape, the opposite of the
		    // aspect-ratio choice above.
		    if ((rotation == SurfaceOrientation.Rotation90) || (rotation == SurfaceOrientation.Rotation270))
                {
                _parent._renderer.vidw = videoSize.Height;
				_parent._renderer.vidh = videoSize.Width;
                }
			else
				{ 
				_parent._renderer.vidw = videoSize.Width; 
                _parent._renderer.vidh = videoSize.Height;
                }

            // imageReader must be after video Size is set
            imagerOpenCameraInit(map);
            configureTransform(width, height, mVideoPreviewSize);

            try
                {
                // A null handler delivers MyGeneralStateCallback on the calling thread's looper. A
                // failure here is only logged, and the encoder and ImageReader created above stay
                // in place.
                cm.OpenCamera(camId, new MyGeneralStateCallback(this), null);
                }
            catch (System.Exception e)
                {
                Base.Logger.Log(LogSeverity.Error, LogCategory.Connect, "MRCamera2 openCamera exception: {0}: {1} ",
                			  e.GetType().Name, e.Message);
                }
            }

        /// <summary>
        /// Posts a toast text with the video size and the snapshot size. With UseMaxResSnapshot the
        /// snapshot size is the ImageReader's size; otherwise it is the video size.
        /// </summary>
        public void RequestCameraInfo()
            {
            if (m_encoder == null)
                {
                Logger.DLog("Camera2Surface.RequestCameraInfo - m_encoder is null.", new object[] { });
                return;
                }

            int target_w = Settings.UseMaxResSnapshot? mImageReader.Width : m_encoder.VideoSize.Width;
            int target_h = Settings.UseMaxResSnapshot? mImageReader.Height : m_encoder.VideoSize.Height;
            string str = string.Format(AppResources.Label_VideoSnapRes,
                                m_encoder.VideoSize.Width, m_encoder.VideoSize.Height, target_w, target_h); 
            Xamarin.Forms.MessagingCenter.Send<App, string>((App)Xamarin.Forms.Application.Current,
                                                                "CameraToastInfo", str);
            }
        
        /// <summary>
        /// Releases in order: session, then device, then encoder, then ImageReader. Each reference
        /// is set to null, so a second call does nothing.
        /// </summary>
        public void closeCamera()
            {
            if (null != mPreviewSession)
                {
                mPreviewSession.Close();
                mPreviewSession = null;
                }

            if (mCameraDevice != null)
                {
                mCameraDevice.Close();
                mCameraDevice = null;
                }

            if (m_encoder != null)
                {
                m_encoder.Stop();
                m_encoder = null;
                }

            imagerClose();
            }

        /// <summary>
        /// Opens a fresh session after dropping any old one, and resets the capture state so a
        /// half-finished photo cannot continue on the new session.
        /// </summary>
        void startPreviewSession()
            {
            if (mCameraDevice == null)
                { return; }

            if (SurfaceTexture == null)
                { return; }

            closePreviewSession();
            mState = CaptureState.STATE_PREVIEW;
            var texture = this.SurfaceTexture;
            // mVideoPreviewSize should be set by now after a camera is opened.
            texture.SetDefaultBufferSize(mVideoPreviewSize.Width, mVideoPreviewSize.Height);

            // One Surface wraps the texture, and it is both a repeating target and a session
            // output.
            Surface surface = new Surface(texture);

            // create CaptureRequestBuilder first
            mPreviewBuilder = mCameraDevice.CreateCaptureRequest(CameraTemplate.Preview);
            // prepare surface list for creating session
            List<Surface> surfaces = new List<Surface>();
            // configure output target
            mPreviewBuilder.AddTarget(surface);
            surfaces.Add(surface);

            if (m_encoder != null)
                {
                m_encoder.configureTarget(mPreviewBuilder, surfaces);
                }

            // The ImageReader surface is a session output but not a preview target. Repeating
            // frames therefore never reach it, and only captureStillPicture fills it.
            surfaces.Add(mImageReader.Surface);

            // The session is created asynchronously on the background handler. Until
            // MyCameraCaptureStateCallback stores it, mPreviewSession stays null and focus, zoom
            // and flash changes are ignored.
            mCameraDevice.CreateCaptureSession(surfaces, new MyCameraCaptureStateCallback(this), mBackgroundHandler);
            }

        void closePreviewSession()
            {
            if (mPreviewSession != null)
                {
                mPreviewSession.Close();
                mPreviewSession = null;
                }
            }

        /// <summary>
        /// Repeated values are ignored. A new level takes effect by rebuilding the repeating
        /// request; before the session exists it is only stored for the next build.
        /// </summary>
        public void SetZoomLevel(int level)
            {
            if (mZoomLevel == level)
                { return; }

            mZoomLevel = level;

            updatePreview(true);
            }

        public bool FaceModeIsOn { get { return _parent.m_faceDetectionMode; } }
        /// <summary>
        /// Turning detection on or off clears stored faces and wipes the overlay. The overlay
        /// canvas may be unavailable, in which case only the list is cleared.
        /// </summary>
        public void SetFaceDetection(bool detect)
            {
            _parent.m_faceDetectionMode = detect;

            // clear facing rectangle list
            faceRects.Clear();
            // make sure we clear canvas drawings
            Canvas canvas = _parent.mDrawingView.Holder.LockCanvas();
            if (canvas != null)
				{
				canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);
				_parent.mDrawingView.Holder.UnlockCanvasAndPost(canvas);
				}
            }

        /// <summary>
        /// Torch keeps the flash on continuously during preview. As with zoom, a change only
        /// rebuilds the repeating request when a session exists.
        /// </summary>
        public void EnableFlash(bool enable)
            {
            FlashMode fm = enable ? FlashMode.Torch : FlashMode.Off;
            
            if (mFlashMode == fm)
                { return; }

            mFlashMode = fm;

            updatePreview(true);
            }

        /// <summary>
        /// Stops the repeating stream, re-applies all shared settings to the preview builder and
        /// restarts it. The session is checked again in the callback in case it closed in the
        /// meantime.
        /// </summary>
        void updatePreview(bool refocus)
            {
            if ((mCameraDevice == null) ||
                (mPreviewSession == null))
                { return; }

            mPreviewSession.StopRepeating();

            setUpCaptureRequestBuilder(mPreviewBuilder, refocus, captureRequestBuilder =>
                {
                mPreviewRequest = captureRequestBuilder.Build();

                if (mPreviewSession != null)
                    { mPreviewSession.SetRepeatingRequest(mPreviewRequest, new MyPreviewCaptureCallback(this), mBackgroundHandler); }
                });
            }
        
        /// <summary>
        /// Prefers continuous-picture focus when the camera lists it, otherwise auto focus. It
        /// needs mCharacteristics from openCamera.
        /// </summary>
        int getProperAfMode()
            {
            var camAf = (int[])mCharacteristics.Get(CameraCharacteristics.ControlAfAvailableModes);

            if (camAf.Contains((int)ControlAFMode.ContinuousPicture))
                { return (int)ControlAFMode.ContinuousPicture; }

            return (int)ControlAFMode.Auto;
            }

        /// <summary>
        /// Applies zoom, flash, focus and exposure settings, then calls listener synchronously.
        /// Example: with an active array of 4000x3000, level 1 crops to (200,200,3800,2800) and
        /// level 2 to (400,400,3600,2600).
        /// </summary>
        void setUpCaptureRequestBuilder(CaptureRequest.Builder captureBuilder, bool refocus, CaptureRequestReady listener)
            {
            int borderWidth = 200;
            captureBuilder.Set(CaptureRequest.ScalerCropRegion, new Rect(borderWidth * mZoomLevel, borderWidth * mZoomLevel, mStartBounds.Right - borderWidth*mZoomLevel, mStartBounds.Bottom - borderWidth*mZoomLevel));

            captureBuilder.Set(CaptureRequest.FlashMode, (int) mFlashMode);
            captureBuilder.Set(CaptureRequest.ControlAfMode, getProperAfMode());
            // Idle clears any Start or Cancel trigger left on the shared builder, so a rebuilt
            // preview request does not fire a focus trigger again.
            captureBuilder.Set(CaptureRequest.ControlAfTrigger, (int)ControlAFTrigger.Idle);

            captureBuilder.Set(CaptureRequest.ControlAeMode, (int)ControlAEMode.On);
            captureBuilder.Set(CaptureRequest.ControlAeAntibandingMode, (int)ControlAntibandingMode.Auto);
            
            listener(captureBuilder);
            }

        /// <summary>
        /// Stores the ratio and requests a new layout, which reaches OnMeasure.
        /// </summary>
        public void setAspectRatio(int width, int height)
            {
            m_ratioWidth = width;
            m_ratioHeight = height;
            RequestLayout();
            }

        /// <summary>
        /// Keeps the stored ratio inside the space offered, using integer maths. Example: ratio
        /// 720:1280 with 1080x1800 offered gives 1800*720/1280 = 1012. Since 1080 is not below
        /// 1012, the view measures 1012x1800.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            int width = View.MeasureSpec.GetSize(widthMeasureSpec);
            int height = View.MeasureSpec.GetSize(heightMeasureSpec);
            if (0 == m_ratioWidth || 0 == m_ratioHeight)
                {
                SetMeasuredDimension(width, height);
                }
            else
                {
                if (width < height * m_ratioWidth / m_ratioHeight)
                    {
                    SetMeasuredDimension(width, width * m_ratioHeight / m_ratioWidth);
                    }
                else
                    {
                    SetMeasuredDimension(height * m_ratioWidth / m_ratioHeight, height);
                    }
                }
            }

        /// <summary>
        /// Re-applies the preview transform whenever the reported device angle changes. The value
        /// -1 means the angle is unknown and is ignored.
        /// </summary>
        private class MyOrientationEventListener : OrientationEventListener
            {
            Camera2Surface _parent;
            int _prevOrientation = -1;
            
            public MyOrientationEventListener(Context ctx, Camera2Surface s) : base(ctx)
                {
                _parent = s;
                }
                
            public override void OnOrientationChanged(int orientation)
                {
                if (-1 == orientation)
                    { return; }
                
                if (_prevOrientation == orientation)
                    { return; }
                
                _prevOrientation = orientation;

                _parent.configureTransform(
                    _parent.Width, _parent.Height, _parent.mVideoPreviewSize);
                }
            }
            
        CameraCharacteristics mCharacteristics;
        Camera2Encoder m_encoder = null;

        /// <summary>
        /// Scales detector rectangles back to video size, keeps a short history in faceRects and
        /// queues a copy of each for the encoder. Example: at scale 2, (10,20,60,80) becomes
        /// (20,40,120,160); for the back camera with a 1280-wide frame, the queued rect is
        /// (1160,40,1260,160).
        /// </summary>
        public void updateFaceList(List<Android.Graphics.Rect> rects)
            {
            if (m_encoder == null)
                { return; }

		    int videoW = m_encoder.VideoSize.Width;
            int videoH = m_encoder.VideoSize.Height;

            if (rects.Count() > 0)
                {
                // Example: with 2 faces found, faceRects is cut to at most 4 entries before the 2
                // new ones are added, so at most 6 remain.
                while (faceRects.Count > rects.Count()*2)
                    { faceRects.RemoveAt(0); }
                }
            
            for (int index = 0; index < rects.Count(); index++)
                {
                Android.Graphics.Rect rect = rects[index];
                Android.Graphics.Rect rectNew = new Android.Graphics.Rect(rect.Left*m_face_scale,
                                                                          rect.Top*m_face_scale,
                                                                          rect.Right*m_face_scale,
                                                                          rect.Bottom*m_face_scale);
                faceRects.Add(rectNew);
                if (m_encoder != null)
                    {
				    if(_parent.cameraFacing == Android.Hardware.CameraFacing.Back)
					    {
					    int translatedLeft;
					    if ((m_encoder.Rotation == Base.Util.Rotation.Rotation90) ||
							(m_encoder.Rotation == Base.Util.Rotation.Rotation270))
					    	{ translatedLeft = videoH - rectNew.Right; }
					    else
					    	{ translatedLeft = videoW - rectNew.Right; }
					    
					    rect = new Android.Graphics.Rect(translatedLeft, rectNew.Top,
	                                                  translatedLeft + rectNew.Width(), rectNew.Bottom);
					    m_encoder.faceRects.Enqueue(rect);
					    }
				    else
					    m_encoder.faceRects.Enqueue(rectNew);
                    }
                }
            }

        /// <summary>
        /// Clears the overlay and draws one filled oval per stored face. Rectangles are mapped from
        /// video size to the overlay size, using the same orientation swap as detectFaces.
        /// </summary>
        void facePainting()
            {
            if (m_encoder == null)
                { return; }

            if ((_parent.mDrawingView != null) &&
                (_parent.m_faceDetectionMode == true))
                {
                Canvas canvas = _parent.mDrawingView.Holder.LockCanvas();
                if (canvas != null)
                    {
                    // clear any previous drawing if this is not a new face
                    canvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);

                    Matrix matrix = new Matrix();

                    float ww, hh;
                    int videoW = m_encoder.VideoSize.Width;
                    int videoH = m_encoder.VideoSize.Height;
                    bool videoIsLandscape = videoW > videoH;
                    bool viewIsLandscape = Width > Height;
                    if (videoIsLandscape != viewIsLandscape)
                        {
                        videoW = m_encoder.VideoSize.Height;
                        videoH = m_encoder.VideoSize.Width;
                        }
					ww = (float)_parent.mDrawingView.Width/(float)videoW;
					hh = (float)_parent.mDrawingView.Height/(float)videoH;

                    // Example: a 1080x1920 overlay over a 720x1280 video scales both axes by 1.5.
                    matrix.SetScale(ww, hh);

                    int translatedX, translatedY;
                    // go through all faces detected
                    foreach (Android.Graphics.Rect rect in faceRects)
                        {
                        translatedX = rect.Left;
                        translatedY = rect.Top;
                        int right = rect.Right;
                        int bottom = rect.Bottom;

						// mirror back, faces were detected on a mirrored frame
						int w = rect.Width();
						right = videoW - translatedX; 
						// Example: videoW 720 and a rect with left 100 and width 50 give right 620
						// and left 570.
						translatedX = right - w;

                        var face_rf = new RectF(translatedX, translatedY, right, bottom);
                        
                        matrix.MapRect(face_rf);
                        
                        // draw complete circle at the roof of face detected
                        canvas.DrawOval(face_rf, m_paint);

                        // Detection can be switched off from the main thread while the loop runs.
                        // Checking after each draw stops painting early.
                        if (_parent.m_faceDetectionMode == false)
                            { break; }
                        }

                    _parent.mDrawingView.Holder.UnlockCanvasAndPost(canvas);
                    }
                }
            }

        // only called at camera thread
        public void waitUntilNetworkFlushed(ushort streamId)
            {
            if (mPreviewSession == null)
                { return; }

            mPreviewSession.StopRepeating();

            while (!_parent.roomClient.hasSpace(streamId))
                { System.Threading.Thread.Sleep(25); }

            updatePreview(true);
            }

        /// <summary>
        /// When a session is configured, stores it and starts the focus lock at once, which begins
        /// a photo sequence.
        /// </summary>
        private class MyStillPictureStateCallback : CameraCaptureSession.StateCallback
            {
            Camera2Surface m_parent;

            public MyStillPictureStateCallback(Camera2Surface parent)
                {
                m_parent = parent;
                }

            public override void OnConfigured(CameraCaptureSession session)
                {
                m_parent.mPreviewSession = session;
                m_parent.lockFocus();
                }

            public override void OnConfigureFailed(CameraCaptureSession session)
                {
                }
            }

		/// <summary>
		/// Calls the given delegate once per completed capture. Progress and failure results are
		/// not handled here.
		/// </summary>
		private class GenericSessionCallback : CameraCaptureSession.CaptureCallback
			{
			public delegate void OnCompleted();
			private OnCompleted m_onCompletedProc;
			public GenericSessionCallback(OnCompleted proc)
				{ 
				m_onCompletedProc = proc; 
				}
			
			public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
				{ 
				m_onCompletedProc(); 
				}
			}
			
        /// <summary>
        /// Drives the photo state machine from the one-shot captures issued by lockFocus and
        /// runPrecaptureSequence. It handles both partial and final results.
        /// </summary>
        private class MySnapshotCaptureCallback : CameraCaptureSession.CaptureCallback
            {
            Camera2Surface m_parent;

            public MySnapshotCaptureCallback(Camera2Surface parent)
                {
                m_parent = parent;
                }

            /// <summary>
            /// Reads the focus and exposure states and moves mState forward. If a final result
            /// arrives before STATE_PICTURE_TAKEN is reached, the still is taken anyway.
            /// </summary>
            void process(CaptureResult result, bool isComplete)
                {
                var afState = (ControlAFState?)(int)result.Get(CaptureResult.ControlAfState);
                var aeState = (ControlAEState?)(int)result.Get(CaptureResult.ControlAeState);
                    
                m_parent.mIsInPreview = false;

                Logger.DLog("Camera2 - MySnapshotCaptureCallback - process - m_parent.mState = {0}, AF state = {1}, AE state = {2}, isComplete? {3} ", new object[]
                    {
                    m_parent.mState,
                    afState == null ? "null" : afState.ToString(),
                    aeState == null ? "null" : aeState.ToString(),
                    isComplete
                    });

                switch (m_parent.mState)
                    {
                    case CaptureState.STATE_PREVIEW:
                        m_parent.mIsInPreview = true;
                        break;

                    case CaptureState.STATE_WAITING_LOCK:
                        // A result without a focus state takes the still right away.
                        if (afState == null)
                            {
                            m_parent.captureStillPicture();
                            }
                        else if ((afState == ControlAFState.FocusedLocked) ||
                                    (afState == ControlAFState.NotFocusedLocked))
                            {
                            // With focus locked, a converged or missing exposure state moves
                            // straight to the still. Otherwise the exposure precapture runs first.
                            if ((aeState == ControlAEState.Converged) || (aeState == null))
                                {
                                m_parent.mState = CaptureState.STATE_PICTURE_TAKEN;
                                m_parent.captureStillPicture();
                                }
                            else
                                {
                                m_parent.runPrecaptureSequence();
                                }
                            }
                        else if (afState == ControlAFState.Inactive)
                            {
                            // activeScanState could be reset after snapIMage is taken if a face is detected 
                            // so that when next snapImage is taken after unlockFocus,  it caused Inactive
                            m_parent.mState = CaptureState.STATE_PICTURE_TAKEN;
                            m_parent.captureStillPicture();
                            }
                        break;

                    case CaptureState.STATE_WAITING_PRECAPTURE:
                        // Waits for exposure to report Precapture or FlashRequired, or for no
                        // exposure state at all, before watching for the precapture to end.
                        if ((aeState == null) ||
                            (aeState == ControlAEState.Precapture) ||
                            (aeState == ControlAEState.FlashRequired))
                            m_parent.mState = CaptureState.STATE_WAITING_NON_PRECAPTURE;
                        break;
                        
                    case CaptureState.STATE_WAITING_NON_PRECAPTURE:
                        // The still is taken as soon as exposure leaves the Precapture state.
                        if ((aeState == null) ||
                            (aeState != ControlAEState.Precapture))
                            {
                            m_parent.mState = CaptureState.STATE_PICTURE_TAKEN;
                            m_parent.captureStillPicture();
                            }
                        break;

                    default:
                        break;
                    }
                    
                // Every final result that leaves mState short of STATE_PICTURE_TAKEN forces a
                // still capture, so a one-shot trigger capture always ends the sequence with a
                // picture.
                if (isComplete && (m_parent.mState != CaptureState.STATE_PICTURE_TAKEN))
                    {
                    Logger.DLog("Camera2 - capture progress is complete. captured image is probably not in ideal state (may not be properly focused or exposed).", new object[]{});
                    m_parent.mState = CaptureState.STATE_PICTURE_TAKEN;
                    m_parent.captureStillPicture();
                    }
                }

            public override void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult)
                {
                process(partialResult, false);
                }

            public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
                {
                process(result, true);
                }
            }

        /// <summary>
        /// Turns each JPEG from the ImageReader into a bitmap and delivers it to the parent preview
        /// as a snap image. When face mode is on, faces are first detected and marked on the image.
        /// </summary>
        private class MyOnImageAvailableListener : Java.Lang.Object, ImageReader.IOnImageAvailableListener
            {
            Camera2Surface m_parent;
            AndroidFaceDetector m_android_face_detector;
            /// <summary>
            /// The last decoded still, kept only so OnFaceListReady can draw on it and deliver it.
            /// A newer still replaces it.
            /// </summary>
            Bitmap m_faceBitmap = null;
            
            public MyOnImageAvailableListener(Camera2Surface parent)
                {
                m_parent = parent;
                m_android_face_detector = new AndroidFaceDetector(Android.App.Application.Context);
                m_android_face_detector.FaceListener += OnFaceListReady;
                }
            
            public void ResetCounter()
                { }

            /// <summary>
            /// Runs when the still-image detector finishes. Drawing and delivery are posted to the
            /// main thread, after a content-limit check that can cancel the snap.
            /// </summary>
            private void OnFaceListReady(System.Object sender, FaceListEventArgs e)
                {
                Logger.DLog("Camera2 - OnFaceListReady", new object[] { });
                
                List<Rect> faces = e.list;
                 
                if (m_faceBitmap == null)
                    { return; }

                new Handler(Looper.MainLooper).Post(()=>
                	{
                	CameraPreviewBase parent = m_parent._parent;
                	if (parent != null)
                		{
                		RoomClient roomClient = m_parent._parent.roomClient;
                		
                		string time_stamp = MiroBex.CameraPreview.buildSnapshotFileName("jpg");
                        if (!roomClient.IsUnderContentLimit(0))
            				{
                           	roomClient.onContentLimitError();
                           	Logger.DLog("Content limit exceeded, cannot create snap", new object[] { });
                           	return;	// "Exceeded content limit. Canceling upload."
            				}

                        Paint circlePaint = new Paint(PaintFlags.AntiAlias);
                        circlePaint.Color = Android.Graphics.Color.CornflowerBlue;
                        circlePaint.SetStyle(Paint.Style.Fill);
                        // Draws directly into the decoded still, which works because
                        // sendImageAsJpg decodes it as mutable. Each face becomes a filled circle
                        // with a radius of half the face width.
                        Canvas tempCanvas = new Canvas(m_faceBitmap);
                        if (tempCanvas != null)
                            {
                            foreach(var r in faces)
                                { tempCanvas.DrawCircle(r.ExactCenterX(), r.ExactCenterY(), r.Width()/2f, circlePaint); }
                            }

                		// The snap is delivered even when no faces were found, with the image left
                		// unchanged in that case.
                		parent.RaiseSnapImageReady(parent, new CameraPreviewBase.SnapImageDetails() { Name = time_stamp, SnapImage = m_faceBitmap});
                		}
                    });
                }

            /// <summary>
            /// Copies the JPEG bytes out of the image, then closes the image to free its slot. The
            /// rotation is read first, so it matches the display when the frame arrives.
            /// </summary>
            void saveImage(Android.Media.Image img)
                {                
                Logger.DLog("Camera2 - saveImage", new object[] {});
                
                if (img == null)
                    { return; }

				int orientation = m_parent.getOrientation();

				int w = img.Width;
				int h = img.Height;
                    
                // A JPEG image has one plane holding the whole compressed file. Rewinding before
                // the copy makes sure all of it is read.
                ByteBuffer buffer = img.GetPlanes()[0].Buffer;
                buffer.Rewind();
                byte[] dataImage = new byte[buffer.Remaining()];
                buffer.Get(dataImage);
                img.Close();

                sendImageAsJpg(dataImage, w, h, orientation);
                }

            /// <summary>
            /// Decodes the JPEG, downsampled toward the video size unless UseMaxResSnapshot is set,
            /// and rotates it when needed. The bitmap then goes either to face detection or
            /// straight to the parent.
            /// </summary>
            private void sendImageAsJpg(byte[] jpgData, int w, int h, int orientation)
            	{
                Logger.DLog("Camera2 - sendImageAsJpg - [{0} x {1}] ", new object[] {w, h });
                    
				int quality = 100;

                Bitmap fullImage = null;
                
                int desiredW = m_parent.desiredW();
                int desiredH = m_parent.desiredH();

                if (orientation != 0)
                    {
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    options.InMutable = true;            // this is required for api misc.rotateBitmap
                    if (!Settings.UseMaxResSnapshot)
                       { options.InSampleSize = calculateInSampleSize(w, h, desiredW, desiredH); }
                    fullImage = BitmapFactory.DecodeByteArray(jpgData, 0, jpgData.Length, options);
                    w = fullImage.Width;
                    h = fullImage.Height;
                    Matrix matrix = new Matrix();
                    matrix.PostRotate(orientation);
                    // Rotation builds a new bitmap with filtering on. On 90 or 270 its width and
                    // height are swapped relative to the decoded one.
                    fullImage = Bitmap.CreateBitmap(fullImage, 0, 0, w, h, matrix, true);

                    using (var stream = new MemoryStream())
                        {
                        fullImage.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
                        jpgData = stream.ToArray();
                        }
                    }
                else
                    {
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    options.InMutable = true;            // this is required for api misc.rotateBitmap
                    if (!Settings.UseMaxResSnapshot)
                        { options.InSampleSize = calculateInSampleSize(w, h, desiredW, desiredH); }
                    fullImage = BitmapFactory.DecodeByteArray(jpgData, 0, jpgData.Length, options);
                    w = fullImage.Width;
                    h = fullImage.Height;
                    using (var stream = new MemoryStream())
                        {
                        fullImage.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
                        jpgData = stream.ToArray();
                        }
                    }

                // In face mode, delivery waits for the detector's OnFaceListReady. Otherwise the
                // bitmap is delivered from the main thread right away.
                if (m_parent.FaceModeIsOn == true)
                        { 
                        // just to store it in this object for use after
                        m_faceBitmap = fullImage; 
                        // now we'll really want to process it further.
                        m_android_face_detector.Detect(m_faceBitmap);
                        }
                else
                    { 
                    new Handler(Looper.MainLooper).Post(()=>
                        {
                        CameraPreviewBase parent = m_parent._parent;
                        if (parent != null)
                            {
                            RoomClient roomClient = m_parent._parent.roomClient;
                            string time_stamp = MiroBex.CameraPreview.buildSnapshotFileName("jpg");
                            if (!roomClient.IsUnderContentLimit(0))
                                {
                                roomClient.onContentLimitError();
                                Logger.DLog("Content limit exceeded, cannot create snap", new object[] { });
                                return;	// "Exceeded content limit. Canceling upload."
                                }

                            parent.RaiseSnapImageReady(parent, new CameraPreviewBase.SnapImageDetails() { Name = time_stamp, SnapImage = fullImage});
                            }
                        });
                    }
            	}

            /// <summary>
            /// Builds a full PNG and a fixed 80x60 PNG thumbnail, then uploads both from the main
            /// thread. The rotation uses the w and h passed in, so they must match the decoded
            /// size.
            /// </summary>
            private void sendImageAsPng(byte[] jpgData, int w, int h, int orientation)
            	{
                Bitmap bmp = BitmapFactory.DecodeByteArray(jpgData, 0, jpgData.Length);

                if (orientation != 0)
                    {
                    Matrix matrix = new Matrix();
                matrix.PostRotate(orientation);
                bmp = Bitmap.CreateBitmap(bmp, 0, 0, w, h, matrix, true);
                    }

                MemoryStream stream = new MemoryStream();
                bmp.Compress(Bitmap.CompressFormat.Png, 90, stream);
                byte[] largeImage = stream.ToArray();
                // The thumbnail is always 80x60, whatever the source aspect ratio.
                var scaled = Bitmap.CreateScaledBitmap(bmp, 80, 60, true);
                MemoryStream smallstream = new MemoryStream();
                scaled.Compress(Bitmap.CompressFormat.Png, 90, smallstream);
                byte[] smallImage = smallstream.ToArray();
                new Handler(Looper.MainLooper).Post(() => 
                    {
                    uploadImageToServer(largeImage, smallImage, w, h, "png");
                    });
            	}

            /// <summary>
            /// Uploads the image and its thumbnail under a new snapshot file name, unless the room
            /// client reports that the content limit has been reached.
            /// </summary>
            private void uploadImageToServer(byte[] data, byte[] thumbnailData, int w, int h, string ext)
                {
                Log.Debug(TAG_IMAGER, "Upload size: " + data.Length.ToString());

                RoomClient roomClient = m_parent._parent.roomClient;
                string time_stamp = MiroBex.CameraPreview.buildSnapshotFileName(ext);

                if (!roomClient.IsUnderContentLimit(0) )
					{
					roomClient.onContentLimitError();
					Logger.DLog("Content limit exceeded, cannot create snap", new object[] { });
					return;	// "Exceeded content limit. Canceling upload."
					}
					
                SnapshotUpload.Instance.Upload(roomClient, time_stamp, data, thumbnailData, w, h);
                }

            /// <summary>
            /// Returns a decode divisor for BitmapFactory. Example: 4000x3000 toward 1280x720 gives
            /// rounded ratios 4 and 3, so 3. Since 12,000,000/9 is about 1,333,333, which does not
            /// exceed the cap of 1,843,200, the result stays 3.
            /// </summary>
            private static int calculateInSampleSize(int width, int height, int reqWidth, int reqHeight)
                {
                // Raw height and width of image
                int inSampleSize = 1;

                if (height > reqHeight || width > reqWidth)
                    {
                    // Calculate ratios of height and width to requested height and width
                    var heightRatio = (int)System.Math.Round((float)height / (float)reqHeight);
                    var widthRatio = (int)System.Math.Round((float)width / (float)reqWidth);

                    // Choose the smallest ratio as inSampleSize value, this will guarantee
                    // a final image with both dimensions larger than or equal to the
                    // requested height and width.
                    inSampleSize = heightRatio < widthRatio ? heightRatio : widthRatio;

                    // This offers some additional logic in case the image has a strange
                    // aspect ratio. For example, a panorama may have a much larger
                    // width than height. In these cases the total pixels might still
                    // end up being too large to fit comfortably in memory, so we should
                    // be more aggressive with sample down the image (=larger inSampleSize).
                    float totalPixels = width * height;

                    // Anything more than 2x the requested pixels we'll sample down further
                    float totalReqPixelsCap = reqWidth * reqHeight * 2; 

                    // Raises the divisor until the sampled pixel count fits within twice the
                    // requested area.
                    while (totalPixels / (inSampleSize * inSampleSize) > totalReqPixelsCap)
                        {
                        inSampleSize++;
                        }
                    }

                return inSampleSize;
				}

            /// <summary>
            /// The reader calls this on the background handler. The work is posted to the same
            /// handler again. Taking only the latest image drops any older queued one.
            /// </summary>
            public void OnImageAvailable(ImageReader reader)
                {
                Logger.DLog("OnImageAvailable", new object[] {});

                m_parent.mBackgroundHandler.Post(() => 
                    {
                    var image = reader.AcquireLatestImage();
                    saveImage(image);
                    });
                }
            }

        /// <summary>
        /// Receives the result of CameraManager.OpenCamera. Once the device opens, the preview
        /// session starts.
        /// </summary>
        class MyGeneralStateCallback : CameraDevice.StateCallback
            {
            Camera2Surface m_parent;

            public MyGeneralStateCallback(Camera2Surface parent)
                {
                m_parent = parent;
                }

            public override void OnOpened(CameraDevice camera)
                {
                m_parent.mCameraDevice = camera;
                m_parent.startPreviewSession();
                // The transform is applied again because the view may have been laid out between
                // openCamera and this callback.
                m_parent.configureTransform(m_parent.Width, m_parent.Height, m_parent.mVideoPreviewSize);
                }

            public override void OnDisconnected(CameraDevice camera)
                {
                // After a disconnect or an error, the device is closed and cleared. The session
                // reference is left as is, and nothing reopens the camera here.
                camera.Close();
                m_parent.mCameraDevice = null;
                }

            public override void OnError(CameraDevice camera, [GeneratedEnum] CameraError error)
                {
                camera.Close();
                m_parent.mCameraDevice = null;
                }
            }

        private class MyCameraCaptureStateCallback : CameraCaptureSession.StateCallback
            {
            Camera2Surface m_parent;

            public MyCameraCaptureStateCallback(Camera2Surface parent)
                {
                m_parent = parent;
                }

            /// <summary>
            /// Storing the session and calling updatePreview builds the first mPreviewRequest and
            /// starts repeating. unlockFocus later depends on that request.
            /// </summary>
            public override void OnConfigured(CameraCaptureSession session)
                { m_parent.mPreviewSession = session; m_parent.updatePreview(true);}
            public override void OnConfigureFailed(CameraCaptureSession session) { }
            }

        /// <summary>
        /// Runs for every completed repeating preview frame. It passes frame events to the encoder
        /// while the device, parent and encoder all exist.
        /// </summary>
        private class MyPreviewCaptureCallback : CameraCaptureSession.CaptureCallback
            {
            Camera2Surface m_parent;

            public MyPreviewCaptureCallback(Camera2Surface parent)
                {
                m_parent = parent;
                }

            public override void OnCaptureProgressed(CameraCaptureSession session, CaptureRequest request, CaptureResult partialResult)
                { }

            public override void OnCaptureCompleted(CameraCaptureSession session, CaptureRequest request, TotalCaptureResult result)
                {
                if ((m_parent != null) &&
                    (m_parent.mCameraDevice != null) &&
                    (m_parent._parent != null) &&
                    (m_parent.m_encoder != null))
                    {
                    // debug some phone like Nexus6 always timed out here, so it appears there is no key frame anymore after first one?
                    if (m_parent._parent.NeedKeyFrame == true)
                        {
                        // The key-frame request is sent once per NeedKeyFrame flag, because the
                        // flag is cleared right after.
                        m_parent.m_encoder.RequestKeyFrame();
                        m_parent._parent.NeedKeyFrame = false;
                        }
                        
                    // Passes the face-detection mode so the encoder can handle the face rectangles
                    // queued by updateFaceList along with this frame.
                    m_parent.m_encoder.ProcessFrame(m_parent._parent.m_faceDetectionMode);
                    }
                }
            }
        }
    }
