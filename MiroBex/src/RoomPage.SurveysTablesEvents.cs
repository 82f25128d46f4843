/*
 * Turns room notifications from the room client into changes on the room page. It covers recording
 * status and forced stops, yes/no polls, timers, surveys, profile items, tables, shared launches,
 * permission and role changes, and the event lifecycle. Most handlers send an item either to the
 * right-hand view or to the left-hand view, chosen by display area or by which view already holds
 * the item. Page fields such as m_iAmRecording, m_someOneElseIsRecording, m_isMyHandUp and
 * m_eventId carry state between handlers, so the recording menu entries and event-exit decisions
 * depend on earlier calls. OnPermissionsChanged re-reads the permissions and pushes them into the
 * toolbar, the open menu and the child views.
 */
namespace MiroBex
{
    using System.Collections.Generic;
    using System;
    using Base;
    using MyRoomUtil; //for gesture/keys
    using Vclient;
    using Whiteboard;
    using Xamarin.Forms;
    using System.Timers;
    using static Base.Util; //for MediaType
    using static Base.BaseDevice;
    public partial class RoomPage : ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable
    {
        /// <summary>
        /// Works in two stages. First it repairs the local recording state when the server reports
        /// this user as recording but the local flag says not. Then it sets the recording label
        /// from the status, whoever the sender is. An empty label text afterwards means recording
        /// is off or the status is unknown, which hides the label and resets the toolbar.
        /// </summary>
        public void OnRecordingStatus(int status, ulong id, string name)
        {
            Logger.DLog("RoomPage.OnRecordingStatus(): status = {0}, id = {1}, name = {2}", status, id, name);
            // Only this user's own status with a cleared local flag can enter the repair path; a
            // status from another user, or one already tracked locally, skips straight to the
            // label update.
            if (roomClient != null
                && id == roomClient.userRecord.userId
                && m_iAmRecording == false)
            {
                // Example: own id with STARTED while m_iAmRecording is false sets the flag and
                // shows the running controls; own id with OFF does nothing here and is handled by
                // the switch below.
                if (status == (int)RecordingState.STARTED || status == (int)RecordingState.PAUSED)
                {
                    // This could happen when we lost network connection while recording and 
                    // did not get the IM_STOP_RECORDING msg to clear the recording controls.
                    // So when we receive the IMRECORDINGSTATUS now, need to restore the 
                    // recording controls.
                    Logger.DLog("Must have lost connection while recording, restore the recording controls, if needed");
                    m_iAmRecording = true;
                    if (status == (int)RecordingState.STARTED)
                    {
                        // The started and paused variants differ only in the first and third
                        // arguments, true/false versus false/true; the second always reflects the
                        // CRRECORD permission.
                        m_toolbar.ShowRecordingButtons(false, haveRoomPermission(RoomPermissions.CRRECORD), true, true);
                    }

                    if (status == (int)RecordingState.PAUSED)
                    {
                        // Marks the paused state so later handlers know the local recording is
                        // paused rather than running.
                        m_iPausedRecording = true;
                        m_toolbar.ShowRecordingButtons(true, haveRoomPermission(RoomPermissions.CRRECORD), false, true);
                    }
                }
            }
            // Every sender's status reaches this switch, so the label shows recording by anyone in
            // the room, not only by this user.
            switch (status)
            {
                case (int)RecordingState.STARTED:
                    {
                        m_recordingLabel.Text = Resx.AppResources.Label_Recording;
                        // Alpha 175 of 255 keeps the red label partly see-through over the content
                        // below it.
                        m_recordingLabel.BackgroundColor = Color.FromRgba(204, 0, 0, 175);
                    }
                    break;
                case (int)RecordingState.PAUSED:
                    {
                        m_recordingLabel.Text = Resx.AppResources.Label_RecordingPaused;
                        // Paused uses the same alpha as the running label, with grey instead of
                        // red.
                        m_recordingLabel.BackgroundColor = Color.FromRgba(136, 136, 136, 175);
                    }
                    break;
                case (int)RecordingState.OFF:
                    {
                        // Both local flags are cleared together so a later STARTED for this user
                        // can again go through the repair path above.
                        if (m_iAmRecording)
                        {
                            m_iAmRecording = false;
                            m_iPausedRecording = false;
                        }
                        // An empty text is the signal checked below to hide the label and reset
                        // the buttons.
                        m_recordingLabel.Text = string.Empty;
                    }
                    break;
                default:
                    // Unknown status values are treated like OFF: the label is emptied and hidden.
                    m_recordingLabel.Text = string.Empty;
                    break;
            }

            // Reached for OFF and unknown statuses. Another user's recording flag is cleared
            // whatever id sent the status, so ShowMenuPanel offers Start recording again.
            if (m_recordingLabel.Text.Length == 0)
            {
                m_recordingLabel.IsVisible = false;
                m_someOneElseIsRecording = false;
                m_toolbar.ShowRecordingButtons(false, haveRoomPermission(RoomPermissions.CRRECORD), false, false);
            }
            else
            {
                // The label stays hidden while whiteboard editing is active, even though recording
                // is on.
                m_recordingLabel.IsVisible = !m_isEditingWhiteboard;
                // A status from another user sets the flag that makes the menu offer force stop
                // instead of start. A status from this user never clears it; only an empty label
                // does.
                if (roomClient != null && id != roomClient.userRecord.userId)
                {
                    m_someOneElseIsRecording = true;
                }
            }
        }

