/*
 * Shows an overlay that asks for a key: a half-transparent backdrop holds a framed panel with a
 * title, a close button, an error label, a key entry and an enter button. The view starts hidden
 * and nothing in this class makes it visible, so other code must set IsVisible to true. A
 * non-blank key is published through MessagingCenter and the overlay hides itself, while a blank
 * one only shows an error. Closing hides the view and empties the entry. Reset and Reload let
 * callers clear the inputs and re-read the localized texts.
 */
using System;
using Xamarin.Forms;
using MiroBex.Resx;

namespace MiroBex
{
    public class EnterWithKeyView : ContentView
    {
        Label m_title;
        Entry m_keyEntry;
        Label m_invalidKeyMsg;
        Button m_enterRoomButton;

        /// <summary>
        /// Colours reused below: the green fills the enter button and the gray tints the entry
        /// placeholder.
        /// </summary>
        private Color m_draroroGreen;
        private Color m_draroroGray;

        public EnterWithKeyView()
        {
            m_draroroGreen = Color.FromRgb(1, 169, 130);
            m_draroroGray = Color.FromRgb(204, 204, 204);

            // Hidden until a caller sets IsVisible to true; the submit and close handlers set it
            // back to false.
            this.IsVisible = false;

            m_title = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = AppResources.Button_SignInKey
            };

            // StyleId holds the value VoiceCommandMgr.buildCmdNoNumber returns for
            // VoiceCommands.VC_CloseDialog; of the controls here only the close button gets one.
            var closeBtn = new Button()
            {
                ImageSource = "closeBlack.png",
                WidthRequest = 48,
                HeightRequest = 48,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                BorderWidth = 0,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(VoiceCommands.VC_CloseDialog)
            };
            closeBtn.Clicked += OnCloseButtonClicked;

            m_keyEntry = new Entry
            {
                PlaceholderColor = m_draroroGray,
                Placeholder = AppResources.Label_Key,
            };
            // Focusing the entry clears any earlier error text, so the message goes away as soon
            // as the user returns to correct the key.
            m_keyEntry.Focused += OnKeyEntryFocused;


            m_enterRoomButton = new Button
            {
                Text = AppResources.Button_Enter,
                TextColor = Color.White,
                BackgroundColor = m_draroroGreen
            };
            m_enterRoomButton.Clicked += OnEnterRoomButtonClicked;

            // Starts empty, so the label shows no text until a submit with a blank key fills it.
            m_invalidKeyMsg = new Label
            {
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = ""
            };

            // Horizontal padding is 20 on phones and 50 on other idioms, with 20 top and bottom; a
            // tablet, for example, leaves 50 units of backdrop on each side of the panel.
            Thickness frameThickness = new Thickness(Device.Idiom == TargetIdiom.Phone ? 20 : 50, 20);

            // The outer layout fills the view and is the backdrop, black at alpha 127 of 255, so
            // the page behind stays visible; the framed panel, the title row and the input column
            // nest inside it.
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
                        HorizontalOptions = LayoutOptions.FillAndExpand,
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
                                            // The title sits in its own expanding layout with a
                                            // requested width of 175, so it takes the row's spare
                                            // space and the close button stays at the end of the
                                            // row.
                                            Orientation = StackOrientation.Horizontal,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            WidthRequest = 175,
                                            Padding = 0,
                                            Children =
                                            {
                                                m_title
                                            } //horizontal stacklayout
                                        },
                                        closeBtn
                                    } //horizontal stacklayout
                                },
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    Children =
                                    {
                                        m_invalidKeyMsg,
                                        m_keyEntry,
                                        m_enterRoomButton
                                    }// vertical stack layout
                                },
                            }//children for the large verticla stacklayout
                        }//large vertical stacklayout
                    }
                }// children for the transparent vertical stacklayout
            };
            // Tapping the backdrop runs the same handler as the close button, hiding the view and
            // clearing the entry.
            var gesture = new TapGestureRecognizer();
            gesture.Tapped += OnCloseButtonClicked;
            this.Content.GestureRecognizers.Add(gesture);
        }// EnterWithKeyView
        void OnKeyEntryFocused(object sender, FocusEventArgs e)
        {
            m_invalidKeyMsg.Text = "";
        }
        void OnEnterRoomButtonClicked(object sender, EventArgs e)
        {
            // Null, empty or whitespace-only text is rejected with a localized message and the
            // view stays open; any other text is sent exactly as typed, so " abc " keeps its
            // spaces.
            if (string.IsNullOrWhiteSpace(m_keyEntry.Text))
            {
                m_invalidKeyMsg.Text = AppResources.Label_EnterValidKey;
                return;
            }
            // Subscribers must register for EnterWithKeyButtonClicked with EnterWithKeyView as the
            // sender type and a string argument to receive the key. The entry is not cleared here,
            // so the key is still there if the view is shown again without Reset.
            MessagingCenter.Send(this, "EnterWithKeyButtonClicked", m_keyEntry.Text);
            this.IsVisible = false;
        }
        /// <summary>
        /// Closing empties the entry but leaves any error text in place; Reset clears both.
        /// </summary>
        void OnCloseButtonClicked(object sender, EventArgs e)
        {
            this.IsVisible = false;
            m_keyEntry.Text = "";
        }
        public void Reset()
        {
            m_invalidKeyMsg.Text = "";
            m_keyEntry.Text = "";
        }
        /// <summary>
        /// Re-reads the title, placeholder and button texts from AppResources, so changed resource
        /// strings show without rebuilding the view; the error label is not refreshed and keeps
        /// whatever text it had.
        /// </summary>
        public void Reload()
        {
            if (m_title != null)
            {
                m_title.Text = AppResources.Button_SignInKey;
            }
            if (m_keyEntry != null)
            {
                m_keyEntry.Placeholder = AppResources.Label_Key;
            }
            if (m_enterRoomButton != null)
            {
                m_enterRoomButton.Text = AppResources.Button_Enter;
            }
        }
    }
}
