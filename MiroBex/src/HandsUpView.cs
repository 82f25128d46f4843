/*
 * Shows an overlay, hidden at first, that lists names in a scrollable column inside a framed
 * panel, with a title that reports how many there are. Callers push data through Update, which
 * rebuilds the list from scratch each time, and toggle the overlay with Show and Hide. The close
 * button and a tap on the half-transparent backdrop both hide it. Nothing is cleared on hiding, so
 * the last list remains until the next Update.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using MiroBex.Resx;
using Base;

namespace MiroBex
{
    public class HandsUpView : ContentView
    {
        /// <summary>
        /// Title text is set only in Update, so it stays empty until Update is first called.
        /// </summary>
        Label m_title;
        Button m_closeButton;
        StackLayout m_listLayout;
        ScrollView m_scrollView;

        public HandsUpView()
        {
            this.IsVisible = false;

            m_title = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            m_closeButton = new Button()
            {
                ImageSource = "closeBlack.png",
                WidthRequest = 48,
                HeightRequest = 48,
                BackgroundColor = Color.Transparent
            };
            m_closeButton.Clicked += OnCloseButtonClicked;

            // Holds one label per name; Update clears and refills it, and its child count decides
            // whether the scroll view is shown.
            m_listLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 10,
                Padding = new Thickness(10)
            };

            // Wrapping the list lets a long list scroll inside the panel instead of making the
            // panel grow.
            m_scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.White,
                Content = m_listLayout
            };

            // Leaves 40 units of backdrop on every side of the panel.
            Thickness frameThickness = new Thickness(40);

            this.Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 127),
                Padding = frameThickness,
                Children =
                {
                    new Frame
                    {
                        // The panel is centered on both axes instead of stretching across the
                        // backdrop.
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.FromRgb(245, 245, 245),
                        BorderColor = Color.Silver,
                        HasShadow = false,
                        Padding = 10,
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Padding = 0,
                                    Children =
                                    {
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            WidthRequest = 175,
                                            Padding = 0,
                                            Children =
                                            {
                                                m_title
                                            }
                                        },
                                        m_closeButton
                                    } //horizontal stacklayout
                                }, 
                                m_scrollView
                            } //children for the large verticla stacklayout
                        } //large vertical stacklayout
                    }
                } // children for the transparent vertical stacklayout
            }; //transparent vertical layout stack

            // Taps on the backdrop layout hide the overlay through OnBackgroundTapped.
            TapGestureRecognizer gesture = new TapGestureRecognizer();
            gesture.Tapped += OnBackgroundTapped;
            this.Content.GestureRecognizers.Add(gesture);
        }// HandsUpView

        /// <summary>
        /// Show and Hide only toggle visibility; they neither refresh nor clear the list.
        /// </summary>
        public void Show()
        {
            this.IsVisible = true;
        }
        public void Hide()
        {
            this.IsVisible = false;
        }
        void OnCloseButtonClicked(object sender, EventArgs e)
        {
            this.IsVisible = false;
        }
        /// <summary>
        /// Rebuilds the list from namesList: only the values are shown, in the dictionary's
        /// enumeration order, and the UInt64 keys are not used.
        /// </summary>
        public void Update(IReadOnlyDictionary<UInt64, String> namesList)
        {
            // Clearing first makes each call replace the previous list rather than add to it; a
            // null argument therefore leaves the list empty.
            m_listLayout.Children.Clear();
            int num = 0;
            if (namesList != null)
            {
                string[] _names = namesList.Values.ToArray();
                // The count comes from the dictionary, not from the labels added, so if an add
                // throws the title still counts every entry; for three entries the title is
                // Title_HandsUp formatted with 3.
                num = namesList.Count;
                for (int i=0; i<_names.Length; i++)
                {
                    // A failure on one name is logged with its exception type and message and the
                    // loop moves on, so one bad entry does not drop the names after it.
                    try
                    {
                        // Each name stays on one line without wrapping; the font size is chosen
                        // per platform through DeviceUtils.OnPlatform from the Large and Medium
                        // named sizes.
                        m_listLayout.Children.Add(new Label
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            TextColor = Color.Black,
                            FontSize = DeviceUtils.OnPlatform(Device.GetNamedSize(NamedSize.Large, typeof(Label)), Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                            LineBreakMode = LineBreakMode.NoWrap,
                            HorizontalTextAlignment = TextAlignment.Start,
                            Text = _names[i]
                        });
                    }catch(Exception ex)
                    {
                        Logger.DLog("{0}: {1}", ex.GetType().Name, ex.Message);
                    }
                }
            }
            // The count is passed as the first format argument of the localized title; a null
            // dictionary gives 0.
            m_title.Text = String.Format(AppResources.Title_HandsUp, num);

            // With no labels, whether from a null or empty dictionary or from every add failing,
            // the scroll view is hidden and the panel shows only the title row.
            m_scrollView.IsVisible = m_listLayout.Children.Count > 0;
        }

        void OnBackgroundTapped(object s, EventArgs e)
        {
            Hide();
        }

    }

}
