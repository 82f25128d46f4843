/*
 * Holds the state of a Xamarin.Forms content page that also serves as a room interface, a key and
 * gesture handler and a disposable object, and adds one static helper. The fields track the room
 * client, camera, audio, views, dialogs, timers and many on/off flags. Two public properties let
 * other code read audio suspension and ejection but not set them. The helper tells whether a user
 * record reports an Android API level of 16 or lower.
 */
using System;
using Xamarin.Forms;
using Vclient;
using Base;
using System.Collections.Generic;
using System.Linq;
using Whiteboard;
using Xamarin.Essentials;
using static Base.Util;
using MyRoomUtil;
using static Whiteboard.Whiteboard;

namespace MiroBex
{
	public partial class RoomPage : ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable
	{
		public event EventHandler<ThreadMessage> listener;
		private RoomClient roomClient;
		private CameraPreview cameraPreview;
		private DateTime cameraStartTime;
		private bool flashOn;
		private bool m_face_detect;
		private bool m_autoStartVideo;
		private bool m_showingContentPage;
		private bool m_showingSettingsPage;
		private bool m_wasFullScreenView;
		private bool m_toggleVideoOnOff;
		private bool m_switchFromIMRoom;
		/// <summary>
		/// A CancellationTokenSource cannot be reset once cancelled, so each new cancellable
		/// operation needs a fresh instance.
		/// </summary>
		private System.Threading.CancellationTokenSource m_cancellationToken;
		private ActivityIndicator waitIndicator;
		private IAudio m_iAudio;
		/// <summary>
		/// The private setter means only this class changes the value; other code can read it but
		/// cannot set it.
		/// </summary>
		public bool IsAudioSuspended { get; private set; }
		private IAgora m_iAgora;
		private ProgressBar networkTestProgressBar;
		Base.Util.CameraFacing cameraFacing;
		ChatView chatView;
		private TimerView m_timerView;
		private TimerView m_leftTimerView;
		private SurveyView m_surveyView;
		private SurveyView m_leftSurveyView;
		private ProfileView m_profileView;
		TaskView taskView;
		UrlView m_urlView;
		PeopleItemView peopleView;
		Settings m_settings;
		ContentItemView contentView;
		bool mLeavingRoomOnPurpose;
		Whiteboard.Whiteboard whiteboard;
		Notes m_notes;
		UnknownContent m_unknownContent;
		HostedVideo m_hostedVideo;
		public VideoFileView m_videoFileView;
		Table m_table;
		RoomToolbar m_toolbar;
		PopupMenu m_popupMenu;
		View m_fullscreenView;
		VideoToolbar m_videoToolbar;
		ServerConfigSettings m_configSettings;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread, so any handler that touches
		/// views must switch to the main thread first.
		/// </summary>
		System.Timers.Timer configTimer;
		System.Timers.Timer delayKeyFrameRequestTimer;
		BasicDialog m_dialog;
		private bool m_savedMicOn;
		private bool m_savedSpeakerOn;
		private bool m_audioConfRequestCancelled;
		private ulong m_pendingAudioUserId;
		private bool m_visionImageInProgress;
		private bool m_usbCameraOperationInProgress;
		private ulong m_eventId;
		private int m_secondsUntilEventStarts;
		private int m_secondsUntilEventEnds;
		private short m_eventCapacity;
		private bool m_yesNoPollRunning; // becomes true when user starts a YesNoPoll
		private StackLayout m_infoMsgLayout;    // one per room
		private Label m_recordingLabel;
		private bool m_someOneElseIsRecording;
		private bool m_iAmRecording;
		private bool m_iPausedRecording;
		public System.Timers.Timer m_recordingTimer;
		private int m_recordingSeconds;
		private RoomExitCode m_exitCode;
		private Button m_buttonNextView;
		/// <summary>
		/// Keyed by ulong, so each key holds at most one string; Add throws on an existing key,
		/// while the indexer overwrites it.
		/// </summary>
		private Dictionary<ulong, string> m_handsUpList;
		private HandsUpView m_handsUpView;
		private bool m_isMyHandUp;
		private bool m_isVideoLargeResolutionEnabled;
		private bool m_isEnhancedCameraEnabled;
		private bool m_isMaxSnapshotResEnabled;
		private bool m_isNetworkHealthEnabled;
		private MenuPanel m_menuPanel;
		private Button m_editWhiteboardButton;
		private bool m_isEditingWhiteboard;
		private EditToolbox m_editToolbox;
		private Whiteboard.Whiteboard m_whiteboardBeingEdited;
		private TapGestureRecognizer m_whiteboardDoubleTapGR;
		private Button m_nextWhiteboardButton;
		private Button m_previousWhiteboardButton;
		private Button m_closeWhiteboardButton;
		private Button m_startVideoButton;
		private Button m_restartVideoButton;
		private Button m_closeVideoButton;
		private bool m_videoPlaying;
		private bool m_isShowWalkIns;
		private ulong m_voipWaitUserId;             // Userid of the person we sent the "connect request" to
		private object m_voipHandshakeDlg;         // The dialog that is currently waiting for VOIP handshake response
		private VoiceCommandMgr m_vcMgr;
		private bool m_isEjected;
		private bool m_wasSpeakerOnWhenPermissionChanged;
		private Image m_roomBackground;
		private Image m_roomLogoImage;
		private IdentifiedItemMenu m_identifiedItemMenu;
		private bool m_showIdentifiedItemMenuOnContentClose;
		/// <summary>
		/// Read-only view of m_isEjected, so the ejection state can be set only inside this class.
		/// </summary>
		public bool IsEjected { get { return m_isEjected; } }
		/// <summary>
		/// Public field that starts at 4; it is neither readonly nor a property, so any code can
		/// change it at any time.
		/// </summary>
		public int InfoMsgDuration = 4;
		InviteToRoomDialog m_inviteToRoomDlg;
		private Button m_btnHiddenInviteToRoom;
		private InviteeRolesOptions m_inviteeRolesOptions;
		private object m_myRoomInviteSentDlg;
		private ulong m_inviteeUserId;
		private bool m_ignoreVideoFrames;

		IKeysGesturesHandler m_viewWithKeyboardFocus;     // the view receiving events from C, shift-C, T, shift-T, W, shift-W, E, P, space bar, page down, page up, etc
		IKeysGesturesHandler m_prevViewWithKeyboardFocus;
		private System.Timers.Timer m_snapshotTimer;
		bool m_isSharingScreen;
		private Label m_sharingScreenLabel;
		private StackLayout m_indicatorsLayout;
		private BoxView m_blankFullScreenView;
		private object m_dlgYesNo;

		/// <summary>
		/// Returns true only on an Android device whose record holds a whole-number osVersion of at
		/// most 16, so "16" or "9" give true and "17" gives false. The platform test reads
		/// Device.RuntimePlatform, the platform this code runs on, not anything in the record, so
		/// on iOS it returns false for every record.
		/// </summary>
		private static bool isAndroidVersion41OrLess(UserRecord userRecord)
		{
			// Checked first, so osVersion is never parsed off Android.
			if (Device.RuntimePlatform != "Android") {
				return false;
			}
			// A null, empty or dotted value such as "4.1" is not a whole-number API level, so it
			// counts as false here.
			return int.TryParse(userRecord.osVersion, out int apiLevel) && apiLevel <= 16;
		}
	}
}
