/*
 * Runs the main list screen of the app. It builds a RelativeLayout with a title bar, three list
 * views (organizations, contacts, rooms), a room-key entry strip and bottom buttons for switching
 * views, then stacks hidden full-size menus, dialogs, a busy overlay and a toast above them. The
 * manager client reports changes through the IVclientManagerInterface callbacks, such as
 * OnRoomModelChanged, OnBuddyListChanged and OnPendingBuddies; these refresh the views, prompt the
 * user and send answers back through m_manager. SetCurrentView keeps the visible list, title,
 * bottom buttons and voice help in step. Dialogs are created on demand and are treated as open
 * while their field is non-null. When focus state is shown, keyboard navigation moves through
 * m_viewsTabOrder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

using Vclient;
using System.Threading.Tasks;
using System.Threading;
using Base;
using MyRoomUtil;

namespace MiroBex
{
    /// <summary>
    /// Page object that the manager client calls back into. Dispose detaches it from the manager
    /// and disposes the three list views, so the page must not receive callbacks after that.
    /// </summary>
    public class HomePage : ContentPage, IVclientManagerInterface, IKeysGesturesHandler, IDisposable
    {
        /// <summary>
        /// Set from outside. When true, OnRoomModelChanged does not auto-enter an organization's
        /// only room. It is read nowhere else.
        /// </summary>
        public bool DoNotAutoEnterRoom;

        /// <summary>
        /// True until the first VRG room model change has been handled. OnViewBtnClicked sets it
        /// back to true when the user returns to organizations, which allows one more auto-enter.
        /// It also stops UpdateHelpCommandList from refreshing the rooms list before the first
        /// change arrives.
        /// </summary>
        private bool m_isFirstRoomsChange = true;
        /// <summary>
        /// Only the first buddy list change may switch automatically to the contacts view for
        /// pending chats. Every later change leaves the current view alone.
        /// </summary>
        private bool m_isFirstBuddiesChange = true;
        /// <summary>
        /// Re-entry guard for HandlePendingUsers. The loop awaits alerts, so further
        /// OnPendingBuddies calls can arrive while it is still running. Those calls are ignored
        /// until the loop finishes.
        /// </summary>
        private bool m_handlingPending;
        private bool disposedValue;

        private Dictionary<string, string> m_uploadLogDetails = new Dictionary<string, string>();

        private ManagerClient m_manager;
        private Label m_labelTitle;
        private Button m_btnAppMenu;
        private Button m_btnContextMenu;
        private Button m_btnChangeStatus;
        private OrganizationsListView m_orgsView;
        private ContactsListView m_contactsView;
        /// <summary>
        /// This and the next three dialogs stay null while closed. Each is created when it is first
        /// shown and set back to null by its Closed handler, and OnBackButtonPressed uses non-null
        /// to mean "open".
        /// </summary>
        private AddContactDialog m_addContactDialog;
        private AddContactGroupDialog m_addContactGroupDialog;
        private RenameGroupDialog m_renameGroupDialog;
        private ContactProfileDialog m_contactProfileDialog;
        private RoomsListView m_roomsView;
        private EnterWithRoomKeyView m_enterWithKeyView;
        private StackLayout m_viewButtonsLayout;
        private Button m_btnContactsView;
        private Button m_btnRoomsView;
        private Button m_btnOrganizationsView;
        private AppMenu m_appMenu;
        private ContextMenu m_contextMenu;
        private ContactsGroupSelectionDialog m_moveToGroupMenu;
        private ChangeStatus m_changeStatusDialog;
        private RelativeLayout m_mainLayout;
        private VoiceCommandMgr m_vcMgr;
        /// <summary>
        /// Holds whichever of m_orgsView, m_contactsView or m_roomsView is showing. It is null
        /// until the constructor's first SetCurrentView call. Code throughout compares it by
        /// reference to pick the behaviour for the current view.
        /// </summary>
        private View m_currentListView;
        private Button m_btnHiddenCloveVRGPlaceholder_unused_guard = null;
        /// <summary>
        /// The three hidden 1x1 buttons exist only when m_isHMT1 or m_isDigiLens is set, and are
        /// null otherwise. Their StyleId carries a voice command phrase, and Reload reassigns it
        /// under that same condition.
        /// </summary>
        private Button m_btnHiddenCloseVRG;
        private Button m_btnHiddenShowAbout;
        private Button m_btnHiddenOpenAbout;
        private bool m_isHMT1;
        private bool m_isDigiLens;
        /// <summary>
        /// One-shot timeout for a device registration key request made from the organizations view.
        /// It is null whenever no timeout is pending.
        /// </summary>
        private Timer m_timerGettingDevRegKey;
        /// <summary>
        /// Timeout in seconds. StartGettingDevRegKeyTimer passes it through TimeSpan.FromSeconds,
        /// giving 20 seconds.
        /// </summary>
        private const int M_TIME_LIMIT_GETTING_DEV_REG_KEY = 20;
        /// <summary>
        /// True from OnGetDeviceRegistrationKey (organizations view path) until the key arrives or
        /// the timeout fires. While it is set, OnRoomModelChanged asks for the key instead of
        /// handling rooms.
        /// </summary>
        private bool m_isGettingDevRegKeyInOrgsView;
        private StackLayout m_spinningIndicatorView;
        private Label m_labelInfoMsg;
        private Frame m_infoMsg;
        /// <summary>
        /// The view or menu that currently receives key presses. When it is null, the next key
        /// press only sets the initial focus.
        /// </summary>
        private View m_viewWithKeyboardFocus;
        /// <summary>
        /// MoveFocus cycles through the views in this list, and it wraps at both ends.
        /// </summary>
        private List<View> m_viewsTabOrder;

        /// <summary>
        /// Builds the whole UI eagerly. Each overlay is added to m_mainLayout after the main
        /// screen, so it sits above it in z-order, and each starts hidden. The constructor ends by
        /// showing the rooms view, then sets up focus handling when App.IsShowFocusState is on.
        /// </summary>
        public HomePage(ManagerClient aManager)
        {
            m_manager = aManager;
            // Routes manager callbacks to this page. Dispose passes null to undo it.
            m_manager.SetVclientInterface(this);
            m_isHMT1 = App.IsRunningOnHMT(App.s_userRecord);
            m_isDigiLens = App.IsRunningOnDigiLens(App.s_userRecord);

            m_handlingPending = false;

            // Create layout
            m_btnAppMenu = new Button
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UiUtils.imageBtnWidth,
                HeightRequest = UiUtils.imageBtnHeight,
                ImageSource = "appMenuWhite.png",
                StyleId = MiroBex.Resx.AppResources.Voice_AppMenu
            };
            // Opening the app menu also gives it keyboard focus (see OnAppMenuClicked).
            m_btnAppMenu.Clicked += OnAppMenuClicked;

            m_labelTitle = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                FontSize = UiUtils.FontSizeLarge,
                Text = Util.APP_SHORTTITLE
            };

            m_btnContextMenu = new Button
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UiUtils.imageBtnWidth,
                HeightRequest = UiUtils.imageBtnHeight,
                ImageSource = "more.png",
                StyleId = MiroBex.Resx.AppResources.Voice_MoreMenu
            };
            m_btnContextMenu.Clicked += OnContextMenuClicked;

            // The presence status button is hidden in VRG mode, where presence is not changed from
            // this page.
            m_btnChangeStatus = new Button
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UiUtils.imageBtnWidth,
                HeightRequest = UiUtils.imageBtnHeight,
                ImageSource = "statusAvailable.png",
                IsVisible = !Util.IsVRG
            };
            m_btnChangeStatus.Clicked += OnChangeStatusClicked;

            // The child order matters. The hidden voice buttons are later inserted at Count - 2,
            // which keeps them in front of the status and context menu buttons.
            StackLayout titleLayout = new StackLayout
            {
                BackgroundColor = UiUtils.draroroSlate,
                Orientation = StackOrientation.Horizontal,
                Padding = 4,
                Spacing = 6,
                Children = { m_btnAppMenu, m_labelTitle, m_btnChangeStatus, m_btnContextMenu }
            };

            // Conctact Group list, Contact list & Room view
            m_orgsView = new OrganizationsListView(m_manager) { IsVisible = false };
            m_contactsView = new ContactsListView(m_manager, this) { IsVisible = false };
            m_addContactDialog = null;
            m_addContactGroupDialog = null;
            m_renameGroupDialog = null;
            m_contactProfileDialog = null;
            m_roomsView = new RoomsListView(m_manager, this) { IsVisible = false };

            // Enter with Room key
            m_enterWithKeyView = new EnterWithRoomKeyView(m_manager);

            // Bottom section to change views
            double fontSizeView = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            // The three view buttons share one click handler, which tells them apart by reference.
            m_btnOrganizationsView = new Button
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.None,
                FontSize = fontSizeView,
                Text = MiroBex.Resx.AppResources.Title_Organizations
            };
            m_btnOrganizationsView.Clicked += OnViewBtnClicked;

            // Contacts starts with the selected style (green and bold), but SetCurrentView
            // recomputes the colours and fonts of these buttons for the real current view.
            m_btnContactsView = new Button
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = UiUtils.draroroGreen,
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSizeView,
                Text = MiroBex.Resx.AppResources.Label_Contacts
            };
            m_btnContactsView.Clicked += OnViewBtnClicked;

            m_btnRoomsView = new Button
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.None,
                FontSize = fontSizeView,
                Text = MiroBex.Resx.AppResources.Title_Rooms
            };
            m_btnRoomsView.Clicked += OnViewBtnClicked;

            // The bottom strip of view buttons. In VRG mode SetCurrentView hides or shows the
            // whole strip.
            m_viewButtonsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Children = { m_btnOrganizationsView, m_btnContactsView, m_btnRoomsView }
            };

            // Page content from top to bottom: title bar, the list area with the three views
            // stacked, key entry, view buttons, and a 4-unit transparent spacer.
            StackLayout mainScreen = new StackLayout
            {
                Spacing = 2,
                BackgroundColor = Color.White,
                Children = {
                    titleLayout,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Padding = 2,
                        Children = { m_orgsView, m_contactsView, m_roomsView }
                    },
                    m_enterWithKeyView,
                    m_viewButtonsLayout,
                    new BoxView { HeightRequest = 4, BackgroundColor = Color.Transparent },    // line at the bottom
                }
            };

            m_mainLayout = new RelativeLayout() { BackgroundColor = Color.White };

            // IF not using RelativeLayout, then ContactsList will not show up unless mainScreen is in ScrollView (require to relauch Client)
            if (!m_isHMT1)
            {
                // The scroll view and its content are both bound to the RelativeLayout's Height.
                // Both therefore track the page height instead of growing with the list.
                ScrollView scrollView = new ScrollView { VerticalOptions = LayoutOptions.Fill, Content = mainScreen };
                scrollView.SetBinding(VisualElement.HeightRequestProperty, new Binding { Source = m_mainLayout, Path = "Height" });
                mainScreen.SetBinding(VisualElement.HeightRequestProperty, new Binding { Source = m_mainLayout, Path = "Height" });

                m_mainLayout.Children.Add(scrollView,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }
            else
            {
                // When m_isHMT1 is set, the main screen is placed directly without a ScrollView.
                m_mainLayout.Children.Add(mainScreen,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }

            // Full-page overlay, hidden until the app menu button is pressed. OnAppMenuClicked
            // raises it to the top before use.
            m_appMenu = new AppMenu { IsVisible = false };
            m_appMenu.MenuItemSelected += OnAppMenuItemSelected;
            m_mainLayout.Children.Add(m_appMenu,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            // Full-page context menu overlay. Its items are rebuilt from the current view every
            // time it opens.
            m_contextMenu = new ContextMenu { IsVisible = false };
            m_contextMenu.MenuItemSelected += OnContextMenuItemSelected;
            m_mainLayout.Children.Add(m_contextMenu,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            // Group picker used by the contact profile's "move to group" action.
            // OnMoveToGroupMenuItemSelected reads the chosen group name.
            m_moveToGroupMenu = new ContactsGroupSelectionDialog { IsVisible = false };
            m_moveToGroupMenu.ItemSelected += OnMoveToGroupMenuItemSelected;
            m_mainLayout.Children.Add(m_moveToGroupMenu,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            // Bound to the page's own IsBusy through BindingContext = this, so setting IsBusy
            // starts or stops the spinner.
            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                Color = UiUtils.draroroGreen,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                BindingContext = this
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            m_spinningIndicatorView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = UiUtils.Black50transparency,
                BindingContext = this,
                Children = { activityIndicator }
            };
            // The dimmed overlay is visible exactly while IsBusy is true, and it covers the whole
            // page. OnGetDeviceRegistrationKey sets IsBusy, and the key-received or timeout paths
            // clear it.
            m_spinningIndicatorView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
            m_mainLayout.Children.Add(m_spinningIndicatorView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            // Info msg. show when saving Contact or Contact Group   
            m_labelInfoMsg = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = UiUtils.FontSizeBody
            };
            // Toast frame used by ShowInfoMsg. It is hidden until a message is shown.
            m_infoMsg = new Frame()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = UiUtils.draroroDarkBlue,
                HasShadow = false,
                BorderColor = Color.White,
                CornerRadius = 20.0f,
                Padding = new Thickness(14, 6),
                Content = m_labelInfoMsg,
                IsVisible = false
            };
            // The toast's bounds are the full width and the top 75 percent of the page height,
            // e.g. 600 of an 800-unit-high page.
            m_mainLayout.Children.Add(m_infoMsg,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height * .75; }));

            // A voice command manager and the hidden voice-only buttons are created only when one
            // of these two device flags is set.
            if (m_isHMT1 || m_isDigiLens)
            {
                // m_vcMgr stays null on other devices. UpdateHelpCommandList uses it only when
                // m_isHMT1 is set, which this branch covers.
                m_vcMgr = new VoiceCommandMgr(this, true);

                m_btnHiddenCloseVRG = new Button
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = "hf_no_number|" + MiroBex.Resx.VoiceCommands.VC_CloseVRG
                };
                // Voice "close" saves the rooms view's collapsed groups first, so that state
                // survives the exit.
                m_btnHiddenCloseVRG.Clicked += (s, e) =>
                {
                    m_roomsView?.SaveCollapsedGroupList();
                    ((App)Application.Current).exitApplication();
                };
                // Title bar children are [app menu, title, status, context]. Count - 2 is 2, so
                // the button lands before the status button. Each later insert again goes just
                // before status, giving [app menu, title, close, about, open about, status,
                // context].
                titleLayout.Children.Insert(titleLayout.Children.Count - 2, m_btnHiddenCloseVRG);

                m_btnHiddenShowAbout = new Button
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = "hf_no_number|" + MiroBex.Resx.VoiceCommands.VC_About
                };
                // Two different voice phrases both open the About page.
                m_btnHiddenShowAbout.Clicked += (s, e) => { OnShowAboutPage(); };
                titleLayout.Children.Insert(titleLayout.Children.Count - 2, m_btnHiddenShowAbout);

                m_btnHiddenOpenAbout = new Button
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = "hf_no_number|" + MiroBex.Resx.AppResources.Voice_OpenAbout
                };
                m_btnHiddenOpenAbout.Clicked += (s, e) => { OnShowAboutPage(); };
                titleLayout.Children.Insert(titleLayout.Children.Count - 2, m_btnHiddenOpenAbout);
            }

            // The RelativeLayout becomes the page content. Dialog code later casts Content back to
            // RelativeLayout.
            Content = m_mainLayout;
            AdjustForStatusBar();

            // m_currentListView is still null here, so this first call always runs and sets
            // visibility, title and buttons.
            SetCurrentView(m_roomsView);

            if (App.IsShowFocusState)
            {
                // These handlers drop focus from buttons that take focus on their own while they
                // are not m_viewWithKeyboardFocus.
                m_btnAppMenu.Focused += OnButtonFocused;
                m_btnContextMenu.Focused += OnButtonFocused;
                m_enterWithKeyView.m_btnNext.Focused += OnButtonFocused;
                // When the app menu hides, OnMenuPropertyChanged returns keyboard focus to the app
                // menu button.
                m_appMenu.PropertyChanged += OnMenuPropertyChanged;

                // The tab order exists only when focus state is shown. SetFocus(View) uses it
                // without a null check, so it needs this mode.
                m_viewsTabOrder = new List<View>();
                // The first entry is the rooms view, which SetCurrentView has just made current.
                // SetFocus() focuses index 0 first.
                m_viewsTabOrder.Add(m_currentListView);
                m_viewsTabOrder.Add(m_btnAppMenu);
            }

            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetHasBackButton(this, false);
        }

        /// <summary>
        /// Called when the room list changes. It refreshes the rooms view, then in VRG mode may
        /// request a pending device key, auto-enter a single room or re-enter after a reconnect;
        /// outside VRG it only re-enters after a reconnect. Unless a room was auto-entered, it
        /// checks for updates and asks about each room access offer. It ends by telling App the
        /// rooms list is in. Because this is async void, callers cannot wait for the offer prompts
        /// to finish.
        /// </summary>
        public async void OnRoomModelChanged()
        {
            Logger.DLog("HomePage - room model changed - m_isFirstRoomsChange? {0}, DoNotAutoEnterRoom? {1}, m_isGettingDeviceRegistrationKey? {2} ",
                        new Object[]{m_isFirstRoomsChange, DoNotAutoEnterRoom, m_isGettingDevRegKeyInOrgsView});

            bool autoEnterOnlyRoom = false;
            m_roomsView.UpdateList();
            // Refreshing the list can lose focus inside it, so focus is set again if the rooms
            // view held it.
            if (App.IsShowFocusState && m_viewWithKeyboardFocus == m_roomsView)
            {
                m_roomsView.SetFocus();
            }

            if (Util.IsVRG)
            {
                App theApp = ((App)Application.Current);

                // if waiting for getting device registration key, get the key now
                if (m_isGettingDevRegKeyInOrgsView)
                {
                    Logger.DLog("HomePage - room model changed - get additional device registration key ");
                    theApp.GetAdditionalDeviceRegistrationKey();
                    return;
                }

                SetCurrentView(m_roomsView);
                await Task.Delay(TimeSpan.FromMilliseconds(250));       // Need the delay to set the title of the page correctly
                SetTitleText(m_roomsView.Title());

                // after enter org, VM will automatically enter room if user only have 1 room
                if (m_isFirstRoomsChange && !DoNotAutoEnterRoom &&
                    m_manager.roomModel != null && m_manager.roomModel.Count == 1 && m_manager.offeredRooms.Count == 0)
                {
                    autoEnterOnlyRoom = true;
                    m_roomsView.EnterRoom(m_manager.roomModel[0].roomRecord);
                }
                else if (App.m_IsReconnect)
                {
                    Logger.DLog("HomePage - reconnecting. CurrentRoomId[{0}], CurrentRoomKey[{1}] ", new object[] { m_manager.userRecord.CurrentRoomId, m_manager.userRecord.CurrentRoomKey });
                    // retry to enter a room using room key if a key entering or quick room key was used to enter the room. otherwise use rid.
                    if (m_manager.userRecord.roomEnterType == Util.RoomEnterType.KEY_ENTER && !String.IsNullOrWhiteSpace(m_manager.userRecord.CurrentRoomKey))
                    {
                        // no password
                        m_manager.SendEnterByKey(0, m_manager.userRecord.CurrentRoomKey, m_manager.userRecord.OldLogonToken, m_manager.userRecord.OldRoomToken);
                    }
                    else if (m_manager.userRecord.CurrentRoomId != 0)
                    {
                        m_manager.SendEnterRoom(0, m_manager.userRecord.CurrentRoomId, m_manager.userRecord.OldRoomToken);
                    }
                }

                // Cleared only on the VRG path, so auto-enter happens at most once per
                // organization visit.
                m_isFirstRoomsChange = false;
            }
            else
            {
                // In NonOrg mode, only reconnect to current room; after initial login, go the User's Org.
                Logger.DLog("HomePage - App.m_IsReconnect? {0}, CurrentRoomId[{1}] ", new Object[] { App.m_IsReconnect, m_manager.userRecord.CurrentRoomId });
                // A CurrentRoomId of 0 means there is no room to return to, so nothing is sent.
                if (App.m_IsReconnect && m_manager.userRecord.CurrentRoomId != 0)
                {
                    m_manager.SendEnterRoom(0, m_manager.userRecord.CurrentRoomId, m_manager.userRecord.OldRoomToken);
                }
            }

            // Skipped after an auto-enter, so the user is not prompted while already entering a
            // room.
            if (!autoEnterOnlyRoom)
            {
                ((App)Application.Current).CheckUpdateAvailable();

                // Prompt to accept "Offer Room Access" if there's any
                if (m_manager.offeredRooms.Count > 0)
                {
                    // Offers are prompted one at a time. Each alert is awaited before the next
                    // starts, and a yes or no response is sent for every offered room id.
                    for (int i = 0; i < m_manager.offeredRooms.Count; i++)
                    {
                        RoomRecord rec = m_manager.offeredRooms[i];
                        string orgName = rec.GetSetting("OwnerDescription");
                        string aStrDisplay = string.Format(MiroBex.Resx.AppResources.Label_RoomAccessOffer, rec.roomName, orgName);
                        if (await DisplayAlert(string.Empty, aStrDisplay, MiroBex.Resx.AppResources.Button_Yes, MiroBex.Resx.AppResources.Button_No))
                        {
                            m_manager.SendOfferRoomResponse(rec.rid, (ushort)Util.YesNo.YES);
                            Logger.Log(LogSeverity.INFO, LogCategory.ROOM, "Offer Room Access accepted");
                        }
                        else
                        {
                            m_manager.SendOfferRoomResponse(rec.rid, (ushort)Util.YesNo.NO);
                            Logger.Log(LogSeverity.INFO, LogCategory.ROOM, "Offer Room Access declined");
                        }
                    }
                }
            }

            ((App)Application.Current).OnRoomsList();
        }
        
        /// <summary>
        /// Called when the buddy list changes. It refreshes the contacts list and any open profile,
        /// then notifies App. Only on the first change, and only when this page is on top and chats
        /// are pending, does it jump to the contacts view after a delay.
        /// </summary>
        public void OnBuddyListChanged()
        {
            Logger.DLog("HomePage - buddy list changed ");
            m_contactsView.UpdateList();

            // An open profile is refreshed in place so its details match the new list.
            if (m_contactProfileDialog != null && m_contactProfileDialog.IsVisible)
            {
                m_contactProfileDialog.UpdateProfileDetails();
            }

            ((App)Application.Current).OnBuddyListChanged();

            // The cast assumes MainPage is a NavigationPage. The switch happens only when this
            // page is the one currently shown.
            if (((NavigationPage)Application.Current.MainPage).CurrentPage == this &&
                m_isFirstBuddiesChange && m_contactsView.HasPendingChats())
            {
                // After a 1-second delay the work is marshalled back to the UI thread, because
                // ContinueWith runs on a pool thread. The ringtone plays only if it is enabled in
                // freshly loaded settings.
                Task.Delay(TimeSpan.FromMilliseconds(1000))
                    .ContinueWith(_ => Device.BeginInvokeOnMainThread(() =>
                    {
                        SetCurrentView(m_contactsView);
                        IVSettings settings = VSettings.load(false);

                        Logger.DLog("HomePage - show Contacts view. play chat sound? {0} ", new object[] { settings.IsRingtoneEnabled });
                        if (settings.IsRingtoneEnabled)
                            BaseDevice.CreateNewInstance().PlayRingtone();
                    }));
            }

            // Cleared whether or not the switch happened, so later buddy changes never switch
            // views by themselves.
            m_isFirstBuddiesChange = false;
        }

        /// <summary>
        /// Starts the pending-buddy prompt loop unless one is already running.
        /// </summary>
        public void OnPendingBuddies()
        {
            Logger.DLog("HomePage - pending buddies ");
            if (!m_handlingPending)
            {
                HandlePendingUsers();
            }
        }

        /// <summary>
        /// Works through pendingList from the last index to the first, over the count read at the
        /// start. A pending delete is removed locally and on the server without asking. A decline
        /// is removed, the delete is sent, then the user is told. An approval request asks the
        /// user, sends the answer and then removes the entry locally. Any other state is left as
        /// is.
        /// </summary>
        private async void HandlePendingUsers()
        {
           m_handlingPending = true;
           int count = m_manager.buddyRecord.pendingList.Count;

           for (int i = count - 1; i >= 0; i--)
            {
                Buddy u = m_manager.buddyRecord.pendingList[i];
                ulong buddyId = u.buddyId;
                ulong grpId = u.groupId;
                if (null != u)
                {
                    Util.PendingBuddyState pState = u.pendingState;
                    if (pState == Util.PendingBuddyState.BUDDY_PENDING_DELETE)
                    {
                        m_manager.buddyRecord.DeletePendingBuddy(buddyId);
                        m_manager.SendDeleteBuddy(buddyId);
                    }
                    else if(pState == Util.PendingBuddyState.BUDDY_PENDING_DECLINED)
                    {
                        m_manager.buddyRecord.DeletePendingBuddy(buddyId);
                        string aStrDisplay = string.Format(MiroBex.Resx.AppResources.Label_PendingDeclined, u.displayName);
                        m_manager.SendDeleteBuddy(buddyId);
                        await DisplayAlert(string.Empty, aStrDisplay, MiroBex.Resx.AppResources.Button_OK);
                    }
                    else if (pState == Util.PendingBuddyState.BUDDY_PENDING_APPROVAL)
                    {
                        string aStrDisplay = string.Format(MiroBex.Resx.AppResources.Label_PendingAsked, u.displayName);
                        bool ret = await DisplayAlert(string.Empty, aStrDisplay, MiroBex.Resx.AppResources.Button_Yes, MiroBex.Resx.AppResources.Button_No);
                        m_manager.SendAddBuddyResp(buddyId, ret);
                        m_manager.buddyRecord.DeletePendingBuddy(buddyId);
                    }
                }
            }

            // Cleared only after every awaited alert has finished, so new OnPendingBuddies calls
            // are accepted again from here on.
            m_handlingPending = false;
        }

        /// <summary>
        /// Search results matter only to an open add-contact dialog. With no dialog open, the
        /// result is dropped.
        /// </summary>
        public void OnBuddySearchSuccess(UInt64 aBuddyId, String aName, String aPresence, String aEmail, String aCompany, UInt64 aImageTimestamp)
        {
            if(m_addContactDialog != null)
            {
                m_addContactDialog.OnBuddySearchSuccess(aBuddyId, aName, aPresence, aEmail, aCompany, aImageTimestamp);
            }
        }
        /// <summary>
        /// Same forwarding rule as OnBuddySearchSuccess: a failure with no add-contact dialog open
        /// is dropped.
        /// </summary>
        public void OnBuddySearchFailed(String aEmail)
        {
            if (m_addContactDialog != null)
            {
                m_addContactDialog.OnBuddySearchFailed(aEmail);
            }
        }
        public void OnRoomKeys(RoomRecord theRoom, Util.RoomKeyType keyType)
        {
        }

        /// <summary>
        /// Quick-key results are passed straight on to App.
        /// </summary>
        public void OnQuickKey(ulong rid, string key, Util.RoomKeyType type)
        {
            ((App)Application.Current).OnQuickKey(rid, key, type);
        }

        /// <summary>
        /// Refreshes the organizations list. It switches to that list only when the user has more
        /// than one organization; with one, the current view stays.
        /// </summary>
        public void RefreshOrganizationsList()
        {
            Logger.DLog("HomePage - refresh orgs list");
            m_orgsView.RefreshList();
            if (m_manager.organizations.Count > 1)
            {
                SetCurrentView(m_orgsView);
            }
        }

        public bool IsShowingOrganizationsView()
        {
            return m_currentListView == m_orgsView;
        }
        
        /// <summary>
        /// Reassigns texts taken from the resource strings to the buttons, the menus and any
        /// dialogs that exist. In VRG mode it also resets the title and the voice phrases.
        /// </summary>
        public void Reload()
        {
            m_btnContactsView.Text = MiroBex.Resx.AppResources.Label_Contacts;
            m_btnRoomsView.Text = MiroBex.Resx.AppResources.Title_Rooms;

            m_enterWithKeyView.Reload();
            m_appMenu.Reload();
            m_contextMenu.Reload();
            m_changeStatusDialog?.Reload();
            m_contactProfileDialog?.Reload();
            m_moveToGroupMenu?.Reload();

            if (Util.IsVRG)
            {
                // The rooms title is reset only while an organization name is known. Otherwise the
                // title keeps its current text.
                if (m_currentListView == m_orgsView)
                {
                    SetTitleText(MiroBex.Resx.AppResources.Title_Organizations);
                }
                else if (m_currentListView == m_roomsView && !string.IsNullOrEmpty(m_manager.userRecord.organizationName))
                {
                    SetTitleText(m_roomsView.Title());
                }

                // The voice buttons' StyleIds hold resource text, so they are rebuilt here and the
                // voice help list is regenerated to match.
                if (m_isHMT1 || m_isDigiLens)
                {
                    m_btnAppMenu.StyleId = MiroBex.Resx.AppResources.Voice_AppMenu;
                    m_btnContextMenu.StyleId = MiroBex.Resx.AppResources.Voice_MoreMenu;

                    m_btnHiddenCloseVRG.StyleId = "hf_no_number|" + MiroBex.Resx.VoiceCommands.VC_CloseVRG;
                    m_btnHiddenShowAbout.StyleId = "hf_no_number|" + MiroBex.Resx.VoiceCommands.VC_About;
                    m_btnHiddenOpenAbout.StyleId = "hf_no_number|" + MiroBex.Resx.AppResources.Voice_OpenAbout;

                    UpdateHelpCommandList();
                }
            }
        }

        /// <summary>
        /// Shows a toast for about 3 seconds. It raises the frame to the top of the layout, then
        /// hides and lowers it after the delay. Each call schedules its own hide, so a second call
        /// inside those 3 seconds changes the text and is still hidden at the first call's 3-second
        /// mark.
        /// </summary>
        public void ShowInfoMsg(string msg)
        {
            if (m_infoMsg != null && m_labelInfoMsg != null)
            {
                m_labelInfoMsg.Text = msg;

                m_infoMsg.IsVisible = true;
                m_mainLayout.RaiseChild(m_infoMsg);

                Task.Delay(TimeSpan.FromMilliseconds(3000))
                    .ContinueWith(_ => Device.BeginInvokeOnMainThread(() =>
                    {
                        m_infoMsg.IsVisible = false;
                        m_mainLayout.LowerChild(m_infoMsg);
                    }));
            }
        }

        /// <summary>
        /// Acts only when a key request from the organizations view is pending. It stops the
        /// timeout and clears the busy overlay. If the organizations view is still showing, it logs
        /// back out of the organization that OnGetDeviceRegistrationKey logged on to.
        /// </summary>
        public void OnDeviceRegistrationKeyReceived()
        {
            if (m_isGettingDevRegKeyInOrgsView)
            {
                StopGettingDevRegKeyTimer();
                m_isGettingDevRegKeyInOrgsView = false;
                IsBusy = false;

                if (m_currentListView == m_orgsView)
                {
                    Logger.DLog("HomePage - device registration key received - log out of org ");
                    ((App)Application.Current).LogoutOfOrganization();
                }
            }
        }

        /// <summary>
        /// Sizes the app menu from the page's shorter side: 0.75 of it on phones, 0.65 elsewhere.
        /// For example, a 400 x 700 phone page gives a 300-unit menu.
        /// </summary>
        private void OnAppMenuClicked(object sender, EventArgs e)
        {
            SwipeMenuView.CloseSwipeMenuView();
            double width = Width;
            double height = Height;
            double shortestSize = width < height ? width : height;
            double ratio = Device.Idiom == TargetIdiom.Phone ? 0.75 : 0.65;
            width = shortestSize * ratio;
            m_appMenu.SetDesiredWidth(width);
            m_appMenu.IsVisible = true;
            m_mainLayout.RaiseChild(m_appMenu);
            // Focus moves from the button to the menu, so OnButtonFocused will not fight the
            // change and key presses reach the menu.
            m_btnAppMenu.Unfocus();

            m_viewWithKeyboardFocus = m_appMenu;
            m_appMenu.SetFocus();
        }

        /// <summary>
        /// Menu items are identified by their localized text, so these comparisons must use the
        /// same resource strings the menu displays.
        /// </summary>
        private void OnAppMenuItemSelected(object sender, AppMenu.MenuItemSelectedEventArgs e)
        {
            Logger.DLog("HomePage - App menu item selected = {0}", new object[] { e.MenuItemText });
            // Collapsed room groups are saved before any action, because several of these actions
            // leave the page or end the app.
            m_roomsView.SaveCollapsedGroupList();

            if (e.MenuItemText == MiroBex.Resx.AppResources.Label_LogOut)
            {
                OnLogOut();
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_CloseVRG)
            {
                // On Android "close" exits the app. On other platforms it logs out instead.
                if (Device.RuntimePlatform == "Android")
                    ((App)Application.Current).exitApplication();
                else
                    OnLogOut();
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Title_Settings)
            {
                OnShowSettingsPage();
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_OnlineHelp)
            {
                ((App)Application.Current).LaunchOnlineHelp();
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_UploadLogs)
            {
                OnShowUploadLogsPage();
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_About)
            {
                OnShowAboutPage();
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_MyRoomPortal && m_manager != null)
            {
                // Sent only when a manager is present. The URL reply arrives later through the
                // manager.
                m_manager.SendGetUrlForLongItem(0, (ushort)Util.UrlList.MYROOM_PORTAL);
            }
        }

        /// <summary>
        /// Closes any open swipe menu, rebuilds the items for the current view and raises the
        /// context menu.
        /// </summary>
        private void OnContextMenuClicked(object sender, EventArgs e)
        {
            SwipeMenuView.CloseSwipeMenuView();
            SetContextMenutItems(m_currentListView);
            m_contextMenu.IsVisible = true;
            m_mainLayout.RaiseChild(m_contextMenu);
        }

        /// <summary>
        /// Dispatches on the selected item's localized text. The Show/Hide pairs both call one
        /// toggle, because SetContextMenutItems picked which label to show from the current state.
        /// </summary>
        private void OnContextMenuItemSelected(object sender, ContextMenu.MenuItemSelectedEventArgs e)
        {
            Logger.DLog("HomePage - Context menu item selected = {0}", new object[] { e.MenuItemText });
            if (e.MenuItemText == MiroBex.Resx.AppResources.Label_GetDeviceRegistrationKey)
            {
                // Called with null sender and args, so the handler decides between the
                // organization logon path and the direct path only from m_currentListView.
                OnGetDeviceRegistrationKey(null, null);
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_AddContact)
            {
                // New contacts from the context menu go into the first contact group.
                UInt64 grpId = m_manager.buddyRecord.getFirstGroupId();
                OnAddContact(grpId);
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_AddContactGroup)
            {
                // Only one add-group dialog can exist. A second selection while it is open does
                // nothing.
                if (m_addContactGroupDialog == null)
                {
                    m_addContactGroupDialog = new AddContactGroupDialog();
                    m_addContactGroupDialog.Closed += OnAddContactGroupDialogClosed;
                    ((RelativeLayout)this.Content).Children.Add(m_addContactGroupDialog,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height; }));
                }
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_CreateRoom ||
                    e.MenuItemText == MiroBex.Resx.AppResources.Label_CreateRoomGroup)
            {
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_ExpandAllGroups)
            {
                // Expand and collapse act on the contacts or rooms view, whichever is current. In
                // the organizations view nothing happens.
                if (m_currentListView == m_contactsView)
                {
                    m_contactsView.ExpandAllBuddyGroups();
                }
                else if (m_currentListView == m_roomsView)
                {
                    m_roomsView.ExpandCollapseAllGroups(true);
                }
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_CollapseAllGroups)
            {
                if (m_currentListView == m_contactsView)
                {
                    m_contactsView.CollapseAllBuddyGroups();
                }
                else if (m_currentListView == m_roomsView)
                {
                    m_roomsView.ExpandCollapseAllGroups(false);
                }
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_ShowOfflineContacts)
            {
                m_contactsView.ToggleShowOfflineContacts();
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_HideOfflineContacts)
            {
                m_contactsView.ToggleShowOfflineContacts();
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_ShowContactPictures)
            {
                m_contactsView.ToggleShowContactPictures();
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_HideContactPictures)
            {
                m_contactsView.ToggleShowContactPictures();
            }
            else if (e.MenuItemText == MiroBex.Resx.AppResources.Label_ShowOnlyFavorites ||
                    e.MenuItemText == MiroBex.Resx.AppResources.Label_ShowAllRooms)
            {
                m_roomsView.ToggleShowOnlyFavorites();
            }

            return;
        }

        /// <summary>
        /// Asks for confirmation, then sends the delete. If the profile dialog is showing, it is
        /// closed as well, since it may show the deleted contact. An unknown id does nothing.
        /// </summary>
        public async void OnDeleteContact(ulong buddyId)
        {
            Buddy bud = m_manager.buddyRecord.FindBuddy(buddyId);
            if (bud != null)
            {
                string aStrDisplay = string.Format(MiroBex.Resx.AppResources.Label_VerifyDeleteContact, bud.displayName);
                bool ret = await DisplayAlert(string.Empty, aStrDisplay, MiroBex.Resx.AppResources.Button_Yes, MiroBex.Resx.AppResources.Button_No);
                if (ret == true)
                {
                    m_manager.SendDeleteBuddy(buddyId);
                    if (m_contactProfileDialog != null && m_contactProfileDialog.IsVisible)
                    {
                        m_contactProfileDialog.Close();
                    }
                }
            }
        }
        
        /// <summary>
        /// Refuses to delete the last remaining group or a group that still has contacts, and
        /// confirms otherwise. Example: with only one group the "unable to delete last group"
        /// message shows even if that group is empty.
        /// </summary>
        public async void OnDeleteContactGroup(ulong buddyGroupId)
        {
            BuddyGroup group = m_manager.buddyRecord.FindBuddyGroup(buddyGroupId);
            if(group != null)
            {
                if (m_manager.buddyRecord.buddyGroups.Count < 2)
                {
                    await DisplayAlert(string.Empty, MiroBex.Resx.AppResources.Msg_UnableDeleteLastGroup, MiroBex.Resx.AppResources.Button_OK);
                }
                else if (group.buddies.Count > 0)
                {
                    await DisplayAlert(string.Empty, MiroBex.Resx.AppResources.Msg_UnableDeleteGroup, MiroBex.Resx.AppResources.Button_OK);
                }
                else
                {
                    string aStrDisplay = string.Format(MiroBex.Resx.AppResources.Msg_VerifyDeleteGroup, group.groupName);
                    bool ret = await DisplayAlert(string.Empty, aStrDisplay, MiroBex.Resx.AppResources.Button_Yes, MiroBex.Resx.AppResources.Button_No);
                    if (ret == true)
                    {
                        m_manager.SendDeleteBuddyGroup(buddyGroupId);
                    }
                }
            }
        }


        /// <summary>
        /// Unhooks all four events before removing the dialog and clearing the field. The next
        /// ShowContactDialog then starts from a fresh dialog with no duplicate handlers.
        /// </summary>
        private void OnContactProfileDialogClosed(object sender, EventArgs e)
        {
            if (m_contactProfileDialog != null)
            {
                m_contactProfileDialog.Closed -= OnContactProfileDialogClosed;
                m_contactProfileDialog.ChatContact -= OnChatContact;
                m_contactProfileDialog.DeleteContact -= OnDeleteContact;
                m_contactProfileDialog.MoveToContactGroup -= OnMoveContactToGroup;
                ((RelativeLayout)this.Content).Children.Remove(m_contactProfileDialog);
                m_contactProfileDialog = null;
            }
        }

        /// <summary>
        /// Enters the contact's chat room. The room entry type, chat buddy and room type are set on
        /// userRecord before SendEnterRoom, so they are in place when the entry is processed.
        /// </summary>
        private void OnChatContact(object sender, ContactProfileDialog.ContactEventArgs e)
        {
            Buddy bud = m_manager.buddyRecord.FindBuddy(e.ContactId);
            if (bud != null)
            {
                if (m_contactProfileDialog != null && m_contactProfileDialog.IsVisible)
                {
                    m_contactProfileDialog.Close();
                }

                ShowInfoMsg(string.Format(MiroBex.Resx.AppResources.Label_EnteringChat, bud.displayName));

                Logger.DLog("HomePage: Enter chat room with {0} - roomId[{1}]", new Object[] { bud.firstName, bud.chatRoomId });
                m_manager.userRecord.roomEnterType = Util.RoomEnterType.CHAT;
                m_manager.userRecord.chatBuddyId = bud.buddyId;
                m_manager.userRecord.roomType = Base.Util.RoomType.TemporaryChatRoom;
                m_manager.SendEnterRoom(0, bud.chatRoomId, m_manager.userRecord.OldRoomToken);
            }
        }

        /// <summary>
        /// Adapts the profile dialog's event to the id-based delete used by the contacts list.
        /// </summary>
        private void OnDeleteContact(object sender, ContactProfileDialog.ContactEventArgs e)
        {
            OnDeleteContact(e.ContactId);
        }

        private void OnMoveContactToGroup(object sender, ContactProfileDialog.ContactEventArgs e)
        {
            OnMoveToGroup(e.ContactId);
        }

        /// <summary>
        /// The same close sequence is used for the add-contact, add-group and rename dialogs.
        /// OnBackButtonPressed also calls these handlers directly to close the dialogs.
        /// </summary>
        private void OnAddContactDialogClosed(object sender, EventArgs e)
        {
            if (m_addContactDialog != null)
            {
                m_addContactDialog.Closed -= OnAddContactDialogClosed;
                ((RelativeLayout)this.Content).Children.Remove(m_addContactDialog);
                m_addContactDialog = null;
            }
        }

        private void OnAddContactGroupDialogClosed(object sender, EventArgs e)
        {
            if (m_addContactGroupDialog != null)
            {
                m_addContactGroupDialog.Closed -= OnAddContactGroupDialogClosed;
                ((RelativeLayout)this.Content).Children.Remove(m_addContactGroupDialog);
                m_addContactGroupDialog = null;
            }
        }

        private void OnRenameGroupDialogClosed(object sender, EventArgs e)
        {
            if (m_renameGroupDialog != null)
            {
                m_renameGroupDialog.Closed -= OnRenameGroupDialogClosed;
                ((RelativeLayout)this.Content).Children.Remove(m_renameGroupDialog);
                m_renameGroupDialog = null;
            }
        }

        /// <summary>
        /// Needs an open profile dialog, because the contact to move is that dialog's buddy id. The
        /// target group is found by name, and a missing group or zero id sends nothing.
        /// </summary>
        private void OnMoveToGroupMenuItemSelected(object sender, ContactsGroupSelectionDialog.ItemSelectedEventArgs e)
        {
            if (m_contactProfileDialog == null)
            {
                return;
            }

            string grpName = e.Text;
            ulong buddyId = m_contactProfileDialog.m_buddyId;
            BuddyGroup newGroup = m_manager.buddyRecord.FindBuddyGroupByName(grpName);
            if (newGroup != null && buddyId != 0)
            {
                m_manager.SendMoveBuddy(newGroup.groupId, buddyId);
            }
        }

        /// <summary>
        /// Rooms is the default. Choosing Organizations also logs out of the current organization
        /// and re-arms m_isFirstRoomsChange, so the next organization's single room can be
        /// auto-entered.
        /// </summary>
        private void OnViewBtnClicked(object sender, System.EventArgs e)
        {
            View newView = m_roomsView;
            if ((Button)sender == m_btnContactsView)
            {
                newView = m_contactsView;
            }
            else if ((Button)sender == m_btnOrganizationsView)
            {
                newView = m_orgsView;
                ((App)Application.Current).LogoutOfOrganization();
                m_isFirstRoomsChange = true;
            }
            SetCurrentView(newView);
        }

        /// <summary>
        /// Each press closes one open overlay, checked in this fixed order. With nothing open it
        /// logs out. It always returns true, so the platform's default back navigation never runs
        /// from this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (m_appMenu.IsVisible == true)
            {
                m_appMenu.IsVisible = false;
                return true;
            }
            if (m_contextMenu.IsVisible == true)
            {
                m_contextMenu.IsVisible = false;
                return true;
            }
            if (m_moveToGroupMenu != null && m_moveToGroupMenu.IsVisible == true)
            {
                m_moveToGroupMenu.IsVisible = false;
                return true;
            }
            if (m_contactProfileDialog != null && m_contactProfileDialog.IsVisible == true)
            {
                m_contactProfileDialog.Close();
                return true;
            }
            if (m_changeStatusDialog != null && m_changeStatusDialog.IsVisible == true)
            {
                m_changeStatusDialog.IsVisible = false;
                m_mainLayout.LowerChild(m_changeStatusDialog);
                return true;
            }
            if (m_addContactDialog != null)
            {
                OnAddContactDialogClosed(this, EventArgs.Empty);
                return true;
            }
            if (m_addContactGroupDialog != null)
            {
                OnAddContactGroupDialogClosed(this, EventArgs.Empty);
                return true;
            }
            if (m_renameGroupDialog != null)
            {
                OnRenameGroupDialogClosed(this, EventArgs.Empty);
                return true;
            }

            OnLogOut();
            return true;
        }

        private void OnLogOut()
        {
            Logger.DLog("HomePage - LogOut()");
            ((App)Application.Current).LogOut();
        }

        /// <summary>
        /// Makes one list view visible and updates the title, bottom buttons, key entry strip and
        /// voice help. Calling it with the view already current changes nothing.
        /// </summary>
        private void SetCurrentView(View currentView)
        {
            if (m_currentListView == currentView)
            {
                return;
            }
            m_currentListView = currentView;

            m_orgsView.IsVisible = (currentView == m_orgsView);
            m_contactsView.IsVisible = (currentView == m_contactsView);
            m_roomsView.IsVisible = (currentView == m_roomsView);

            // Outside VRG there is no organizations view. The title shows the user's name, and the
            // contacts and rooms buttons show which one is selected.
            if (!Util.IsVRG)
            {
                // User will not have Organization view. Show Contacts and Rooms view to indicate current display.
                SetUserDisplayName(App.s_userRecord.displayName);
                m_btnOrganizationsView.IsVisible = false;

                m_btnContactsView.IsVisible = true;
                m_btnContactsView.TextColor = (currentView == m_contactsView ? UiUtils.draroroGreen : Color.Black);
                m_btnContactsView.FontAttributes = (currentView == m_contactsView ? FontAttributes.Bold : FontAttributes.None);
                m_btnRoomsView.TextColor = (currentView == m_roomsView ? UiUtils.draroroGreen : Color.Black);
                m_btnRoomsView.FontAttributes = (currentView == m_roomsView ? FontAttributes.Bold : FontAttributes.None);
            }
            else
            {
                // In VRG mode contacts are never offered. A contacts view selected here falls into
                // neither branch below, which leaves the strip as it was.
                m_btnContactsView.IsVisible = false;
                if (currentView == m_orgsView)
                {
                    SetTitleText(MiroBex.Resx.AppResources.Title_Organizations);
                    m_viewButtonsLayout.IsVisible = false;
                }
                else if (currentView == m_roomsView)
                {
                    SetTitleText("");
                    // The strip shows only for users with more than one organization. Example: 3
                    // organizations shows Organizations and Rooms, while 1 hides the whole strip.
                    m_btnOrganizationsView.IsVisible = (m_manager != null && m_manager.organizations != null && m_manager.organizations.Count > 1);
                    m_viewButtonsLayout.IsVisible = m_btnOrganizationsView.IsVisible;
                }

                if (m_viewButtonsLayout.IsVisible)
                {
                    m_btnOrganizationsView.TextColor = (currentView == m_orgsView ? UiUtils.draroroGreen : Color.Black);
                    m_btnOrganizationsView.FontAttributes = (currentView == m_orgsView ? FontAttributes.Bold : FontAttributes.None);
                    m_btnRoomsView.TextColor = (currentView == m_roomsView ? UiUtils.draroroGreen : Color.Black);
                    m_btnRoomsView.FontAttributes = (currentView == m_roomsView ? FontAttributes.Bold : FontAttributes.None);
                }

                if (m_isHMT1)
                {
                    // add bottom margin if ViewButtons are not visible
                    Thickness padding = m_enterWithKeyView.Padding;
                    // When the strip is hidden, 40 units of bottom padding keep the key entry off
                    // the screen edge. When the strip is shown, the padding is 0.
                    padding.Bottom = (m_viewButtonsLayout.IsVisible ? 0 : 40);
                    m_enterWithKeyView.Padding = padding;
                }
            }

            // The key entry strip is hidden only on the organizations view.
            m_enterWithKeyView.IsVisible = (currentView == m_orgsView) ? false : true;

            // Visibility of voice-reachable controls may have changed, so the spoken help list is
            // rebuilt.
            UpdateHelpCommandList();
        }

        private void SetTitleText(string title)
        {
            m_labelTitle.Text = title;
        }
        
        /// <summary>
        /// Offers every group except the contact's current one. Example: groups A, B and C with the
        /// contact in B gives A and C. When no other group exists, the picker is not shown.
        /// </summary>
        private void OnMoveToGroup(ulong buddyId)
        {
            Buddy bud = m_manager.buddyRecord.FindBuddy(buddyId);
            if (bud != null)
            {
                ulong grpId = bud.groupId;
                List<string> groupNames = new List<string>();
                for (int i = 0; i < m_manager.buddyRecord.buddyGroups.Count; i++)
                {
                    BuddyGroup grp = m_manager.buddyRecord.buddyGroups[i];
                    if (grp != null && grp.groupId != grpId)
                    {
                        groupNames.Add(grp.groupName);
                    }
                }

                if (groupNames.Count > 0)
                {
                    m_moveToGroupMenu.SetMenuItems(groupNames);
                    m_moveToGroupMenu.IsVisible = true;
                    m_mainLayout.RaiseChild(m_moveToGroupMenu);
                }
            }
        }

        /// <summary>
        /// Builds the context menu for the given view. Each item text is a resource string that
        /// OnContextMenuItemSelected compares against, so the two methods must change together.
        /// </summary>
        private void SetContextMenutItems(View currentView)
        {
            List<string> menuItems = new List<string>();

            if (currentView == m_orgsView)
            {
                menuItems.Add(MiroBex.Resx.AppResources.Label_GetDeviceRegistrationKey);
            }
            else if (currentView == m_contactsView)
            {
                menuItems.Add(MiroBex.Resx.AppResources.Label_AddContact);
                menuItems.Add(MiroBex.Resx.AppResources.Label_AddContactGroup);
                menuItems.Add("InsertSeparator");

                if (m_manager.buddyRecord.ShowOfflineContacts)
                {
                    menuItems.Add(MiroBex.Resx.AppResources.Label_HideOfflineContacts);
                }
                else
                {
                    menuItems.Add(MiroBex.Resx.AppResources.Label_ShowOfflineContacts);
                }
                if (m_manager.buddyRecord.ShowContactPictures)
                {
                    menuItems.Add(MiroBex.Resx.AppResources.Label_HideContactPictures);
                }
                else
                {
                    menuItems.Add(MiroBex.Resx.AppResources.Label_ShowContactPictures);
                }

                menuItems.Add("InsertSeparator");
                menuItems.Add(MiroBex.Resx.AppResources.Label_ExpandAllGroups);
                menuItems.Add(MiroBex.Resx.AppResources.Label_CollapseAllGroups);
            }
            else if (Util.IsVRG)
            {
                // Rooms view in VRG mode
                menuItems.Add(MiroBex.Resx.AppResources.Label_GetDeviceRegistrationKey);
                menuItems.Add("InsertSeparator");
                menuItems.Add(MiroBex.Resx.AppResources.Label_ExpandAllGroups);
                menuItems.Add(MiroBex.Resx.AppResources.Label_CollapseAllGroups);
            }
            else
            {
                // Rooms view
                if (m_roomsView.IsShowOnlyFavorites())
                {
                    menuItems.Add(MiroBex.Resx.AppResources.Label_ShowAllRooms);
                }
                else
                {
                    menuItems.Add(MiroBex.Resx.AppResources.Label_ShowOnlyFavorites);
                }

                menuItems.Add("InsertSeparator");
                menuItems.Add(MiroBex.Resx.AppResources.Label_ExpandAllGroups);
                menuItems.Add(MiroBex.Resx.AppResources.Label_CollapseAllGroups);
            }

            m_contextMenu.SetMenuItems(menuItems);
        }

        /// <summary>
        /// Pushes Settings only when it is not already on top, so repeated taps do not stack
        /// copies. The check compares type names.
        /// </summary>
        private async void OnShowSettingsPage()
        {
            if (((NavigationPage)Application.Current.MainPage).CurrentPage.GetType().Name != typeof(Settings).Name)
            {
                Settings settingsPage = new Settings(null);
                await Application.Current.MainPage.Navigation.PushAsync(settingsPage);
            }
        }

        private async void OnShowUploadLogsPage()
        {
            if (((NavigationPage)Application.Current.MainPage).CurrentPage.GetType().Name != typeof(UploadLogsPage).Name)
            {
                // In the organizations view no user name or email is passed to the upload page.
                // Otherwise the current user's are passed.
                string displayN = (m_currentListView == m_orgsView) ? "" : m_manager.userRecord.displayName;
                string email = (m_currentListView == m_orgsView) ? "" : m_manager.userRecord.email;
                UploadLogsPage uplPage = new UploadLogsPage(displayN, email);
                await Application.Current.MainPage.Navigation.PushAsync(uplPage);
            }
        }

        /// <summary>
        /// Pushes the About page unless it is already on top. The page's GetDeviceRegistrationKey
        /// event is wired to this page's handler, so a request from About follows the organizations
        /// or direct path according to the current view.
        /// </summary>
        private async void OnShowAboutPage()
        {
            System.GC.Collect();

            if (((NavigationPage)Application.Current.MainPage).CurrentPage.GetType().Name != typeof(MiroBex.AboutPage).Name)
            {
                // show available new version if any
                string newFunctionURL = m_manager.userRecord.baseUrl + "/Support/WhatsNew#" + m_manager.userRecord.latestVersion;
                AboutPage aboutPage = new AboutPage(m_manager.userRecord, Util.MyRoomVersion, m_manager.userRecord.latestVersion, ServerInfo.IPAddress, newFunctionURL, "http://www.roomsite.example");
     
                aboutPage.GetDeviceRegistrationKey += OnGetDeviceRegistrationKey;
                await Application.Current.MainPage.Navigation.PushAsync(aboutPage);
            }            
        }

        /// <summary>
        /// On iOS tablets only, the top padding is set to the landscape status bar height plus 1
        /// percent, e.g. 20 becomes 20.2. Phones, other platforms and a missing IDevice service
        /// leave the padding unchanged.
        /// </summary>
        private void AdjustForStatusBar()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                bool isTablet = false;
                double StatusBarHeightInPortrait = 0; // status bar pixel height in portrait orientation
                double StatusBarHeightInLandscape = 0; // status bar pixel height in landscape orientation

                IDevice currentDevice = Xamarin.Forms.DependencyService.Get<IDevice>();
                if (currentDevice != null)
                {
                    currentDevice.GetStatusBarDetails(ref isTablet, ref StatusBarHeightInPortrait, ref StatusBarHeightInLandscape);
                    
                    if (isTablet == true)
                    {
                        Padding = new Thickness { Top = StatusBarHeightInLandscape + (StatusBarHeightInLandscape * 0.01) };
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes voice help each time the page shows. When focus state is shown and nothing has
        /// focus yet, it gives focus to the first tab entry.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            UpdateHelpCommandList();

            if (App.IsShowFocusState && m_viewWithKeyboardFocus == null)
            {
                SetFocus();
            }
        }

        /// <summary>
        /// Runs only when m_isHMT1 is set. It rebuilds the spoken help list from the controls
        /// currently visible, then refreshes the current list. The rooms list is refreshed only
        /// after the first room change, so an empty model is not drawn early.
        /// </summary>
        private void UpdateHelpCommandList()
        {
            if (m_isHMT1)
            {
                m_vcMgr.Clear();
                m_vcMgr.AddHelpCmd(MiroBex.Resx.VoiceCommands.VC_CloseVRG);
                m_vcMgr.AddHelpCmd(MiroBex.Resx.VoiceCommands.VC_About);
                m_vcMgr.AddHelpCmd(MiroBex.Resx.AppResources.Voice_AppMenu);
                if (m_btnContextMenu.IsVisible)
                {
                    m_vcMgr.AddHelpCmd(MiroBex.Resx.AppResources.Voice_MoreMenu);
                }

                m_vcMgr.AddHelpCmd(MiroBex.Resx.AppResources.Voice_CloseMenu);

                if (m_enterWithKeyView.IsVisible)
                {
                    m_vcMgr.AddHelpCmd(MiroBex.Resx.AppResources.Label_Key);
                    m_vcMgr.AddHelpCmd(MiroBex.Resx.AppResources.Button_Enter);
                }

                m_vcMgr.UpdateShowHelp();

                if (m_currentListView == m_orgsView)
                {
                    m_orgsView.RefreshList();
                }
                else if (m_currentListView == m_roomsView)
                {
                    if (!m_isFirstRoomsChange)
                        m_roomsView.UpdateList();
                }
            }
        }

        /// <summary>
        /// Overlays a BasicDialog on the page and removes it once its completion task finishes. The
        /// method is async void, so callers cannot wait for it or read the choice.
        /// </summary>
        public async void ShowPopUpDialog(string title, string message, string acceptText, string cancelText)
        {
            var dlg = new BasicDialog(title, message, acceptText, cancelText);
            RelativeLayout rl = (RelativeLayout)this.Content;
            
            rl.Children.Add(dlg,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            await dlg.BasicDialogCompletedTask;
            rl.Children.Remove(dlg);
        }

        /// <summary>
        /// Passes the event to the rooms view. The null check covers a page that has already been
        /// disposed.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (m_roomsView != null)
            {
                m_roomsView.OnDisappearing();
            }
        } 

        /// <summary>
        /// From the organizations view no organization is logged on, so it logs on to the first one
        /// and waits. The key itself is requested from OnRoomModelChanged once the rooms arrive,
        /// with a 20-second timeout. This path needs at least one organization. From any other view
        /// it asks App for the key directly.
        /// </summary>
        private void OnGetDeviceRegistrationKey(object sender, EventArgs e)
        {
            if (m_currentListView == m_orgsView)
            {
                IsBusy = true;
                m_isGettingDevRegKeyInOrgsView = true;
                
                m_manager.SendOrganizationLogon(m_manager.organizations[0].Id);
                StartGettingDevRegKeyTimer();
            }
            else
            {
                ((App)Application.Current).GetAdditionalDeviceRegistrationKey();
            }
        }

        /// <summary>
        /// Arms a one-shot timer: a period of -1 milliseconds means it does not repeat. An existing
        /// timer is re-armed with Change instead of being recreated.
        /// </summary>
        private void StartGettingDevRegKeyTimer()
        {
            Logger.DLog("HomePage - StartGettingDevRegKeyTimer");

            if(m_timerGettingDevRegKey == null)
            {
                TimerCallback tCallback = new TimerCallback(OnGettingDevRegKeyTimeout);
                m_timerGettingDevRegKey = new Timer(tCallback, null, TimeSpan.FromSeconds(M_TIME_LIMIT_GETTING_DEV_REG_KEY), TimeSpan.FromMilliseconds(-1));
            }
            else
            {
                m_timerGettingDevRegKey.Change(TimeSpan.FromSeconds(M_TIME_LIMIT_GETTING_DEV_REG_KEY), TimeSpan.FromMilliseconds(-1));
            }
        }

        /// <summary>
        /// Disposes the timer and clears the field, so the next start creates a new one.
        /// </summary>
        private void StopGettingDevRegKeyTimer()
        {
            Logger.DLog("HomePage - StopGettingDevRegKeyTimer");

            if (m_timerGettingDevRegKey != null)
            {
                m_timerGettingDevRegKey.Dispose();
                m_timerGettingDevRegKey = null;
            }
        }

        /// <summary>
        /// Runs on a timer thread, so IsBusy, which the UI is bound to, is changed on the main
        /// thread. Clearing the waiting flag means a key that arrives later is ignored by
        /// OnDeviceRegistrationKeyReceived.
        /// </summary>
        private void OnGettingDevRegKeyTimeout(object state)
        {
            Logger.DLog("HomePage - OnGettingDevRegKeyTimeout: IsBusy = {0}", new object[] { IsBusy });

            if (IsBusy)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = false;
                    m_isGettingDevRegKeyInOrgsView = false;
                });
            }
        }

        /// <summary>
        /// Creates a new profile dialog for the buddy, labelled with its group name or an empty
        /// name when the group is not found. The dialog is hooked to this page's chat, delete and
        /// move handlers and added over the page. An unknown buddy id shows nothing.
        /// </summary>
        public void ShowContactDialog(ulong buddyId)
        {
            Buddy bud = m_manager.buddyRecord.FindBuddy(buddyId);
            if (bud != null)
            {
                string groupName = "";
                BuddyGroup grp = m_manager.buddyRecord.FindBuddyGroup(bud.groupId);
                if (grp != null)
                {
                    groupName = grp.groupName;
                }

                if (m_contactProfileDialog != null)
                {
                    m_contactProfileDialog = null;
                }

                m_contactProfileDialog = new ContactProfileDialog(bud, groupName);
                m_contactProfileDialog.Closed += OnContactProfileDialogClosed;
                m_contactProfileDialog.ChatContact += OnChatContact;
                m_contactProfileDialog.DeleteContact += OnDeleteContact;
                m_contactProfileDialog.MoveToContactGroup += OnMoveContactToGroup;
                ((RelativeLayout)this.Content).Children.Add(m_contactProfileDialog,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }
        }

        /// <summary>
        /// A group id of 0 means "first group". If that is also 0, there is no group to add to and
        /// the dialog is not opened. While a dialog is already open, further calls do nothing.
        /// </summary>
        public void OnAddContact(UInt64 groupId)
        {
            if (m_addContactDialog == null)
            {
                if(groupId == 0)
                {
                    groupId = m_manager.buddyRecord.getFirstGroupId();
                }

                if (groupId == 0)
                {
                    Logger.DLog("HomePage - Invalid group for add contact");
                    return;
                }

                m_addContactDialog = new AddContactDialog(groupId);
                m_addContactDialog.Closed += OnAddContactDialogClosed;
                ((RelativeLayout)this.Content).Children.Add(m_addContactDialog,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }
        }

        /// <summary>
        /// The group is treated as a contact group only when the contacts view is current, and its
        /// name is then looked up. An unknown contact group id becomes 0 and no dialog opens. For
        /// other views the id is passed on with an empty name.
        /// </summary>
        public void OnRenameContactGroup(ulong groupId)
        {
            if (m_renameGroupDialog == null)
            {
                bool isContactGroup = (m_currentListView == m_contactsView);
                string gName = "";
                if (isContactGroup)
                {
                    BuddyGroup g = m_manager.buddyRecord.FindBuddyGroup(groupId);
                    if (g != null)
                    {
                        gName = g.groupName;
                    }
                    else
                    {
                        groupId = 0;
                    }
                }
                if (groupId != 0)
                {
                    m_renameGroupDialog = new RenameGroupDialog(groupId, gName, isContactGroup);
                    m_renameGroupDialog.Closed += OnRenameGroupDialogClosed;
                    ((RelativeLayout)this.Content).Children.Add(m_renameGroupDialog,
                        Constraint.Constant(0),
                        Constraint.Constant(0),
                        Constraint.RelativeToParent((parent) => { return parent.Width; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height; }));
                }
            }
        }

        /// <summary>
        /// Clears the pending-chat mark for that buddy in the contacts view.
        /// </summary>
        public void ClearPendingChat(ulong aChatBuddyId)
        {
            if(m_contactsView != null)
            {
                m_contactsView.ClearPendingChat(aChatBuddyId);
            }
        }

        /// <summary>
        /// On the first click the dialog is created and added. Later clicks re-show the same
        /// instance and raise it above the other overlays.
        /// </summary>
        private void OnChangeStatusClicked(object sender, EventArgs e)
        {
            if (m_changeStatusDialog == null)
            {
                m_changeStatusDialog = new ChangeStatus();
                m_changeStatusDialog.Closed += OnChangeStatusDlgClosed;
                m_changeStatusDialog.StatusChanged += OnOnlineStatusChanged;
                m_mainLayout.Children.Add(m_changeStatusDialog,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }
            else
            {
                m_changeStatusDialog.IsVisible = true;
                m_mainLayout.RaiseChild(m_changeStatusDialog);
            }
        }

        /// <summary>
        /// Hides and lowers the dialog but keeps the instance for the next OnChangeStatusClicked.
        /// </summary>
        private void OnChangeStatusDlgClosed(object sender, EventArgs e)
        {
            m_changeStatusDialog.IsVisible = false;
            m_mainLayout.LowerChild(m_changeStatusDialog);
        }

        /// <summary>
        /// Acts only when the chosen status image differs from the button's current file, so
        /// picking the same status does nothing. It then hides the dialog, stores the new mode in
        /// App and sends it as a visible presence update.
        /// </summary>
        private void OnOnlineStatusChanged(object sender, ChangeStatus.StatusDetails e)
        {
            if ((m_btnChangeStatus.ImageSource as FileImageSource).File != e.ImageSrc)
            {
                m_btnChangeStatus.ImageSource = e.ImageSrc;
                m_changeStatusDialog.IsVisible = false;
                m_mainLayout.LowerChild(m_changeStatusDialog);

                if (m_manager != null)
                {
                    ((App)Application.Current).m_currentStatus = e.StatusMode;
                    m_manager.SendPresenceStatus(Base.Util.PresenceState.VISIBLE, e.StatusMode, "");
                }
            }
        }

        /// <summary>
        /// A blank name falls back to the short app title.
        /// </summary>
        public void SetUserDisplayName(string name)
        {
            m_labelTitle.Text = string.IsNullOrWhiteSpace(name) ? Util.APP_SHORTTITLE : name;
        }

        /// <summary>
        /// Gives keyboard focus to the first tab-order entry, but only when nothing has focus yet.
        /// A view that handles keys itself gets its own SetFocus; any other view gets Focus().
        /// </summary>
        public void SetFocus()
        {
            Logger.DLog("HomePage.SetFocus - focus on rooms view");

            if (!App.IsShowFocusState)
            {
                return;
            }

            if (m_viewWithKeyboardFocus == null && m_viewsTabOrder != null && m_viewsTabOrder.Count > 0)
            {
                m_viewWithKeyboardFocus = m_viewsTabOrder[0]; 

                var roomsView = m_viewWithKeyboardFocus as IKeysGesturesHandler;
                if (roomsView != null)
                {
                    roomsView.SetFocus();
                }
                else
                {
                    m_viewWithKeyboardFocus.Focus();
                }
            }
        }

        /// <summary>
        /// The first key press with nothing focused only sets focus and reports the key as handled.
        /// After that, keys go to the focused view first. If that view leaves a key unhandled,
        /// Enter and Right move focus forward and Up and Left move it back. The focused view's own
        /// result is returned.
        /// </summary>
        public bool OnKeyPressedEvent(KeyCode keyCode)
        {
            Logger.DLog("HomePage.OnKeyPressedEvent: keyCode = {0} ", new object[] { keyCode });
            if (m_viewWithKeyboardFocus == null)
            {
                SetFocus();
                return true;
            }

            bool ret = false;
            var viewWithKbd = m_viewWithKeyboardFocus as IKeysGesturesHandler;
            if (viewWithKbd != null)
            {
                ret = viewWithKbd.OnKeyPressedEvent(keyCode);
            }

            if (!ret)
            {
                if (keyCode == KeyCode.Key_Enter || keyCode == KeyCode.Key_Right)
                {
                    MoveFocus(true);
                }
                else if (keyCode == KeyCode.Key_Up || keyCode == KeyCode.Key_Left)
                {
                    MoveFocus(false);
                }
            }

            return ret;
        }

        /// <summary>
        /// Walks the tab order in one direction and wraps at both ends, trying at most Count
        /// entries so that hidden views are skipped. Example: in [rooms, app menu button] with
        /// rooms focused, forward lands on the button and the next forward wraps to rooms. A
        /// focused view outside the list, such as an open menu, leaves focus where it is.
        /// </summary>
        private void MoveFocus(bool isForwardMove)
        {
            bool newFocusSet = false;
            int idx = m_viewsTabOrder?.IndexOf(m_viewWithKeyboardFocus) ?? -1;
            if (idx < 0 || idx >= m_viewsTabOrder.Count)
            {
                return;
            }

            for (int i = 0; !newFocusSet && i < m_viewsTabOrder.Count; i++)
            {
                idx = isForwardMove ? idx + 1 : idx - 1;
                if (idx >= m_viewsTabOrder.Count)
                {
                    idx = 0;
                }
                else if (idx < 0)
                {
                    idx = m_viewsTabOrder.Count - 1;
                }

                View viewToTakeFocus = m_viewsTabOrder[idx];
                newFocusSet = SetFocus(viewToTakeFocus);
            }

            Logger.DLog("HomePage.MoveFocus: forward? {0}, new focus set? {1}, idx = {2} ", new object[] { isForwardMove, newFocusSet, idx });
        }

        /// <summary>
        /// The previous button is unfocused even when the new target is rejected. Only visible
        /// views in the tab order are accepted. It returns whether focus moved.
        /// </summary>
        private bool SetFocus(View v)
        {
            bool ret = false;
            var btn = m_viewWithKeyboardFocus as Button;
            if (btn != null)
            {
                btn.Unfocus();
            }

            if (m_viewsTabOrder.Contains(v) && v.IsVisible)
            {
                m_viewWithKeyboardFocus = v;

                var viewWithKbd = v as IKeysGesturesHandler;
                if (viewWithKbd != null)
                {
                    viewWithKbd.SetFocus();
                }
                else
                {
                    v.Focus();
                }

                ret = true;
            }

            Logger.DLog("HomePage.SetFocus to view - ok? {0} ", new object[] { ret });
            return ret;
        }

        /// <summary>
        /// A button that gets focus without being the tracked focus view is unfocused again, so
        /// only one control looks focused at a time.
        /// </summary>
        private void OnButtonFocused(object sender, FocusEventArgs e)
        {
            var b = sender as Button;
            if (b != null && e.IsFocused && b != m_viewWithKeyboardFocus)
            {
                Logger.DLog("OnButtonFocused - btn should not be in focus. unset focus ");
                b.Unfocus();
            }
        }

        /// <summary>
        /// Runs when the app menu is hidden while it holds keyboard focus, and hands focus back to
        /// the app menu button.
        /// </summary>
        private void OnMenuPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // set focus on control that opens the opened menu after it's closed
            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
            {
                if (sender == m_appMenu)
                {
                    if (!m_appMenu.IsVisible && m_viewWithKeyboardFocus == m_appMenu)
                    {
                        Logger.DLog("App menu closed. set App menu btn to have focus");
                        SetFocus(m_btnAppMenu);
                    }
                }
                else if (sender == m_contextMenu)
                {
                    if (!m_contextMenu.IsVisible && m_viewWithKeyboardFocus == m_contextMenu)
                    {
                        Logger.DLog("Context menu closed. set Context menu btn to have focus");
                        SetFocus(m_btnContextMenu);
                    }
                }
            }
        }

        #region Handle objects which contain unmanaged resources
        /// <summary>
        /// The disposedValue flag makes repeat calls do nothing. The manager callback is detached
        /// first, so callbacks stop before the list views are disposed and their fields are
        /// cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    m_manager.SetVclientInterface(null);
                    m_manager = null;

                    m_orgsView.Dispose();
                    m_orgsView = null;

                    m_roomsView.Dispose();
                    m_roomsView = null;

                    m_contactsView.Dispose();
                    m_contactsView = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region Vclient Interface from Manager Server

        // Default implementation of display alert
        Task IVclientManagerInterface.DisplayAlert(string title, string message, string cancel)
        {
           // The manager shows its alerts through this page's own DisplayAlert.
           return DisplayAlert(title, message, cancel);
        }

        #endregion
    }
}
