/*
 * Builds in code an overlay panel for renaming an existing group. It uses the same backdrop, card,
 * entry and forward-button layout, with the entry prefilled with the current name. The group id
 * and the contact-group flag come from the constructor and are kept in fields for the submit step.
 * Each edit enables the forward button only when the text has non-whitespace content, and hides
 * the duplicate-name warning. Pressing forward checks the new name against the manager client's
 * groups. If the name is free, it sends a rename request carrying the stored id and closes;
 * otherwise it shows the warning. Closing hides the view and raises Closed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Vclient;

namespace MiroBex
{
    public class RenameGroupDialog : ContentView
    {
        Entry m_entryGroupName;
        string m_oldGroupName;
        /// <summary>
        /// Identifies the group to rename; it is sent together with the new name in the rename
        /// request.
        /// </summary>
        UInt64 m_groupId;
        /// <summary>
        /// When false, pressing forward sends nothing and the dialog stays open.
        /// </summary>
        bool m_isContactGroup;
        Button m_btnNext;
        Label m_alreadyHaveThatGroupMsg;

        // Events
        public event EventHandler Closed; // Fires when the dialog is closed

        public RenameGroupDialog(UInt64 aGroupId, string aOldGroupName, bool aIsContactGroup)
        {
            m_groupId = aGroupId;
            m_oldGroupName = aOldGroupName;
            m_isContactGroup = aIsContactGroup;
            Label textNote = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, Text = Resx.AppResources.Label_RenameGroup };
            Button btnCancel = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 36,
                HeightRequest = 36,
                BackgroundColor = Color.Transparent,
                StyleId = Resx.AppResources.Button_Cancel,
                ImageSource = "closeBlack.png"
            };
            btnCancel.Clicked += (s, e) => { Close(); };
            StackLayout row1 = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 0 };
            row1.Children.Add(textNote);
            row1.Children.Add(btnCancel);

            // Starts disabled and gray, even though the entry is prefilled; see the entry below.
            m_btnNext = new Button()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UiUtils.imageBtnWidth,
                HeightRequest = UiUtils.imageBtnHeight,
                BackgroundColor = Color.Gray,
                CornerRadius = UiUtils.roundBtnRadius,
                ImageSource = "forwardArrowWhite.png",
                StyleId = Resx.AppResources.Button_Next,
                IsEnabled = false
            };
            m_btnNext.Clicked += OnNextClicked;
            // Text is set here, before OnNameTextChanged is attached, so the prefilled old name
            // does not enable the forward button. The user must edit the text first.
            m_entryGroupName = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, ReturnType = ReturnType.Next, PlaceholderColor = Color.LightGray, Placeholder = Resx.AppResources.Label_ContactGroup, Text = aOldGroupName };
            m_entryGroupName.Keyboard = Keyboard.Create(KeyboardFlags.None);
            m_entryGroupName.TextChanged += OnNameTextChanged;
            m_alreadyHaveThatGroupMsg = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Red, FontAttributes = FontAttributes.Italic, Text = Resx.AppResources.Label_AlreadyHaveThatGroup, IsVisible = false };
            // Tablets get wider side padding (20 against 10) and wider spacing (10 against 6) in
            // the entry row.
            int horzMargin = Device.Idiom == TargetIdiom.Tablet ? 20 : 10;
            StackLayout col2 = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 10),
                Spacing = 10,
                Children = {
                    new StackLayout {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(horzMargin, 2),
                        Spacing = Device.Idiom == TargetIdiom.Tablet? 10: 6,
                        Children = {
                            m_entryGroupName,
                            m_btnNext
                        }
                    },
                    m_alreadyHaveThatGroupMsg
                }
            };
            StackLayout card = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Margin = 10,
                Padding = 4,
                Children = {
                    row1,
                    col2
                }
            };

            // Alpha 127 of 255 makes a roughly half-transparent black backdrop behind the card.
            var rl = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 127),
            };
            // The card is pinned at the top-left corner, and its size follows the overlay's width
            // and height on each layout.
            rl.Children.Add(card,
            Constraint.Constant(0),
            Constraint.Constant(0),
            Constraint.RelativeToParent((parent) => {
                return parent.Width;
            }),
            Constraint.RelativeToParent((parent) => {
                return parent.Height;
            }));
            Content = rl;
        }

        /// <summary>
        /// Runs on every edit. Whitespace-only text keeps the button disabled and gray, and any
        /// edit hides a warning left from an earlier rejected name.
        /// </summary>
        void OnNameTextChanged(object sender, TextChangedEventArgs e)
        {
            bool haveName = !String.IsNullOrWhiteSpace(m_entryGroupName.Text);
            m_btnNext.IsEnabled = haveName;
            m_btnNext.BackgroundColor = haveName ? UiUtils.draroroGreen : Color.Gray;
            m_alreadyHaveThatGroupMsg.IsVisible = false;
        }

        /// <summary>
        /// Both a manager client and a contact group are required; otherwise the click only
        /// unfocuses the entry. Any group the lookup returns for the typed name blocks the request.
        /// So if the lookup finds this same group under its unchanged old name, that name is
        /// treated as taken.
        /// </summary>
        void OnNextClicked(object sender, EventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(m_entryGroupName.Text))
            {
                string grpName = m_entryGroupName.Text;
                // Unfocusing first drops the keyboard before the dialog either closes or shows the
                // warning.
                m_entryGroupName.Unfocus();
                //send rename contact group request to manager
                ManagerClient managmm = ((App)Application.Current).GetManagerClient();
                if (managmm != null && m_isContactGroup)
                {
                    bool bNameFound = managmm.buddyRecord.FindBuddyGroupByName(grpName) != null;
                    if (bNameFound == false)
                    {
                        // Sends the stored id with the new name, then closes as soon as that call
                        // returns.
                        managmm.SendRenameBuddyGroup(m_groupId, grpName);
                        Close();
                    }
                    else
                    {
                        m_alreadyHaveThatGroupMsg.IsVisible = true;
                        // Focus goes back to the entry so the user can change the rejected name.
                        m_entryGroupName.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Used by both the close button and a successful rename. The view is hidden before Closed
        /// fires, and it is not removed from its parent here.
        /// </summary>
        void Close()
        {
            IsVisible = false;
            Closed?.Invoke(this, new EventArgs());
        }
    }
}