        /// <summary>
        /// Builds the notice from the display name of the user in the room list. An unknown user or
        /// an empty name falls back to the anonymous message. Nothing is shown when there is no
        /// room client.
        /// </summary>
        public void OnRecordingForceStop(ulong aId)
        {
            if (roomClient == null) return;

            var aUser = roomClient.FindUser(aId);
            string msg;
            if (aUser != null && aUser.displayName.Length > 0)
            {
                msg = string.Format(Resx.AppResources.Label_RecordingForceStopped, aUser.displayName);
            }
            else
            {
                msg = Resx.AppResources.Label_RecordingForceStoppedAnon;
            }

            ShowInfoMsg(msg, true);
        }

        public void onAVRC_ControlRequestResponse(ulong senderId, bool accepted)
        {
            // not used by roompage, only by AVRemote page.
        }

        public void onAVRC_GetSettingsResponse(ulong senderId, string deviceName, 
            bool micEnabled, bool speakerEnabled, bool cameraEnabled, bool lightEnabled, 
            int micVolume, int speakerVolume, 
            int cameraZoom, int cameraWidth, int cameraHeight, int maxZoom,
            List<MySize> resolutions)
        {
            // not used by roompage, only by AVRemote page.
        }

        /// <summary>
        /// Reads the shared RoomState, so the value follows mic changes made anywhere in the page.
        /// </summary>
        public bool isMicOn { get { return RoomState.IsMicOn; } }

        private void OnHandUpToggled()
        {
            if (roomClient == null) {
                return;
            }

            // The flag flips before the send, so the message sent matches the new state. Two calls
            // in a row send up and then down.
            m_isMyHandUp = !m_isMyHandUp;
            if (m_isMyHandUp) {
                roomClient.SendHandUp();
            } else {
                roomClient.SendHandDown();
            }
        }

        /// <summary>
        /// Opening marks the poll as running and shows at most one dialog. The callback maps Ok to
        /// yes and any higher result to no. Results below Ok send no vote. The callback always
        /// clears m_dlgYesNo, so a later show can open a new dialog.
        /// </summary>
        public void onYesNoShow(bool showYesNo)
        {
            if (roomClient == null) {
                return;
            }

            if (showYesNo) {
                // The running flag is set before the early return, so onYesNoCleared can reopen
                // the dialog even when the dialog was already up.
                m_yesNoPollRunning = true;
                if (m_dlgYesNo != null) return; // dialog already displayed
                var dbox = CreateNewInstance();
                // The vote is sent with the user's logon token taken at the time the button is
                // pressed, not when the dialog was opened.
                m_dlgYesNo = dbox.DisplayDialogBox(DialogBoxType.OK_CANCEL, Resx.AppResources.Label_Poll, Resx.AppResources.Label_YesNoPoll, true, (btnNo) =>
                {
                    if (btnNo >= (int)DialogBoxResultCode.Ok)
                    {
                        var val = btnNo == (int)DialogBoxResultCode.Ok ? YesNoState.YESNO_YES : YesNoState.YESNO_NO;
                        roomClient.sendSetYesNo(roomClient.userRecord.logonToken, val);
                    }
                    m_dlgYesNo = null;
                    return true;
                });
            }
            else {
                // Hiding clears the running flag first, so a later onYesNoCleared does not reopen
                // the poll.
                m_yesNoPollRunning = false;
                if (m_dlgYesNo == null) return; // dialog is not displayed
                var dbox = CreateNewInstance();
                // A new device instance is used to close the dialog; the stored handle is what
                // identifies the dialog.
                dbox.CloseDialogBox(m_dlgYesNo);
                m_dlgYesNo = null;
            }
        }

        public void onYesNo(ulong theUserId, YesNoState yesNoState)
        {
        }

        public void onYesNoCleared()
        {
            // Reopens only while a poll is running. If the dialog is still on screen, onYesNoShow
            // returns early, so in effect only a user who already answered gets a fresh dialog.
            if (m_yesNoPollRunning) {
                onYesNoShow(true);
            }
        }

        public void onTimerState(Guid itemId, DisplayArea displayArea, string name, string message, uint duration, uint minutes, bool countUp, bool running, bool closed)
        {
            // A closing timer that the left view holds is sent to the left view whatever area the
            // message names, so the view that shows it can remove it.
            if (closed && m_leftTimerView.HasTimerInfo(itemId)) {
                displayArea = DisplayArea.LEFT;
            }

            if (displayArea == DisplayArea.RIGHT) {
                // A true result from update shows the view. Otherwise the view is hidden once it
                // has no timers left, and is left alone while others remain.
                if (m_timerView.update(itemId, displayArea, name, message, duration, minutes, countUp, running, closed)) {
                    showTimerView(true);
                }
                else if (!m_timerView.IsAnyTimerPresent) {
                    showTimerView(false);
                }
            }
            else {
                if (m_leftTimerView.update(itemId, displayArea, name, message, duration, minutes, countUp, running, closed)) {
                    showLeftTimerView(true);
                }
                else if (!m_leftTimerView.IsAnyTimerPresent) {
                    showLeftTimerView(false);
                }
            }
        }

