/*
 * Provides the room's people panel: a header with the user count and a close icon above a ListView
 * bound to roomClient.users, where each row is a PeopleCell showing displayName. The panel lives
 * inside a RelativeLayout that stretches it to the parent's full size. UpdateModel rebinds the
 * list and recomputes the count in the header.
 */
using System;

using Vclient;
using Xamarin.Forms;

namespace MiroBex
{
    public class PeopleCell : ViewCell
    {
        /// <summary>
        /// Each row binds its label to the item's displayName property, and long names wrap instead
        /// of being cut off.
        /// </summary>
        public PeopleCell()
        {
            var sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 4, 10, 4)
            };

            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };
            nameLabel.SetBinding(Label.TextProperty, "displayName");
            sl.Children.Add(nameLabel);
            View = sl;
        }
    }

    class PeopleItemView : ContentView
    {
        ListView list;

        RoomClient roomClient;

        Label m_labelTitle;

        Image m_btnClose;

        public PeopleItemView(RoomClient aRoomClient)
        {
            roomClient = aRoomClient;

            BackgroundColor = Color.White;
            // The count is formatted once here. It changes afterwards only through UpdateModel or
            // SetTitle.
            m_labelTitle = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = String.Format(Resx.AppResources.Label_RoomPeopleCount, roomClient.users.Count)
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Tapping the close icon only hides the panel. The panel stays in the tree with
                // its list and can be shown again.
                IsVisible = false;
            };

            var sl = new StackLayout
            {
                BackgroundColor = UiUtils.lightBlue,
                Orientation = StackOrientation.Horizontal,
                Padding = 4,
                Spacing = 6,
                Children =
                {
                    m_labelTitle,
                    (m_btnClose = new Image
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest=24,
                        HeightRequest=24,
                        Source=ImageSource.FromFile("closeBlack.png"),
                        GestureRecognizers =
                        {
                            tapGestureRecognizer
                        }
                    })
                }
            };

            list = new ListView()
            {
                BackgroundColor = Color.White,
                HasUnevenRows = true
            };
            // The list reads roomClient.users directly. The header count, however, is not tied to
            // it.
            list.ItemsSource = roomClient.users;
            list.ItemTemplate = new DataTemplate(typeof(PeopleCell));

            var view = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = 4,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    sl,
                    list
                }
            };

            // addView casts Content back to a RelativeLayout, so Content has to stay this layout.
            Content = new RelativeLayout
            {
                BackgroundColor = Color.White
            };
            addView(view);
        }

        /// <summary>
        /// A null view is ignored. Each added view is placed at 0,0 with the parent's width and
        /// height, so several views would overlap.
        /// </summary>
        public void addView(View v)
        {
            if (v != null)
            {
                (Content as RelativeLayout).Children.Add(v, Constraint.Constant(0), Constraint.Constant(0),
                          Constraint.RelativeToParent((parent) => { return parent.Width; }),
                          Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }
        }

        public void SetTitle(string title)
        {
            m_labelTitle.Text = title;
        }

        /// <summary>
        /// Call this after the user collection changes so that the header count matches the list.
        /// </summary>
        public void UpdateModel()
        {
            list.ItemsSource = roomClient.users;
            SetTitle(String.Format(Resx.AppResources.Label_RoomPeopleCount, roomClient.users.Count));
        }
    }
}
