using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Security.Cryptography;
using System.Threading;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Base;
using static Base.Util;
using Vclient;
using MyRoomUtil;
using MiroBex.Resx;
using System.Runtime.CompilerServices;

namespace MiroBex
{
    public partial class RoomPage : ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable
    {
        #region Menu button event handlers
        private void OnMoreButtonClicked()
        {
            if (roomClient == null)
            {
                return;
            }

            if (Util.IsELLETOR)
            {
                //raise to top for android 
                ((RelativeLayout)Content).RaiseChild(m_popupMenu);
                
                List<string> menuItems = new List<string>
                {
					AppResources.Label_About,
					AppResources.Label_Chat
				};

                if (haveRoomPermission(RoomPermissions.FileShareWrite))
                {
					menuItems.Add(AppResources.Label_InviteToRoom);
				}

                if (haveRoomPermission(RoomPermissions.ReadUserList))
                {
					menuItems.Add(String.Format(AppResources.Label_RoomPeopleCount, roomClient.users.Count));
				}

                if (haveRoomPermission(RoomPermissions.FileShareRead))
				{
					menuItems.Add(AppResources.Label_Content);
				}
				
                if (haveRoomPermission(RoomPermissions.VideoFileShareWrite))
				{
					menuItems.Add(AppResources.Label_QuickKey);
				}
                
                if (haveRoomPermission(RoomPermissions.QueryUserStatus))
                {
                    // The same menu slot toggles between starting and ending issue resolution.
                    if(!roomClient.m_resolveIssueInProgress)
                        menuItems.Add(AppResources.Label_ResolveIssue);
                    else
                        menuItems.Add(AppResources.Label_EndResolveIssue);
                }

                // Recording items appear only when the room allows recording minutes (above 0). If
                // someone else is recording, only Stop is offered. If this user is recording,
                // neither item is added.
                if (haveRoomPermission(RoomPermissions.ViewRecordings) && roomClient.m_maxRecordingMinutes > 0)
                {
                    if(this.m_someOneElseIsRecording)
                    {
                        menuItems.Add(AppResources.Label_StopRecording);
                    }
                    else if (!this.m_iAmRecording)
                    {
                        menuItems.Add(AppResources.Label_StartRecording);
                    }
                }          

                menuItems.Add(AppResources.Label_ScanQrCode);

                // Screen sharing is offered only on Android, and its label follows the current
                // sharing state.
                if(Device.RuntimePlatform == "Android")
                {
                    if(haveRoomPermission(Base.Util.RoomPermissions.ScreenSharing))
                    {
                        var screenShareMenu = m_isSharingScreen ? AppResources.Label_StopSharingScreen : AppResources.Label_ShareScreen;
                        menuItems.Add(screenShareMenu);
                    }
                }

                // These three items always come last, in this order.
                menuItems.Add(AppResources.Title_Settings);
                menuItems.Add(AppResources.Label_UploadLogs);
				menuItems.Add(AppResources.Label_CloseELLETOR);
                m_popupMenu.Show(menuItems);
            }
            else
            {
                ShowMenuPanel();
            }
        }

        private void OnQuickKeyButtonClicked()
        {
            OnRequestQuickKey();
        }

        private void OnUpdateVersionButtonClicked()
        {
			MessagingCenter.Send(this, "UpdateVersion");
		}
        #endregion //Menu button event handlers

		#region very
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Reached only if Dispose was never called, because Dispose suppresses finalization.
		/// </summary>
		~RoomPage()
		{
			DisposeUtils.LogUndisposed(this);
			Dispose(false);
		}


