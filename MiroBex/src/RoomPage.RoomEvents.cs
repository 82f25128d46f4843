/*
 * Reacts to room-client callbacks for one room page and keeps the page's panels, toolbar, theme
 * and content views in step with them. Panels are shown and hidden through showPanel or
 * showLeftPanel, which share the floatingViews list: in content-page mode they raise or drop a
 * floating panel, and otherwise they choose which view SetFullScreenWidget makes fullscreen. User,
 * codec, connection and recording callbacks update the toolbar, RoomState and info messages.
 * Content callbacks pass items, data and subitems to the whiteboard, task view, table and Vision
 * AR by item id. Several handlers post delayed work back to the main thread through Task.Run and
 * Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Vclient;
using MyRoomUtil;
using MiroBex.Resx;
using Xamarin.Essentials;
using Base;
using System.Runtime.InteropServices;
using static Base.Util;
using Base.Content;
using System.Timers;
using Whiteboard;
using System.Threading;
using System.Xml.Serialization;
using System.Threading.Tasks;

namespace MiroBex
{
    public partial class RoomPage : ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable
    {
        /// <summary>
        /// Works in one of two modes chosen by m_showingContentPage. In content-page mode a panel
        /// floats over the layout: showing it raises it to the top of the RelativeLayout, and
        /// hiding it relays out the content. In the other mode only one view is fullscreen: a shown
        /// panel always takes that place, and hiding the fullscreen panel hands the place to the
        /// first view left in floatingViews.
        /// </summary>
        private void showPanel(View panel, bool show)
        {
            if (m_showingContentPage)
            {
                panel.IsVisible = show;
                if (show)
                {
                    // The Contains check keeps floatingViews free of duplicates, so repeated show
                    // calls still need only one Remove on hide.
                    if (!floatingViews.Contains(panel)) floatingViews.Add(panel);
                    ((RelativeLayout)Content).RaiseChild(panel);
                }
                else
                {
                    // The hidden panel stops counting as fullscreen, so checks such as
                    // OnTimerButtonClicked's compare against null and not against an invisible
                    // panel.
                    if (m_fullscreenView == panel)
                    {
                        m_fullscreenView = null;
                    }
                    floatingViews.Remove(panel);
                    // Relayout lets the remaining views take back the space the hidden panel used.
                    contentView.doLayout();
                }
            }
            else
            {
                // Starting from the current fullscreen view means hiding some other panel leaves
                // the fullscreen view as it was.
                View aView = m_fullscreenView;
                if (show)
                {
                    if (!floatingViews.Contains(panel)) floatingViews.Add(panel);
                    // Unlike showLeftPanel, a shown panel here replaces whatever view was
                    // fullscreen.
                    aView = panel;
                    panel.IsVisible = true;
                }
                else
                {
                    floatingViews.Remove(panel);
                    if (panel == m_fullscreenView)
                        aView = null;
                    panel.IsVisible = false;
                    // Fallback example: floatingViews is [timer, survey] and survey is fullscreen.
                    // Hiding survey removes it, and timer, the earliest-added view still listed,
                    // becomes fullscreen. With an empty list, null is passed on.
                    if (aView == null)
                    {
                        //Bring to front the previous fullscreen view
                        if (floatingViews.Count > 0)
                            aView = floatingViews[0];
                    }
                }
                // Both show and hide end here, even when aView is the same fullscreen view as
                // before.
                SetFullScreenWidget(aView);
            }
        }

        /// <summary>
        /// Same as showPanel, with two differences. A shown panel becomes fullscreen only when no
        /// view is fullscreen yet. In content-page mode, hiding it does not clear m_fullscreenView.
        /// </summary>
        private void showLeftPanel(View panel, bool show)
        {
            if (m_showingContentPage)
            {
                panel.IsVisible = show;
                if (show)
                {
                    ((RelativeLayout)Content).RaiseChild(panel);
                    if (!floatingViews.Contains(panel)) floatingViews.Add(panel);
                }
                else
                {
                    floatingViews.Remove(panel);
                    contentView.doLayout();
                }
            }
            else
            {
                View aView = m_fullscreenView;
                if (show)
                {
                    if (!floatingViews.Contains(panel)) floatingViews.Add(panel);
                    // Example: the timer is fullscreen and the profile is shown. The profile is
                    // listed and visible, but the timer keeps the fullscreen place.
                    if (m_fullscreenView == null)
                        aView = panel;
                    panel.IsVisible = true;
                }
                else
                {
                    floatingViews.Remove(panel);
                    if (panel == m_fullscreenView)
                        aView = null;
                    panel.IsVisible = false;
                    if (aView == null)
                    {
                        //Bring to front the previous fullscreen view
                        if (floatingViews.Count > 0)
                            aView = floatingViews[0];
                    }
                }
                SetFullScreenWidget(aView);
            }
        }

        /// <summary>
        /// These one-line wrappers all use showPanel, so each one takes the fullscreen place when
        /// shown outside content-page mode.
        /// </summary>
        private void ShowNotes(bool show)
        {
            showPanel(m_notes, show);
        }

        private void ShowUnknownContent(bool show)
        {
            showPanel(m_unknownContent, show);
        }

        private void ShowHostedVideo(bool show)
        {
            showPanel(m_hostedVideo, show);
        }

        private void ShowTable(bool show)
        {
            showPanel(m_table, show);
        }

        private void ShowUrlView(bool show)
        {
            showPanel(m_urlView, show);
        }

        private void showTimerView(bool show)
        {
            showPanel(m_timerView, show);
        }

        /// <summary>
        /// Works like showLeftPanel written out for the timer, with ThumbnailMode added. In
        /// content-page mode the timer is always a thumbnail. Otherwise it leaves thumbnail mode
        /// only when it becomes the fullscreen view.
        /// </summary>
        private void showLeftTimerView(bool show)
        {
            if (m_showingContentPage)
            {
                m_leftTimerView.IsVisible = show;
                // This is set before the show/hide branch, so a hidden timer is also left in
                // thumbnail mode.
                m_leftTimerView.ThumbnailMode = true;
                if (show)
                {
                    ((RelativeLayout)Content).RaiseChild(m_leftTimerView);
                    if (!floatingViews.Contains(m_leftTimerView)) floatingViews.Add(m_leftTimerView);
                }
                else
                {
                    if (m_fullscreenView == m_leftTimerView)
                    {
                        m_fullscreenView = null;
                    }
                    floatingViews.Remove(m_leftTimerView);
                    contentView.doLayout();
                }
            }
            else
            {
                View aView = m_fullscreenView;
                if (show)
                {
                    if (!floatingViews.Contains(m_leftTimerView)) floatingViews.Add(m_leftTimerView);
                    if (m_fullscreenView == null)
                    {
                        aView = m_leftTimerView;
                        // When another view is already fullscreen, ThumbnailMode is not touched
                        // here and keeps its previous value.
                        m_leftTimerView.ThumbnailMode = false;
                    }
                    m_leftTimerView.IsVisible = true;
                }
                else
                {
                    floatingViews.Remove(m_leftTimerView);
                    if (m_leftTimerView == m_fullscreenView)
                        aView = null;
                    m_leftTimerView.IsVisible = false;
                    if (aView == null)
                    {
                        //Bring to front the previous fullscreen view
                        if (floatingViews.Count > 0)
                            aView = floatingViews[0];
                    }
                }
                SetFullScreenWidget(aView);
            }
        }

        private void showSurveyView(bool show)
        {
            showPanel(m_surveyView, show);
        }

        /// <summary>
        /// ThumbnailMode is worked out after showLeftPanel has run. It is full-size only outside
        /// content-page mode and only when the survey is the fullscreen view.
        /// </summary>
        private void showLeftSurveyView(bool show)
        {
            showLeftPanel(m_leftSurveyView, show);
            if (show)
            {
                //Set thumbnail mode
                m_leftSurveyView.ThumbnailMode = m_showingContentPage || m_fullscreenView != m_leftSurveyView;
            }
        }

        /// <summary>
        /// Same pattern as the left survey view, applied to the profile panel.
        /// </summary>
        private void showProfileView(bool show)
        {
            showLeftPanel(m_profileView, show);
            if (show)
            {
                //Set thumbnail mode
                m_profileView.ThumbnailMode = m_showingContentPage || m_fullscreenView != m_profileView;
            }
        }

        /// <summary>
        /// Pressing again while the timer is fullscreen goes back to the whiteboard. Otherwise
        /// showTimerView makes the timer fullscreen through showPanel.
        /// </summary>
        private void OnTimerButtonClicked(object sender, EventArgs e)
        {
            //User toggles the timer display
            if (m_fullscreenView == m_timerView)
            {
                ShowWhiteboard(true);
            }
            else
            {
                showTimerView(true);
            }
        }

        /// <summary>
        /// The same toggle as the timer button, applied to the survey view.
        /// </summary>
        private void OnSurveyButtonClicked(object sender, EventArgs e)
        {
            if (m_fullscreenView == m_surveyView)
            {
                ShowWhiteboard(true);
            }
            else
            {
                showSurveyView(true);
            }
        }

        /// <summary>
        /// Only responseCode 1016 is acted on, and commandCode is not read. Any other response code
        /// is ignored without a log entry.
        /// </summary>
        public void OnRoomError(ushort commandCode, ushort responseCode)
        {
            if (responseCode == 1016)
            {
                Logger.DLog("Reached max user count", null);
                ExitRoomEx(RoomExitCode.MAX_CAPACITY_EXCEEDED, AppResources.Title_RoomError, AppResources.Label_MaxCapacityExceeded);
            }
        }

        /// <summary>
        /// First runs the one-time video auto-start. Then, under the lock, it restarts the camera
        /// only when a transitional codec state should change.
        /// </summary>
        public void OnCodecUpdate()
        {
            // Clearing m_autoStartVideoFirstTime before turning the camera on limits the
            // auto-start to one time while the flag stays false.
            if (!RoomState.IsCameraOn && m_autoStartVideo && m_autoStartVideoFirstTime)
            {
                m_autoStartVideoFirstTime = false;
                turnCameraOnOff(true);
                ShowQRButton(false);
            }

            lock (this)
            {
                // Right after an auto-start the camera may already be on, so the same call can go
                // on to the codec check.
                if (!RoomState.IsCameraOn)
                    return;

                var aCameraCodecInUse = roomClient.cameraCodecInUse;
                // With a software codec or no codec set there is nothing to switch.
                if (aCameraCodecInUse == MediaCodec.SOFTWARE || aCameraCodecInUse == MediaCodec.NOT_SET) return;

                var aNew = roomClient.getBestCompatibleEncoder();
                // Nothing to do when the best compatible encoder is already the one in use.
                if (aCameraCodecInUse == aNew) return;

                // A restart is needed in two cases. SOFTWARE_TO_HW_ENCODER restarts only when the
                // best encoder is SOFTWARE. HW_ENCODER_TO_SOFTWARE always restarts, since aNew
                // already differs. Any other codec in use leaves the camera running.
                bool aReset = false;
                //Only do this to improve CPU performance (hardware encoders use more CPU)
                if (aCameraCodecInUse == MediaCodec.SOFTWARE_TO_HW_ENCODER)
                {
                    if (aNew == MediaCodec.SOFTWARE)
                    {
                        aReset = true;
                    }
                }
                else if (aCameraCodecInUse == MediaCodec.HW_ENCODER_TO_SOFTWARE)
                {
                    aReset = true;
                }
                if (!aReset) return;

                // The camera is restarted by an off/on pair while the lock is still held.
                turnCameraOnOff(false);
                turnCameraOnOff(true);
            }
        }

        public bool VisionARAllowed => haveRoomPermission(RoomPermissions.VISIONAR_ALLOWED);

        /// <summary>
        /// Both permissions must be present. CAMERA_ALLOWED alone gives false.
        /// </summary>
        public bool CameraAllowed => haveRoomPermission(RoomPermissions.CAMERA_ALLOWED) && haveRoomPermission(RoomPermissions.CAM_ON);

        /// <summary>
        /// Returns false before a room client exists, so VisionARAllowed and CameraAllowed are
        /// false until then.
        /// </summary>
        public bool haveRoomPermission(RoomPermissions aPermission)
        {
            if (roomClient == null) return false;
            return roomClient.HaveRoomPermission(aPermission);
        }

        /// <summary>
        /// Resets the page state for a fresh entry, shows the room name, arms a one-shot settings
        /// timer, and sets up chat, survey, profile and Agora state.
        /// </summary>
        public void OnEnterRoom()
        {
            Logger.DLog("OnEnterRoom", null);
            if (App.m_IsReconnect)
            {
                App.m_IsReconnect = false;
            }
            
            // m_isShowWalkIns is reset here. OnWalkIn sets it again only when the local user's own
            // walk-in arrives.
            IsBusy = false;
            m_isShowWalkIns = false;
            m_settings?.updatePermissions();

            // Name order: the manager record's shortRoomName, when a record exists, overrides the
            // client's defaultRoomName. If the result is null or whitespace, the toolbar and
            // welcome message are skipped.
            var roomName = roomClient?.defaultRoomName;
            var aMgrClient = ((App)App.Current).GetManagerClient();
            if (aMgrClient != null)
            {
                var aRecord = aMgrClient.GetRoomRecord(RoomId());
                if (aRecord != null)
                {
                    roomName = aRecord.shortRoomName;
                }
            }
            if (m_toolbar != null && !string.IsNullOrWhiteSpace(roomName))
            {
                m_toolbar.SetRoomName(roomName);
            }

            // The previous timer is stopped and disposed, so entering again never leaves two
            // timers calling OnDelayConfigSettings.
            configTimer?.Stop();
            configTimer?.Dispose();
            configTimer = new System.Timers.Timer(1000);
            configTimer.Elapsed += new ElapsedEventHandler(OnDelayConfigSettings);
            // With AutoReset false, OnDelayConfigSettings runs once, about 1000 ms after entry.
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
            configTimer.AutoReset = false;
            configTimer.Enabled = true;

            // Users who came in through text chat or VoIP chat start with the chat opened.
            if (roomClient != null && (roomClient.userRecord.roomEnterType == RoomEnterType.ROOMENTER_TEXT_CHAT || roomClient.userRecord.roomEnterType == RoomEnterType.ROOMENTER_VOIP_CHAT))
            {
                OnChatButtonClicked(null, null);
            }

            // Treated as a participant when there is no room client.
            bool aIsParticipant = true;
            if (roomClient != null) aIsParticipant = roomClient.isParticipant();
            m_surveyView?.SetIsParticipant(aIsParticipant);
            m_leftSurveyView?.SetIsParticipant(aIsParticipant);
            m_profileView?.SetIsParticipant(aIsParticipant);

            if (!string.IsNullOrWhiteSpace(roomName))
            {
                ShowInfoMsg(string.Format(AppResources.Label_WelcomeToRoom, roomName), true);
            }
            GetIdentifiableKeywords();
            if (m_iAgora != null)
            {
                m_iAgora.init(roomClient);
            }

            SetFocus();
        }

        /// <summary>
        /// Updates the head count and people list, and announces arrivals. It also finishes a
        /// pending VoIP call, switches an IM room to group audio, and closes the invite dialog when
        /// the invitee arrives.
        /// </summary>
        public void OnWalkIn(UserRecord user, int totalUsers)
        {
            if (m_toolbar != null)
                m_toolbar.SetRoomPeopleCount(totalUsers);
            if (user != null)
            {
                Logger.DLog("{0} entered the room.  Tot {1}", user.displayName, totalUsers);
                // Walk-ins reported before the local user's own record, matched by displayName,
                // are not announced.
                if (m_isShowWalkIns)
                    ShowInfoMsg(string.Format(AppResources.Label_UserEnteredRoom, user.displayName), true);
                if (!m_isShowWalkIns && roomClient != null)
                {
                    if (user.displayName == roomClient.userRecord.displayName)
                    {
                        m_isShowWalkIns = true;
                    }
                }
            }
            if (peopleView != null) peopleView.UpdateModel();

            // Once the user awaited for a VoIP call arrives, the conference request is sent and
            // the call button is disabled. m_voipWaitUserId is not reset here.
            if (user != null && m_voipWaitUserId == user.userId)
            {
                roomClient.SendVoipConfRequest();
                m_toolbar.SetCallButtonEnabled(false);
                OnChatCallInitiated(user.displayName);
            }

            // When an IM room gets more than two users, the toolbar swaps the call button for mic
            // and speaker buttons, and m_switchFromIMRoom marks the change.
            if (roomClient.userRecord.roomType == RoomType.MY_ROOM_REGULAR_IM) //Check to see if room is a IM Room
            {
                if (roomClient.users.Count > 2)
                {
                    m_toolbar.ShowMicButton();
                    m_toolbar.ShowSpeakerButton();
                    m_toolbar.HideCallButton();
                    m_switchFromIMRoom = true;
                }
            }

            // The invite-sent dialog closes only when the awaited invitee arrives. The id is reset
            // to 0 so a later walk-in cannot match it.
            if (user != null && m_inviteeUserId == user.userId && m_myRoomInviteSentDlg != null)
            {
                IDevice aDevice = BaseDevice.CreateNewInstance();
                aDevice.CloseDialogBox(m_myRoomInviteSentDlg);
                m_myRoomInviteSentDlg = null;
                m_inviteeUserId = 0;
            }
        }

        /// <summary>
        /// Removes the leaver's audio stream and announces the departure. An IM room left with one
        /// user goes back to call-button mode.
        /// </summary>
        public void OnWalkOut(UserRecord user, int totalUsers)
        {
            if (m_toolbar != null)
                m_toolbar.SetRoomPeopleCount(totalUsers);
            if (user != null)
            {
                Logger.DLog("{0} exited the room.  Tot {1}", user.displayName, totalUsers);
                if (m_iAudio != null)
                {
                    m_iAudio.DeleteUserAudioStream(user.userId);
                }

                ShowInfoMsg(string.Format(AppResources.Label_UserLeftRoom, user.displayName), true);
            }
            if (peopleView != null) peopleView.UpdateModel();

            if (roomClient.userRecord.roomType == RoomType.MY_ROOM_REGULAR_IM) //Check to see if room is a IM Room
            {
                // totalUsers of 1 means only the local user remains. The mic is turned off in the
                // toolbar, the audio engine, RoomState and on the server, and the speaker is
                // turned off. The call state is then reset, undoing what OnWalkIn set up.
                if (totalUsers == 1) //user only one left in room
                {
                    if (RoomState.IsMicOn)
                    {
                        m_toolbar.SetMic(false);
                        m_iAudio.TurnMicOff();
                        RoomState.MicState = RoomState.MediaState.OFF;
                        roomClient.SendMicStatus(false);
                    }
                    m_toolbar.HideMicButton();
                    if (RoomState.IsSpeakerOn)
                    {
                        // The speaker is turned off by the button's own handler, called only when
                        // the speaker is on.
                        OnAudioSpeakerButtonClicked();
                    }
                    m_toolbar.HideSpeakerButton();
                    m_toolbar.ShowCallButton();
                    m_toolbar.SetCallButtonEnabled(true);
                    m_voipWaitUserId = 0;
                    m_switchFromIMRoom = false;
                }
            }
        }

        /// <summary>
        /// Remove then Add replaces the stored display name for a user who has a hand raised. Users
        /// not in m_handsUpList are not added, but the view is refreshed either way.
        /// </summary>
        public void OnUserNameChanged(UserRecord aUser)
        {
            Logger.DLog("{0} name changed", aUser.displayName);
            peopleView?.UpdateModel();

            if (m_handsUpView != null)
            {
                if (m_handsUpList.ContainsKey(aUser.userId))
                {
                    m_handsUpList.Remove(aUser.userId);
                    m_handsUpList.Add(aUser.userId, aUser.displayName);
                }
                m_handsUpView.Update(m_handsUpList);
            }
        }

        public void OnRoomSettings()
        {
        }

        /// <summary>
        /// Falls back to the theme default when Content is null.
        /// </summary>
        public Color getRoomBackgroundColor()
        {
            var content = (RelativeLayout)Content;
            if (content != null)
                return content.BackgroundColor;
            return m_theme_default_background_color;
        }

        /// <summary>
        /// Only entries with area id 1 change the page. All other areas are ignored.
        /// </summary>
        private void UpdateThemeColor(ColorInfo info)
        {
            if (info.m_areaId == 1)
            {
                m_theme_dark = info.m_lightOrDark == (short)ColorInfo.ColorMode.DARK;
                ((RelativeLayout)Content).BackgroundColor = Color.FromRgb(info.m_red, info.m_green, info.m_blue);
            }
        }

        /// <summary>
        /// Needs a positive length and non-null data. LOGO images go to the logo view.
        /// ROOMBACKGROUND_MOBILE images go to the background view and also set the dark flag. Other
        /// types are ignored. Each load opens a new MemoryStream over the same byte array.
        /// </summary>
        private void UpdateThemeImage(ImageInfo info)
        {
            if (info.m_len > 0 && info.m_data != null)
            {
                if (((ImageInfo.ImageType)info.m_type) == ImageInfo.ImageType.LOGO)
                {
                    if (m_roomLogoImage != null)
                    {
                        m_roomLogoImage.Source = ImageSource.FromStream(() => new MemoryStream(info.m_data));
                    }
                }

                if (((ImageInfo.ImageType)info.m_type) == ImageInfo.ImageType.ROOMBACKGROUND_MOBILE)
                {
                    m_theme_dark = info.m_lightOrDark == (short)ColorInfo.ColorMode.DARK;
                    if (m_roomBackground != null)
                    {
                        m_roomBackground.Source = ImageSource.FromStream(() => new MemoryStream(info.m_data));
                    }
                }
            }
        }

        /// <summary>
        /// Resets to the default theme, then applies every color entry and then every image entry
        /// in list order. Later entries win, so a background image's dark flag overrides one from a
        /// color. Example: the color says light and the image says dark, so m_theme_dark ends true.
        /// </summary>
        public void UpdateRoomTheme()
        {
            //Set Room Theme to default first
            ((RelativeLayout)Content).BackgroundColor = m_theme_default_background_color;
            m_theme_dark = true;
            if (m_roomBackground != null)
                m_roomBackground.Source = "";
            if (m_roomLogoImage != null)
                m_roomLogoImage.Source = "";

            // The count is read once before the loop, so the lists must not change while it runs.
            int len = roomClient.m_roomColors.Count;
            for (int i = 0; i < len; i++)
            {
                ColorInfo info = roomClient.m_roomColors[i];
                UpdateThemeColor(info);
            }

            len = roomClient.m_roomImages.Count;
            for (int i = 0; i < len; i++)
            {
                ImageInfo info = roomClient.m_roomImages[i];
                UpdateThemeImage(info);
            }
        }

        /// <summary>
        /// Wraps the message in a ThreadMessage of type 37 and passes it to listener through
        /// Util.SendNonThreadMessage.
        /// </summary>
        public void SendMgrMessage(ObjectMsg m)
        {
            ThreadMessage msg = new ThreadMessage(37);
            msg.Append(m);
            Util.SendNonThreadMessage(msg, listener, this);
        }

        /// <summary>
        /// Sends the three known opcodes to the room client's matching handlers. Other opcodes, and
        /// all messages that arrive before roomClient exists, are dropped.
        /// </summary>
        public void RcvMgrMessage(ObjectMsg m)
        {
            if (roomClient == null)
            {
                return;
            }
            switch (m.OpCode)
            {
                case 31303:
                    roomClient.Rcv_From_Mgr_OP_GET_SPEECH_KEY_RESP(m);
                    break;
                case 31349:
                    roomClient.Rcv_From_Mgr_OP_DO_TEXT_TRANS_RESP(m);
                    break;
                case 31183:
                    roomClient.Rcv_From_Mgr_OP_GET_ROOM_KEYS_RESPONSE_V2(m);
                    break;
            }
        }

        //Connection becomes P2P or not
        public void OnP2Pstatus(bool on)
        {
            //Request a key fram to help with a codec transition
            OnNeedKeyFrame();
            // A key frame is requested at once and again after 5 seconds. The second request is
            // posted back to the main thread, so the delay blocks neither thread.
            m_toolbar?.OnP2Pstatus(on);
            updateSettings();

            Task.Run(async () =>
            {
                await Task.Delay(5000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnNeedKeyFrame();
                });
            });
        }

        public void OnUDPstatus()
        {
            updateSettings();
        }

        /// <summary>
        /// Screen sharing is stopped first on any loss. The exit reason is recorded and message 23
        /// is posted, carrying the room id or 0 without a client, only when the user did not leave
        /// on purpose.
        /// </summary>
        public void OnLostRoomConnection()
        {
            if (m_isSharingScreen)
            {
                Logger.DLog("Lost Room Connection - stop sharing", null);
                OnShareScreen(false);
            }
             if (!mLeavingRoomOnPurpose)
             {
                 Logger.DLog("Lost Room Connection", null);
                 ((MiroBex.App)Application.Current).SetRoomExitReason(RoomExitCode.LOST_CONNECTION);
                 ThreadMessage msg = new ThreadMessage(23);
                 if (roomClient != null) msg.Append(roomClient.roomId); else msg.Append(0);
                 Util.SendNonThreadMessage(msg, listener, this);
             }
        }

        /// <summary>
        /// The async void method cannot be awaited by its caller. The log line is written only
        /// after the user dismisses the alert.
        /// </summary>
        public async void OnGetRecordingURLTimeout()
        {
            string msg = AppResources.VideoNotAvailable;
            await DisplayAlert(string.Empty, msg, AppResources.Button_OK);
            Logger.DLog("Error-waiting for hosted video url timed out!", null);
        }

        public void OnGetRecordingURL(ObjectMsg _msg)
        {
            if (m_hostedVideo != null)
                m_hostedVideo.launchVideo(_msg);
        }

        /// <summary>
        /// A status of 0 means offline and any other value means online. aRecOwner is not read.
        /// </summary>
        public void OnRecordingServerStatus(ulong aRecOwner, int aStatus)
        {
            string status;
            if (aStatus == 0)
                status = AppResources.Label_RecordingServerOffline;
            else
                status = AppResources.Label_RecordingServerOnline;
            ShowInfoMsg(status, true);
        }

        public void OnNeedKeyFrame()
        {
            // Sends the NeedKeyFrame message with a "true" payload to any subscriber. Both P2P
            // key-frame requests go through here.
            MessagingCenter.Send<RoomPage, string>(this, "NeedKeyFrame", "true");
        }

        /// <summary>
        /// Vision AR gets the data only with VISIONAR_ALLOWED and no task view open, and only when
        /// a whiteboard exists. The whiteboard loads the data whenever it exists, and a task view
        /// is also given the data.
        /// </summary>
        public void OnContentDataDownloaded(DBData dbdata)
        {
            if (whiteboard != null)
            {
                //Update Vision AR with image if available
                if (haveRoomPermission(RoomPermissions.VISIONAR_ALLOWED) && taskView == null)
                {
                    SendContentToVisionAR(dbdata);
                }

                whiteboard.LoadData(dbdata);
            }
            if (taskView != null)
            {
                taskView.OnContentDataDownloaded(dbdata);
            }
        }

        /// <summary>
        /// The service flag is checked again after the 1 s delay, since it may have changed. The
        /// toolbar shows the current state even when no capture is sent.
        /// </summary>
        public void SendVisionARScreenCap()
        {
            if (!App.m_isVisionARServiceActive) return;

            Task.Run(async () =>
            {
                await Task.Delay(1000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    m_toolbar.SetVisionAR(App.m_isVisionARServiceActive);
                    if (App.m_isVisionARServiceActive)
                    {
                        MessagingCenter.Send((MiroBex.App)Application.Current, "VisionARScreenCapture");
                    }
                });
            });
        }

        /// <summary>
        /// Waits 100 ms after a previous/next press and 2000 ms otherwise, then displays the
        /// content. Nothing is sent while a USB camera is feeding the active camera.
        /// </summary>
        public void SendTaskViewToVisionAR(bool prevNextButtonPress)
        {
            if (!App.m_isVisionARServiceActive) return;

            if (App.m_isVisionARServiceActive && RoomState.IsCameraOn && App.m_isUSBCameraAttached)
                return; //Don't display the task view data on the vision ar device if the usb camera is attached

            if (prevNextButtonPress)
            {
                DisplayVisionARContentDelayed(100);
            } else
            {
                DisplayVisionARContentDelayed(2000); //Wait for arrows to disappear fade out
            }
        }

        /// <summary>
        /// Clears and drops the previous stored image, then stores a new DBData built from the
        /// incoming item's id, type, blob and size, and displays it after 300 ms.
        /// </summary>
        public void SendContentToVisionAR(DBData dbdata)
        {
            if (App.m_isVisionARServiceActive && RoomState.IsCameraOn && App.m_isUSBCameraAttached)
                return; //Don't display the task view data on the vision ar device if the usb camera is attached

            if (App.m_rawVisionARImageData != null)
            {
                App.m_rawVisionARImageData.clearData(); //Clear the old data
                App.m_rawVisionARImageData = null;
            }

            App.m_rawVisionARImageData = new DBData(dbdata.dataID, dbdata.type, dbdata.blob, dbdata.size);

            DisplayVisionARContentDelayed(300);
        }

        /// <summary>
        /// Each subitem is routed through OnAddContentSubItem by its own itemID, so itemId is not
        /// used as a filter. An empty list does nothing.
        /// </summary>
        public void OnContentSubitemsDownloaded(Guid itemId, List<DBSubItem> list)
        {
            foreach (DBSubItem subitem in list)
            {
                OnAddContentSubItem(subitem);
            }
        }

        public void OnBeginContentTreeReceived()
        {
        }

        /// <summary>
        /// A pending snapshot upload is tried only once the full content tree has arrived.
        /// </summary>
        public void OnEndContentTreeReceived()
        {
            SnapshotUpload.Instance.TryUploadIfAny(roomClient);
        }

        public void OnAddContentItem(DBItem item)
        {
        }

        /// <summary>
        /// Routes by item id, so the whiteboard and the task view can both receive a subitem when
        /// both show the same item.
        /// </summary>
        public void OnAddContentSubItem(DBSubItem subitem)
        {
            if (whiteboard != null && whiteboard.GetItemId() == subitem.itemID)
            {
                whiteboard.LoadSubitem(subitem, true);
            }
            if (taskView != null && taskView.m_itemId == subitem.itemID)
            {
                taskView.OnAddContentSubItem(subitem);
            }
        }

        public void OnDeleteAllData()
        {
        }

        public void OnDeleteContentItem(Guid itemId)
        {
        }

        /// <summary>
        /// The delete goes to both views with no item check. Each view handles ids it does not
        /// hold.
        /// </summary>
        public void OnDeleteContentSubitem(Guid subitemId)
        {
            if (taskView != null)
            {
                taskView.OnDeleteContentSubitem(subitemId);
            }
            if (whiteboard != null)
            {
                whiteboard.DeleteSubitem(subitemId);
            }
        }

        /// <summary>
        /// Waiting state depends on the item type. A task view clears its model. A whiteboard or
        /// unknown file both put the whiteboard into waiting mode. A table gets the item with null
        /// data. Other types are ignored.
        /// </summary>
        public void OnWaitingToDisplayItem(DBItem dbitem)
        {
            if (dbitem.type == CONTENT_TYPE.TASK_VIEW)
            {
                if (roomClient != null)
                {
                    roomClient.taskViewModel.Clear();
                }
            }
            else if (dbitem.type == CONTENT_TYPE.WHITEBOARD)
            {
                whiteboard.SetItem(dbitem);
                whiteboard.SetWaitingMode(true);
            }
            else if (dbitem.type == CONTENT_TYPE.UNKNOWNFILE)
            {
                whiteboard.SetItem(dbitem);
                whiteboard.SetWaitingMode(true);
            }
            else if (dbitem.type == CONTENT_TYPE.TABLE)
            {
                m_table.SetItem(dbitem, null);
            }
        }

        /// <summary>
        /// Displays the data, then relays out when contentView exists. Only when contentView is
        /// null, Vision AR is active and the blob is null are the stored Vision AR data cleared and
        /// VisionARClearScreen sent.
        /// </summary>
        public void OnDisplayData(DBItem dbitem, DBData dbdata)
        {
            OnDisplayDataInternal(dbitem, dbdata);
            if (contentView != null) { contentView.doLayout(); }
            else if (App.m_isVisionARServiceActive && dbdata.blob == null)
            {
                //Clear Task View Data on Vision AR if data is removed
                App.m_rawTaskViewSubItem = null;
                App.m_rawTaskViewSubItemData = null;
                App.m_rawVisionARImageData = null;
                MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "VisionARClearScreen");
            }
        }
        
    }
}
