/*
 * Builds a chat panel in code with a title bar and close icon, a list of ChatViewModel items, and
 * an entry with a send button; typed lines become ChatRecord objects passed to
 * RoomClient.SendChat. The list is bound to an ObservableCollection, and SetModel can swap that
 * collection later. Scrolling to the newest line after a model swap goes through a one-shot timer,
 * because the list cannot scroll before it holds its items. Every top-level view is added through
 * addView into a RelativeLayout that covers the whole panel. The send button is enabled and
 * recolored from the entry text on each keystroke.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using Base;

using Vclient;
using Resx = MiroBex.Resx;

namespace MiroBex
{
    class ChatView : ContentView
    {
        /// <summary>
        /// Shows the bound ChatViewModel collection; ScrollToEnd casts its ItemsSource back to that
        /// collection type.
        /// </summary>
        private ListView chatHistory;
        private Entry inputEntry;
        private RoomClient roomClient;
        /// <summary>
        /// Set with m_scrollTimer in DelayScrollToEnd and cleared on the main thread in OnTimer;
        /// together they stop a second timer from starting while one is pending.
        /// </summary>
        private bool m_waitingToScrollToEnd;
        private Timer m_scrollTimer;
        private Label m_labelTitle;
        private Button m_btnSend;
        private Image m_btnClose;
        public event EventHandler Closed;
        /// <summary>
        /// Lines longer than this many characters (for example 5001) are refused in OnSendChat with
        /// an alert instead of being sent.
        /// </summary>
        private static int MAX_CHAT_LINE_LENGTH = 5000;

        public ChatView(ObservableCollection<ChatViewModel> model, RoomClient aRoomClient)
        {
            roomClient = aRoomClient;

            BackgroundColor = Color.White;

            m_labelTitle = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = Resx.AppResources.Label_Chat
            };

            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            // Tapping the close icon hides the panel first and then raises Closed, so handlers
            // already see IsVisible as false.
            tapGesture.Tapped += (s, e) =>
            {
                IsVisible = false;
                Closed?.Invoke(this, new EventArgs());
            };

            m_btnClose = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 24,
                HeightRequest = 24,
                Source = "closeBlack.png",
                GestureRecognizers = { tapGesture }
            };

            StackLayout titleLayout = new StackLayout
            {
                BackgroundColor = UiUtils.lightBlue,
                Orientation = StackOrientation.Horizontal,
                Padding = 4,
                Spacing = 6,
                Children = {
                    m_labelTitle,
                    m_btnClose
                }
            };

            // RecycleElement reuses ChatCell instances as rows scroll; HasUnevenRows lets each
            // chat line size to its own text.
            chatHistory = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemsSource = model,
                BackgroundColor = Color.White,
                ItemTemplate = new DataTemplate(typeof(ChatCell)),
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                StyleId = "hf_scroll_vertical"
            };
            chatHistory.SeparatorVisibility = SeparatorVisibility.None;
            // Clearing the selection on each tap keeps rows from staying highlighted.
            chatHistory.ItemTapped += ChatHistory_ItemTapped;

            var chatBarFontSize = DeviceUtils.OnPlatform(
                Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                );

            inputEntry = new Entry
            {
                Placeholder = Resx.AppResources.Label_TypeMessageHere,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = chatBarFontSize,
                StyleId = "hf_text_dictation|" + Resx.AppResources.Voice_EnterChatMessage
            };
            // Pressing the keyboard's Send key (Completed) and clicking m_btnSend both run the
            // same OnSendChat.
            inputEntry.Completed += OnSendChat;
            inputEntry.TextChanged += OnTextChanged;
            inputEntry.ReturnType = ReturnType.Send;

            m_btnSend = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UiUtils.imageBtnWidth,
                HeightRequest = UiUtils.imageBtnHeight,
                BackgroundColor = UiUtils.draroroGreen,
                CornerRadius = UiUtils.roundBtnRadius,
                ImageSource = "send_white_24.png",
                StyleId = Resx.AppResources.Voice_SendChat
            };

            m_btnSend.Clicked += OnSendChat;

            StackLayout chatBarLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 4,
                Children = { inputEntry, m_btnSend }
            };

            Frame chatBarFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                BorderColor = UiUtils.lightBlue,
                HasShadow = false,
                Padding = new Thickness(6, 4),
                Margin = 2,
                Content = chatBarLayout
            };

            StackLayout chatViewLayout = new StackLayout
            {
                Padding = 4,
                Orientation = StackOrientation.Vertical, // allows 1 on top of the next
                // below is needed for proper layout, without it chat view dialog gets crazy sizes
                // that are bigger than the main page!
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    titleLayout,
                    chatHistory,
                    chatBarFrame
                }
            };
            // The RelativeLayout is the single Content, and addView casts Content back to it, so
            // this assignment must come before any addView call.
            Content = new RelativeLayout();
            ScrollView sv = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = chatViewLayout
            };

            // The ScrollView and the inner stack both request the RelativeLayout's current height,
            // so they follow the size the panel is given.
            sv.SetBinding(HeightRequestProperty, new Binding("Height", source: Content));
            chatViewLayout.SetBinding(HeightRequestProperty, new Binding("Height", source: Content));

            addView(sv);

            // Below are invisible buttons that can be used by voice commands
            if (App.IsRunningOnHMT(App.s_userRecord))
            {
                var invButtonToggleChat = new Button
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = Resx.VoiceCommands.VC_ToggleChat
                };
                invButtonToggleChat.Clicked += (s, e) =>
                {
                    // Publishes "ChatClicked" with the button as a View sender; only
                    // MessagingCenter subscribers registered for that message and sender type
                    // receive it.
                    MessagingCenter.Send((View)invButtonToggleChat, "ChatClicked");
                };

                var invButtonToggleTranslate = new Button
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = Resx.VoiceCommands.VC_ToggleTranslate
                };
                invButtonToggleTranslate.Clicked += (s, e) =>
                {
                    MessagingCenter.Send((View)invButtonToggleTranslate, "TranslateClicked");
                };

                addView(invButtonToggleChat);
                addView(invButtonToggleTranslate);
            }
            // Called with null arguments only to set the first state: the entry starts empty, so
            // the send button begins disabled and gray.
            OnTextChanged(null, null);
        }

        /// <summary>
        /// Pins each child at the origin with width and height tied to the parent, so children
        /// overlap, later ones on top; a null view is skipped.
        /// </summary>
        private void addView(View v)
        {
            if (v != null)
            {
                ((RelativeLayout)Content).Children.Add(v,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; })
                );
            }
        }

        private void ChatHistory_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            chatHistory.SelectedItem = null;
        }

        /// <summary>
        /// Starts a timer that first fires after 500 ms; repeated calls while one is pending do
        /// nothing.
        /// </summary>
        public void DelayScrollToEnd()
        {
            if (!m_waitingToScrollToEnd && m_scrollTimer == null)
            {
                m_waitingToScrollToEnd = true;
                TimerCallback cb = new TimerCallback(OnTimer);
                m_scrollTimer = new Timer(cb, this, 500, 500);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the scroll and the state reset are posted to the main
        /// thread; the timer is disposed there and set to null so the next DelayScrollToEnd can
        /// start a new one.
        /// </summary>
        private static void OnTimer(object state)
        {
            ChatView chatView = (ChatView)state;
            Device.BeginInvokeOnMainThread(() =>
            {
                chatView.ScrollToEnd();
                chatView.m_waitingToScrollToEnd = false;

                if (chatView.m_scrollTimer != null)
                {
                    chatView.m_scrollTimer.Dispose();
                    chatView.m_scrollTimer = null;
                }
            });
        }

        /// <summary>
        /// Scrolls so the last item sits at the bottom of the list, without animation. A null or
        /// empty collection does nothing, and any exception is logged and not rethrown.
        /// </summary>
        private void ScrollToEnd()
        {
            try
            {
                ObservableCollection<ChatViewModel> model = (ObservableCollection<ChatViewModel>)chatHistory.ItemsSource;
                if (model != null && model.Count > 0)
                {
                    // have list view scroll to last chat and position item it at bottom of view
                    ChatViewModel lastChat = model.LastOrDefault();
                    chatHistory.ScrollTo(lastChat, ScrollToPosition.End, false);
                }
            }
            catch (Exception ex)
            {
                Logger.DLog("{0}: {1}", ex.GetType().Name, ex.Message);
            }
        }

        public void SetModel(ObservableCollection<ChatViewModel> model)
        {
            // Replacing ItemsSource makes the list show the new collection; the scroll is deferred
            // by DelayScrollToEnd.
            chatHistory.ItemsSource = model;

            // scrolling doesn't work before the model has been put into list view
            // so we need to wait a little bit
            DelayScrollToEnd();
        }

        /// <summary>
        /// Whitespace-only text is ignored; overlong text shows an alert and keeps the entry as
        /// typed.
        /// </summary>
        async void OnSendChat(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(inputEntry.Text))
            {
                return;
            }

            string chatLine = inputEntry.Text;

            // we have a limit on the chat message size that can't exceed a certain amount of chars
            if (chatLine.Length > MAX_CHAT_LINE_LENGTH)
            {
                string message = string.Format(Resx.AppResources.Label_ChatMessageTooLong, MAX_CHAT_LINE_LENGTH);
                await App.Current.MainPage.DisplayAlert(Resx.AppResources.Title_ChatMessageTooLong, message, Resx.AppResources.Button_OK);
                return;
            }

            try
            {
                long iTimeUtc = 0;
                // ToFileTime converts the local time to UTC and gives it as 100-nanosecond ticks
                // counted from 1601.
                iTimeUtc = DateTime.Now.ToFileTime();

                var chat = new ChatRecord(
                    roomClient.userRecord.displayName,
                    chatLine, inputEntry.FontFamily,
                    roomClient.userRecord.userId,
                    roomClient.userRecord.lang,
                    iTimeUtc,
                    ChatRecord.CHAT_TYPE.FREE_TEXT);

                roomClient.SendChat(chat);
                // Clearing the text raises TextChanged, which disables and grays the send button
                // again; errors in any of these steps are logged.
                inputEntry.Text = string.Empty;
                inputEntry.Unfocus();
                ScrollToEnd();
            }
            catch (Exception ex)
            {
                Logger.DLog("{0}: {1}", ex.GetType().Name, ex.Message);
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // For example, "   " leaves the button disabled and gray, while "hi" enables it in
            // green.
            bool enableSend = !string.IsNullOrWhiteSpace(inputEntry.Text);
            m_btnSend.IsEnabled = enableSend;
            m_btnSend.BackgroundColor = (enableSend ? UiUtils.draroroGreen : Color.Gray);
        }

    }
}
