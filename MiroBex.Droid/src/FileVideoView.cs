/*
 * Plays a video inside a SurfaceView and can paint a title card over it. SetTitle turns non-empty
 * text into a full-size bitmap of white, bold, centred text on black, and sets a flag. While that
 * flag is set, OnDraw stretches the bitmap across the clip bounds. An empty string only clears the
 * flag and keeps the old bitmap. The owning VideoFileView calls SetTitle and then Invalidate to
 * show or hide the card.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Base;

namespace MiroBex.Droid
{
    public class FileVideoView : SurfaceView
    {
        VideoFileView owner = null;
        public FileVideoView(Context context, VideoFileView aOwner)
            : base(context)
        {
            owner = aOwner;
            // SurfaceView skips OnDraw by default, so the will-not-draw flag is cleared to let the
            // title bitmap be painted.
            this.SetWillNotDraw(false);
        }

        public bool   m_ShowTitle = false;
        public Bitmap bitmap;
        public String title = "";

        public void SetTitle(String str)
        {
            // The text is rendered once here rather than on every draw. The bitmap takes the
            // view's current Width and Height, so the view needs a non-zero size before a
            // non-empty title is set.
            if (str.Length>0)
            {
                title = str;
                bitmap = DrawStringonBitmap(str);
                m_ShowTitle = true;
            }
            else
            {
                m_ShowTitle = false;
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (m_ShowTitle)
            {
                // A null source rectangle means the whole bitmap is scaled into the clip bounds.
                // If the view is resized after SetTitle, the card is stretched to the new size.
                canvas.DrawBitmap(bitmap, null, canvas.ClipBounds, null);
            }
            base.OnDraw(canvas);
        }

        //////--Drawing String for Canvas--////
        public Bitmap DrawStringonBitmap(String _string)
        {
            Bitmap bmOverlay = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bmOverlay);
            // The black fill covers the whole surface, so the video underneath is hidden while the
            // card is shown.
            canvas.DrawColor(Color.Black);

            TextPaint txtPaint = new TextPaint();
            txtPaint.Color = Color.White;
            txtPaint.SetTypeface(Typeface.DefaultBold);
            txtPaint.TextSize = 55;
            txtPaint.AntiAlias = true;
            txtPaint.SetShadowLayer(1.0f, 0.0f, 1.0f, Color.White);

            // Lines wrap 10 pixels short of the view width; for example, a 1280-wide view wraps at
            // 1270. Each line is centred within that width and drawn from the canvas's top-left
            // corner.
            int _x = Width - 10;

            var layoutBuilder = Android.Text.StaticLayout.Builder.Obtain(_string, 0, _string.Length, txtPaint, _x)
                             .SetAlignment(Android.Text.Layout.Alignment.AlignCenter)
                             .SetIncludePad(false)
                             .Build();

            layoutBuilder.Draw(canvas);
            return bmOverlay;
        }
    }
}