        /// <summary>
        /// Looks in the right view first, then the left. An id held by neither view is ignored. The
        /// results are cleared before the survey is marked active, so a restarted survey begins
        /// empty.
        /// </summary>
        public void onSurveyStart(Guid itemId)
        {
            if (m_surveyView.HasSurveyItem(itemId)) {
                m_surveyView.clearSurvey(itemId);
                m_surveyView.updateIsActive(itemId, true);
            }
            else if (m_leftSurveyView.HasSurveyItem(itemId)) {
                m_leftSurveyView.clearSurvey(itemId);
                m_leftSurveyView.updateIsActive(itemId, true);
            }
        }

        public void onSurveyStop(Guid itemId, bool stopped)
        {
            // A false stopped value only marks the survey inactive and keeps it on screen. A true
            // value also removes it, and hides the view once its last survey is gone.
            if (m_surveyView.HasSurveyItem(itemId)) {
                m_surveyView.updateIsActive(itemId, false);
                if (stopped) {
                    m_surveyView.removeSurvey(itemId);
                    if (!m_surveyView.IsAnySurveyPresent) {
                        showSurveyView(false);
                    }
                }
            } else if (m_leftSurveyView.HasSurveyItem(itemId)) {
                m_leftSurveyView.updateIsActive(itemId, false);
                if (stopped) {
                    m_leftSurveyView.removeSurvey(itemId);
                    if (!m_leftSurveyView.IsAnySurveyPresent) {
                        showLeftSurveyView(false);
                    }
                }
            }
        }

        public void onSurveyShare(Guid itemId, bool shared)
        {
            // Same right-then-left lookup as the other survey handlers; an unknown id changes
            // nothing.
            if (m_surveyView.HasSurveyItem(itemId)) {
                m_surveyView.updateIsShared(itemId, shared);
            } else if (m_leftSurveyView.HasSurveyItem(itemId)) {
                m_leftSurveyView.updateIsShared(itemId, shared);
            }
        }

        public void onSurveyResults(Guid itemId, int pop, int totalCnt, int[] voteCnt)
        {
            // Forwards the population, the total and the per-option counts unchanged to whichever
            // view holds the survey.
            if (m_surveyView.HasSurveyItem(itemId)) {
                m_surveyView.updateSurvey(itemId, pop, totalCnt, voteCnt);
            } else if (m_leftSurveyView.HasSurveyItem(itemId)) {
                m_leftSurveyView.updateSurvey(itemId, pop, totalCnt, voteCnt);
            }
        }

        public void onSurveyClear(Guid itemId)
        {
            if (m_surveyView.HasSurveyItem(itemId)) {
                m_surveyView.clearSurvey(itemId);
            } else if (m_leftSurveyView.HasSurveyItem(itemId)) {
                m_leftSurveyView.clearSurvey(itemId);
            }
        }

        public void onSurveyData(Guid itemId, DisplayArea displayArea, string qname, int dataSize, byte[] dataBuf)
        {
            // RIGHT goes to the right view and any other area goes to the left. The view is shown
            // when add reports a change or any survey is still present. For example, a rejected
            // add into an empty view hides it.
            if (displayArea == DisplayArea.RIGHT) {
                if (m_surveyView.addSurvey(itemId, displayArea, qname, dataSize, dataBuf) || m_surveyView.IsAnySurveyPresent) {
                    showSurveyView(true);
                } else if (!m_surveyView.IsAnySurveyPresent) {
                    showSurveyView(false);
                }
            } else {
                if (m_leftSurveyView.addSurvey(itemId, displayArea, qname, dataSize, dataBuf) || m_leftSurveyView.IsAnySurveyPresent) {
                    showLeftSurveyView(true);
                } else if (!m_leftSurveyView.IsAnySurveyPresent) {
                    showLeftSurveyView(false);
                }
            }
        }

        /// <summary>
        /// The profile view is hidden whenever it held this item. The content page is laid out
        /// again afterwards, whether or not an item was removed.
        /// </summary>
        public void OnCloseProfileItem(Guid itemId)
        {
            if (m_profileView.HasItem(itemId))
            {
                m_profileView.ClearProfile(itemId);
                showProfileView(false);
            }

            if (m_showingContentPage)
            {
                //to force content page to relayout 
                contentView.doLayout();
            }
        }

        public void OnModifyProfileItem(Guid itemId, string name, int dataSize, byte[] dataBuf)
        {
            // Forwarded without a presence check; what an unknown id does is up to the profile
            // view.
            m_profileView.ModifyProfile(itemId, name, dataSize, dataBuf);
        }

        public void OnOpenProfileItem(Guid itemId, string name, int dataSize, byte[] dataBuf)
        {
            // A repeated open for an id that is already held is ignored, so the view is not added
            // to or shown twice.
            if (!m_profileView.HasItem(itemId))
            {
                m_profileView.AddProfile(itemId, name, dataSize, dataBuf);
                showProfileView(true);
            }
        }

        /// <summary>
        /// Checks three targets in order, and the first match returns: the local video file view,
        /// then a URL view with the same content id, then a hosted video with the same item id. A
        /// launch that matches none of them does nothing.
        /// </summary>
        public void OnLaunchForAll(Guid launchCid, string launchedBy)
        {
            Logger.DLog("RoomPage.OnLaunchForAll from {0}", launchedBy);

            if (m_videoFileView != null && m_videoFileView.IsVisible)
            {
                // A video that is already playing is not restarted by a second launch.
                if (m_videoPlaying)
                {
                    //already launched, nothing to do.
                    return;
                }

                //the local user did not launch the video yet
                OnStartVideoButtonClicked(this, null);
                return;
            }

            //launchForAll is only sent by the host. So no need to check
            //if we are presenting, because we would be a viewer if we see this msg.
            if (m_urlView.IsVisible && m_urlView.m_CID == launchCid)
            {
                //message offer from presenter was received already
                m_urlView.RecvLaunchForAll();
                return;
            }

            // Uses the hosted video's own launch handler, so a host launch behaves like the viewer
            // pressing the button.
            if (m_hostedVideo.IsVisible && m_hostedVideo.m_dbitem.itemID == launchCid)
            {
                m_hostedVideo.OnLaunchButtonClicked(null, null);
            }
        }

