/*
 * Shows an overlay: a half-transparent black layer that fills the view, with a centred white card
 * holding a title and a scrolling list of text choices. Callers fill the list with SetMenuItems
 * and subscribe to ItemSelected and Closed. Tapping a choice hides the overlay and raises
 * ItemSelected with that label's text. Tapping the dark layer hides it and raises Closed. The view
 * hides itself in both cases, so a caller must set IsVisible back to true to show it again.
 */
using MiroBex.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MiroBex
{
	public class ContactsGroupSelectionDialog : ContentView
    {
		StackLayout m_selectionList;
        Label m_title;

        /// <summary>
        /// Carries the text of the tapped choice, which is the only value handed to ItemSelected
        /// subscribers.
        /// </summary>
        public class ItemSelectedEventArgs : EventArgs
        {
            public String Text;

            public ItemSelectedEventArgs() { }
        }
        public event EventHandler Closed;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public ContactsGroupSelectionDialog()
        {
            // Holds the choice labels, which SetMenuItems clears and refills; the ScrollView
            // around it lets a long list scroll inside the card.
            m_selectionList = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = 0,
                Margin = 0,
                Spacing = 6
            };

            ScrollView scroll = new ScrollView() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Content = m_selectionList };


            var tapGesture = new TapGestureRecognizer();
            // This recognizer is attached to the outermost dark layer, so a tap there dismisses
            // the overlay without choosing anything.
            tapGesture.Tapped += (s, e) =>
            {
                IsVisible = false;
                Closed?.Invoke(this, new EventArgs());
            };

            m_title = new Label()
            {
                TextColor = UiUtils.draroroGreen,
                FontSize = UiUtils.FontSizeBody,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 6),
                Text = AppResources.Label_MoveContactToGroup
            };

            // The title sits above the scrolling list in a vertical stack.
            var callMenuSl = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                Padding = 0,
                Margin = 0,
                Children = { m_title, scroll }
            };

            var callMenuFrame = new Frame()
            {
                BackgroundColor = Color.White,
                CornerRadius = 6,
                HasShadow = false,
                Padding = new Thickness(0, 6),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = callMenuSl
            };

            // The spacers above and below the card centre it vertically inside the dark layer.
            var slTop = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = UiUtils.Black50transparency,
                GestureRecognizers = { tapGesture },
                Children =
                {
                    UiUtils.CreateVerticalSpacer(),
                    callMenuFrame,
                    UiUtils.CreateVerticalSpacer(),
                }
            };

            this.Content = slTop;
        }

        /// <summary>
        /// Replaces any earlier choices, so a second call shows only the second list. A rule goes
        /// before each label and one more after the last: three items give rule, item, rule, item,
        /// rule, item, rule, and an empty list leaves a single rule.
        /// </summary>
        public void SetMenuItems(List<String> menuItems)
        {
            m_selectionList.Children.Clear();

            // One recognizer is shared by every label; the handler tells them apart by its sender,
            // which is the label that was tapped.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnMenuItemTapped;

            for (int i = 0; i < menuItems.Count(); i++)
            {
                m_selectionList.Children.Add(UiUtils.CreateHorizontalRule());

                String mitem = menuItems[i];
                Label theLabel = new Label()
                {
                    Padding = new Thickness(10, 4),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = UiUtils.FontSizeMedium,
                    Text = mitem,
                    GestureRecognizers = { tapGesture }
                };

                m_selectionList.Children.Add(theLabel);
            }
            m_selectionList.Children.Add(UiUtils.CreateHorizontalRule());
        }

        /// <summary>
        /// Hides the overlay at once. It then queues the text read and the ItemSelected call to the
        /// main thread, so subscribers run after this tap handler returns.
        /// </summary>
        private void OnMenuItemTapped(object sender, EventArgs e)
        {
            this.IsVisible = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                string selItemText = ((Label)sender).Text;
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs() { Text = selItemText });
            });
        }

        public void Reload()
        {
            // Sets the title to a different resource string from the one the constructor uses.
            m_title.Text = AppResources.Label_MoveToGroup;
        }

        void OnCloseTapped(object s, EventArgs e)
        {
            this.IsVisible = false;

            Closed?.Invoke(this, new EventArgs());
        }
    }
}
