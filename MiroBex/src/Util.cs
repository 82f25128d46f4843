/*
 * Shows one hosted video item in a room, in either a full view or a compact thumbnail. SetItem
 * stores the item, and SetData parses its data blob into the owner, description and a list of link
 * records. Type-1 records drive the launch button, and the other records fill up to five option
 * buttons. Pressing a button either acts at once on a link that is already ready, or sends a URL
 * request and starts a 10-second timer. The reply arrives in launchVideo, which runs the pending
 * action, while the timer posts a terminate message if no reply has come. waitingForUrl and
 * waitingForUrlType are the state shared by the request, the reply and the timeout, and a tags
 * link opens an overlaid tag and keyword editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using MiroBex.Resx;
using Whiteboard;
using Xamarin.Essentials;

using Xamarin.Forms;
using MyRoomUtil;
using static MyRoomUtil.NotifyMsg;

namespace MiroBex
{
    /// <summary>
    /// The tap, click and notification handlers dereference m_dbitem, so SetItem must run before
    /// the view is shown or tapped.
    /// </summary>
    public class HostedVideo : ContentView
    {
        private RoomPage m_roomPage;
        private Vclient.RoomClient m_roomClient;

        /// <summary>
        /// Assigned by SetItem; its itemID identifies this item in every request sent to the room
        /// client and in the close request.
        /// </summary>
        public Base.Content.DBItem m_dbitem;
        private Base.Content.DBData m_dbdata;

        private Label m_title;
        private Label m_ownerName;
        private Label m_description;
        private Label m_thumbTxt;
        private Image m_image;
        private Button m_buttonLaunch;
        private Button m_buttonClose;
        private Button m_thumbButtonClose;

        private StackLayout m_thumbView;
        private Label m_otherOptionsTitle;
        private StackLayout m_otherOptionsList;
        private ScrollView m_scrollableOptions;
        private StackLayout m_fullLayout;

        /// <summary>
        /// True from sending a URL request until the reply or the timeout; the timeout posts its
        /// terminate message only while this is still true.
        /// </summary>
        private bool waitingForUrl = false;
        public enum LaunchActionType {
            NONE, LAUNCH, COPY, EMAIL
        }
        /// <summary>
        /// The action to perform once the requested URL arrives; it is reset to NONE after a reply,
        /// a timeout or a call to SetData.
        /// </summary>
        private LaunchActionType waitingForUrlType = LaunchActionType.NONE;

        /// <summary>
        /// A fixed pool of option buttons built in the constructor; SetData reassigns them each
        /// time instead of creating new ones.
        /// </summary>
        private List<HostedVideoLaunchOption> m_otherOptions = new List<HostedVideoLaunchOption>();
        /// <summary>
        /// While true, SetData keeps the launch button and the option list hidden even when the
        /// data has links for them.
        /// </summary>
        private bool m_thumbMode = false;
        /// <summary>
        /// Set when any parsed link record has type 1, which is the record the launch button uses.
        /// </summary>
        private bool hasTempLink = false;
        private bool hasOtherOptions = false;

        /// <summary>
        /// Adopted from the data blob by SetItem; modify blobs and URL replies carrying a different
        /// recording id are ignored.
        /// </summary>
        private System.Guid m_recordingId = System.Guid.Empty;
        /// <summary>
        /// All parsed link records in blob order; option buttons store indices into this list, so
        /// OnButtonClicked can look a record up by index.
        /// </summary>
        private List<HostedVideoLaunchInfo> launchOptions = new List<HostedVideoLaunchInfo>();

        /// <summary>
        /// At most one timer exists at a time, because StopWaitingTimer disposes any old timer
        /// before a new one is created.
        /// </summary>
        private System.Timers.Timer waitingTimer;

        /// <summary>
        /// The root of the full view, layering m_fullLayout under the tags overlay in one
        /// RelativeLayout.
        /// </summary>
        private RelativeLayout m_contentLayout;

        private Label m_tagLabel;

        /* keywords groups */
        private TagsKeywordsView m_tagsKeywordsView;

        /// <summary>
        /// Requests fresh tags for this item and shows the overlay; RaiseChild is needed because
        /// the overlay shares the RelativeLayout with the full layout and must sit on top of it.
        /// </summary>
        private void OnTagsTapped(object sender, EventArgs e)
        {
            if (m_tagsKeywordsView != null )
            {
                Logger.DLog("HostedVideo.OnTagsTapped - get search tags. itemID = {0} ", m_dbitem.itemID);
                m_roomClient.SendGetSearchTags(m_dbitem.itemID);
                m_tagsKeywordsView.IsVisible = true;
                m_contentLayout.RaiseChild(m_tagsKeywordsView);
            }
        }

        public HostedVideo(RoomPage aRoomPage, Vclient.RoomClient aRoomClient)
        {
            m_roomPage = aRoomPage;
            m_roomClient = aRoomClient;

            m_title = new Label { Text = AppResources.Label_Title, BackgroundColor = Color.White, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Start };
            m_image = new Image() { Source = new FileImageSource() { File = "hostedVideo.png" }, Aspect = Aspect.AspectFit, IsOpaque = true };
            m_ownerName = new Label { Text = AppResources.HostedVideoOwner, BackgroundColor = Color.White, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Start };
            m_description = new Label { Text = AppResources.Label_Description, BackgroundColor = Color.White, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Start };
            m_buttonLaunch = new Button { Text = "  " + AppResources.LaunchVideo + "  ", IsVisible = false, BorderWidth = 1, TextColor = Color.White, BackgroundColor = Color.FromHex("00b388") };
            m_buttonLaunch.Clicked += OnLaunchButtonClicked;
            m_thumbTxt = new Label { Text = AppResources.HostedVideoThumbText, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), BackgroundColor = Color.Transparent, TextColor = Color.Black, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            // The button size is picked per platform and then forced to 48 on iOS phones; the
            // button is 4 larger in each direction, e.g. 48 gives 52 by 52.
            double CloseButtonSize = DeviceUtils.OnPlatform<double>(64, 48, 48);

            if (Device.RuntimePlatform == "iOS" && Device.Idiom == TargetIdiom.Phone)
            {
                CloseButtonSize = 48;
            }

            double imageWidth = CloseButtonSize + 4;
            double imageHeight = imageWidth;

            m_buttonClose = new Button()
            {
                ImageSource = "closeBlack.png",
                WidthRequest = imageWidth,
                HeightRequest = imageHeight,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(VoiceCommands.VC_CloseContent)
            };
            m_buttonClose.Clicked += OnCloseClicked;

            m_thumbButtonClose = new Button()
            {
                ImageSource = "closeBlack.png",
                WidthRequest = imageWidth,
                HeightRequest = imageHeight,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(VoiceCommands.VC_CloseContent)
            };

            m_thumbButtonClose.Clicked += OnCloseClicked;

            // The thumbnail row pairs the video icon with the item name; only the text carries the
            // tap recognizer added at the end of the constructor.
            StackLayout imgStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Image() {Source = new FileImageSource(){  File="hostedVideo.png"}},
                    m_thumbTxt
                }
            };

            m_thumbView = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5, 0, 0, 0),
                BackgroundColor = Color.FromRgb(245, 245, 245),
                Children =
                {
                    m_thumbButtonClose,
                    imgStack
                 }
            };

            var descStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 10,
                Children =
                    {
                        m_ownerName,
                        m_title,
                        m_description
                    }
            };

            // The 60-unit left margin matches the tag label's margin, so the launch button lines
            // up under it.
            var titlebuttonAndAria = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(60, 0, 0, 0),       /* aligna with tags label */
                Children =
                    {
                        m_buttonLaunch
                    }
            };

            var imageAndTitleViewLayout = new StackLayout()
            {
                Spacing = 20,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 10, 0),
                Children =
                {
                    m_image,
                    descStack
                }
            };

            m_otherOptionsTitle = new Label { Text = AppResources.Label_OtherOptions, BackgroundColor = Color.White, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Start };
            m_otherOptionsList = new StackLayout()
            {
                Spacing = 10,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(50, 10, 10, 0)
            };
            // Five option buttons are created once. SetData can fill at most five non-launch
            // links, and any further records stay in launchOptions without a button.
            for (int i = 0; i < 5; ++i)
            {
                HostedVideoLaunchOption button = new HostedVideoLaunchOption(this);
                m_otherOptions.Add(button);
                m_otherOptionsList.Children.Add(button);
            }
            m_scrollableOptions = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = ScrollOrientation.Both,
                Content = m_otherOptionsList
            };

            m_tagLabel = new Label { Text = AppResources.Label_Tags,
                TextColor = Color.FromHex("00b388"), HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextDecorations = TextDecorations.Underline,
                Margin = new Thickness(60, 0, 0, 0) };
            var tapGestureRecognizerTags = new TapGestureRecognizer();
            tapGestureRecognizerTags.Tapped += OnTagsTapped;
            m_tagLabel.GestureRecognizers.Add(tapGestureRecognizerTags);

            m_fullLayout = new StackLayout()
            {
                BackgroundColor = Color.White,
                Spacing = 10,
                Children =
                {
                    m_buttonClose,
                    imageAndTitleViewLayout,
                    m_tagLabel,
                    titlebuttonAndAria,
                    m_scrollableOptions,
                }
            };

            m_tagsKeywordsView = new TagsKeywordsView(m_roomPage, m_roomClient)
            {
                IsVisible = false,
            };

            m_contentLayout = new RelativeLayout();
            // The full layout starts 50 units down and is 50 shorter than the parent, so it ends
            // at the bottom; a parent 800 high gives a layout 750 high.
            m_contentLayout.Children.Add(m_fullLayout,
                                        Constraint.Constant(0),
                                        Constraint.Constant(50),
                                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                                        Constraint.RelativeToParent((parent) => { return parent.Height - 50; }));

            // The tags overlay covers the whole area but stays hidden until the tags label is
            // tapped.
            m_contentLayout.Children.Add(m_tagsKeywordsView,
                                        Constraint.Constant(0),
                                        Constraint.Constant(0),
                                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                                        Constraint.RelativeToParent((parent) => { return parent.Height; }));

            // Full mode is the initial content; SetThumbnailMode swaps between this layout and
            // m_thumbView.
            Content = m_contentLayout;

            var thumbnailClicked = new TapGestureRecognizer();
            thumbnailClicked.Tapped += (s, e) => { OnThumbnailClicked(s, e); };
            m_thumbTxt.GestureRecognizers.Add(thumbnailClicked);
        }

        /// <summary>
        /// Handles the reply to a URL request. The timer is stopped first, so no terminate message
        /// follows even if the reply is then ignored. The header fields are read only to advance
        /// the cursor, so the read order must match the sender's layout.
        /// </summary>
        public void launchVideo(Base.ObjectMsg _msg)
        {
            waitingForUrl = false;
            StopWaitingTimer();
            _msg.ReadUInt64(); // room id
            _msg.ReadUInt16(); // nbytes
            _msg.ReadUInt64(); // sender user
            Guid itemId = _msg.ReadGuid(); // item id
            Guid recordingId = _msg.ReadGuid(); // recording id

            // A reply for another recording runs no action, but the pending action type is still
            // cleared below.
            if ( recordingId == m_recordingId ) {
                String url = _msg.ReadString();
                Byte readyStatus = _msg.ReadByte();
                Int32 custId = _msg.ReadInt32();
                String linkDesc = _msg.ReadString();
                String urlValue = _msg.ReadString();
                // The pending action is run with the description and URL from the reply; with NONE
                // pending, LaunchAction does nothing because its switch has no case for it.
                LaunchAction(waitingForUrlType, linkDesc, urlValue);
            }
            else {
                Logger.DLog("warning--recording id does not match");
            }
            waitingForUrlType = LaunchActionType.NONE;
        }

        /// <summary>
        /// Can be called when no timer exists; stopping, disposing and nulling together keep a
        /// stale timer from firing or being reused.
        /// </summary>
        private void StopWaitingTimer()
        {
            if ( waitingTimer != null ) {
                waitingTimer.Stop();
                waitingTimer.Dispose();
                waitingTimer = null;
            }
        }

        /// <summary>
        /// System.Timers raises Elapsed on a pool thread, so this only posts a terminate message to
        /// the room client instead of touching the UI.
        /// </summary>
        private void OnHostedVideoWait(object source, System.Timers.ElapsedEventArgs e)
        {
            StopWaitingTimer();
            if ( waitingForUrl ) {
                Base.ThreadMessage msg = new Base.ThreadMessage((int)WM.WM_NOTIFY_HOSTED_VIDEO_LAUNCH_TERMINATE);
                m_roomClient.PostThreadMessage(msg);
                waitingForUrl = false;
                waitingForUrlType = LaunchActionType.NONE;
            }
        }

        /// <summary>
        /// LAUNCH opens the link in the system browser through Xamarin.Essentials; COPY and EMAIL
        /// hand the description and URL to the platform IDevice service; NONE does nothing.
        /// </summary>
        public static async void LaunchAction(LaunchActionType actionType, String linkDesc, String linkUrl) {
            IDevice device = DependencyService.Get<IDevice>(DependencyFetchTarget.GlobalInstance);
            switch (actionType) {
                case LaunchActionType.LAUNCH:
                    await Browser.OpenAsync(new Uri(linkUrl), BrowserLaunchMode.SystemPreferred);
                    break;
                case LaunchActionType.COPY:
                    device.CopyToClipboard(linkDesc, linkUrl);
                    break;
                case LaunchActionType.EMAIL:
                    device.LaunchEmailApp(null, linkDesc, linkUrl);
                    break;
            }
        }

        /// <summary>
        /// Uses the first type-1 record. A readyStatus of 0 means the URL must first be requested,
        /// and any other value opens the stored urlValue at once. With no type-1 record the click
        /// does nothing.
        /// </summary>
        public async void OnLaunchButtonClicked(object sender, EventArgs e)
        {
            Guid itemId = m_dbitem.itemID;
            HostedVideoLaunchInfo info = findLaunchOption((byte)1);
            if ( info != null ) {
                if ( info.readyStatus == 0 ) {
                    // The reply to this request is handled by launchVideo, which then performs the
                    // LAUNCH action recorded below.
                    m_roomClient.SendHostedVideoUrlRequest(itemId, m_recordingId, 1, info.customId);
                    waitingForUrl = true;
                    waitingForUrlType = LaunchActionType.LAUNCH;
                    // start a timer
                    StopWaitingTimer();
                    // 10000 ms gives the server 10 seconds to answer before OnHostedVideoWait
                    // gives up.
                    waitingTimer = new System.Timers.Timer(10000);
                    waitingTimer.Elapsed += OnHostedVideoWait;
                    waitingTimer.Start();
                }
                else {
                    await Browser.OpenAsync(new Uri(info.urlValue), BrowserLaunchMode.SystemPreferred);
                }
            }
        }

        /// <summary>
        /// aIndex is a launchOptions index, as stored by SetInfo in SetData, and an out-of-range
        /// index does nothing. For example, records [type 1, type 2, type 3] give the first two
        /// option buttons the indices 1 and 2.
        /// </summary>
        public void OnButtonClicked(int aIndex, LaunchActionType actionType)
        {
            HostedVideoLaunchInfo info = null;
            if (aIndex >= 0 && aIndex < launchOptions.Count)
            {
                info = launchOptions[aIndex];
            }

            Guid itemId = m_dbitem.itemID;
            if (info != null)
            {
                if (info.readyStatus == 0)
                {
                    m_roomClient.SendHostedVideoUrlRequest(itemId, m_recordingId, 1, info.customId);
                    waitingForUrl = true;
                    waitingForUrlType = actionType;
                    // start a timer
                    StopWaitingTimer();
                    waitingTimer = new System.Timers.Timer(10000);
                    waitingTimer.Elapsed += OnHostedVideoWait;
                    waitingTimer.Start();
                }
                else {
                    // A ready link is acted on at once with its stored description and URL, with
                    // no request or timer.
                    LaunchAction(actionType, info.linkDescription, info.urlValue);
                }
            }
        }

        /// <summary>
        /// Asks listener subscribers, through a thread message, to switch to the smallest view
        /// size.
        /// </summary>
        private void OnThumbnailClicked(object s, EventArgs e)
        {
            Logger.DLog("-- OnThumbnailClicked View ---");
            Base.Util.SendNonThreadMessage(new Base.ThreadMessage((int)WM.WM_NOTIFY_SMALLEST_VIEW_SIZE), listener, this);
        }

        /// <summary>
        /// Asks the room page to close this item's content view, identified by item id and the
        /// hosted-video content type.
        /// </summary>
        private void OnCloseClicked(object sender, EventArgs e)
        {
            m_roomPage.OnCloseContentView(m_dbitem.itemID,
              Base.Content.CONTENT_TYPE.CONTENT_TYPE_HOSTED_VIDEO);
        }

        /// <summary>
        /// Markup permission controls the close button and group-item permission controls the tags
        /// label; the tags overlay then updates its own permissions.
        /// </summary>
        public void UpdatePermissions()
        {
            bool closeButtonStatus = m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.wbpMarkup);
            m_buttonClose.IsVisible = closeButtonStatus;

            bool groupItemPermission = m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.wbpGroupItem);
            m_tagLabel.IsVisible = groupItemPermission;
            if (m_tagsKeywordsView != null)
            {
                 m_tagsKeywordsView.UpdatePermissions();
            }
        }

        /// <summary>
        /// Linear scan that returns the first record of the given type, or null when none matches.
        /// </summary>
        private HostedVideoLaunchInfo findLaunchOption(byte aType)
        {
            for (int i = 0; i < launchOptions.Count; ++i)
            {
                HostedVideoLaunchInfo info = launchOptions[i];
                if (info.type == aType)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Parses the data blob in its fixed field order. checkRecordingId is true for
        /// modifications, where a blob for another recording is ignored, and false on first set,
        /// where the id is adopted. The waiting state is cleared before the id check, so even an
        /// ignored blob cancels a pending action.
        /// </summary>
        private void SetData(Base.Content.DBData dbdata, bool checkRecordingId)
        {
            waitingForUrl = false;
            waitingForUrlType = LaunchActionType.NONE;

            Base.ObjectMsg msg = new Base.ObjectMsg(dbdata.blob, dbdata.size, null);
            Guid recordingId = msg.ReadGuid(); // recording id
            if (checkRecordingId) {
                if (recordingId != m_recordingId) {
                    return;
                }
            }
            else {
                m_recordingId = recordingId;
            }

            msg.ReadString(); // url local content key
            String desc = msg.ReadString();
            // An empty description clears the label instead of showing the bare prefix.
            if (desc.Length > 0)
            {
                m_description.Text = AppResources.Label_Description + ":  " + desc;
            }
            else
            {
                m_description.Text = "";
            }

            // Fields this view does not display are read and discarded only to reach the owner
            // name and links.
            msg.ReadInt64(); // time in seconds since 1/1/1970 UTC
            msg.ReadUInt16(); // time in ms;
            msg.ReadString(); // url recording service key
            msg.ReadUInt16(); // GCSID
            msg.ReadUInt16(); // API version
            msg.ReadUInt64(); // room id
            msg.ReadByte(); // status
            msg.ReadByte(); // archived
            m_ownerName.Text = AppResources.HostedVideoOwner + ":  " + msg.ReadString();
            msg.ReadByte(); // extra flags
            // The count is a single byte, so a blob holds at most 255 link records.
            byte linkCount = msg.ReadByte();
            hasTempLink = false;

            // Every option button is reset before reassignment, so buttons filled from earlier
            // data do not linger.
            for (int i = 0; i < m_otherOptions.Count; ++i)
            {
                m_otherOptions[i].Reset();
            }
            hasOtherOptions = false;

            launchOptions.Clear();
            int buttonCount = 0;
            // Each record is type, custom id, description, ready status and URL, read in that
            // order.
            for (int i = 0; i < linkCount; ++i)
            {
                HostedVideoLaunchInfo info = new HostedVideoLaunchInfo();

                info.type = msg.ReadByte(); 
                info.customId = msg.ReadInt32(); 
                info.linkDescription = msg.ReadString();
                info.readyStatus = msg.ReadByte(); 
                info.urlValue = msg.ReadString();

                launchOptions.Add(info);
                // Type-1 records go to the launch button, and every other type fills the next free
                // option button in blob order.
                if (info.type == 1 /* meeting link */)
                {
                    hasTempLink = true;
                }
                else
                {
                    if (!hasOtherOptions)
                    {
                        hasOtherOptions = true;
                    }
                    if (buttonCount < m_otherOptions.Count)
                    {
                        // The button stores i, the record's position in launchOptions, not its
                        // button position, so OnButtonClicked finds the right record.
                        m_otherOptions[buttonCount].SetInfo(i, info.linkDescription);
                        ++buttonCount;
                    }
                }
            }

            // A button is shown only when its m_index is non-negative, which SetInfo assigns from
            // the record index.
            for (int i = 0; i < m_otherOptions.Count; ++i)
            {
                m_otherOptions[i].IsVisible = (m_otherOptions[i].m_index >= 0);
            }

            // The launch button and options change visibility only when a user record exists and
            // IsRunningOnHMT is false; otherwise they keep their current state.
            if (App.s_userRecord != null && !App.IsRunningOnHMT(App.s_userRecord))
            {
                m_buttonLaunch.IsVisible = !m_thumbMode && hasTempLink;
                m_scrollableOptions.IsVisible = !m_thumbMode && hasOtherOptions;
            }
        }

        /// <summary>
        /// A modification of existing data, so the recording id must match the one adopted by
        /// SetItem.
        /// </summary>
        public void OnModifyData(Base.Content.DBData dbdata)
        {
            SetData(dbdata, true);
        }

        /// <summary>
        /// Must run before the handlers that use m_dbitem. The tags label is greyed and disabled
        /// while the tags request is outstanding, and OnSearchTagsResult enables it again.
        /// </summary>
        public void SetItem(Base.Content.DBItem dbitem, Base.Content.DBData dbdata)
        {
            this.m_dbitem = dbitem;
            this.m_dbdata = dbdata;
            m_title.Text = AppResources.Label_Title + ":  " + dbitem.name;
            m_thumbTxt.Text = dbitem.name;

            SetData(dbdata, false);

            bool groupItemPermission = m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.wbpGroupItem);
            m_tagLabel.IsVisible = groupItemPermission;
            if (groupItemPermission)
            {
                if ( m_tagsKeywordsView != null )
                {
                    m_tagLabel.IsEnabled = false;
                    m_tagLabel.TextColor = Color.Gray;
                    Logger.DLog("HostedVideo.SetItem - get search tags. itemID = {0} ", m_dbitem.itemID);
                    m_roomClient.SendGetSearchTags(m_dbitem.itemID);

                    m_tagsKeywordsView.SetItem(dbitem);
                }
            }
        }

        /// <summary>
        /// Swaps Content between the two views and reapplies close-button permission, because
        /// permissions may have changed while the other view was shown.
        /// </summary>
        public void SetThumbnailMode(bool thumbMode)
        {
            m_thumbMode = thumbMode;
            if (thumbMode)
            {
                Content = m_thumbView;
                bool closeButtonStatus = m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.wbpMarkup);
                m_thumbButtonClose.IsVisible = closeButtonStatus;
                m_thumbView.IsVisible = true;
            }
            else
            {
                m_thumbView.IsVisible = false;
                Content = m_contentLayout;
                bool closeButtonStatus = m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.wbpMarkup);
                m_buttonClose.IsVisible = closeButtonStatus ;
                
                if (App.s_userRecord != null && !App.IsRunningOnHMT(App.s_userRecord))
                {
                    // Restores the visibility that SetData computed, which it held back while
                    // thumbnail mode was on.
                    m_buttonLaunch.IsVisible = hasTempLink;
                    m_scrollableOptions.IsVisible = hasOtherOptions;
                }

                m_image.IsVisible = true;
                /* search tags */
                m_tagLabel.IsVisible = m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.wbpGroupItem);
                
                // The 60-unit top padding sits on top of the full layout's 50-unit offset inside
                // the RelativeLayout.
                m_contentLayout.Padding = new Thickness(0, 60, 0, 0);
                m_contentLayout.BackgroundColor = Color.White;
            }
        }

        /// <summary>
        /// A rename updates both the full-view title and the thumbnail text, which SetItem also
        /// sets.
        /// </summary>
        public void SetName(String aNewName)
        {
            m_title.Text = AppResources.Label_Title + ":  " + aNewName;
            m_thumbTxt.Text = aNewName;
        }

        /// <summary>
        /// Ends the disabled state set by SetItem and forwards the result to the tags overlay.
        /// </summary>
        public void OnSearchTagsResult(System.Guid itemId, Dictionary<String, String> tags, List<String> keywords)
        {
            m_tagLabel.IsEnabled = true;
            m_tagLabel.TextColor = Color.FromHex("00b388");
            if (m_tagsKeywordsView != null)
            {
                m_tagsKeywordsView.OnSearchTagsResult(itemId, tags, keywords);
            }
        }

        /// <summary>
        /// Notifications for other items are ignored, and tags are fetched again only with
        /// group-item permission.
        /// </summary>
        public void OnModifySearchTagsNotify(Guid aItemId)
        {
            if (aItemId == m_dbitem.itemID )
            {
                if (m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.wbpGroupItem))
                {
                    Logger.DLog("HostedVideo.OnModifySearchTagsNotify: request tags for item[{0}] ", aItemId.ToString());
                    m_roomClient.SendGetSearchTags(m_dbitem.itemID);
                }
            }
        }

        /// <summary>
        /// Leaves the tags label disabled and grey and hides the overlay, so the user cannot open
        /// the editor.
        /// </summary>
        public void OnNoPermissionForSearchTags(String errorMsg)
        {
            Logger.DLog("HostedVideo.OnNoPermissionForSearchTags: no permission for content tags. disable the Tags label. ");
            m_tagLabel.IsEnabled = false;
            m_tagLabel.TextColor = Color.Gray;
            m_tagsKeywordsView.IsVisible = false;
        }

        /// <summary>
        /// Shows an alert on the room page and tells the tags overlay to stop allowing edits.
        /// </summary>
        public void OnNoPermissionToModifySearchTags(String errorMsg)
        {
            Logger.DLog("HostedVideo.OnNoPermissionToModifySearchTags: no permission to modify tags. show info dialog. ");
            m_roomPage.DisplayAlert(AppResources.Title_ChangesNotSaved,
                                    AppResources.Label_NoPermission,
                                    AppResources.Button_OK);
            if (m_tagsKeywordsView != null)
            {
                m_tagsKeywordsView.DisallowModifyTags();
            }
        }

        #region notification code
        /// <summary>
        /// Subscribers receive thread messages from this view, such as the smallest-view-size
        /// request sent by a thumbnail tap.
        /// </summary>
        public event System.EventHandler<Base.ThreadMessage> listener;

        #endregion
    }

    /// <summary>
    /// One link record parsed by SetData. It starts with zero numbers and empty strings, and a
    /// readyStatus of 0 means its URL must be requested through the room client before use.
    /// </summary>
    public class HostedVideoLaunchInfo
    {
        public HostedVideoLaunchInfo()
        {
            type = 0;
            customId = 0;
            linkDescription = "";
            readyStatus = 0;
            urlValue = "";
        }

        public byte type;
        public Int32 customId;
        public String linkDescription;
        public byte readyStatus;
        public String urlValue;
    }
}
