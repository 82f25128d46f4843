/*
 * Displays a shared URL item in a room, either as a full panel or as a compact thumbnail. The full
 * panel has a title, the URL text, a launch button and a close button; the thumbnail has an icon,
 * the item name and its own close button. SetItem records the item ID and type, then SetData
 * decodes the data blob into the URL and an optional do-not-auto-launch flag. When the flag is
 * off, the URL opens at once through RoomPage.LaunchUrl; otherwise the launch button is offered.
 * Later data changes arrive through OnModifyData, and the full-mode close button follows the
 * MANAGE_CONTENT room permission.
 */
using System;
using Xamarin.Forms;
using Vclient;
using Base.Content;
using Base;
using Xamarin.Essentials;
using MiroBex.Resx;

namespace MiroBex
{
	public class UrlView : ContentView
	{
	    private RoomPage m_roomPage;
	    private RoomClient m_roomClient;

	    private Label m_title;
        private Label m_description;
        private Button m_buttonLaunch;
        private Image m_image;
        private Button m_buttonClose;
        private StackLayout m_buttonLayout;
        private StackLayout m_fullLayout;
        private StackLayout m_titleLayout;
        private StackLayout m_thumbView;
        private Label m_thumbTxt;
        private Button m_thumbButtonClose;

        private CONTENT_TYPE m_contentType;

        /// <summary>
        /// Records the last mode passed to SetThumbnailMode. The layouts for both modes are built
        /// once, and only their visibility is switched.
        /// </summary>
        private bool m_thumbMode;
        /// <summary>
        /// True when the item's data asks for a manual launch. It decides both whether the URL
        /// opens on load and whether the launch button is shown.
        /// </summary>
        private bool m_doNotAutoLaunch;

        public UrlView(RoomPage aRoomPage, RoomClient aRoomClient)
		{
            m_CID = Guid.Empty;
            m_dataId = Guid.Empty;
            m_openedByMeCID = Guid.Empty;
            m_urlString = "";

            m_roomPage = aRoomPage;
            m_roomClient =  aRoomClient;

            m_title = new Label{ Text=AppResources.Label_Title,
						FontSize=DeviceUtils.OnPlatform (Device.GetNamedSize(NamedSize.Large,typeof(Label)), Device.GetNamedSize(NamedSize.Medium,typeof(Label)), Device.GetNamedSize(NamedSize.Medium,typeof(Label))),
						HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center};
            m_title.BackgroundColor = Color.White;
            m_title.TextColor = Color.Black;

            m_description = new Label{Text= AppResources.Label_Description, HorizontalTextAlignment = TextAlignment.Start,
                        FontSize=DeviceUtils.OnPlatform (Device.GetNamedSize(NamedSize.Large,typeof(Label)), Device.GetNamedSize(NamedSize.Medium,typeof(Label)), Device.GetNamedSize(NamedSize.Medium,typeof(Label))) };
            m_description.BackgroundColor = Color.White;
            m_description.TextColor = Color.Black;

            m_image = new Image
            {
                Source = new FileImageSource { File = "url.png" },
                Aspect= Aspect.AspectFit,
                IsOpaque = true,
            };

            // Hidden until SetData finds the manual-launch flag set.
            m_buttonLaunch = new Button() { Text =  "  " + AppResources.Button_LaunchUrl  + "  ", IsVisible = false, BorderWidth = 1 };
            m_buttonLaunch.TextColor = Color.White;
            m_buttonLaunch.BackgroundColor = Color.FromHex("00b388");
            m_buttonLaunch.Clicked += OnLaunchButtonClicked;

            m_thumbTxt = new Label
            {
                Text = AppResources.Label_URL,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap
            };
            m_thumbTxt.BackgroundColor = Color.Transparent;
            m_thumbTxt.TextColor = Color.Black;

            // Close buttons get a square hit area. iOS phones are forced to 48, and 4 is added on
            // each axis, so 48 becomes a 52 by 52 button.
            double buttonSize = DeviceUtils.OnPlatform(64, 48, 48);
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone) {
                buttonSize = 48;
            }
            double buttonWidth = buttonSize + 4;
            double buttonHeight = buttonSize + 4;
            m_buttonClose = new Button() { ImageSource = "closeBlack.png" };
            m_buttonClose.WidthRequest = buttonWidth;
            m_buttonClose.HeightRequest = buttonHeight;
            m_buttonClose.BackgroundColor = Color.Transparent;
            m_buttonClose.HorizontalOptions = LayoutOptions.End;
            // Only the full-mode close button carries a voice-command tag; the thumbnail one can
            // only be tapped.
            m_buttonClose.StyleId = VoiceCommandMgr.buildCmdNoNumber(VoiceCommands.VC_CloseContent);
            m_buttonClose.Clicked += OnCloseClicked;

