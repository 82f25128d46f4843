/*
 * Handles room events for the page: room-client callbacks for content uploads, content display and
 * incoming share-screen or remote-control requests, plus toolbar, popup menu, edit toolbox and
 * app-level messages that are forwarded to the page's own handlers. An incoming request records
 * the requester on the room client. Unless a share is already running, it then shows a yes/no
 * dialog whose answer either starts the share or sends a refusal back to that requester. The
 * m_isSharingScreen flag, set through OnShareScreenStatus, is what suppresses further request
 * dialogs while a share runs. Work that arrives off the UI thread or after a delay is marshalled
 * through Device.BeginInvokeOnMainThread, and camera-dependent handlers return early while the
 * camera is off.
 */
using System;
using System.Threading.Tasks;

using Vclient;
using MyRoomUtil;
using Xamarin.Forms;
using Base;
using Base.Content;
using static Base.Util;

namespace MiroBex
{
    public partial class RoomPage : ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable
    {
        /**
         * Event handlers
         **/
        private void OnShareScreenStatus(bool isInProgress)
        {
            Logger.DLog("RoomPage - screen share status - is sharing? {0} ", isInProgress);
            // The flag is read by onRequestShareScreen and onRequestRemoteControl, which skip the
            // allow/deny dialog while it is true.
            m_isSharingScreen = isInProgress;

            // The status is stored even when the label is null, so later checks of
            // m_isSharingScreen still see it.
            if (m_sharingScreenLabel != null)
            {
                m_sharingScreenLabel.IsVisible = isInProgress;
            }
        }

