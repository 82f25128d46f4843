/*
 * Shows a list of caller-supplied strings as tappable labels in a white frame at the top right,
 * over a dimmed backdrop. The menu stays empty until SetMenuItems fills it, and each call replaces
 * the previous items. Tapping the backdrop or the hidden close button only hides the view. Tapping
 * an item hides the view and then raises MenuItemSelected with that item's text on the main
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiroBex.Resx;
using Xamarin.Forms;

namespace MiroBex
{
    public class ContextMenu : ContentView
    {
        StackLayout m_menuList;
        Button m_btnHiddenClose;

        public event EventHandler<MenuItemSelectedEventArgs> MenuItemSelected;

        public class MenuItemSelectedEventArgs : EventArgs
        {
            public string MenuItemText;
        }

        public ContextMenu()
        {
            // SetMenuItems empties and refills this stack every time it is called.
            m_menuList = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Spacing = 10 * 1/*inBetweenSpacing*/,
            };
                        
            var tgrHideMenu = new TapGestureRecognizer();
            tgrHideMenu.Tapped += (s, e) => IsVisible = false;
            var layout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 127/*50%-opacity*/),
                GestureRecognizers = { tgrHideMenu }
            };

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Content = m_menuList
            };

            // The frame keeps a margin of 10 units from the backdrop edges and has 10 units of
            // padding above and below the list.
            var menuLayout = new Frame
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = 10 * 1/*borderMargin*/,
                Padding = new Thickness(0, 10 * 1/*top&bottomPadding*/),
                HasShadow = false,
                Content = scrollView,
            };
            layout.Children.Add(menuLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => parent.Width),
                Constraint.RelativeToParent((parent) => parent.Height)
            );
            // A 1×1 transparent button gives the view a second close target, and its StyleId is
            // prefixed the same way in Reload.
            m_btnHiddenClose = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = "hf_no_number|" + AppResources.Voice_CloseMenu,
            };
            m_btnHiddenClose.Clicked += (s, e) => IsVisible = false;
            // With null width and height constraints, the button keeps its own requested 1×1 size
            // at the origin.
            layout.Children.Add(m_btnHiddenClose,
                Constraint.Constant(0),
                Constraint.Constant(0),
                null,
                null
            );

            this.Content = layout;
        }

        public void SetMenuItems(List<string> menuItems)
        {            
            // Removing the old labels also drops the recognizer that the previous call created.
            m_menuList.Children.Clear();
            var menuItemFont = Device.GetNamedSize(NamedSize.Medium, typeof(Label));            
            var tapGestureRecognized = new TapGestureRecognizer();
            tapGestureRecognized.Tapped += OnMenuItemTapped;            
            // A null list throws here, and an empty list leaves the menu blank. Duplicate strings
            // produce duplicate labels that raise identical event text.
            for (int i = 0; i < menuItems.Count; i++)
            {
                // Entries equal to the InsertSeparator marker become horizontal rules instead of
                // labels and cannot be tapped.
                if (menuItems[i] == MyRoom.InsertSeparator)
                    m_menuList.Children.Add(UiUtils.CreateHorizontalRule());
                else
                {
                    // The StyleId is the prefix joined to the item text, so it follows whatever
                    // strings the caller passes in.
                    var menuItemLabel = new Label
                    {
                        StyleId = "hf_make_clickable|" + menuItems[i],
                        Padding = new Thickness(1 * 10/*horizontalPadding*/, 4/*verticalPadding*/),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                        FontSize = menuItemFont,
                        Text = menuItems[i],
                        GestureRecognizers = { tapGestureRecognized }
                    };
                    m_menuList.Children.Add(menuItemLabel);
                }
            }
        }

        public void Reload()
        {
            m_btnHiddenClose.StyleId = "hf_no_number|" + AppResources.Voice_CloseMenu;
        }

        /// <summary>
        /// Hides the view first and raises the event afterwards on the main thread; the sender is
        /// always one of the item labels, which is why the cast to Label holds.
        /// </summary>
        private void OnMenuItemTapped(object sender, EventArgs e)
        {
            IsVisible = false;
            Task.Delay(0).ContinueWith(_ => //just to fire dismissButtonTapped event after this container is hidden
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    string menuItemText = ((Label)sender).Text;
                    MenuItemSelected?.Invoke(this, new MenuItemSelectedEventArgs { MenuItemText = menuItemText });
                });
            });
        }
    }
}