		protected virtual void Dispose(bool disposing)
		{
            Logger.DLog("---   Dispose Room   --- {0}", RoomId());

			// This is set on both the Dispose and finalizer paths. Managed objects are released
			// only when disposing is true.
			mLeavingRoomOnPurpose = true;
			if (disposing)
            {
                // If any step throws, the exception is logged and every later step is skipped,
                // including the unsubscribe.
                try
                {
                    // While the VisionAR service is active, OnVisionARButtonClicked toggles it
                    // off, so this stops it before anything else is released.
                    if(App.m_isVisionARServiceActive)
                    {
						Logger.DLog("stop the VisionAR service first");
                        OnVisionARButtonClicked();                        
                    }

					if (contentView != null)
					{
						contentView.Closed -= this.onChildPageClosed;
					}

					// Each resource is stopped, disposed and set to null, so a second Dispose call
					// skips it.
					if (configTimer != null)
					{
                        configTimer.Stop();
                        configTimer.Dispose();
                        configTimer = null;
					}

					if (delayKeyFrameRequestTimer != null)
					{
						delayKeyFrameRequestTimer.Stop();
						delayKeyFrameRequestTimer.Dispose();
						delayKeyFrameRequestTimer = null;
					}
					

					if(m_recordingTimer != null)
					{
						m_recordingTimer.Stop();
						m_recordingTimer.Dispose();
						m_recordingTimer = null;
					}

					SnapshotTimerStartStop(false);

					//iterate through the floating views and clean up teh media players
					foreach (View floatView in floatingViews)
					{
						if (floatView is VideoWhiteboard)
						{
							((VideoWhiteboard)floatView).Dispose();
						}
					}
					floatingViews.Clear();

					//clean up DI stuff--------------
					if (m_iAudio != null)
					{
                        m_iAudio.Dispose();
                        m_iAudio = null;
					}

					//clean up roomClient
					if(roomClient != null)
                    {
                        roomClient.Dispose();
                        roomClient = null;
                    }

                    if (m_iAgora != null)
                    {
                        m_iAgora.Dispose();
                        m_iAgora = null;
                    }

					ImageCache.clear();

					UnSubscribeFromAll();

					if (m_toolbar != null)
                    {
                        m_toolbar.Dispose();
                        m_toolbar = null;
                    }

					if(whiteboard != null)
					{
                        whiteboard.Dispose();
                        whiteboard = null;
					}

				} catch (Exception e)
				{
					Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);
				}
			}
		}

