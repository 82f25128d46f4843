/*
 * Builds a full-screen overlay with a dimmed background and a white, scrollable list of text
 * items. It reports the chosen item's text through MessagingCenter under "MenuItemSelected". Show
 * rebuilds the list on each call, adding a close image in focus mode and a hidden first label when
 * App.IsRunningOnHMT reports true, then makes the overlay visible. A tap on the overlay hides it,
 * while a label tap hides it and sends the label's text, with a flag so only the first label tap
 * after each Show counts. In focus mode, key presses move a highlight through enabled items,
 * wrapping at both ends, and the select key acts on the highlighted item.
 */
using System;
using System.Collections.Generic;
using Base;
using MyRoomUtil;
using Xamarin.Forms;

/**
* @file PopupMenu.cs
*/

namespace MiroBex
{
	/**
	* PopupMenuクラス
	* 
	*/
	public class PopupMenu : ContentView, IKeysGesturesHandler
    {
        /// <summary>
        /// Kept so key navigation can scroll the newly highlighted item into view.
        /// </summary>
        private ScrollView m_scrollView;
        /// <summary>
        /// Holds the item views in display order; key navigation indexes into it, so this order is
        /// the focus order.
        /// </summary>
        private StackLayout m_menuList;

        public PopupMenu()
        {
            StyleId = "hf_yes_number";
            // Starts hidden; only Show makes it visible.
            IsVisible = false;
            m_menuList = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.White,
                Spacing = 10,
                Padding = new Thickness(20, 10),
                Margin = 0
            };
            // Black at alpha 127 of 255 dims the whole area behind the menu.
            var absLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 127)
            };

            m_scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = 0,
                Padding = 0,
                Content = m_menuList
            };

            Frame frame = new Frame()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = 10,
                Padding = 2,
                HasShadow = false,
                Content = m_scrollView
            };

            // The frame is placed at 0,0 and sized to the parent's full width and height.
            absLayout.Children.Add(frame,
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

            Content = absLayout;

            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += (s, e) => OnBackgroundTapped();
            // Attached to the whole overlay content, so a tap recognized there hides the menu
            // without sending any selection.
            Content.GestureRecognizers.Add(gestureRecognizer);
        }

        void OnBackgroundTapped()
        {
            IsVisible = false;
        }

        public void Show(List<string> menuItemTexts)
        {
            // Items from the previous Show are removed first, including any close image or hidden
            // label.
            m_menuList.Children.Clear();

            // One recognizer is shared by all labels of this Show, and the handler reads the
            // tapped label from the sender.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => OnLabelTapped(s, e);

                if (App.IsShowFocusState)
                {
                    // An Image is enabled by default, so in focus mode SetFocus highlights this
                    // close image first, and selecting it hides the menu.
                    Image closeImage = new Image
                    {
                        Source = "closeBlack.png",
                        WidthRequest = 24,
                        HeightRequest = 24,
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.End
                    };
                    m_menuList.Children.Add(closeImage);
                    // Right padding drops from 20 to 8 while the close image is present.
                    m_menuList.Padding = new Thickness(20, 10, 8, 10);
                }

            foreach (string text in menuItemTexts)
            {
                var label = new Label
                {
                    StyleId = "hf_make_clickable|" + text,
                    Text = text,
                    TextColor = Color.Black,
                    FontSize = DeviceUtils.OnPlatform(Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                                                 Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                                 Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                    LineBreakMode = LineBreakMode.NoWrap,
                    HorizontalTextAlignment = TextAlignment.Start,
                    GestureRecognizers = { tapGestureRecognizer }
                };

                // Only enabled items can take the key-navigation highlight.
                if (App.IsShowFocusState)
                {
                    label.IsEnabled = true;
                }

                m_menuList.Children.Add(label);
            }

            //先頭１行分スキップ
            if (App.IsRunningOnHMT(App.s_userRecord))
            {
                // This 1×1 transparent label has no text and is enabled, so in focus mode SetFocus
                // highlights it first. Selecting it hides the menu but sends nothing, because its
                // Text is null.
                var label = new Label
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = "hf_no_number" + "|hf_make_clickable|do not use this command"
                };
                //先頭にいれる
                m_menuList.Children.Insert(0, label);
            }

            // Re-arms tap handling, which the previous selection left blocked.
            m_ignoreTaps = false;
            IsVisible = true;

            // Returns at once outside focus mode.
            SetFocus();
        }

        /// <summary>
        /// Set by the first label tap, so repeated taps before the menu hides send at most one
        /// selection per Show.
        /// </summary>
        bool m_ignoreTaps;

        /// <summary>
        /// Null until SetFocus finds an enabled item; otherwise it is the highlighted view that key
        /// handling moves from.
        /// </summary>
        private View m_selectedItem;

        void OnLabelTapped(object s, EventArgs e)
        {
            if (m_ignoreTaps)
            {
                return;
            }
            m_ignoreTaps = true;

            IsVisible = false;

            // The sender is either the tapped label or the highlighted item passed in by key
            // handling, which is never an Image on that path.
            Label label = (Label)s;
            Logger.DLog("*** OnLabelTapped: text = {0}", label.Text);
            if (label.Text != null)
            {
                MessagingCenter.Send<PopupMenu, string>(this, "MenuItemSelected", label.Text);
            }
        }

        public void SetFocus() {
            if (!App.IsShowFocusState) {
                return;
            }

            if (m_menuList.Children.Count > 0)
            {
                // is_done stops the loop at the first enabled item in list order.
                for (int i = 0, is_done = 0; is_done == 0 && i < m_menuList.Children.Count; i++)
                {
                    var item = m_menuList.Children[i];
                    if (item.IsEnabled)
                    {
                        m_selectedItem = item;
                        m_selectedItem.BackgroundColor = UiUtils.BackgroundColorSelectedItem;
                        is_done = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Every key is reported as handled. While nothing is selected, a press only sets the
        /// focus. Select closes the menu on the image and otherwise acts as a label tap.
        /// </summary>
        public bool OnKeyPressedEvent(KeyCode keyCode)
        {
            if (m_selectedItem == null)
            {
                SetFocus();
                return true;
            }
            else if(keyCode == KeyCode.MOVE_SELECT)
            {
                if (m_selectedItem is Image)
                {
                    OnBackgroundTapped();
                }
                else
                {
                    OnLabelTapped(m_selectedItem, new EventArgs());
                }
                return true;
            }

            // The old highlight is cleared before moving, so at most one item stays highlighted.
            m_selectedItem.BackgroundColor = Color.Transparent;
            // Down and right move forward, and every other key except select moves backward.
            bool is_next = (keyCode == KeyCode.MOVE_DOWN || keyCode == KeyCode.MOVE_RIGHT);

            var idx = m_menuList.Children.IndexOf(m_selectedItem);
            bool is_done = false;
            // Makes at most one pass over the list and wraps at both ends. For example, with three
            // items and the first selected, moving back gives idx -1, which wraps to 2.
            for (int i = 0; !is_done && i < m_menuList.Children.Count; i++)
            {
                if (is_next)
                {
                    idx++;
                    if (idx >= m_menuList.Children.Count)
                    {
                        idx = 0;
                    }
                }
                else
                {
                    idx--;

                    if (idx < 0)
                    {
                        idx = m_menuList.Children.Count - 1;
                    }
                }

                var item = m_menuList.Children[idx];
                if (item.IsEnabled) {
                        m_selectedItem = item;
                        m_selectedItem.BackgroundColor = UiUtils.BackgroundColorSelectedItem;
                        is_done = true;
                        // Scrolls without animation so the new highlight is on screen; the
                        // returned task is not awaited.
                        m_scrollView.ScrollToAsync(m_selectedItem, ScrollToPosition.MakeVisible, false);
                }
            }

            Logger.DLog("PopupMenu.OnKeyPressedEvent: code = " + keyCode.ToString() +
                        ", isNewFocusSet ? " + is_done.ToString() +
                        ", new idx = " + idx.ToString());
            return true;
        }
    }
}
