/*
 * Draws a video frame bitmap into a SurfaceView, rotated by a quarter-turn setting and scaled
 * about the view's centre. Face rectangles are painted over it as filled ovals, with a black
 * stroke border on top. SetRotation stores the angle and rebuilds the matrices through
 * updateMatrix. OnDraw also rebuilds them when the view width or bitmap width has changed since
 * the last build. Callers replace the public bitmap and faceRects, and the view disposes the
 * current bitmap when it is disposed itself.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Nfc;
using Android.OS;
using Android.Renderscripts;
using Android.Runtime;
using Android.Views;
using Base;
using static Base.Util;
using Java.Util.Regex;

namespace MiroBex.Droid
{
    public class VideoView : SurfaceView
    {
        public Bitmap bitmap;
        private RemoteVideoView owner;

        private Matrix matrix;          // Matrix to apply to bitmap in onDraw
        private Matrix m_face_matrix;   // Matrix to apply to face's rect in onDraw
        private Matrix m_blur_matrix;   // Matrix to apply to blurred thumbnail bitmap
        private Base.Util.Rotation rotation;
        private float degree;
        private int oldW;                   // Current view dimensions when we last built matrix
        private int oldBitmapW;             // Current bitmap dimensions when we last built matrix
        private Paint myPaint;
        private Paint m_face_paint;         // Paint to use in onDraw when drawing face highlight
        public List<Rect> faceRects = new List<Rect>();

        public VideoView(Context context, RemoteVideoView aOwner) : base(context)
        {
            owner = aOwner;
            // SurfaceView turns off its own drawing by default, so without this call OnDraw would
            // never run.
            SetWillNotDraw(false);
            myPaint = new Paint();
            myPaint.Color = Color.Black;
            myPaint.StrokeWidth = 5;
            myPaint.SetStyle(Paint.Style.Stroke);
            m_face_paint = new Paint(PaintFlags.AntiAlias);
            m_face_paint.Color = Color.DeepSkyBlue;
            m_face_paint.SetStyle(Paint.Style.Fill);
        }

        /// <summary>
        /// Blurs the bitmap in place with the RenderScript intrinsic blur and returns the same
        /// instance. The element type is four 8-bit channels, so the bitmap must use that pixel
        /// layout. Every RenderScript object is destroyed before returning.
        /// </summary>
        public static Bitmap blurBitmap(Bitmap bmp, float radius, Context context)
        {
            RenderScript rs;
            rs = RenderScript.Create( context);
            Allocation inBuf = Allocation.CreateFromBitmap( rs, bmp);
            Android.Renderscripts.Type t = inBuf.Type;
            Allocation outBuf = Allocation.CreateTyped( rs, t);
            ScriptIntrinsicBlur script = ScriptIntrinsicBlur.Create( rs, Android.Renderscripts.Element.U8_4( rs));
            script.SetRadius( radius);
            script.SetInput( inBuf);
            script.ForEach( outBuf);
            outBuf.CopyTo( bmp);
            inBuf.Destroy();
            outBuf.Destroy();
            script.Destroy();
            rs.Destroy();
            return bmp;
        }

        /// <summary>
        /// Any value other than _90, _180 or _270 gives 0 degrees. Setting the current rotation
        /// again returns early without rebuilding.
        /// </summary>
        public void SetRotation( Base.Util.Rotation aRotation)
        {
            if( rotation == aRotation)
                return;
            rotation = aRotation;
            degree = 0;
            if( rotation == Base.Util.Rotation._90)
            {
                degree = 90;
            }
            if( rotation == Base.Util.Rotation._180)
            {
                degree = 180;
            }
            if( rotation == Base.Util.Rotation._270)
            {
                degree = 270;
            }
            updateMatrix();
        }

        // Calculate rect to cover the current surface area with the bitmap, center cropped if necessary
        private Rect FillSize(double imgW, double imgH, ref float scale)
        {
            double top = 0;
            double left = 0;
            double width = 0;
            double height = 0;
            double aspect = 1;
            scale = 1;
            // The longer image side is fitted to the matching view side. Example: a 1280x720 image
            // in a 1000x800 view takes this branch, giving aspect 0.5625, width 1000, height 562.5
            // and scale 0.78125. Height then exceeds height, so top becomes 118.75, truncated to
            // 118.
            if( imgW > imgH)
            {
                aspect = imgH / imgW;
                width = Width;
                height = width * aspect;
                scale = (float)(height / imgH);
            }
            else
            {
                aspect = imgW / imgH;
                height = Height;
                width = height * aspect;
                scale = (float)(width / imgW);
            }
            // Oversized results get negative offsets, so the overflow is split evenly between both
            // sides. Undersized results get positive offsets that centre them.
            if( width > Width)
            {
                left = -(width - Width) / 2;
            }
            if( height > Height)
            {
                top  = -( height - Height) / 2;
            }
            if( Width > width)
            {
                left = (Width - width) / 2;
            }
            if( Height > height)
            {
                top = (Height - height) / 2;
            }
            return new Rect( (int)left, (int)top, (int)width, (int)height);
        }

        private void updateMatrix()
        {
            if( bitmap == null)
                return;
            float scaleW = (float)Width / bitmap.Width;
            float scaleH = (float)Height / bitmap.Height;
            // At 90 and 270 degrees the bitmap's sides swap on screen, so these cross ratios fit
            // the bitmap's height to the view width and its width to the view height.
            float scaleWH = (float)Width / bitmap.Height;
            float scaleHW = (float)Height / bitmap.Width;
            oldW = Width;
            if( bitmap != null)
                oldBitmapW = bitmap.Width;
            // If the resulting matrix maximizes a dimension without exceeding the other we don't need to add clipping, in which case we pass a null Matrix to DrawBitmap
            matrix = null;
            m_face_matrix = null;
            m_blur_matrix = null;
            float scale = 1;
            // Example at 90 degrees: a 640x480 bitmap in a 1000x800 view gives scaleHW 1.25 and
            // scaleWH about 2.08. 1.25 times 480 is 600, not over 800, so scale is 1.25. The
            // upright 480x640 image then becomes 600x800, filling the height.
            if( degree == 90 || degree == 270)
            {
                if( Width > Height)
                {
                    if( scaleHW * bitmap.Height > Height){
                        scale = scaleWH;
                    } else {
                        scale = scaleHW;
                    }
                }
                else
                {
                    if( scaleWH * bitmap.Width > Width)
                    {
                        scale = scaleHW;
                    }
                    else
                    {
                        scale = scaleWH;
                    }
                }
            }
            else
            {
                // Example unrotated: the same bitmap in a 1000x800 view gives scaleW 1.5625 and
                // scaleH about 1.67. scaleW times 640 comes to the width rather than exceeding it,
                // so scale is scaleH. The image is then about 1067x800, and its sides fall outside
                // the view.
                if( Width > Height){
                    if( scaleW * bitmap.Width > Width){
                        scale = System.Math.Min(scaleW, scaleH);
                    } else {
                        scale = scaleH;
                    }
                } else {
                    if( scaleH * bitmap.Height > Height){
                        scale = System.Math.Min(scaleW, scaleH);
                    } else {
                        scale = scaleW;
                    }
                }
            }
            float hw = Width / 2;
            float hh = Height / 2;

            // The order matters. The bitmap centre is moved to the origin so that rotation and
            // scaling happen about it, and only then is it moved to the view centre, which keeps
            // the image centred at any size.
            matrix = new Matrix();
            matrix.PostTranslate( -bitmap.Width / 2, -bitmap.Height / 2);
            matrix.PostRotate( degree);
            matrix.PostScale( scale, scale);
            matrix.PostTranslate( hw, hh);
            
            // Face rects get no rotation, and their half sizes are swapped at 90 and 270 degrees.
            // They are therefore taken in the upright image's coordinates, then scaled and centred
            // like the bitmap.
            m_face_matrix = new Matrix();
            if( degree == 90 || degree == 270)
            {
                m_face_matrix.PostTranslate( -bitmap.Height / 2, -bitmap.Width / 2);
            }
            else
            {
                m_face_matrix.PostTranslate( -bitmap.Width / 2, -bitmap.Height / 2);
            }
            m_face_matrix.PostScale( scale, scale);
            m_face_matrix.PostTranslate( hw, hh);

            // Rotates bitmap coordinates about the centre. It uses the opposite angle at 90 and
            // 270 degrees and re-centres on the bitmap's own half size.
            m_blur_matrix = new Matrix();
            if( degree == 90 || degree == 270)
            {
                m_blur_matrix.PostTranslate( -bitmap.Height / 2, -bitmap.Width / 2);
                m_blur_matrix.PostRotate( -degree);
                m_blur_matrix.PostTranslate( bitmap.Width / 2, bitmap.Height / 2);
            }
            else
            {
                m_blur_matrix.PostTranslate( -bitmap.Width / 2, -bitmap.Height / 2);
                m_blur_matrix.PostRotate( degree);
                m_blur_matrix.PostTranslate( bitmap.Width / 2, bitmap.Height / 2);
            }
        }


        #region Overrides

        protected override void Dispose(bool disposing)
        {
            // The view owns the bitmap it holds, so the bitmap is disposed here and the field
            // cleared.
            if (bitmap != null)
            {
                bitmap.Dispose();
                bitmap = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (bitmap != null)
            {
                // Rebuilding only when the view width or bitmap width differs from the last build
                // avoids recomputing the matrices every frame.
                if (oldW != Width || oldBitmapW != bitmap.Width)
                    updateMatrix();
                
                // matrix is null until a build has run. Until then the bitmap is stretched over
                // the clip bounds instead.
                if( matrix == null)
                    canvas.DrawBitmap( bitmap, null, canvas.ClipBounds, null);
                else
                    canvas.DrawBitmap(bitmap, matrix, null);
                foreach( Rect item in faceRects)
                {
                    // ignore malformed face rects
                    if( item.Width() <= 0 || item.Height() <= 0)
                        continue;
                    // Each rect is mapped into view space by m_face_matrix and drawn as a filled
                    // oval. The border is drawn last so it stays on top.
                    RectF faceRect = new RectF(item);
                    m_face_matrix.MapRect(faceRect);
                    canvas.DrawOval(faceRect, m_face_paint);
                }
                canvas.DrawRect(canvas.ClipBounds, myPaint);
            }
            else
            {
                base.OnDraw(canvas);
            }
        }
        #endregion
    }
}
