/*
 * Builds, entirely in code, a card showing one contact's profile: a picture or initials, the
 * display name, presence, email, phone, company, country and group. It raises events that ask the
 * host to chat with, delete or move that contact. The constructor keeps the value and title labels
 * in fields. UpdateProfileDetails can then look the contact up again by m_buddyId through the
 * app's manager client and rewrite those labels in place, and Reload can reapply the localized
 * titles and presence text. Close hides the card and raises Closed.
 */
using System;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Base;
using Vclient;
using MiroBex.Resx;

namespace MiroBex
{
    public class ContactProfileDialog : ContentView
    {
        /// <summary>
        /// Carries only the numeric contact id, so handlers receive no Buddy object and must
        /// resolve the contact themselves.
        /// </summary>
        public class ContactEventArgs : EventArgs
        {
            public ulong ContactId;
            public ContactEventArgs() { }
        }

        /// <summary>
        /// Kept apart from m_buddy because UpdateProfileDetails clears m_buddy and then finds the
        /// contact again by this id; this class sets it only in the constructor.
        /// </summary>
        public ulong m_buddyId = 0;
        /// <summary>
        /// Becomes null when a refresh cannot find the contact, and SetPresenceDetails and
        /// UpdateProfilePic then return without touching the controls.
        /// </summary>
        Buddy m_buddy = null;

        public event EventHandler Closed;
        public event EventHandler<ContactEventArgs> ChatContact;
        public event EventHandler<ContactEventArgs> DeleteContact;
        public event EventHandler<ContactEventArgs> MoveToContactGroup;

        /// <summary>
        /// These controls are held in fields so the refresh methods can change their content
        /// without rebuilding the layout.
        /// </summary>
        Image m_profileImage;
        Frame m_contactPicFrame;
        Label m_buddyName;

        Label m_email;
        Label m_phone;
        Label m_company;
        Label m_country;
        Label m_presenceMessage;
        Image m_statusIcon;
        Label m_groupName;

        /// <summary>
        /// The title labels are assigned during construction, partly through ref parameters, and
        /// Reload writes to all six without null checks.
        /// </summary>
        Label m_labelTitleStatus;
        Label m_labelTitleEmail;
        Label m_labelTitlePhone;
        Label m_labelTitleCompany;
        Label m_labelTitleCountryRegion;
        Label m_labelTitleGroup;

        /// <summary>
        /// aBuddy must not be null, because buddyId is read at once; its name strings and contact
        /// fields must be non-null too, because their Length is read. The default empty groupName
        /// shows the placeholder in the group row.
        /// </summary>
        public ContactProfileDialog(Buddy aBuddy, string groupName = "")
        {
            m_buddy = aBuddy;
            m_buddyId = aBuddy.buddyId;

            var closeGesture = new TapGestureRecognizer();
            closeGesture.Tapped += (s, e) => { Close(); };

            var closeBtn = UiUtils.CreateCloseBtnImage();
            closeBtn.GestureRecognizers.Add(closeGesture);

            closeBtn.Margin = new Thickness(4);

            m_profileImage = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.Fill
            };

            // A 48 by 48 frame with a large corner radius forms the round badge that holds either
            // the picture or the initials label.
            m_contactPicFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = UiUtils.draroroDarkBlue,
                HasShadow = false,
                WidthRequest = 48,
                HeightRequest = 48,
                CornerRadius = 44,
            };

