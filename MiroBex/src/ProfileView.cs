/*
 * Shows one contact profile inside a room page, either as a full scrolling card or as a compact
 * thumbnail with the name. A profile arrives as a Guid plus a serialized blob.
 * ProfileData.ParseBlob decodes the blob field by field, and ProfileItem.InitializeData copies the
 * values into labels. m_CID holds the displayed id, with Guid.Empty meaning nothing is shown:
 * AddProfile replaces the current profile, ModifyProfile refills only a matching id, and
 * ClearProfile resets everything. Both close buttons report the current id and content type back
 * to the room page, and they are visible only while the room grants the share-content permission.
 */
using System;
using System.IO;
using Xamarin.Forms;

using Base;

namespace MiroBex
{
    public class ProfileView : ContentView
    {
        /// <summary>
        /// Id of the profile on screen. IsAnyProfilePresent and AddProfile treat Guid.Empty as "no
        /// profile loaded", so only ClearProfile should reset it.
        /// </summary>
        public Guid m_CID; // always start empty

        /// <summary>
        /// Written by OnOpenedByMe and compared by WasOpenedByMe. ClearProfile resets it together
        /// with m_CID, so the marker does not outlive the profile it refers to.
        /// </summary>
        private Guid m_openedByMeCID; // always start empty

        private RoomPage m_roomPage;
        private Vclient.RoomClient m_roomClient;

        /// <summary>
        /// Name label for the thumbnail layout. It is refreshed from m_profileData when thumbnail
        /// mode is switched on, and by SetName.
        /// </summary>
        public Label m_nameThumbnail;

        private ProfileItem m_profileItem;
        private ProfileData m_profileData;

        /// <summary>
        /// Passed back to the room page on close, together with m_CID, so the page can tell which
        /// kind of content view is closing.
        /// </summary>
        private Base.Content.CONTENT_TYPE m_contentType;
        private bool m_isParticipant;

        /// <summary>
        /// Full layout: the close button above the profile card. m_scrollView wraps it and is the
        /// Content whenever thumbnail mode is off.
        /// </summary>
        private StackLayout m_slFullView;
        private ScrollView m_scrollView;

        /// <summary>
        /// Compact layout: a close button over a row with the default profile icon and
        /// m_nameThumbnail.
        /// </summary>
        private StackLayout m_thumbView;
        private Button m_thumbButtonClose;
        private Button m_buttonClose;

        public void SetIsParticipant(bool aIsParticipant)
        {
            m_isParticipant = aIsParticipant;
        }

        public void OnOpenedByMe(Guid itemId)
        {
            m_openedByMeCID = itemId;
        }

        public bool WasOpenedByMe(Guid itemId)
        {
            return m_openedByMeCID == itemId;
        }

        /// <summary>
        /// Write-only switch that swaps Content between the two prebuilt layouts instead of
        /// rebuilding them. Turning it off restores the 60-unit top padding and the room background
        /// that the constructor sets, so full mode always looks the same however it was entered.
        /// Turning it on copies the stored name into the thumbnail label first.
        /// </summary>
        public bool ThumbnailMode
        {
            set
            {
                if (value)
                {
                    Padding = new Thickness(0, 0, 0, 0);
                    BackgroundColor = Color.FromRgb(245, 245, 245);
                    m_nameThumbnail.Text = m_profileData.m_name;

                    Content = m_thumbView;
                }
                else
                {
                    Padding = new Thickness(0, 60, 0, 0);
                    BackgroundColor = m_roomPage.getRoomBackgroundColor();

                    Content = m_scrollView;
                }
            }
        }

