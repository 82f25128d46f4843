/*
 * Shows a modal-style overlay that lets the user pick an invite role. The whole view is a
 * half-transparent backdrop, and tapping it closes the dialog. A centred frame holds a title and a
 * scrollable list of tappable labels. Callers set the title with SetInvitee and fill the list with
 * SetMenuItems, then listen for ItemSelected or Closed. Both paths hide the view themselves, but
 * only Close and the back button raise Closed.
 */
using System;
using System.Collections.Generic;
using MiroBex.Resx;
using Xamarin.Forms;

namespace MiroBex
{
    public class InviteRoleSelectionDialog : ContentView
    {
        /// <summary>
        /// Raised with empty args after the view is hidden, by Close and by the back button that is
        /// only built on HMT.
        /// </summary>
        public event EventHandler Closed;
        /// <summary>
        /// Raised with the tapped label's text. It is not followed by Closed.
        /// </summary>
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// SetMenuItems rebuilds its children on each call; SetInvitee rewrites m_title's text.
        /// </summary>
        StackLayout m_selectionList;
        Label m_title;

        public InviteRoleSelectionDialog()
        {
            m_selectionList = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = 0,
                Margin = 0,
                Spacing = 6
            };

            var m_scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Content = m_selectionList
            };

            // Attached to the backdrop, so a tap there hides the dialog through Close.
            var tapOffDetector = new TapGestureRecognizer();
            tapOffDetector.Tapped += (s, e) =>
            {
                Close();
            };

            m_title = new Label
            {
                TextColor = UiUtils.draroroGreen,
                FontSize = UiUtils.FontSizeBody,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(10, 6),
            };

            var innerVerticalLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Margin = 0,
                Spacing = 10,
                Children = { m_title, m_scrollView }
            };

            // On HMT a 1x1 transparent button is added. Its StyleId carries the close-dialog voice
            // command, and clicking it hides the view and raises Closed, just like Close.
            if (App.IsRunningOnHMT(App.s_userRecord))
            {
                Button hMTBackButton = new Button
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = $"hf_no_number|{VoiceCommands.VC_CloseDialog}"
                };

                hMTBackButton.Clicked += (s, e) =>
                {
                    this.IsVisible = false;
                    Closed?.Invoke(this, new EventArgs());
                };

                // Index 1 puts the button between the title and the scroll view.
                innerVerticalLayout.Children.Insert(1, hMTBackButton);
            }

            var m_dialogFrame = new Frame
            {
                CornerRadius = 6,
                HasShadow = false,
                Padding = new Thickness(0, 6),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = innerVerticalLayout
            };

            // The spacers above and below the frame share the leftover height, which centres the
            // frame vertically over the dimmed backdrop.
            var outerHorizontalLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = UiUtils.Black50transparency,
                GestureRecognizers = { tapOffDetector},
                Children =
                {
                    UiUtils.CreateVerticalSpacer(),
                    m_dialogFrame,
                    UiUtils.CreateVerticalSpacer(),                   
                }
            };

            Content = outerHorizontalLayout;
        }

        public void SetInvitee(string nameOrEmail)
        {
            m_title.Text = string.Format(AppResources.Label_SelectInviteRoleFor, nameOrEmail);
        }

        /// <summary>
        /// Clears the old items before adding. It puts a rule before each item and one after the
        /// last, so n items give 2n+1 children; for example, 3 items give 7 children, and an empty
        /// list leaves one rule. All labels share one tap recognizer, so OnItemTapped tells them
        /// apart by its sender.
        /// </summary>
        public void SetMenuItems(List<string> menuItems)
        {
            m_selectionList.Children.Clear();
            var itemTapDetector = new TapGestureRecognizer();
            itemTapDetector.Tapped += OnItemTapped;

            for (int i = 0; i < menuItems.Count; i++)
            {
                m_selectionList.Children.Add(UiUtils.CreateHorizontalRule());

                string txt = menuItems[i];
                Label menuItemLabel = new Label
                {
                    Padding = new Thickness(10,4),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = UiUtils.FontSizeMedium,
                    Text = txt,
                    GestureRecognizers = { itemTapDetector},
                    StyleId = $"hf_make_clickable|{txt}"
                };
                m_selectionList.Children.Add(menuItemLabel);
            }

            m_selectionList.Children.Add(UiUtils.CreateHorizontalRule());
        }

        public void Close()
        {
            this.IsVisible = false;
            Closed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Hides the view at once, then posts the ItemSelected event to the main thread. The text
        /// is read from the sending label, so it matches whatever SetMenuItems put there.
        /// </summary>
        void OnItemTapped(object sender, EventArgs e)
        {
            this.IsVisible = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                string txt = ((Label)sender).Text;
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs { Text = txt });
            });
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public string Text;
        }
    }
}
