using System;

using Xamarin.Forms;
using Vclient;
using Whiteboard;

namespace MiroBex
{
    /// <summary>
    /// AbsoluteLayout for overlay of top- and bottom view.
    /// </summary>
    /// VideoWhiteboard contains both a video- and a whiteboard component which are normally set to the same size,
    /// so that the user can draw on top of the video. However, the whiteboard component can be made larger than
    /// the video.
    public class VideoWhiteboard : AbsoluteLayout, IDisposable
    {
        private View m_bottom = null;

        public Whiteboard.Whiteboard whiteboard = null;

        private Rectangle wbRect;
        private bool m_disposed = false;

        public object Handler { get; set; }

        public bool m_initialZoom = false;
        public double m_scale = 1.0f;

        public EventHandler SnapView = null;
        public EventHandler SnapViewFailed = null;
        public EventHandler RotateView = null;

        public RoomClient rmClient = null;

        public VideoWhiteboard(View bottom, RoomClient roomClient, UInt64 userId, UInt16 streamId)
        {
            m_bottom = bottom;
            rmClient = roomClient;
            whiteboard = new Whiteboard.Whiteboard(roomClient, Color.Transparent);
            whiteboard.SetVideoRoutingInfo(userId, streamId);
            whiteboard.Clear();

            Children.Add(bottom);
            Children.Add(whiteboard);
        }

        /// <summary>
        /// Get the video view
        /// </summary>
        ///
        public View BottomView()
        {
            return m_bottom;
        }

        /// <summary>
        /// Set size of the whiteboard
        /// </summary>
        public void WhiteBoardSize(double x, double y, double w, double h)
        {
            // This only stores the area; it is applied on the next size allocation.
            wbRect = new Rectangle(x, y, w, h);
        }

        /// <summary>
        /// Resizing event handler (called automatically by Xamarin Forms).
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // Dispose nulls m_bottom and whiteboard, so a layout pass arriving afterwards must
            // stop here.
            if (m_disposed)
                return;
            base.OnSizeAllocated(width, height);

            AbsoluteLayout.SetLayoutBounds(m_bottom, new Rectangle(0, 0, width, height));
            // A default wbRect has zero width, so until WhiteBoardSize sets a positive width the
            // whiteboard covers exactly the video's area.
            if (wbRect.Width > 0)
                AbsoluteLayout.SetLayoutBounds(whiteboard, wbRect);
            else
                AbsoluteLayout.SetLayoutBounds(whiteboard, new Rectangle(0, 0, width, height));
            // Keeps the whiteboard above the video so drawings stay visible over the picture.
            RaiseChild(whiteboard);
        }
        /// <summary>
        /// Dispose all resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, the finalizer's undisposed log never runs.
            GC.SuppressFinalize(this);
        }

        ~VideoWhiteboard()
        {
            Base.DisposeUtils.LogUndisposed(this);
            Dispose(false);
        }

        /// <summary>
        /// Dispose video whiteboards .
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            // Set before the isDisposing check so a finalized instance also ignores later layout
            // passes.
            m_disposed = true;
            if (!isDisposing)
                return;

            if (m_bottom != null)
            {
                Children.Remove(m_bottom);
                m_bottom = null;
            }
            if (whiteboard != null)
            {
                Children.Remove(whiteboard);
                whiteboard.Dispose();
                whiteboard = null;
            }
        }
    }
}
