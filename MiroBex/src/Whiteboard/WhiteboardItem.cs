/*
 * Draws one whiteboard annotation as a view and lets the user drag it around the whiteboard
 * surface. Annotation points are stored in a 0–1000 space relative to the whiteboard's surface,
 * and PercentToSurface and SurfaceToPercent convert between that space and surface pixels, with
 * optional horizontal mirroring. LayoutFromAnnoationData turns the annotation's bounding rect,
 * plus padding, into this view's absolute-layout bounds. Draw then renders the shape or stroke
 * relative to those bounds, scaled by the canvas-to-view ratio. Drags translate the annotation and
 * throttle live updates through a one-shot 80 ms timer that posts back to the captured
 * synchronization context, while a touch end on a selected item sends a database update at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using NGraphics;
using NControl;
using System.Threading;
using Base;
using Color = NGraphics.Color;
using Point = NGraphics.Point;
using Rect = NGraphics.Rect;

namespace Whiteboard
{
    public class WhiteboardItem : NControl.Abstractions.NControlView
    {
        /// <summary>
        /// Opcode carried in the ThreadMessage from OnTimer to WakeUp; WakeUp acts only when the
        /// opcode matches.
        /// </summary>
        private const int TM_PROCESS_WB_QUEUE = 12;

        private Whiteboard m_whiteboard;
        /// <summary>
        /// Set in TouchesBegan. TouchesEnded compares against it to detect a tap, and TouchesMoved
        /// measures drag offsets from it.
        /// </summary>
        private Point m_originalTouchPt;
        /// <summary>
        /// True while a live (non-database) update is scheduled, so drag moves within the 80 ms
        /// window collapse into one send; WakeUp clears it.
        /// </summary>
        private bool m_waitingToUpdateUsers = false;
        public Annotation m_annotation = new Annotation();
        /// <summary>
        /// Ratio of canvas pixels to view units, recomputed on every Draw and read by the paint
        /// helpers; a 400-wide canvas rect on a 200-wide view gives 2.
        /// </summary>
        private double dpScale = 1.0f;
        public bool m_mirror_annotations = false;

        public bool m_allowInput = true;
        public bool m_isOutliner = false;
        public bool m_isBackground = false;

        /// <summary>
        /// Pen width and padding are reset per annotation type in LayoutFromAnnoationData; layout
        /// grows the bounds by the padding and Draw shrinks them by the same amount.
        /// </summary>
        private int m_penWidth = 4;
        private double m_rectPadding = 4;
        /// <summary>
        /// One-shot timer created by UpdateServer and disposed in WakeUp, so at most one is
        /// pending.
        /// </summary>
        private System.Threading.Timer m_timer;
        /// <summary>
        /// Captured at construction so the timer callback, which runs on a thread-pool thread, can
        /// post its work back to this thread.
        /// </summary>
        private SynchronizationContext m_syncContext = null;
        /// <summary>
        /// Any non-zero value forces a fixed 15×15 size in LayoutFromAnnoationData.
        /// </summary>
        public ulong laserId = 0;

        /// <summary>
        /// Toggled only through SetSelect; when true, Draw adds a cyan border, drags move the item,
        /// and touch end sends a database update.
        /// </summary>
        private bool m_isSelected = false;

        public WhiteboardItem( Whiteboard aWhiteboard )
        {
            m_whiteboard = aWhiteboard;

            // Placeholder size until LayoutFromAnnoationData assigns absolute-layout bounds.
            WidthRequest = 200;
            HeightRequest = 200;

            m_allowInput = true;
            m_syncContext = SynchronizationContext.Current;

            IsClippedToBounds = false;
            m_mirror_annotations = false;
            m_isSelected = false;
        }

        public void AllowInput( bool allow )
        {
            // Outliner and background items keep their input flag, so this call cannot change it
            // for them.
            if (!m_isOutliner && !m_isBackground)
            {
                m_allowInput = allow;
            }
        }

        public void MirrorAnnotations( bool mirror )
        {
            m_mirror_annotations = mirror;
        }
       
        public override void Draw(ICanvas canvas, Rect rect)
        {
            // An outliner draws only a black border around the whole rect and no annotation
            // content.
            if (m_isOutliner)
            {
                CanvasEx.DrawRectangle(canvas, rect, Color.FromRGB(0, 0, 0, 1), 4);
                return;
            }

            if (m_isSelected)
            {
                CanvasEx.DrawRectangle(canvas, rect, Color.FromRGB(0, 255, 255, 1), 4);
            }

            // Image and text annotations are shown by their Content view (Image or Label), so only
            // the selection border is drawn here.
            if (m_annotation.type == AnnotationType.IMAGE || m_annotation.type == AnnotationType.TEXT)
            {
                return;
            }

            double opacity = 1.0;
            if (m_annotation.type == AnnotationType.PENCIL)
            {
                opacity = 0.6f;
            }

            // Converts byte channels 0–255 to the 0–1 range; for example, 255 becomes 1.0.
            double red = (double)m_annotation.r / 255.0f;
            double green = (double)m_annotation.g / 255.0f;
            double blue = (double)m_annotation.b / 255.0f;
        
            Color color = Color.FromRGB( red, green, blue, opacity );

              // Insets the view by the padding and then scales it to canvas pixels. A 200×100 view
              // with padding 4 and dpScale 2 gives r = (8, 8, 384, 184).
              dpScale = rect.Width / base.Width;
            Rect r = new NGraphics.Rect( 0, 0, base.Width, base.Height );
            r.X += m_rectPadding;
            r.Y += m_rectPadding;
            r.Width -= (2.0f * m_rectPadding);
            r.Height -= (2.0f * m_rectPadding);
            r.X *= dpScale;
            r.Y *= dpScale;
            r.Width *= dpScale;
            r.Height *= dpScale;

            // Pencil, truetype pencil and highlighter share the polyline painter. Calligraphy,
            // text and image draw nothing.
            switch (m_annotation.type)
            {
                case AnnotationType.ELLIPSE:
                    {
                        CanvasEx.DrawEllipse(canvas, r, color, m_penWidth);
                    }
                    break;

                case AnnotationType.FILLED_ELLIPSE:
                    {
                        CanvasEx.FillEllipse(canvas, r, color);
                    }
                    break;

                case AnnotationType.RECTANGLE:
                    {
                        CanvasEx.DrawRectangle(canvas, r, color, m_penWidth);
                    }
                    break;

                case AnnotationType.FILLED_RECTANGLE:
                    {
                        CanvasEx.FillRectangle(canvas, r, color );
                    }
                    break;

                case AnnotationType.LINE:
                    paint_AT_LINE(canvas, r, color, m_penWidth);
                    break;

                case AnnotationType.PENCIL:
                    paint_AT_PENCIL(canvas, r, color, m_penWidth);
                    break;

                case AnnotationType.TRUETYPE_PENCIL:
                    paint_AT_PENCIL(canvas, r, color, m_penWidth);
                    break;

                case AnnotationType.HIGHLIGHTER:
                    paint_AT_PENCIL(canvas, r, color, m_penWidth);
                    break;

                case AnnotationType.CALLIGRAPHY:
                    break;

                case AnnotationType.TEXT:
                    break;

                case AnnotationType.IMAGE:
                    break;

                case AnnotationType.VIDEO_ANALYSIS_BOX:
                    paint_AT_VIDEO_ANALYSIS_BOX(canvas, r, color, m_penWidth, m_annotation.txt);
                    break;
            }
        }

        public override bool TouchesBegan(IEnumerable<Point> points)
        {
            // Only the last point is kept when several arrive. The return value tells the view
            // whether it takes the touch.
            foreach (Point locationInView in points)
            {
                m_originalTouchPt = locationInView;
            }
            return m_allowInput;
        }

        public override bool TouchesCancelled(IEnumerable<Point> points)
        {
            return base.TouchesCancelled(points);
        }

        public override bool TouchesEnded(IEnumerable<Point> points)
        {
            // FirstOrDefault yields a default (0,0) point when no points arrive.
            Point p = points.FirstOrDefault();

            // A release within 10 units of the press counts as a tap and is reported to the
            // whiteboard.
            if (m_originalTouchPt.DistanceTo(p) <= 10)
            {
                m_whiteboard.WhiteboardItemTapped(this);
            }

            // Sends the final position of a dragged, selected item with the database flag set.
            if (m_isSelected)
            {
                UpdateServer(true);
            }

            base.TouchesEnded(points);
            return true;
        }

        public override bool TouchesMoved(IEnumerable<Point> points)
        {
            if (m_isSelected)
            {
                foreach (Point locationInView in points)
                {
                    // The offset is measured in view coordinates against the press point. Because
                    // the view moves with the finger, this gives the step since the last move.
                    double dx = locationInView.X - m_originalTouchPt.X;
                    double dy = locationInView.Y - m_originalTouchPt.Y;

                    double x = base.X + dx;
                    double y = base.Y + dy;

                    if (m_annotation != null)
                    {
                        // Converts the pixel offset into 0–1000 units before translating the
                        // annotation; with an 800-wide surface, dx 8 becomes 10.
                        MyPoint mp = new MyPoint(dx, dy);
                        SurfaceToPercent(ref mp);
                        m_annotation.translate(mp);
                        UpdateServer(false);
                    }

                    // Moves the view directly without waiting for LayoutFromAnnoationData.
                    base.Layout(new Rectangle(x, y, base.Width, base.Height));
                }
            }
            return base.TouchesMoved(points);
        }

        public MyPoint ToMyPoint(Point pt)
        {
            return new MyPoint(pt.X, pt.Y);
        }

        public Point ToNGrapicsPoint(MyPoint pt)
        {
            return new Point(pt.X, pt.Y);
        }

        private void UpdateServer( bool updateDatabase )
        {
            // Outliners never send updates.
            if (m_isOutliner)
            {
                return;
            }

            // Database updates are sent at once and bypass the throttle.
            if (updateDatabase)
            {
                m_whiteboard.SendUpdateAnnotation(m_annotation, true);
                return;
            }

            if (!m_waitingToUpdateUsers)
            {
                m_waitingToUpdateUsers = true;
                if (m_timer == null)
                {
                    TimerCallback timerDelegate = new TimerCallback(OnTimer);
                    // A due time of 80 ms with an infinite period makes the timer fire exactly
                    // once.
                    m_timer = new System.Threading.Timer(timerDelegate, this, 80, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Static callback whose state is the item. It runs on a timer thread and only posts WakeUp
        /// to the captured context.
        /// </summary>
        private static void OnTimer(Object state)
        {
            WhiteboardItem wbi = (WhiteboardItem)state;
            ThreadMessage tm = new ThreadMessage(TM_PROCESS_WB_QUEUE);
            if (wbi.m_syncContext != null)
            {
                wbi.m_syncContext.Post(wbi.WakeUp, tm);
            }
        }

        public void WakeUp(object state)
        {
            ThreadMessage tm = (ThreadMessage)state;
            if (tm.m_opcode == TM_PROCESS_WB_QUEUE)
            {
                // Sends the annotation as it is at this moment, which includes every move made
                // since the timer was scheduled.
                m_whiteboard.SendUpdateAnnotation(m_annotation, false);
                m_waitingToUpdateUsers = false;

                if (m_timer != null)
                {
                    // Disposing the timer and clearing it lets the next UpdateServer create a
                    // fresh one-shot timer.
                    m_timer.Dispose();
                    m_timer = null;
                }
            }
        }

        /// <summary>
        /// position is based on the center of the fat end of the tall end of the laser pointer image
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void SetLaserPosition(int x, int y, bool percentage)
        {
            MyPoint pt1;
            MyPoint pt2;

            // Percentage input is offset directly in 0–1000 units; x=500, y=500 gives (476,455)
            // and (490,490). Pixel input is offset first and then converted.
            if (percentage)
            {
                pt1 = new MyPoint(x - 24, y - 45);
                pt2 = new MyPoint(x - 10, y - 10);
            }
            else
            {
                pt1 = new MyPoint(x - 14, y - 14);
                pt2 = new MyPoint(x, y);
                SurfaceToPercent(ref pt1);
                SurfaceToPercent(ref pt2);
            }
            // The two points define the bounding rect that LayoutFromAnnoationData uses.
            m_annotation.points.Clear();
            m_annotation.points.Add(pt1);
            m_annotation.points.Add(pt2); 
        }

        /// <summary>
        /// converts annotation points which are scaled to 1000 whatever units to pixels on the
        /// screen.  It then positions this annotation where it belongs on the screen
        /// </summary>
        public async void LayoutFromAnnoationData()
        {
            // Disposed whiteboards and outliners are not laid out.
            if ((m_whiteboard.IsDisposed) || (m_isOutliner))
            {
                return;
            }

            // A background with fewer than two points has no bounding rect. An image background
            // fills the whole surface with AspectFit, and other types are left as they are.
            if ((m_annotation.points.Count < 2) && m_isBackground)
            {
                if (m_annotation.type == AnnotationType.IMAGE)
                {
                    Image image = ((Image)Content);
                    if (image != null)
                    {
                        image.Aspect = Xamarin.Forms.Aspect.AspectFit;
                    }
                    AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);
                    Rectangle rect = new Rectangle(0, 0, m_whiteboard.m_surface.Width, m_whiteboard.m_surface.Height);
                    AbsoluteLayout.SetLayoutBounds(this, rect);
                }
                return;
            }

            if (m_annotation.type == AnnotationType.IMAGE)
            {
                Image image = ((Image)Content);
                if (image != null)
                {
                    // Positioned images are stretched with Fill to the bounds computed below.
                    image.Aspect = Xamarin.Forms.Aspect.Fill;
                }
            }

            double minX = 0;
            double minY = 0;
            double maxX = 0;
            double maxY = 0;
            // Gets the bounding rect in 0–1000 units and converts both corners to surface pixels.
            m_annotation.BoundingRect(ref minX, ref minY, ref maxX, ref maxY);

            Point minXY = new Point(minX, minY);
            Point maxXY = new Point(maxX, maxY);
            PercentToSurface(ref minXY);
            PercentToSurface(ref maxXY);

            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.None);

            if (m_annotation.type == AnnotationType.TEXT)
            {
                // Mirrored text is shifted left by its preferred width and clamped at 2 so it
                // stays on the surface.
                if (m_mirror_annotations)
                {
                    minXY.X -= m_annotation.preferredWidth;
                }
                if (minXY.X < 2)
                {
                    minXY.X = 2;
                }
                Xamarin.Forms.Font font = new Xamarin.Forms.Font().WithSize( ((Label)(this.Content)).FontSize );
                // Wrapping width leaves a 2-pixel margin at the right edge of the surface.
                double maxWidth = m_whiteboard.m_surface.Width - minXY.X - 2;
                
                Size sizeRequest = DependencyService.Get<ITextBounds>().GetSize( m_annotation.plainText, font, maxWidth );

                AbsoluteLayout.SetLayoutBounds(this, new Rectangle(minXY.X, minXY.Y, sizeRequest.Width, sizeRequest.Height));
                // Scales the view to the annotation's horizontal scale factor with a 250 ms
                // animation after its bounds are set.
                await this.ScaleTo(m_annotation.horizontalScaleFactor, 250);

                return;
            }

            // Mirroring reverses X, so min X can exceed max X; only X is swapped because mirroring
            // touches X alone.
            if (minXY.X > maxXY.X)
            {
                double temp = minXY.X;
                minXY.X = maxXY.X;
                maxXY.X = temp;
            }

            double width = maxXY.X - minXY.X;
            double height = maxXY.Y - minXY.Y;


            if (laserId > 0)
            {
                width = 15;
                height = 15;
            }

            if (m_annotation.type == AnnotationType.HIGHLIGHTER)
            {
                // Integer division gives a padding of 7 for width 14 and 10 for width 20.
                m_penWidth = 14;
                m_rectPadding = m_penWidth / 2;
            }
            else if (m_annotation.type == AnnotationType.PENCIL)
            {
                m_penWidth = 20;
                m_rectPadding = m_penWidth / 2;
            }
            else
            {
                m_penWidth = 4;
                m_rectPadding = 4;
            }

            // Grows the bounds by the padding on each side. Min (100,50), size 200×80 and padding
            // 4 give (96, 46, 208, 88).
            Rectangle r = new Rectangle(minXY.X - m_rectPadding, minXY.Y - m_rectPadding,
                                        width + (2 * m_rectPadding), height + (2 * m_rectPadding));
            AbsoluteLayout.SetLayoutBounds(this, r);

            // Forces a redraw with the new pen width and dpScale.
            Invalidate();
        }

        private void paint_AT_LINE(ICanvas canvas, Rect rect, Color color, int penWidth)
        {
            // Only the first two points are used; fewer than two draws nothing.
            if (m_annotation.points.Count < 2)
            {
                return;
            }

            Point pt1 = new Point(m_annotation.points[0].X, m_annotation.points[0].Y);
            Point pt2 = new Point(m_annotation.points[1].X, m_annotation.points[1].Y);

            PercentToSurface( ref pt1 );
            PercentToSurface( ref pt2 );

            // Subtracting the view's position turns surface pixels into view-local coordinates,
            // which are then scaled to canvas pixels.
            pt1.X -= base.X;
            pt1.Y -= base.Y;
            pt2.X -= base.X;
            pt2.Y -= base.Y;
            pt1 *= dpScale;
            pt2 *= dpScale;

            CanvasEx.DrawLine(canvas, pt1, pt2, color, penWidth);
        }

        private void paint_AT_CALLIGRAPHY()
        {

        }

        private void paint_AT_PENCIL(ICanvas canvas, Rect rect, Color color, int penWidth)
        {
            int count = m_annotation.points.Count;
            // A single point or an empty list draws nothing. Otherwise the path has one MoveTo
            // followed by LineTo segments, stroked with no fill brush.
            if (count > 1)
            {
                PathOp[] pathOps = new PathOp[count];

                for (int i = 0; i < count; ++i)
                {
                    Point pt = ToNGrapicsPoint(m_annotation.points[i]);
                    PercentToSurface(ref pt);
                    pt.X -= base.X;
                    pt.Y -= base.Y;
                    pt *= dpScale;

                    if (i == 0)
                    {
                        pathOps[i] = new MoveTo(pt.X, pt.Y);
                    }
                    else
                    {
                        pathOps[i] = new LineTo(pt.X, pt.Y);
                    }
                }

                Pen pen = new Pen(color, penWidth);
                canvas.DrawPath(pathOps, pen, null);
            }
        }

        public void PercentToSurface( ref Point _pt )
        { 
            // 0–1000 units to surface pixels: 250 on an 800-wide surface gives 200, or 600 when
            // mirrored.
            double px = _pt.X / 1000.0f;
            double py = _pt.Y / 1000.0f;
 
            if (m_mirror_annotations)
            {
                px = 1.0f - px;
            }

            // note - (substracting) the Outline top,left position is handled by the drawing code - we want
            // the numbers to be relative to the Drawable area
            double x = px * m_whiteboard.m_surface.Width;
            double y = py * m_whiteboard.m_surface.Height;

            _pt.X = x;
            _pt.Y = y;
        }

        public void SurfaceToPercent( ref MyPoint _pt )
        {
            // Leaves the point unchanged while the view has no size yet.
            if ((base.Width == 0) || (base.Height == 0))
            {
                return;
            }

            double x = _pt.X;
            double y = _pt.Y;

            // note - (adding) the Outline top,left position is handled by the drawing code - we want
            // the numbers to be relative to the Drawable area
            double px = x / m_whiteboard.m_surface.Width;
            double py = y / m_whiteboard.m_surface.Height;

            // Surface pixels to 0–1000 units: 200 on an 800-wide surface gives 250, or 750 when
            // mirrored.
            _pt.X = px * 1000.0f;
            _pt.Y = py * 1000.0f;

            // Mirroring reflects X around the centre of the 0–1000 range, the reverse of
            // PercentToSurface.
            if (m_mirror_annotations)
            {
                _pt.X = 1000.0f - _pt.X;
            }
        }

        /// <summary>
        /// add passed-in image to this whiteboard item.  Note - we need to wait until the image
        /// has downloaded before we can legitimately do a layout because we can not determine
        /// the size of the image until it has finsihed downloading.  Also - it is a good idea if we
        /// monitor the IsLoading flag in case the picture was not found and we need to act
        /// accordingly
        /// </summary>
        /// <param name="image"></param>
        public void SetImage(Image image)
        {
            // Layout waits until IsLoading turns false, because the image's size is unknown before
            // then.
            Content = image;

            image.PropertyChanged += (sender, args) =>
            {
                if ((args.PropertyName == "IsLoading") && (!image.IsLoading))
                {
                    // image has finished downloading - do the layout that was waiting on this to happen
                    LayoutFromAnnoationData();
                }
            };
        }

        public void SetSelect( bool isSelected )
        {
            // Does nothing if the state is unchanged. A selected image is dimmed to 0.25 opacity
            // because Draw paints only a border for images.
            if (m_isSelected != isSelected)
            {
                m_isSelected = isSelected;

                if (m_annotation.type == AnnotationType.IMAGE)
                {
                    var image = (Image)Content;
                    if (image != null)
                    {
                        image.Opacity = (isSelected) ? 0.25 : 1.0f;
                    }
                }
                Invalidate();
            }
        }

        public void SetRgbColor( byte r, byte g, byte b )
        {
            // Each channel is compared on its own. Only a real change triggers the redraw and a
            // database update, and text labels also get the new TextColor.
            bool changedColor = false;

            if (m_annotation.r != r)
            {
                m_annotation.r = r;
                changedColor = true;
            }

            if (m_annotation.g != g)
            {
                m_annotation.g = g;
                changedColor = true;
            }

            if (m_annotation.b != b)
            {
                m_annotation.b = b;
                changedColor = true;
            }

            if (changedColor)
            {
                if (m_annotation.type == AnnotationType.TEXT)
                {
                    ((Label)Content).TextColor = Xamarin.Forms.Color.FromRgb((int)r, (int)g, (int)b);
                }
                Invalidate();

                UpdateServer(true);
            }
        }

        private void paint_AT_VIDEO_ANALYSIS_BOX(ICanvas canvas, Rect rect, Color color, int penWidth, string text)
        {
            // use the label class to reference the Name size so our text also scales for different resolutions
            double height = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            Color accentColor = Color.FromRGB(0, 0, 255, 0.75);
            CanvasEx.DrawRectangle(canvas, rect, accentColor, 4);

            // The header strip is the scaled text height plus padding on top and bottom. Size 14
            // with dpScale 2 gives padding 4 and height 36, and text y = rect.Y + 28.
            double padding = dpScale * 2;
            rect.Height = (height * dpScale) + (padding * 2); ;
            CanvasEx.FillRectangle(canvas, rect, accentColor);

            double textHeight = rect.Y + (rect.Height - padding * 2);

            NGraphics.Font font = new NGraphics.Font("arial", height);
            CanvasEx.DrawText(canvas, text, new Point(rect.X + 10, textHeight), font, new Color("white"));
        }

    }
}