        /// <summary>
        /// Creates the menu panel once, sized to the full parent. On every call it then refreshes
        /// each entry from the current permissions and state, awaits the user's choice and
        /// dispatches it. Nothing happens when there is no room client.
        /// </summary>
        private async void ShowMenuPanel()
        {
            if (roomClient == null) return;

            var rl = (RelativeLayout)Content;
            if (m_menuPanel == null)
            {
                m_menuPanel = new MenuPanel();
                rl.Children.Add(m_menuPanel, Constraint.Constant(0), Constraint.Constant(0),
                    Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Height; }));
            }

            // set up menu items
            m_menuPanel.showHandupMenuItem(haveRoomPermission(RoomPermissions.RAISEHAND));
            m_menuPanel.showHandsUpListMenuItem(haveRoomPermission(RoomPermissions.PRESENT_ANY));
            m_menuPanel.canTranslateChat = haveRoomPermission(RoomPermissions.TRANSLATE);
            // Without translate permission, translation is forced off before the toggle state is
            // read, so the menu and the settings page both show it off.
            if (!m_menuPanel.canTranslateChat) roomClient.bTranslateChat = false;
            m_menuPanel.HandIsUp = m_isMyHandUp;
            m_menuPanel.TranslateChatIsOn = roomClient.bTranslateChat;
            if (m_settings != null) m_settings.setTranslateChatState(roomClient.bTranslateChat);

            // The counts are taken each time the menu opens; a missing hands-up list counts as
            // zero.
            m_menuPanel.PeopleCount = roomClient.users.Count;
            m_menuPanel.showPeopleMenuItem(haveRoomPermission(RoomPermissions.ROSTER));
            m_menuPanel.showContentMenuItem(haveRoomPermission(RoomPermissions.CONTENT));
            m_menuPanel.HandsUpCount = (m_handsUpList == null) ? 0 : m_handsUpList.Count;
            // Start is offered only while nobody records; force stop is offered only while another
            // user records. Example: m_someOneElseIsRecording true hides start and shows force
            // stop, given CRRECORD.
            m_menuPanel.showStartRecording(haveRoomPermission(RoomPermissions.CRRECORD) && (!m_someOneElseIsRecording && !m_iAmRecording));
            m_menuPanel.showForceStopRecording(haveRoomPermission(RoomPermissions.CRRECORD) && m_someOneElseIsRecording);
            m_menuPanel.showChatMenuItem(haveRoomPermission(RoomPermissions.CHAT));
            m_menuPanel.showQuickKeyMenuItem(haveRoomPermission(RoomPermissions.KEYQUICK));
            // Log out is offered only to mass-guest logons.
            m_menuPanel.showLogOutMenuItem(roomClient.userRecord.logonType == LogonType.MassGuest);
            m_menuPanel.showOnlineHelpMenuItem(!IsVRG);
            m_menuPanel.showInviteToRoomMenuItem(haveRoomPermission(RoomPermissions.INVITE) && roomClient.userRecord.roomType != RoomType.Messaging1To1);
            m_menuPanel.showScanQrCode(CameraAllowed);

            //show screen share
            m_menuPanel.setScreenShareOptions(Device.RuntimePlatform == Device.Android && haveRoomPermission(RoomPermissions.SCREENSHARE), m_isSharingScreen);

            // Raising the panel keeps it above children added to the layout after it was first
            // created.
            rl.RaiseChild(m_menuPanel);

            //async wait for selection
            var sel = await m_menuPanel.Show();