        /// <summary>
        /// Builds both layouts up front and starts in full mode. The room page must already be
        /// usable here, because its background colour is read during construction.
        /// </summary>
        public ProfileView(RoomPage aRoomPage, Vclient.RoomClient aRoomClient, Base.Content.CONTENT_TYPE aContentType)
        {
            m_CID = Guid.Empty;
            m_openedByMeCID = Guid.Empty;

            m_nameThumbnail = new Label
            {
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            m_roomPage = aRoomPage;
            m_roomClient = aRoomClient;
            m_contentType = aContentType;

            // Base button size. On iOS with the phone idiom it is forced to 48 whatever OnPlatform
            // returned.
            double width = DeviceUtils.OnPlatform<double>(64, 48, 48);
            // iPadOS apps in compatibility mode appear to be iOS apps for Xamarin
            if(Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
            {// and misreport their userInterfaceIdiom as Pad even though with Xamarin they are
                width = 48;
            }
            // Buttons are square and 4 units taller than the base width: for example, 48 gives two
            // 52 x 52 close buttons.
            double height = width + 4;

            double buttonWidth = height;
            double buttonHeight = height;

            m_buttonClose = new Button
            {
                ImageSource = "closeBlack.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonHeight,
                BackgroundColor = Color.FromRgb(245, 245, 245),
                HorizontalOptions = LayoutOptions.End,
            };
            // Both close buttons share this handler, so closing from the thumbnail or from the
            // full view has the same effect.
            m_buttonClose.Clicked += OnCloseClicked;

            m_thumbButtonClose = new Button
            {
                ImageSource = "closeBlack.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonHeight,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
            };
            m_thumbButtonClose.Clicked += OnCloseClicked;

            var slThumbImageAndName = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new Xamarin.Forms.Image { Source = "profile.png", },
                    m_nameThumbnail
                },
            };

            m_thumbView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    m_thumbButtonClose,
                    slThumbImageAndName,
                },
            };

            // Matches the non-thumbnail branch of ThumbnailMode, so the initial state equals full
            // mode.
            Padding = new Thickness(0, 60, 0, 0);
            BackgroundColor = m_roomPage.getRoomBackgroundColor();

            // These two objects are created once and reused for every profile. AddProfile and
            // ModifyProfile refill them in place rather than replacing them.
            m_profileItem = new ProfileItem();
            m_profileData = new ProfileData();

