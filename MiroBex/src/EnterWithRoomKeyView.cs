/*
 * Shows a single row for entering a room key: a text entry and a round forward button that stays
 * disabled and gray until the entry holds a non-blank key. Typing drives OnRoomKeyTextChanged,
 * which keeps the button's enabled state and color in step with the text. A click trims the key,
 * logs only its length and hands it to the ManagerClient along with the user's stored old logon
 * and room tokens. Reload re-applies the localized placeholder and button StyleId after
 * construction.
 */
using System;
using Xamarin.Forms;
using Vclient;
using Base;

namespace MiroBex
{
    public class EnterWithRoomKeyView : ContentView
    {
        private ManagerClient m_manager;

        private Entry m_entryRoomKey;
        public Button m_btnNext;

        public EnterWithRoomKeyView(ManagerClient aManager)
        {
            m_manager = aManager;

            m_btnNext = new Button()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UiUtils.imageBtnWidth,
                HeightRequest = UiUtils.imageBtnHeight,
                BackgroundColor = Color.Gray,
                CornerRadius = UiUtils.roundBtnRadius,
                ImageSource = "forwardArrowWhite.png",
                StyleId = MiroBex.Resx.AppResources.Button_Enter,
                IsEnabled = false
            };
            // Clicks can only arrive once the text handler has enabled the button, so
            // OnNextClicked may assume a non-blank Text.
            m_btnNext.Clicked += OnNextClicked;

            m_entryRoomKey = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                PlaceholderColor = Color.LightGray,
                Placeholder = MiroBex.Resx.AppResources.Label_Key,
                StyleId = MiroBex.Resx.AppResources.Label_Key,
                MaxLength = 20
            };
            m_entryRoomKey.TextChanged += OnRoomKeyTextChanged;

            // Tablets get more room: 20 horizontal padding and 6 → 10 spacing, against 10 and 6 on
            // other idioms; vertical padding is 2 either way.
            var leftRightMargin = (Device.Idiom == TargetIdiom.Tablet) ? 20 : 10;
            var spacing = (Device.Idiom == TargetIdiom.Tablet) ?  10 : 6;
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(leftRightMargin, 2),
                Spacing = spacing,
                Children = { m_entryRoomKey, m_btnNext },
            };

            Content = stackLayout;
        }

        /// <summary>
        /// Re-reads the resource strings, so the placeholder and button StyleId pick up whatever
        /// values AppResources returns at the moment of the call.
        /// </summary>
        public void Reload()
        {
            m_entryRoomKey.Placeholder = MiroBex.Resx.AppResources.Label_Key;
            m_btnNext.StyleId = MiroBex.Resx.AppResources.Button_Enter;
        }

        void OnRoomKeyTextChanged(object sender, TextChangedEventArgs e)
        {
            // True when the entry holds at least one non-whitespace character, e.g. "  ab " gives
            // true and "   " gives false.
            bool isEmptyText = !String.IsNullOrWhiteSpace(m_entryRoomKey.Text);

            m_btnNext.IsEnabled = isEmptyText;
            m_btnNext.BackgroundColor = (Color)(isEmptyText ? UiUtils.draroroGreen : Color.Gray);
        }

        private void OnNextClicked(object sender, EventArgs e)
        {
            // Trim removes surrounding spaces, so "  ab " is sent as "ab" and logged with length
            // 2; Text is non-null here because the button is enabled only for non-blank text.
            var key = m_entryRoomKey.Text.Trim();
            Logger.DLog("HomePage - room key entered, length = {0}", key.Length);

            m_manager.SendEnterByKey(0, key, m_manager.userRecord.OldLogonToken, m_manager.userRecord.OldRoomToken);
        }
    }
}