            // imageSize, not the length of imageBuf, decides whether a picture is shown.
            if (aBuddy.imageSize > 0)
            {
                // The factory builds a new MemoryStream over imageBuf each time it is invoked, so
                // the source can be read more than once; Scale 2.0 draws the image at twice its
                // laid-out size.
                m_profileImage.Source = ImageSource.FromStream(() => new MemoryStream(aBuddy.imageBuf));
                m_profileImage.Scale = 2.0;
                m_contactPicFrame.Content = m_profileImage;
            }
            else
            {
                m_contactPicFrame.BackgroundColor = UiUtils.draroroDarkBlue;

                // The initials are the first character of the first name followed by the first
                // character of the last name, so "Ann Lee" shows "AL"; an empty name adds none.
                m_contactPicFrame.Content = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.White,
                    Text = string.Format("{0}{1}", aBuddy.firstName.Substring(0, Math.Min(1, aBuddy.firstName.Length)), aBuddy.lastName.Substring(0, Math.Min(1, aBuddy.lastName.Length)))
                };
            }


            m_buddyName = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = aBuddy.displayName
            };

            var headerLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { m_contactPicFrame, m_buddyName }
            };

            // Must come after m_buddy is assigned, since the status row reads statusIconString and
            // presenceString from it.
            var statusLayout = CreateStatusLayout();

            // Each value and title field is still null here, so these calls create new labels and
            // store them in the fields through ref.
            StackLayout layoutEmail = CreateNameValueLayout(AppResources.Label_Email, aBuddy.email, ref m_email, ref m_labelTitleEmail);
            StackLayout layoutPhone = CreateNameValueLayout(AppResources.Label_Phone, aBuddy.phone, ref m_phone, ref m_labelTitlePhone);
            StackLayout layoutCompany = CreateNameValueLayout(AppResources.Label_Company, aBuddy.company, ref m_company, ref m_labelTitleCompany);
            StackLayout layoutCountry = CreateNameValueLayout(AppResources.Label_CountryRegion, aBuddy.country, ref m_country, ref m_labelTitleCountryRegion);

            // The group name comes only from the argument; this constructor does no group lookup.
            StackLayout layoutGroup = CreateNameValueLayout(AppResources.Label_ContactGroup, groupName, ref m_groupName, ref m_labelTitleGroup);

            var moveBtn = UiUtils.CreateRoundButton();
            moveBtn.HorizontalOptions = LayoutOptions.End;
            moveBtn.VerticalOptions = LayoutOptions.Center;
            moveBtn.ImageSource = "more_horiz_white_24.png";
            moveBtn.BackgroundColor = UiUtils.draroroGreen;
            // The lambda reads m_buddyId when the button is clicked, so the event carries the id
            // current at that moment.
            moveBtn.Clicked += (s, e) => { MoveToContactGroup?.Invoke(this, new ContactEventArgs() { ContactId = m_buddyId }); };

            // Places the move button to the right of the group row inside one horizontal row.
            var layoutGroup2 = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 10, 0),
                Spacing = 6,
                Children = { layoutGroup, moveBtn }
            };


            var deleteBtn = UiUtils.CreateRoundButton();
            deleteBtn.ImageSource = "delete_white_24.png";
            deleteBtn.HorizontalOptions = LayoutOptions.Center;
            deleteBtn.VerticalOptions = LayoutOptions.End;
            deleteBtn.Margin = new Thickness(10.0);
            deleteBtn.BackgroundColor = Color.Red;
            // Deleting only raises the event; this view removes nothing itself and stays open.
            deleteBtn.Clicked += (s, e) => { DeleteContact?.Invoke(this, new ContactEventArgs() { ContactId = m_buddyId }); };

            var profileLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 4,
                Padding = new Thickness(0, 10),
                Children = {
                    headerLayout,
                        new BoxView() { BackgroundColor = Color.Transparent, HeightRequest = 10 },
                        UiUtils.CreateHorizontalRule(),
                        statusLayout,
                        UiUtils.CreateHorizontalRule(),
                        layoutEmail,
                        UiUtils.CreateHorizontalRule(),
                        layoutPhone,
                        UiUtils.CreateHorizontalRule(),
                        layoutCompany,
                        UiUtils.CreateHorizontalRule(),
                        layoutCountry,
                        UiUtils.CreateHorizontalRule(),
                        layoutGroup2,
                        UiUtils.CreateHorizontalRule()
                }
            };

            // Only the profile rows scroll; the close image above and the delete button below sit
            // outside the ScrollView in mainLayout and stay in place.
            var scrollView = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Content = profileLayout
            };

            var mainLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 4,
                Padding = new Thickness(0, 0, 0, 10),
                Children = { closeBtn, scrollView, deleteBtn }
            };

            // The 10-unit margin leaves a band around the card where currentLayout's background
            // colour shows through.
            var layoutFrame = new Frame
            {
                BackgroundColor = Color.White,
                BorderColor = Color.Silver,
                HasShadow = false,
                CornerRadius = 4,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 10.0,
                Padding = 0,
                Content = mainLayout
            };

            var currentLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = UiUtils.Black50transparency
            };

            // The card is pinned at the origin and sized to the parent's full width and height, so
            // it covers the whole area the dialog is given.
            currentLayout.Children.Add(layoutFrame, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));
            this.Content = currentLayout;
        }

        /// <summary>
        /// Hides the view and notifies listeners; it does not detach the view or reset its state,
        /// so setting IsVisible back to true shows the same contact again.
        /// </summary>
        public void Close()
        {
            IsVisible = false;
            Closed?.Invoke(this, new EventArgs());
        }

        StackLayout CreateNameValueLayout(string name, string value, ref Label valueLabel, ref Label titleLabel)
        {
            if (valueLabel == null)
            {
                valueLabel = new Label();
            }

            valueLabel.TextColor = (value.Length > 0) ? Color.Black : Color.Gray;
            valueLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            valueLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            valueLabel.Margin = 0;
            valueLabel.Padding = new Thickness(2);
            valueLabel.Text = (value.Length > 0) ? value : "none";

            if (titleLabel == null)
            {
                titleLabel = new Label
                {
                    TextColor = UiUtils.draroroDarkBlue,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = 0,
                    Padding = new Thickness(2),
                };
            }
            // The title text is set even when an existing title label is reused, so a second call
            // relabels it.
            titleLabel.Text = name;

            var nameValueLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0),
                Spacing = 0,
                Children = { titleLabel, valueLabel }
            };

            return nameValueLayout;
        }

        /// <summary>
        /// Builds the status row (icon, presence text, chat button) and stores the icon, the
        /// message and the status title in fields for later refreshes.
        /// </summary>
        StackLayout CreateStatusLayout()
        {
            m_statusIcon = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill,
                Source = m_buddy.statusIconString
            };


            m_presenceMessage = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = 0,
                Padding = new Thickness(2),
                Text = m_buddy.presenceString
            };

            var chatBtn = UiUtils.CreateRoundButton();
            chatBtn.HorizontalOptions = LayoutOptions.End;
            chatBtn.VerticalOptions = LayoutOptions.Center;
            chatBtn.ImageSource = "chat_bubble_outline_white_24.png";
            chatBtn.BackgroundColor = UiUtils.draroroGreen;
            chatBtn.Clicked += (s, e) => { ChatContact?.Invoke(this, new ContactEventArgs() { ContactId = m_buddyId }); };

            m_labelTitleStatus = new Label
            {
                TextColor = UiUtils.draroroDarkBlue,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = 0,
                Padding = new Thickness(2),
                Text = AppResources.Label_OnlineStatus
            };

            var statusLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 0),
                Spacing = 0,
                Children = {
                    m_labelTitleStatus,
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        Children = { m_statusIcon, m_presenceMessage, chatBtn }
                    }
                }
            };

            // Runs last, once m_statusIcon and m_presenceMessage exist; otherwise its null checks
            // would skip them and an empty presenceString would stay blank instead of getting the
            // state-based text.
            SetPresenceDetails();
            return statusLayout;
        }

        /// <summary>
        /// Does nothing if the label was never created. For example, an empty phone becomes gray
        /// italic Label_None, and a non-empty one becomes black regular text.
        /// </summary>
        private void SetValue(ref Label valueLabel, string value)
        {
            if (valueLabel != null)
            {
                valueLabel.TextColor = (value.Length > 0) ? Color.Black : Color.Gray;
                valueLabel.Text = (value.Length > 0) ? value : AppResources.Label_None;
                valueLabel.FontAttributes = (value.Length > 0) ? FontAttributes.None : FontAttributes.Italic;
            }
        }


        /// <summary>
        /// Each control is null-checked because this also runs from Reload and
        /// UpdateProfileDetails; once the contact is no longer found, nothing is changed. A custom
        /// presenceString always takes priority. The state-based text is used only when it is empty.
        /// </summary>
        private void SetPresenceDetails()
        {
            if (m_buddy == null)
            {
                return;
            }

            if (m_statusIcon != null)
            {
                m_statusIcon.Source = m_buddy.statusIconString;
            }

            if (m_presenceMessage != null)
            { 
                string presence = m_buddy.presenceString;
                // Example: an empty presenceString, a state other than ofline and userMode busy
                // give Label_Away; a user mode not listed in the switch leaves the text empty.
                if (presence.Length == 0)
                {
                    // The offline presence state takes priority over whatever user mode is set.
                    if (m_buddy.presenceState == Util.PresenceState.ofline)
                    {
                        presence = AppResources.Label_Offline;
                    }
                    else
                    {
                        switch (m_buddy.userMode)
                        {
                            case Util.UserMode.available:       presence = AppResources.Label_Available;     break;
                            case Util.UserMode.busy:            presence = AppResources.Label_Away;          break;
                            case Util.UserMode.doNotDisturb:    presence = AppResources.Label_DoNotDisturb;   break;
                            case Util.UserMode.appearOffline:   presence = AppResources.Label_Offline;        break;
                        }
                    }
                }

                m_presenceMessage.Text = presence;
            }
        }

        /// <summary>
        /// Clears the frame content and image source first, so the old picture is dropped before
        /// the new content is chosen with the same rules as the constructor; it relies on both
        /// controls having been created by the constructor.
        /// </summary>
        private void UpdateProfilePic()
        {
            if (m_buddy == null)
            {
                return;
            }

            m_contactPicFrame.Content = null;
            m_profileImage.Source = null;

            if (m_buddy.imageSize > 0)
            {
                // The lambda reads the m_buddy field when the stream is requested, not when the
                // source is created.
                m_profileImage.Source = ImageSource.FromStream(() => new MemoryStream(m_buddy.imageBuf));
                m_profileImage.Scale = 2.0;
                m_contactPicFrame.Content = m_profileImage;
            }
            else
            {
                m_contactPicFrame.BackgroundColor = UiUtils.draroroDarkBlue;

                m_contactPicFrame.Content = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.White,
                    Text = string.Format("{0}{1}", m_buddy.firstName.Substring(0, Math.Min(1, m_buddy.firstName.Length)), m_buddy.lastName.Substring(0, Math.Min(1, m_buddy.lastName.Length)))
                };
            }
        }

        /// <summary>
        /// Refreshes every shown value from the client's buddy record by id. m_buddy is cleared
        /// first, so a failed lookup leaves it null; Reload's presence update then does nothing and
        /// the labels keep their last values. A failed lookup is logged, and the method returns.
        /// </summary>
        public void UpdateProfileDetails()
        {
            m_buddy = null;
            string groupName = "";

            ManagerClient client = ((App)Application.Current).GetManagerClient();

            if (client != null)
            {
                m_buddy = client.buddyRecord.FindBuddy(m_buddyId);
                if (m_buddy == null)
                {
                    Logger.DLog("UpdateProfileDetails failed for id[{0}] ", m_buddyId);
                    return;
                }

                // If the contact's groupId matches no group, groupName stays empty and the group
                // row shows the placeholder.
                var group = client.buddyRecord.FindBuddyGroup(m_buddy.groupId);
                if (group != null)
                {
                    groupName = group.groupName;
                }
            }


            // When no client is available, m_buddy stays null and the labels are left as they are.
            if (m_buddy == null)
            {
                return;
            }

            if (m_buddyName != null)
            {
                m_buddyName.Text = m_buddy.displayName;
            }

            // The order goes picture, then presence, then the value rows; each step reads the
            // freshly found m_buddy.
            UpdateProfilePic();

            SetPresenceDetails();

            SetValue(ref m_email, m_buddy.email);
            SetValue(ref m_phone, m_buddy.phone);
            SetValue(ref m_company, m_buddy.company);
            SetValue(ref m_country, m_buddy.country);
            SetValue(ref m_groupName, groupName);
        }

        /// <summary>
        /// Reapplies the localized title texts and reruns the presence logic so state-based
        /// presence text uses the current resources; the value rows are not touched, so their
        /// placeholder text is not refreshed here.
        /// </summary>
        public void Reload() 
        {
            m_labelTitleStatus.Text = AppResources.Label_OnlineStatus;
            m_labelTitleEmail.Text = AppResources.Label_Email;
            m_labelTitlePhone.Text = AppResources.Label_Phone;
            m_labelTitleCompany.Text = AppResources.Label_Company;
            m_labelTitleCountryRegion.Text = AppResources.Label_CountryRegion;
            m_labelTitleGroup.Text = AppResources.Label_ContactGroup;

            SetPresenceDetails();
        }
    }
}
