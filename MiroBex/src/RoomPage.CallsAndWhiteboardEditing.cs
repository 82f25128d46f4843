/*
 * Part of the room page that handles audio-call handshakes, whiteboard annotation editing, and the
 * buttons that act on the fullscreen content view. Call invitations open a yes/no dialog whose
 * answer goes back through roomClient, and the shared fields m_voipHandshakeDlg,
 * m_pendingAudioUserId and m_voipWaitUserId tie request, response and cancel together. Editing
 * starts from the edit button, binds m_whiteboardBeingEdited to the whiteboard inside
 * m_fullscreenView, and toolbox events then change mode and color or delete annotations locally
 * before sending the same deletes to the room. Closing content, video playback, voice-help
 * commands, thumbnail sizing and content-error alerts are also handled here, mostly by checking
 * which view is fullscreen and whether the user has the room permission.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using Xamarin.Forms;
using System.Net.Http;
using Xamarin.Essentials;

using Base;
using Base.Content;
using static Base.Util;

using MyRoomUtil;
using Vclient;
using Whiteboard;
using MiroBex.Resx;


namespace MiroBex
{
    public partial class RoomPage : ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable 
    {
        /// <summary>
        /// Does no work of its own: every argument is passed unchanged to the running App instance,
        /// which handles the support request.
        /// </summary>
        public void OnSupportAgentClientRequest(string aLogonToken, ulong aRoomId, string agentInstanceId, string agentName, 
	        ushort requestType, string aQuestionTitle, string aQuestionMsg)
        {
            ((App)Application.Current).HandleSupportAgentClientRequest(aLogonToken, aRoomId, agentInstanceId, agentName, 
		         requestType, aQuestionTitle, aQuestionMsg);
        }

        /// <summary>
        /// Entry point for an incoming audio-call invitation. It shows the accept dialog only when
        /// a dialog is not already open, roomClient exists, and the caller can be found with a
        /// non-empty display name.
        /// </summary>
        public void OnVoipAudioRequest(ulong aFromUserId)
        {
            // A second invitation while the dialog is open is dropped, as HandleAudioCallRequest
            // does, so the pending caller and the cancel flag stay those of the open dialog.
            if (m_voipHandshakeDlg != null)
                return;
            // Clears any cancel state from an earlier invitation so this invitation's answer is
            // sent through roomClient.
            m_audioConfRequestCancelled = false;
            if (roomClient == null)
                return;

            // An unknown user id, or a user with an empty display name, is dropped without any
            // prompt, and m_pendingAudioUserId keeps its earlier value.
            UserRecord invitor = roomClient.FindUser(aFromUserId);
            if (invitor != null && invitor.displayName.Length>0)
            {
                // Stored before the dialog opens because the dialog callback reads it later to
                // address the response and then resets it to 0.
                m_pendingAudioUserId = aFromUserId;
                HandleAudioCallRequest(invitor.displayName);
            }
        }

        /// <summary>
        /// Called when the other party answers a call this user placed. Accepting turns the toolbar
        /// into an active-call toolbar; declining tells the user and lets them call again.
        /// </summary>
        public async void OnVoipAudioResponse(ulong aFromUserId, bool aAcceptedCall)
        {
            Logger.DLog("RoomPage.OnVoipAudioResponse: userId[{0}], accepted? {1}",aFromUserId,aAcceptedCall);

            // Accepted: the call button is swapped for mic and speaker controls, and both are
            // switched on if they are off, so audio flows right away.
            if (aAcceptedCall){
                m_toolbar.HideCallButton();
                m_toolbar.ShowMicButton();
                m_toolbar.ShowSpeakerButton();
                if (!RoomState.IsSpeakerOn)
                    turnSpeakerOnOff(true);  
                if (!RoomState.IsMicOn)
                    turnMicOnOff(true);
                // Zero means this side is no longer waiting on an answer; the decline branch and
                // OnVoipAudioCancel reset it the same way.
                m_voipWaitUserId = 0;
                if (m_voipHandshakeDlg != null){
                    BaseDevice.CreateNewInstance().CloseDialogBox(m_voipHandshakeDlg);
                    m_voipHandshakeDlg = null;
                }
                ShowInfoMsg(AppResources.Msg_CallConnected,true);
            }
            else{
                // Declined: any open handshake dialog is closed first so it does not stay on
                // screen behind the alert.
                if (m_voipHandshakeDlg != null){
                    BaseDevice.CreateNewInstance().CloseDialogBox(m_voipHandshakeDlg);
                    m_voipHandshakeDlg = null;
                }
                // The alert names the caller when the id can be resolved and falls back to a
                // generic message otherwise.
                UserRecord invitor = roomClient.FindUser(aFromUserId);
                if (invitor != null)
                    await DisplayAlert("", String.Format(AppResources.Msg_CallDeclined,invitor.displayName), AppResources.Button_OK);
                else
                    await DisplayAlert("", AppResources.Msg_CallDeclinedNoUser, AppResources.Button_OK);
                // Runs only after the user dismisses the alert, because the alert is awaited.
                m_toolbar.SetCallButtonEnabled(true);
                m_voipWaitUserId = 0;
            }
        }

        /// <summary>
        /// Opens the yes/no invitation dialog and holds its handle in m_voipHandshakeDlg, so a
        /// second call while one is open does nothing.
        /// </summary>
        private void HandleAudioCallRequest(string aInvitorName)
        {
            if (roomClient == null)
                return;
            if (m_voipHandshakeDlg != null)
                return;

            string msg = String.Format(AppResources.Label_AudioCall, aInvitorName);
	        IDevice device = BaseDevice.CreateNewInstance();
	        // The callback runs when the user answers. Any result other than the YES button counts
	        // as a decline.
	        m_voipHandshakeDlg = device.DisplayDialogBox(DialogBoxType.SELNO,"", msg, false,(int btnRes) => {
                bool accepted = false;
                if (btnRes == (int)DialogBoxBtn.CLICKED_YES)
                    accepted = true;
                else if (btnRes == (int)DialogBoxBtn.CLICKED_NO)
                    accepted = false;
                // The response goes to the caller only when the invitation has not been marked
                // cancelled; otherwise the answer is only logged.
                if (!m_audioConfRequestCancelled) {
                    roomClient.SendVoipConfResponse(m_pendingAudioUserId, accepted);
                    // Accepting puts the toolbar in the same call state that OnVoipAudioResponse
                    // sets for an accepted outgoing call.
                    if (accepted) {
                        m_toolbar.HideCallButton();
                        m_toolbar.ShowMicButton();
                        m_toolbar.ShowSpeakerButton();
                        if (!RoomState.IsSpeakerOn)
                            turnSpeakerOnOff(true);  
                        if (!RoomState.IsMicOn)
                            turnMicOnOff(true);
                        Logger.Log(LogSeverity.INFO, LogCategory.APPLICATION, "Audio call accepted");
                    }
                    else
                        Logger.Log(LogSeverity.INFO, LogCategory.APPLICATION, "Audio call declined");
                }
                else
                    Logger.Log(LogSeverity.INFO, LogCategory.APPLICATION, "Audio call declined");

                // All handshake state is reset after every answer, so the next invitation starts
                // with no dialog, no pending caller and no cancel flag.
                m_audioConfRequestCancelled = false;
                m_pendingAudioUserId = 0;
                m_voipHandshakeDlg = null;
                return true;
            });
        }

        /// <summary>
        /// Called when the caller withdraws an invitation. It closes the open dialog if there is
        /// one, and always re-enables the call button and clears the wait id.
        /// </summary>
        public async void OnVoipAudioCancel(ulong aFromUserId)
        {
            Logger.DLog("RoomPage.OnVoipAudioCancel: userId[{0}]", aFromUserId);
            if (m_voipHandshakeDlg != null){
                BaseDevice.CreateNewInstance().CloseDialogBox(m_voipHandshakeDlg);
                m_voipHandshakeDlg = null;
            }
            // The "call cancelled" alert is shown only when the cancel comes from the user whose
            // invitation was pending, and only when that user can still be found.
            if (aFromUserId == m_pendingAudioUserId){
                UserRecord invitor = roomClient.FindUser(aFromUserId);
                if (invitor != null)
                    await DisplayAlert("", String.Format(AppResources.Label_CallCancelled, invitor.displayName), AppResources.Button_OK);
            }
            m_toolbar.SetCallButtonEnabled(true);
            m_voipWaitUserId = 0;
        }

        
        /// <summary>
        /// Sets which overlay buttons are visible for the current fullscreen view. Video-file
        /// controls take priority over the edit button, then the m_isShowEditButtonEnabled gate,
        /// then view type and annotation permissions decide.
        /// </summary>
        private void ShowEditWhiteboardButton()
        {
            m_closeVideoButton.IsVisible = false;
            m_restartVideoButton.IsVisible = false;
            m_startVideoButton.IsVisible = false;
            // Previous, next and close whiteboard buttons need the plain whiteboard to be
            // fullscreen and the user to hold CONTENTS_CLOSE.
            m_previousWhiteboardButton.IsVisible = (m_fullscreenView == whiteboard) && haveRoomPermission(RoomPermissions.CONTENTS_CLOSE);
            m_nextWhiteboardButton.IsVisible = (m_fullscreenView == whiteboard) && haveRoomPermission(RoomPermissions.CONTENTS_CLOSE);
            m_closeWhiteboardButton.IsVisible = (m_fullscreenView == whiteboard) && haveRoomPermission(RoomPermissions.CONTENTS_CLOSE);

            // A local video file under a VideoWhiteboard gets play, restart and close controls
            // instead of the edit button, and nothing more is checked.
            if (m_videoFileView != null && m_videoFileView.IsVisible){
                if (m_fullscreenView is VideoWhiteboard && ((m_fullscreenView as VideoWhiteboard).BottomView() is VideoFileView)){
                    m_editWhiteboardButton.IsVisible = false;
                    m_closeVideoButton.IsVisible = true;
                    m_restartVideoButton.IsVisible = true;
                    m_startVideoButton.IsVisible = true;
                    return;
                }
            }
            if (!m_isShowEditButtonEnabled){
                m_editWhiteboardButton.IsVisible=false;
                return;
            }

            bool showEditButton = false;
            if (m_fullscreenView != null){
                // Plain whiteboards and video whiteboards can be annotated. A VideoWhiteboard over
                // a remote PRIMARY stream is excluded.
                if (m_fullscreenView == whiteboard || m_fullscreenView is VideoWhiteboard){
                    showEditButton = true;
                    VideoWhiteboard vw = m_fullscreenView as VideoWhiteboard;
                    if (vw != null){
                        if (vw.BottomView() is RemoteVideoView){
                            RemoteVideoView rvv = (RemoteVideoView)vw.BottomView();
                            if (rvv.streamType == StreamType.PRIMARY)
                                showEditButton = false;
                        }
                    }
                    if (showEditButton){
                        // Either annotation permission is enough to show the button. Both flags
                        // are also given to the toolbox so it can configure itself for what the
                        // user may edit.
                        bool canEditAnnotationsOnAll = haveRoomPermission(RoomPermissions.ANNOTATIONS_ON_ALL_WHITEBOARD);
                        bool canEditAnnotationsOnOwn = haveRoomPermission(RoomPermissions.ANNOTATIONS_ON_OWN_WHITEBOARD);
                        showEditButton = canEditAnnotationsOnAll || canEditAnnotationsOnOwn;
                        if (m_editToolbox != null)
                            m_editToolbox.Configure(canEditAnnotationsOnAll, canEditAnnotationsOnOwn);
                    }
                }
            }

            m_editWhiteboardButton.IsVisible = showEditButton;
            
            // Raising the button brings it in front of the fullscreen view, which could otherwise
            // cover it.
            if (showEditButton){
                RelativeLayout rl = (RelativeLayout)Content;
                rl.RaiseChild(m_editWhiteboardButton);
            }
        }
        
        private void OnEditWhiteboardButtonClicked(object sender, EventArgs e)
        {
            Logger.DLog("RoomPage.OnEditWhiteboardButtonClicked()");
            EditWhiteboardStart();
        }

        /// <summary>
        /// Enters annotation mode on the fullscreen content. The flag makes repeat calls do nothing
        /// until EditWhiteboardStop clears it.
        /// </summary>
        private void EditWhiteboardStart()
        {
            Logger.DLog("RoomPage.EditWhiteboardStart(): m_isEditingWhiteboard = {0}", m_isEditingWhiteboard);
            if (m_isEditingWhiteboard)
                return;

            if (m_editToolbox != null && m_fullscreenView != null){

                Whiteboard.Whiteboard wb = null;
                // Set before any layout work so a second click during setup finds editing already
                // started.
                m_isEditingWhiteboard = true;
                m_editWhiteboardButton.IsVisible = false;
                RelativeLayout rl = (RelativeLayout)Content;
              
                m_recordingLabel.IsVisible = false;
                // Raise order sets the stacking: content, then toolbox above it, then info
                // messages on top so they stay readable while editing.
                rl.RaiseChild(m_fullscreenView);
                rl.RaiseChild(m_editToolbox);
                rl.RaiseChild(m_infoMsgLayout);

                m_editToolbox.Show();

                // The editable surface is either the fullscreen whiteboard itself or the
                // whiteboard embedded in a VideoWhiteboard. With neither, the toolbox is shown but
                // no surface gets a mode.
                wb = m_fullscreenView as Whiteboard.Whiteboard;
                if (wb == null){
                    VideoWhiteboard vw = m_fullscreenView as VideoWhiteboard;
                    if (vw != null){
                        wb = vw.whiteboard;
                    }
                }
                if (wb != null){
                    m_whiteboardBeingEdited = wb;
                    // The whiteboard takes the toolbox's current tool and color, so editing
                    // resumes with whatever was last selected.
                    Whiteboard.Whiteboard.EditMode mode = EditModeFromTool(m_editToolbox.CurrentTool());
                    m_whiteboardBeingEdited.SetEditColor(m_editToolbox.CurrentColor());
                    m_whiteboardBeingEdited.SetEditMode(mode);

                    // Black background while editing; EditWhiteboardStop puts it back to
                    // Transparent.
                    m_fullscreenView.BackgroundColor = Color.Black;
                }
            }
        }
        
        /// <summary>
        /// Leaves annotation mode and undoes EditWhiteboardStart: the edit mode goes to NONE, the
        /// toolbox is hidden, the content drops in the stacking order, and the edit button is shown
        /// again.
        /// </summary>
        private void EditWhiteboardStop()
        {
            Logger.DLog("RoomPage.EditWhiteboardStop(): m_isEditingWhiteboard = {0}", m_isEditingWhiteboard);
            if (!m_isEditingWhiteboard)
                return;

            m_isEditingWhiteboard = false;
            
            if (m_whiteboardBeingEdited != null){
                // Setting NONE stops the whiteboard from taking edit input before the reference is
                // released.
                m_whiteboardBeingEdited.SetEditMode(Whiteboard.Whiteboard.EditMode.NONE);
                m_fullscreenView.BackgroundColor = Color.Transparent;
                m_whiteboardBeingEdited = null;
            }

            if (m_editToolbox != null){
                Logger.DLog("RoomPage.EditWhiteboardStop(): close toolbox");
                m_editToolbox.Hide();
                RelativeLayout rl = (RelativeLayout)Content;
                // The fullscreen view is sent back to the bottom so the page's other controls are
                // in front of it again.
                rl.LowerChild(m_fullscreenView);

                // The edit button's visibility is recomputed rather than just shown, since the
                // fullscreen view or the permissions may have changed during editing.
                ShowEditWhiteboardButton();
            }

            // The recording label hidden at edit start comes back only when it has text, meaning a
            // recording status is being shown.
            if (m_recordingLabel.Text.Length > 0){
                m_recordingLabel.IsVisible = true;
            }
        }

        /// <summary>
        /// Runs when the toolbox tool changes. The mode is read back from the toolbox rather than
        /// from the argument, and nothing happens when no whiteboard is being edited.
        /// </summary>
        private void OnEditToolboxToolChanged(EditToolbox.EditTool value)
        {
            Logger.DLog("RoomPage.OnEditToolboxToolChanged(): new Tool = {0}", value);
            if (m_whiteboardBeingEdited != null){
                Whiteboard.Whiteboard.EditMode mode = EditModeFromTool(m_editToolbox.CurrentTool());
                m_whiteboardBeingEdited.SetEditMode(mode);
            }
        }

        private void OnEditToolboxColorChanged(Color value)
        {
            Logger.DLog("RoomPage.OnEditToolboxColorChanged(): new color = {0}", value);
            if (m_whiteboardBeingEdited != null){
                m_whiteboardBeingEdited.SetEditColor(value);
            }
        }

        /// <summary>
        /// Deletes the one selected annotation locally and then sends the delete to the room. Which
        /// message is sent depends on the kind of fullscreen view.
        /// </summary>
        private void OnEditToolboxEraseSelected()
        {
            if (roomClient == null)
                return;
            Logger.DLog("RoomPage.OnEditToolboxEraseSelected()");
            if (m_whiteboardBeingEdited != null){
                Guid selected = m_whiteboardBeingEdited.GetSelectedSubitemId();
                Logger.DLog("RoomPage.OnEditToolboxEraseSelected(): delete annotation[{0}]",selected); 
                // Guid.Empty means nothing is selected, so nothing is deleted or sent.
                if (selected != Guid.Empty){
                    m_whiteboardBeingEdited.DeleteSubitem(selected);
                    // Plain whiteboard annotations are deleted by subitem id alone.
                    if (m_fullscreenView is Whiteboard.Whiteboard){
                        Logger.DLog("RoomPage.OnEditToolboxEraseSelected(): send delete annotation for whiteboard");
                        roomClient.Send_DeleteSubItem(selected);
                    }
                    else{
                        VideoWhiteboard vw = m_fullscreenView as VideoWhiteboard;
                        if (vw != null){
                            ulong uid;
                            ushort streamId;
                            // Video annotations are addressed by the user id and stream id of the
                            // video they sit on, read from the embedded whiteboard.
                            vw.whiteboard.GetVideoRoutingInfo(out uid, out streamId);
                            Logger.DLog("RoomPage.OnEditToolboxEraseSelected(): send delete annotation for video, uid = {0}, streamId = {1}", uid, streamId);
                            roomClient.Send_DeleteVideoAnnotation(selected, uid, streamId);  
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Clears annotations after the user confirms. Only ANNOTATIONS_ON_OWN_WHITEBOARD is
        /// checked here; without it a no-permission alert is shown.
        /// </summary>
        private async void OnEditToolboxEraseAll()
        {
            if (roomClient == null)
                return;
            if (m_isEditingWhiteboard && m_fullscreenView != null){
                if (! await DisplayAlert("", AppResources.Label_EraseAllAnnotations, AppResources.Button_OK, AppResources.Button_Cancel)){
                    Logger.DLog("RoomPage.OnEditToolboxEraseAll(): user canceled Erase All Annotations");
                    return;
                }
                if (haveRoomPermission(RoomPermissions.ANNOTATIONS_ON_OWN_WHITEBOARD)) {
                    Whiteboard.Whiteboard wb = m_fullscreenView as Whiteboard.Whiteboard;
                    if (wb != null){
                        Guid wbItemId = wb.GetItemId();
                        Logger.DLog("RoomPage.OnEditToolboxEraseAll(): delete all subitems for whiteboard, itemId = {0}",wbItemId);
                        // The whiteboard item's own dataID marks the subitem that holds the saved
                        // whiteboard data, which must survive the erase.
                        Guid saveDataId = roomClient.GetItem(wbItemId).dataID;
                        Logger.DLog("RoomPage.OnEditToolboxEraseAll(): saveDataId = {0}", saveDataId);
                        List<DBSubItem> dbsbitems = roomClient.GetSubItems(wbItemId);

                        List<Guid> keepList = new List<Guid>();
                        List<Guid> deleteList = new List<Guid>();
                        // Image subitems and the subitem whose dataID matches the item's are kept.
                        // Every other subitem is removed locally and added to the delete list; for
                        // example, one image plus three strokes gives a keep list of one and a
                        // delete list of three.
                        foreach (DBSubItem dbsb in dbsbitems){
                            if (dbsb.type == CONTENT_TYPE.IMAGE){
                                keepList.Add(dbsb.subitemID);
                                Logger.DLog("RoomPage.OnEditToolboxEraseAll(): keep image[{0}]", dbsb.subitemID);
                                continue;
                            }
                            else{
                                if (dbsb.dataID == saveDataId){
                                    keepList.Add(dbsb.subitemID);
                                    Logger.DLog("RoomPage.OnEditToolboxEraseAll(): keep saveDataId[{0}]", dbsb.subitemID);
                                    continue;
                                } 

                                Logger.DLog("RoomPage.OnEditToolboxEraseAll(): toss [{0}]", dbsb.subitemID);
                                deleteList.Add(dbsb.subitemID);
                                wb.DeleteSubitem(dbsb.subitemID);
                            }
                        }
                        
                        // One message carries both lists, so the room gets the full keep and
                        // delete split for the whiteboard item.
                        roomClient.Send_DeleteSubItems(wbItemId, deleteList, keepList);
                    }
                    else {
                        VideoWhiteboard vw = m_fullscreenView as VideoWhiteboard;
                        if (vw != null){
                            // A video whiteboard is cleared completely on this device, then a
                            // single delete-all is sent for its video routing ids.
                            vw.whiteboard.Clear();
                            ulong uid;
                            ushort streamId;
                            vw.whiteboard.GetVideoRoutingInfo(out uid, out streamId);
                            Logger.DLog("RoomPage.OnEditToolboxEraseAll(): delete all annotations for video, uid = {0}, streamId = {1}", uid, streamId);
                            roomClient.Send_DeleteAllVideoAnnotations(uid, streamId);
                        }
                    }
                }
                else{
                    await DisplayAlert("", AppResources.Label_NoPermission, AppResources.Button_OK);
                }
            }
        }

        /// <summary>
        /// Maps toolbox tools to whiteboard edit modes one to one. Any tool without a case here,
        /// such as a new toolbox tool, gives NONE, which disables editing.
        /// </summary>
        private Whiteboard.Whiteboard.EditMode EditModeFromTool(EditToolbox.EditTool tool)
        {
            Whiteboard.Whiteboard.EditMode mode = Whiteboard.Whiteboard.EditMode.NONE;
            switch (tool){
              case EditToolbox.EditTool.Select:
                mode = Whiteboard.Whiteboard.EditMode.SELECT;
                break;

              case EditToolbox.EditTool.Pencil:
                mode = Whiteboard.Whiteboard.EditMode.PENCIL;
                break;

              case EditToolbox.EditTool.Highlighter:
                mode = Whiteboard.Whiteboard.EditMode.HIGHLIGHTER;
                break;

              case EditToolbox.EditTool.Rectangle:
                mode = Whiteboard.Whiteboard.EditMode.RECTANGLE;
                 break;

              case EditToolbox.EditTool.Oval:
                mode = Whiteboard.Whiteboard.EditMode.OVAL;
                break;
            }
            return mode;
        }
                
        /// <summary>
        /// Closes whatever is fullscreen by sending its content id and type to OnCloseContentView,
        /// which checks the permission again.
        /// </summary>
        private void OnCloseContentClicked(object sender, EventArgs e)
        {
            if (haveRoomPermission(RoomPermissions.CONTENTS_CLOSE)) {
                if (m_fullscreenView == whiteboard) {
                    OnCloseContentView(whiteboard.m_dbitem.itemID, CONTENT_TYPE.WHITEBOARD);
                }
                else if (m_fullscreenView == m_notes) {
                    OnCloseContentView(m_notes.m_dbitem.itemID, CONTENT_TYPE.NOTES);
                }
                else if (m_fullscreenView == m_table) {
                    OnCloseContentView(m_table.m_dbitem.itemID, CONTENT_TYPE.TABLE);
                }
                else if (m_fullscreenView == taskView) {
                    OnCloseContentView(taskView.m_itemId, CONTENT_TYPE.TASK);
                }
                else if (m_fullscreenView == m_surveyView) {
                    OnCloseContentView(m_surveyView.m_CID, CONTENT_TYPE.SURVEY);
                }
                else if (m_fullscreenView == m_leftSurveyView) {
                    OnCloseContentView(m_leftSurveyView.m_CID, CONTENT_TYPE.SURVEY_LEFT);
                }
                else if (m_fullscreenView == m_timerView) {
                    OnCloseContentView(m_timerView.m_CID, CONTENT_TYPE.TIMER);
                }
                else if (m_fullscreenView == m_leftTimerView) {
                    OnCloseContentView(m_leftTimerView.m_CID, CONTENT_TYPE.TIMER_LEFT);
                }
                else if (m_fullscreenView == m_profileView) {
                    OnCloseContentView(m_profileView.m_CID, CONTENT_TYPE.PRESENCE);
                }
                else if (m_fullscreenView == m_unknownContent) {
                    OnCloseContentView(m_unknownContent.m_CID, m_unknownContent.m_contentType);
                }
                else{
                    // When no known view is fullscreen, the center content is closed first, and
                    // the left content only if the center is empty or a room item.
                    Guid ccID = roomClient.GetCenterContentID();
                    CONTENT_TYPE ccType = roomClient.m_centerContentType;

                    if (ccID != Guid.Empty && ccType != CONTENT_TYPE.ROOMITEM) {
                        OnCloseContentView(ccID, ccType);
                    }
                    else{
                        Guid lcID = roomClient.GetLeftContentID();
                        CONTENT_TYPE lcType = roomClient.m_leftContentType;
                        if (lcID != Guid.Empty && lcType != CONTENT_TYPE.ROOMITEM) {
                            OnCloseContentView(lcID, lcType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Steps the room to the previous content item. Previous and next act only while the plain
        /// whiteboard is fullscreen and the user may close contents.
        /// </summary>
        private void OnPreviousWhiteboardButtonClicked(object sender, EventArgs e)
        {
            Logger.DLog("RoomPage.OnPreviousWhiteboardButtonClicked()");
            if ((m_fullscreenView == whiteboard) && haveRoomPermission(RoomPermissions.CONTENTS_CLOSE)) {
                roomClient.SetPreviousContentItem();
            }
        }

        private void OnNextWhiteboardButtonClicked(object sender, EventArgs e)
        {
            Logger.DLog("RoomPage.OnWhiteboardButtonClicked()"); 
            if ((m_fullscreenView == whiteboard) && haveRoomPermission(RoomPermissions.CONTENTS_CLOSE)) {
                roomClient.SetNextContentItem();
            }
        }

        private void OnCloseWhiteboardButtonClicked(object sender, EventArgs e)
        {
            Logger.DLog("RoomPage.OnCloseWhiteboardButtonClicked()");
            if ((m_fullscreenView == whiteboard) && haveRoomPermission(RoomPermissions.CONTENTS_CLOSE)) {
                OnCloseContentView(whiteboard.m_dbitem.itemID, CONTENT_TYPE.WHITEBOARD);
            }
        }

        /// <summary>
        /// Toggles playback. The button shows the action the next tap will take: the forward icon
        /// while paused, the pause icon while playing.
        /// </summary>
        private void OnStartVideoButtonClicked(object sender, EventArgs e)
        {
            if (m_videoFileView == null)
                return;
            if (m_videoPlaying){
                m_videoPlaying = false;
                m_startVideoButton.ImageSource = "forwardBlack.png";
                m_videoFileView.PauseVideo(this, new EventArgs());
                return;
            }
            m_videoPlaying = true;
            m_startVideoButton.ImageSource = "pauseBlack.png";
            m_videoFileView.StartVideo(this, new EventArgs());
        }

        /// <summary>
        /// Restart always leaves the video playing, so the state and icon are set to playing
        /// whatever they were before.
        /// </summary>
        private void OnRestartVideoButtonClicked(object sender, EventArgs e)
        {
            if (m_videoFileView == null)
                return;
            m_videoFileView.RestartVideo(this, new EventArgs());
            m_videoPlaying = true;
            m_startVideoButton.ImageSource = "pauseBlack.png";
        }

        /// <summary>
        /// Sends the content close first, then tears down the local video.
        /// </summary>
        private void OnCloseVideoButtonClicked(object sender, EventArgs e)
        {
            OnCloseContentView(m_videoFileView.m_Cid, CONTENT_TYPE.VIDEO);
            CloseLocalVideo();
        }

        /// <summary>
        /// Rebuilds voice help on every appearance, since the list depends on permissions, camera
        /// state and open dialogs that may have changed while the page was hidden.
        /// </summary>
        protected override void OnAppearing()
        {            
            base.OnAppearing();
            updateHelpCommandList();

            // Extra toolbar buttons are added only on the device types detected by these App
            // checks.
            if (App.IsRunningOnHMT(App.s_userRecord) || App.IsRunningOnDigiLens(App.s_userRecord))
                m_toolbar?.AddInvButtons();

            // Focus returns to the last focused view only when the app is showing focus state.
            if (App.IsShowFocusState){
                if (m_viewWithKeyboardFocus != null){
                    m_viewWithKeyboardFocus.SetFocus();
                }
            }
        }

        /// <summary>
        /// Rebuilds the voice-help command list from scratch. Clear comes first so repeated calls
        /// do not add the same entries twice.
        /// </summary>
        private void updateHelpCommandList()
        {
            m_vcMgr.Clear();
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_NextView);
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_TakeSnapshot);
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_ToggleSnapshotSize);
            m_vcMgr.AddHelpCmd(AppResources.Voice_Exits);
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_CloseContent);
            m_vcMgr.AddHelpCmd(AppResources.Voice_Toggles);
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_ToggleSpeakerPhone);
            m_vcMgr.AddHelpCmd(AppResources.Voice_MoreMenu);
            m_vcMgr.AddHelpCmd(AppResources.Voice_CloseMenu);
            // Invite, recording and camera-window commands are listed only when the user holds the
            // matching room permission.
            if (haveRoomPermission(RoomPermissions.ROOM_INVITATION)) {
                m_vcMgr.AddHelpCmd(AppResources.Label_InviteToRoom);
            }
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_QuickKey);
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_About);
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_Settings);
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_UploadLogs);
            m_vcMgr.AddHelpCmd(AppResources.Label_ScanQrCode);
            if (haveRoomPermission(RoomPermissions.REC)){ 
                m_vcMgr.AddHelpCmd(AppResources.Voice_RecordingCommands);
            }
            if (haveRoomPermission(RoomPermissions.CAMERA)) {
                m_vcMgr.AddHelpCmd(VoiceCommands.VC_OpenMoreCamera);
                m_vcMgr.AddHelpCmd(VoiceCommands.VC_CloseMoreCamera);
            }
            // Camera commands appear only while the camera is on. The rotate command is added only
            // when the video toolbar returns a non-empty one.
            if (RoomState.IsCameraOn){
                m_vcMgr.AddHelpCmd(AppResources.Voice_CameraToggles);
                m_vcMgr.AddHelpCmd(AppResources.Voice_Zooms);
                m_vcMgr.AddHelpCmd(AppResources.Voice_ToggleFaceBlurring);
                string rotateCamCmd = m_videoToolbar.RotateCameraVoiceCmd();
                if (!string.IsNullOrEmpty(rotateCamCmd))
                    m_vcMgr.AddHelpCmd(rotateCamCmd);
            }
            m_vcMgr.AddHelpCmd(AppResources.Voice_Mic_Levels);
            // Email, next and close apply to the invite dialog, so they are listed only while that
            // dialog is visible.
            if ((m_inviteToRoomDlg != null) && (m_inviteToRoomDlg.IsVisible)) {
                m_vcMgr.AddHelpCmd(AppResources.Label_Email);                
                m_vcMgr.AddHelpCmd(AppResources.Button_Next);                
                m_vcMgr.AddHelpCmd(AppResources.Label_Close);

            }
            // Publishes the rebuilt list; the adds above take effect only after this call.
            m_vcMgr.UpdateShowHelp();
        }

        /// <summary>
        /// A double tap resets pinch-zoom and pan, but only on the fullscreen view or on the
        /// fullscreen whiteboard's drawing surface. Taps on other views are ignored.
        /// </summary>
        private void OnViewDoubleTapped(object sender, EventArgs e)
        {
            Logger.DLog("RoomPage.OnViewDoubleTapped(): sender type = {0}", sender.GetType());
            if (m_fullscreenView != null){
                View v = null;
                if (m_fullscreenView == (View)sender){
                    v = (View)sender;
                }
                else if (m_fullscreenView == whiteboard && sender == whiteboard.m_surface){
                    v = whiteboard.m_surface;
                }
                if (v != null){
                    Logger.DLog("RoomPage.OnViewDoubleTapped(): v type = {0}. reset zoom", v.GetType());
                    PinchPanHelper.Reset(v);
                }
            }
        }

        /// <summary>
        /// Sizes thumbnails to share the layout width, clamped between 100 and about a quarter of
        /// the height times 1.33, and keeps a 4:3 aspect. Example: width 1000, height 600 in
        /// landscape, 4 thumbnails, spacing 10 gives max 191, (1000-40)/4 = 240 clamped to 191,
        /// height 143, and 5 columns.
        /// </summary>
        void CalculateThumbnailGridProperties(int _numThumbnails, int _spaceSize, out int _width, out int _height, out int _numColumns)
        {
            _width = 0;
            _height = 0;
            _numColumns = 1;
            // Zero or negative counts give width 0, height 0 and one column.
            if (_numThumbnails < 1)
                return;

            RelativeLayout rl = (RelativeLayout)Content;
            double appWidth = rl.Width;
            double appHeight = rl.Height;

            int minContentWidth = 100;
            // The landscape check uses the page size, but the scaling uses the layout height: 24
            // percent in landscape, 22 percent in portrait.
            int maxContentWidth = (int)(((Width > Height) ? (appHeight * 0.24) : (appHeight * 0.22)) * 1.33);

            _width = (int)((appWidth - (_spaceSize * _numThumbnails)) / _numThumbnails);
            if (_width > maxContentWidth)
                _width = maxContentWidth;
            else if (_width < minContentWidth)
                _width = minContentWidth;

            _height = (int)(_width * (3.0 / 4.0));

            // Columns come from the full layout width divided by the clamped thumbnail width. The
            // spacing is not subtracted, so this count can differ from the thumbnail count.
            _numColumns = (int)((appWidth) / _width);
        }
        
        /// <summary>
        /// Closes one piece of content. Surveys, timers and presence items get their own stop
        /// message and then the content id is closed; all other types clear the current content
        /// item instead.
        /// </summary>
        public void OnCloseContentView(Guid a_cid, CONTENT_TYPE a_contentType)
        {
	        if (roomClient == null)
                return;

	        // if user does not have permission, return.
	        if(!haveRoomPermission(RoomPermissions.CONTENTS_CLOSE))
	            return;

	        switch(a_contentType){
	            // The left survey runs its local stop handling before OnCloseCID; the center
	            // survey case below runs OnCloseCID first.
	            case CONTENT_TYPE.SURVEY_LEFT:
	                roomClient.SendSurveyStop(a_cid,true);
                    onSurveyStop(a_cid,true);        
                    roomClient.OnCloseCID(a_cid);
	                break;
	            case CONTENT_TYPE.SURVEY:
	                roomClient.SendSurveyStop(a_cid,true);
                    roomClient.OnCloseCID(a_cid);
                    onSurveyStop(a_cid,true);        
                    break;
	            case CONTENT_TYPE.TIMER_LEFT:
                    roomClient.SendTimerStop(a_cid,true);
                    roomClient.OnCloseCID(a_cid);
                    break;
	            case CONTENT_TYPE.TIMER:
                    roomClient.SendTimerStop(a_cid,true);
                    roomClient.OnCloseCID(a_cid);
	                break;
                // The profile close is sent to the room and handled locally before its content id
                // is closed.
                case CONTENT_TYPE.PRESENCE:
                    roomClient.SendCloseProfile(a_cid);
                    OnCloseProfileItem(a_cid);
                    roomClient.OnCloseCID(a_cid);
                    break;
	            default:
                    // Guid.Empty as the current item clears the center content. The pending
                    // identified-item menu is shown once after that, and its flag is cleared.
                    roomClient.SetCurrentContentItem(Guid.Empty, (byte)0, true);
                    if (m_showIdentifiedItemMenuOnContentClose) {
                        m_showIdentifiedItemMenuOnContentClose = false;
                        ShowIdentifiedItemMenu(true);
                    }
                    break;
	        }
        }

        /// <summary>
        /// Search-tag results and change notices are used only by the hosted video view and are
        /// dropped when none is open.
        /// </summary>
        public void OnSearchTagsResult(Guid aItemId, Dictionary<string, string> aTags, List<string> aKeywords)
        {
            if (m_hostedVideo != null)
                m_hostedVideo.OnSearchTagsResult(aItemId, aTags, aKeywords);
        }

        public void OnModifySearchTagsNotify(Guid aItemId)
        {
            if (m_hostedVideo != null)
                m_hostedVideo.OnModifySearchTagsNotify(aItemId);
        }

        /// <summary>
        /// Shows content-operation errors. A no-permission error on a search-tag request is first
        /// passed to the hosted video, and a no-permission error on tag modification is reported
        /// only there, with no alert.
        /// </summary>
        public void OnContentOperationError(ushort aContentRequestCode, ushort aErrorCode, string aErrorMsg)
        {
            bool doDisplayAlert = true;
            if ((ErrorMessages)aErrorCode == ErrorMessages.eNO_ITEM_PERMISSION){
                if (m_hostedVideo != null){
                    if ((ContentRequestCodes)aContentRequestCode == ContentRequestCodes.eGET_SEARCH_TAGS){
                        m_hostedVideo.OnNoPermissionForSearchTags(aErrorMsg);
                    }
                    else if ((ContentRequestCodes)aContentRequestCode == ContentRequestCodes.eMODIFY_SEARCH_TAG){
                        doDisplayAlert = false;
                        m_hostedVideo.OnNoPermissionToModifySearchTags(aErrorMsg);
                    }
                }
                // Blank messages become a permission text for permission errors and a generic
                // failure text otherwise, so the alert never has an empty body.
                if (doDisplayAlert && string.IsNullOrWhiteSpace(aErrorMsg))
                    aErrorMsg = AppResources.Label_NoPermissionForOperation;

            }
            if (doDisplayAlert) {
                if (string.IsNullOrWhiteSpace(aErrorMsg))
                    aErrorMsg = AppResources.Label_UnableToPerformOperation;
                // The alert is not awaited, so this handler returns while the alert is still on
                // screen.
                DisplayAlert(AppResources.Label_ContentOperationError, aErrorMsg, AppResources.Button_OK);
            }
        }

        /// <summary>
        /// The contact list is refreshed only while the invite dialog is open; otherwise the change
        /// is ignored here.
        /// </summary>
        public void OnBuddyListChanged()
        {
            if ((m_inviteToRoomDlg != null) && (m_inviteToRoomDlg.IsVisible))
                m_inviteToRoomDlg.UpdateMyRoomContacts();
        }
    }
}