        public void UnSubscribeFromAll()
        {
            // RoomPage
            MessagingCenterX.Unsubscribe<App>(this, "TimerDlgDismissed");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "SettingsClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "CloseContentClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "MicButtonClicked");
            MessagingCenterX.Unsubscribe<Application, bool>(this, "MicOnOff");
            MessagingCenterX.Unsubscribe<Application, bool>(this, "AudioInterruption");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "SpeakerButtonClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "CallButtonClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "CameraButtonClicked");
            MessagingCenterX.Unsubscribe<App>(this, "USBCameraQRCodeResult");
            MessagingCenterX.Unsubscribe<App>(this, "VideoFileEnded");
            MessagingCenterX.Unsubscribe<App>(this, "VisionARSwipeDown");
            MessagingCenterX.Unsubscribe<App>(this, "VisionARSwipeUp");
            MessagingCenterX.Unsubscribe<App>(this, "VisionARSingleTap");
            MessagingCenterX.Unsubscribe<App>(this, "VisionARDoubleTap");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "QRCodeReaderButtonClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "VisionARButtonClicked");
            MessagingCenterX.Unsubscribe<App>(Application.Current, "VisionARGlassesAttached");
            MessagingCenterX.Unsubscribe<Application, bool>(this, "CameraTurnOnOrOff");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "BackButtonClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "CloseELLETORButtonClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar, Rectangle>(this, "MoreButtonClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "QuickKeyButtonClicked");
            MessagingCenterX.Unsubscribe<View>(this, "ChatClicked");
            MessagingCenterX.Unsubscribe<View>(this, "TranslateClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "AboutButtonClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "UplaodLogsClicked");
            MessagingCenterX.Unsubscribe<PopupMenu, String>(this, "MenuItemSelected");
            MessagingCenterX.Unsubscribe<VideoToolbar>(this, "SwapCameraClicked");
            MessagingCenterX.Unsubscribe<VideoToolbar>(this, "RotateCameraViewClicked");
            MessagingCenterX.Unsubscribe<View>(this, "SnapVideoClicked");
            MessagingCenterX.Unsubscribe<View>(this, "ToggleSnapshotSize");
            MessagingCenterX.Unsubscribe<View>(this, "CameraFlashClicked");
            MessagingCenterX.Unsubscribe<View, int>(this, "ZoomValueChanged");
            MessagingCenterX.Unsubscribe<RoomToolbar, int>(this, "ZoomVoiceCmd");
            MessagingCenterX.Unsubscribe<RoomToolbar, int>(this, "MicLevelCmd");
            MessagingCenterX.Unsubscribe<EditToolbox, bool>(this, "IsEditing");
            MessagingCenterX.Unsubscribe<EditToolbox, EditToolbox.EditTool>(this, "ToolChanged");
            MessagingCenterX.Unsubscribe<EditToolbox, Color>(this, "ColorChanged");
            MessagingCenterX.Unsubscribe<EditToolbox>(this, "EraseSelected");
            MessagingCenterX.Unsubscribe<EditToolbox>(this, "EraseAll");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "ToggleResolution");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "ToggleChatSound");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "ToggleSpeakerPhone");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "ToggleNetworkHealth");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "StartRecordingButtonClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "PauseRecordingButtonClicked");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "StopRecordingButtonClicked");
            MessagingCenterX.Unsubscribe<App, string>(this, "CameraToastInfo");
            MessagingCenterX.Unsubscribe<App>(this, "FaceDetectionNotSupported");
            MessagingCenterX.Unsubscribe<App, string>(this, "SpeechRecognitionResults");
            MessagingCenterX.Unsubscribe<Whiteboard.Whiteboard, Annotation>(this, "VideoAnalysisBoxTapped");
            MessagingCenterX.Unsubscribe<View>(this, "Camera_Face_Detect");
            MessagingCenterX.Unsubscribe<RoomToolbar>(this, "ToggleFaceBlurring");
            MessagingCenterX.Unsubscribe<App, string>(this, "USBCameraDisconnected");
            MessagingCenterX.Unsubscribe<App, Boolean>(this, "ShareScreenStausChanged");
            MessagingCenterX.verify(this, this);
        }

        #endregion very

        #region Client Responses
        //whether any remote config settings come our way,
        //be sure all vars are set before we try to connect
        public void BeginConnect(ThreadMessage e)
        {
            Logger.DLog("--  Room BeginConnect --");
            roomClient.BeginConnect(e);
            // The exit code is reset only after the client has begun connecting.
            m_exitCode = RoomExitCode.Unkonwn;

            //************  Permissions for Chat
            bool showTranslateButton = haveRoomPermission(RoomPermissions.ReceiveTranslatedChatMessages);
            m_toolbar.EnableTranslate(showTranslateButton);
            m_settings?.enableTranslate(showTranslateButton);

			// On non-ELLETOR builds the camera button is hidden when the camera is not allowed.
			if (!Util.IsELLETOR && !CameraAllowed)
			{
				m_toolbar.HideCameraButton();
			}
		}

        //whether any remote config settings come our way,
        //be sure all vars are set before we try to connect
        public void OnClientConfigSettings(ServerConfigSettings aConfigSettings)
        {
            Logger.DLog("OnClientConfigSettings");
            if (aConfigSettings == null)
            {
                return;
            }

            m_configSettings = aConfigSettings;
            IVSettings vSettings = VSettings.load(false);
            // A UDP or P2P choice the user made locally wins over the server's default.
            if (vSettings.IsUDPSetByUser)
            {
                m_isUDPEnabled = vSettings.IsUDPEnabled;
            }
            else
            {
                m_isUDPEnabled = m_configSettings.AllowUDP();
            }

			if (vSettings.IsP2PSetByUser)
			{
				m_isP2PEnabled = vSettings.IsP2PEnabled;
			}
			else
			{
				m_isP2PEnabled = m_configSettings.AllowP2P();
			}

            m_settings?.setUDPState(m_isUDPEnabled);
            m_settings?.setP2PState(m_isP2PEnabled);
            SetAllowUDP(m_isUDPEnabled);
            SetAllowP2P(m_isP2PEnabled);

			if (!IsBusy)
			{
				if (configTimer != null)
				{
					configTimer.Stop();
					configTimer.Dispose();
					configTimer = null;
				}
				// One-shot timer: the settings are applied once, 2000 ms after the last call made
				// while not busy. Any pending timer is disposed first so that only one apply is
				// ever queued.
				configTimer = new System.Timers.Timer(2000);
				configTimer.Elapsed += OnDelayConfigSettings;
				configTimer.AutoReset = false;
				configTimer.Enabled = true;
			}

		}

        private void OnDelayConfigSettings(Object source, ElapsedEventArgs e)
        {
            Logger.DLog("OnDelayConfigSettings");

			// The timer fires on a thread-pool thread, so the settings are applied on the main
			// thread, where toolbar and page calls are made.
			Device.BeginInvokeOnMainThread(() =>
			{
				if (m_configSettings != null)
				{


					int defaultCameraAPI;

					if (Util.IsELLETOR)
					{
						bool value;
                        bool autoGrantControl = false;
						m_autoStartVideo = false;
						bool autoStartAudio = false;

						if (m_configSettings.GetAutoGrantAVControl(out value))
						{
							if (value == true)
							{
                                autoGrantControl = true;
							}
						}

						if (m_configSettings.GetAutoStartVideo(out value))
						{
							if (value == true)
							{
								m_autoStartVideo = true;
							}
						}

						if (m_configSettings.GetAutoStartAudio(out value))
						{
							if (value == true)
							{
								autoStartAudio = true;
							}
						}

                        // A mic state already set in this session overrides the server's
                        // auto-start-audio flag. The server value is used only while the state is
                        // UNDEFINED.
                        if(RoomState.MicState != RoomState.MediaState.UNDEFINED)
                        {
                            autoStartAudio = RoomState.IsMicOn;
                        }
                       
						turnMicOnOff(autoStartAudio);
                        // The speaker is on unless it was explicitly turned off. UNDEFINED counts
                        // as on.
                        bool speakerOn = (RoomState.SpeakerState == RoomState.MediaState.ON || RoomState.SpeakerState == RoomState.MediaState.UNDEFINED);
                        turnSpeakerOnOff(speakerOn);

                        if (autoGrantControl && roomClient != null)
                            roomClient.m_autoGrantControl = autoGrantControl;

                        string msg = "";
                        string title = "";
                        // If no ISystemPermissions service is registered, the null result's Value
                        // throws InvalidOperationException. The service must therefore be
                        // registered before this runs.
                        var unableToStartMic = autoStartAudio == true && !(DependencyService.Get<ISystemPermissions>()?.HasMicrophonePermission()).Value;
                        var unableToStartVideo = m_autoStartVideo == true && !(DependencyService.Get<ISystemPermissions>()?.HasCameraPermission()).Value;
                        if (unableToStartMic && unableToStartVideo)
						{
                            title = AppResources.Title_UnableToStartAudioAndVideo;
							msg = String.Format(AppResources.Label_NoMicAndCamPermissions, Xamarin.Essentials.AppInfo.Name);
						}
						else if (unableToStartMic)
						{
							title = AppResources.Title_UnableToStartAudio;
							msg = String.Format(AppResources.Label_NoMicPermission, Xamarin.Essentials.AppInfo.Name);
						}
						else if (unableToStartVideo)
						{
							title = AppResources.Title_UnableToStartVideo;
							msg = String.Format(AppResources.Label_NoCameraPermission, Xamarin.Essentials.AppInfo.Name);
						}
                        if (!String.IsNullOrEmpty(msg))
                        {
                            DisplayAlert(title, msg, AppResources.Button_OK);
                        }					
					}
					else
					{
						if (roomClient.userRecord.roomType == RoomType.IM)
						{
							// An IM room with at most two users shows the call button instead of
							// mic and speaker. Once the room has switched to mic and speaker,
							// m_switchFromIMRoom keeps it that way even if users drop back to two.
							if (roomClient.users.Count <= 2 && !m_switchFromIMRoom)
							{
								m_toolbar.HideMicButton();
								m_toolbar.HideSpeakerButton();
								m_toolbar.ShowCallButton();
							}
							else
							{
								m_toolbar.ShowMicButton();
								m_toolbar.ShowSpeakerButton();
								m_toolbar.HideCallButton();
								m_switchFromIMRoom = true;
							}

						}
						else
						{
							turnSpeakerOnOff(true);
						}


					}

					// When the server gives no camera API, 2 is assumed. Any other value turns
					// Camera2 off.
					if (!m_configSettings.GetDefaultCameraAPI(out defaultCameraAPI))
					{
						defaultCameraAPI = 2;
					}

                    m_settings.UseCamera2API = (defaultCameraAPI == 2);
                    Logger.DLog($"OnDelayConfigSettings(): IsCamera2APIInUse? {Settings.IsCamera2APIInUse}, IsCamera2APISupported? {Settings.IsCamera2APISupported()} ");
					

                    ShowQRButton(true);

					if (Device.RuntimePlatform == "Android" && haveRoomPermission(RoomPermissions.VisionAR))
					{
						if (VSettings.load(false).IsVisionARAutostartEnabled)
						{
							Logger.DLog("vision ar autostart true");
							OnVisionARButtonClicked();
							m_toolbar.SetVisionAR(true);
						}
					}

					if (taskView != null)
					{
						if (currentTaskListStep != Guid.Empty && taskView.IsVisible)
						{
							taskView.setStep(currentTaskListStep);
						}

					}

					// A camera that was on is turned back on through the auto-start path. The
					// state is then reset to UNDEFINED so this restore happens only once.
					if (RoomState.IsCameraOn)
					{
						m_autoStartVideo = true;
                        m_autoStartVideoFirstTime = true;
                        // Old behavior: restore previuos Video On state
                        RoomState.CameraState = RoomState.MediaState.UNDEFINED;
					}
				}
			});
		}

        #endregion Client Responses

        #region Audio
        private async void OnAudioMicButtonClicked()
        {
            Logger.DLog("RoomPage.OnAudioMicButtonClicked");
            var micOn = RoomState.IsMicOn;
            // Permission is asked for only when turning the mic on. Turning it off never prompts.
            if(!micOn)
            {
                if (!await CheckAndRequestMicPermission())
                {
                    return;
                }
            }
            turnMicOnOff(!micOn);
        }
        
        private void OnCallButtonClicked()
        {
            Logger.DLog($"OnCallButtonClicked: m_voipWaitUserId = {m_voipWaitUserId}, roomClient.m_inviteeId = {roomClient.m_inviteeId}");
            // A call starts only when none is pending (m_voipWaitUserId is 0) and there is an
            // invitee. In both branches the button is disabled, which blocks a repeat request.
            if( m_voipWaitUserId == 0 && roomClient.m_inviteeId != 0 )
            {
                var userRec = roomClient.FindUser(roomClient.m_inviteeId);
                // An invitee who is not in the room is invited first; otherwise the VoIP request
                // is sent directly.
                if(userRec == null)
                {
                    m_voipWaitUserId = roomClient.m_inviteeId;
                    m_toolbar.SetCallButtonEnabled(false);
                    OnNeedInviteChatBuddy(roomClient.m_inviteeId, false);
                }
                else
                {
                    m_voipWaitUserId = roomClient.m_inviteeId;
                    roomClient.SendVoipConfRequest();
                    m_toolbar.SetCallButtonEnabled(false);
                    OnChatCallInitiated(userRec.displayName);
                }
            }
        }

        // set mic state to on or off
        public void turnMicOnOff(Boolean isOn)
        {
            Logger.DLog("RoomPage.turnMicOnOff -> {0} ", isOn);

            var hasMicPermissions = DependencyService.Get<ISystemPermissions>()?.HasMicrophonePermission();
            // Without mic permission this returns before RoomState, the toolbar or the server are
            // changed, so the mic stays in its previous state.
            if (!hasMicPermissions.Value)
            {
                Logger.DLog("RoomPage.turnMicOnOff: no permission to use mic ");
                return;
            }
            
            RoomState.MicState = isOn ? RoomState.MediaState.ON : RoomState.MediaState.OFF;
            // The same IAudio instance is created lazily here or in turnSpeakerOnOff and is shared
            // by both.
            if (m_iAudio == null)
            {
                m_iAudio = DependencyService.Get<IAudio>(DependencyFetchTarget.NewInstance);
                m_iAudio.SetRoomClient(roomClient);
            }
            if (m_iAudio != null)
            {
                if (isOn == true)
                    m_iAudio.TurnMicOn();
                else
                    m_iAudio.TurnMicOff();
            }
            if (m_toolbar != null)
                m_toolbar.SetMic(isOn);

            if (roomClient != null)
            {
                // A controller id above 0 means an AVRC controller is attached, and it gets the
                // mic state as well.
                if(roomClient.m_AVRC_ControllerId > 0)
                {
                    roomClient.Send_AVRC_EnableMic(roomClient.m_AVRC_ControllerId, isOn);
                }
                roomClient.SendMicStatus(isOn);
            }

            if (App.IsRunningOnHMT(App.s_userRecord))
			{
				Logger.DLog("RoomPage: turn mic on/off - HMT1 - set action button to noise capture? {0} ", isOn);
				MessagingCenter.Send((App)Application.Current, "SetActionButtonToNoiseCapture", isOn);

				if (isOn)
				{
                    ShowInfoMsg(AppResources.Label_PressActionToCaptureNoise, true);
				}
			}
        }
      
        // set speaker mode to on or off
        private void turnSpeakerOnOff(Boolean speakerOn)
        {
            Logger.DLog("RoomPage.turnSpeakerOnOff -> {0} ", speakerOn);
            
            RoomState.SpeakerState = speakerOn ? RoomState.MediaState.ON : RoomState.MediaState.OFF;

            if( roomClient != null)
            {
                roomClient.SetSpeakerState(speakerOn);
            }

            if (m_iAudio == null)
            {
                m_iAudio = DependencyService.Get<IAudio>(DependencyFetchTarget.NewInstance);
                m_iAudio.SetRoomClient(roomClient);
            }
            if (m_iAudio != null)
            {
                if (speakerOn)
                    m_iAudio.TurnSpeakerOn();
                else
                    m_iAudio.TurnSpeakerOff();
            }

            if (m_toolbar != null)
                m_toolbar.SetSpeaker(speakerOn);

			if (roomClient != null && roomClient.m_AVRC_ControllerId > 0)
			{
				roomClient.Send_AVRC_EnableSpeaker(roomClient.m_AVRC_ControllerId, speakerOn);
			}
		}


        private void OnAudioSpeakerButtonClicked()
        {
            Logger.DLog("RoomPage.OnAudioSpeakerButtonClicked");
            var speakerOn = RoomState.IsSpeakerOn;
            turnSpeakerOnOff(!speakerOn);
        }
        #endregion Audio

        #region VisionAR
        public void OnVisionARButtonClicked()
        {
            // The new state is computed before the message is sent, because the message toggles
            // App.m_isVisionARServiceActive. The 3500 ms content delay applies only when turning
            // on.
            bool visionAROn = !App.m_isVisionARServiceActive;

            Logger.DLog("in RoomPage::OnVisionARButtonClicked!! wasOff={0}", visionAROn);

            MessagingCenter.Send((App)Application.Current, "VisionARButtonClicked");
			if (visionAROn)
			{
				DisplayVisionARContentDelayed(3500);
			}
		}
        #endregion VisionAR

		#region QR Reader
		private void OnVideoFileEnded()
        {
            Logger.DLog("video has ended");
            if (m_videoFileView != null)
            {
                m_startVideoButton.ImageSource = "forwardBlack.png";
                m_videoPlaying = false;
            }
        }

        private async void OnVideoButtonClicked()
        {
            Logger.DLog("RoomPage.OnVideoButtonClicked");
            // A 750 ms guard after a USB camera toggle drops repeated taps. The guard is set only
            // when a USB camera is attached and enabled.
            if(m_usbCameraOperationInProgress)
            {
                Logger.DLog("video button hit too soon--ignoring");
                return;
            }
            bool useUSBCamera = VSettings.load(false).IsUSBVideoEnabled;

			if(App.m_isUSBCameraAttached && useUSBCamera)
            {
                m_usbCameraOperationInProgress = true;

				System.Threading.Tasks.Task.Run(async () =>
				{
                    await System.Threading.Tasks.Task.Delay(750);
					m_usbCameraOperationInProgress = false;
				});
			}

            // While a USB-camera QR scan owns the camera, the video button does nothing.
            if (App.m_isUsingUSBCameraQRCode == true)
            {
                return;
            }

            bool videoOn = !RoomState.IsCameraOn;
            if (videoOn)
            {
                if (!await CheckAndRequestCameraPermission())
                {
                    return;
                }
            }

            turnCameraOnOff(videoOn);

            // The QR button is shown only while the camera is off.
            if (videoOn)
            {
                ShowQRButton(false);
            }
            else
            {
                ShowQRButton(true);
            }
        }

		public void ScanQRUSBCamera()
		{
            try
            {                
				// A new scan cancels the previous 6-second timeout, so that timeout cannot turn
				// off the camera this scan started. An already disposed source is ignored.
				m_cancellationToken?.Cancel();
			}
			catch (ObjectDisposedException ) {}

			Device.BeginInvokeOnMainThread(() =>
			{
                m_cancellationToken = new CancellationTokenSource();

				Logger.DLog("turning on VisionAR Camera to look for QR Code");

                
                App.m_isUsingUSBCameraQRCode = true;
                App.m_USBCameraQRCodeText = null;
				turnCameraOnOff(true);

				System.Threading.Tasks.Task.Run(async () =>
				{
                    try
                    {
                        // The QR scan window is 6000 ms. If App.m_isUsingUSBCameraQRCode is still
                        // true after that, no code was read and the camera is turned off.
                        await System.Threading.Tasks.Task.Delay(6000, m_cancellationToken.Token);
						Device.BeginInvokeOnMainThread(() =>
						{
							if (App.m_isUsingUSBCameraQRCode)
							{
								Logger.DLog("no qr code read, turning camera off");
								App.m_isUsingUSBCameraQRCode = false;
								turnCameraOnOff(false);
							}

						});
                    }
                    catch (TaskCanceledException )
                    {
						Logger.DLog("canceled qr code task");
					}
				});
			});
		}
        #endregion QR Reader
    }
}