            switch (sel)
            {
                case MenuPanel.MenuItem.HandUp:
                    OnHandUpToggled();
                    break;
                case MenuPanel.MenuItem.QuickKey:
                    OnRequestQuickKey();
                    break;
                case MenuPanel.MenuItem.ChatView:
                    OnChatButtonClicked(null, null);
                    break;
                case MenuPanel.MenuItem.ContentList:
                    OnContentButtonClicked(null, null);
                    break;
                case MenuPanel.MenuItem.PeopleList:
                    OnPeopleButtonClicked(null, null);
                    break;
                case MenuPanel.MenuItem.Settings:
                    OnSettingsClicked(null, null);
                    break;
                case MenuPanel.MenuItem.HandsUpList:
                    // With no hands-up view the choice does nothing; otherwise the list is
                    // refreshed before the view is raised and shown.
                    if (m_handsUpView != null)
                    {
                        m_handsUpView.Update(m_handsUpList);
                        rl.RaiseChild(m_handsUpView);
                        m_handsUpView.Show();
                    }
                    break;
                case MenuPanel.MenuItem.StartRecording:
                    OnStartRecordingButtonClicked();
                    break;
                case MenuPanel.MenuItem.ForceStopRecording:
                    OnForceStopRecording();
                    break;
                case MenuPanel.MenuItem.TranslateChat:
                    // The room client is checked again because it may have gone away while the
                    // menu was awaited.
                    if (roomClient != null) roomClient.bTranslateChat = !roomClient.bTranslateChat;
                    break;
                case MenuPanel.MenuItem.About:
                    OnShowAboutPage();
                    break;
                case MenuPanel.MenuItem.UploadLogs:
                    OnShowUploadLogsPage();
                    break;
                case MenuPanel.MenuItem.CloseApp:
                    OnCloseVRG();
                    break;
                case MenuPanel.MenuItem.LogOut:
                    ((App)Application.Current).LogOut();
                    break;
                case MenuPanel.MenuItem.OnlineHelp:
                    ((App)Application.Current).LaunchOnlineHelp();
                    break;
                case MenuPanel.MenuItem.InviteToRoom:
                    OnInviteToRoom();
                    break;
                case MenuPanel.MenuItem.ScanQrCode:
                    OnScanQrCode();
                    break;
                case MenuPanel.MenuItem.StartScreenShare:
                    OnShareScreen(true);
                    break;
                case MenuPanel.MenuItem.StopScreenShare:
                    OnShareScreen(false);
                    break;
            }
        }

        public void onNameChanged()
        {
            // Sends the user's own id and the display name already stored in the user record; the
            // name must be updated there before this is called.
            if (roomClient != null)
            {
                roomClient.Send_UserNameChanged(roomClient.userRecord.userId, roomClient.userRecord.displayName);
            }
        }

        //table stuff
        public void OnInsertTableHeader(System.Guid itemId, uint beforeHeaderId, TableHeader tableHeader)
        {
            // The table handlers forward each message unchanged to m_table, which holds the table
            // state; this page adds no checks of its own.
            m_table.OnInsertTableHeader(itemId, beforeHeaderId, tableHeader);
        }

        public void OnModifyTableHeader(System.Guid itemId, TableHeader tableHeader)
        {
            m_table.OnModifyTableHeader(itemId, tableHeader);
        }

        public void OnDeleteTableColumns(System.Guid itemId, List<uint> headerIds)
        {
            m_table.OnDeleteTableColumns(itemId, headerIds);
        }

        public void OnTableRowsInserted(System.Guid itemId, uint beforeRowId, List<uint> rowIds)
        {
            m_table.OnTableRowsInserted(itemId, beforeRowId, rowIds);
        }

        public void OnModifyTableRow(System.Guid itemId, TableRow tableRow)
        {
            m_table.OnModifyTableRow(itemId, tableRow);
        }

        public void OnDeleteTableRows(System.Guid itemId, List<uint> rowIds)
        {
            m_table.OnDeleteTableRows(itemId, rowIds);
        }

        public void OnClearTable(System.Guid itemId)
        {
            m_table.OnClearTable(itemId);
        }

        public void OnUpdateTableCell(System.Guid itemId, TableCell tableCell)
        {
            m_table.OnUpdateTableCell(itemId, tableCell);
        }

        public void OnClearTableCells(Guid itemId, List<uint> cellIds)
        {
            m_table.OnClearTableCells(itemId, cellIds);
        }

        public void OnDeleteChatHistory()
        {
        }

        //! Chat IM stuff
        public void OnNeedInviteChatBuddy(ulong aInviteeId, bool offlineOK)
        {
            // Invites the user into this room as a one-to-one messaging room. offlineOK is passed
            // through, and the other boolean is always false.
            App app = (App)Application.Current;
            app.SendInviteToRoom(RoomId(), aInviteeId, RoomType.Messaging1To1, false, offlineOK);
        }

        public void OnChatCallInitiated(string aBuddyName)
        {
            // Shows a notice that the call started and keeps its handle. Cancel tells the server
            // to cancel the call and resets the call button through OnChatBuddyNotInvited. Any
            // other result only drops the handle.
            IDevice dbox = CreateNewInstance();
            string msg = string.Format(Resx.AppResources.Msg_CallInitiated, aBuddyName);
            m_voipHandshakeDlg = dbox.DisplayDialogBox(DialogBoxType.OK, "", msg, false, (btnRes) =>
            {
                if (btnRes == (int)DialogBoxResultCode.Cancel) {
                    Logger.DLog("Voip call cancelled, hang up");
                    roomClient.SendVoipConfCancel();
                    m_voipHandshakeDlg = null;
                    OnChatBuddyNotInvited();
                }
                else {
                    Logger.DLog("Voip call ok clicked");
                    m_voipHandshakeDlg = null;
                }
                return true;
            });
        }

        public void OnChatBuddyNotInvited()
        {
            // Zero marks that no invitee is being waited for, and re-enabling the button lets the
            // user call again.
            m_voipWaitUserId = 0;
            m_toolbar.SetCallButtonEnabled(true);
        }

        private async void ClosePage(string aPageName)
        {
            // Pops only when the top page's type name equals the given name. The main page must be
            // a NavigationPage, or the cast throws.
            Type cp = ((NavigationPage)App.Current.MainPage).CurrentPage.GetType();
            if (cp.Name == aPageName) {
                await Application.Current.MainPage.Navigation.PopAsync();
                return;
            }
        }

        public void OnPermissionsChanged()
        {
            Logger.DLog("Received New Permissions!!");

            //! update the new permissions in settings page
            if (m_settings != null)
            {
                m_settings.updatePermissions();
            }

            // translate ?
            //1. message 1-to-1 room - no permission check.
            //2. event(webinar) and conf - need translate permissions.
            bool canTranslate = haveRoomPermission(RoomPermissions.TRANSLATE);
            m_toolbar.EnableTranslate(canTranslate);
            if (m_settings != null)
            {
                m_settings.enableTranslate(canTranslate);
            }

            // speaker, mic and camera?
            if (!IsVRG)
            {
                // In one-to-one rooms, two or fewer users show a call button instead of mic and
                // speaker. Once more users appear, m_switchFromIMRoom latches. Example: three
                // users set it, and if the count later drops to two the else branch still keeps
                // mic and speaker.
                if (roomClient.userRecord.roomType == RoomType.Messaging1To1) {
                    if (roomClient.users.Count <= 2 && !m_switchFromIMRoom) {
                        m_toolbar.HideMicButton();
                        m_toolbar.HideSpeakerButton();
                        m_toolbar.ShowCallButton();
                    }
                    else {
                        m_toolbar.ShowMicButton();
                        m_toolbar.ShowSpeakerButton();
                        m_toolbar.HideCallButton();
                        m_switchFromIMRoom = true;
                    }
                }
                else {
                    //audio permißion
                    if (haveRoomPermission(RoomPermissions.HEAR) == false) {
                        if (RoomState.IsMicOn) {
                            m_toolbar.SetMic(false);
                            m_iAudio.TurnMicOff();
                            RoomState.MicState = RoomState.MediaState.OFF;
                            roomClient.SendMicStatus(false);
                        }
                        m_toolbar.HideMicButton();
                    }
                    else {
                        m_toolbar.ShowMicButton();
                    }

                    if (haveRoomPermission(RoomPermissions.SPEAK) == false) {
                        if (RoomState.IsSpeakerOn) {
                            Logger.DLog("OnPermissionsChanged: LOST room audio permission. Turn OFF speaker. ");
                            //save speaker state, to be restored later if user gain the permission again.
                            m_wasSpeakerOnWhenPermissionChanged = true;
                            OnAudioSpeakerButtonClicked();
                        }
                        m_toolbar.HideSpeakerButton();
                    }
                    else {
                        m_toolbar.ShowSpeakerButton();
                        // Turns the speaker back on only when it is off now and was on at the
                        // loss. The flag is cleared first, so only one restore happens per loss.
                        if (RoomState.IsSpeakerOn == false && m_wasSpeakerOnWhenPermissionChanged == true) {
                            Logger.DLog("OnPermissionsChanged: GAINED room audio permission. Speaker was previously ON before losing the permission. So, turn ON speaker now. ");
                            m_wasSpeakerOnWhenPermissionChanged = false;
                            OnAudioSpeakerButtonClicked();
                        }
                    }

                    // When the camera is not allowed, the camera is switched off as well as having
                    // its button hidden.
                    if (CameraAllowed) {
                        m_toolbar.ShowCameraButton();
                    }
                    else {
                        //make sure camera state is off if permission were revoked
                        turnCameraOnOff(false);
                        m_toolbar.HideCameraButton();
                    }
                }
            }

            // hands up
            bool bHandsUp = haveRoomPermission(RoomPermissions.RAISEHAND);
            if (bHandsUp == false) {
                // Lowering the hand through the toggle also sends hand-down to the server, so the
                // roster stays in step.
                if (m_isMyHandUp == true) {
                    OnHandUpToggled();
                }

                if (m_handsUpView != null) {
                    m_handsUpView.Hide();
                }
            }

            // The QR button needs the saved setting, camera permission and the camera being off;
            // any one missing hides it.
            bool showQRButton = Vclient.VSettings.load(false).IsQRButtonEnabled;
            if (showQRButton && CameraAllowed && !RoomState.IsCameraOn) {
                ShowQRButton(true);
            }
            else {
                ShowQRButton(false);
            }

            bool bPresentHands = haveRoomPermission(RoomPermissions.PRESENT_ANY);
            if (bPresentHands == false) {
                if (m_handsUpView != null) {
                    m_handsUpView.Hide();
                }
            }

            //roster pane
            bool bRoster = haveRoomPermission(RoomPermissions.ROSTER);
            if (bRoster == false) {
                //this is the PeopleView explicitly opened by button click
                if (peopleView != null && peopleView.IsVisible == true) {
                    peopleView.IsVisible = false;
                }
            }

            //content pane
            bool bContent = haveRoomPermission(RoomPermissions.CONTENT);
            if (bContent == false) {
                if (contentView != null && contentView.IsVisible == true) {
                    contentView.Close();
                }
            }

            bool bSnapshot = haveRoomPermission(RoomPermissions.SNAPSHOT);

            // Editing the whiteboard
            bool bCanDistributeContent = haveRoomPermission(RoomPermissions.CDOC);
            bool bCanNewContent = haveRoomPermission(RoomPermissions.CON);
            // Editing needs either content permission. Without it, an active edit is stopped. In
            // both non-editing branches the edit button is shown, and that method decides what it
            // displays.
            bool bCanEditWb = (bCanDistributeContent || bCanNewContent);
            if (bCanEditWb) {
                if (m_isEditingWhiteboard) {
                    if (m_editToolbox != null) {
                        // During an active edit the toolbox is reconfigured with the two
                        // permissions instead of restarting the edit.
                        m_editToolbox.Configure(bCanDistributeContent, bCanNewContent);
                    }
                }
                else {
                    ShowEditWhiteboardButton();
                }
            }
            else if (m_isEditingWhiteboard) {
                EditWhiteboardStop();
            }
            else {
                ShowEditWhiteboardButton();
            }

            // Snapshot permission, update the existing View
            if (m_videoToolbar != null) {
                m_videoToolbar.EnableSnapshot(bSnapshot);
            }


            bool bChat = haveRoomPermission(RoomPermissions.CHAT);
            //chat pane
            if (bChat == false) {
                if (chatView != null && chatView.IsVisible == true) {
                    chatView.IsVisible = false;
                }
            }

            // Update the existing menu with new permissions
            if (m_menuPanel != null && m_menuPanel.IsVisible) {
                m_menuPanel.showChatMenuItem(bChat);
                m_menuPanel.showHandupMenuItem(bHandsUp);
                m_menuPanel.showHandsUpListMenuItem(bPresentHands);
                m_menuPanel.canTranslateChat = canTranslate;
                m_menuPanel.showPeopleMenuItem(bRoster);
                m_menuPanel.showStartRecording(haveRoomPermission(RoomPermissions.CRRECORD) && (!m_someOneElseIsRecording && !m_iAmRecording));
                m_menuPanel.showForceStopRecording(haveRoomPermission(RoomPermissions.CRRECORD) && m_someOneElseIsRecording);
                m_menuPanel.showContentMenuItem(bContent);
                m_menuPanel.showQuickKeyMenuItem(haveRoomPermission(RoomPermissions.KEYQUICK));
                m_menuPanel.showInviteToRoomMenuItem(haveRoomPermission(RoomPermissions.INVITE) && roomClient.userRecord.roomType != RoomType.Messaging1To1);
            }

            //Handle the permission to record in the room
            bool canRecord = haveRoomPermission(RoomPermissions.CRRECORD);
            if (canRecord == false)
            {
                // Losing CRRECORD stops this user's own recording through the normal stop path;
                // otherwise all recording buttons are hidden.
                if (m_iAmRecording) // Stop recording when losing recording permissions
                {
                    OnStopRecordingButtonClicked();
                }
                else
                {
                    m_toolbar.ShowRecordingButtons(false, false, false, false);
                }

            }
            else
            {
                //restore recording buttons states "not recording" when we get permission 
                if (!m_iAmRecording)
                {
                    // With the permission, the start button is offered only while no other user is
                    // recording; an active local recording keeps its current controls.
                    m_toolbar.ShowRecordingButtons(false, !m_someOneElseIsRecording, false, false);
                }
            }

            // update permissions here for all other views needing to support that
            if (m_timerView != null)
            {
                m_timerView.UpdatePermissions();
            }
            if (m_leftTimerView != null)
            {
                m_leftTimerView.UpdatePermissions();
            }
            if (m_surveyView != null)
            {
                m_surveyView.UpdatePermissions();
            }
            if (m_leftSurveyView != null)
            {
                m_leftSurveyView.UpdatePermissions();
            }
            if (m_profileView != null)
            {
                m_profileView.UpdatePermissions();
            }
            if (m_notes != null)
            {
                m_notes.UpdatePermissions();
            }
            if (taskView != null)
            {
                taskView.UpdatePermissions();
            }
            if (m_table != null)
            {
                m_table.UpdatePermissions();
            }
            if (whiteboard != null)
            {
                whiteboard.UpdatePermissions();
            }
            if (m_hostedVideo != null)
            {
                m_hostedVideo.UpdatePermissions();
            }
            if (m_urlView != null)
            {
                m_urlView.UpdatePermissions();
            }

            bool bCanInviteUsers = haveRoomPermission(RoomPermissions.INVITE);
            Logger.DLog("RoomPage.OnPermissionChanged: canInviteUsers? {0} ", bCanInviteUsers);
            // An open invite dialog is closed when invite permission is lost, and the hidden
            // invite button follows the permission as well.
            if ((bCanInviteUsers == false) && (m_inviteToRoomDlg != null) && (m_inviteToRoomDlg.IsVisible == true))
            {
                m_inviteToRoomDlg.Close();
            }
            if (m_btnHiddenInviteToRoom != null)
            {
                m_btnHiddenInviteToRoom.IsEnabled = bCanInviteUsers;
            }
            if (IsVRG && m_popupMenu.IsVisible)
            {
                OnMoreButtonClicked();
            }

            // Losing screen share permission while sharing stops the share at once. Keeping it
            // only refreshes the open menu.
            bool showScreenShare = haveRoomPermission(RoomPermissions.SCREENSHARE) && Device.RuntimePlatform == Device.Android;
            if (!showScreenShare)
            {
                if (m_isSharingScreen)
                {
                    Logger.DLog("RoomPage.OnPermissionChanged: no longer have permission to share screen. Stop sharing.");
                    OnShareScreen(false);
                }
                
                if (m_menuPanel != null && m_menuPanel.IsVisible)
                {
                    Logger.DLog("RoomPage.OnPermissionChanged: hide sharing option in menu");
                    m_menuPanel.setScreenShareOptions(false, false);
                }
            }
            else
            {
                if (m_menuPanel != null && m_menuPanel.IsVisible)
                {
                    m_menuPanel.setScreenShareOptions(showScreenShare, m_isSharingScreen);
                }
            }

            // The help command list is rebuilt last, after every control above has been updated.
            updateHelpCommandList();
        }

        public void OnMeetingRoleChanged(ulong aUserId, MeetingRoleType aNewMeetingRole)
        {
            if (roomClient == null) {
                return;
            }

            // Only a role change for this user matters. The participant flag is re-read from the
            // room client and passed to the survey and profile views.
            if(aUserId==roomClient.userRecord.userId)
            {
                bool b = roomClient.isParticipant();
                if (m_surveyView != null) m_surveyView.SetIsParticipant(b);
                if (m_leftSurveyView != null) m_leftSurveyView.SetIsParticipant(b);
                if (m_profileView != null) m_profileView.SetIsParticipant(b);
            }
        }

        public void OnRoomRename(string aNewName)
        {
            m_toolbar?.SetRoomName(aNewName);
        }

        // event
        public void OnEventInfo(ulong aRoomId, ulong aEventId, string aEventName, int aSecondsUntilEventStarts, string aEventInfo, short aEventCapacity)
        {
            Logger.DLog("Roompage - event info - aEventId[{0}], seconds to start = {1} ", aEventId, aSecondsUntilEventStarts);
            // Stores the event details from the server. The end countdown is reset to zero until
            // an end message arrives.
            m_eventId = aEventId;
            m_eventName = aEventName;
            m_secondsUntilEventStarts = aSecondsUntilEventStarts;
            m_secondsUntilEventEnds = 0;
            m_eventCapacity = aEventCapacity;
        }

        public void OnEventEnd(ulong aRoomId, ulong aEventId, EndEventMsgType aEndType, int aSecondsUntilEventEnds)
        {
            Logger.DLog("Roompage - event end - aEventId[{0}], type[{1}], seconds to end = {2}, m_eventId = {3} ", aEventId, aEndType, aSecondsUntilEventEnds, m_eventId);
            // A message is accepted for the stored event, or for any event when none is stored (id
            // zero).
            if (aEventId == m_eventId || m_eventId == 0)
            {
                //bugtest 18035
                m_secondsUntilEventEnds = aSecondsUntilEventEnds;
                if (aEndType == EndEventMsgType.Grace)
                {
                    //this is the first endEvent message, it means grace period has stated.
                    //do not exit event, because app session join flow is not complete at this time.
                    //See bugtest 18035 - MC app - all users were removed from event(webinar) and cannot
                    //put back in webinar.  Ultimate cause of this bug is VCL - see 18036.  MC app does
                    //do not need to do above "if" check, because it doe snot stay at this RoomPage.xaml.cs code
                    //after grace period if app was not joined to room.
                    m_eventId = 0;
                    // The stored id is cleared before the call, so ExitEvent passes its own check
                    // through the m_eventId == 0 case, and later end messages for any event also
                    // pass the filter above.
                    ExitEvent(aEventId, aEndType);
                }
                else if (aEndType == EndEventMsgType.Timer)
                {
                    //this is a regular timer msg, but when it reaches the last minute of grace period,
                    //it ends the event(webinar).
                    if (m_secondsUntilEventEnds < 1)
                    {
                        ExitEvent(aEventId, EndEventMsgType.Grace);
                    }
                }
                else if (aEndType == EndEventMsgType.Cancel)
                {
                }
                else if (aEndType == EndEventMsgType.Reschedule)
                {
                    // Rescheduling exits at once, and ExitEvent then shows the rescheduled text
                    // instead of the ended text.
                    ExitEvent(aEventId, aEndType);
                }
            }
        }

        public void OnEventDeleted(ulong aRoomId, ulong aEventId)
        {
            // Deletion exits for the stored event, or for any event when none is stored.
            if (m_eventId == aEventId || m_eventId == 0)
            {
                ExitEvent(aEventId, EndEventMsgType.Delete);
            }
        }

        /// <summary>
        /// A participant whose event matches, or when no event is stored, leaves the room. Everyone
        /// else only has the stored event details reset. In both cases an alert is shown only while
        /// the app is in the foreground.
        /// </summary>
        public async void ExitEvent(ulong aEventId, EndEventMsgType aEndType)
        {
            Logger.DLog("Roompage - exit event - aEventId[{0}], type[{1}], m_eventId = {2} ", aEventId, aEndType, m_eventId);
            if (roomClient == null) return;
            // bugtest 16866
            var labelStr = Resx.AppResources.Label_EventEnded;
            if (aEndType == EndEventMsgType.Reschedule)
            {
                labelStr = Resx.AppResources.Label_EventRescheduled; // new string for "event rescheduled"
            }

            // A participant leaves through ExitRoom with the event exit code. The page keeps
            // running afterwards only to show the alert.
            if (roomClient.isParticipant() && (m_eventId == aEventId || m_eventId == 0)) {
                Logger.DLog("RoomPage.ExitEvent");
                //send exit event, recv "channel removed"

                ExitRoom(RoomExitCode.EventExit);
                // ExitRoom will send channel close, gui update etc, so returning from every else from here

                if (App.IsAppInForeground)
                {
                    await DisplayAlert(Resx.AppResources.Title_DalviRexMessage, labelStr, Resx.AppResources.Button_OK);
                }
            }
            else {
                //bugtest #15852
                m_eventName = "";
                m_secondsUntilEventStarts = 0;
                m_secondsUntilEventEnds = 0;
                m_eventCapacity = 0;
                m_eventId = 0;
                if (App.IsAppInForeground)
                {
                    await DisplayAlert(Resx.AppResources.Title_DalviRexMessage, labelStr, Resx.AppResources.Button_OK);
                }
            }
        }
    }
}
