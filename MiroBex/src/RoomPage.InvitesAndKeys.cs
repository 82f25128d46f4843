/*
 * Handles the room page's work outside the main call flow: pausing and resuming remote video with
 * app lifecycle, asking for microphone and camera permission, inviting people, the identified-item
 * menu with speech matching, video-analysis annotations, keyboard focus, P2P requests, connection
 * errors and snapshot timeouts. Inviting runs as a chain of callbacks. OnInviteToRoom opens the
 * dialog and asks for contacts. A picked contact or typed email requests roles and options. The
 * server's reply arrives in OnInviteRolesAndOptions, which stores it in m_inviteeRolesOptions.
 * OnRoleSelected then calls SendRoomInvite, which sends either a MyRoom pop-up or an email.
 * m_inviteeRolesOptions, m_myRoomInviteSentDlg and m_inviteeUserId are shared across these steps
 * and cleared once the invite is finished. Keyboard focus is kept in m_viewWithKeyboardFocus and
 * moves between the toolbar, the video toolbar and the popup menu.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Base;
using MyRoomUtil;
using MiroBex.Resx;
using Vclient;
using Whiteboard;
using Xamarin.Essentials;
using Xamarin.Forms;


using Util = Base.Util;

namespace MiroBex
{
    public partial class RoomPage : ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable
    {
        #region SentToBackground and BackInView
        /// <summary>
        /// Super-class Function override
        /// </summary>
        public void OnSentToBackground()
        {
            //Pause the video playing in case it still runs.
            if (m_videoPlaying)
            {
                // The playing flag is cleared and the button goes back to the forward icon, so the
                // UI shows a paused state that the user can resume from.
                Logger.DLog("trying to pause mediaplayer");
                m_videoPlaying = false;
                m_startVideoButton.ImageSource = "forwardBlack.png";
                m_videoFileView?.PauseVideo(this, new EventArgs());
            }

            // Frames are ignored in the background even when no local video was playing, and
            // OnReturnToForeground undoes this flag.
            m_ignoreVideoFrames = true;
            // Only floating views that are VideoWhiteboards with a RemoteVideoView at the bottom
            // are marked; any other floating view is skipped.
            for (int i = 0; i < floatingViews.Count; i++)
            {
                var item = floatingViews[i] as VideoWhiteboard;
                if (item != null)
                {
                    var rv = item.BottomView() as RemoteVideoView;
                    if (rv != null)
                    {
                        rv.IsInForeground = false;
                    }
                }
            }
        }

        /// <summary>
        /// Super-class Function override
        /// </summary>
        public void OnReturnToForeground()
        {
            // Mirrors OnSentToBackground: frames are accepted again and each remote video view is
            // marked as in the foreground.
            m_ignoreVideoFrames = false;
            for (int i = 0; i < floatingViews.Count; i++)
            {
                var item = floatingViews[i] as VideoWhiteboard;
                if (item != null)
                {
                    var rv = item.BottomView() as RemoteVideoView;
                    if (rv != null)
                    {
                        rv.IsInForeground = true;
                        // Asks the sender of each remote stream for a key frame, because frames
                        // dropped while in the background leave later delta frames with nothing to
                        // decode against.
                        roomClient.SendNeedKeyFrame(rv.userId, rv.streamId);
                    }
                }
            }
        }
        #endregion

        #region Permissions
        /// <summary>
        /// Returns false with no prompt when no ISystemPermissions service is registered. The
        /// result is the permission state only; choosing to open Settings does not change the value
        /// returned.
        /// </summary>
        async System.Threading.Tasks.Task<bool> CheckAndRequestMicPermission()
        {
            bool hasPerm = false;
            var sysPerm = DependencyService.Get<ISystemPermissions>();
            if (sysPerm != null)
            {
                hasPerm = await sysPerm.CheckAndRequestMicrophonePermission();
                // Cleanup runs straight after the awaited request, whether it was granted or not.
                sysPerm.CheckAndRequestMicrophonePermissionCleanup();
                if (!hasPerm)
                {
                    Logger.DLog("RoomPage.CheckAndRequestMicPermission: no permission to use mic ");
                    // DisplayAlert returns true for the accept button, here "Go to settings", and
                    // false for OK. The app name is formatted into the message.
                    var goToSettings = await DisplayAlert("", String.Format(AppResources.Label_AskMicPermission, AppInfo.Name), AppResources.Button_GoToSettings, AppResources.Button_OK);
                    Logger.DLog("RoomPage.CheckAndRequestMicPermission: open settings? {0} ", goToSettings);
                    if (goToSettings)
                    {
                        AppInfo.ShowSettingsUI();
                    }
                }
            }
            return hasPerm;
        }

        /// <summary>
        /// Same flow as the microphone check, applied to the camera permission and its own message
        /// text.
        /// </summary>
        async System.Threading.Tasks.Task<bool> CheckAndRequestCameraPermission()
        {
            bool hasPerm = false;
            var sysPerm = DependencyService.Get<ISystemPermissions>();
            if (sysPerm != null)
            {
                hasPerm = await sysPerm.CheckAndRequestCameraPermission();
                sysPerm.CheckAndRequestCameraPermissionCleanup();
                if (!hasPerm)
                {
                    Logger.DLog("RoomPage.CheckAndRequesCameraPermissionAsync: no permission to use camera ");
                    var goToSettings = await DisplayAlert("", String.Format(AppResources.Label_AskCameraPermission, AppInfo.Name), AppResources.Button_GoToSettings, AppResources.Button_OK);
                    Logger.DLog("RoomPage.CheckAndRequesCameraPermissionAsync: open settings? {0} ", goToSettings);
                    if (goToSettings)
                    {
                        AppInfo.ShowSettingsUI();
                    }
                }
            }
            return hasPerm;
        }
        #endregion


        #region video whiteboard

        private void OnToggleFaceBlurring()
        {
            // Face blurring can only be toggled while the camera is on; otherwise the call does
            // nothing.
            if (!RoomState.IsCameraOn)
            {
                return;
            }
            Logger.DLog("OnToggleFaceBlurring: current m_face_detect? {0} ", m_face_detect);
            m_face_detect = !m_face_detect;
            m_videoToolbar.setFaceDetectStatus(m_face_detect);
            // The new mode is kept in the app-wide Properties dictionary under "IsFaceDetectMode"
            // and then broadcast, so camera code subscribed to "Camera_Face_Detect" gets the new
            // value.
            Xamarin.Forms.Application.Current.Properties["IsFaceDetectMode"] = m_face_detect;
            MessagingCenter.Send(this, "Camera_Face_Detect", m_face_detect);
        }
        #endregion

        #region Invite To Room
        public void OnInviteToRoom()
        {
            // The dialog is built only once while it is open; repeated calls reuse it. The cast
            // below throws if the page content is not a RelativeLayout.
            if (m_inviteToRoomDlg == null)
            {
                m_inviteToRoomDlg = new InviteToRoomDialog();
                m_inviteToRoomDlg.Closed += OnInviteDlgClosed;
                m_inviteToRoomDlg.ContactSelected += OnInviteDlgContactSelected;
                m_inviteToRoomDlg.EmailAddressEntered += OnInviteDlgEmailEntered;
                m_inviteToRoomDlg.RoleSelected += OnRoleSelected;

                //Add dialog as a child of the current page.
                RelativeLayout currentContent = (RelativeLayout)Content;
                // Placed at 0,0 with width and height tied to the parent, so the dialog covers the
                // whole page as an overlay.
                currentContent.Children.Add(m_inviteToRoomDlg,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }
            
            // Contacts are requested on every call, even when the dialog already existed, and the
            // reply is delivered to OnInviteContacts.
            roomClient.SendGetContacts();
        }

        public void OnInviteContacts(InviteContactsGroup contactsGroup)
        {
            // A contacts reply that arrives after the dialog has closed is dropped.
            if (m_inviteToRoomDlg != null)
            {
                m_inviteToRoomDlg.SetContacts(contactsGroup);
            }
        }

        private void OnInviteDlgClosed(object sender, EventArgs e)
        {
            if (m_inviteToRoomDlg != null)
            {
                m_inviteToRoomDlg.Closed -= OnInviteDlgClosed;
                m_inviteToRoomDlg.ContactSelected -= OnInviteDlgContactSelected;
                m_inviteToRoomDlg.EmailAddressEntered -= OnInviteDlgEmailEntered;
                RelativeLayout currentContent = (RelativeLayout)Content;
                // Removing the dialog from the page and nulling the field means the next
                // OnInviteToRoom builds a new dialog.
                currentContent.Children.Remove(m_inviteToRoomDlg);
                m_inviteToRoomDlg = null;
            }
        }

        private void OnInviteDlgEmailEntered(object sender, InviteToRoomDialog.EmailAddressEventArgs e)
        {
            // An email-only invitee is sent with user id 0 and empty phone and role; the server's
            // answer comes back through OnInviteRolesAndOptions.
            roomClient.SendGetInviteRolesAndOptions(0, e.EmailAddress, "", "");
        }

        private async void OnInviteDlgContactSelected(object sender, InviteToRoomDialog.ContactSelectedEventArgs e)
        {
            // A contact already in the room gets an alert and the dialog is closed, so no roles
            // request is sent for them.
            RoomClient.RoomUser user = roomClient.FindUser(e.UserId);
            if(user != null)
            {
                Logger.DLog("Room.OnInviteDlgContactSelected: user[{0}] already in room. ", e.UserId);
                string msgInUserAlreadyInRoom = String.Format(AppResources.Label_UserAlreadyInRoom, e.Name);
                await DisplayAlert("", msgInUserAlreadyInRoom, AppResources.Button_OK);
                m_inviteToRoomDlg.Close();
                return;
            }

            roomClient.SendGetInviteRolesAndOptions(e.UserId, e.EmailAddress, e.Phone, e.RoleId);
        }

        /// <summary>
        /// rooms client API handler.
        /// </summary>
        public async void OnInviteRolesAndOptions(InviteeRolesOptions inviteRolesOptions)
        {
            // The reply is stored before it is checked, so a null or empty reply also replaces any
            // earlier pending options.
            m_inviteeRolesOptions = inviteRolesOptions;

            // With no options the method only logs and returns, and the invite dialog stays open.
            if (m_inviteeRolesOptions == null || m_inviteeRolesOptions.InviteRolesOptions.Count == 0)
            {
                Logger.DLog("ERROR: Room.OnInviteRolesAndOptions - no invitee roles and options ");
                return;
            }

            // The invitee is shown by description, or by email when the description is null or
            // empty.
            string inviteeName = String.IsNullOrEmpty(m_inviteeRolesOptions.InviteeDescription) ?
                m_inviteeRolesOptions.InviteeEmail :
                m_inviteeRolesOptions.InviteeDescription;

            // Presence is checked again here because the email path reaches this point without the
            // contact check in OnInviteDlgContactSelected.
            RoomClient.RoomUser user = roomClient.FindUser(inviteRolesOptions.InviteeUserId);
            if (user != null)
            {
                Logger.DLog("Room.OnInviteRolesAndOptions: user[{0}] already in room. ", inviteRolesOptions.InviteeUserId);
                string errorMsg = String.Format(AppResources.Label_UserAlreadyInRoom, inviteeName);
                await DisplayAlert("", errorMsg, AppResources.Button_OK);
                return;
            }

            // With exactly one role, no choice is shown. For example, a single role with Id "r1"
            // goes straight to OnRoleSelected with a null sender, and from there to
            // SendRoomInvite("r1"); RoleName is left unset, so it logs as empty.
            if (m_inviteeRolesOptions.InviteRolesOptions.Count == 1)
            {
                string roleId = m_inviteeRolesOptions.InviteRolesOptions[0].Id;
                OnRoleSelected(null, new InviteToRoomDialog.RoleEventArgs() { RoleId = roleId });
            }
            else if (m_inviteeRolesOptions.InviteRolesOptions.Count > 1)
            {
                // With several roles, the dialog lists them, and the user's choice comes back
                // through the RoleSelected event wired to OnRoleSelected.
                Logger.DLog("Room.OnInviteRolesAndOptions: show Roles selection");
                m_inviteToRoomDlg.SetInviteRoles(m_inviteeRolesOptions.InviteRolesOptions);
                m_inviteToRoomDlg.ShowRolesSelectionDlg();
            }
        }

        public void OnRoleSelected(object sender, InviteToRoomDialog.RoleEventArgs e)
        {
            Logger.DLog("Room.OnRoleSelected: roleId[{0}], roleName[{1}] ", e.RoleId, e.RoleName);
            // The dialog is closed in every case. A null or blank role id sends nothing.
            m_inviteToRoomDlg.Close();

            if (!String.IsNullOrWhiteSpace(e.RoleId))
            {
                SendRoomInvite(e.RoleId);
            }
        }

        private void SendRoomInvite(string roleId)
        {
            // Resolves the role id against the stored options, turns the invitee's status into a
            // label, and sends either a MyRoom pop-up invite or an email invite with that role's
            // key.
            Logger.DLog("Room.SendRoomInvite: roleId[{0}] ", roleId);
            if (m_inviteeRolesOptions == null)
            {
                Logger.DLog("ERROR: Room.SendRoomInvite - no invitee roles and options ");
                return;
            }

            // Linear search; if ids repeat, the first match wins. An id that is not found is
            // logged and nothing is sent.
            InviteRole foundRole = null;
            for(int i = 0; i < m_inviteeRolesOptions.InviteRolesOptions.Count; i++)
            {
                InviteRole role = m_inviteeRolesOptions.InviteRolesOptions[i];
                if(role.Id == roleId)
                {
                    foundRole = role;
                    break;
                }
            }
            if(foundRole == null)
            {
                Logger.DLog("ERROR: Room.SendRoomInvite: role not found [{0}] ", roleId);
                return;
            }

            // Any UserMode not listed below leaves the status empty, and SendEmailInvite then
            // picks the message without a status.
            string statusText = "";
            switch (m_inviteeRolesOptions.InviteeMyRoomStatus)
            {
                case Util.UserMode.USERMODE_OFFLINE:
                    statusText = AppResources.Label_Offline;
                    break;
                case Util.UserMode.USERMODE_ONLINE:
                    statusText = AppResources.Label_Available;
                    break;
                case Util.UserMode.USERMODE_AWAY:
                    statusText = AppResources.Label_Away;
                    break;
                case Util.UserMode.USERMODE_DND:
                    statusText = AppResources.Label_DoNotDisturb;
                    break;
            }

            string inviteeName = String.IsNullOrEmpty(m_inviteeRolesOptions.InviteeDescription) ?
                m_inviteeRolesOptions.InviteeEmail :
                m_inviteeRolesOptions.InviteeDescription;

            //check if we have MyRoom invite option.
            bool hasMyRoomInviteOption = false;
            // The role's invite key goes with both the pop-up invite and the email invite.
            string roomKey = foundRole.InviteKey;
            for(int i = 0; i < foundRole.Options.Count; i++)
            {
                if(foundRole.Options[i].Type == InviteOptionDetails.InviteType.MYROOM_POPUP)
                {
                    // A pop-up needs both the MYROOM_POPUP option and a real user id. An
                    // email-only invitee, whose id is 0, takes the email path even when the option
                    // is present.
                    hasMyRoomInviteOption = m_inviteeRolesOptions.InviteeUserId != 0;
                    break;
                }
            }

            Logger.DLog("Room.SendRoomInvite: hasMyRoomInviteOption? {0}, m_inviteeRolesOptions.InviteeUserId[{1}]", hasMyRoomInviteOption, m_inviteeRolesOptions.InviteeUserId);
            if (hasMyRoomInviteOption)
            {
                // If the App returns no manager client, nothing is sent and the stored options are
                // kept.
                ManagerClient managerClient = ((App)Xamarin.Forms.Application.Current).GetManagerClient();
                if(managerClient != null)
                {
                    Logger.DLog("Room.SendRoomInvite: send MyRoom pop-up invite with key[{0}] ", roomKey);
                    managerClient.SendInviteToRoom(RoomId(), m_inviteeRolesOptions.InviteeUserId, Util.RoomType.RT_PERSONAL, true, roomKey);

                    //Show message dialog.
                    IDevice deviceHelper = BaseDevice.CreateNewInstance();
                    // A still-open "invite sent" dialog from an earlier invite is closed first, so
                    // only one is shown.
                    if (m_myRoomInviteSentDlg != null)
                    {
                        deviceHelper.CloseDialogBox(m_myRoomInviteSentDlg);
                        m_myRoomInviteSentDlg = null;
                    }
                    // The invitee's id is held only while the dialog is open; the dialog's
                    // callback and OnDeclineDragIntoRoom reset it to 0.
                    m_inviteeUserId = m_inviteeRolesOptions.InviteeUserId;
                    string msgInviteSent = String.Format(AppResources.Label_MyRoomInviteSentToUser, inviteeName, statusText);
                    // The callback gets the pressed button: 1 means the "also send email" button,
                    // and any other value just dismisses. In both cases it clears the dialog
                    // field, the invitee id and the stored options, then returns true.
                    m_myRoomInviteSentDlg = deviceHelper.DisplayDialogBox("", msgInviteSent, false, AppResources.Label_AlsoSendEmailInvite, AppResources.Button_OK, ((int btnRes) =>
                    {
                        Logger.DLog("Room.SendRoomInvite: also send email? btnRes = {0}", btnRes);
                        if (btnRes == 1)
                        {
                            // The email address is read from m_inviteeRolesOptions when the button
                            // is pressed, not when the dialog opened.
                            SendEmailInvite(m_inviteeRolesOptions.InviteeEmail, statusText, inviteeName, roomKey);
                        }
                        m_myRoomInviteSentDlg = null;
                        m_inviteeUserId = 0;
                        m_inviteeRolesOptions = null;
                        return true;
                    }));
                }
            }
            else
            {
                //send email invite
                SendEmailInvite(m_inviteeRolesOptions.InviteeEmail, statusText, inviteeName, roomKey);
                // On the email path the invite ends at once, so the stored options are cleared
                // right away.
                m_inviteeRolesOptions = null;
            }
        }

        private async void SendEmailInvite(string inviteeEmail, string inviteeStatus, string inviteeName, string roomKey)
        {
            // async void, so callers do not wait for it. The email request goes out before the
            // confirmation alert, with user id 0 and empty phone and role.
            Logger.DLog("Room.SendEmailInvite: email[{0}], status[{1}], name[{2}], key[{3}] ", inviteeEmail, inviteeStatus, inviteeName, roomKey);
            roomClient.SendEmailInvite(0, inviteeEmail, "", "", roomKey);

            //Show message that email was sent.
            if (!String.IsNullOrEmpty(inviteeStatus))
            {
                // When a status label is known, the message includes it; otherwise the plain
                // "email sent" message is shown.
                string msgEmailInviteSentWithStatus = String.Format(AppResources.Label_MyRoomSentEmailInviteWithStatus, inviteeName, inviteeStatus);
                await DisplayAlert("", msgEmailInviteSentWithStatus, AppResources.Button_OK);
            }
            else
            {
                string msgEmailInviteSent = String.Format(AppResources.Label_MyRoomSentEmailInvite, inviteeName);
                await DisplayAlert("", msgEmailInviteSent, AppResources.Button_OK);
            }
        }

        public async void OnDeclineDragIntoRoom(ulong inviteeUserId, string inviteeName)
        {
            // Runs when an invitee declines: closes any pending invite-sent dialog, tells the
            // user, then resets the call state.
            Logger.DLog("RoomPage.OnDeclineDragIntoRoom: inviteeUserId[{0}]", inviteeUserId);

            if (m_myRoomInviteSentDlg != null)
            {
                IDevice deviceHelper = BaseDevice.CreateNewInstance();
                if (m_myRoomInviteSentDlg != null)
                {
                    // Closing the dialog here and clearing the invitee id keeps the later decline
                    // message from sitting under a stale "invite sent" dialog.
                    deviceHelper.CloseDialogBox(m_myRoomInviteSentDlg);
                    m_myRoomInviteSentDlg = null;
                    m_inviteeUserId = 0;
                }
            }

            //Show message that user has declined to join.
            string msgUserIsBusy = String.Format(AppResources.Label_UserDeclinedEnterToRoom, inviteeName);
            await DisplayAlert("", msgUserIsBusy, AppResources.Button_OK);

            // These steps run only after the user dismisses the awaited alert: the call button is
            // enabled again and the VoIP wait id is reset.
            m_toolbar.SetCallButtonEnabled(true);
            m_voipWaitUserId = 0;
        }
        #endregion

        #region IdentifiedItemMenu
        public void OnDisplayMenuForIdentifiedItem(string menuTitle, List<IdentifiedItemMenuItem> menuItems)
        {
            Logger.DLog("RoomPage.OnDisplayMenuForIdentifiedItem");
            // Only one menu exists at a time. A call while a menu is shown is ignored, along with
            // its new title and items.
            if (m_identifiedItemMenu == null)
            {
                m_identifiedItemMenu = new IdentifiedItemMenu(menuTitle, menuItems);
                m_identifiedItemMenu.OnClosed += IdentifiedItemMenu_OnClose;
                m_identifiedItemMenu.OnDisplayContentItem += IdentifiedItemMenu_OnDisplayContentItem;
                m_identifiedItemMenu.OnMoveToRoom += IdentifiedItemMenu_OnMoveToRoom;
                m_identifiedItemMenu.OnSendClickEventToServer += IdentifiedItemMenu_OnSendClickEvent;
                m_identifiedItemMenu.OnGoToSupportRoom += IdentifiedItemMenu_OnGoToSupportRoom;

                //Add IdentifiedItemMenu as a child of the current page.
                RelativeLayout currentContent = Content as RelativeLayout;
                // Added as a full-page overlay, the same way as the invite dialog.
                currentContent.Children.Add(m_identifiedItemMenu,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }
        }

        public void IdentifiedItemMenu_OnClose(object sender, EventArgs e)
        {
            Logger.DLog("RoomPage.IdentifiedItemMenu_OnClose");
            if (m_identifiedItemMenu != null)
            {
                // Detaches all five handlers attached in OnDisplayMenuForIdentifiedItem before
                // removing the menu, so the next call starts with a fresh instance.
                m_identifiedItemMenu.OnClosed -= IdentifiedItemMenu_OnClose;
                m_identifiedItemMenu.OnDisplayContentItem -= IdentifiedItemMenu_OnDisplayContentItem;
                m_identifiedItemMenu.OnMoveToRoom -= IdentifiedItemMenu_OnMoveToRoom;
                m_identifiedItemMenu.OnSendClickEventToServer -= IdentifiedItemMenu_OnSendClickEvent;
                m_identifiedItemMenu.OnGoToSupportRoom -= IdentifiedItemMenu_OnGoToSupportRoom;
                RelativeLayout currentContent = Content as RelativeLayout;
                currentContent.Children.Remove(m_identifiedItemMenu);
                m_identifiedItemMenu = null;
            }
        }

        private void IdentifiedItemMenu_OnDisplayContentItem(object sender, IdentifiedItemMenu.DisplayContentItemEventArgs e)
        {
            Logger.DLog("RoomPage.IdentifiedItemMenu_OnDisplayContentItem: itemId = {0}", e.ItemId);
            // The item id is remembered and the flag is set, so the menu can be shown again when
            // the opened content closes. The menu is hidden, not removed, so its state is kept.
            m_openedFromIdentifiedItemMenuCID = e.ItemId;
            roomClient.SetCurrentContentItem(e.ItemId, 0, true);
            m_showIdentifiedItemMenuOnContentClose = true;
            ShowIdentifiedItemMenu(false);
        }

        private void IdentifiedItemMenu_OnMoveToRoom(object sender, IdentifiedItemMenu.MoveToRoomEventArgs e)
        {
            Logger.DLog("RoomPage.IdentifiedItemMenu_OnMoveToRoom: roomId = {0}", e.RoomId);
        }

        private void IdentifiedItemMenu_OnSendClickEvent(object sender, IdentifiedItemMenu.SendClickEventArgs e)
        {
            Logger.DLog("RoomPage.IdentifiedItemMenu_OnSendClickEvent: menuId = {0}, menu type = {1}, menu parameters = {2} ", e.MenuId, e.MenuType, e.Parameters);
        }

        /// <summary>
        /// Passes the event arguments to the App unchanged.
        /// </summary>
        private void IdentifiedItemMenu_OnGoToSupportRoom(object sender, IdentifiedItemMenu.GoToSupportRoomEventArgs e)
        {
            ((App)Xamarin.Forms.Application.Current).GoToSupportRoom(e);
        }

        private void ShowIdentifiedItemMenu(bool isShow)
        {
            if (m_identifiedItemMenu != null)
            {
                // Hiding only toggles visibility. Showing also raises the menu above any views
                // added to the page after it.
                m_identifiedItemMenu.IsVisible = isShow;
                if (isShow)
                {
                    (Content as Layout<View>).RaiseChild(m_identifiedItemMenu);
                }
            }
        }

        private void GetIdentifiableKeywords()
        {
            // Keywords are requested only when both Util.IsVRGanalytics and speech recognition are
            // available. The reply is later read from roomClient.identifiableKeywords.
            if (Util.IsVRGanalytics && App.IsSpeechRecognitionAvailable())
            {
                roomClient.SendGetIdentifiableKeyWords();
            }
        }

        private void OnSpeechRecognitionButtonClicked(object sender, EventArgs e)
        {
            Logger.DLog("RoomPage.OnSpeechRecognitionButtonClicked");
            StartSpeechRecognition();
        }

        public void StartSpeechRecognition()
        {
            Logger.DLog("RoomPage.StartSpeechRecognition");
            // The message is sent with the App instance as sender, so subscribers must listen for
            // "StartSpeechRecognition" with App as the sender type. The prompt text is the
            // payload.
            MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "StartSpeechRecognition", AppResources.Label_SayWhatProblemIs);
        }

        public async void OnSpeechRecognitionResultsAsync(string results)
        {
            Logger.DLog("RoomPage.OnSpeechRecognitionResults: {0}", results);
            // Nothing is sent when no keywords were loaded. Matching uses case-sensitive substring
            // tests on the recognized text.
            if (roomClient.identifiableKeywords != null && roomClient.identifiableKeywords.Count > 0)
            {
                List<string> identifiedItemIds = new List<string>();
                foreach (RoomClient.IdentifiableItem item in roomClient.identifiableKeywords)
                {
                    // An item's id or full name is tested first; its keyword phrases are searched
                    // only when neither matched. For example, "my printer jams" matches an item
                    // that has the phrase "printer".
                    bool bFound = results.Contains(item.ItemId) || results.Contains(item.ItemFullName);

                    //If not found, then look through the item's keyword phrases.
                    if (!bFound)
                    {
                        foreach (String phrase in item.KeywordPhrases)
                        {
                            bFound = results.Contains(phrase);
                            if (bFound)
                            {
                                break;
                            }
                        }
                    }

                    // Each item id is added at most once, so the count below counts distinct
                    // items.
                    if (bFound && !identifiedItemIds.Contains(item.ItemId))
                    {
                        Logger.DLog("RoomPage.OnSpeechRecognitionResults: add itemId[{0}]", item.ItemId);
                        identifiedItemIds.Add(item.ItemId);
                    }
                }

                Logger.DLog("RoomPage.OnSpeechRecognitionResults: found count[{0}]", identifiedItemIds.Count);
                // No match sends "Issue Not Recognized" with 0 as the last argument, and one match
                // sends that item with 100. Several matches let the user pick one.
                if (identifiedItemIds.Count == 0)
                {
                    //identified item not recognized - DEMO ONLY
                    Logger.DLog("Send Item Identified: 'Issue Not Recognized' ");
                    roomClient.SendItemIdentified(RoomClient.IdentifierHPESpeech, RoomClient.IdentificationSourceType.IST_VOICE, "Issue Not Recognized", 0);
                }
                else if (identifiedItemIds.Count == 1)
                {
                    //identified only one item
                    Logger.DLog("Send Item Identified: {0} ", identifiedItemIds[0]);
                    roomClient.SendItemIdentified(RoomClient.IdentifierHPESpeech, RoomClient.IdentificationSourceType.IST_VOICE, identifiedItemIds[0], 100);
                }
                else
                {
                    //show action sheet
                    string picked_item = await DisplayActionSheet(AppResources.Label_WhichItemHasProblem, AppResources.Button_Cancel, null, identifiedItemIds.ToArray());
                    Logger.DLog("User selected: {0} ", picked_item);
                    if (picked_item != AppResources.Button_Cancel)
                    {
                        Logger.DLog("Send Item Identified: {0} ", picked_item);
                        roomClient.SendItemIdentified(RoomClient.IdentifierHPESpeech, RoomClient.IdentificationSourceType.IST_VOICE, picked_item, 100);
                    }
                }
            }
        }

        #endregion //IdentifiedItemMenu

        #region Video Analysis
        public void OnVideoAnalysisData(ulong aUserId, ushort aStreamId, List<Annotation> aList)
        {
            // Data is dropped when there is no room client, or when no resolve-issue flow is in
            // progress.
            if (roomClient == null)
            {
                return;
            }

            Logger.DLog("RoomPage.OnVideoAnalysisData(): user id = {0}, stream id = {1}, cnt = {2}, m_resolveIssueInProgress? {3} ", aUserId, aStreamId, aList.Count, roomClient.m_resolveIssueInProgress);
            if (roomClient.m_resolveIssueInProgress)
            {
                VideoWhiteboard vWB = GetVideoWhiteboard(aStreamId, aUserId);

                //If not found, check if this is the MyRoom user (aStreamId is undefined for people)
                //We want people's stream ids to be undefined, so that we only add peopleAnatomy once per person,
                //Not once per stream (in the case of a person with multiple streams).
                if (vWB == null && aUserId == roomClient.userRecord.userId)
                {
                    // When no whiteboard matches the stream, the local user's own video whiteboard
                    // is used, which handles people's analysis data whose stream id is undefined.
                    vWB = GetMyVideoWhiteboard();
                }
                if (vWB != null)
                {
                    Whiteboard.Whiteboard wb = vWB.whiteboard;
                    // Each message replaces the annotations fully: the flag is set from the count,
                    // old annotations are cleared, and the new ones are added. An empty list
                    // clears them and sets the flag to false.
                    wb.HasVideoAnalysisAnnotations = aList.Count > 0;
                    wb.ClearVideoAnalysisAnnotations();
                    foreach (Annotation an in aList)
                    {
                        wb.AddVideoAnnotation(an);
                    }
                }
            }
        }

        private void OnVideoAnalysisItemTapped(Annotation value)
        {
            Logger.DLog("RoomPage.OnVideoAnalysisItemTapped() - item id = {0}, txt = {1}", value.m_subitemId, value.txt);
            // A tapped annotation's text is sent as a video-identified item with value 100.
            roomClient.SendItemIdentified(RoomClient.IdentifierHPEVideoAnlaytics, RoomClient.IdentificationSourceType.IST_VIDEO, value.txt, 100);
        }
        #endregion //Video Analysis

        #region MyRoom KeyboardFocusState Methods

        public bool OnKeyPressedEvent(KeyCode keyCode)
        {
            // The focused view gets the key first. If it does not consume it, focus moves between
            // the toolbar and the video toolbar. The method always returns true, so every key
            // counts as handled by the page.
            Logger.DLog("OnKeyPressedEvent: keyCode = {0} ", keyCode);

            if(m_viewWithKeyboardFocus == null)
            {
                // With no focused view yet, the main toolbar is used.
                m_viewWithKeyboardFocus = m_toolbar;    //this is the default.
            }

            if (!m_viewWithKeyboardFocus.OnKeyPressedEvent(keyCode))
            {
                if(m_viewWithKeyboardFocus == m_toolbar)
                {
                    // Focus moves to the video toolbar only while it is visible; otherwise it
                    // stays on the toolbar.
                    if (m_videoToolbar.IsVisible)
                    {
                        m_viewWithKeyboardFocus = m_videoToolbar;
                        m_viewWithKeyboardFocus.SetFocus();
                    }
                }
                else if (m_viewWithKeyboardFocus == m_videoToolbar)
                {
                    m_viewWithKeyboardFocus = m_toolbar;
                    // Coming back from the video toolbar, SetFocus gets true only for RIGHT or UP.
                    // Unconsumed keys in any other focused view, such as the popup menu, do not
                    // move focus.
                    m_toolbar.SetFocus((keyCode == KeyCode.RIGHT || keyCode == KeyCode.UP));
                }
            }
            return true;
        }

        public void SetFocus()
        {
            // Focus is reset to the toolbar only when App.IsShowFocusState is set; otherwise this
            // is a no-op.
            if(!App.IsShowFocusState)
            {
                return;
            }

            m_viewWithKeyboardFocus = m_toolbar;    //this is the default.
            m_toolbar.SetFocus();
        }
        #endregion

        private void OnPopupMenuPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only visibility changes of the popup menu matter. When shown, it takes keyboard
            // focus; when hidden, focus goes back to the toolbar.
            if (sender == m_popupMenu && e.PropertyName == Page.IsVisibleProperty.PropertyName)
            {
                if (m_popupMenu.IsVisible)
                {
                    m_viewWithKeyboardFocus = m_popupMenu;
                }
                else
                {
                    m_viewWithKeyboardFocus = m_toolbar;
                    m_toolbar.SetFocus();
                }
            }
        }

        public void OnRequestP2P()
        {
            //Check if we are in a room that more than 2 users. If yes, then skip requesting P2P.
            //This is needed in case OnRequestP2P is triggered to handle scenarios like in non-lobby room,
            //SAL submit to expert (standard laptop vs current iPhone).
            if(roomClient.users.Count != 2)
            {
                return;
            }

            // Nothing is requested until config settings are loaded.
            if (m_configSettings == null)
            {
                return;
            }

            //Check if we have remote IP, then use that setting to figure out if we should request P2P.
            if (!String.IsNullOrEmpty(roomClient.m_myRemoteIpAddress))
            {
                roomClient.TurnOnP2Pmode();
            }
        }
        
        public void OnRoomConnectionError(string aErrorMsg)
        {
            Logger.DLog("RoomPage.OnRoomConnectionError: {0} ", aErrorMsg);
            // The room client may call this from another thread, so the UI work is sent to the
            // main thread. A blank message is replaced with the generic "unable to connect" text
            // before leaving the room.
            Device.BeginInvokeOnMainThread(() =>
            {
                //Show the error msg in dialog box before exiting the room.
                if (String.IsNullOrWhiteSpace(aErrorMsg))
                {
                    aErrorMsg = AppResources.Label_UnableToConnectToRoom;
                }
                IsBusy = false;
                ExitRoomEx(Util.RoomExitCode.RE_NONE, "", aErrorMsg);
            });
        }


        private void SnapshotTimerStartStop(bool isStart)
        {
            if (isStart)
            {
                if (m_snapshotTimer == null)
                {
                    // Built lazily as a one-shot timer (AutoReset false), with the interval
                    // converted from seconds to milliseconds, so it fires at most once per start.
                    m_snapshotTimer = new Timer(M_SNAPSHOT_TIMER_INTERVAL_SECONDS * 1000)
                    {
                        AutoReset = false,
                    };
                    m_snapshotTimer.Elapsed += OnSnapshotTimeout;
                }
                Logger.DLog("START snapshot timer - interval = {0} seconds ", M_SNAPSHOT_TIMER_INTERVAL_SECONDS);
                m_snapshotTimer.Start();
            }
            else
            {
                if (m_snapshotTimer != null)
                {
                    Logger.DLog("STOP snapshot timer");
                    // Stopping also disposes the timer and nulls the field, so the next start
                    // creates a new one.
                    m_snapshotTimer.Stop();
                    m_snapshotTimer.Dispose();
                    m_snapshotTimer = null;
                }
            }
        }
        private void OnSnapshotTimeout(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so clearing the busy state, the upload
            // job and the alert are all sent to the main thread.
            Logger.Log(LogSeverity.LOG_ERROR, LogCategory.APP, "RoomPage.OnSnapshotTimeout - unknown cause ");
            Device.BeginInvokeOnMainThread(() =>
            {
                //Remove the activity indicator while processing the error
                IsBusy = false;

                //Clear the snapshot upload job, if in-progress.
                SnapshotUpload.Instance.Clear();

                DisplayAlert("", AppResources.Label_SnapshotError, AppResources.Button_OK);
            });
        }

        private void OnSnapViewFailed(object sender, EventArgs e)
        {
            Logger.Log(LogSeverity.LOG_ERROR, LogCategory.APP, "RoomPage.OnSnapViewFailed");
            // The timer is stopped first, so a timeout does not raise a second snapshot error
            // after this one.
            SnapshotTimerStartStop(false);

            //Remove the activity indicator while processing the error
            IsBusy = false;

            //Clear the snapshot upload job, if in-progress.
            SnapshotUpload.Instance.Clear();

            DisplayAlert("", AppResources.Label_SnapshotError, AppResources.Button_OK);
        }
        
        private void OnScanQrCode()
        {
            // The camera is turned off through the same handler as the video button before
            // scanning. The camera state passed to the scanner is read after that toggle.
            if (RoomState.IsCameraOn)
            {
                Logger.DLog("turning off video camera since we are going to scan a QR code");
                OnVideoButtonClicked();
            }

            ((App)Xamarin.Forms.Application.Current).ScanBarQrCode(RoomState.IsCameraOn);
        }

        private void OnShareScreen(bool isStart)
        {
            Logger.DLog("RoomPage - start sharing screen? {0} ", isStart);
            // Sent with the room client as sender, so subscribers to "ShareScreen" must use that
            // type. Stopping the share shows the QR button again; starting it does not hide the
            // button here.
            MessagingCenter.Send(roomClient, "ShareScreen", isStart);
            //Make QR button visible if not sharing
            if(!isStart)
            {
                ShowQRButton(true);
            }
        }
    }
}
