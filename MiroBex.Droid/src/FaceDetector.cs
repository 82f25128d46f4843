/*
 * Detects faces and reports them as rectangles through the FaceListener event. Two back ends
 * exist: the GMS vision detector, fed raw camera bytes, and the Android media detector, fed
 * bitmaps. The constructor picks one through UseGMS. Only the matching Detect overload does real
 * work; the other raises the event with an empty list. Each call runs on a background task, so
 * listeners are called off the UI thread, and m_looking_for_faces drops new calls while one is
 * still in progress.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Vision;
using Android.Gms.Vision.Faces;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Base;

namespace MiroBex.Droid
{
    /// <summary>
    /// Carries the rectangles found in one frame, in the input image's pixel coordinates; the list
    /// is empty when nothing was found or the wrong back end was called.
    /// </summary>
    public class FaceListEventArgs : EventArgs
    {
        public List<Rect> list { get; set; }
    }

    public class AndroidFaceDetector
    {
        public bool IsOperational { get; set; }
        public bool UseGMS { get; set; }
        public event EventHandler<FaceListEventArgs> FaceListener;

        private Android.Gms.Vision.Faces.FaceDetector m_gms_faceDetector = null;
        private Android.Media.FaceDetector m_android_faceDetector = null;
        /// <summary>
        /// Capacity of faceArray and of the media detector; at most this many faces are reported
        /// per bitmap.
        /// </summary>
        private int m_face_max = 5;
        private Android.Media.FaceDetector.Face[] faceArray;
        private int m_cur_img_width = 0;
        private int m_cur_img_height = 0;
        /// <summary>
        /// Busy flag set by either Detect overload and cleared in its task's finally block; calls
        /// arriving while it is set return at once without raising the event.
        /// </summary>
        public bool m_looking_for_faces = false;

        /// <summary>
        /// On HMT, GMS is disabled. Otherwise it is built with tracking, no landmarks and fast
        /// mode. If no GMS detector exists afterwards, it falls back to the media path and
        /// allocates faceArray, which only android_Detect uses.
        /// </summary>
        public AndroidFaceDetector(Context context)
        {
            IsOperational = true;
            UseGMS = true;
            m_gms_faceDetector = null;
            m_android_faceDetector = null;
            m_cur_img_width = 0;
            m_cur_img_height = 0;
            m_looking_for_faces = false;

            if (App.IsRunningOnHMT(App.s_userRecord))
                UseGMS = false;

            if (UseGMS)
            {
                m_gms_faceDetector = new Android.Gms.Vision.Faces.FaceDetector.Builder(context)
                  .SetTrackingEnabled(true)                 // TH-4/10-OK, Galaxy A7-Freeze, Galaxy S6
                  .SetLandmarkType(LandmarkDetectionType.None)  // TH-No, A7-Freeze, S6
                  .SetMode(FaceDetectionMode.Fast)          // TH-No, A7-???, S6-???
                  .Build();
            }

            //  GMS FaceDetector not usable
            if (m_gms_faceDetector == null)
            {
                UseGMS = false;
                faceArray = new Android.Media.FaceDetector.Face[m_face_max];
            }
        }

        /// <summary>
        /// Works only on the media path; when UseGMS is true, listeners still get an event, but
        /// with an empty list.
        /// </summary>
        public void Detect(Bitmap bmp)
        {
            if (m_looking_for_faces)
                return;
            m_looking_for_faces = true;

            // Exceptions are logged and swallowed, so a failed detection raises no event at all,
            // but the busy flag is still cleared.
            System.Threading.Tasks.Task.Run(() => 
                    {
                        try
                        {
                            List<Rect> list = new List<Rect>();
                            if (UseGMS == false)
                            {
                                android_Detect(bmp, ref list);
                            }
                            FaceListEventArgs args = new FaceListEventArgs();
                            args.list = list;
                            OnFaceListReady(args);
                        }
                        catch (Exception e)
                        {
                            Logger.DLog(e.ToString());
                        }
                        finally
                        {
                            m_looking_for_faces = false;
                        }
                    }
                );
        }

        /// <summary>
        /// Works only on the GMS path; with the media path active, it raises an empty result.
        /// rotation is passed to the frame as its integer value.
        /// </summary>
        public void Detect(byte[] data, int w, int h, Base.Util.Rotation rotation)
        {
            if (m_looking_for_faces)
                return;
            m_looking_for_faces = true;

            System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            List<Rect> list = new List<Rect>();
                            if (UseGMS == true)             // 4-10(CPU=20%) vs 3ms
                                GMS_Detect(data, w, h, rotation, ref list);
                            FaceListEventArgs args = new FaceListEventArgs();
                            args.list = list;
                            OnFaceListReady(args);
                        }
                        catch (Exception e)
                        {
                            Logger.DLog(e.ToString());
                        }
                        finally
                        {
                            m_looking_for_faces = false;
                        }
                    }
                );
        }


        /// <summary>
        /// Clears the list, then returns empty if the detector is missing or not yet operational.
        /// The image format code 17 is passed through as is, and each face's position and size
        /// become one Rect.
        /// </summary>
        public void GMS_Detect(byte[] data, int w, int h, Base.Util.Rotation rotation, ref List<Rect> list)
        {
            list.Clear();

            if (m_gms_faceDetector == null || m_gms_faceDetector.IsOperational == false)
                return;

            Java.Nio.ByteBuffer buf = Java.Nio.ByteBuffer.Wrap(data);

            Frame frame = new Frame.Builder()
                .SetImageData(buf, w, h, 17)
                .SetRotation((int)rotation)
                .Build();

            SparseArray array = m_gms_faceDetector.Detect(frame);
            // A face at (40, 60) that is 100 wide and 120 high becomes Rect(40, 60, 140, 180).
            for (int i = 0; i < array.Size(); i++)
            {
                Face face = (Face)array.ValueAt(i);
                float x = face.Position.X;
                float y = face.Position.Y;
                // GMS重大Bug！ GMS-13.0以及以后的版本Left/Top/Right/Bottom返回的数据不正确，必须使用Position/Width/Height。
                float left = x;
                float top = y;
                float right = x + face.Width;
                float bottom = y + face.Height;
                Rect rc = new Rect((int)left, (int)top, (int)right, (int)bottom);
                list.Add(rc);
            }
        }

        // https://developer.android.com/reference/android/media/FaceDetector.html
        public void android_Detect(Bitmap bitmap, ref List<Rect> list)
        {
            // Works on an RGB565 copy of the bitmap. The detector is rebuilt only when the image
            // size changes, and the copy is recycled even if FindFaces throws. The RenderScript
            // exception is caught and leaves the count at 0, so the list stays empty.
            list.Clear();

            // This method only handles Bitmaps with Bitmap.Config.RGB_565 config and with an even width.
            Bitmap bmp = bitmap.Copy(Bitmap.Config.Rgb565, false);

            if (m_android_faceDetector == null || bmp.Width != m_cur_img_width || bmp.Height != m_cur_img_height)
            {
                System.Console.WriteLine("build new face detector");
                m_android_faceDetector = null;      // release may be better
                m_cur_img_width = bmp.Width;
                m_cur_img_height = bmp.Height;
                m_android_faceDetector = new Android.Media.FaceDetector(m_cur_img_width, m_cur_img_height, m_face_max);
            }

            int count = 0;
            try
            {
                // FindFaces fills faceArray from index 0 and returns how many slots it used, never
                // more than m_face_max.
                count = (int)m_android_faceDetector.FindFaces(bmp, faceArray);
            }
            catch (Android.Renderscripts.RSIllegalArgumentException e)
            {
              System.Console.WriteLine("ERROR: " + e.ToString());
            }
            finally
            {
                bmp.Recycle();
            }

            for (int i = 0; i < count; i++)
            {
                // returns the middle point between the two eyes.
                Android.Media.FaceDetector.Face face = faceArray[i];
                PointF mid = new PointF();
                face.GetMidPoint(mid);
                // returns the distance in pixels between the eyes.
                float dist = face.EyesDistance();

                // define the face as a rectangle
                float left = mid.X - (float)(1.4 * dist);
                float top = mid.Y - (float)(1.8 * dist);
                // The cast to int truncates the size before it is added, so width and height are
                // whole pixels.
                float width = (int)(2.8 * dist);
                float height = (int)(3.6 * dist);
                float right = left + width;
                float bottom = top + height;
                Rect rc = new Rect((int)left, (int)top, (int)right, (int)bottom);
                list.Add(rc);           // TH-4: ~105ms
            }

            /*
             * http://developer.android.com/reference/android/media/FaceDetector.html#FaceDetector(int, int, int)
             * 
             * For the Face-Detector, 
             * 1) width = 2.8 dist
             * 2) height = 3.6 dist
             * 3) centerX = mid.X
            */
        }

        /// <summary>
        /// Raised on the background task's thread; subclasses can override this to intercept
        /// results before the event fires.
        /// </summary>
        protected virtual void OnFaceListReady(FaceListEventArgs e)
        {
            FaceListener?.Invoke(this, e);
        }
    }
}
