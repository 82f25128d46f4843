using System.Collections.Generic;
using Xamarin.Forms;
using Base;

/**
 * @file PopupView.cs
 * @brief
 * 
 * @date Nov 27, 2019
 */

namespace MiroBex
{
	/**
     * PopupView class
     * 
     */
	public class PopupView
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the PopupView class.
        /// </summary>
        /// <param name="layout"> A layout the popup view is to be displayed on.
        /// It should be an loaded instance of AbsoluteLayout or RelativeLayout.</param>
        /// <param name="view"> View to display in popup</param>
        public PopupView(Layout<View> layout, View view)
        {
            // AbsoluteLayout is checked first, so a layout that is both types is handled as
            // absolute.
            m_absLayout = layout as AbsoluteLayout;
            if(m_absLayout == null)
            {
                m_relLayout = layout as RelativeLayout;
            }
            m_view = view;
            // If the layout is neither type, Show and Dismiss quietly do nothing.
            if (m_absLayout == null && m_relLayout == null)
            {
                Logger.Log(LogSeverity.WARN, LogCategory.APPLICATION, "PopupView: layout passed in is not AbsoluteLayout or RelativeLayout. PopupView will not be able to display the view.");
            }
        }
#endregion

#region Member functions
        /// <summary>
        /// Show the popup.
        /// </summary>
        public void Show()
        {
            if (m_view != null)
            {
                if (m_absLayout != null)
                {
                    // Proportional bounds of (0,0,1,1) make the view cover the whole layout.
                    AbsoluteLayout.SetLayoutFlags(m_view, AbsoluteLayoutFlags.SizeProportional);
                    AbsoluteLayout.SetLayoutBounds(m_view, new Rectangle(0, 0, 1, 1));
                    // Calling Show twice without Dismiss adds the same view a second time.
                    m_absLayout.Children.Add(m_view);
                }
                else if(m_relLayout != null)
                {
                    // Width and height follow the parent, so the overlay fills it even after a
                    // resize.
                    m_relLayout.Children.Add(m_view,
                                             Constraint.Constant(0),
                                             Constraint.Constant(0),
                                             Constraint.RelativeToParent((parent) =>
                                             {
                                                return parent.Width;
                                             }),
                                             Constraint.RelativeToParent((parent) =>
                                             {
                                                return parent.Height;
                                             }));
                }
            }
        }

        /// <summary>
        /// Dismiss the popup
        /// </summary>
        public void Dismiss()
        {
            if (m_view != null)
            {
                if (m_absLayout != null)
                {
                    // Only detaches the view; it stays in m_view, so Show can display it again.
                    m_absLayout.Children.Remove(m_view);
                }
                else if(m_relLayout != null)
                {
                    m_relLayout.Children.Remove(m_view);
                }
            }
        }
#endregion

#region Member variables
        AbsoluteLayout m_absLayout;
        RelativeLayout m_relLayout;
        View m_view;
#endregion
    }
}
