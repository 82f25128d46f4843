/*
 * Builds a menu panel that lies over a half-transparent backdrop. The panel holds a close button,
 * an app image, a title, a version and a scrolling list of menu labels. Tapping the backdrop or
 * the close button only hides the view. Tapping a label hides the view and then raises
 * MenuItemSelected with that label's text on the main thread. When App.IsShowFocusState is set,
 * the constructor also builds a tab-order list, which SetFocus and OnKeyPressedEvent walk to
 * highlight labels or focus the close button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Base;
using MyRoomUtil;
using MiroBex.Resx;
using Xamarin.Forms;

namespace MiroBex
{
    public class AppMenu : ContentView, IKeysGesturesHandler
    {
        /// <summary>
        /// The six menu labels are kept as fields so that Reload can reset their Text and StyleId
        /// after construction.
        /// </summary>
        Label m_labelLogOut, m_labelSettings, m_labelHelp, m_labelUploadLogs, m_labelAbout, m_labelPortalLink;
        Button m_btnClose;
        StackLayout m_mainLayout;
        ScrollView m_scrollView;

        public event EventHandler<MenuItemSelectedEventArgs> MenuItemSelected;

        /// <summary>
        /// Carries only the displayed text of the chosen label, with no index or reference to the
        /// label itself.
        /// </summary>
        public class MenuItemSelectedEventArgs : EventArgs
        {
            public string MenuItemText;
        }

        public AppMenu()
        {
            // Util.IsVRG picks which image file is shown at the top of the panel.
            var vrgImage = new Image
            {
                Source = new FileImageSource { File = (Util.IsVRG ? "vrg.png" : "myroom.png") },
                Aspect = Aspect.AspectFit,
                IsOpaque = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            m_btnClose = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                ImageSource = "closeBlack.png",
                WidthRequest = Util.DefaultCtrlSize_DP,
                HeightRequest = Util.DefaultCtrlSize_DP,
                BackgroundColor = Color.Transparent,
                StyleId = AppResources.Voice_CloseMenu
            };
            
            // The close button only hides the view and never raises MenuItemSelected.
            m_btnClose.Clicked += (s, e) => IsVisible = false;

            var labelMyRoomTitle = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                Text = Util.APP_SHORTTITLE
            };
            
            var labelMyRoomVersion = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                Text = Util.MyRoomVersion,
            };

            var titleLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 4.0,
                Children =
                {
                    vrgImage, 
                    new BoxView { HeightRequest = 4.0, BackgroundColor = Color.Transparent },
                    labelMyRoomTitle,
                    labelMyRoomVersion
                }
            };

            var menuItemFontSizeBig = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            // One recognizer instance is shared by all six labels, so OnMenuItemTapped tells them
            // apart only through its sender.
            var tapGestureRecognized = new TapGestureRecognizer();
            tapGestureRecognized.Tapped += OnMenuItemTapped;
            // The text of the first item depends on Util.IsVRG, and Reload makes the same choice
            // again.
            var closeMenuItem = Util.IsVRG ? AppResources.Label_CloseVRG : AppResources.Label_LogOut;
            m_labelLogOut = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontSize = menuItemFontSizeBig,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = closeMenuItem,
                StyleId = "hf_make_clickable|" + AppResources.Label_CloseVRG,
                GestureRecognizers = { tapGestureRecognized }
            };
            m_labelSettings = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontSize = menuItemFontSizeBig,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Title_Settings,
                StyleId = "hf_make_clickable|" + AppResources.Title_Settings,
                GestureRecognizers = { tapGestureRecognized }
            };
            // Help and the portal link are hidden when Util.IsVRG is set. They get no StyleId and
            // are left out of the tab order, so key navigation never reaches them.
            m_labelHelp = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontSize = menuItemFontSizeBig,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_OnlineHelp,
                IsVisible= !Util.IsVRG,
                GestureRecognizers = { tapGestureRecognized }
            };
            m_labelUploadLogs = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontSize = menuItemFontSizeBig,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_UploadLogs,
                StyleId = "hf_make_clickable|" + AppResources.Label_UploadLogs,
                GestureRecognizers = { tapGestureRecognized }
            };
            m_labelAbout = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontSize = menuItemFontSizeBig,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_About,
                StyleId = "hf_make_clickable|" + AppResources.Label_About,
                GestureRecognizers = { tapGestureRecognized }
            };
            m_labelPortalLink = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontSize = menuItemFontSizeBig,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_MyRoomPortal,
                IsVisible = !Util.IsVRG,
                GestureRecognizers = { tapGestureRecognized }
            };

            // The visual order comes from this Children list, where the portal label sits before
            // About. Items are 20 units apart with 20 units of side padding.
            var menuList = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 10 * 2/*inBetweenSpacing*/,
                Padding = new Thickness(2 * 10/*side*/, 0/*top&bottom*/),
                Children = { m_labelLogOut, m_labelSettings, m_labelHelp, m_labelUploadLogs, m_labelPortalLink, m_labelAbout }
            };

            m_scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Content = menuList
            };

            m_mainLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Padding = 4.0/*border*/,
                Spacing = 10 * 2/*verticalSpacing*/,
                Children =
                {
                    m_btnClose,
                    titleLayout,
                    new BoxView{ HeightRequest = 10.0, BackgroundColor = Color.Transparent },
                    m_scrollView
                }
            };

            // This recognizer sits on the dimmed backdrop layout and hides the whole view when
            // that layout is tapped.
            var tgrHideMenu = new TapGestureRecognizer();
            tgrHideMenu.Tapped += (s, e) => IsVisible= false;
            var layout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 127/*50%-opacity*/),
                GestureRecognizers= { tgrHideMenu }
            };
            // The white panel is anchored at the parent's top-left corner, and its constraints are
            // taken from the parent's width and height.
            layout.Children.Add(m_mainLayout,
                Constraint.Constant(0), 
                Constraint.Constant(0), 
                Constraint.RelativeToParent((parent) => parent.Width),
                Constraint.RelativeToParent((parent) => parent.Height)
            );
            this.Content = layout;

            //Funkcia 'Sequential Navigation' (zaradene do aplikacie pre HMT)
            if(App.IsShowFocusState)
            {
                // OnButtonFocused is attached only in this mode, because only here can the close
                // button become m_selectedItem.
                m_btnClose.Focused += OnButtonFocused;
                // The order is four labels and then the close button, so index 0 is the log-out
                // label that SetFocus selects. When IsShowFocusState is false, this list stays
                // null.
                m_viewsInTabOrder = new List<View>();
                m_viewsInTabOrder.Add(m_labelLogOut);
                m_viewsInTabOrder.Add(m_labelSettings);
                m_viewsInTabOrder.Add(m_labelUploadLogs);
                m_viewsInTabOrder.Add(m_labelAbout);
                m_viewsInTabOrder.Add(m_btnClose);
            }
        }

        public void SetDesiredWidth(double width)
        {
            // Only the inner panel gets the width request, and the backdrop layout keeps its own
            // options.
            m_mainLayout.WidthRequest = width;
        }

        public void Reload()
        {
            // Reads every label text again from AppResources, so the texts set in the constructor
            // can be refreshed later.
            var closeMenuItem = Util.IsVRG ? AppResources.Label_CloseVRG : AppResources.Label_LogOut;
            m_labelLogOut.Text = closeMenuItem;
            m_labelSettings.Text = AppResources.Title_Settings;
            m_labelHelp.Text = AppResources.Label_OnlineHelp;
            m_labelUploadLogs.Text = AppResources.Label_UploadLogs;
            m_labelAbout.Text = AppResources.Label_About;
            m_labelPortalLink.Text = AppResources.Label_MyRoomPortal;
            // StyleIds are rebuilt only when one of these two device checks is true. Otherwise
            // they keep the values set in the constructor.
            if (App.IsRunningOnHMT(App.s_userRecord) || App.IsRunningOnDigiLens(App.s_userRecord))
            {
                m_labelLogOut.StyleId = "hf_make_clickable|" + AppResources.Label_CloseVRG;
                m_labelSettings.StyleId = "hf_make_clickable|" + AppResources.Title_Settings;
                m_labelUploadLogs.StyleId = "hf_make_clickable|" + AppResources.Label_UploadLogs;
                m_labelAbout.StyleId = "hf_make_clickable|" + AppResources.Label_About;

                m_btnClose.StyleId = AppResources.Voice_CloseMenu;
            }
        }

        private void OnMenuItemTapped(object sender, EventArgs e)
        {
            // The view is hidden at once, and the event is raised only later in the continuation.
            IsVisible = false;
            Task.Delay(0).ContinueWith(_ => //just to fire dismissButtonTapped event after this container is hidden
            {
                // ContinueWith does not run on the UI thread, so reading the label and raising the
                // event are sent back to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The cast relies on sender being a Label: the shared recognizer is attached
                    // only to labels, and OnKeyPressedEvent passes only a selected Label.
                    string menuItemText = ((Label)sender).Text;
                    MenuItemSelected?.Invoke(this, new MenuItemSelectedEventArgs { MenuItemText = menuItemText });
                    // The keyboard highlight is cleared after the event. On the next key press the
                    // menu then starts again through SetFocus.
                    if (m_selectedItem != null)
                    {
                        m_selectedItem.BackgroundColor = Color.Transparent;
                        m_selectedItem = null;
                    }
                });
            });
        }

        #region Funkcia 'Sequential Navigation' (zaradene do aplikacie pre HMT)
        /// <summary>
        /// m_viewsInTabOrder is null unless IsShowFocusState was set at construction.
        /// m_selectedItem is the view that is currently highlighted or focused, or null.
        /// </summary>
        List<View> m_viewsInTabOrder;
        View m_selectedItem;

        /// <summary>
        /// Clears any previous highlight and then selects the first tab-order entry, which is the
        /// log-out label. It does nothing when focus display is off.
        /// </summary>
        public void SetFocus()
        {
            if (!App.IsShowFocusState) return;
            if (m_selectedItem != null)
            {
                m_selectedItem.BackgroundColor = Color.Transparent;
                m_selectedItem = null;
            }
            if (m_viewsInTabOrder != null && m_viewsInTabOrder.Count > 0)
            {
                m_selectedItem = m_viewsInTabOrder[0];
                m_selectedItem.BackgroundColor = UiUtils.BackgroundColorSelectedItem;
                // The scroll is started but not awaited, so SetFocus returns before scrolling
                // finishes.
                m_scrollView.ScrollToAsync(m_selectedItem, ScrollToPosition.MakeVisible, false);
            }
        }

        /// <summary>
        /// Returns false only while the menu is hidden. Any key received while the menu is visible
        /// is handled here and returns true.
        /// </summary>
        public bool OnKeyPressedEvent(KeyCode keyCode)
        {
            if (IsVisible == false) return false;

            // When nothing is selected yet, the first key press only sets the initial selection,
            // and that key is otherwise ignored.
            if(m_selectedItem == null)
            {
                SetFocus();
                return true;
            }

            // Enter acts like a tap only when a Label is selected. When the close button holds the
            // selection, Enter is consumed here without any action.
            if (keyCode == KeyCode.Enter)
            {
                if (m_selectedItem is Label)
                    OnMenuItemTapped(m_selectedItem, new EventArgs());
                return true;
            }

            m_selectedItem.BackgroundColor = Color.Transparent;
            // Every key other than Down or Right moves backward, including keys that are not
            // arrows.
            var isForward = keyCode == KeyCode.Down || keyCode == KeyCode.Right;
            var foundNextSelection = false;
            // Example with five entries: from index 4 (the close button), Down gives 5, which
            // wraps to 0. From index 0, Up gives -1, which wraps to 4.
            var index = m_viewsInTabOrder.IndexOf(m_selectedItem);
            // Each entry is tried at most once, and entries whose IsVisible is false are skipped.
            for (int q = 0; !foundNextSelection && q < m_viewsInTabOrder.Count; q++)
            {
                if (!isForward) index--; else index++;
                if (index >= m_viewsInTabOrder.Count)
                    index = 0;//goto first
                else if (index < 0) index = m_viewsInTabOrder.Count - 1;//go to last

                var view = m_viewsInTabOrder[index];
                if (view.IsVisible)
                {
                    m_selectedItem = view;
                    // Labels are highlighted and scrolled into view. The close button gets native
                    // focus instead, which OnButtonFocused allows because it is now
                    // m_selectedItem.
                    if (m_selectedItem is Label)
                    {
                        m_selectedItem.BackgroundColor = UiUtils.BackgroundColorSelectedItem;
                        m_scrollView.ScrollToAsync(m_selectedItem, ScrollToPosition.MakeVisible, false);
                    }
                    else m_selectedItem.Focus();
                    foundNextSelection = true;
                }
            }

            return true;
        }

        //Workaround: on MyRoom native-Android app btnClose permanently showed focus on app launch
        void OnButtonFocused(object sender, FocusEventArgs e)
        {
            // Focus is removed only when the close button gained focus without being the current
            // keyboard selection.
            if (sender == m_btnClose && m_btnClose.IsFocused && m_btnClose != m_selectedItem)
            {
                Logger.DLog("AppMenu.OnButtonFocused: unset focus on Close btn ");
                m_btnClose.Unfocus();
            }
        }

        #endregion Funkcia 'Sequential Navigation'
    }
}
