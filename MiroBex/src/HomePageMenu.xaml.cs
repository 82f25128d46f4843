/*
 * Defines message-name string constants, a list cell for content items, and a content browser
 * panel for a room client. ContentItemView shows roomClient.contentModel in a ListView. Tapping a
 * row asks the client to make that item current, and the back button asks it to navigate up one
 * folder. The panel's Content is a RelativeLayout: children stretched to fill it are tracked by id
 * in m_fullscreenViewIds, and every other child is pinned as a bottom-right thumbnail. Each
 * LayoutChanged event runs doLayout, which refreshes the folder path button, decides whether the
 * shaded box shows, and re-pins the thumbnails to the current size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Base;

namespace MiroBex
{
    /// <summary>
    /// Because the constants are plain strings, a sender and a receiver are paired by the string
    /// value, not by the constant's name.
    /// </summary>
    public class ST // commands between main and subpages
    {
        public const string ChatClicked = "ChatClicked";
        public const string TranslateClicked = "TranslateClicked";
        public const string SettingsClicked = "SettingsClicked";
        public const string MicButtonClicked = "MicButtonClicked";
        public const string MicOnOff = "MicOnOff";
        public const string SpeakerButtonClicked = "SpeakerButtonClicked";
        public const string CallButtonClicked = "CallButtonClicked";
        public const string IdentifyButtonClicked = "IdentifyButtonClicked";
        public const string QRCodeReaderButtonClicked = "QRCodeReaderButtonClicked";
        public const string VisionARGlassesAttached = "VisionARGlassesAttached";
        public const string VisionARButtonClicked = "VisionARButtonClicked";
        public const string USBCameraQRCodeResult = "USBCameraQRCodeResult";
        public const string USBCameraImageReady = "USBCameraImageReady";
        public const string VisionARSingleTap = "VisionARSingleTap";
        public const string VisionARDoubleTap = "VisionARDoubleTap";
        public const string VisionARSwipeDown = "VisionARSwipeDown";
        public const string VisionARSwipeUp = "VisionARSwipeUp";
        public const string VisionARScreenCapture = "VisionARScreenCapture";
        public const string VisionARChatLine = "VisionARChatLine";
        public const string VisionARContentShot = "VisionARContentShot";
        public const string VisionARTaskViewShot = "VisionARTaskViewShot";
        public const string VisionARClearScreen = "VisionARClearScreen";
        public const string CameraButtonClicked = "CameraButtonClicked";
        public const string CameraTurnOnOrOff = "CameraTurnOnOrOff";
        public const string StartRecordingButtonClicked = "StartRecordingButtonClicked";
        public const string PauseRecordingButtonClicked = "PauseRecordingButtonClicked";
        public const string StopRecordingButtonClicked = "StopRecordingButtonClicked";
        public const string BackButtonClicked = "BackButtonClicked";
        public const string CloseVRGButtonClicked = "CloseVRGButtonClicked";
        public const string QuickKeyButtonClicked = "QuickKeyButtonClicked";
        public const string MoreButtonClicked = "MoreButtonClicked";
        public const string AboutButtonClicked = "AboutButtonClicked";
        public const string UploadLogsClicked = "UplaodLogsClicked";
        public const string MenuItemSelected = "MenuItemSelected";
        public const string SwapCameraClicked = "SwapCameraClicked";
        public const string RotateCameraViewClicked = "RotateCameraViewClicked";
        public const string SnapVideoClicked = "SnapVideoClicked";
        public const string ToggleSnapshotSizeClicked = "ToggleSnapshotSize";
        public const string CameraFlashClicked = "CameraFlashClicked";
        public const string ToggleResolution = "ToggleResolution";
        public const string ToggleChatSound = "ToggleChatSound";
        public const string ToggleSpeakerPhone = "ToggleSpeakerPhone";
        public const string ToggleNetworkHealth = "ToggleNetworkHealth";
        public const string CloseApplication = "CloseApplication";
        public const string VideoFileEnded = "VideoFileEnded";
        public const string CloseContentClicked = "CloseContentClicked";
        public const string AudioInterruption = "AudioInterruption";
        public const string ToggleFaceBlurring = "ToggleFaceBlurring";
        public const string Camera_Face_Detect = "Camera_Face_Detect";
        public const string Camera_Snap = "Camera_Snap";
        public const string Camera_Stop = "Camera_Stop";
        public const string Enable_Light = "Enable_Light";
        public const string NeedKeyFrame = "NeedKeyFrame";
        public const string ZoomValueChanged = "ZoomValueChanged";
        public const string ZoomVoiceCmd = "ZoomVoiceCmd";
        public const string MicLevelCmd = "MicLevelCmd";
        public const string IsEditing = "IsEditing";
        public const string ToolChanged = "ToolChanged";
        public const string ColorChanged = "ColorChanged";
        public const string EraseSelected = "EraseSelected";
        public const string EraseAll = "EraseAll";
        public const string Camera_Zoom = "Camera_Zoom";
        public const string Toast = "Toast";
        public const string LocationRequested = "LocationRequested";
        public const string LocationChanged = "LocationChanged";
        public const string Need_AEC = "Need_AEC";
        public const string LoopBackAudioTest = "LoopBackAudioTest";
        public const string UpdateVersion = "UpdateVersion";
        public const string VoiceCommand = "VoiceCommand";
        public const string ApplyContentDesc = "ApplyContentDesc";
        public const string NetworkUnAvailable = "NetworkUnAvailable";
        public const string NetworkAvailable = "NetworkAvailable";
        public const string PhoneStateChanged = "PhoneStateChanged";
        public const string KeyPressedPrevious = "KeyPressedPrevious";
        public const string KeyPressedNext = "KeyPressedNext";
        public const string FeatureUsed = "FeaturedUsed";
        public const string TimerDlgDismissed = "TimerDlgDismissed";
        public const string EnterWithKeyButtonClicked = "EnterWithKeyButtonClicked";
        public const string RequestCameraToastInfo = "RequestCameraToastInfo";
        public const string CameraToastInfo = "CameraToastInfo";
        public const string FaceDetectionNotSupported = "FaceDetectionNotSupported";
        public const string USBCameraDisconnected = "USBCameraDisconnected";
        public const string StartSpeechRecognition = "StartSpeechRecognition";
        public const string SpeechRecognitionResults = "SpeechRecognitionResults";
        public const string MyRoomAttendLinkClicked = "MyRoomAttendLinkClicked";
        public const string RoomFavoriteStausChanged = "RoomFavoriteStausChanged";
        public const string OTAUpdate = "OTAUpdate";
        public const string SetActionButtonToNoiseCapture = "SetActionButtonToNoiseCapture";
        public const string ShareScreen = "ShareScreen";
        public const string ShareScreenStatusChanged = "ShareScreenStausChanged";
        public const string KeyPressed = "KeyPressed";
    }
    /// <summary>
    /// Row template for the content list. It binds to the Name, Type and Image properties of
    /// whatever object the row is bound to.
    /// </summary>
    public class CustomContentCell : ViewCell
    {
        public CustomContentCell()
        {
            // The icon sits at (2,2) and is 36 wide. The name starts at x=40, just right of it,
            // and the type line sits below the name at y=35, inside the 60-high row set by the
            // list.
            var absoluteLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.White
            };

            Label name = new Label();
            name.SetBinding(Label.TextProperty, "Name");
            AbsoluteLayout.SetLayoutBounds(name, new Rectangle(40, 1, 400, 40));
            name.FontSize = 24.0;
            name.TextColor = Color.Black;
            absoluteLayout.Children.Add(name);

            Label type = new Label() { TextColor = Color.Black };
            type.SetBinding(Label.TextProperty, "Type");
            AbsoluteLayout.SetLayoutBounds(type, new Rectangle(50, 35, 200, 25));
            absoluteLayout.Children.Add(type);

            Image image = new Image();
            image.SetBinding(Image.SourceProperty, "Image");
            AbsoluteLayout.SetLayoutBounds(image, new Rectangle(2, 2, 36, 36));
            absoluteLayout.Children.Add(image);

            View = absoluteLayout;
        }
    }

    /// <summary>
    /// Content browser panel with a header and close button, a folder back bar, and the item list.
    /// Overlay views can be stacked on top of it.
    /// </summary>
    class ContentItemView : ContentView
    {
        /// <summary>
        /// Raised by Close after the panel has hidden itself.
        /// </summary>
        public event EventHandler Closed;
        private Xamarin.Forms.ListView contentView;
        private Vclient.RoomClient roomClient;

        /// <summary>
        /// Holds the back arrow and the path button. OnFolderChanged shows it only while a known
        /// folder is open.
        /// </summary>
        private StackLayout contentBackBtnLayout;
        /// <summary>
        /// Its text is replaced with the current folder path by OnFolderChanged.
        /// </summary>
        private Button contentFolderBtn;
        private StackLayout m_stackLayout;
        /// <summary>
        /// Semi-transparent grey square kept in the bottom-right corner. doLayout shows it only
        /// when there is current content that is not the whiteboard-plus-media case.
        /// </summary>
        private BoxView m_boxView;
        /// <summary>
        /// Ids of children added to fill the whole layout. doLayout skips these ids, so only the
        /// thumbnail-style children are repositioned.
        /// </summary>
        private List<Guid> m_fullscreenViewIds;

        public ContentItemView(Vclient.RoomClient aRoomClient)
        {
            roomClient = aRoomClient;

            BackgroundColor = Color.White;

            Label label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Text = Resx.AppResources.Title_Content
            };

            var closeBtn = new ImageButton
            {
                WidthRequest = 24,
                HeightRequest = 24,
                Source = "closeBlack.png",
                StyleId = Resx.AppResources.Voice_CloseView
            };

            // The close button only hides the panel and raises Closed. It does not remove the
            // panel from its parent.
            closeBtn.Clicked += (s, e) => { Close(); };

            var headerLayout = new StackLayout
            {
                BackgroundColor = UiUtils.lightBlue,
                Orientation = StackOrientation.Horizontal,
                Padding = 4,
                Spacing = 6,
                Children = { label, closeBtn }
            };

            var contentFolderBtnLeft = new Button
            {
                ImageSource = "backWhite.png",
                BackgroundColor = Color.Black,
                StyleId = Resx.AppResources.Voice_GoBack
            };
            // The back arrow and the path button share one handler, so tapping either one
            // navigates up a folder.
            contentFolderBtnLeft.Clicked += OnContentFolderButtonClicked;

            contentFolderBtn = new Button
            {
                Text = Resx.AppResources.Button_Back,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                Font = Font.SystemFontOfSize(NamedSize.Large),
                BorderWidth = 1,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            contentFolderBtn.Clicked += OnContentFolderButtonClicked;


            contentBackBtnLayout = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                IsVisible = false,
                Children = { contentFolderBtnLeft, contentFolderBtn }
            };


            contentView = new Xamarin.Forms.ListView();
            contentView.RowHeight = 60;
            // The list is bound to the client's model object as it is right now. If the client
            // later replaces that object, UpdateModel must be called to rebind.
            contentView.ItemsSource = roomClient.contentModel;
            contentView.ItemTemplate = new DataTemplate(typeof(CustomContentCell));
            contentView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                // The tapped row's model is read from SelectedItem, which the list sets before
                // ItemTapped fires.
                Vclient.ContentViewModel model = (Vclient.ContentViewModel)((Xamarin.Forms.ListView)sender).SelectedItem;
                if (model != null)
                {
                    // Asks the client to make the tapped item current, passing UNKNOWN as the
                    // content type.
                    roomClient.SetCurrentContentItem(model.Item.itemID, (byte)Base.Content.CONTENT_TYPE.UNKNOWN, true);
                }
                ((Xamarin.Forms.ListView)sender).SelectedItem = null;
            };

            // Alpha 125 of 255 makes the grey roughly half transparent.
            m_boxView = new BoxView
            {
                Color = Color.FromRgba(84, 84, 84, 125),
                WidthRequest = 320,
                HeightRequest = 320,
                IsVisible = false
            };

            m_stackLayout = new StackLayout
            {
                Padding = 4,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    headerLayout,
                    contentBackBtnLayout,
                    contentView
                }
            };


            // A RelativeLayout is used so views can either stretch to the parent size or sit at
            // fixed constant positions.
            Content = new RelativeLayout();
            m_fullscreenViewIds = new List<Guid>();

            // The stack is added first, so it is drawn beneath the box and any later overlays.
            addView(m_stackLayout);

            // Width and Height are not laid out yet at this point, so this first position is only
            // provisional. doLayout re-pins the box to the bottom-right once LayoutChanged fires.
            addView(m_boxView, Width, Height, thumbit: true);

            // Every size change re-runs doLayout. Thumbnail positions are constants computed from
            // Width and Height, so they must be recomputed whenever those change.
            LayoutChanged += (sender, e) =>
            {
                doLayout();
            };
        }

        /// <summary>
        /// Adds v either as a thumbnail or as a full-size layer. A null view is ignored. A
        /// thumbnail is 200x200, placed 10 units in from the bottom-right of the given _w by _h
        /// area. For example, _w=800 and _h=600 give (590,390). A full-size view tracks the
        /// parent's width and height, and its id is recorded so doLayout leaves it alone.
        /// </summary>
        public void addView(View v, double _w = 0, double _h = 0, bool thumbit = false)
        {
            if (v != null)
            {
                var refView = (RelativeLayout)Content;

                if (thumbit == true)
                {
                    double x = _w;
                    double y = _h;
                    double w = 200;
                    double h = 200;

                    refView.Children.Add(v,
                        Constraint.Constant(x - w - 10),
                        Constraint.Constant(y - h - 10),
                        Constraint.Constant(w),
                        Constraint.Constant(h)
                    );
                }
                else
                {

                    m_fullscreenViewIds.Add(v.Id);
                    refView.Children.Add(
                        v,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height; })
                    );

                }
            }
        }

        /// <summary>
        /// Recomputes everything that depends on client state or panel size. The folder bar is
        /// refreshed first, then the box's visibility is set, and then each non-fullscreen child
        /// other than the stack is re-added with constant bounds and laid out at once.
        /// </summary>
        public void doLayout()
        {
            OnFolderChanged(roomClient.GetContentFolderID());

            var refView = (RelativeLayout)Content;
            double x = 0;
            double y = 0;
            double w = 200;
            double h = 200;

            // The box is hidden when no content is current. It is also hidden when the left pane
            // is a whiteboard and the center pane is video or audio. In every other case it is
            // shown.
            if ((roomClient.GetCurrentContentID() == Guid.Empty) ||
                ((roomClient.m_leftContentType == Base.Content.CONTENT_TYPE.WHITEBOARD &&
                (roomClient.m_centerContentType == Base.Content.CONTENT_TYPE.VIDEO || roomClient.m_centerContentType == Base.Content.CONTENT_TYPE.AUDIO))))
            {
                m_boxView.IsVisible = false;
            }
            else
            {
                m_boxView.IsVisible = true;
            }

            foreach (View v in refView.Children)
            {
                if (v != m_stackLayout && !m_fullscreenViewIds.Contains(v.Id))
                {
                    // The box is 210 square and flush with the corner, while other thumbnails are
                    // 200 square and inset by 5. Each thumbnail therefore sits centered inside the
                    // box with a 5-unit border. For example, with an 800x600 panel the box is at
                    // (590,390) and a thumbnail at (595,395).
                    if (v == m_boxView)
                    {
                        w = 210;
                        h = 210;
                        x = Width - w;
                        y = Height - h;
                    }
                    else
                    {
                        w = 200;
                        h = 200;
                        x = Width - w - 5;
                        y = Height - h - 5;
                    }

                    // Re-adding with new constants updates the stored constraints for later layout
                    // passes.
                    refView.Children.Add(v,
                        Constraint.Constant(x),
                        Constraint.Constant(y),
                        Constraint.Constant(w),
                        Constraint.Constant(h)
                    );

                    // The direct Layout call moves the view immediately, without waiting for the
                    // next layout pass.
                    v.Layout(new Rectangle(x, y, w, h));
                }
            }
        }

        /// <summary>
        /// Removes v from the layout and drops its id from the fullscreen list. An id that was
        /// never recorded is simply not found.
        /// </summary>
        public void removeView(View v)
        {
            if (v != null)
            {
                var refView = (RelativeLayout)Content;

                refView.Children.Remove(v);
                m_fullscreenViewIds.Remove(v.Id);
            }
        }

        /// <summary>
        /// Navigates back from current content folder.
        /// </summary>
        void OnContentFolderButtonClicked(object sender, EventArgs e)
        {
            roomClient.contentNavigateBack();
        }

        /// <summary>
        /// Rebinds the list to the client's current model object, which is needed after the client
        /// swaps in a new collection.
        /// </summary>
        public void UpdateModel()
        {
            contentView.ItemsSource = roomClient.contentModel;
        }

        /// <summary>
        /// Shows the back bar with the folder's full path, or hides it. An empty id or an unknown
        /// folder hides it. The path is built by walking parentID links upward and prepending each
        /// ancestor's name. For example, folder B under A, with A at the top, becomes "A/B" and
        /// then "/A/B". A folder with no parent shows just its name, with no leading slash. If an
        /// ancestor lookup returns null, the walk stops and the path starts at the last ancestor
        /// that was found.
        /// </summary>
        public void OnFolderChanged(Guid folderId)
        {
            if (folderId == Guid.Empty)
            {
                contentBackBtnLayout.IsVisible = false;
                return;
            }
            Base.Content.DBItem newFolder = roomClient.GetItem(folderId);
            if (newFolder != null)
            {
                contentBackBtnLayout.IsVisible = true;
                bool isRoot = false;
                string folderName = newFolder.name;

                Guid parentID = newFolder.parentID;
                while (parentID != Guid.Empty)
                {
                    Base.Content.DBItem folder = roomClient.GetItem(parentID);
                    if (folder == null)
                        break;
                    // The flag is set once any ancestor is found, and it alone decides whether a
                    // leading slash is added.
                    isRoot = true;
                    folderName = folder.name + "/" + folderName;
                    parentID = folder.parentID;
                }
                if (isRoot)
                {
                    folderName = "/" + folderName;
                }

                contentFolderBtn.Text = folderName;
            }
            else
            {
                contentBackBtnLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Only hides the panel and notifies listeners. The list, the overlays and the client state
        /// are left as they are.
        /// </summary>
        public void Close()
        {
            this.IsVisible = false;

            Closed?.Invoke(this, new EventArgs());
        }

        private void OnCloseBtnClicked(object s, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Same behavior as the ItemTapped lambda in the constructor: it selects the tapped item on
        /// the client and clears the list selection.
        /// </summary>
        private void OnContentItemTapped(object sender, ItemTappedEventArgs e)
        {
            Vclient.ContentViewModel model = (Vclient.ContentViewModel)((Xamarin.Forms.ListView)sender).SelectedItem;
            if (model != null)
            {
                roomClient.SetCurrentContentItem(model.Item.itemID, (byte)Base.Content.CONTENT_TYPE.UNKNOWN, true);
            }
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Same behavior as the LayoutChanged lambda in the constructor.
        /// </summary>
        private void OnLayoutChanged(object sender, EventArgs e)
        {
            doLayout();
        }
    }
}