            m_thumbButtonClose = new Button() { ImageSource = "closeBlack.png" };
            m_thumbButtonClose.WidthRequest = buttonWidth;
            m_thumbButtonClose.HeightRequest = buttonHeight;
            m_thumbButtonClose.BackgroundColor = Color.Transparent;
            m_thumbButtonClose.HorizontalOptions = LayoutOptions.End;
            m_thumbButtonClose.Clicked += OnCloseClicked;

            StackLayout titleAndClose = new StackLayout() {  Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            titleAndClose.Children.Add(new Image() { Source = "url.png" });
            titleAndClose.Children.Add(m_thumbTxt);

            m_thumbView = new StackLayout() { Orientation = StackOrientation.Vertical };
            m_thumbView.Children.Add(m_thumbButtonClose);
            m_thumbView.Children.Add(titleAndClose);


            m_titleLayout = new StackLayout() {  Margin = new Thickness(5, 0, 5, 0), Orientation=  StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Fill  };
            m_titleLayout.Children.Add(m_image);
            m_titleLayout.Children.Add(m_title);
            m_titleLayout.Children.Add(m_buttonClose);

            m_buttonLayout = new StackLayout()  { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand , Spacing = 10};
            m_buttonLayout.Children.Add(m_description);
            m_buttonLayout.Children.Add(m_buttonLaunch);

            // All three layouts are children of one stack and all show until SetThumbnailMode is
            // first called. After that, it hides either the thumbnail part or the title and button
            // parts.
            m_fullLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 10
            };

            m_fullLayout.Children.Add(m_titleLayout);
            m_fullLayout.Children.Add(m_buttonLayout);
            m_fullLayout.Children.Add(m_thumbView);

            Content = m_fullLayout;


            // Only the thumbnail label reacts to taps.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) => { this.OnThumbnailClicked(s, e); };
            m_thumbTxt.GestureRecognizers.Add(tgr);
        }




	    /// <summary>
	    /// Content item ID from the last SetItem, passed back to the room page when the view is
	    /// closed.
	    /// </summary>
	    public Guid m_CID;
        public Guid m_dataId;
        private Guid m_openedByMeCID;

        private string m_urlString;

        private void OnLaunchButtonClicked(System.Object sender, EventArgs e)
        {
            // Opens the URL that SetData last decoded.
            m_roomPage.LaunchUrl(m_urlString);
        }

        /// <summary>
        /// Launches the stored URL whatever the manual-launch flag says, unlike SetItem and
        /// OnModifyData.
        /// </summary>
        public void RecvLaunchForAll()
        {
            m_roomPage.LaunchUrl(m_urlString);
        }

        private void OnThumbnailClicked(System.Object s, EventArgs e)
        {
            Logger.DLog("-- OnThumbnailClicked View ---");
            // Builds a ThreadMessage with the mouse opcode and hands it to
            // Util.SendNonThreadMessage, together with the listener event and this view as sender.
            Util.SendNonThreadMessage(new ThreadMessage((int)Base.Util.PublicOpcodes.POPCODE_MOUSE), listener, this);
        }

        private void OnCloseClicked(System.Object sender, EventArgs e)
        {
            // The room page handles the close, using the item ID and type recorded by SetItem.
            m_roomPage.OnCloseContentView(m_CID, m_contentType);
        }

        public void UpdatePermissions()
        {
            // Only users with MANAGE_CONTENT see the full-mode close button. The thumbnail close
            // button is checked separately, in SetThumbnailMode.
            bool show = m_roomPage.haveRoomPermission(Util.RoomPermissions.MANAGE_CONTENT);
            m_buttonClose.IsVisible = show;
        }

