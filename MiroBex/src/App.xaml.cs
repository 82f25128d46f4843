/*
 * Acts as the application object of a Xamarin.Forms client that talks to a server through a
 * ManagerClient and moves the user between LoginPage, HomePage and RoomPage on a single
 * NavigationPage. MessageFromManager and MessageFromRoom read each ThreadMessage payload in a
 * fixed order with NextMessage and pass it to a handler. The handler pushes or pops pages, shows
 * dialogs, or sends a reply through m_manager. Lifecycle callbacks (OnStart, OnSleep, OnResume)
 * and MessagingCenterX notifications for network, phone, key and link events share flags such as
 * running, m_reconnectAttemps and m_attendLink. Work that arrives while the app is in the
 * background is therefore parked and replayed on resume. The static s_userRecord holds the logon
 * and room state that the handlers read, fill in and reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;
using Vclient;
using MyRoomUtil;
using Base;
using Base.Content;
using static Base.Util;

namespace MiroBex
{
	/// <summary>
	/// Static members such as s_userRecord, m_configSettings and the reconnect counters are shared
	/// with static helpers like IsWearable, GetUpgradePopupStrategy and isMicOn, which reach the
	/// instance through Application.Current where they need it.
	/// </summary>
	public class App : Application
	{
		/// <summary>
		/// While this is true, GetUpgradePopupStrategy and GetAboutBoxUpgradeStrategy return
		/// DoNotShow without reading the stored properties; nothing in this class assigns it.
		/// </summary>
		private static bool m_BuildForGooglePlay = true;

		/// <summary>
		/// Created in the constructor around the shared s_userRecord and released in onExit after
		/// its listener and RoomEnterRefused handlers are removed.
		/// </summary>
		public ManagerClient m_manager;
		/// <summary>
		/// Filled by onConfigSettings and handed to every new RoomPage in onEnterRoom, so a room
		/// entered later still gets the last settings the server sent.
		/// </summary>
		public static ServerConfigSettings m_configSettings = new ServerConfigSettings();
		/// <summary>
		/// Shared logon state: logon type, tokens, current organization, room id and key, invitor
		/// and room enter type are written here by handlers and read back by the manager when it
		/// connects or enters rooms.
		/// </summary>
		public static UserRecord s_userRecord = new UserRecord();

		/// <summary>
		/// loginPage is the navigation root and lives as long as the app; homePage and roomPage are
		/// created on demand and set back to null when popped, disposed or replaced, so a null
		/// check on them stands for "that page is not active".
		/// </summary>
		private LoginPage loginPage;
		private HomePage homePage;
		private RoomPage roomPage;
		/// <summary>
		/// Paired with m_popupView: while both are set, a registration-key popup is on screen, and
		/// the key handlers dismiss it before showing their own dialog.
		/// </summary>
		private RegisterDeviceDialog deviceWaitDialog;
		/// <summary>
		/// Set by onUpdateAvailable and consumed once by CheckUpdateAvailable, which clears it
		/// before asking the user.
		/// </summary>
		private bool m_isUpdateAvailable;
		/// <summary>
		/// False between OnSleep and the next OnStart or OnResume; handlers that need the UI park
		/// their work while it is false (socket stop, lost room, scan results) and OnResume replays
		/// it.
		/// </summary>
		private bool running = true;
		/// <summary>
		/// The overlay currently hosting deviceWaitDialog or m_progressDialog; it is replaced, not
		/// stacked, when a new popup is shown.
		/// </summary>
		private PopupView m_popupView;
		
		/// <summary>
		/// Backoff counter shared by the manager-socket path (onMSsocketStopped) and the room path
		/// (MessageFromRoom); onHandShakeResponse and OnRoomEnterRefused reset it to 0.
		/// </summary>
		public static int m_reconnectAttemps = 0;
		/// <summary>
		/// True while an automatic reconnect is scheduled; it suppresses the lost-connection dialog
		/// and the login page reset, and makes OnOrganizationsList log back into the stored
		/// organization.
		/// </summary>
		public static bool m_IsReconnect = false;
		/// <summary>
		/// Set by exitApplication and LogOut, cleared by onBeginConnect; HandlePushObjMessage
		/// ignores push notes while it is set.
		/// </summary>
		public static bool m_user_exited = false;
		/// <summary>
		/// Set when a room connection drops while the app is in the background; OnResume then
		/// disposes the stale room page and signs in again instead of returning to it.
		/// </summary>
		private bool m_isReenterRoomOnResume;
		/// <summary>
		/// Updated by OnPhoneStateChanged; OnSleep on Android reads it to decide whether room audio
		/// must be suspended.
		/// </summary>
		private bool m_isPhoneCallActive;
		/// <summary>
		/// Raised by onUserInfo when the language changes while a room is open, so OnPagePopped
		/// applies the new language once the room page leaves the stack.
		/// </summary>
		private bool m_isLanguageChanged;
		/// <summary>
		/// Set when the manager socket stops while the app is in the background; OnResume then
		/// disposes any room page and runs onMSsocketStopped in the foreground.
		/// </summary>
		private bool m_callOnMSsocketStoppedOnResume;
		private bool m_logAudioDetails;
        public static bool m_isUSBCameraAttached = false;
        public static bool m_isVisionARServiceActive = false;
        public static string m_contentAppearingPageName;
        public static bool m_isUsingUSBCameraQRCode = false;
        public static string m_USBCameraQRCodeText = null;
        public static bool m_isUSBListernerActive = false;
        public static DBData m_rawVisionARImageData = null;
        public static DBSubItem m_rawTaskViewSubItem = null;
        public static DBData m_rawTaskViewSubItemData = null;

        public UserMode m_currentStatus = UserMode.Available;

		public static string PNSToken;

		/// <summary>
		/// Set when the invitor cancels the invitation; the delayed accept callback in
		/// ShowAcceptChatDialog checks it so a pull-in cancelled during the wait is not entered.
		/// </summary>
		private bool m_dragInvitationCancelled;
		/// <summary>
		/// The room, invitor and name of the invitation dialog last shown; onRoomInvite compares
		/// against them to drop a repeat of the invitation on screen, and onCancelDragIntoRoom to
		/// match a cancel.
		/// </summary>
		private ulong m_pendingDragRoomId = 0;
		private ulong m_pendingDragUserId = 0;
		private string m_pendingInvitorName = "";

		/// <summary>
		/// Set by LogOut so the socket stop it causes is swallowed by onMSsocketStopped instead of
		/// triggering a reconnect; OnPagePopped also sets or clears it from the room exit code.
		/// </summary>
		private bool m_isLoggingOut;
		/// <summary>
		/// Keeps a second lost-connection alert from stacking while the first is still awaited.
		/// </summary>
		private bool m_lostConnectionDlgDisplayed;
		/// <summary>
		/// m_requestOrgs is set by LogoutOfOrganization and m_requestOrgsUponLogout by
		/// OnAdditionalDeviceRegistrationKey; either one makes onHandShakeResponse ask for the
		/// device's organizations when automatic logon is off.
		/// </summary>
		private bool m_requestOrgs;
		private bool m_requestOrgsUponLogout;

		/// <summary>
		/// Reason the last room was left, recorded by SetRoomExitReason and read by OnPagePopped
		/// when the stack returns to the login page; it is reset to UserInitiated there.
		/// </summary>
		private RoomExitCode m_roomExitCode;

		/// <summary>
		/// Tracks the last NetworkAvailable/NetworkUnAvailable notification; registration replies
		/// are only sent while it is true.
		/// </summary>
		private bool m_isNetworkAvailable = true;
		public bool IsNetworkAvailable
		{
			get { return m_isNetworkAvailable; }
		}

		/// <summary>
		/// Set by OnSleep on iOS when the user logged on by manual email and no SSO wait is in
		/// progress; if the socket then drops with the network up, onMSsocketStopped reconnects
		/// through the login page instead of the normal reconnect path.
		/// </summary>
		private bool sleepWithEmail_iOS;

		public static bool IsAppInForeground = true;
		/// <summary>
		/// Computed once in the constructor; when true, registration dialogs are given focus
		/// explicitly so key-driven devices can operate them.
		/// </summary>
		public static bool IsShowFocusState = false;
		/// <summary>
		/// Set when a try-it room key is used to enter, cleared on device sign-in and when the room
		/// page is popped; getShowSnapsAutomaticallySettingValue uses it as a default.
		/// </summary>
		public static bool IsTryItRoomKeyUsed = false;

        /// <summary>
        /// Pending attend link. Handlers that cannot act on it yet leave it set so OnStart,
        /// OnResume, onLogonSuccess or OnOrganizationsList can pick it up later; HandleAttendLink
        /// clears it once the link has been acted on or must be dropped.
        /// </summary>
        public string m_attendLink;
		/// <summary>
		/// The push note payload (base64 object message), its expiration value and target user id,
		/// stored before HandlePushObjMessage runs; that method clears all three whatever the
		/// outcome.
		/// </summary>
		public string m_pushNoteObjMsg;
		public string m_pushNoteExpiration;
		public string m_pushNoteUserId;

		public string m_deviceArch;

		/// <summary>
		/// Parsed from the stored "UpgradePopupStrategy" property by GetUpgradePopupStrategy;
		/// DoNotShow makes CheckUpdateAvailable ignore an available update.
		/// </summary>
		public enum UpgradePopupStrategy 
		{
			Show,
			ShowIfGreaterThanBuild,
			DoNotShow
		}

		/// <summary>
		/// Parsed from the stored "AboutBoxUpgradeStrategy" property by GetAboutBoxUpgradeStrategy.
		/// </summary>
		public enum AboutBoxUpgradeStrategy
		{
			ShowCheckForUpgrade,
			ShowMyRoomUpgrade,
			DoNotShow,
			/// <summary>
			/// Alias with the same underlying value as ShowCheckForUpgrade (0), so comparisons with
			/// either name are equal.
			/// </summary>
			ShowGoogleUpdateCheckLink = ShowCheckForUpgrade
		}

		/// <summary>
		/// Non-null only while a CompleteRegistrationDialog is awaited; OnLostNetwork and
		/// onMSsocketStopped use it to cancel the wait, and OnKeyPressed withholds keys from the
		/// page while it is up.
		/// </summary>
		private CompleteRegistrationDialog m_completeRegistrationDlg;

		/// <summary>
		/// When a log upload is requested without a connection, the arguments are kept in
		/// m_uploadInfo under the keys name, email, phone, caseId and comments, and
		/// onHandShakeResponse replays the upload after the next handshake.
		/// </summary>
		private bool m_pendingUploadLogFiles;
		private Dictionary<string, string> m_uploadInfo = new Dictionary<string, string>();
		/// <summary>
		/// Created when an OTA download starts (type 0) and released when OnOTAUpdate receives a
		/// finishing type.
		/// </summary>
		private ProgressDialog m_progressDialog;

		/// <summary>
		/// Handle returned by DisplayDialogBox for the invitation dialog; non-null means an
		/// invitation is on screen and further invitations are queued.
		/// </summary>
		private object m_acceptChatDlg;

		/// <summary>
		/// FIFO queue of invitations that arrived while another was being shown; created lazily on
		/// first use.
		/// </summary>
		private List<RequestEnterRoomDetails> m_pendingRequestEnterRoom;

		/// <summary>
		/// Last scan result; it survives a trip to the background so OnResume can show it through
		/// HandleBarCodeScanResults, and is cleared once handled.
		/// </summary>
		private string m_barCodeScanResults;

		/// <summary>
		/// Values match the ushort request type that HandleSupportAgentClientRequest casts into
		/// this enum; anything above ClientDetails is refused there.
		/// </summary>
		public enum SupportAgentRequestType 
		{
			SarNone=0,
			GatherLogfiles=1,
			StartAudioDetailLogs=2,
			StopAudioDetailLogs=3,
			ClientDetails=4,
			RoomServerDetails=5,
			AgentQuestion=6
		};

		/// <summary>
		/// Builds the manager and root login page, then wires every MessagingCenterX subscription
		/// that onExit later removes; the order matters because SetPlatformString needs the client
		/// type set first and the pages need the stored language applied before they load their
		/// text.
		/// </summary>
		public App()
		{
			// Client type and a first platform code are chosen from the IsVRGanalytics and IsVRG
			// flags; SetPlatformString may overwrite platformCode below.
			if ( IsVRGanalytics )
			{
				s_userRecord.clientType = ClientType.GlassVRG_MyRoom;
				s_userRecord.platformCode = PlatformCode.Apple;
			}
			else 
			if ( IsVRG )
			{
				s_userRecord.clientType = ClientType.GlassVRG_Android;
				s_userRecord.platformCode = PlatformCode.GlassOther;
			}
			else
			{
				s_userRecord.clientType = ClientType.MobileMyRoom;
				s_userRecord.platformCode = PlatformCode.Apple;
			}

			// A missing IDevice implementation only skips the device log and m_deviceArch here.
			IDevice device = DependencyService.Get<IDevice> ();
			if (device != null) {
				Logger.Log (LogSeverity.INFO,LogCategory.NONE, "Device info: {0} - {1} ({2}) - {3} {4}", device.GetManufacturer(), device.GetModel(), device.GetArchitecture(), Device.RuntimePlatform, device.GetVersion());
				m_deviceArch= device.GetArchitecture();
			}

			//device has been defined with the actual
			//platform, now use that to define platform 
			SetPlatformString();
				
			// Applied before LoginPage is constructed so its LocalizeText reads resources in the
			// stored culture.
			ApplyStoredLanguage ();

			// The manager shares the static s_userRecord, so changes made through either reference
			// are seen by both.
			m_manager = new ManagerClient (s_userRecord);
			m_manager.listener += new EventHandler<ThreadMessage> (MessageFromManager);

			m_manager.RoomEnterRefused += OnRoomEnterRefused;
				
			// The && chain means the device is only queried on Android; the result is true when
			// the lower-cased manufacturer or model matches the listed text or IsRunningOnDigiLens
			// holds.
			IsShowFocusState = (Device.RuntimePlatform == Device.Android
							&& (device.GetManufacturer().ToLower().Contains("vuzix")
									|| device.GetModel().ToLower().Contains("glass")
									|| IsRunningOnDigiLens(s_userRecord)));

			Logger.DLog("IsShowFocusState? " + IsShowFocusState.ToString());

			loginPage = new LoginPage(m_manager);
			// The login options are hidden when IsVRG is set, since those builds sign in with
			// DoDeviceSignIn from OnStart.
			loginPage.ShowLoginOptions(!IsVRG);
			NavigationPage.SetHasNavigationBar(loginPage, false);

			// Popped lets OnPagePopped clear page references and run the logout and language
			// bookkeeping whenever any page leaves the stack.
			MainPage = new NavigationPage (loginPage);
			(MainPage as NavigationPage).Popped += OnPagePopped;

			// Camera capabilities are stored in Application.Current.Properties, so they must be
			// gathered after the base Application exists and before any page reads them.
			GetCameraDetails ();

			// check network status
			if (DependencyService.Get<INetworkStatus>() is INetworkStatus status)
			{
				// Asks the platform to report the current connection; the result arrives as the
				// NetworkAvailable or NetworkUnAvailable subscriptions below.
				status.UpdateNetworkConnection();
			}

			// Each subscription below is keyed by sender type and message name; onExit must
			// unsubscribe with the same type arguments, or the handler stays attached to this
			// instance.
			MessagingCenterX.Subscribe<App, string>(this, "LocationChanged", (sender, arg) => {
 	                OnLocationChanged(sender, arg); 
 	        }, null);

			MessagingCenterX.Subscribe<App>(this, "NetworkUnAvailable", (sender) => {
				OnLostNetwork();
			}, null);

			MessagingCenterX.Subscribe<App>(this, "NetworkAvailable", (sender) => {
				OnNetworkReConnect();
			}, null);

			MessagingCenterX.Subscribe<RoomPage>(this, "UpdateVersion", (sender) => {
				UpdateVersion();
			}, null);

			MessagingCenterX.Subscribe<App, bool>(this, "PhoneStateChanged", (sender, arg) => {
				OnPhoneStateChanged(arg);
			}, null);

			MessagingCenterX.Subscribe<RoomPage, ManagerClient.FeatureInfo>(this, "FeaturedUsed", (sender, fi) => {
				m_manager.SendFeature(fi);
			}, null);

			MessagingCenterX.Subscribe<App, string>(this, "MyRoomAttendLinkClicked", (sender, arg) => 
			{
				Logger.DLog("App.MyRoomAttendLinkClicked");
				HandleAttendLink(arg);
			}, null);

			// The OTA payload arrives as an object array of [int type, long length] from a non-UI
			// thread, so it is unpacked here and OnOTAUpdate is marshalled to the main thread.
			MessagingCenterX.Subscribe<App, Object[]>(this, "OTAUpdate", (sender, args) => 
			{
				object[] oa = (object[]) args;
				int type = (int) oa[0];
				long length = (long) oa[1];
				Device.BeginInvokeOnMainThread(() => 
				{
					OnOTAUpdate(type, length);
				});
			}, null);

			MessagingCenterX.Subscribe<App, int>(this, "KeyPressed", (sender, arg) => {
				OnKeyPressed(arg);
			}, null);

            // Only logs the exception details; it does not stop the process from terminating.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnCurrentDomainUnhandleException);
        }

		/// <summary>
		/// Unsubscribes in the same sender-type and name pairs the constructor used, then shuts
		/// down pages and the manager; after this m_manager is null, so only code that checks it
		/// may still run.
		/// </summary>
		public void onExit()
		{
			Logger.DLog("App.onExit: unsubscribe messages and other clean up");
			MessagingCenterX.Unsubscribe<App, string>(this, "LocationChanged");
			MessagingCenterX.Unsubscribe<App>(this, "NetworkUnAvailable");
			MessagingCenterX.Unsubscribe<App>(this, "NetworkAvailable");
			MessagingCenterX.Unsubscribe<RoomPage>(this, "UpdateVersion");
			MessagingCenterX.Unsubscribe<App, bool>(this, "PhoneStateChanged");
			MessagingCenterX.Unsubscribe<RoomPage, ManagerClient.FeatureInfo>(this, "FeaturedUsed");
			MessagingCenterX.Unsubscribe<App,string>(this, "MyRoomAttendLinkClicked");
			MessagingCenterX.Unsubscribe<App, Object[]>(this, "OTAUpdate");
			MessagingCenterX.Unsubscribe<App, int>(this, "KeyPressed");
			
			MessagingCenterX.verify(null, this);

			// The room page is asked to prepare for exit rather than disposed here; homePage is
			// disposed directly.
			if ( roomPage != null )
			{
				roomPage.PrepareToExitApp();
				roomPage = null;
			}
			if ( homePage != null )
			{
				homePage.Dispose();
				homePage = null;
			}

			m_requestOrgs = false;
			m_requestOrgsUponLogout = false;

			// Automatic logon is restored so the next launch signs in without user input.
			s_userRecord.automaticallyLogon = true;

			if ( m_manager != null )
			{
				// Removing a newly created delegate works because C# delegates compare equal by
				// target and method, so the one added in the constructor is removed.
				m_manager.listener -= new EventHandler<ThreadMessage> (MessageFromManager);
				m_manager.RoomEnterRefused -= OnRoomEnterRefused;
				m_manager.setShutdown ();
				m_manager = null;
			}
		}

		/// <summary>
		/// Sets platformString from the runtime platform and refines platformCode. Worked example:
		/// on Android with IsVRG true and IsVRGanalytics false the code stays GlassOther; with both
		/// false it is Apple; on iOS it becomes iOS; on other platforms the string stays "platform"
		/// and the constructor's code is kept.
		/// </summary>
		private void SetPlatformString()
		{
			string myDevice = Device.RuntimePlatform;

			s_userRecord.platformString = "platform";
			if (myDevice == Device.Android)
			{
				s_userRecord.platformString = "Android";
				s_userRecord.platformCode = IsVRG && !IsVRGanalytics ? PlatformCode.GlassOther : PlatformCode.Apple;
			}
			else if (myDevice == Device.iOS)
			{
				s_userRecord.platformString = "iOS";
				s_userRecord.platformCode = PlatformCode.iOS;
			}
		}

        /// <summary>
        /// Formats sender, message, source, target site and stack trace into one error log entry;
        /// when the exception object is absent it logs the raw event args instead.
        /// </summary>
        private void OnCurrentDomainUnhandleException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            var msgStr = " !!!!  Unhandled Exception !!!! \n===============================\n"
                            + "    Sender: " + sender?.ToString() + "\n";
            if (ex != null)
            {
                msgStr += ("    Message: " + ex.Message + "\n"
                          + "    Source: " + ex.Source + "\n"
                          + "    TargetSite: " + ex.TargetSite?.ToString() + "\n"
                          + "    StackTrace: " + ex.StackTrace + "\n"
                          + "===============================\n");
            }
            else
            {
                msgStr += ("    Unable to get Exception Object    e: " + e?.ToString() + "\n"
                          + "===============================\n");
            }
            Logger.Log(LogSeverity.ERROR, LogCategory.NONE, msgStr);
        }

		/// <summary>
		/// OnStart handles at most one pending item: device sign-in for IsVRG builds, otherwise an
		/// Android attend link, otherwise an Android push note.
		/// </summary>
		protected override void OnStart ()
		{
			running = true;
			Logger.DLog("App.OnStart()");
			if (IsVRG)
			{
				DoDeviceSignIn();
			}
			else if (Device.RuntimePlatform == Device.Android && !string.IsNullOrWhiteSpace(m_attendLink))
			{
				HandleAttendLink(m_attendLink);
			}
			else if (Device.RuntimePlatform == Device.Android && !string.IsNullOrWhiteSpace(m_pushNoteObjMsg))
			{
				HandlePushObjMessage(m_pushNoteObjMsg);
			}
		}

		/// <summary>
		/// Marks the app as not running first, so handlers that run while it is in the background
		/// defer their UI work.
		/// </summary>
		protected override void OnSleep()
		{
			running = false;
			// Only when no room is open: an iOS manual-email logon sets sleepWithEmail_iOS, unless
			// the login page is waiting for SSO authorization.
			if (roomPage == null && !IsVRG)
			{
				//don't do the below if we are doing SSO
				if (loginPage == null || !(loginPage.IsWaitingAuthentication))
				{
					if (s_userRecord.logonType == LogonType.ManualEmail && Device.RuntimePlatform == Device.iOS)
					{
						sleepWithEmail_iOS = true;
					}
				}
			}

			// On iOS an open room turns its camera off and is told it went to the background.
			if (roomPage != null)
			{
				if (Device.RuntimePlatform == Device.iOS)
				{
					if (RoomState.IsCameraOn)
					{
						roomPage.turnCameraOnOff(false);
						Logger.DLog("going to sleep, turn off camera");
					}

					roomPage.OnSentToBackground();
				}
			}

			Logger.DLog("App.OnSleep()");
			// On Android an open room is also told it went to the background; audio is suspended
			// only if a phone call is active at that moment.
			if (Device.RuntimePlatform == Device.Android && roomPage != null)
			{
				Logger.DLog("App.OnSleep() - phone call active = {0}", m_isPhoneCallActive);
				if ( m_isPhoneCallActive )
				{
					roomPage.SuspendRoomAudio();
				}
				roomPage.OnSentToBackground();
			}
		}
			
		/// <summary>
		/// The branches run in priority order and each early return skips the rest: a pending link
		/// while choosing an organization, then a socket stop deferred by onMSsocketStopped, then a
		/// room lost in the background, then a live room, then an SSO wait, and finally pending
		/// links or push notes.
		/// </summary>
		protected override void OnResume ()
		{
			running = true;
			Logger.DLog("App.OnResume()");

			// org was selected
			Page currPage = (Application.Current.MainPage as NavigationPage).CurrentPage;
			// With a pending link or push note on the organization view, the first organization in
			// the list is logged on to so the link can be processed after logon.
			if ((currPage == homePage) && homePage.IsShowingOrganizationsView())
			{
				if ( !string.IsNullOrWhiteSpace(m_attendLink) || !string.IsNullOrWhiteSpace(m_pushNoteObjMsg))
				{
					m_manager.SendOrganizationLogon(m_manager.organizations.ElementAt(0).Id);
					return;
				}
			}

			// The socket stopped while backgrounded; the stale room page is unsubscribed and
			// disposed before onMSsocketStopped runs now that running is true again.
			if (m_callOnMSsocketStoppedOnResume)
			{
				m_callOnMSsocketStoppedOnResume = false;
				m_isReenterRoomOnResume = false;
				if (roomPage != null)
				{
					roomPage.listener -= new EventHandler<ThreadMessage>(MessageFromRoom);
					roomPage.Dispose();
					roomPage = null;
				}
				onMSsocketStopped();
				return;
			}

			// The room was lost in the background, so the old page is dropped; only IsVRG builds
			// sign in again automatically here.
			if (m_isReenterRoomOnResume)
			{
				if (roomPage != null)
				{
					roomPage.listener -= new EventHandler<ThreadMessage>(MessageFromRoom);
					roomPage.Dispose();
					roomPage = null;
				}
				Logger.DLog("App.OnResume() - do device sign in.");
				m_isReenterRoomOnResume = false;
				if (IsVRG)
				{
					DoDeviceSignIn();
				}

			}
			else if (roomPage != null)
			{
				// Returning to a live room: audio suspended for a phone call is resumed first,
				// then the room is told it is in the foreground.
				if (roomPage.IsAudioSuspended)
				{
					roomPage.ResumeRoomAudio();
				}

				roomPage.OnReturnToForeground();
				if (Device.RuntimePlatform == Device.Android && !string.IsNullOrWhiteSpace(m_attendLink) )
				{
					HandleAttendLink(m_attendLink);
				}
				// Shows a scan result that finished while the app was in the background, since
				// ScanBarQrCode only handles it directly when running is true.
				HandleBarCodeScanResults();
			}
			else if (loginPage != null && loginPage.IsWaitingAuthentication)
			{
				// Lets the login page step back in its authorization web view after the user
				// returns from the browser.
				loginPage.OnResume();
			}
			else {
				// No room and no SSO wait: IsVRG builds on the login page sign in again when a
				// link is pending; elsewhere the attend link wins over a push note.
				Page page = (Application.Current.MainPage as NavigationPage).CurrentPage;
				if (IsVRG)
				{
					if (page == loginPage)
					{
						if (roomPage == null && !string.IsNullOrWhiteSpace(m_attendLink))
						{
							DoDeviceSignIn();
						}
					}
					else if (!string.IsNullOrWhiteSpace(m_attendLink))
					{
						HandleAttendLink(m_attendLink);
					}
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(m_attendLink))
					{
						HandleAttendLink(m_attendLink);
					}
					else if (!string.IsNullOrWhiteSpace(m_pushNoteObjMsg))
					{
						HandlePushObjMessage(m_pushNoteObjMsg);
					}
				}
			}
		}

		/// <summary>
		/// Records the loss and drops the iOS sleep flag so onMSsocketStopped takes the normal
		/// reconnect path.
		/// </summary>
		private void OnLostNetwork()
		{
			m_isNetworkAvailable = false;
			sleepWithEmail_iOS = false;

			var currentPage = (Application.Current.MainPage as NavigationPage).CurrentPage;
			Type currPageType = currentPage.GetType();

			Logger.DLog("OnLostNetwork(): current page = {0}, current page busy = {1}", currPageType, currentPage.IsBusy);

			// An idle login page with no registration dialog has nothing to tear down, so the loss
			// is only recorded.
			if (currPageType == typeof(LoginPage) && !currentPage.IsBusy && m_completeRegistrationDlg == null)
				return;

			// Otherwise any room is exited with LostNetwork and onMSsocketStopped runs the
			// reconnect logic as if the manager socket had stopped.
			if ( roomPage != null )
			{
				roomPage.ExitRoom(RoomExitCode.LostNetwork);
			}
			roomPage = null;
			onMSsocketStopped();
		}

		/// <summary>
		/// Reuses OnResume so reconnection follows the same ordered checks as waking up; nothing
		/// happens while the app is in the background, where the real OnResume will run later.
		/// </summary>
		private void OnNetworkReConnect()
		{
			Logger.DLog("OnNetworkReconnect");
			m_isNetworkAvailable = true;

			if (running)
			{
				// resume as if in sleep-wakeup case
				OnResume();
			}
		}
			
		/// <summary>
		/// Device sign-in sets the logon type before BeginConnect so the manager authenticates by
		/// device; clearing IsTryItRoomKeyUsed keeps a previous try-it session from affecting
		/// snapshot defaults.
		/// </summary>
		private void DoDeviceSignIn()
		{
			Logger.DLog("App.DoDeviceSignIn()");
			IsTryItRoomKeyUsed = false;
			if ( loginPage != null )
			{
				loginPage.SetSpinning(true);
			}
			s_userRecord.logonType = LogonType.DeviceSignIn;
			m_manager.BeginConnect();
		}

		// Event Handlers
		async private void onLogonElsewhere()
		{
			// The account logged on elsewhere: the room is exited, the stack returns to the login
			// page, the user is told, and the process is closed once the alert is dismissed.
			if ( roomPage != null)
			{
				roomPage.ExitRoom (RoomExitCode.LogonElsewhere);
			}
			await MainPage.Navigation.PopToRootAsync();

			if ( loginPage != null )
			{
				loginPage.SetSpinning(false); 
			}

			await MainPage.DisplayAlert (MiroBex.Resx.AppResources.Title_MyRoomMessage, MiroBex.Resx.AppResources.Label_LogonElsewhere, MiroBex.Resx.AppResources.Button_OK);

			closeApp();
		}

		/// <summary>
		/// Stops the login spinner, offers the re-enter option for device sign-in, then shows or
		/// routes the error depending on the command code.
		/// </summary>
		async private void onErrorMessage(ThreadMessage e)
		{
			if (loginPage != null)
			{
				loginPage.SetSpinning(false);
				if (s_userRecord.logonType == LogonType.DeviceSignIn || IsVRG)
				{
					loginPage.ShowReenterOption(true);
				}
			}

			// The payload must be read in this order: opcode, command code, response code, custom
			// response text, recovery action.
			ushort opCode = (ushort) e.NextMessage ();
			ushort commandCode = (ushort)e.NextMessage();
			ushort responseCode = (ushort)e.NextMessage ();
			string customResponseMsg = "";
			customResponseMsg = (string) e.NextMessage ();
			string recoveryAction = (string)e.NextMessage ();

			string title = String.Empty;
			string msg = String.Empty;
			// Translates the three codes plus custom text into a localized title and message; an
			// empty msg means no alert is shown below.
			LocalizedStringsUtil.ErrorCodesToStrings(opCode, commandCode, responseCode, customResponseMsg, out title, out msg);

			Logger.DLog("App.onErrorMessage - opCode = {0}, cmdCode = {1}, respCode = {2}\n customResponseMsg = {3}\n title = {4}\n msg = {5}\n", 
				opCode, commandCode, responseCode, customResponseMsg, title, msg);

			// Errors for this command go to the login page instead of an alert; response 1008 also
			// offers to resend the verification email first.
			if (commandCode == 31089 && responseCode != 0)//autologon err msg
			{
				if(responseCode == 1008)
				{
					HandleEmailNotVerified();
				}
				
				if (loginPage != null)
				{
					loginPage.OnLoginError(responseCode, msg);
				}
			}
			else
			{
				// All other errors show an alert when the mapper produced text; the app closes
				// only for command 31269 with response 53, after the alert is dismissed.
				if (msg.Length > 0)
				{
					await MainPage.DisplayAlert (title, msg, MiroBex.Resx.AppResources.Button_OK);
				}

                if (commandCode == 31269 && responseCode == 53)
				{
					closeApp();
				}
			}
		}

		/// <summary>
		/// OK resends the validation email through the manager and confirms with a second alert;
		/// Cancel does nothing.
		/// </summary>
		async private void HandleEmailNotVerified()
        {
				if (await MainPage.DisplayAlert("", MiroBex.Resx.AppResources.Label_EmailNotVerified, MiroBex.Resx.AppResources.Button_OK, MiroBex.Resx.AppResources.Button_Cancel))
				{
						m_manager.SendResendEmailValidation();
						await MainPage.DisplayAlert ("", MiroBex.Resx.AppResources.Label_EmailVerificationSent, MiroBex.Resx.AppResources.Button_OK);
				}

        }

		/// <summary>
		/// Closes the process's main window and then the process handle from inside the app.
		/// </summary>
		public static void closeApp()
		{
			Process.GetCurrentProcess().CloseMainWindow();
			Process.GetCurrentProcess().Close();
		}

		/// <summary>
		/// Publishes CloseApplication to subscribers instead of closing directly; m_user_exited
		/// keeps later push notes from being processed.
		/// </summary>
		public void exitApplication()
		{
			m_user_exited = true;
			Logger.DLog("App.exitApplication() - send CloseApplication message");

			MessagingCenter.Send<App>(this, "CloseApplication");
		}
			
		/// <summary>
		/// Handles loss of the manager socket: swallows the stop caused by LogOut, defers the work
		/// while in the background, and otherwise returns to the login page and schedules a
		/// reconnect or shows the lost-connection alert.
		/// </summary>
		async private void onMSsocketStopped()
		{
			Logger.DLog("onMSsocketStopped: running? {0}, sleepWithEmail_iOS? {1}, m_isNetworkAvailable? {2} ", running, sleepWithEmail_iOS, m_isNetworkAvailable);
			// The flag is consumed here, so only the first stop after a logout is ignored.
			if ( m_isLoggingOut )
			{
				m_isLoggingOut = false;
				Logger.DLog("MS socket stopped due to log out.");
				return;
			}

			if ( running )
			{
				// With a room open nothing happens here; room loss is handled through
				// MessageFromRoom.
				if ( roomPage == null )
				{
					// Allows five automatic reconnects in a row: counts 0 to 4 step up to 1 to 5
					// with a reconnect; the sixth loss sees 5, resets the counter to 0, clears
					// m_IsReconnect and falls through to the dialog below.
					if (m_reconnectAttemps < 5)
					{
						m_IsReconnect = true;
						m_reconnectAttemps++;
					}
					else
					{
						m_IsReconnect = false;
						m_reconnectAttemps = 0;
					}

					// A registration dialog awaiting the user cannot complete without the socket,
					// so it is cancelled and the manager disconnected.
					if ( m_completeRegistrationDlg != null )
					{
						Logger.DLog("MS disconnected while waiting for user to complete device registration. Close the dialog. Disconnect from Mgr");
						m_completeRegistrationDlg.Cancel();
						m_manager.disconnectFromMgr();
					}

					// iOS email logon after sleep: the login page reconnects by itself, so the
					// normal reconnect and alert are skipped.
					if (sleepWithEmail_iOS && m_isNetworkAvailable)
					{
						Logger.DLog("App.onMSsocketStopped() - pop navi stack to root; then reconnect ");
						sleepWithEmail_iOS = false;
						await MainPage.Navigation.PopToRootAsync();
						loginPage.ReConnectAfterSleep();
						return;
					}

					if ( !m_IsReconnect )
					{
						//if we are reconnecting, don't
						//reset login page
						loginPage.OnLostConnection();
					}

					//don't disconnect non-web manager
					if (Device.RuntimePlatform == Device.iOS)
					{
						m_manager.disconnectFromMgr();
					}

					Logger.DLog("App.onMSsocketStopped() - pop navi stack to root (i.e., Login page)");
					await MainPage.Navigation.PopToRootAsync();

					// Delay grows with the attempt count: attempt 1 waits 1001 ms, attempt 5 waits
					// 5001 ms; the callback checks m_manager again because onExit may have cleared
					// it during the wait.
					if ( m_IsReconnect )
					{
						s_userRecord.automaticallyLogon = true;
						Task.Delay(m_reconnectAttemps*1000 + 1).ContinueWith((_) =>
						{
							//this function has to be Main thread
							Device.BeginInvokeOnMainThread(()=>{
								if (m_manager !=null ) {
									m_manager.BeginConnect();
								}
							});
						});
					}

					// Shown only when automatic reconnect has given up, and only one at a time
					// because the flag stays set until the alert is dismissed.
					if ( !m_lostConnectionDlgDisplayed && !m_IsReconnect )
					{
						m_lostConnectionDlgDisplayed = true;

						Logger.DLog("App.onMSsocketStopped() - display Lost Connection dialog");
						await MainPage.DisplayAlert (MiroBex.Resx.AppResources.Title_LostManager, MiroBex.Resx.AppResources.Label_LostManagerConnection, MiroBex.Resx.AppResources.Button_OK);
						m_lostConnectionDlgDisplayed = false;
					}
				}
			}
			else
			{
				// happens when running in background
				m_callOnMSsocketStoppedOnResume = true;
			}
		}

		/// <summary>
		/// A completed handshake resets the backoff counter; a parked log upload takes priority
		/// over the organization request, which only runs when automatic logon is off.
		/// </summary>
		private void onHandShakeResponse(ThreadMessage e)
		{
			m_reconnectAttemps = 0;
			Logger.DLog("MS onHandShakeResponse");
			m_manager.sendMessageForNewDevice();
			Logger.DLog("App.onHandShakeResponse() -  m_pendingUploadLogFiles? {0}", m_pendingUploadLogFiles);
			if (m_pendingUploadLogFiles)
			{
				// Replays the upload saved by uploadLogFiles; that call clears m_uploadInfo and
				// the pending flag once connected.
				string name = m_uploadInfo["name"];
				string email = m_uploadInfo["email"];
				string phone = m_uploadInfo["phone"];
				string caseId = m_uploadInfo["caseId"];
				string comments = m_uploadInfo["comments"];
				uploadLogFiles(name, email, phone, caseId, comments);
			}
			else if (!s_userRecord.automaticallyLogon)
			{
				//we don't need an automatic logon to request orgs
				//only if this in an internal req for orgs
				if (m_requestOrgs || m_requestOrgsUponLogout)
				{
					Logger.DLog("App.onHandShakeResponse() -  request Orgs.");
					// The stored device token is required; with an empty or missing token no
					// organization request is sent and the flags stay set.
					string devToken = VSettings.load(false).DeviceToken;
					if (devToken != null && devToken.Length > 0)
					{
						m_manager.SendRequestForDeviceOrganizations(s_userRecord.deviceId, devToken);
					}
				}
			}
		}

		/// <summary>
		/// For device sign-in and manual email the user lands on the home page; a pending attend
		/// link or push note is then processed, and device location is requested in every case.
		/// </summary>
		async private void onLogonSuccess(ThreadMessage e)
		{
			Logger.DLog("onLogonSuccess");

			// if device is setup for automatic logon then
			// we need to move to the home page and 
			// show the user the current organizations
			if (s_userRecord.logonType == LogonType.DeviceSignIn ||
				s_userRecord.logonType == LogonType.ManualEmail)	
			{
				// A home page that is not busy is rebuilt; a busy one is kept because its pop may
				// still arrive after the next push.
				if (homePage != null)
				{
					Logger.DLog("onLogonSuccess - homePage.IsBusy? {0} ", homePage.IsBusy);
					//sometimes the popped event will happen AFTER the pushAsync
					//so we will delete it if it was trying to close on the pop
					if (!homePage.IsBusy )
					{
						homePage.Dispose();
						homePage = null;
					}
				}

				// A fresh page is pushed with the logged-on display name and without a navigation
				// bar.
				if (homePage == null)
				{
					homePage = new HomePage(m_manager);
					homePage.SetUserDisplayName(s_userRecord.displayName);
					NavigationPage.SetHasNavigationBar(homePage, false);
					await MainPage.Navigation.PushAsync(homePage);
				}
				// A pending attend link stops the home page from entering a single room on its
				// own, so the link decides the room.
				if (!string.IsNullOrWhiteSpace(m_attendLink))
				{
					//if we are given an Attendlink then ignore the default settings
					Logger.DLog("make sure mgr doesn't automatically go to room if there is only one");
					homePage.DoNotAutoEnterRoom = true;
				}
				if(loginPage != null)
				   loginPage.SetSpinning(false); 
				// isRegistered is set before HandleAttendLink because that method drops the link
				// for IsVRG builds that are not registered.
				if (!string.IsNullOrWhiteSpace(m_attendLink))
				{
					Logger.DLog("OnLogonSuccess-HandleAttendLink");
					m_manager.isRegistered = true;
					HandleAttendLink(m_attendLink);
					RequestDeviceLocation();
					return;
				}
				else if (!string.IsNullOrWhiteSpace(m_pushNoteObjMsg))
				{
					Logger.DLog("OnLogonSuccess-HandlePushObjectMsg");
					m_manager.isRegistered = true;
					HandlePushObjMessage(m_pushNoteObjMsg);
				}
			}

			// Reached for other logon types, after a push note, or with nothing pending.
			RequestDeviceLocation();
		}

		/// <summary>
		/// A new connection clears the exit flag so push notes are processed again.
		/// </summary>
		public void onBeginConnect()
		{
			m_user_exited = false;
		}

		/// <summary>
		/// Replaces any current room page with a new one bound to this message; the rest of the
		/// payload is consumed by RoomPage.BeginConnect.
		/// </summary>
		async private void onEnterRoom(ThreadMessage e)
		{
			Logger.DLog("Manager sending us to a room");

			if (roomPage != null)
			{
				// The old page is removed from the stack only when it is on top; in either case
				// its listener is detached and it is disposed before the replacement subscribes.
				if ( Application.Current.MainPage.Navigation.NavigationStack.Last() == roomPage )
				{
					Logger.DLog("App.onEnterRoom: there's a room page on the navi stack. remove it.");
					Application.Current.MainPage.Navigation.RemovePage(roomPage);
				}
				roomPage.listener -= new EventHandler<ThreadMessage>(MessageFromRoom);
				roomPage.Dispose();
				roomPage = null;
			}

			// OnRoomPropertyChanged watches IsBusy so an update check can run once the room has
			// finished loading.
			roomPage = new RoomPage(s_userRecord);
			roomPage.listener += new EventHandler<ThreadMessage>(MessageFromRoom);
			roomPage.PropertyChanged += OnRoomPropertyChanged;

			NavigationPage.SetHasNavigationBar(roomPage, false);
			NavigationPage.SetHasBackButton(roomPage, true);
			await MainPage.Navigation.PushAsync(roomPage);

			// Called after the push so the room connects while already visible; the stored config
			// settings are applied immediately after.
			roomPage.BeginConnect(e);
			roomPage.OnClientConfigSettings(m_configSettings);

			// The room key field is cleared and IsVRG builds get the re-enter option back for when
			// the room is left.
			if (loginPage != null)
			{
				loginPage.SetSpinning(false);
				loginPage.RestoreRoomKey(false);

				if (IsVRG)
				{
					loginPage.ShowReenterOption(true);
				}
			}
		}

		/// <summary>
		/// Shows the new device's registration key over the current page; payload order is key,
		/// then expiry time.
		/// </summary>
		private void onDeviceKeyCreated(ThreadMessage e)
		{
			string deviceKey = (string)e.NextMessage ();
			DateTime expires = (DateTime)e.NextMessage ();

			bool isTryItAvailable = m_manager.IsTryItAvailable();

			// The try-it button is offered only when the manager reports try-it as available;
			// OnTryIt handles the click.
			deviceWaitDialog = new RegisterDeviceDialog(deviceKey, expires, false, isTryItAvailable);
			deviceWaitDialog.TryItClicked += OnTryIt;

			m_popupView = null;
			// The popup attaches to the current page's content layout; the cast assumes the
			// current page is a ContentPage.
			var page = (ContentPage)(Application.Current.MainPage as NavigationPage).CurrentPage;
			if (page != null) 
			{
				m_popupView = new PopupView (page.Content as Layout<View>, deviceWaitDialog);
				m_popupView.Show ();
			}

			if (loginPage != null)
			{
				loginPage.SetSpinning(false);
			}
		}

		/// <summary>
		/// Requests a pre-auth try-it key in the user's language; the key arrives later in
		/// OnTryItRoomKey.
		/// </summary>
		private void OnTryIt(object sender, EventArgs e)
		{
			Logger.DLog("App.OnTryIt");
			if (m_manager != null && m_manager.isConnected())
			{
				m_manager.SendGetPreAuthTryIt(s_userRecord.UserLanguage);
			}
		}

		/// <summary>
		/// Enters a room with a try-it key: dismisses the registration popup, sets the key and a
		/// quick-key logon on the user record, and reconnects.
		/// </summary>
		private void OnTryItRoomKey(ThreadMessage e)
		{
			string tryItRoomKey = (string) e.NextMessage();
			string displayName = (string) e.NextMessage();

			Logger.DLog("App.OnTryItRoomKey: key[{0}], name[{1}] ", tryItRoomKey, displayName);
			// The popup is only dismissed when both references are set, matching how the key
			// handlers show it.
			if (m_popupView != null && deviceWaitDialog != null)
			{
				m_popupView.Dismiss ();
				m_popupView = null;
				deviceWaitDialog = null;
			}

			// An empty key leaves the user on the current screen; a missing display name falls
			// back to a fixed trial name, which is set on the record but not saved.
			if (m_manager != null && !String.IsNullOrEmpty(tryItRoomKey))
			{
				IsTryItRoomKeyUsed = true;
				
				// Set user name so to EnterByKey will use it, but
				// don't save user name so the next enter key will
				// ask for user name again. 
				if (String.IsNullOrEmpty(displayName))
				{
					displayName = "VRG trial user";
				}
				m_manager.userRecord.displayName = displayName;

				m_manager.userRecord.Key = tryItRoomKey;
				m_manager.userRecord.logonType = LogonType.QuickOrTryKey;
				m_manager.userRecord.automaticallyLogon = true;
				m_manager.BeginConnect();
			}
		}

		/// <summary>
		/// Parses osVersion as an integer and treats 15 or below as this range: "15" gives true,
		/// "16" gives false; off Android it is always false.
		/// </summary>
		public static bool isAndroidVersion40x(UserRecord userRecord)
		{
			if (Device.RuntimePlatform != Device.Android)
				return false;
			return int.Parse(userRecord.osVersion) <= 15;
		}

		/// <summary>
		/// Completes a pending device registration: payload order is key, device name, device
		/// token. The user accepts or declines in a dialog, except on devices that are
		/// auto-accepted, and the answer is sent back.
		/// </summary>
		async private void onDeviceKeyPending(ThreadMessage e)
		{
			if (m_popupView != null && deviceWaitDialog != null)
			{
				m_popupView.Dismiss ();
				m_popupView = null;
				deviceWaitDialog = null;
			}

			string deviceKey = (string)e.NextMessage ();
			string deviceName = (string)e.NextMessage ();
			string deviceToken = (string) e.NextMessage();

			bool isRegistered = false;
			// IsRunningOnGlass2 devices and those passing isAndroidVersion40x are registered
			// without a dialog.
			if (IsRunningOnGlass2(s_userRecord) || isAndroidVersion40x(s_userRecord))
			{
				isRegistered = true;
			}
			else
			{
				// show pop up dialog with Cancel or Register buttons
				string eulaUrl, privacyUrl;
				// Terms and privacy links come from the server's client URLs when connected; a
				// missing key or no connection falls back to paths under baseUrl.
				if (m_manager.isConnected())
				{
					string key_eula = "Eula";
					if (!m_manager.clientUrls.TryGetValue(key_eula, out eulaUrl))
					{
						eulaUrl = s_userRecord.baseUrl + "/supportfiles/DRARORO_MyRoom_Service_Terms.pdf";
					}

					string key_privacy = "Privacy";
					if (!m_manager.clientUrls.TryGetValue(key_privacy, out privacyUrl))
					{
						privacyUrl = s_userRecord.baseUrl + "/supportfiles/DRARORO MyRoomPrivacy Notice-en-us.pdf";
					}
				}
				else
				{
					eulaUrl = s_userRecord.baseUrl + "/supportfiles/DRARORO_MyRoom_Service_Terms.pdf";
					privacyUrl = s_userRecord.baseUrl + "/supportfiles/DRARORO MyRoomPrivacy Notice-en-us.pdf";
				}

				// m_completeRegistrationDlg is set for the whole wait so other handlers can cancel
				// it; it is cleared afterwards even if no page could host it, in which case the
				// answer stays false.
				m_completeRegistrationDlg = new CompleteRegistrationDialog(deviceName, deviceKey, eulaUrl, privacyUrl);
				var page = (ContentPage)(Application.Current.MainPage as NavigationPage).CurrentPage;
				if (page != null)
				{
					var content = page.Content as Layout<View>;
					PopupView pv = new PopupView (content, m_completeRegistrationDlg);
					pv.Show ();

					if (IsShowFocusState)
					{
						m_completeRegistrationDlg.SetFocus();
					}

					// Awaits the user's answer; Cancel from onMSsocketStopped also completes this
					// task.
					isRegistered = await m_completeRegistrationDlg.RegistrationCompletedTask;
					Logger.Log(LogSeverity.INFO, LogCategory.NONE, "App.onDeviceKeyPending(): Complete Registration dialog closed, answer = {0}", isRegistered);

					pv.Dismiss();
					pv = null;
				}

				m_completeRegistrationDlg = null;
			}

			//send reply back to WebServer
			byte agreesOrDeclined = 0;
			// Accepting stores the device token in settings, where onHandShakeResponse and the
			// additional-registration methods read it later.
			if (isRegistered)
			{
				agreesOrDeclined = 1;

				IVSettings settings = VSettings.load(false);
				settings.DeviceToken = deviceToken;
				settings.SaveSettings();
			}

			Logger.Log (LogSeverity.INFO, LogCategory.NONE, "App.onDeviceKeyPending(): m_manager.isConnected? {0}, m_isNetworkAvailable? {1} ", m_manager.isConnected(), m_isNetworkAvailable);
			// The reply (1 accept, 0 decline) is only sent while the network and the manager
			// connection are both up; otherwise nothing is sent.
			if (m_isNetworkAvailable && m_manager.isConnected())
			{
				m_manager.SendAcceptDeviceRegistration(s_userRecord.manufacturer, 
														s_userRecord.model,
														s_userRecord.deviceId,
														deviceToken,
														agreesOrDeclined);
			}
		}

		/// <summary>
		/// Replaces the whole settings dictionary, then persists the three upgrade-related values
		/// found in it into Application.Current.Properties, where the Get*Strategy and
		/// GetCheckForUpdateUrl methods read them.
		/// </summary>
		private void onConfigSettings(ThreadMessage e)
		{
			if ( m_configSettings != null )
			{
				m_configSettings.Settings = (Dictionary<string,string>)e.NextMessage ();

				string val = string.Empty;

				// deal with Upgrade Popup Strategy setting
				if ( m_configSettings.GetUpgradePopupStrategy(out val) )
				{
					SetUpgradePopupStrategy(val);
				}

				// deal with About Box Upgrade Strategy setting
				if ( m_configSettings.GetAboutBoxUpgradeStrategy(out val) )
				{
					SetAboutBoxUpgradeStrategy(val);
				}

				// deal with Check For Update Url
				if ( m_configSettings.GetCheckForUpdateUrl(out val) )
				{
					SetCheckForUpdateUrl(val);
				}

				// An open room receives the new settings immediately; rooms entered later get them
				// in onEnterRoom.
				if ( roomPage != null )
				{
					roomPage.OnClientConfigSettings(m_configSettings);
				}
			}
		}

		/// <summary>
		/// The server rejected this client version. iOS shows the app store message and closes the
		/// app; other platforms offer the download and exit if it is refused.
		/// </summary>
		async private void onBadVersion(ThreadMessage e)
		{
			Logger.DLog("onBadVersion - current version = {0}", Util.MyRoomVersion);
			if ( loginPage != null )
			{
				loginPage.SetSpinning(false);
			}
			if (Device.RuntimePlatform == Device.iOS)
			{
				string msg = string.Format(MiroBex.Resx.AppResources.Label_UnsupportedVersionAppStore, Util.MyRoomVersion);
				await MainPage.DisplayAlert (string.Empty, msg, MiroBex.Resx.AppResources.Button_OK);
				Logger.Log (LogSeverity.INFO, LogCategory.General, "App.onBadVersion(): close app");
				closeApp();
			}
			else
			{
				bool upgradeNow = true;
				// IsRunningOnGlass2 devices start the download without asking.
				if (!IsRunningOnGlass2(s_userRecord))
				{
					string msg = string.Format(MiroBex.Resx.AppResources.Label_UnsupportedVersionDownloadLatest, Util.MyRoomVersion);
					upgradeNow = await MainPage.DisplayAlert (string.Empty, msg, MiroBex.Resx.AppResources.Button_OK, MiroBex.Resx.AppResources.Button_Cancel);
				}

				if (upgradeNow)
				{
					Logger.Log (LogSeverity.INFO, LogCategory.General, "App.onBadVersion(): user accepted to download latest version, start download");
					UpdateVersion();
				}
				else
				{
					Logger.Log (LogSeverity.INFO, LogCategory.General, "App.onBadVersion(): user rejected download of latest version, exit app");
					exitApplication();
				}
			}
		}

		/// <summary>
		/// Only records the flag; the prompt waits until CheckUpdateAvailable runs when a room page
		/// stops being busy.
		/// </summary>
		private void onUpdateAvailable(ThreadMessage e)
		{
			Logger.DLog("onUpdateAvailable");
			m_isUpdateAvailable = true;
		}

		/// <summary>
		/// Dispatches a manager message by opcode to its handler; unknown opcodes are ignored. Each
		/// handler reads its own payload, so a message must not be passed to two handlers.
		/// </summary>
		public void MessageFromManager(object sender, ThreadMessage e)
		{
			switch (e.m_opcode)
			{
			case 20:
				onErrorMessage(e);
				break;
			case 36:
				onHandShakeResponse(e);
				break;
			case 6:
				onLogonSuccess(e);
				break;
			case 8:
				onEnterRoom(e);
				break;
			case 17:
				onDeviceKeyCreated(e);
				break;
			case 18:
				onDeviceKeyPending(e);
				break;
			case 24:
				onConfigSettings(e);
				break;
			case 25:
				onBadVersion(e);
				break;
			case 26:
				onUpdateAvailable(e);
				break;
			case 27:
				onMSsocketStopped();
				break;
			case 28:
				onToastMessage(e);
				break;
			case 32:
				onUserInfo();
				break;
			case 33:
				onLogsUploaded();
				break;
			case 34:
				onRoomInvite(e);
				break;
			case 35:
				onMoveToRoom(e);
				break;
			case 38:
				onSendRoomObjectMsg(e);
				break;
			case 53:
				onLogonElsewhere();
				break;
			case 54:
				onNameChanged();
				break;
			case 55:
				onCancelDragIntoRoom(e);
				break;
			case 57:
				OnAdditionalDeviceRegistrationKey(e);
				break;
			case 58:
				OnAdditionalDeviceRegistrationPending(e);
				break;
			case 59:
				OnOrganizationsList(e);
				break;
			case 60:
				OnNotify(e);
				break;
			case 61:
				OnNotifyStandardizedMsg(e);
				break;
			case 62:
				OnSupportAgentRequest(e);
				break;
			case 64:
				OnClientUrlsLoaded(e);
				break;
			case 65:
				OnAcctLogonInfoResp(e);
				break;
			case 66:
				OnSetupPortalLogonResp(e);
				break;
			case 67:
				OnAuthorizationResp(e);
				break;
			case 68:
				OnResetPasswordResults(e);
				break;
			case 70:
				OnDeclineDragIntoRoom(e);
				break;
			case 71:
				onBeginConnect();
				break;
			case 72:
				onUrlForLongItem(e);
				break;
			case 74:
				OnTryItRoomKey(e);
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Refreshes the displayed name on whichever of the home and room pages exist.
		/// </summary>
		private void onNameChanged()
		{
			if ( homePage != null )
			{
				homePage.SetUserDisplayName(s_userRecord.displayName);
			}
			if ( roomPage != null )
			{
				roomPage.onNameChanged();
			}
		}

		/// <summary>
		/// Passes a server object message to the room page; it assumes a room is open.
		/// </summary>
		private void onSendRoomObjectMsg(ThreadMessage e)
		{
			ObjectMsg resultMsg = (ObjectMsg)(e.NextMessage());
			roomPage.RcvMgrMessage(resultMsg);
		}

		/// <summary>
		/// Payload order (as ManagerClient hands it on): id, acknowledgement flag, URL name, title
		/// (headline), body (message). An acknowledgement is only sent after the user closes the alert.
		/// </summary>
		async private void OnNotify(ThreadMessage e)
		{
			ulong notificationId = (ulong) e.NextMessage();
			bool requiresAcknowledgement = (bool) e.NextMessage();
			string urlName = (string) e.NextMessage();
			string title = (string)e.NextMessage();
			string body = (string) e.NextMessage();
			await MainPage.DisplayAlert (title, body, MiroBex.Resx.AppResources.Button_OK);
			if (requiresAcknowledgement)
			{
				m_manager.SendUserNotificationAcknowledged(notificationId);
			}
		}

		/// <summary>
		/// Same flow as OnNotify, but the text is built locally from a standardized message id and
		/// a counted list of string parameters.
		/// </summary>
		async private void OnNotifyStandardizedMsg(ThreadMessage e)
		{
			ulong notificationId = (ulong) e.NextMessage();
			uint stdMsgId = (uint) e.NextMessage();
			bool requiresAcknowledgement = (bool) e.NextMessage();

			// The byte count tells how many string parameters follow; with 0 the list stays empty.
			byte parmCnt = (byte) e.NextMessage();
			List<string> parms = new List<string>();
			for (int i = 0; i < parmCnt; ++i)
			{
				parms.Add((string) e.NextMessage());
			}

			string displayMsg = GetStandardizedMessage(stdMsgId, parms);

			await MainPage.DisplayAlert ("", displayMsg, MiroBex.Resx.AppResources.Button_OK);
			if (requiresAcknowledgement)
			{
				m_manager.SendUserNotificationAcknowledged(notificationId);
			}
		}

		/// <summary>
		/// Picks a localized template and fills it from parms; ids 1, 2 and 5 use one parameter, 6
		/// uses two, 4 uses three and 3 none. Example: id 2 with parms ["10"] formats
		/// Msg_SysMaintenanceToBegin with "10"; an unknown id such as 9 formats Msg_UnexpectedError
		/// with 9.
		/// </summary>
		private string GetStandardizedMessage(uint aStandardizedMessageId, List<string> parms)
		{
			switch (aStandardizedMessageId)
			{
				case 1:  // error with Email address parm[0]
					return string.Format(MiroBex.Resx.AppResources.Msg_EmailNotDelivered, parms[0]);
				case 2: // Sys maintenance in parm[0] minutes
					return string.Format(MiroBex.Resx.AppResources.Msg_SysMaintenanceToBegin, parms[0]);
				case 3: // Sys maintenance currently going on
					return MiroBex.Resx.AppResources.Msg_SysMaintenanceBegun;
				case 4:
					return string.Format(MiroBex.Resx.AppResources.Msg_RoomRoleChanged, parms[0], parms[1], parms[2]);
				case 5:
					return string.Format(MiroBex.Resx.AppResources.Msg_RoomAccessRemoved, parms[0]);
				case 6:
					return string.Format(MiroBex.Resx.AppResources.Msg_RoomDeleted, parms[0], parms[1]);
				default:
					return string.Format(MiroBex.Resx.AppResources.Msg_UnexpectedError, aStandardizedMessageId);
			}
		}

		/// <summary>
		/// Reads the support agent's request in payload order: logon token, logon id, room id,
		/// agent instance id, agent name, request type, question title and question text.
		/// </summary>
		private void OnSupportAgentRequest(ThreadMessage e)
		{
			string aLogonToken = (string) e.NextMessage();
			ulong logonId = (ulong) e.NextMessage();
			ulong roomId = (ulong) e.NextMessage();
			string agentInstanceId = (string) e.NextMessage();
			string agentName = (string) e.NextMessage();
			ushort requestType = (ushort) e.NextMessage();
			string questionTitle = (string) e.NextMessage();
			string questionMsg = (string) e.NextMessage();

			HandleSupportAgentClientRequest(aLogonToken, roomId, agentInstanceId, agentName, requestType, questionTitle, questionMsg);
		}

		/// <summary>
		/// Asks the user to allow a support agent's request and reports the answer; the request is
		/// refused without asking unless IsRunningOnGlass2 holds and the type is ClientDetails or
		/// lower.
		/// </summary>
		async public void HandleSupportAgentClientRequest(string aLogonToken, ulong aRoomId, string agentInstanceId, string agentName, ushort requestType, string aQuestionTitle, string aQuestionMsg)
		{
			SupportAgentRequestType sRequestType = (SupportAgentRequestType) requestType;
			// Example: request type 5 (RoomServerDetails) is always answered with 0; type 1 on an
			// IsRunningOnGlass2 device is shown to the user.
			if (!IsRunningOnGlass2(s_userRecord) || requestType > (ushort) SupportAgentRequestType.ClientDetails)
			{
				m_manager.SendSupportAgentClientResponse(agentInstanceId, aRoomId, 0 /* no */, requestType);
				return;
			}

			string title = String.Format(MiroBex.Resx.AppResources.Title_SupportRequest, agentName);
			string body = "";
			if (sRequestType == SupportAgentRequestType.GatherLogfiles)
			{
				body = MiroBex.Resx.AppResources.Label_SupportUploadLogs;
			}
			else if (sRequestType == SupportAgentRequestType.StartAudioDetailLogs)
			{
				body = MiroBex.Resx.AppResources.Label_SupportStartAudioDetail;
			}
			else if (sRequestType == SupportAgentRequestType.StopAudioDetailLogs)
			{
				body = MiroBex.Resx.AppResources.Label_SupportStopAudioDetail;
			}

			// Only types 1 to 3 get a body text; for types 0 and 4 the alert shows the title
			// alone, and OK answers 1 without further action.
			byte aYesNo = 0;
			if (await MainPage.DisplayAlert(title, body, MiroBex.Resx.AppResources.Button_OK, MiroBex.Resx.AppResources.Button_Cancel))
			{
				aYesNo = 1;
				if (sRequestType == SupportAgentRequestType.GatherLogfiles)
				{
					string name = m_manager.userRecord.displayName;
					string email = m_manager.userRecord.email;
					string phone = string.Empty;
					string caseId = String.Empty;
					string comment = "Support request from " + agentName;
					uploadLogFiles(name, email, phone, caseId, comment);
				}
				else if (sRequestType == SupportAgentRequestType.StartAudioDetailLogs)
				{
					SetDetailedAudioLogging(true);
				}
				else if (sRequestType == SupportAgentRequestType.StopAudioDetailLogs)
				{
					SetDetailedAudioLogging(false);
				}
			}

			m_manager.SendSupportAgentClientResponse(agentInstanceId, aRoomId, aYesNo, requestType);
		}

		private void SetDetailedAudioLogging(bool aLogAudioDetails)
		{
            m_logAudioDetails = aLogAudioDetails;
		}

		/// <summary>
		/// Shows an invitation to a chat or a pull into a room, or queues it if another invitation
		/// is on screen; payload order is room id, invitor id, invitor name, room type, room key.
		/// </summary>
		private void onRoomInvite(ThreadMessage e)
		{
			Logger.DLog("onRoomInvite");

			try {
				ulong rid = (ulong)(e.NextMessage ());
				ulong invitor = (ulong)(e.NextMessage ());
				string invitorName = (string)e.NextMessage ();
				RoomType roomType = (RoomType)(e.NextMessage ());
				string roomKey = (string)e.NextMessage ();

				// An invitation to the room already open is ignored.
				if (rid == s_userRecord.CurrentRoomId && roomPage != null)
				{
					return;
				}

				// Invitations differing from the one on screen are queued; a repeat of the one on
				// screen reaches ShowAcceptChatDialog, which returns false because a dialog is up,
				// so the repeat is dropped.
				if (m_acceptChatDlg != null)   // in the middle of a request to enter room
				{
					// if there is already pending request, the new one will be queued,
					// and will show up when finish processing current one
					if (m_pendingDragUserId != invitor || m_pendingDragRoomId != rid)
					{
						Logger.DLog("App.onRoomInvite: currently showing a request. add invitor[{0}], rmId[{1}] to pending ", invitor, rid);
						if (m_pendingRequestEnterRoom == null)
						{
							m_pendingRequestEnterRoom = new List<RequestEnterRoomDetails>();
						}
						RequestEnterRoomDetails ered = new RequestEnterRoomDetails() { InvitorId = invitor, InvitorName = invitorName, RoomId = rid, RoomType = roomType, RoomKey = roomKey };
						m_pendingRequestEnterRoom.Add(ered);
						return;
					}
				}
				ShowAcceptChatDialog(invitor, invitorName, rid, roomType, roomKey);
			}
			catch (Exception ex)
			{
				Logger.DLog("{0}: {1}", ex.GetType().Name, ex.Message);
			}
		}

		/// <summary>
		/// Shows the oldest queued invitation; it is removed from the queue only if the dialog was
		/// actually shown, so a busy dialog leaves it first in line.
		/// </summary>
		private void ProcessPendingRequestEnterRoom()
		{
			Logger.DLog("App.ProcessPendingRequestEnterRoom: pending RequestEnterRoom = {0} ", m_pendingRequestEnterRoom != null ? m_pendingRequestEnterRoom.Count : -1);
			if (m_pendingRequestEnterRoom != null && m_pendingRequestEnterRoom.Count > 0) // check if any pending RequestEnterIxveDor
			{
				RequestEnterRoomDetails ered = m_pendingRequestEnterRoom[0];
				if (ShowAcceptChatDialog(ered.InvitorId, ered.InvitorName, ered.RoomId, ered.RoomType, ered.RoomKey))
				{
					// do not remove until accept dialog is showing - make sure that order is maintained
					m_pendingRequestEnterRoom.Remove(ered);
					ered = null;
				}
			}
		}

		/// <summary>
		/// Returns true when a new dialog was shown and false when one is already up. The answer is
		/// handled in the callback: decline notifies the server, accept closes any room and enters
		/// the new one after a delay, and either way the queue is advanced.
		/// </summary>
		private bool ShowAcceptChatDialog(ulong invitor, string invitorName, ulong roomId, RoomType roomType, string roomKey)
		{
			Logger.DLog("App.ShowAcceptChatDialog: invitor[{0}], name[{1}], rmId[{2}] ", invitor, invitorName, roomId);
			bool isShowingRequest = false;
			if (m_acceptChatDlg == null)
			{
				isShowingRequest = true;

				string msg;
				if (roomType == RoomType.Chat)  // chat invitation
				{
					msg = string.Format(MiroBex.Resx.AppResources.Label_ChatInvitation, invitorName);
				}
				else   // pulled in
				{
					msg = string.Format(MiroBex.Resx.AppResources.Label_DragIntoRoomRequest, invitorName);
				}

				// When a room is open the text warns that accepting will close it.
				if (roomPage != null)
				{
					msg += " ";
					msg += MiroBex.Resx.AppResources.Label_AcceptWillCloseRoom;
				}

				// The pending fields describe the dialog now on screen; onRoomInvite and
				// onCancelDragIntoRoom compare against them.
				m_dragInvitationCancelled = false;
				m_pendingDragRoomId = roomId;
				m_pendingDragUserId = invitor;
				m_pendingInvitorName = invitorName;
				IDevice device = BaseDevice.CreateNewInstance();
				m_acceptChatDlg = device.DisplayDialogBox(DialogBoxType.YES_NO,
					"",
					msg,
					false /*IsExecuting*/,
					(int btnRes) =>
					{
						// Button result 2 is the decline path; any other result accepts.
						if (btnRes == 2) //cancel
						{
							Logger.DLog("App.ShowAcceptChatDialog: declined");
							m_manager.SendDeclineDragIntoRoom(invitor, roomId);
							m_acceptChatDlg = null;
							m_pendingInvitorName = "";
							ProcessPendingRequestEnterRoom();
						}
						else
						{
							Logger.DLog("App.ShowAcceptChatDialog: accepted, rid {0} ", roomId);
							m_acceptChatDlg = null;

							// With a room open, it is closed and entry waits 1000 ms so the close
							// can finish; without one the enter request is queued at once (0 ms).
							int delayMS = 0;
							if (roomPage != null)
							{
								delayMS += 1000;
								roomPage.CloseRoom(false);
								roomPage = null;
							}

							Logger.DLog("App.ShowAcceptChatDialog: delayMS = {0} ", delayMS);
							Task.Delay(delayMS).ContinueWith((_) =>
							{
								Device.BeginInvokeOnMainThread(() =>
								{
									s_userRecord.CurrentRoomId = roomId;
									s_userRecord.Invitor = invitor;
									s_userRecord.roomType = roomType;

									if (roomType == RoomType.Chat)  // accept chat invitation
									{
										s_userRecord.chatBuddyId = invitor;
										s_userRecord.roomEnterType = RoomEnterType.AttemptNormalRoomFirst;
										m_manager.SendPulledInEnterRoom(0, s_userRecord.Invitor, s_userRecord.CurrentRoomId, Guid.Empty, Guid.Empty, "");
										if (homePage != null)
										{
											homePage.ClearPendingChat(invitor);
										}
									}
									else  // accept drag into room
									{
										// m_pendingInvitorName is not cleared on accept, so a
										// cancel arriving during the delay still matches, sets
										// m_dragInvitationCancelled and suppresses this entry; the
										// flag is reset afterwards.
										if (!m_dragInvitationCancelled)
										{
                                            s_userRecord.roomEnterType = RoomEnterType.PulledIn;

											if (string.IsNullOrWhiteSpace (roomKey))
											{
												m_manager.SendMovedEnterRoom(0, s_userRecord.Invitor, s_userRecord.CurrentRoomId, MeetingRoleType.Member, Guid.Empty, Guid.Empty);
											}
											else
											{
												Logger.DLog("App.ShowAcceptChatDialog: pulled in with key[{0}] ", roomKey);
												m_manager.SendPulledInEnterRoom(0, s_userRecord.Invitor, s_userRecord.CurrentRoomId, Guid.Empty, Guid.Empty, roomKey);
											}
                                        }
										m_dragInvitationCancelled = false;
									}
								});
							});

							// The next queued invitation is offered 1000 ms after accepting,
							// independent of the room delay above.
							Task.Delay(1000).ContinueWith((_) =>
							{
								Device.BeginInvokeOnMainThread(() =>
								{
									ProcessPendingRequestEnterRoom();
								});
							});
						}
						// Returning true tells the dialog box the button was handled.
						return true;
					});
			}
			return isShowingRequest;
		}

		/// <summary>
		/// A cancel for the invitation on screen closes that dialog, tells the user and moves on to
		/// the queue; otherwise matching entries are removed from the queue. Payload order is room
		/// id, then invitor id.
		/// </summary>
		async private void onCancelDragIntoRoom(ThreadMessage e)
		{
			Logger.DLog("onCancelDragIntoRoom");

			try {
				ulong roomId = (ulong)(e.NextMessage ());
				ulong invitor = (ulong)(e.NextMessage ());

				if (roomId == m_pendingDragRoomId && invitor == m_pendingDragUserId && !String.IsNullOrWhiteSpace(m_pendingInvitorName))
				{
					m_dragInvitationCancelled = true;
					if (m_acceptChatDlg != null)
					{
						IDevice device = BaseDevice.CreateNewInstance();
						device.CloseDialogBox(m_acceptChatDlg);
						m_acceptChatDlg = null;
					}
					string msg = String.Format(MiroBex.Resx.AppResources.Label_InvitationCancelled, m_pendingInvitorName);
					await MainPage.DisplayAlert(string.Empty, msg, MiroBex.Resx.AppResources.Button_OK);

					ProcessPendingRequestEnterRoom();
				}
				else if (m_pendingRequestEnterRoom != null) // check if any pending RequestEnterIxveDor
				{
					// check pending requests for this invitor - remove request already declined
					for (int i = 0; i < m_pendingRequestEnterRoom.Count; ++ i)
					{
						// Entries are matched on both invitor and room.
						RequestEnterRoomDetails ered = m_pendingRequestEnterRoom[i];
						if (ered.InvitorId == invitor && ered.RoomId == roomId)
						{
							Logger.DLog("App.onCancelDragIntoRoom: found invitor[{0}], rmId[{1}] in pending requests. remove it. ", invitor, roomId);
							m_pendingRequestEnterRoom.Remove(ered);
							ered = null;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.DLog("{0}: {1}", ex.GetType().Name, ex.Message);
			}
		}

		/// <summary>
		/// Moves the user into another room as ordered by the server: payload order is organization
		/// id, organization name, invitor, room id, target room name, role. Any open room is closed
		/// first.
		/// </summary>
		private void onMoveToRoom(ThreadMessage e)
		{
			Logger.DLog("onMoveToRoom");

			try
			{
				ulong orgId = (ulong)(e.NextMessage());
				string orgName = (string)e.NextMessage();
				ulong invitor = (ulong)(e.NextMessage());
				ulong rid = (ulong)(e.NextMessage());
				string targetRoomName = (string)e.NextMessage();
				MeetingRoleType role = (MeetingRoleType)(e.NextMessage());

				// A move into the room already open is ignored.
				if (rid == s_userRecord.CurrentRoomId && roomPage != null)
				{
					return;
				}

				// close current room if there is one
				if (roomPage != null)
				{
					roomPage.CloseRoom(false);
					roomPage = null;
				}

				// The organization id is stored in Invitor and then passed as the invitor argument
				// of SendMovedEnterRoom, which always requests the Member role here.
				s_userRecord.Invitor = orgId;
				s_userRecord.CurrentRoomId = rid;
				s_userRecord.roomEnterType = RoomEnterType.PulledIn;

				// need delay, otherwise Message2Server will not be re-created and MS will get null pointer exception
				Task.Delay(1000).ContinueWith((_) =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						// have room name to be able to display a message right away
						Logger.DLog("onMoveToRoom rid {0}: room name{1}", s_userRecord.CurrentRoomId, targetRoomName);

						m_manager.SendMovedEnterRoom(0, s_userRecord.Invitor, s_userRecord.CurrentRoomId, MeetingRoleType.Member, Guid.Empty, Guid.Empty);
					});
				});
			}
			catch (Exception ex)
			{
				Logger.DLog("{0}: {1}", ex.GetType().Name, ex.Message);
			}
		}

		/// <summary>
		/// The toast text goes to the room page, the home page or a Toast message, whichever
		/// ShowPopupMsg finds active.
		/// </summary>
		private void onToastMessage(ThreadMessage e)
		{
			string msg = (string)e.NextMessage ();
			ShowPopupMsg (msg);
		}

		/// <summary>
		/// Chat invitations go through a presence check first; other room types are sent straight
		/// to the manager.
		/// </summary>
		public async void SendInviteToRoom(ulong aRoomId, ulong aInviteeId, RoomType aRoomType, bool aPulled, bool aOfflineOK)
		{
			if (aRoomType == RoomType.Chat)  // only send chat invitation if not dnd and online
			{
				// An invitee not found in the buddy list receives no chat invitation and the room
				// page is not told.
				Buddy buddy = m_manager.buddyRecord.FindBuddy(aInviteeId);
				if (buddy != null)
				{
					// Do-not-disturb always blocks the invitation; offline blocks it unless
					// aOfflineOK is set. Either way the user is told and the room page can reset
					// its pending chat state.
					if (buddy.userMode == UserMode.DoNotDisturb)
					{
						string msg = string.Format(MiroBex.Resx.AppResources.Label_DoNotDisturbMsg, buddy.displayName);
						await MainPage.DisplayAlert("", msg, MiroBex.Resx.AppResources.Button_OK);
						if (roomPage != null)
						{
							roomPage.OnChatBuddyNotInvited();
						}
					}
					else if (!aOfflineOK && buddy.presenceState == PresenceState.Offline)
					{
						string msg = string.Format(MiroBex.Resx.AppResources.Label_OfflineMsg, buddy.displayName);
						await MainPage.DisplayAlert("", msg, MiroBex.Resx.AppResources.Button_OK);
						if (roomPage != null)
						{
							roomPage.OnChatBuddyNotInvited();
						}
					}
					else
					{
						m_manager.SendInviteToRoom(aRoomId, aInviteeId, aRoomType, aPulled, "");
					}
				}
			}
			else
			{
				m_manager.SendInviteToRoom(aRoomId, aInviteeId, aRoomType, aPulled, "");
			}
		}

		/// <summary>
		/// Uploads logs now if connected; otherwise it stores the arguments, starts a
		/// username-and-password connection without automatic logon, and onHandShakeResponse calls
		/// this method again after the handshake.
		/// </summary>
		public void uploadLogFiles(string name, string email, string phone, string caseId, string comments="")
		{
			Logger.DLog("App.uploadLogFiles: name[{0}], email[{1}], m_manager.isConnected()? {2} ", name, email, m_manager.isConnected());

			if (m_manager.isConnected())
			{
				// The upload runs on a worker task and appends " manufacturer model", then "
				// (architecture)" when known, then " OS version" followed by the release to the
				// comments; errors are only logged.
				Task.Run(() =>
					{
						try
						{
							IDevice device = BaseDevice.CreateNewInstance();

							string devArch = device.GetArchitecture();
							string manufAndModel = " " +
								device.GetManufacturer() + " " +
								device.GetModel();

							if (!string.IsNullOrEmpty(devArch))
							{
								manufAndModel += " (" + devArch + ")";
							}
							manufAndModel += " OS version" + device.GetVersionRelease();
							comments += manufAndModel;

							m_manager.uploadLogFiles(name, email, phone, caseId, comments);
						}
						catch (Exception e)
						{
							Logger.Log(LogSeverity.ERROR, LogCategory.FILE, "Upload log error: {0}", e.Message);
						}
					});

				// Cleared right after the task is started, not when the upload finishes, so a
				// replay from onHandShakeResponse does not repeat it.
				m_pendingUploadLogFiles = false;
				m_uploadInfo.Clear();
			}
			else
			{
				Logger.DLog("App.uploadLogFiles: save upload info for later. begin connect...");
				m_pendingUploadLogFiles = true;
				m_uploadInfo["name"] = name;
				m_uploadInfo["email"] = email;
				m_uploadInfo["phone"] = phone;
				m_uploadInfo["caseId"] = caseId;
				m_uploadInfo["comments"] = comments;

				m_manager.userRecord.automaticallyLogon = false;
				m_manager.userRecord.logonType = LogonType.UsernameAndPassword; 
				m_manager.BeginConnect();
			}
		}

		/// <summary>
		/// Handles messages from the room page; each opcode check is independent, so the order of
		/// the if blocks is the order of evaluation for a message.
		/// </summary>
		async public void MessageFromRoom(object sender, ThreadMessage e)
		{
			// The room asks for room keys; new room id, key type and count are relayed to the
			// manager.
			if (e.m_opcode == (int)PublicOpcodes.POPCODE_RMS_REQ_QUICK_KEY)
			{
				ulong newRoomId = (ulong)e.NextMessage();
				RoomKeyType roomKeyType = (RoomKeyType)e.NextMessage();
				ushort numreqkeys = (ushort)e.NextMessage();
				m_manager.SendCreateRoomKeys(newRoomId, roomKeyType, numreqkeys);
			}

			// Forward an ObjMessage to the network
			if ( e.m_opcode == 37 )
			{
				ObjectMsg msg = (ObjectMsg)e.NextMessage();
				m_manager.SendNetworkMessage(msg);
			}

			// Room connection lost. Messages about an old room, or about a room the user was
			// ejected from, are ignored; a foreground loss reconnects with the shared backoff, and
			// a background loss is left for OnResume.
			if ( e.m_opcode == 23 )
			{
				ulong roomId = (ulong)e.NextMessage ();

				Logger.DLog ("Lost connection to Room: {0}", roomId);

				if ( roomPage != null )
				{
					Logger.DLog ("Current Room: {0}, Is Ejected = {1}", roomPage.RoomId (), roomPage.IsEjected);
					// don't try to close the room again if we've already closed it or if we have been ejected
					if (roomPage.RoomId () != roomId || roomPage.IsEjected)
					{
						Logger.DLog (" App.MessageFromRoom(): An old room has closed or User has been ejected. ");
						return;
					}
				}

				Logger.DLog ("App.MessageFromRoom(): Lost connection to active Room: {0}, m_IsReconnect? {1}, m_reconnectAttemps = {2} ", roomId, m_IsReconnect, m_reconnectAttemps);

				// Same five-attempt rule as onMSsocketStopped, on the same shared counter, so
				// manager and room losses count toward one limit.
				if (running)
				{
					if (m_reconnectAttemps < 5)
					{
						m_IsReconnect = true;
						m_reconnectAttemps++;
					}
					else
					{
						m_IsReconnect = false;
						m_reconnectAttemps = 0;
					}

					if ( roomPage != null )
					{
						roomPage.listener -= new EventHandler<ThreadMessage> (MessageFromRoom);
						roomPage.Dispose();
						roomPage = null;
					}

					Logger.DLog ("App.MessageFromRoom(): pop room page. ");
					await MainPage.Navigation.PopAsync();

					// With the manager still connected the room is re-entered at once with the old
					// room token; otherwise the room id is remembered, automatic logon is set, and
					// the manager reconnects after 1001 to 5001 ms depending on the attempt.
					if ( m_IsReconnect )
					{
						if (m_manager.isConnected())
						{
							Logger.DLog ("App.MessageFromRoom(): attempt to re-enter room[{0}] ", roomId);
							m_manager.SendEnterRoom(0, roomId, s_userRecord.OldRoomToken);
						}
						else
						{
							s_userRecord.CurrentRoomId = roomId;
							s_userRecord.automaticallyLogon = true;
							Task.Delay(m_reconnectAttemps*1000 + 1).ContinueWith((_) =>
							{
								//this function has to be Main thread
								Device.BeginInvokeOnMainThread(()=>{
									if (m_manager !=null ) {
										m_manager.BeginConnect();
									}
								});
							});
						}
					}
					else
					{
						// After the retries are used up, a pulled-in user is moved back into the
						// current room; otherwise the user is told (when the manager is connected)
						// or, on Android without a connection, the manager-loss path runs.
						if (s_userRecord.roomEnterType == RoomEnterType.PulledIn)
						{
							Logger.DLog ("App.MessageFromRoom(): attempt to enter moved room[{0}] ", s_userRecord.CurrentRoomId);
							m_manager.SendMovedEnterRoom(0, s_userRecord.Invitor, s_userRecord.CurrentRoomId, MeetingRoleType.Member, Guid.Empty, Guid.Empty);
						}
						else
						{
							Logger.DLog ("App.MessageFromRoom(): lost room connection. m_manager.isConnected() = {0}", m_manager.isConnected());
							if (m_manager.isConnected())
							{
								Logger.DLog ("App.MessageFromRoom(): show Lost room connection dialog. ");
								await MainPage.DisplayAlert (MiroBex.Resx.AppResources.Title_LostConnection, MiroBex.Resx.AppResources.Label_LostRoomConnection, MiroBex.Resx.AppResources.Button_OK);
								m_manager.OnLogonOk();
							}
							else if (Device.RuntimePlatform == Device.Android)
							{
								onMSsocketStopped ();
							}
						}
					}
				}
				else if (roomPage != null)
				{
					// Checked on resume, where the stale room page is dropped before anything
					// else.
					Logger.DLog ("App.MessageFromRoom() Lost Room while app in background.");
					m_isReenterRoomOnResume = true;
				}
			}

			// A move request coming from the room is handled like the manager's move message.
			if ( e.m_opcode == 35 )
			{
				onMoveToRoom(e);
			}
		}

		/// <summary>
		/// The room key result is forwarded only to the room whose id it names.
		/// </summary>
		public void OnQuickKey(ulong rid, string key, RoomKeyType type)
		{
			if ( roomPage != null && roomPage.RoomId() == rid )
			{
				roomPage.OnQuickKey(rid, key, type);
			}
		}

		/// <summary>
		/// True when any of the wearable device checks matches the shared user record; false if the
		/// record is missing.
		/// </summary>
		public static bool IsWearable()
		{
			if ( s_userRecord == null )
			{
				return false;
			}

			if (IsRunningOnHMT(s_userRecord))
			{
				return true;
			}

			if (IsRunningOnGlass2(s_userRecord))
			{
				return true;
			}

			if (IsRunningOnEpsonBT200(s_userRecord))
			{
				return true;
			}

			if (IsRunningOnVuzix(s_userRecord))
			{
				return true;
			}
				
			return false;
		}

		/// <summary>
		/// Each IsRunningOn helper returns false off Android and otherwise matches strings from the
		/// user record: DigiLens and HMT test the manufacturer with a case-sensitive Contains,
		/// Glass2 and EpsonBT200 compare the manufacturer exactly and test a model prefix, and
		/// Vuzix lower-cases the manufacturer first.
		/// </summary>
		public static bool IsRunningOnDigiLens(UserRecord userRecord)
		{
			if (Device.RuntimePlatform != Device.Android)
				return false;
			return userRecord.manufacturer.Contains("DIGILENS");
		}

		public static bool IsRunningOnHMT(UserRecord userRecord)
		{
			if (Device.RuntimePlatform != Device.Android)
				return false;
			return userRecord.manufacturer.Contains ("Real");
		}

		public static bool IsRunningOnGlass2(UserRecord userRecord)
		{
			if (Device.RuntimePlatform != Device.Android)
				return false;
			return "Google".Equals(userRecord.manufacturer) && userRecord.model.StartsWith("Glass 2");
		}

		public static bool IsRunningOnEpsonBT200(UserRecord userRecord)
		{
			if (Device.RuntimePlatform != Device.Android)
				return false;
			return "EPSON".Equals(userRecord.manufacturer) && userRecord.model.StartsWith("embt2");
		}

		public static bool IsRunningOnVuzix(UserRecord userRecord)
		{
			if (Device.RuntimePlatform != Device.Android)
				return false;
			return userRecord.manufacturer.ToLower().Contains ("vuzix");
		}

		//Send event to request for device location from platform
		public void RequestDeviceLocation()
		{
			// Coordinates published back under LocationChanged reach OnLocationChanged through the
			// constructor's subscription.
			MessagingCenter.Send(this, "LocationRequested");
		}

		/// <summary>
		/// IsVRG builds and mobile builds report coordinates through different manager calls;
		/// nothing is sent from the login or home page or without a manager.
		/// </summary>
		private void OnLocationChanged(App sender, string coordinates)
		{
			Logger.DLog("App.OnLocationChanged: coordinates = {0}", coordinates);

			Page page = (Application.Current.MainPage as NavigationPage).CurrentPage;
			// if we are logged in and not on the login page or the home page, then route the location to the webserver
			if (m_manager != null && page != loginPage && page != homePage)
			{
				if (IsVRG)
				{
					m_manager.SendLocationVRG(coordinates, s_userRecord);
				}
				else
				{
					m_manager.SendLocationMobile(coordinates, s_userRecord);
				}
			}
		}

		/// <summary>
		/// Updates the version to the latest appliation.
		/// </summary>
		public void UpdateVersion()
		{
			// Type 0 opens the download progress popup before the UpdateVersion message starts the
			// download; later progress arrives through the OTAUpdate subscription.
			OnOTAUpdate(0, 0);
			MessagingCenter.Send<App>(this, "UpdateVersion");
		}

		/// <summary>
		/// Consumes the update flag once and, if the stored strategy allows, offers the download;
		/// on iOS nothing further happens, and IsRunningOnGlass2 devices download without asking.
		/// </summary>
		public async void CheckUpdateAvailable()
		{
			if (m_isUpdateAvailable)
			{
				Logger.DLog("CheckUpdateAvailable");
				m_isUpdateAvailable = false;

				UpgradePopupStrategy upgradeStrategy = GetUpgradePopupStrategy();
				Logger.Log (LogSeverity.INFO, LogCategory.General, "App.CheckUpdateAvailable(): Upgrade policy = {0}", upgradeStrategy);
				if ( upgradeStrategy == UpgradePopupStrategy.DoNotShow )
				{
					// ignore update
					Logger.Log (LogSeverity.INFO, LogCategory.General, "App.CheckUpdateAvailable(): ignore update.");
					return;
				}

				string newVersion = s_userRecord.latestVersion;
				Logger.Log (LogSeverity.INFO, LogCategory.General, "App.CheckUpdateAvailable(): new version available = {0}", newVersion);

				if ( Device.RuntimePlatform != Device.iOS )
				{
					bool upgradeNow = true;
					if (!IsRunningOnGlass2(s_userRecord))
					{
						string msg = string.Format(MiroBex.Resx.AppResources.Label_DownloadLatestQuery, newVersion);
						upgradeNow = await MainPage.DisplayAlert (MiroBex.Resx.AppResources.Title_NewVersionAvailable, msg, MiroBex.Resx.AppResources.Button_OK, MiroBex.Resx.AppResources.Button_Cancel);
					}
					if (upgradeNow)
					{
						Logger.Log (LogSeverity.INFO, LogCategory.General, "App.CheckUpdateAvailable(): user accepted download of version {0}", newVersion);
						UpdateVersion ();
					}
				} 
			}
		}

		/// <summary>
		/// Fires the update check each time the room page's IsBusy becomes false, so an update is
		/// only offered once a room has finished loading.
		/// </summary>
		private void OnRoomPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Page.IsBusyProperty.PropertyName)
			{
				if (roomPage != null && !roomPage.IsBusy)
				{
					Logger.Log (LogSeverity.INFO, LogCategory.NONE, "Room page is not busy, check for version update now.");
					CheckUpdateAvailable ();
				}
			}
		}

		/// <summary>
		/// Stores back camera max zoom, torch, front and back camera presence in
		/// Application.Current.Properties; without an IDevice the defaults of 1, false, false and
		/// false are stored.
		/// </summary>
		public void GetCameraDetails()
		{
			int cameraZoomMax = 1;
			bool hasTorch = false;
			bool hasCameraFacingFront = false;
			bool hasCameraFacingBack = false;

			IDevice dev = DependencyService.Get<IDevice>();
			if ( dev != null )
			{
				dev.GetCameraDetails(ref hasCameraFacingBack, ref cameraZoomMax, ref hasCameraFacingFront, ref hasTorch);
			}

			Application.Current.Properties["BackCameraMaxZoomFactor"] = cameraZoomMax;
			Application.Current.Properties["HasTorch"] = hasTorch;
			Application.Current.Properties["HasFrontCamera"] = hasCameraFacingFront;
			Application.Current.Properties["HasBackCamera"] = hasCameraFacingBack;
		}

		/// <summary>
		/// Keeps page references in step with the navigation stack and runs logout bookkeeping once
		/// the stack is back at the login page.
		/// </summary>
		private void OnPagePopped(object sender, NavigationEventArgs e)
		{
			Logger.DLog("App.OnPagePopped: popped = {0}, current = {1}", e.Page.GetType(), (Application.Current.MainPage as NavigationPage).CurrentPage.GetType());
			// A popped room page resets the room enter type, asks the manager to drop expired key
			// rooms while a home page exists, and applies a language change that onUserInfo
			// deferred.
			if (e.Page == roomPage)
			{
				roomPage = null;
				s_userRecord.roomEnterType = RoomEnterType.Normal;

				if (homePage != null)
				{
					m_manager.CheckForExpiredKeyRooms();
				}

				if (m_isLanguageChanged)
				{
					Logger.DLog("App.OnPagePopped() - user language has changed and room page has been popped. Apply new language now.");
					ApplyStoredLanguage();

					loginPage?.Reload();
					homePage?.Reload();
				}

				IsTryItRoomKeyUsed = false;
			}
			else if (e.Page == homePage)
			{
				Logger.DLog("App.OnPagePopped: dispose home page");
				homePage.Dispose();
				homePage = null;
			}

			// Back at the login page: organization requests are cancelled and automatic logon
			// restored; with the manager connected, LostNetwork keeps the session, while
			// ManagerCommand or a pending logout resets the user record and shuts the manager
			// down.
			if ((Application.Current.MainPage as NavigationPage).CurrentPage == loginPage )
			{
				m_requestOrgs = false;	
				m_requestOrgsUponLogout = false; 
				s_userRecord.automaticallyLogon = true;

				Logger.DLog("App.OnPagePopped(): logging out? {0}, rm exit code = {1}", m_isLoggingOut, m_roomExitCode);
				if (m_manager != null && m_manager.isConnected ())
				{
					if ( m_roomExitCode == RoomExitCode.LostNetwork )
					{
						m_isLoggingOut = false;
					}
					if ( m_roomExitCode == RoomExitCode.ManagerCommand )
					{
						m_isLoggingOut = true;
					}
					if (m_isLoggingOut && m_manager != null)
					{
						m_manager.resetUserRecord();
						m_manager.setShutdown();
					}
				}

				// IsVRG builds get the re-enter option back; other builds reload the page's
				// colors.
				if (IsVRG)
				{
					loginPage.ShowReenterOption(true);
				}
				else
				{
					loginPage.Reload ();
				}

				// Reset so the next pop is treated as user initiated unless SetRoomExitReason
				// records another reason.
				m_roomExitCode = RoomExitCode.UserInitiated;
			}
		}

		/// <summary>
		/// Room audio is suspended only when a call starts while the app is in the background;
		/// every other change resumes it, including a call starting in the foreground.
		/// </summary>
		private void OnPhoneStateChanged(bool isInCall)
		{
			Logger.DLog("App.OnPhoneStateChanged() - phone call active = {0}, app is running = {1}", isInCall, running);
			m_isPhoneCallActive = isInCall;
			if ( roomPage != null )
			{
				if ( m_isPhoneCallActive && !running )
				{
					roomPage.SuspendRoomAudio();
				}
				else
				{
					roomPage.ResumeRoomAudio();
				}
			}
		}

		/// <summary>
		/// App and Xamarin.Forms use different Culture class so we cannot directly set Culture to App or *.xaml file.
		/// This function will set the loaded language to App resource so all the Text will be displayed in resource language.
		/// See https://developer.xamarin.com/guides/xamarin-forms/advanced/localization/
		/// </summary>
		private void ApplyStoredLanguage()
		{
			// Clears the deferred-language flag, because the stored language is applied now;
			// without a stored value SetLanguage falls back to the invariant culture.
			m_isLanguageChanged = false;
			string storedUserLang = null;
			if (Application.Current.Properties.ContainsKey("UserLanguage"))
			{
				storedUserLang = Application.Current.Properties["UserLanguage"] as string;
				Logger.DLog("App.ApplyStoredLanguage() - storedUserLang = {0}", storedUserLang);
			}
			SetLanguage (storedUserLang);
		}

		/// <summary>
		/// Builds a culture from the language tag and applies it to the generated resources and the
		/// platform locale; iOS and Android only.
		/// </summary>
		public void SetLanguage(string language)
		{
			Logger.DLog("App.SetLanguage() - language = {0}", language);
			CultureInfo ci = null;
			if (language != null)
			{
				ci = CultureInfo.CreateSpecificCulture(language);
			}
			else
			{
				ci = CultureInfo.CreateSpecificCulture ("");
			}

			if (ci != null)
			{
				if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
				{
					// A writable culture gets a fresh DateTimeFormatInfo with a Gregorian
					// calendar, so dates are formatted the same way whatever the tag.
					if (!ci.IsReadOnly)
					{
						ci.DateTimeFormat = new DateTimeFormatInfo();
						ci.DateTimeFormat.Calendar = new GregorianCalendar ();
					}
					MiroBex.Resx.AppResources.Culture = ci;
					DependencyService.Get<ILocalize>().SetLocale(ci);
				}
			}
		}

		/// <summary>
		/// Compares the server's language (converted to a supported language) with the stored one;
		/// on change it stores and saves the new value, marks it changed, and applies it at once
		/// unless a room page is showing.
		/// </summary>
		private void onUserInfo()
		{
			// When set a value to Application.Current.Properties, it doesn't call SetLanguage.
			// Should be here to call SetLanguage if user info is update.
			var newLang = LocalizedStringsUtil.LanguageCodeToSupportedLanguage(s_userRecord.lang);
			string oldLang = string.Empty;
			if (Application.Current.Properties.ContainsKey("UserLanguage"))
			{
				oldLang = Application.Current.Properties["UserLanguage"] as string;
				// The record takes the stored value first, so it is correct even when the language
				// did not change.
				s_userRecord.UserLanguage = oldLang;
			}
			if (oldLang != newLang)
			{
				Logger.DLog("App.onUserInfo() - language changed from {0} to {1}", oldLang, newLang);
				Application.Current.Properties["UserLanguage"] = newLang;
				s_userRecord.UserLanguage = newLang;
				Application.Current.SavePropertiesAsync();
				m_isLanguageChanged = true;
				// Inside a room the change waits for OnPagePopped, so the room page is not
				// reloaded mid-session.
				if (((MainPage as NavigationPage).CurrentPage).GetType().Name != typeof(RoomPage).Name)
				{
					Logger.DLog("App.onUserInfo() - apply new language '{0}' now.", newLang);
					ApplyStoredLanguage();
					
					loginPage?.Reload();
					homePage?.Reload();
				}
			}
		}

		/// <summary>
		/// A room page takes priority, then the home page if it is the current page; otherwise a
		/// Toast message is published for a platform handler.
		/// </summary>
		private void ShowPopupMsg(string msg)
		{
			if (roomPage != null)
			{
				roomPage.ShowInfoMsg(msg, true);
			}
			else if (((MainPage as NavigationPage).CurrentPage).GetType().Name == typeof(HomePage).Name)
			{
				homePage.ShowInfoMsg(msg);
			}
			else
			{
				MessagingCenter.Send<App, string>(this, "Toast", msg);
			}
		}

		private void onLogsUploaded()
		{
			ShowPopupMsg (MiroBex.Resx.AppResources.Label_LogsUploaded);
		}

		/// <summary>
		/// Reads the microphone state from the open room; false when no room page exists.
		/// </summary>
		public static bool isMicOn
		{
			get
			{
				App app = Application.Current as App;
				if (app.roomPage == null)
					return false;
				return app.roomPage.isMicOn;
			}
		}

		/// <summary>
		/// Threshold differs from isAndroidVersion40x: here values below 18 count, so "17" gives
		/// true and "18" gives false, and a missing record or OS version also gives true on
		/// Android.
		/// </summary>
		public static bool isAndroid40x
		{
			get
			{
				if (Device.RuntimePlatform != Device.Android)
					return false;
				
				if (s_userRecord == null || s_userRecord.osVersion == null)
				{
					return true;
				}
				return System.Convert.ToInt32(s_userRecord.osVersion) < 18;
			}
		}

		/// <summary>
		/// This application doesn't yet explictly know the version of the operating system
		/// it is running on. Hence "don't show" is the default case until this code is updated
		/// to include knowledge of what underlying OS platform the application has found itself on.
		/// </summary>
		/// <returns>The upgrade popup strategy.</returns>
		public static UpgradePopupStrategy GetUpgradePopupStrategy()
		{	
			UpgradePopupStrategy pStrategy = UpgradePopupStrategy.DoNotShow;
			if (!m_BuildForGooglePlay)
			{
				//for now, we restrict updates via browser for Android at least
				if (Application.Current.Properties.ContainsKey("UpgradePopupStrategy"))
				{
					// The stored text is compared case-insensitively with "showifgreaterthanbuild"
					// and "show"; any other value keeps DoNotShow.
					string val = Application.Current.Properties["UpgradePopupStrategy"] as string;
					if (val.ToLower() == "showifgreaterthanbuild")
					{
						pStrategy = UpgradePopupStrategy.ShowIfGreaterThanBuild;
					}
					else if (val.ToLower() == "show")
					{
						pStrategy = UpgradePopupStrategy.Show;
					}
				}
			}
			Logger.DLog("App.GetUpgradePopupStrategy(): {0}", pStrategy);
			return pStrategy;
		}

		/// <summary>
		/// Saved immediately so the value survives restarts; the call is not awaited.
		/// </summary>
		public static void SetUpgradePopupStrategy(string value)
		{
			Logger.DLog("App.SetUpgradePopupStrategy(): {0}", value);
			Application.Current.Properties["UpgradePopupStrategy"] = value;
			Application.Current.SavePropertiesAsync();
		}

		/// <summary>
		/// Same pattern as GetUpgradePopupStrategy, matching "showcheckforupgrade" and
		/// "showmyroomupgrade" case-insensitively; anything else gives DoNotShow.
		/// </summary>
		public static AboutBoxUpgradeStrategy GetAboutBoxUpgradeStrategy()
		{	
			AboutBoxUpgradeStrategy abStrategy = AboutBoxUpgradeStrategy.DoNotShow;
			if (!m_BuildForGooglePlay)
			{
				//for now, we restrict updates via browser for Android at least
				if (Application.Current.Properties.ContainsKey("AboutBoxUpgradeStrategy"))
				{
					string val = Application.Current.Properties["AboutBoxUpgradeStrategy"] as string;
					if (val.ToLower() == "showcheckforupgrade")
					{
						abStrategy = AboutBoxUpgradeStrategy.ShowCheckForUpgrade;
					}
					else if (val.ToLower() == "showmyroomupgrade")
					{
						abStrategy = AboutBoxUpgradeStrategy.ShowMyRoomUpgrade;
					}
				}
			}
			Logger.DLog("App.GetAboutBoxUpgradeStrategy(): {0}", abStrategy);
			return abStrategy;
		}

		public static void SetAboutBoxUpgradeStrategy(string value)
		{
			Logger.DLog("App.SetAboutBoxUpgradeStrategy(): {0}", value);
			Application.Current.Properties["AboutBoxUpgradeStrategy"] = value;
			Application.Current.SavePropertiesAsync();
		}

		/// <summary>
		/// Returns an empty string when the server never supplied a URL.
		/// </summary>
		public static string GetCheckForUpdateUrl()
		{
			string weblinkurl = string.Empty;
			if (Application.Current.Properties.ContainsKey("CheckForUpdateUrl"))
			{
				weblinkurl = Application.Current.Properties["CheckForUpdateUrl"] as string;
			}
			Logger.DLog("App.GetCheckForUpdateUrl(): {0}", weblinkurl);
			return weblinkurl;
		}

		public static void SetCheckForUpdateUrl(string value)
		{
			Logger.DLog("App.SetCheckForUpdateUrl(): {0}", value);
			Application.Current.Properties["CheckForUpdateUrl"] = value;
			Application.Current.SavePropertiesAsync();
		}

		/// <summary>
		/// Full logout: manual-email users may cancel; otherwise the room is exited, pages are
		/// reset to the login page and the manager is shut down, then the logon token,
		/// organization, room id and room key are cleared.
		/// </summary>
		async public void LogOut()
		{
			// Set before the confirmation, so it stays set even if the user cancels.
			m_user_exited = true; // To prevent from Reconnect

			if (s_userRecord.logonType == LogonType.ManualEmail)
			{
				// give user a chance to decline log out
				if (!await MainPage.DisplayAlert("", MiroBex.Resx.AppResources.Label_QueryLogOut, 
					MiroBex.Resx.AppResources.Button_OK, MiroBex.Resx.AppResources.Button_Cancel))
				{
					return;
				}
			}

			// Must be set before setShutdown so the resulting socket stop is ignored by
			// onMSsocketStopped rather than treated as a lost connection.
			m_isLoggingOut = true;

			if ( roomPage != null )
			{
				Logger.DLog("App.LogOut() - exit room");
				roomPage.ExitRoom(RoomExitCode.UserInitiated);
			}

			if ( loginPage != null )
			{
				loginPage.OnLogOut();
			}
			
			// log out of organization
			Logger.DLog("App.LogOut() - pop to root");
			await MainPage.Navigation.PopToRootAsync();
			if ( homePage != null )
			{
				homePage.Dispose();
				homePage = null;
			}

			if (m_manager != null)
			{
				Logger.DLog("App.LogOut() - shutdown client manager");
				m_manager.setShutdown();
			}

			// we are really logged out, so clear the logon token,
			// the room key and last known organization
			s_userRecord.logonToken = Guid.Empty;
			s_userRecord.CurrentOrganizationId = 0;
			s_userRecord.CurrentRoomId = 0;
			s_userRecord.CurrentRoomKey = "";
		}

		/// <summary>
		/// Switches organization: shutting down and reconnecting with automatic logon off and
		/// m_requestOrgs set makes onHandShakeResponse request the organization list, and
		/// OnOrganizationsList then shows it on the home page.
		/// </summary>
		public void LogoutOfOrganization()
		{
			if (m_manager != null)
			{
				Logger.DLog("App.LogoutOfOrganization - current org[{0}] ", m_manager.userRecord.organizationName);

				// log out of organization
				m_manager.setShutdown();	
				m_requestOrgs = true;

				s_userRecord.automaticallyLogon = false;
				// Guests do not have permanent logon tokens but they also have
				// an organization they logon to , so let's remove the logon token
				// otherwise it will sign us in with a no longer valid logon token
				s_userRecord.logonToken = Guid.Empty;
				//we are changing orgs and not completely logging out, so empty room key and org id.
				s_userRecord.CurrentOrganizationId = 0;
				s_userRecord.CurrentRoomId = 0;
				s_userRecord.CurrentRoomKey = "";
				
				m_manager.BeginConnect();
			}
		}

		/// <summary>
		/// Builds the help address from baseUrl plus a platform-specific path and opens it only if
		/// it forms a well-formed absolute URI.
		/// </summary>
		async public void LaunchOnlineHelp()
		{
			if (s_userRecord != null)
			{
				string url = s_userRecord.baseUrl + "/Help";
				if (Device.RuntimePlatform == Device.Android)
				{
					url += "/MyRoomAndroid";
				}
				else if (Device.RuntimePlatform == Device.iOS)
				{
					url += "/MyRoomIos";
				}

				Logger.DLog("LaunchOnlineHelp(): url = {0}", url);
				if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
				{
					await Xamarin.Essentials.Browser.OpenAsync(new Uri(url), BrowserLaunchMode.SystemPreferred);
				}
			}
		}

		/// <summary>
		/// An empty or whitespace number logs and returns; otherwise a tel: URI is handed to the
		/// launcher without awaiting it.
		/// </summary>
		public void MakePhoneCall(string aPhoneNumber)
		{
			if (string.IsNullOrWhiteSpace(aPhoneNumber))
			{
				Logger.DLog("Unable to make phone call, number is empty");
				return;
			}

			string phoneUri = "tel:" + aPhoneNumber;
			Logger.DLog("Make phone call to {0}", aPhoneNumber);
			Launcher.TryOpenAsync(new Uri(phoneUri));
		}
		
		public async Task LaunchUrl(string aUrl)
		{
			string redirectUri;
			// if user forgot to type http:// before url, add it
				if (!aUrl.StartsWith("http://", true, null) && !aUrl.StartsWith("https://", true, null))
			{
				redirectUri = "http://" + aUrl;  
			}
			else
			{
				redirectUri = aUrl;
			}

			Logger.DLog("Launch url: {0}", redirectUri);
			try
			{
				await Xamarin.Essentials.Browser.OpenAsync(new Uri(redirectUri), BrowserLaunchMode.SystemPreferred);
			}
			catch (Exception e)
			{
				Logger.DLog("Launch URL exception: {0} ", e);
				ShowPopupMsg(MiroBex.Resx.AppResources.Label_UnableToOpenURL);
			}
		}
		
		/// <summary>
		/// Needs a stored device token; without one no request is sent.
		/// </summary>
		public void GetAdditionalDeviceRegistrationKey()
		{
			if (m_manager != null)
			{
				var devToken = VSettings.load(false).DeviceToken;
				if (devToken != null && devToken.Length > 0)
				{
					Logger.DLog("App.GetAdditionalDeviceRegistrationKey() - deviceId = {0}", s_userRecord.deviceId);
					m_manager.SendRequestForAddlDeviceRegistrationKey(s_userRecord.deviceId, devToken, string.Empty);
				}
			}
		}

		/// <summary>
		/// Shows the key for registering this device with another organization; payload order is
		/// key, then expiry. m_requestOrgsUponLogout is set so the next handshake with automatic
		/// logon off requests the organization list.
		/// </summary>
		private void OnAdditionalDeviceRegistrationKey(ThreadMessage e)
		{
			if (m_popupView != null && deviceWaitDialog != null)
			{
				m_popupView.Dismiss ();
				m_popupView = null;
				deviceWaitDialog = null;
			}

			string deviceKey = (string)e.NextMessage ();
			DateTime expires = (DateTime)e.NextMessage ();

			Logger.DLog("App.OnAdditionalDeviceRegistrationKey(): key = {0}, expires = {1}", deviceKey, expires);
			// The dialog is built without the try-it option.
			deviceWaitDialog = new RegisterDeviceDialog(deviceKey, expires, true);  // Not a TryIt key

			m_popupView = null;
			var page = (ContentPage)(Application.Current.MainPage as NavigationPage).CurrentPage;
			if (page != null) 
			{
				if (page == homePage)
				{
					homePage.OnDeviceRegistrationKeyReceived();
				}
				
				m_popupView = new PopupView (page.Content as Layout<View>, deviceWaitDialog);
				m_popupView.Show ();

				// Hiding the dialog dismisses its popup and clears both references, so later
				// handlers see no popup.
				deviceWaitDialog.PropertyChanged += (sender, ea) => 
				{
					if (ea.PropertyName == VisualElement.IsVisibleProperty.PropertyName && !deviceWaitDialog.IsVisible)
					{
						m_popupView.Dismiss();
						m_popupView = null;
						deviceWaitDialog = null;
					}
				};

				// On focus-driven devices focus is set 200 ms later, after the popup is laid out;
				// the null check covers a dialog closed during the wait.
				if (IsShowFocusState)
				{
					Task.Delay(200).ContinueWith((_) =>
						{
							Device.BeginInvokeOnMainThread(() =>
								{
									if (deviceWaitDialog != null)
									{
										Logger.DLog("App.OnAdditionalDeviceRegistrationKey: deviceWaitDialog.SetFocus()");
										deviceWaitDialog.SetFocus();
									}
								});
						});
				}
			}

			m_requestOrgsUponLogout = true;
		}

		/// <summary>
		/// Payload order is organization id, organization name, device name; a request arriving
		/// from the manager is never pre-authorized.
		/// </summary>
		public void OnAdditionalDeviceRegistrationPending(ThreadMessage e)
		{
			uint orgId = (uint)e.NextMessage ();
			string orgName = (string)e.NextMessage ();
			string deviceName = (string)e.NextMessage ();

			OnAdditionalDeviceRegistrationPending(orgId, orgName, deviceName, false);
		}

		/// <summary>
		/// Same accept or decline flow as onDeviceKeyPending, but the dialog gets the organization
		/// name in place of the device key, and the reply is sent without checking the connection,
		/// using the stored device token.
		/// </summary>
		public async void OnAdditionalDeviceRegistrationPending(uint orgId, string orgName, string deviceName, bool isPreAuth)
		{
			Logger.DLog("App.OnAdditionalDeviceRegistrationPending(): orgId = {0}, orgName = {1}, deviceName = {2}", orgId, orgName, deviceName);
			if (m_popupView != null && deviceWaitDialog != null)
			{
				m_popupView.Dismiss ();
				m_popupView = null;
				deviceWaitDialog = null;
			}

			bool isRegistered = false;
			if (IsRunningOnGlass2(s_userRecord) || isAndroidVersion40x(s_userRecord))
			{
				isRegistered = true;
			}
			else
			{
				// show pop up dialog with Cancel or Register buttons
				string eulaUrl, privacyUrl;
				if (m_manager.isConnected())
				{
					string key_eula = "Eula";
					if (!m_manager.clientUrls.TryGetValue(key_eula, out eulaUrl))
					{
						eulaUrl = s_userRecord.baseUrl + "/supportfiles/DRARORO_MyRoom_Service_Terms.pdf";
					}

					string key_privacy = "Privacy";
					if (!m_manager.clientUrls.TryGetValue(key_privacy, out privacyUrl))
					{
						privacyUrl = s_userRecord.baseUrl + "/supportfiles/DRARORO MyRoomPrivacy Notice-en-us.pdf";
					}
				}
				else
				{
					eulaUrl = s_userRecord.baseUrl + "/supportfiles/DRARORO_MyRoom_Service_Terms.pdf";
					privacyUrl = s_userRecord.baseUrl + "/supportfiles/DRARORO MyRoomPrivacy Notice-en-us.pdf";
				}

				m_completeRegistrationDlg = new CompleteRegistrationDialog(deviceName, orgName, eulaUrl, privacyUrl);
				var page = (ContentPage)(Application.Current.MainPage as NavigationPage).CurrentPage;
				if (page != null) 
				{
					var content = page.Content as Layout<View>;
					PopupView pv = new PopupView (content, m_completeRegistrationDlg);
					pv.Show ();

					isRegistered = await m_completeRegistrationDlg.RegistrationCompletedTask;
					Logger.Log (LogSeverity.INFO, LogCategory.NONE, "App.OnAdditionalDeviceRegistrationPending(): Complete Registration dialog closed, answer = {0}", isRegistered);

					pv.Dismiss();
					pv = null;
				}

				m_completeRegistrationDlg = null;
			}

			//send reply back to WebServer
			byte agreesOrDeclined = isRegistered ? (byte)1 : (byte)0;
			string deviceToken = VSettings.load(false).DeviceToken;
			m_manager.SendCompleteAddlDeviceRegistration(orgId, s_userRecord.deviceId, deviceToken, agreesOrDeclined, isPreAuth);
		}

		/// <summary>
		/// Shows the organization list on the home page, unless a pending attend link is waiting,
		/// in which case the first organization is logged on to at once.
		/// </summary>
		async private void OnOrganizationsList(ThreadMessage e)
		{
			Logger.DLog("App.onOrganizationsList(): org cnt = {0}, m_requestOrgsUponLogout = {1}", m_manager.organizations.Count, m_requestOrgsUponLogout);

			//before anything, if m_attendLink needs an org - grab the first one
			//this means we are going from logged out to in
			//in this case we don't care about requestOrgs
			//we just want to go through as if if it's asking for a valid org
			//then show the home page with the home page busy    
			if ( !String.IsNullOrWhiteSpace(m_attendLink))
			{
				m_manager.SendOrganizationLogon(m_manager.organizations.ElementAt(0).Id);
				return;
			}

			// Both request flags are cleared once a list has arrived.
			m_requestOrgs = false;
			m_requestOrgsUponLogout = false;

			if( loginPage != null)  
				loginPage.SetSpinning(false);
			if ( homePage == null )
			{
				homePage = new HomePage(m_manager);
			}
			
			if ( !String.IsNullOrWhiteSpace(m_attendLink))
			{
				//if we are given an Attendlink then ignore the default settings
				Logger.DLog("make sure mgr doesn't automatically go to room if there is only one");
				homePage.DoNotAutoEnterRoom = true;
			}
            homePage.RefreshOrganizationsList();

			// Pushed only if not already current, so refreshing the list does not stack a second
			// copy.
			if ((Application.Current.MainPage as NavigationPage).CurrentPage != homePage)
			{
				NavigationPage.SetHasNavigationBar(homePage, false);
				await MainPage.Navigation.PushAsync(homePage);
			}

			// During automatic reconnect the stored organization is logged on to again without
			// user input.
			if (m_IsReconnect && s_userRecord.CurrentOrganizationId != 0)
			{
				Logger.DLog("App.onOrganizationsList(): reconnect with org[{0}] ", s_userRecord.CurrentOrganizationId);
				m_manager.SendOrganizationLogon(s_userRecord.CurrentOrganizationId);
			}
		}

		/// <summary>
		/// Records why the room is being left for OnPagePopped; quick-key logons restore the room
		/// key only for LostNetwork, and room id and key are kept only for LostNetwork so reconnect
		/// can use them.
		/// </summary>
		public void SetRoomExitReason(RoomExitCode code)
		{
			Logger.DLog("App.SetRoomExitReason(): {0}", code);
			m_roomExitCode = code;
			if ( loginPage != null )
			{
				if (s_userRecord.logonType == LogonType.QuickOrTryKey)
				{
					loginPage.RestoreRoomKey(code == RoomExitCode.LostNetwork);
				}
			}

			if (code != RoomExitCode.LostNetwork)
			{
				Logger.DLog("App.SetRoomExitReason: clear reconnect data ");
				s_userRecord.CurrentRoomId = 0;
				s_userRecord.CurrentRoomKey = "";
			}
		}

		private void OnClientUrlsLoaded(ThreadMessage e)
		{
			if (loginPage != null)
			{
				loginPage.OnClientUrlsLoaded();
			}
		}

		/// <summary>
		/// These login responses are forwarded to the login page; when it is missing, the payload
		/// is not read.
		/// </summary>
		private void OnAcctLogonInfoResp(ThreadMessage e)
		{
			Logger.DLog("App.OnAcctLogonInfoResp");
			if (loginPage != null)
			{
				string jsonArray = (string) e.NextMessage ();
				AuthenticationStrategy auth = (AuthenticationStrategy) e.NextMessage ();
				string customResponseUrl = (string) e.NextMessage ();
				loginPage.OnAccountInfoResponse (jsonArray, auth, customResponseUrl);
			}
		}
	
		private void OnSetupPortalLogonResp(ThreadMessage e)
		{
			Logger.DLog("App.OnSetupPortalLogonResp");
			if (loginPage != null)
			{
				string custLogonUrl = (string)e.NextMessage ();
				string partnerId = (string) e.NextMessage ();
				string trackingId = (string) e.NextMessage ();
				loginPage.OnSetupPortalLogonResponse (custLogonUrl, partnerId, trackingId);
			}
		}

		private void OnAuthorizationResp(ThreadMessage e)
		{
			Logger.DLog("App.OnAuthorizationResp");
			if (loginPage != null)
			{
				string authCheckErrorUrl = (string) e.NextMessage ();
				ushort respCode = (ushort) e.NextMessage ();
				string respString = (string) e.NextMessage ();
				loginPage.OnAuthorizationResponse (authCheckErrorUrl, respCode, respString);
			}
		}

		private void OnResetPasswordResults(ThreadMessage e)
		{
			ushort respondCode  = (ushort) e.NextMessage();
			string responseMsg  = (string) e.NextMessage();
			string customResponseUrl  = (string) e.NextMessage();
			Logger.DLog("App.OnResetPasswordResults - respondCode = {0}, responseMsg = {1}, customResponseUrl = {2} ", respondCode, responseMsg, customResponseUrl);

			if (loginPage != null)
			{
				loginPage.OnResetPasswordResults(respondCode, responseMsg, customResponseUrl);
			}
		}

		/// <summary>
		/// Reads a platform-stored flag; false off Android or when the flag was never stored.
		/// </summary>
		public static bool IsSpeechRecognitionAvailable()
		{
			bool ret = false;
			if (Device.RuntimePlatform == Device.Android)
			{
				if (Application.Current.Properties.ContainsKey("HasSpeechRecognition"))
				{
					ret = (bool)Application.Current.Properties["HasSpeechRecognition"];
				}
			}
			return ret;
		}

		/// <summary>
		/// Processes a stored push note only for a manual-email logon that has not exited: decodes
		/// it, checks that it targets this user and has not expired, and passes it to the manager
		/// as a network message.
		/// </summary>
		void HandlePushObjMessage(string b64Msg)
		{
			Logger.DLog("Handle Push Notification");
			if (m_manager == null)
			{
				Logger.DLog("Login first before handling this push notification");
				return;
			}
			if (m_manager.m_userRecord != null)
			{
				//if the login type is NOT gal/pwd do not process the push note
				//if the user had logged out, do not process the push note
				if (!(m_manager.m_userRecord.logonType == LogonType.ManualEmail) || m_user_exited)
				{
					Logger.DLog("Login by email first before handling this push notification");
					return;
				}
			}
			try
			{
				ObjectMsg msg = ObjectMsg.FromBase64 (b64Msg);
				if (msg != null)
				{
					if (msg.Valid)
					{
						Logger.DLog("Intent PNS:push objMsg={0}", msg.OpCode);
						ulong ui = 0;
						bool isExpired = false;
						bool forMe = false;
						// An unparsable user id leaves 0, which only matches a user record whose
						// id is 0.
						ulong.TryParse(m_pushNoteUserId, out ui);
						if (m_manager.userRecord.userId == ui)
						{
							forMe = true;
						}

						//figure out if it is expired
						DateTime PushExpirationTime;
						long PushExpirationVal;
						// The expiration value is treated as ticks counted from the fixed base
						// date built here; an unparsable value leaves 0, giving the base date
						// itself, which is earlier than now, so the note counts as expired.
						long Ticks = new System.DateTime(1601, 01, 01, 0, 0, 0, 0).Ticks;
						long.TryParse(m_pushNoteExpiration, out PushExpirationVal);
						PushExpirationTime = new DateTime(PushExpirationVal + Ticks);
						if (PushExpirationTime < DateTime.UtcNow)
						{
							isExpired = true;
						}
						TimeSpan test = PushExpirationTime - DateTime.UtcNow;
						Logger.DLog("pns minutes to expire={0} intended userid={1}",test.TotalMinutes.ToString(),ui);
						if ((!isExpired) && forMe)
						{
							m_manager.OnNetworkMessage(msg);
						}
						else
						{
							Logger.DLog("ignoring this PN since it is expired or for a different user");
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.DLog("Error with push notification decode to objectmsg={0}",e.ToString());
			}
			//consume our push variables so the next time this is called they are fresh
			//unlike attend, push just stores values in member vars
			m_pushNoteExpiration = null;
			m_pushNoteUserId = null;
			m_pushNoteObjMsg = null;
		}

		/// <summary>
		/// Extracts the room key and either enters the room (connected), hands it to the login page
		/// (not busy), or keeps the link for later (login page busy).
		/// </summary>
		async void HandleAttendLink(string uriString)
		{
			Logger.DLog("App.HandleAttendLink");

			// IsVRG builds that are not registered drop the link.
			if (IsVRG && !m_manager.isRegistered)
			{
				m_attendLink = null;
				return;
			}

			string roomKey = GetAttendRoomKey(uriString);

			if (!String.IsNullOrWhiteSpace(roomKey))
			{
				// at this point we need to determine if we are logged in OR are on login page
				// logged in is mgr != null && is connected
				// otherwise its the login page
				if (m_manager != null && m_manager.isConnected())
				{
					// Inside a room the user must confirm; on OK the room is closed and entry
					// waits 1000 ms. Cancel keeps the current room, and the link is cleared either
					// way.
					if( roomPage != null )
					{
						bool answer = await roomPage.DisplayAlert(MiroBex.Resx.AppResources.Title_GoToAnotherRoom, string.Format(MiroBex.Resx.AppResources.Label_QueryGoToOtherRoom, roomKey), MiroBex.Resx.AppResources.Button_OK, MiroBex.Resx.AppResources.Button_Cancel);
						Logger.DLog("App.HandleAttendLink: user accepted to go to other room? {0} ", answer);
						if ( answer )
						{
							roomPage.CloseRoom(false);
							Task.Delay(1000).ContinueWith((_) =>
							{
								Device.BeginInvokeOnMainThread(() =>
								{
									GoToRoomWithKey(roomKey);
								});
							});
						}
					}
					else
					{
						m_attendLink = null;
						GoToRoomWithKey(roomKey);
					}

					m_attendLink = null;
				}
				else
				{
					Page page = (Application.Current.MainPage as NavigationPage).CurrentPage;
					Logger.DLog("App.HandleAttendLink: current page type[{0}], isBusy? {1} ", page.GetType(), page.IsBusy);

					if (page == loginPage)
					{
						// ongoing action from login page?
						if (loginPage.IsBusy)
						{
							// Kept for a later retry from OnResume, onLogonSuccess or
							// OnOrganizationsList; pages other than the login page drop nothing
							// and keep the link as it was.
							m_attendLink = uriString;
						}
						else
						{
							loginPage.OnEnterWithAttendRoomKey(roomKey);
							m_attendLink = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Requires a connected manager and a key; shows "entering with key" or, when a room name
		/// is given, a "Switching to" message, then enters with the old logon and room tokens.
		/// </summary>
		private void GoToRoomWithKey(string roomKey, string roomName="")
		{
			if (m_manager != null && m_manager.isConnected() && !string.IsNullOrWhiteSpace(roomKey))
			{
				string popMsg = String.IsNullOrWhiteSpace(roomName)? string.Format(MiroBex.Resx.AppResources.Label_EnteringRoomWithKey, roomKey) :  string.Format("Switching to {0}...", roomName);
				ShowPopupMsg(popMsg);
				Logger.DLog("App.GoToRoomWithKey: key[{0}], name[{1}] ", roomKey, roomName);
				m_manager.SendEnterByKey(0, roomKey, m_manager.userRecord.OldLogonToken, m_manager.userRecord.OldRoomToken);
			}
		}

		/// <summary>
		/// Takes everything after the last slash when the text contains "attend". Example:
		/// server/attend/AB12 yields AB12; a trailing slash yields an empty key, which
		/// HandleAttendLink then ignores.
		/// </summary>
		private string GetAttendRoomKey(string attendUrl)
		{
			string ret = string.Empty;
			if (!string.IsNullOrWhiteSpace(attendUrl))
			{
				// assume url looks like <web site IP or name> /attend/<roomcode>
				Logger.DLog("App.GetAttendRoomKey: Attend Uri[{0}]", attendUrl);
				if (attendUrl.Contains("attend"))
				{
					// find attend and attach on extra param at the end
					int index = attendUrl.LastIndexOf("/");
					ret = attendUrl.Substring(index + 1);
				}
			}
			Logger.DLog("App.GetAttendRoomKey: room key[{0}]", ret);
			return ret;
		}

		/// <summary>
		/// Runs only with a room open: closes it, enters the support room after 1000 ms, then 750
		/// ms later offers SMS or email notification if the contact details allow it.
		/// </summary>
		public void GoToSupportRoom(IdentifiedItemMenu.GoToSupportRoomEventArgs args)
		{
			Logger.DLog("App.GoToSupportRoom ");
			if (roomPage != null)
			{
				Logger.DLog("App.GoToSupportRoom: close current room ");
				roomPage.CloseRoom(false);
				// wait a second before going to next room - we need to close room first before
				// trying to enter room.
				Task.Delay(1000).ContinueWith((_) =>
					{
						Device.BeginInvokeOnMainThread(() =>
							{
								// go to the support room
								Logger.DLog("App.GoToSupportRoom: go to support room ");
								GoToRoomWithKey(args.ContactDetails.SupportRoomKey, args.ContactDetails.SupportRoomName);

								// this hack is to give sufficient time in room page to catch up so that we can bring up
								// the action sheet and play with text boxes.
								Task.Delay(750).ContinueWith((_2) =>
									{
										Device.BeginInvokeOnMainThread(async () =>
											{

												if (roomPage != null)
												{
													// An option is listed only when allowed and both its
													// target and its text are present.
													List<string> notifyActionList = new List<string>();
													if (args.ContactDetails.CanSms && !string.IsNullOrWhiteSpace(args.ContactDetails.SmsNumber) && !string.IsNullOrWhiteSpace(args.ContactDetails.SmsText))
													{
														notifyActionList.Add(MiroBex.Resx.AppResources.Label_OptionSMSMessage);
													}
													if (args.ContactDetails.CanEmail && !string.IsNullOrWhiteSpace(args.ContactDetails.EmailAddress) && !string.IsNullOrWhiteSpace(args.ContactDetails.EmailBody))
													{
														notifyActionList.Add(MiroBex.Resx.AppResources.Label_OptionEmailMessage);
													}

													if (notifyActionList.Count > 0)
													{
														string notifyAction = notifyActionList[0];
														// A single option is used without asking; with two
														// an action sheet is shown, and Cancel returns text
														// that matches neither option, so nothing is
														// launched.
														if (notifyActionList.Count > 1)
														{
															notifyAction = await roomPage.DisplayActionSheet(MiroBex.Resx.AppResources.Label_HowToNotifySupport, MiroBex.Resx.AppResources.Button_Cancel, null,
																																	notifyActionList.ToArray());
														}
														Logger.DLog("App.GoToSupportRoom: notification method = {0}", notifyAction);
														if (notifyAction == MiroBex.Resx.AppResources.Label_OptionSMSMessage)
														{
															LaunchSMS(args.ContactDetails.SmsNumber, args.ContactDetails.SmsText);
														}
														else if (notifyAction == MiroBex.Resx.AppResources.Label_OptionEmailMessage)
														{
															LaunchEmail(args.ContactDetails.EmailAddress, args.ContactDetails.EmailSubject, args.ContactDetails.EmailBody);
														}
													}
												}
											});
									});
							});
					});
			}
		}

		/// <summary>
		/// Both values are required; the sms: URI is only launched on Android.
		/// </summary>
		public void LaunchSMS(string phoneNumber, string message)
		{
			if (string.IsNullOrWhiteSpace(phoneNumber) || string.IsNullOrWhiteSpace(message))
			{
				return;
			}
			Logger.DLog("App.LaunchSMS: number[{0}], text[{1}] ", phoneNumber, message);

			if (Device.RuntimePlatform == Device.Android)
			{
				Launcher.TryOpenAsync(new Uri(string.Format("sms:{0}?body={1}", phoneNumber, message)));
			}
		}

		/// <summary>
		/// Address and body are required; the mailto: URI is only launched on Android.
		/// </summary>
		public void LaunchEmail(string address, string subject, string body)
		{
			if (string.IsNullOrWhiteSpace(address) || string.IsNullOrWhiteSpace(body))
			{
				return;
			}
			Logger.DLog("App.LaunchEmail: address[{0}], body[{1}] ", address, body);
			if (Device.RuntimePlatform == Device.Android)
			{
				Launcher.TryOpenAsync(new Uri(string.Format("mailto:{0}?subject={1}&body={2}", address, subject, body)));
			}
		}

		/// <summary>
		/// Renames the open room from the manager's record for it, if one exists.
		/// </summary>
		public void OnRoomsList()
		{
			if (roomPage != null)
			{
				RoomRecord rr = m_manager.GetRoomRecord(roomPage.RoomId());
				if (rr != null)
				{
					roomPage.OnRoomRename(rr.shortRoomName);
				}
			}
		}

		public ManagerClient GetManagerClient()
		{
			return m_manager;
		}

		/// <summary>
		/// Type 0 opens a progress popup if none exists; 1 starts progress with the total length; 2
		/// updates it; any other type finishes and dismisses it. Types 4 and 5 also show an error
		/// alert, even when no progress dialog was open.
		/// </summary>
		private void OnOTAUpdate(int type, long length)
		{
			if (type == 0)
			{
				if (m_progressDialog == null) {
					m_progressDialog = new ProgressDialog();
					m_progressDialog.SetMessage(MiroBex.Resx.AppResources.Label_DownloadingLatest);
					m_popupView = null;
					var page = (ContentPage)(Application.Current.MainPage as NavigationPage).CurrentPage;
					if (page != null) {
						m_popupView = new PopupView (page.Content as Layout<View>, m_progressDialog);
						m_popupView.Show ();
						return;
					}
				}
			}
			else
			{
				// For types 1 and 2 errMsg stays empty, so no alert follows.
				if ( m_progressDialog != null )
				{
					if (type == 1)
					{
						m_progressDialog.StartProgress(length);
					}
					else if (type == 2)
					{
						m_progressDialog.SetProgress(length);
					}
					else
					{
						m_progressDialog.Finish();
						m_popupView.Dismiss ();
						m_popupView = null;
						m_progressDialog = null;
					}
				}

				// otherwise an error occurred
				string errMsg = "";
				if (type == 4)
				{
					errMsg = string.Format(MiroBex.Resx.AppResources.Msg_UnexpectedError, "0068"); // internet not reachable
				}
				else if (type == 5)
				{
					errMsg = string.Format(MiroBex.Resx.AppResources.Msg_UnexpectedError, "0073"); // version not found on server
				}

				if (!string.IsNullOrEmpty(errMsg))
				{
					Logger.Log(LogSeverity.ERROR, LogCategory.General, "type = {0}, errMsg = {1}", type, errMsg);
					MainPage.DisplayAlert("", errMsg, MiroBex.Resx.AppResources.Button_OK);
				}
			}
		}

		/// <summary>
		/// Payload order is room id, target user id, user name; only the room named in the message
		/// is told.
		/// </summary>
		private void OnDeclineDragIntoRoom(ThreadMessage e)
		{
			ulong rId = (ulong)e.NextMessage();
			ulong targetUserId = (ulong)e.NextMessage();
			string username = (string) e.NextMessage();

			Logger.DLog("App.OnDeclineDragIntoRoom: rId[{0}], targetUserId[{1}], username[{2}] ", rId, targetUserId, username);
			if ( roomPage != null && roomPage.RoomId() == rId )
			{
				roomPage.OnDeclineDragIntoRoom(targetUserId, username);
			}
		}

		public void OnBuddyListChanged()
		{
			if ( roomPage != null )
			{
				roomPage.OnBuddyListChanged();
			}
		}

		/// <summary>
		/// Payload order is room id, item id, user id, URL; only the URL is used, and it is opened
		/// without awaiting.
		/// </summary>
		private void onUrlForLongItem(ThreadMessage e)
		{
			ulong roomId = (ulong)e.NextMessage();
			ushort itemId = (ushort)e.NextMessage();
			ulong userId = (ulong)e.NextMessage();
			string url = (string)e.NextMessage();
			LaunchUrl(url);
		}

		/// <summary>
		/// Android key codes are mapped to navigation keys; Tab and left Shift act as Right and
		/// Left, and Enter as Select. Other platforms pass Unknown.
		/// </summary>
		private void OnKeyPressed(int keyCode)
		{
			KeyCode kc = KeyCode.Unknown;
			if (Device.RuntimePlatform == Device.Android)
			{
				switch (keyCode)
				{
				case 19:  //Android.Views.Keycode.DpadUp
					kc = KeyCode.Up;
					break;
				case 20:  //Android.Views.Keycode.DpadDown
					kc = KeyCode.Down;
					break;
				case 21: //Android.Views.Keycode.DpadLeft
					kc = KeyCode.Left;
					break;
				case 22: //Android.Views.Keycode.DpadRight
					kc = KeyCode.Right;
					break;
				case 23: //Android.Views.Keycode.DpadCenter
					kc = KeyCode.Select;
					break;
				case 66: //Android.Views.Keycode.Enter
					kc = KeyCode.Select;
					break;
				case 61: //Android.Views.Keycode.Tab
					kc = KeyCode.Right;
					break;
				case 59: //Android.Views.Keycode.ShiftLeft
					kc = KeyCode.Left;
					break;
				default:
					kc = KeyCode.Unknown;
					break;
				}
			}

			// Keys reach the current page only when it implements IKeysGesturesHandler and no
			// registration dialog is open.
			if (m_completeRegistrationDlg == null && deviceWaitDialog == null)
			{
				object p = (Application.Current.MainPage as NavigationPage).CurrentPage;
				IKeysGesturesHandler kgh = p as IKeysGesturesHandler;
				if (kgh != null)
				{
					kgh.OnKeyPressedEvent(kc);
				}
			}
		}

	  /// <summary>
	  /// Pops when running or on Android; otherwise removes the current page without animation. The
	  /// result tells the caller which path was taken.
	  /// </summary>
	  public async Task<bool> PopOrRemoveCurrentPageAsync()
      {
			Logger.DLog("App.PopOrRemoveCurrentPage: running? {0} ", running);
	        //if we are running pop the page
	        //if we are not running removepage from stack
			if (running || Device.RuntimePlatform == Device.Android)
			{
				await MainPage.Navigation.PopAsync();
				return true; //ret run == true
			}
			else
			{
				var p = (Application.Current.MainPage as NavigationPage).CurrentPage;
				Application.Current.MainPage.Navigation.RemovePage(p);
				return false; //ret run == false
			}
      }

		/// <summary>
		/// Shows why room entry was refused, using the server's text or, if that is empty, a label
		/// chosen by error code (4, 57, 1020, other). It also resets the reconnect state so no
		/// further automatic retries follow.
		/// </summary>
		private void OnRoomEnterRefused(object sender, ManagerClient.RoomEnterRefusedEventArgs e)
		{
			if ((Application.Current.MainPage as NavigationPage).CurrentPage == loginPage)
			{	// Automatic Logon processing is in LoginPage
				loginPage.SetSpinning(false);
			}

			string title = MiroBex.Resx.AppResources.Label_EnterRoomError;
			string msg = e.ErrorMessage;
			if (string.IsNullOrWhiteSpace(e.ErrorMessage))
			{
				if (e.ErrorCode == 4)
				{
					msg = MiroBex.Resx.AppResources.Label_NoServersAvailable;
				}
				else if (e.ErrorCode == 57)
				{
					msg = MiroBex.Resx.AppResources.Label_ClientCannotEnter;
				}
				else if (e.ErrorCode == 1020)
				{
					msg = MiroBex.Resx.AppResources.Label_PrivateServerNotRunning;
				}
				else
				{
					msg = MiroBex.Resx.AppResources.Label_EnterRoomError;
					title = "";
				}
			}

			Logger.DLog ("App.OnRoomEnterRefused: code = {0}, message = {1} ", e.ErrorCode, msg);

			MainPage.DisplayAlert (title, msg, MiroBex.Resx.AppResources.Button_OK);

			// Request device signin (automatic logon) will retry after time-out, no need to reset here
			m_IsReconnect = false;
			m_reconnectAttemps = 0;
		}

		/// <summary>
		/// Requests camera permission through the platform service; on refusal the user may open
		/// the app settings. Returns false when no permission service is registered.
		/// </summary>
		async Task<bool> CheckAndRequestCameraPermission(bool isForCaptureVideo = true)
		{
			bool hasPerm = false;

			ISystemPermissions sysPerm = DependencyService.Get<ISystemPermissions>();
			if (sysPerm != null)
			{
				hasPerm = await sysPerm.CheckAndRequestCameraPermission();
				sysPerm.CheckAndRequestCameraPermissionCleanup();

				if (!hasPerm)
				{
					Logger.DLog("App.CheckAndRequesCameraPermissionAsync: no permission to use camera ");
					string msg = isForCaptureVideo ? MiroBex.Resx.AppResources.Label_AskCameraPermission : MiroBex.Resx.AppResources.Label_AskCameraPermissionForScanning;
					bool openSettingNow = await MainPage.DisplayAlert("", string.Format(msg, AppInfo.Name), MiroBex.Resx.AppResources.Button_GoToSettings, MiroBex.Resx.AppResources.Button_OK);
					Logger.DLog("App.CheckAndRequesCameraPermissionAsync: open settings? {0} ", openSettingNow);
					if (openSettingNow)
					{
						AppInfo.ShowSettingsUI();
					}
				}
			}

			return hasPerm;
		}

		/// <summary>
		/// Skips the permission check when the camera is already in use; results are handled now if
		/// running, otherwise on the next OnResume.
		/// </summary>
		public async void ScanBarQrCode(bool isCamInUse = false)
		{
			if (!isCamInUse)
			{
				bool hasPerm = await CheckAndRequestCameraPermission (false);  //camera
				Logger.DLog("QR code scanning - has permission to use camera? {0}", hasPerm);
				if (!hasPerm)
				{
					return;
				}
			}

			try
			{
				m_barCodeScanResults = "";
				IQrScanningService svc = DependencyService.Get<IQrScanningService>();
				if (svc != null)
				{
					Logger.DLog("QR code scanning - start scan");
					string scanResults = await svc.ScanAsync();
					if (scanResults != null)
					{
						m_barCodeScanResults = scanResults;
					}

					Logger.DLog("QR code scanning - scan results[{0}] ", m_barCodeScanResults);
					if (running)
					{
						HandleBarCodeScanResults();
					}
				}
				else
				{
					Logger.DLog("ERROR: No QR scanning service. ");
					MainPage.DisplayAlert("", MiroBex.Resx.AppResources.Label_QrServiceNotAvailable, MiroBex.Resx.AppResources.Button_OK);
				}
			}
			catch (Exception e)
			{
				Logger.DLog("QR code scanning failed: {0} ", e.ToString());
				MainPage.DisplayAlert("", MiroBex.Resx.AppResources.Label_QrScanningFailed, MiroBex.Resx.AppResources.Button_OK);
			}
		}

		/// <summary>
		/// Chooses one action for the scanned text, in order: an attend link under baseUrl enters
		/// that room, a well-formed absolute URI is opened, a valid room content item is displayed,
		/// anything else is searched on the web. The stored result is cleared at the end.
		/// </summary>
		private async void HandleBarCodeScanResults()
		{
			Logger.DLog("HandleBarCodeScanResults [{0}] ", m_barCodeScanResults);
			roomPage.ShowQRButton(true);
			if (!string.IsNullOrEmpty(m_barCodeScanResults))
			{
				string actionText = "";
				string contentInfo = "";
                // The link check needs both words (case-insensitive) and a prefix of baseUrl plus
                // "/attend"; otherwise the text falls through to the URI test.
                if (m_barCodeScanResults.ToLower().Contains("myroom") && m_barCodeScanResults.ToLower().Contains("attend"))
				{
					// application for room link scanning
					string attendPrefix = s_userRecord.baseUrl + "/attend";
					if (m_barCodeScanResults.StartsWith(attendPrefix))
					{
						actionText = MiroBex.Resx.AppResources.Label_GoToRoomInLink;	
					}
				}

				if (string.IsNullOrEmpty(actionText))
				{
					if (Uri.IsWellFormedUriString(m_barCodeScanResults, UriKind.Absolute))
					{
						actionText = MiroBex.Resx.AppResources.Label_OpenLink;
					}
					else
					{
						if (roomPage != null && roomPage.IsValidRoomContentItem(m_barCodeScanResults, out contentInfo))
						{
							actionText = MiroBex.Resx.AppResources.Label_OpenContentItem;
						}
						
						if (string.IsNullOrEmpty(actionText))
						{
							// Google it
							actionText = MiroBex.Resx.AppResources.Label_SearchOnGoogle;
						}
					}
				}
				
				if (!string.IsNullOrEmpty(actionText))
				{
					string msg = MiroBex.Resx.AppResources.Label_Results + "\n" + m_barCodeScanResults;
					if (!string.IsNullOrEmpty(contentInfo))
					{
						msg = MiroBex.Resx.AppResources.Label_Results + "\n" + contentInfo;
					}

					// Content items open without confirmation; every other action waits for the
					// user to choose it in the alert.
					bool decided = true;
					if (actionText != MiroBex.Resx.AppResources.Label_OpenContentItem)
					{
						decided = await roomPage.DisplayAlert(MiroBex.Resx.AppResources.Label_QrScanComplete, msg, actionText, MiroBex.Resx.AppResources.Button_Cancel);
					}

					if (decided)
					{
						if (actionText == MiroBex.Resx.AppResources.Label_GoToRoomInLink)
						{
							HandleAttendLink(m_barCodeScanResults);
						}
						else if (actionText == MiroBex.Resx.AppResources.Label_OpenContentItem)
						{
							roomPage.OnDisplayContentItem(m_barCodeScanResults);
						}
						else if (actionText == MiroBex.Resx.AppResources.Label_OpenLink)
						{
							LaunchUrl(m_barCodeScanResults);
						}
						else if (actionText == MiroBex.Resx.AppResources.Label_SearchOnGoogle)
						{
							Launcher.OpenAsync(new Uri(string.Format("https://www.google.com/search?q={0}", m_barCodeScanResults)));
						}
						else if (actionText == MiroBex.Resx.AppResources.Button_CopyToClipboard)
						{
							Xamarin.Essentials.Clipboard.SetTextAsync(m_barCodeScanResults);
						}
					}
				}

				m_barCodeScanResults = "";
			}
		}

		/// <summary>
		/// Uses the user's saved choice when set; otherwise snapshots show automatically only for a
		/// try-it room key on an IsVRG build.
		/// </summary>
		public static bool getShowSnapsAutomaticallySettingValue()
		{
			IVSettings settings = VSettings.load (false);
			bool isShowSnapshotsAutoSet = settings.IsShowSnapshotsAutoStateSet;
			bool showSnaps = false;
			if (!isShowSnapshotsAutoSet)
			{
				showSnaps = IsTryItRoomKeyUsed && IsVRG;
			}
			else
			{
				showSnaps = settings.IsShowSnapshotsAutomatically;
			}

			Logger.DLog("getShowSnapsAutomaticallyValue - isShowSnapsAutoSet? {0}, isShowAutomatically? {1}, IsTryItRoomKeyUsed? {2}, isVRG? {3}", isShowSnapshotsAutoSet, showSnaps, IsTryItRoomKeyUsed, IsVRG);
			return showSnaps;
		}
	}
}