            m_slFullView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                Children =
                {
                    m_buttonClose,
                    m_profileItem,
                },
            };

            // Scrolls in both directions so long field values stay reachable on narrow screens.
            m_scrollView = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = ScrollOrientation.Both,
                Content = m_slFullView,
            };

            Content = m_scrollView;
        }

        /// <summary>
        /// Shows or hides both close buttons according to the room's ShareContent permission. It
        /// runs after every AddProfile and ModifyProfile, so visibility follows permission changes
        /// whenever profile data arrives.
        /// </summary>
        public void UpdatePermissions()
        {
            bool allowControl = m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.ShareContent);
            m_buttonClose.IsVisible = allowControl;
            m_thumbButtonClose.IsVisible = allowControl;
        }

        /// <summary>
        /// Replaces whatever is shown. The current profile is cleared first, which also drops the
        /// opened-by-me marker. The blob is then decoded, and the separately supplied name is
        /// stored afterwards because ParseBlob never sets m_name.
        /// </summary>
        public void AddProfile(Guid Id, string name, int dataSize, byte [] dataBuf)
        {
            if (m_CID != Guid.Empty)
                ClearProfile(m_CID);

            m_CID = Id;
            m_profileData.ParseBlob(dataSize, dataBuf);
            m_profileData.m_name = name;

            m_profileItem.InitializeData(name, m_profileData);
            UpdatePermissions();
        }

        /// <summary>
        /// Refills the view only when Id is the displayed one; any other id changes nothing except
        /// the permission refresh. Because it goes through ClearProfile, a matching update also
        /// resets the opened-by-me marker.
        /// </summary>
        public void ModifyProfile(Guid Id, string name, int dataSize, byte[] dataBuf)
        {
            if(m_CID == Id)
            {
                ClearProfile(m_CID);
                m_CID = Id;
                m_profileData.ParseBlob(dataSize, dataBuf);
                m_profileData.m_name = name;
                m_profileItem.InitializeData(name, m_profileData);
            }

            UpdatePermissions();
        }

        /// <summary>
        /// Updates the stored name, the full-view label and the thumbnail label together, so both
        /// layouts agree without parsing the blob again.
        /// </summary>
        public void SetName(string aName)
        {
            m_profileData.m_name = aName;
            m_profileItem.SetName(aName);
            m_nameThumbnail.Text = aName;
        }

        /// <summary>
        /// Acts only when id is the displayed profile; a call with any other id does nothing. The
        /// item's labels are emptied, and its image returns to the default icon.
        /// </summary>
        public void ClearProfile(Guid id)
        {
            if (id == m_CID)
            {
                m_profileItem.Clear();
                m_profileData.Clear();
                m_CID = Guid.Empty;
                m_openedByMeCID = Guid.Empty;
            }
        }

        public bool IsAnyProfilePresent
        {
            get
            {
                return m_CID != Guid.Empty;
            }
        }

        /// <summary>
        /// True only for the displayed id. While nothing is loaded, m_CID is Guid.Empty, so
        /// HasItem(Guid.Empty) then returns true.
        /// </summary>
        public bool HasItem(Guid aItemId)
        {
            if (aItemId == m_CID)
                return true;
            return false; // no children
        }

        /// <summary>
        /// Sends the current m_CID, which is Guid.Empty if the profile was already cleared.
        /// </summary>
        private void OnCloseClicked(object sender, EventArgs e)
        {
            m_roomPage.OnCloseContentView(m_CID, m_contentType); // self
        }

        /// <summary>
        /// Profile card: an image-and-name row followed by nine single-line text labels, all white
        /// on a transparent background.
        /// </summary>
        public class ProfileItem : StackLayout
        {
            private Image m_image;
            private Label m_name;
            public StackLayout m_slName;
            private Label m_title;
            private Label m_role;
            private Label m_address1;
            private Label m_address2;
            private Label m_phone;
            private Label m_email;
            private Label m_website;
            private Label m_orgName;
            private Label m_orgUnit;

            public ProfileItem()
            {
                m_image = new Image();

                m_name = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };

                m_slName = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        m_image,
                        m_name,
                    },
                };

                m_title = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };

                m_role = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                m_address1 = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                m_address2 = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                m_phone = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                m_email = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                m_website = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                m_orgName = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };
                m_orgUnit = new Label
                {
                    TextColor = Color.White,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                };

                // The order of insertion is the order of display, top to bottom.
                Children.Add(m_slName);
                Children.Add(m_title);
                Children.Add(m_role);
                Children.Add(m_address1);
                Children.Add(m_address2);
                Children.Add(m_phone);
                Children.Add(m_email);
                Children.Add(m_website);
                Children.Add(m_orgName);
                Children.Add(m_orgUnit);

                Padding = new Thickness(10);
                Orientation = StackOrientation.Vertical;
                HorizontalOptions = LayoutOptions.FillAndExpand;
                BackgroundColor = Color.Transparent;

            }

            /// <summary>
            /// Each field label is shown only when its text is non-empty: an empty phone string,
            /// for example, hides the phone line so it leaves no blank gap. Length is read on every
            /// field, so none may be null; ProfileData.Clear initialises them all to empty strings.
            /// </summary>
            public void InitializeData(string name, ProfileData data)
            {
                m_name.Text = name;

                m_title.Text = data.m_title;
                m_title.IsVisible = data.m_title.Length > 0;
                m_role.Text = data.m_role;
                m_role.IsVisible = data.m_role.Length > 0;
                m_address1.Text = data.m_address1;
                m_address1.IsVisible = data.m_address1.Length > 0;
                m_address2.Text = data.m_address2;
                m_address2.IsVisible = data.m_address2.Length > 0;
                m_phone.Text = data.m_phone;
                m_phone.IsVisible = data.m_phone.Length > 0;
                m_email.Text = data.m_email;
                m_email.IsVisible = data.m_email.Length > 0;
                m_website.Text = data.m_website;
                m_website.IsVisible = data.m_website.Length > 0;
                m_orgName.Text = data.m_orgName;
                m_orgName.IsVisible = data.m_orgName.Length > 0;
                m_orgUnit.Text = data.m_orgUnit;
                m_orgUnit.IsVisible = data.m_orgUnit.Length > 0;

                if (data.m_imageSize > 0)
                {
                    // FromStream takes a factory, so a new MemoryStream over the decoded bytes is
                    // created whenever the image is loaded.
                    m_image.Source = ImageSource.FromStream(() => new MemoryStream(data.m_imageBuf));
                }
                else
                {
                    // Update image with default
                    m_image.Source = "profile.png";
                }
            }

            public void SetName(string aName)
            {
                m_name.Text = aName;
            }

            /// <summary>
            /// Resets the texts and the image but leaves each label's IsVisible as the last
            /// InitializeData set it.
            /// </summary>
            public void Clear()
            {
                m_image.Source = "profile.png";
                m_name.Text = "";
                m_title.Text = "";
                m_role.Text = "";
                m_address1.Text = "";
                m_address2.Text = "";
                m_phone.Text = "";
                m_email.Text = "";
                m_website.Text = "";
                m_orgName.Text = "";
                m_orgUnit.Text = "";
            }

        }

        /// <summary>
        /// Holder for the decoded profile fields. The constructor runs Clear, so every string
        /// starts empty, the image size starts at 0 and the image buffer starts null.
        /// </summary>
        public class ProfileData
        {
            public string m_name;
            public string m_title;
            public string m_role;
            public string m_address1;
            public string m_address2;
            public string m_phone;
            public string m_email;
            public string m_website;
            public string m_orgName;
            public string m_orgUnit;

            public string m_imageName;
            /// <summary>
            /// A positive value is the signal that m_imageBuf holds picture bytes. InitializeData
            /// checks this value rather than the buffer itself.
            /// </summary>
            public int m_imageSize;
            public byte[] m_imageBuf;

            public ProfileData()
            {
                Clear();
            }

            public void Clear()
            {
                m_name = "";
                m_title = "";
                m_role = "";
                m_address1 = "";
                m_address2 = "";
                m_phone = "";
                m_email = "";
                m_website = "";
                m_orgName = "";
                m_orgUnit = "";

                m_imageName = "";
                m_imageSize = 0;
                m_imageBuf = null;
            }

            /// <summary>
            /// Reads the blob strictly in sequence, so the order must match the writer: a leading
            /// UInt16 version, nine strings, the image name, an Int32 size, and then that many
            /// bytes. The name is not part of the blob.
            /// </summary>
            public void ParseBlob(int dataSize, byte [] dataBuf)
            {
                ObjectMsg omsg = new ObjectMsg(dataBuf, dataSize, null);
                UInt16 version = omsg.ReadUInt16();
                m_title = omsg.ReadString();
                m_role = omsg.ReadString();
                m_address1 = omsg.ReadString();
                m_address2 = omsg.ReadString();
                m_phone = omsg.ReadString();
                m_email = omsg.ReadString();
                m_website = omsg.ReadString();
                m_orgName = omsg.ReadString();
                m_orgUnit = omsg.ReadString();

                // Profile Image
                m_imageName = omsg.ReadString();
                m_imageSize = omsg.ReadInt32();
                // With a size of zero or less, no bytes are read and m_imageBuf keeps its previous
                // value. InitializeData then falls back to the default image because it checks the
                // size.
                if (m_imageSize > 0)
                {
                    m_imageBuf = omsg.ReadBytes(m_imageSize);
                }
            }

        }

    }
}