        /// <summary>
        /// Only the Finished and Failed states are acted on; any other state passes through both
        /// branches with no effect.
        /// </summary>
        public void OnContentUploadStatusChanged(Guid aItemId, ContentUploadState aState, int aBytesSent, int aTotalBytes)
        {
            if (aState == ContentUploadState.Finished)
            {
                Logger.Log(LogSeverity.info, LogCategory.file_mgmt, "RoomPage - content upload finished for id[{0}] ", aItemId);

                // Filled through ref by SnapshotUpload.OnUploadSucceeded; asyncOpId and refNumber
                // become the two format arguments of the uploaded message.
                string itemIdString = null;
                int asyncOpId = 0;
                int refNumber = 0;

                // check to see if it is the expected snapshot upload item id.
                if (SnapshotUpload.Instance.OnUploadSucceeded(aItemId, ref itemIdString, ref asyncOpId, ref refNumber))
                {
                    // A matched snapshot ends the snapshot flow: the timer is stopped and the busy
                    // indicator is cleared before the confirmation is shown.
                    SnapshotTimerStartStop(false);
                    IsBusy = false;

                    // display info message
                    string message = string.Format(Resx.AppResources.Label_SnapshotUploaded, asyncOpId, refNumber);
                    ShowInfoMsg(message, true);

                    if (App.getShowSnapsAutomaticallySettingValue())
                    {
                        // After a one second delay the uploaded item is made current. The
                        // ContinueWith continuation is not tied to the UI thread, so the room
                        // client call is sent back to it with BeginInvokeOnMainThread. The id used
                        // is the captured aItemId, not the itemIdString filled above.
                        Task.Delay(1000).ContinueWith(_ =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Logger.Log(LogSeverity.info, LogCategory.file_mgmt, "RoomPage - set id[{0}] as current content ", aItemId);
                                roomClient.SetCurrentContentItem(aItemId, 0, true);
                            });
                        });
                    }
                }
            }
            else if (aState == ContentUploadState.Failed)
            {
                // Failures of uploads other than the pending snapshot are only logged.
                Logger.Log(LogSeverity.info, LogCategory.file_mgmt, "RoomPage - content upload failed for id[{0}] ", aItemId);

                // check to see if it is the expected snapshot upload item id.
                if ( SnapshotUpload.Instance.IsSnapshotItem( aItemId ))
                {
                    IsBusy = false;
                    // The pending snapshot record is cleared and the busy indicator is dropped;
                    // the alert is shown without awaiting its dismissal.
                    SnapshotUpload.Instance.Clear( );
                    DisplayAlert("", Resx.AppResources.Label_SnapshotError, Resx.AppResources.Button_OK);
                }
            }
        }

        /// <summary>
        /// Returns true and the item's name when the string parses as a Guid and the room client
        /// holds an item with that id; otherwise returns false with aItemName left as an empty
        /// string.
        /// </summary>
        public bool IsValidRoomContentItem(string aItemIdString, out string aItemName)
        {
            bool rv = false;
            aItemName = "";

            try
            {
                // The Guid constructor throws for null or badly formatted input; the catch turns
                // that into a false result instead of letting the exception reach the caller.
                Guid itemId = new Guid(aItemIdString);
                DBItem dbItem = roomClient.GetItem(itemId);
                if (null != dbItem)
                {
                    rv = true;
                    aItemName = dbItem.name;
                }
            }
            catch (Exception exp)
            {
                Logger.DLog("IsValidRoomContentItem exception: {0}", exp.Message);
            }

            Logger.Log(LogSeverity.info, LogCategory.file_mgmt, "'{0}' is a valid content item? {1}, name = {2}", aItemIdString, rv, aItemName);
            return (rv);
        }

        /// <summary>
        /// Parses the string as a Guid and makes that item the current content; the USB camera QR
        /// code handler passes its scanned text through here.
        /// </summary>
        public void OnDisplayContentItem(string aItemIdString)
        {
            Logger.DLog("RoomPage.OnDisplayContentItem: itemId = {0}", aItemIdString);

            try
            {
                // Input that is not a Guid throws here and is logged and ignored, so scanning
                // unrelated codes changes nothing.
                Guid itemId = new Guid(aItemIdString);
                roomClient.SetCurrentContentItem(itemId, 0, true);
            }
            catch (Exception exc)
            {
                Logger.DLog("scanned something not a MyRoom Content guid {0}", exc.ToString());
            }
        }

        // ----------- handling share screen and remote control

        //if we receive this only client will get Requestor side popup aka Allow/Deny
        public void onRequestRemoteControl(UInt64 fromId)
        {
            // Requests from ids that the room client cannot resolve to a user are dropped.
            var user = roomClient.FindUser(fromId);
            if (user != null)
            {
                // The requester id is stored before the sharing check, so it is overwritten even
                // while a share is running; RequestStartAppShare reads it back when sending a
                // refusal.
                roomClient.m_requestorShareScreenUserId = fromId;
                if (!m_isSharingScreen)
                {
                    // Passing true selects the remote-control dialog wording and, on refusal, the
                    // remote-control response.
                    RequestStartAppShare(true, user.displayName);
                }
            }
        }

        public void onRequestRemoteControlResp(UInt64 fromId, bool b)
        {
            //server side has not program to do anything here!
        }

        //if we receive this only client will get Requestor side popup aka Allow/Deny
        public void onRequestShareScreen(UInt64 fromId)
        {
            Base.UserRecord user = roomClient.FindUser(fromId);
            if (user != null)
            {
                // Same flow as onRequestRemoteControl, but with wantControl false, so the dialog
                // names the requester and a refusal goes out as a share-screen response.
                roomClient.m_requestorShareScreenUserId = fromId;
                if (!m_isSharingScreen)
                {
                    RequestStartAppShare(false, user.displayName); // (wantControl, userName)
                }
            }
        }

        public void onRequestShareScreenResp(UInt64 fromId, bool b)
        {
            //server side has not program to do anything here!
        }


        /// <summary>
        /// Asks the local user whether to accept a share or remote-control request and acts on the
        /// answer; being async void, its callers return without waiting for the dialog.
        /// </summary>
        async void RequestStartAppShare(bool wantControl, string requestorName)
        {
            if (roomClient == null)
            {
                return;
            }

            // Defaults to accepting: on Glass2 and Epson BT200 devices the dialog block is skipped
            // and the share starts without a prompt.
            bool ack = true;

            if (!App.IsRunningOnGlass2(roomClient.userRecord) && 
                !App.IsRunningOnEpsonBT200(roomClient.userRecord))
            {

                if (wantControl)
                {
                    m_dialog = new BasicDialog(Resx.AppResources.Title_RemoteControl, Resx.AppResources.Label_AllowRemoteControl, Resx.AppResources.Button_Yes, Resx.AppResources.Button_No);
                }
                else
                {
                    string msg = string.Format(Resx.AppResources.Label_AllowShareScreen, requestorName);
                    m_dialog = new BasicDialog(Resx.AppResources.Title_ShareScreen, msg, Resx.AppResources.Button_Yes, Resx.AppResources.Button_No);
                }

                // The dialog is added over the page's root layout, which must be a RelativeLayout
                // or the cast throws, and is sized to cover the whole parent.
                var rl = (RelativeLayout)Content;
                rl.Children.Add(m_dialog,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                }));

                // With focus display on, keyboard focus moves to the dialog and the previous
                // holder is saved so it can be restored after the answer.
                if (App.IsShowFocusState)
                {
                    m_dialog.SetFocus();
                    m_prevViewWithKeyboardFocus = m_viewWithKeyboardFocus;
                    m_viewWithKeyboardFocus = m_dialog;
                }

                // Execution resumes here when the dialog completes with its Yes/No answer; the
                // dialog is then removed from the layout and the field is reset.
                ack = await m_dialog.BasicDialogCompletedTask;

                rl.Children.Remove(m_dialog);
                m_dialog = null;

                if (App.IsShowFocusState)
                {
                    // m_prevViewWithKeyboardFocus is cleared after the restore, so it holds a view
                    // only while a dialog is open.
                    m_viewWithKeyboardFocus = m_prevViewWithKeyboardFocus;
                    m_prevViewWithKeyboardFocus = null;
                    m_viewWithKeyboardFocus.SetFocus();
                }
            }
            
            Logger.DLog("RoomPage.GetRequestResponse() - BasicDialog closed, answer = {0}", ack);

            // An accepted request starts sharing; a refusal is reported back with the response
            // type that matches the request.
            if (ack)
            {
                // start screen share
                OnShareScreen(true);
            }
            else //refuse screen share
            {
                if (wantControl)
                {
                    roomClient.sendRequestRemoteControlResp(roomClient.m_requestorShareScreenUserId, false);
                }
                else
                {
                    roomClient.sendRequestShareScreenResp(roomClient.m_requestorShareScreenUserId, false);
                }
            }
        }

        public void OnContentPosition(ContentPosition contentPosition)
        {
        }

        public void OnMoviePosition(MoviePlayerPosition moviePlayerPosition)
        {
        }

        public void OnMovieState(MoviePlayerState moviePlayerState)
        {
        }

        public void OnMovieEnableGreenScreen(bool enabled)
        {
        }

        public void OnMovieSetVolume(float volume)
        {
        }

        public void OnSeatAssignment(ulong uid, int seat)
        {
        }

        private void OnPreviousSlideClicked(object sender, EventArgs e)
        {
            Logger.DLog("OnPreviousSlideClicked");
            // Stepping back is only attempted when some content is current, that is when its id is
            // not Guid.Empty.
            if (roomClient.GetCurrentContentID() != Guid.Empty)
            {
                roomClient.SetPreviousContentItem();
            }
        }

        private void OnNextSlideClicked(object sender, EventArgs e)
        {
            Logger.DLog("OnNextSlideClicked");
            // Same guard as the previous-slide handler, stepping forward instead.
            if (roomClient.GetCurrentContentID() != Guid.Empty)
            {
                roomClient.SetNextContentItem();
            }
        }

        /// <summary>
        /// Moves the local video whiteboard between fullscreen and thumbnail, choosing a
        /// replacement fullscreen view when it shrinks.
        /// </summary>
        private void OnChangeVideoWindowStateClicked(object sender, RoomToolbar.WindowStateEventArgs e)
        {
            var myVideoWhiteboard = GetMyVideoWhiteboard();
            if (myVideoWhiteboard == null)
                return;

            // The local view counts as maximized only when it is the view held in
            // m_fullscreenView.
            var isMyVideoMax = myVideoWhiteboard == m_fullscreenView;
            
            Logger.DLog("Room - change video window state: new isMaximized? {0}, myVideo isMaximized? {1}, floating views cnt = {2}", e.isMaximized, isMyVideoMax, floatingViews.Count);

            //remove dummy fullscreen view (fake) if it is in the list.
            if (floatingViews.Contains(m_blankFullScreenView))
            {
                // The blank placeholder is taken out of the list and lowered in the layout on
                // every call, so it is present only while it stands in as the fullscreen view.
                floatingViews.Remove(m_blankFullScreenView);
            }
            ((RelativeLayout)Content).LowerChild(m_blankFullScreenView);

            // Requests that match the current state, fullscreen with maximize or thumbnail with
            // minimize, change nothing beyond the placeholder cleanup. When shrinking with the
            // local view as the only floating view, the blank placeholder is added and made
            // fullscreen.
            if (myVideoWhiteboard == m_fullscreenView && !e.isMaximized)
            {//our view is currently the full screen view, we need to make it into a thumbnail
                Logger.DLog("Room - change video window state: make thumbnail");

                //
                // we need to put a black widget on as the full screen view, as our current view is making
                // itself into a thumbnail now.
                //
                if (floatingViews.Count == 1)
                {
                    floatingViews.Add(m_blankFullScreenView);
                    SetFullScreenWidget(m_blankFullScreenView);
                }
                else if (floatingViews.Count > 1)
                {
                    Xamarin.Forms.View v = null;

                    //replace the fullscreen widget with the first available other widget
                    //caveat: the widget is not at zero index of the list!
                    int idx = floatingViews.IndexOf(myVideoWhiteboard);
                    bool foundView = false;
                    for (int i = 0; !foundView && i < floatingViews.Count; i++)
                    {
                        if (i != idx)
                        {
                            v = floatingViews[i];
                            foundView = true;
                        }
                    }

                    if (v != null)
                    {
                        SetFullScreenWidget(v);
                    }
                }
            }
            else if (myVideoWhiteboard != m_fullscreenView && e.isMaximized)
            {//our view is not currently the full screen view, we need to make it fullscreen
             //but first, we need to swap our current fullscreen user (replace it with us)
                Logger.DLog("Room - change video window state: make fullscreen");
                // SetFullScreenWidget is handed the local view directly to replace whatever view
                // is fullscreen.
                SetFullScreenWidget(myVideoWhiteboard);
            }
        }

        // Event handling
        private void OnWhiteBoardTapped0(object s, EventArgs e)
        {
            // Only whiteboard 0 goes to OnWhiteBoardTapped; the handlers for views 1 to 11 all go
            // to OnViewTapped.
            OnWhiteBoardTapped(s, e);
        }

        private void OnWhiteBoardTapped1(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }


        private void OnWhiteBoardTapped2(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }

        private void OnWhiteBoardTapped3(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }

        private void OnWhiteBoardTapped4(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }

        private void OnWhiteBoardTapped5(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }

        private void OnWhiteBoardTapped6(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }

        private void OnWhiteBoardTapped7(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }

        private void OnWhiteBoardTapped8(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }

        private void OnWhiteBoardTapped9(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }

        private void OnWhiteBoardTapped10(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }

        private void OnWhiteBoardTapped11(object s, EventArgs e)
        {
            OnViewTapped(s, e);
        }

        private void OnNextViewTapped(object s, EventArgs e)
        {
            OnNextViewButtonClicked();
        }

        // layout support
        double GetTaskViewHeight(RelativeLayout parent)
        {
            // Toolbar height plus a 4 unit margin, or just the margin when there is no toolbar;
            // the whiteboard and video helpers below return this same value.
            return m_toolbar != null ? m_toolbar.Height + 4 : 4;
        }

        double GetDialogX(RelativeLayout parent)
        {
            // Centres the room background horizontally in the parent. Example: parent X 0, width
            // 1000, background width 600 gives 0 + 500 - 300 = 200.
            return parent.X + parent.Width * 0.5 - m_roomBackground.Width * 0.5;
        }
        double GetDialogY(RelativeLayout parent)
        {
            // Same centring on the vertical axis, using heights.
            return parent.Y + parent.Height * 0.5 - m_roomBackground.Height * 0.5;
        }

        double GetWhiteboardArtHeight(RelativeLayout parent)
        {
            return m_toolbar != null ? m_toolbar.Height + 4 : 4;
        }
        double GetWhiteboardArtY(RelativeLayout parent)
        {
            return m_toolbar != null ? m_toolbar.Height + 4 : 4;
        }
        double GetWhiteboardNoteHeight(RelativeLayout parent)
        {
            return m_toolbar != null ? m_toolbar.Height + 4 : 4;
        }
        double GetWhiteboardNoteY(RelativeLayout parent)
        {
            return m_toolbar != null ? m_toolbar.Height + 4 : 4;
        }
        double GetVideo1Height(RelativeLayout parent)
        {
            return m_toolbar != null ? m_toolbar.Height + 4 : 4;
        }
        double GetVideo1Y(RelativeLayout parent)
        {
            return m_toolbar != null ? m_toolbar.Height + 4 : 4;
        }
        double GetVideo2Height(RelativeLayout parent)
        {
            return m_toolbar != null ? m_toolbar.Height + 4 : 4;
        }

        void OnSettingsClicked(RoomToolbar sender)
        {
            OnSettingsClicked(null, null);
        }

        void OnLeaveRoomClicked(RoomToolbar sender)
        {
            // The leave-room toolbar action is routed to the close-content handler with null
            // sender and arguments.
            OnCloseContentClicked(null, null);
        }

        void OnMicButtonClicked(RoomToolbar sender)
        {
            Base.Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "MicButtonClicked");
            // Toolbar messages are only acted on when they come from this page's own toolbar; the
            // speaker, camera and VisionAR handlers use the same sender check.
            if (sender == m_toolbar)
                OnAudioMicButtonClicked();
        }

        void OnMicButtonClicked(Application sender, bool on)
        {
            turnMicOnOff(on);
        }

        void OnAudioInterruption(Application sender, bool on)
        {
            OnAudioInterruption(on);
        }

        void OnSpeakerButtonClicked(RoomToolbar sender)
        {
            Base.Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "SpeakerButtonClicked");
            if (sender == m_toolbar)
                OnAudioSpeakerButtonClicked();
        }

        void OnCallButtonClicked(RoomToolbar sender)
        {
            OnCallButtonClicked();
        }

        void OnVideoFileEnded(App sender)
        {
            OnVideoFileEnded();
        }

        void OnCameraButtonClicked(RoomToolbar sender)
        {
            Base.Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "CameraButtonClicked");
            if (sender == m_toolbar)
                OnVideoButtonClicked();
        }

        void OnVisionARSwipeUp(App sender)
        {
            Base.Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "VisionARSwipeUp");

            // While a task view is visible, swipes drive that task's previous/next buttons;
            // otherwise they step through the room's content items. Both paths run on the UI
            // thread.
            if (taskView != null && taskView.IsVisible)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ///update calculator display upon glass swipe. assumption: only task that will get this if Calculator
                    EventArgs args = new EventArgs();
                    taskView.OnPreviousButtonClicked(this, args);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    roomClient.SetPreviousContentItem();
                });
            }
        }

        void OnVisionARSwipeDown(App sender)
        {
            Base.Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "VisionARSwipeDown");

            // Mirror of OnVisionARSwipeUp, using next instead of previous.
            if (taskView != null && taskView.IsVisible)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ///update calculator display upon glass swipe. assumption: only task that will get this if Calculator
                    EventArgs args = new EventArgs();
                    taskView.OnNextButtonClicked(this, args);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    roomClient.SetNextContentItem();
                });
            }
        }

        void OnUSBCameraQRCodeResult(App sender)
        {
            Base.Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "USBCameraQRCodeResult");
            // The scan result arrives as an app message, so the UI work is marshalled to the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clearing the flag ends scanning mode, which lets OnQRCodeReaderButtonClicked
                // start a new scan.
                App.m_isUsingUSBCameraQRCode = false; 

                // turn camera off so we can display the ContentItem otherwise the CTA message would not be seen
                turnCameraOnOff(false); 

                if( App.m_USBCameraQRCodeText != null )
                {
                    Logger.DLog("about to display from USB QR Code:{0}", App.m_USBCameraQRCodeText);

                    // display it, which will extract guid from input string
                    OnDisplayContentItem(App.m_USBCameraQRCodeText);

                    // null it out now so that not used again.
                    App.m_USBCameraQRCodeText = null;
                }
            });
        }

        void OnQRCodeReaderButtonClicked(RoomToolbar sender)
        {
            Base.Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "QRCodeReaderButtonClicked");

            // abort if it is already in QR code scanning mode
            if (App.m_isUsingUSBCameraQRCode)
            {
                return;
            }
            // abort if my camera is ON
            if (RoomState.CameraState == RoomState.MediaState.ON)
            {
                return;
            }

            // The checks run in order: an active scan or a running local camera ends the click, an
            // attached USB camera then takes the scan, and only otherwise is the popup menu closed
            // and the regular scanner opened.
            if (App.m_isUSBCameraAttached)
            {
                ScanQRUSBCamera();
                return;
            }

            if (m_popupMenu != null && m_popupMenu.IsVisible)
                m_popupMenu.IsVisible = false;

            OnScanQrCode();
        }

        void OnVisionARGlassesAttached(App sender)
        {
            Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "VisionARGlassesAttached");

            // Attaching the glasses triggers content display only when the VisionAR service is
            // active, and then after a 1000 ms delay.
            if (!App.m_isVisionARServiceActive)
            {
                return;
            }

            DisplayVisionARContentDelayed(1000);
        }

        void OnVisionARButtonClicked(RoomToolbar sender)
        {
            Base.Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "VisionARButtonClicked");
            if (sender == m_toolbar)
                OnVisionARButtonClicked();
        }

        void OnCameraOnOff(Application sender, bool isOn)
        {
            turnCameraOnOff(isOn);
        }

        void OnStartRecording(RoomToolbar sender)
        {
            // Menu-driven actions hide the popup menu first if it is showing; quick key, chat,
            // about and log upload do the same.
            if (m_popupMenu != null && m_popupMenu.IsVisible)
                m_popupMenu.IsVisible = false;

            OnStartRecordingButtonClicked();
        }

        void OnPauseRecording(RoomToolbar sender)
        {
            OnPauseRecordingButtonClicked();
        }

        void OnStopRecording(RoomToolbar sender)
        {
            if (m_popupMenu != null && m_popupMenu.IsVisible)
                m_popupMenu.IsVisible = false;

            OnStopRecordingButtonClicked();
        }

        async void OnBackButtonClicked(RoomToolbar sender)
        {
            Logger.DLog("***  Back button clicked ***");

            // DisplayAlert returns true for OK; Cancel leaves the user in the room.
            var leave = await DisplayAlert("", Resx.AppResources.Label_QueryLeaveRoom, Resx.AppResources.Button_OK, Resx.AppResources.Button_Cancel);
            if (!leave)
            {
                return;
            }

            // Key-login sessions log out of the app entirely; other logon types go through
            // OnBackButtonClicked(true).
            if (roomClient.userRecord.logonType == LogonType.Key_Login)
            {
                ((App)App.Current).LogOut();
            }
            else
            {
                OnBackButtonClicked(true);
            }
        }
        void OnCloseVRG(RoomToolbar sender)
        {
            OnCloseVRG();
        }
        void OnQuickKeyButtonClicked(RoomToolbar sender)
        {
            Logger.DLog("***  Quick key button clicked ***");

            if (m_popupMenu != null && m_popupMenu.IsVisible)
                m_popupMenu.IsVisible = false;

            OnQuickKeyButtonClicked();
        }

        void OnChatButtonClicked(View s)
        {
            if (m_popupMenu != null && m_popupMenu.IsVisible)
                m_popupMenu.IsVisible = false;

            OnChatButtonClicked(null, null);
        }

        void OnToggleTranslateChat(View s)
        {
            OnToggleTranslateChat();
        }

        void OnShowAboutPageClicked(RoomToolbar sender)
        {
            if (m_popupMenu != null && m_popupMenu.IsVisible)
                m_popupMenu.IsVisible = false;

            OnShowAboutPage();
        }

        void OnUploadLogfilesButtonClicked(RoomToolbar sender)
        {
            if (m_popupMenu != null && m_popupMenu.IsVisible)
                m_popupMenu.IsVisible = false;

            App app = (App)App.Current;
            String displayname = roomClient.userRecord.displayName;
            String email = roomClient.userRecord.email;
            // Only the user's display name and email come from the user record; the remaining
            // three upload fields are passed as empty strings.
            String doctorId = String.Empty;
            String patientid = String.Empty;
            String accessionNum = String.Empty;
            app.uploadLogFiles(displayname, email, doctorId, patientid, accessionNum);
        }

        void OnMoreButtonClicked(RoomToolbar sender, Rectangle arg)
        {
            OnMoreButtonClicked();
        }

        void OnMenuItemSelected(PopupMenu sender, String arg)
        {
            // Selections from any popup menu other than this page's m_popupMenu are ignored;
            // m_popupMenu must be non-null when a selection message arrives.
            if (sender.Id == m_popupMenu.Id)
                OnMenuItemSelected(arg);
        }

        void OnFlipCameraClicked(VideoToolbar sender)
        {
            OnFlipCameraClicked(sender, null);
        }

        void OnTakeSnapshotClicked(View sender)
        {
            OnTakeSnapshotRequest();
        }

        void OnRotateSnapshotClicked(VideoToolbar sender)
        {
            OnRotateImageRequest();
        }

        void OnTogglePreviewground(View s)
        {
            // After the resolution setting flips, a running camera is turned off and on again; a
            // stopped camera only has the setting changed.
            m_settings.toggleSnapshotResolution();

            if (RoomState.IsCameraOn)
            {
                turnCameraOnOff(false);
                turnCameraOnOff(true);
            }
        }

        void OnToggleFlash(View sender)
        {
            // The flash is only toggled while the camera is on.
            if (!RoomState.IsCameraOn)
            {
                return;
            }

            flashOn = !flashOn;

            // The new state goes to the toolbar icon, to MessagingCenter subscribers of
            // Enable_Light and, when an AVRC controller id greater than 0 is set, to that
            // controller.
            m_videoToolbar.setFlashStatus(flashOn);

            Xamarin.Forms.MessagingCenter.Send<RoomPage, Boolean>(
                                    this, "Enable_Light", flashOn);

            if (roomClient != null && roomClient.m_AVRC_ControllerId > 0)
            {
                roomClient.Send_AVRC_EnableLight(roomClient.m_AVRC_ControllerId, flashOn);
            }
        }

        void OnToggleFaceBlurring(View sender)
        {
            OnToggleFaceBlurring();
        }

        void OnToggleFaceBlurring(RoomToolbar s)
        {
            OnToggleFaceBlurring();
        }

        void OnCameraZoomChanged(View sender, int value)
        {
            if (!RoomState.IsCameraOn)
            {
                return;
            }

            OnCameraZoomChanged(value);

            // Locally the 1-based value is applied; the controller receives it minus one, so zoom
            // 3 is sent as 2.
            if (roomClient != null && roomClient.m_AVRC_ControllerId > 0)
            {
                // the camera zoom level is 1 base, but the vision ar VRC value is zero based.
                value--;
                // send zoom value to VRC controller
                roomClient.Send_AVRC_CameraZoom(roomClient.m_AVRC_ControllerId, value);
            }
        }

        void OnMicrophoneLevelChanged(RoomToolbar sender, int value)
        {
            // Maps the toolbar value to a 0 to 255 mic volume in steps of 63.75: value 4 gives
            // 255, and value 2 gives 127.5, which the cast truncates to 127.
            double level = value * 25.0 / 100.0 * 255.0;
            if (m_iAudio != null)
                m_iAudio.SetMicVolume((int)level);
            Logger.DLog("adjusting mic level : {0} mapped to {1}", value, (int)level);
        }

        void OnZoomLevelChanged(RoomToolbar sender, int value)
        {
            if (!RoomState.IsCameraOn)
            {
                return;
            }

            // A value of -1 steps the zoom up by one and any other negative value steps it down by
            // one; non-negative values are absolute levels. Example: with current zoom 3, -1 asks
            // for 4 and -2 asks for 2.
            int localZoomLevel = value;
            // map zoom +/-1 to index +/-1 if value = -1/-2
            if (value < 0)
            {
                int multiplier = value == -1 ? 1 : -1;
                localZoomLevel = m_videoToolbar.CurrentZoom + multiplier;
            }

            // When SetCurrentZoom accepts the level, CurrentZoom is read back and applied, then
            // sent zero-based to an AVRC controller if one is set; a rejected level changes
            // nothing.
            if (m_videoToolbar.SetCurrentZoom(localZoomLevel))
            {
                localZoomLevel = m_videoToolbar.CurrentZoom;
                OnCameraZoomChanged(localZoomLevel);

                if (roomClient != null && roomClient.m_AVRC_ControllerId > 0)
                {
                    // the camera zoom level is 1 base, but the vision ar VRC value is zero based.
                    localZoomLevel--;
                    // send zoom value to VRC controller
                    roomClient.Send_AVRC_CameraZoom(roomClient.m_AVRC_ControllerId, localZoomLevel);
                }
            }
        }

        void OnWhiteboardToolChanged(EditToolbox sender, bool value)
        {
            // Only turning the whiteboard tool off is handled; a true value is ignored.
            if (value == false)
                EditWhiteboardStop();
        }

        void OnEditToolboxToolChanged(EditToolbox sender, EditToolbox.EditTool value)
        {
            OnEditToolboxToolChanged(value);
        }

        void OnEditToolboxColorChanged(EditToolbox sender, Xamarin.Forms.Color value)
        {
            OnEditToolboxColorChanged(value);
        }

        void OnEditToolboxEraseSelected(EditToolbox sender)
        {
            OnEditToolboxEraseSelected();
        }

        void OnEditToolboxEraseAll(EditToolbox sender)
        {
            OnEditToolboxEraseAll();
        }

        void OnToggleVideoResolution(RoomToolbar s)
        {
            OnToggleVideoResolution();
        }

        void OnToggleRingtone(RoomToolbar s)
        {
            OnToggleRingtone();
        }

        void OnToggleSpeakerPhone(RoomToolbar s)
        {
            // iOS toggles between speakerphone and handset; other platforms advance one enum value
            // and wrap. Example: with three mode names, the value after 2 is (2 + 1) % 3 = 0.
            AudioOutputMode newMode = m_audioOutputMode;
            ///reversing when two modes available
            ///forward scan by 1 if three ways
            if (Base.BaseDevice.CreateNewInstance.Invoke().IsIos())
            {
                newMode = newMode == AudioOutputMode.AUDIO_OUTPUT_MODE_SPEAKERPHONE ? AudioOutputMode.AUDIO_OUTPUT_MODE_HANDSET : AudioOutputMode.AUDIO_OUTPUT_MODE_SPEAKERPHONE;
            }
            else
            {
                var types = Enum.GetNames(typeof(AudioOutputMode)).Length;
                newMode = (AudioOutputMode)(((int)newMode + 1) % types);
            }

            // The new mode is announced before it is applied.
            ShowInfoMsg(Resx.AppResources.Title_AudioOutput + ": " + AudioModeToString(newMode), true);
            OnToggleAudioSpeakerPhone(newMode);
        }

        void OnToggleNetworkHealth(RoomToolbar s)
        {
            OnToggleNetworkHealth();
        }

        void OnLocalIpUpdated(App s)
        {
            updateHelpCommandList();
        }

        void OnDisplayErrorMessage(App sender, string arg)
        {
            ShowInfoMsg(arg, true);
        }

        void OnScanQrSuccess(App sender, String arg)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A successful scan calls the video button handler, on the UI thread, only while
                // the camera is still on.
                if (RoomState.IsCameraOn)
                {
                    OnVideoButtonClicked();
                }
            });
        }

        void OnFaceDeviceUnsupported(App s)
        {
            // The camera is switched off first; face detection is then disabled, shown on the
            // toolbar and stored in the app properties under IsFaceDetectMode.
            turnCameraOnOff(false);
            m_face_detect = false;
            m_videoToolbar.setFaceDetectStatus(m_face_detect);
            Application.Current.Properties["IsFaceDetectMode"] = m_face_detect;
            ShowInfoMsg("This device does not support Face Detection", true);
        }

        void OnSpeechRecognitionResult(App sender, String arg)
        {
            // The async result handler is started and not awaited.
            OnSpeechRecognitionResultsAsync(arg);
        }

        void OnSelectedVideoAnalysisItem(Whiteboard.Whiteboard sender, Base.Annotation value)
        {
            OnVideoAnalysisItemTapped(value);
        }

        void OnShareScreenChanged(App sender, bool value)
        {
            // App-level share status changes take the same path as the room callback, keeping
            // m_isSharingScreen and the label in step.
            OnShareScreenStatus(value);
        }
    }
}