        private void SetData(DBData dbdata)
        {
            m_dataId = dbdata.dataID;
            // Blob layout is a string URL, optionally followed by a bool. Data that ends after the
            // string is read as auto-launch, with the flag false.
            ObjectMsg msg = new ObjectMsg(dbdata.blob, dbdata.size);
            m_urlString = msg.ReadString();
            if (msg.HasMoreBytes()) {
                m_doNotAutoLaunch = msg.ReadBool();
            } else {
                m_doNotAutoLaunch = false;
            }

            m_description.Text =  AppResources.Label_URL + ":  " + m_urlString;
            // Manual-launch items show the button; auto-launch items hide it because they open on
            // their own.
            m_buttonLaunch.IsVisible = m_doNotAutoLaunch;

            // Permissions are checked again on every data update.
            UpdatePermissions();
        }

        public void OnModifyData(DBData dbdata)
        {
            // Only a change from manual to automatic launches the URL. Data that was already
            // automatic, or that becomes manual, does not reopen it. Board and photo on-the-fly
            // content types are left out of this relaunch.
            bool prevDoNotAutoLaunch = m_doNotAutoLaunch;
            SetData(dbdata);
            if (!m_doNotAutoLaunch && prevDoNotAutoLaunch) {
                if (m_contentType != CONTENT_TYPE.CONTENT_BOARD_ONFLY && m_contentType != CONTENT_TYPE.CONTENT_PHOTO_ONFLY) {
                    OnLaunchButtonClicked(null,null);
                }
            }
        }

        public void SetItem(DBItem dbitem, DBData dbdata)
        {
            // A null item leaves the view untouched, and the data is not read either.
            if (dbitem != null)
            {
                m_CID = dbitem.itemID;
                m_contentType = dbitem.type;

                m_title.Text = AppResources.Label_Title + ":  " + dbitem.name;

                m_thumbTxt.Text = dbitem.name;

                SetData(dbdata);

                // Auto-launch items open as soon as they are assigned.
                if (!m_doNotAutoLaunch) {
                    OnLaunchButtonClicked(null, null);
                }
            }
        }

        public void SetThumbnailMode(bool thumbMode)
        {
            m_thumbMode = thumbMode;
            if (thumbMode) {
                m_titleLayout.IsVisible = false;
                m_buttonLayout.IsVisible = false;
                m_thumbView.IsVisible = true;
                // Visibility of the thumbnail close button is read from permissions each time this
                // mode is entered. UpdatePermissions does not touch it.
                m_thumbButtonClose.IsVisible = m_roomPage.haveRoomPermission(Util.RoomPermissions.MANAGE_CONTENT);
                ((StackLayout)Content). Padding = new Thickness(5, 0, 0, 0);
                ((StackLayout)Content).BackgroundColor = Color.FromRgb(245,245,245);
            } else {
                m_thumbView.IsVisible = false;
                m_titleLayout.IsVisible = true;
                m_buttonLayout.IsVisible = true;
                // The launch button is restored from the flag only when a user record exists and
                // App.IsRunningOnHMT is false for it. Otherwise its visibility is left as it was.
                if (App.s_userRecord != null && !App.IsRunningOnHMT(App.s_userRecord))
                {
                    m_buttonLaunch.IsVisible = m_doNotAutoLaunch;
                }
                ((StackLayout)Content).Padding = new Thickness(0, 60, 0, 0);
                ((StackLayout)Content).BackgroundColor = Color.White;
            }
        }

        public void SetName(string aNewName)
        {
            m_title.Text = AppResources.Label_Title + ":  " + aNewName;
            m_thumbTxt.Text =  aNewName;
        }

        /// <summary>
        /// For manual-launch items, opening from the item menu launches the URL and hides the
        /// button. Auto-launch items do nothing here.
        /// </summary>
        public void OpenedFromIdentifiedItemMenu() {
            if (m_doNotAutoLaunch) {
                OnLaunchButtonClicked(null,null);
                m_buttonLaunch.IsVisible = false;
            }
        }


        /// <summary>
        /// Carries the mouse-opcode message raised by a tap on the thumbnail label.
        /// </summary>
        public event EventHandler<ThreadMessage> listener;
    }



}
