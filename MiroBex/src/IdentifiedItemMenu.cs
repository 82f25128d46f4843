/*
 * A popup panel that lists the menu entries for an identified item, turning each entry into a gray
 * separator, plain text or a blue underlined tappable label. A tap is resolved back to its entry
 * by the label's text. Depending on the entry's type, it raises a public event for the host (show
 * content, move to a room, send a click to the server), opens a browser, or switches the panel to
 * a contact sub-view. The main list and the contact sub-view share one header row. The back and
 * close buttons swap visibility, so only one view and one of the two buttons show at a time.
 * Closing only hides the panel and raises OnClosed.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Essentials;

using Base;
using Vclient;

namespace MiroBex
{
    public class IdentifiedItemMenu : ContentView
    {
        #region Public Events
        /// <summary>
        /// Raised by OnCloseButtonClicked, which also runs after a room move and after a server
        /// click, not only on the close button.
        /// </summary>
        public event EventHandler OnClosed;
        public event EventHandler<DisplayContentItemEventArgs> OnDisplayContentItem;
        public event EventHandler<MoveToRoomEventArgs> OnMoveToRoom;
        public event EventHandler<SendClickEventArgs> OnSendClickEventToServer;
        public event EventHandler<GoToSupportRoomEventArgs> OnGoToSupportRoom;
        #endregion

        /// <summary>
        /// ItemId comes from parsing the entry's "ItemId" parameter string.
        /// </summary>
        public class DisplayContentItemEventArgs : EventArgs 
        {
            public Guid ItemId;
        }

        public class MoveToRoomEventArgs : EventArgs
        {
            /// <summary>
            /// The tap handler raises this only for a nonzero room id.
            /// </summary>
            public ulong RoomId;
        }

        /// <summary>
        /// In this file Parameters is always String.Empty, since the single raise site passes that.
        /// </summary>
        public class SendClickEventArgs : EventArgs
        {
            public UInt32 MenuId;
            public IdentifiedItemMenuItem.MenuType MenuType;
            public string Parameters;
        }

        public class GoToSupportRoomEventArgs : EventArgs
        {
            public ContactPersonDetails ContactDetails;
        }

        /// <summary>
        /// One instance is created per menu and overwritten each time a contact entry is tapped.
        /// The same object is handed out in GoToSupportRoomEventArgs, so a later contact tap
        /// changes what an earlier receiver's reference shows.
        /// </summary>
        public class ContactPersonDetails
        {
            public string ContactName;
            public bool CanPhone;
            public string PhoneNumber;
            public bool CanSms;
            public string SmsNumber;
            public string SmsText;
            public bool CanEmail;
            public string EmailAddress;
            public string EmailSubject;
            public string EmailBody;
            public string SupportRoomName;
            public string SupportRoomKey;
        }

        #region Private instance variables
        Label m_title;
        Button m_closeButton;
        Button m_backButton;
        StackLayout m_menuList;
        /// <summary>
        /// Kept by reference. Taps look entries up in it by DisplayName, but the labels are built
        /// from it only once, in the constructor.
        /// </summary>
        List<IdentifiedItemMenuItem> m_menuItems;
        /// <summary>
        /// Kept because m_title is overwritten with the contact name; the back button restores it.
        /// </summary>
        string m_mainMenuTitle;
        ScrollView m_mainMenuView;

        StackLayout m_contactPersonMenuView;
        ContactPersonDetails m_contactPersonDetails;
        /// <summary>
        /// Both contact labels share one tap recognizer, so these references are what tell a phone
        /// tap from a support-room tap.
        /// </summary>
        Label m_phoneContactLabel;
        Label m_meetSupportLabel;
        #endregion

        #region Constructor
        public IdentifiedItemMenu(string menuTitle, List<IdentifiedItemMenuItem> menuItems)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;

            // menuItems must not be null, because PopulateMenuList reads its Count.
            m_menuItems = menuItems;
            m_mainMenuTitle = menuTitle;
            m_contactPersonDetails = new ContactPersonDetails();

            m_title = new Label {
                HorizontalOptions = LayoutOptions.FillAndExpand
                , VerticalOptions = LayoutOptions.Center
                , HorizontalTextAlignment = TextAlignment.Start
                , VerticalTextAlignment = TextAlignment.Center
                , FontAttributes = FontAttributes.Bold
                , FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
                , TextColor = Color.Black
                , Margin = new Thickness(4.0, 0.0, 0.0, 0.0)
                , Text = menuTitle
            };

            // Close starts visible and back starts hidden; opening a contact entry and pressing
            // back swap them.
            m_closeButton = new Button { ImageSource = "closeBlack.png", WidthRequest = 48.0, HeightRequest = 48.0, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.End };
            m_closeButton.Clicked += this.OnCloseButtonClicked;

            m_backButton = new Button { ImageSource = "backBlack.png", WidthRequest = 48.0, HeightRequest = 48.0, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Start, IsVisible = false };
            m_backButton.Clicked += this.OnBackButtonClicked;

            m_menuList = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = 4.0,
            };

            m_mainMenuView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = m_menuList       
            };

            // Hidden until a contact entry is tapped. It sits under the main scroll view in the
            // same column, and toggling visibility decides which of the two is shown.
            m_contactPersonMenuView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = 4.0,
                IsVisible = false
            };


            Content = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand
                , VerticalOptions = LayoutOptions.FillAndExpand
                , Orientation = StackOrientation.Vertical
                , BackgroundColor = Color.White
                , Margin = 10.0
                , Padding = 4.0
                , Children = { 
                    #region menuView children (title and close button)
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { m_backButton, m_title, m_closeButton }
                    },
                    #endregion
                    m_mainMenuView,
                    m_contactPersonMenuView
                }
            };

            // Must run after m_menuList is created above.
            PopulateMenuList();
        }
        #endregion

        #region Populate menu methods

        /// <summary>
        /// Clears first, so a repeated call does not duplicate rows; an empty item list leaves the
        /// list blank. All tappable labels share one recognizer, and its handler receives the
        /// tapped label as sender.
        /// </summary>
        private void PopulateMenuList()
        {
            m_menuList.Children.Clear();
            if (m_menuItems.Count > 0)
            {
                TapGestureRecognizer tap_recognizer = new TapGestureRecognizer();
                tap_recognizer.Tapped += (s, e) =>
                {
                    OnMenuItemTapped(s, e);
                };

                foreach (IdentifiedItemMenuItem item in m_menuItems)
                {
                    Logger.DLog("IdentifiedItemMenu.PopulateMenuList: menu item name = {0}, type = {1} ", item.DisplayName, item.Type);
                    // A separator becomes a 2-unit gray bar with no text and no tap handling.
                    if (item.Type == IdentifiedItemMenuItem.MenuType.SEPARATOR)
                    {
                        m_menuList.Children.Add(new BoxView
                        {
                            HeightRequest = 2.0,
                            BackgroundColor = Color.Gray
                        });
                    }
                    else
                    {
                        // Non-clickable menu text, just a line of text for a given menu item
                        Label menuText = new Label
                        {
                            TextColor = Color.Black,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                            Margin = new Thickness(10.0, 4.0, 4.0, 4.0),
                            Text = item.DisplayName
                        };
                        // Every type other than SEPARATOR and LABEL_MENU becomes tappable. A
                        // tappable type with no case in OnMenuItemTapped does nothing when tapped.
                        if (item.Type != IdentifiedItemMenuItem.MenuType.LABEL_MENU)
                        {
                            // Change text color, style and add the item itself to list of gesture recognizers 
                            // to identify which text this is
                            menuText.TextColor = Color.Blue;
                            menuText.TextDecorations = TextDecorations.Underline;
                            menuText.GestureRecognizers.Add(tap_recognizer);
                        }
                        m_menuList.Children.Add(menuText);
                    }
                }
            }
        }
        #endregion

        #region UI event handlers

        /// <summary>
        /// Finds the entry by comparing the label text with DisplayName; List.Find returns the
        /// first match, so entries with equal names all act as the first one. The method is async
        /// void only because the browser case awaits.
        /// </summary>
        private async void OnMenuItemTapped(object s, EventArgs e)
        {
            string name = ((Label)s).Text;
            Logger.DLog("IdentifiedItemMenu.Tapped: name = {0}", name);

            IdentifiedItemMenuItem item = m_menuItems.Find(x => x.DisplayName == name);
            if (item.DisplayName == name)
            {
                Logger.DLog("IdentifiedItemMenu.Tapped: type = {0}", item.Type);
                Dictionary<string, object> parameters = item.Parameters;
                switch (item.Type)
                {
                    case IdentifiedItemMenuItem.MenuType.CONTENT_LIST_ITEM:
                        // Content entries without parameters or without an "ItemId" value are
                        // ignored.
                        if (parameters != null)
                        {
                            // Call display content
                            string content_item_id = Util.GetString("ItemId", parameters);
                            Logger.DLog("IdentifiedItemMenu.Tapped: display content itemId = {0}", content_item_id);
                            if (content_item_id != null)
                            {
                                // The string must be in a Guid format, or the Guid constructor
                                // throws.
                                Guid item_id = new Guid(content_item_id);
                                OnDisplayContentItem?.Invoke(this, new DisplayContentItemEventArgs { ItemId = item_id });
                            }
                        }
                        break;
                    case IdentifiedItemMenuItem.MenuType.MOVE_TO_ROOM_MENU:
                        if (parameters != null)
                        {
                            // Call move to room
                            UInt64 roomId = Util.GetUint64("RoomId", parameters);
                            Logger.DLog("IdentifiedItemMenu.Tapped: move to roomId = {0}", roomId);
                            // A room id of 0 counts as none: no event is raised and the menu stays
                            // open.
                            if (roomId > 0)
                            {
                                OnMoveToRoom?.Invoke(this, new MoveToRoomEventArgs { RoomId = roomId });
                                // Null arguments are fine here because the close handler does not
                                // read them.
                                OnCloseButtonClicked(null, null);
                            }
                        }
                        break;
                    case IdentifiedItemMenuItem.MenuType.CONTACT_PERSON_MENU:
                        if (parameters != null)
                        {
                            // Order matters: the details must be stored before the contact rows
                            // are built, since PopulateContactPersonMenu and the title both read
                            // them.
                            SetContactPersonDetails(parameters);
                            PopulateContactPersonMenu();
                            m_title.Text = m_contactPersonDetails.ContactName;
                            m_closeButton.IsVisible = false;
                            m_backButton.IsVisible = true;
                            m_mainMenuView.IsVisible = false;
                            m_contactPersonMenuView.IsVisible = true;
                        }
                        break;
                    // Needs no parameters: the server receives the entry's Id and type, and the
                    // menu closes.
                    case IdentifiedItemMenuItem.MenuType.LIST_ITEM_CLICK:
                        // Let server process this
                        OnSendClickEventToServer?.Invoke(this, new SendClickEventArgs { MenuId = item.Id, MenuType = item.Type, Parameters = String.Empty });
                        OnCloseButtonClicked(null, null);
                        break;
                    case IdentifiedItemMenuItem.MenuType.BROWSER_LINK:
                        if (parameters != null)
                        {
                            string url = Util.GetString("Url", parameters);
                            Logger.DLog("IdentifiedItemMenu.Tapped: launch browser url = {0}", url);
                            // Only absolute, well-formed URLs are opened; other values are
                            // ignored, and the menu stays open in both cases.
                            if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                            {
                                await Browser.OpenAsync(new Uri(url), BrowserLaunchMode.SystemPreferred);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The panel hides itself rather than being removed, and its sub-view state is left as it
        /// is; the host reacts through OnClosed.
        /// </summary>
        private void OnCloseButtonClicked(object sender, EventArgs e)
        {
            Logger.DLog("IdentifiedItemMenu - close button clicked");
            IsVisible = false;

            OnClosed?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Contact person menu related
        /// <summary>
        /// Reads each field from a fixed parameter key. Note that CanEmail is read from
        /// "EmailFromClient" and CanSms from "CanSMS".
        /// </summary>
        private void SetContactPersonDetails(Dictionary<string, object> parameters)
        {
            m_contactPersonDetails.ContactName = Util.GetString("ContactName", parameters);
            m_contactPersonDetails.CanPhone = Util.GetBool("CanPhone", parameters);
            m_contactPersonDetails.PhoneNumber = Util.GetString("PhoneNumber", parameters);
            m_contactPersonDetails.CanSms = Util.GetBool("CanSMS", parameters);
            m_contactPersonDetails.SmsNumber = Util.GetString("SMSNumber", parameters);
            m_contactPersonDetails.SmsText = Util.GetString("DefaultSMSText", parameters);
            m_contactPersonDetails.CanEmail = Util.GetBool("EmailFromClient", parameters);
            m_contactPersonDetails.EmailAddress = Util.GetString("EmailAddress", parameters);
            m_contactPersonDetails.EmailSubject = Util.GetString("DefaultEmailSubject", parameters);
            m_contactPersonDetails.EmailBody = Util.GetString("DefaultEmailBody", parameters);
            m_contactPersonDetails.SupportRoomName = Util.GetString("SupportRoomName", parameters);
            m_contactPersonDetails.SupportRoomKey = Util.GetString("SupportRoomKey", parameters);
        }

        /// <summary>
        /// Rebuilds up to two rows: a phone row when CanPhone is set and the number is non-blank,
        /// and a support-room row when both the room name and key are non-blank. With neither, the
        /// sub-view is empty apart from the back button in the header.
        /// </summary>
        private void PopulateContactPersonMenu()
        {
            m_contactPersonMenuView.Children.Clear();
            
            // A new recognizer is made on each rebuild, and both rows share it.
            TapGestureRecognizer tap_recognizer = new TapGestureRecognizer();
            tap_recognizer.Tapped += (sender, ev) =>
            {
                OnContactPersonMenuItemTapped(sender, ev);
            };

            if (m_contactPersonDetails.CanPhone && !String.IsNullOrWhiteSpace(m_contactPersonDetails.PhoneNumber))
            {
                Label label = new Label
                {
                    TextColor = Color.Blue,
                    TextDecorations = TextDecorations.Underline,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    Margin = new Thickness(10.0, 4.0, 4.0, 4.0),
                    Text = String.Format(Resx.AppResources.Label_CallPhoneNumber, m_contactPersonDetails.PhoneNumber),
                    GestureRecognizers = { tap_recognizer }
                };
                m_contactPersonMenuView.Children.Add(label);
                m_phoneContactLabel = label;
            }
            if (!String.IsNullOrWhiteSpace(m_contactPersonDetails.SupportRoomName) && !String.IsNullOrWhiteSpace(m_contactPersonDetails.SupportRoomKey))
            {
                Label label = new Label
                {
                    TextColor = Color.Blue,
                    TextDecorations = TextDecorations.Underline,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    Margin = new Thickness(10.0, 4.0, 4.0, 4.0),
                    Text = String.Format(Resx.AppResources.Label_MeetSupportPersonInRoom, m_contactPersonDetails.SupportRoomName),
                    GestureRecognizers = { tap_recognizer }
                };
                m_contactPersonMenuView.Children.Add(label);
                m_meetSupportLabel = label;
            }
        }

        /// <summary>
        /// Restores the main list and its title. The contact rows stay built until the next contact
        /// tap rebuilds them.
        /// </summary>
        private void OnBackButtonClicked(object sender, EventArgs e)
        {
            Logger.DLog("IdentifiedItemMenu - back button clicked");

            m_title.Text = m_mainMenuTitle;
            m_closeButton.IsVisible = true;
            m_backButton.IsVisible = false;
            m_mainMenuView.IsVisible = true;
            m_contactPersonMenuView.IsVisible = false;
        }

        private void OnContactPersonMenuItemTapped(object sender, EventArgs ev)
        {
            Logger.DLog("OnContactPersonMenuItemTapped: menuText = {0}",((Label)sender).Text);
            // Compares by reference with the labels stored during the last rebuild, so only the
            // current phone or support label matches.
            if ((Label)sender == m_phoneContactLabel)
            {
                // Phone
                if (m_contactPersonDetails.CanPhone && !String.IsNullOrWhiteSpace(m_contactPersonDetails.PhoneNumber))
                {
                    // Opens a tel: URI built from the number; the CanPhone and non-blank check
                    // above repeats the one used when the row was created.
                    Launcher.TryOpenAsync(new Uri(String.Format("tel:{0}", m_contactPersonDetails.PhoneNumber)));
                }
            } 
            else if ((Label)sender == m_meetSupportLabel)
            {
                // Support Person
                OnGoToSupportRoom?.Invoke(this, new GoToSupportRoomEventArgs { ContactDetails = m_contactPersonDetails});
            }
        }
        #endregion
    }
}
