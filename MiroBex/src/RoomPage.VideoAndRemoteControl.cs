/*
 * Handles the room page's callbacks from the video client and from a remote audio/video
 * controller, and turns them into changes on the page's floating video views, whiteboards, camera,
 * audio and dialogs. Remote streams are found by searching floatingViews for a VideoWhiteboard
 * whose bottom view is a RemoteVideoView with matching stream and user ids. The local camera is
 * found by the cameraPreview bottom view instead. Remote-control commands act only when the sender
 * equals roomClient.m_AVRC_ControllerId, and a new request becomes m_AVRC_pendingControllerId
 * until it is accepted or declined. The file also covers tap, back-button, resize, exit and audio
 * suspend/resume handling.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Base;
using static Base.Util;
using Base.Content;
using Vclient;
using MyRoomUtil;

namespace MiroBex
{
    public partial class RoomPage : ContentPage,
        IVclientRoomInterface,
        IKeysGesturesHandler,
        IDisposable
    {
        //
        // Vclient Interface Methods
        //
        public void OnStopVideo(ushort streamId, ulong userId)
        {
            // Keeps the current full-screen view as the default, so closing a view that is not
            // full screen leaves full-screen mode unchanged when SetFullScreenWidget runs below.
            Console.WriteLine("OnStopVideo streamId {0}", streamId);
            Xamarin.Forms.View fullscreen = m_fullscreenView;

            VideoWhiteboard view = GetVideoWhiteboard(streamId, userId);
            // Reset on every call and set to true only when the removed view was the full-screen
            // one, so callers can check it afterwards.
            m_wasFullScreenView = false;
            if (view != null)
            {
                // Editing is stopped before the view is removed, so the editor is never left
                // pointing at a disposed whiteboard.
                if (view.whiteboard == m_whiteboardBeingEdited)
                    EditWhiteboardStop();

                floatingViews.Remove(view);
                if (view == m_fullscreenView)
                {
                    m_wasFullScreenView = true;

                    // find a new view to be full screen, preferentially new whiteboard
                    fullscreen = null;
                    // Picks the replacement in a fixed order: the main whiteboard if it is visible
                    // (input is re-enabled on it), otherwise the first remaining floating view,
                    // otherwise null. The removed view has already been taken out of
                    // floatingViews, so it cannot be picked again.
                    if (whiteboard.IsVisible)
                    {
                        fullscreen = whiteboard;
                        whiteboard.AllowInput(true);
                    }
                    else if (floatingViews.Count > 0)
                    {
                        fullscreen = floatingViews[0];
                    }
                }

                ((RelativeLayout)this.Content).Children.Remove(view);
                view.Dispose();
                view = null;

                SetFullScreenWidget(fullscreen);
            }

            // Runs even when no view matched, so a paused share recorded for this user is always
            // stopped along with the video.
            RemovePausedVideo(userId);
        }

        //
        // Vclient Interface Methods
        //
        public void OnPauseVideo(ushort streamId, ulong userId)
        {
            Logger.DLog("OnPauseVideo(): streamId = {0}, userId = {1}", streamId, userId);
            // Only screen-share streams are remembered as paused. A paused camera stream leaves
            // its view in place.
            RemoteVideoView view = GetRemoteVideoView(streamId, userId);
            if (view != null && view.streamType == StreamType.STREAM_TYPE_SHARE)
            {
                Logger.DLog("OnPauseVideo(): paused video is SHARE. add userId[{0}], streamId[{0}] to the paused video list.", userId, streamId);
                // Stops any share already recorded as paused for this user before adding the new
                // one, so the map holds at most one paused stream per user and Add never meets an
                // existing key.
                RemovePausedVideo(userId);
                m_pausedVideo.Add(userId, streamId);
            }
        }

        /// <summary>
        /// Looks up the paused stream for the user and, if there is one, stops it through
        /// OnStopVideo, using the recorded stream id rather than the caller's.
        /// </summary>
        private void RemovePausedVideo(ulong userId)
        {
            ushort streamId;
            if (m_pausedVideo.TryGetValue(userId, out streamId))
            {
                // The entry is removed before OnStopVideo is called. OnStopVideo calls back into
                // this method, and finding no entry the second time ends the recursion.
                m_pausedVideo.Remove(userId);

                this.OnStopVideo(streamId, userId); // treat this as stopping video
            }
        }

        //
        // Vclient Interface Methods
        //
        public void OnVideoFrame(ushort streamId, ulong userId, ObjectMsg msg)
        {
            // While this flag is set, frames are dropped before any header bytes are read, so
            // nothing is forwarded to the renderers.
            if (this.m_ignoreVideoFrames)
                return;

            bool sizeChanged = false;
            // Frames for a stream with no matching view are dropped.
            RemoteVideoView view = GetRemoteVideoView(streamId, userId);
            if (view != null)
            {
                // OP_VIDEO_STREAM and OP_VIDEO carry one extra leading byte before the frame header,
                // so it is skipped here to keep the header fields aligned for the reads below.
                if(msg.OpCode == OpMessage.OP_VIDEO_STREAM || msg.OpCode == OpMessage.OP_VIDEO) 
                    msg.ReadByte();
 
                //
                // Take a look at new video frame header
                //
                UInt64 saveUserId = msg.ReadUInt64();
                // Header order as read here: user id (8 bytes), stream id (2), state (1), stream
                // type (1), width (2), height (2), rotation (1). The user id, stream id, state and
                // type are read only to advance the cursor.
                UInt16 saveStreamId = msg.ReadUInt16();
                byte currentState = msg.ReadByte();
                byte streamType = msg.ReadByte();
                UInt16 width = msg.ReadUInt16();
                if (width != view.w)
                {
                    view.w = width;
                    sizeChanged = true;
                }
                UInt16 height = msg.ReadUInt16();
                if (height != view.h)
                {
                    view.h = height;
                    sizeChanged = true;
                }

                // A rotation change is stored on the view but does not set sizeChanged, so it
                // never causes the view to be rebuilt.
                Rotation rotation = (Rotation)msg.ReadByte();
                if (rotation != view.rotation)
                {
                    view.rotation = rotation;
                }

                // Rewinds the message so the subscriber that receives it can parse the frame from
                // the start, header included.
                msg.Rewind();

                // The channel name is the stream id's digits followed by the user id's digits. For
                // example, stream 3 of user 42 gives "342", which must match the name the renderer
                // subscribed with.
                string msgName = streamId.ToString();
                msgName += userId.ToString();
                // A new size makes the view be torn down and rebuilt at the new width and height.
                // Stream type, codec and user name come from the old view object, which this
                // method still holds after OnStopVideo removed it from the layout.
                if (sizeChanged)
                {
                    OnStopVideo(streamId, userId);
                    OnStartVideo(
                        streamId,
                        userId,
                        view.streamType,
                        view.codecType,
                        view.username,
                        width,
                        height);
                    LayoutVideos();
                }

                // The frame is forwarded even after a rebuild, so the first frame at the new size
                // is not lost.
                MessagingCenter.Send<RoomPage, ObjectMsg>(this, msgName, msg);
            }
        }

        /// <summary>
        /// Returns the remote video view under the matching VideoWhiteboard, or null when there is
        /// no match or the bottom view is some other kind.
        /// </summary>
        private RemoteVideoView GetRemoteVideoView(ushort streamId, ulong userId)
        {
            VideoWhiteboard v = GetVideoWhiteboard(streamId, userId);
            if (v != null && v.BottomView() is RemoteVideoView)
                return (RemoteVideoView)v.BottomView();

            return null;
        }

        /// <summary>
        /// Linear search of floatingViews that returns the first VideoWhiteboard wrapping a
        /// RemoteVideoView whose stream id and user id both match. Views of other types, and
        /// whiteboards over the local camera, are skipped.
        /// </summary>
        private VideoWhiteboard GetVideoWhiteboard(ushort streamId, ulong userId)
        {
            foreach (Xamarin.Forms.View v in floatingViews)
            {
                if (v is VideoWhiteboard)
                {
                    VideoWhiteboard vw = (VideoWhiteboard)v;
                    if (vw.BottomView() is RemoteVideoView)
                    {
                        RemoteVideoView m = (RemoteVideoView)vw.BottomView();
                        if (m.streamId == streamId && m.userId == userId)
                        {
                            return vw;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the floating whiteboard that wraps the local camera preview, matched by reference
        /// to cameraPreview. Returns null when self video is not shown.
        /// </summary>
        private VideoWhiteboard GetMyVideoWhiteboard()
        {
            foreach (Xamarin.Forms.View v in floatingViews)
            {
                if (v is VideoWhiteboard)
                {
                    VideoWhiteboard vw = (VideoWhiteboard)v;
                    if (vw.BottomView() == cameraPreview)
                    {
                        return vw;
                    }
                }
            }
            return null;
        }

        //
        // Vclient Interface Methods
        //
        // ELLETOR: video annotation methods
        //
        public void OnVideoAnnotation(Annotation a, UInt64 uid, UInt16 streamId)
        {
            // All annotation handlers do nothing until a room client exists.
            if (roomClient == null)
                return;
            VideoWhiteboard v = this.GetVideoWhiteboard(streamId, uid);

            // The local user's own video is not a RemoteVideoView, so the stream lookup misses it.
            // For the own user id, the whiteboard over the camera preview is used instead.
            if (v == null && uid == roomClient.userRecord.userId)
                v = this.GetMyVideoWhiteboard();
            if (v != null)
            {
                var w = v.whiteboard;
                w.AddVideoAnnotation(a);
            }
        }

        public void OnVideoDeleteAnnotation(Guid aid, UInt64 uid, UInt16 streamId)
        {
            if (roomClient == null)
                return;
            VideoWhiteboard v = this.GetVideoWhiteboard(streamId, uid);
            if (v == null && uid == roomClient.userRecord.userId)
                v = this.GetMyVideoWhiteboard();
            if (v != null)
            {
                var w = v.whiteboard;
                w.DeleteSubitem(aid);
            }
        }

        /// <summary>
        /// Clears every annotation on the matching video whiteboard. It uses the same lookup and
        /// self-video fallback as the single-item handlers.
        /// </summary>
        public void OnVideoDeleteAllAnnotations(UInt64 uid, UInt16 streamId)
        {
            if (roomClient == null)
                return;
            VideoWhiteboard v = this.GetVideoWhiteboard(streamId, uid);
            if (v == null && uid == roomClient.userRecord.userId)
                v = this.GetMyVideoWhiteboard();
            if (v != null)
            {
                var w = v.whiteboard;
                w.Clear();
            }
        }

        /// <summary>
        /// Reloads the given subitem on the matching video whiteboard. The false argument is passed
        /// through unchanged to LoadSubitem.
        /// </summary>
        public void OnVideoZorder(UInt64 uid, UInt16 streamId, DBSubItem subitem)
        {
            if (this.roomClient == null)
                return;
            VideoWhiteboard v = this.GetVideoWhiteboard(streamId, uid);
            if (v == null && uid == roomClient.userRecord.userId)
                v = this.GetMyVideoWhiteboard();
            if (v != null)
            {
                var w = v.whiteboard;
                w.LoadSubitem(subitem, false);
            }
        }

        //
        // Vclient Interface Methods
        //
        // ELLETOR: laser pointer
        //
        public void OnLaserPointer(ushort streamId, UInt64 streamOwner, UInt64 laserOwner, int x, int y, int type)
        {
            if (this.roomClient == null)
                return;
            // The laser is matched to a video by its stream owner, not by the laser owner, so one
            // user can point at another user's video.
            VideoWhiteboard v = this.GetVideoWhiteboard(streamId, streamOwner);
            if (v == null && streamOwner == roomClient.userRecord.userId)
                v = this.GetMyVideoWhiteboard();
            if (v != null)
            {
                var w = v.whiteboard;
                if (w != null)
                {
                    // Over the local camera, pixel coordinates are turned into a 0..1000 range
                    // using the camera resolution. For example, x=320 on a 640-wide video gives
                    // 320/640*1000 = 500, and the true flag marks the point as already normalized.
                    if (v.BottomView() == cameraPreview)
                    {
                        //
                        // convert to scale 1000 for systems that don't know video resolution
                        //
                        int ww = cameraPreview.vidw;
                        int wh = cameraPreview.vidh;

                        double tmp = x;
                        double y0 = y;

                        double sx = (double)tmp / (double)ww;
                        double sy = (double)y0 / (double)wh;

                        tmp = sx * 1000.0;
                        y0 = sy * 1000.0;    

                        x = (int)tmp;
                        y = (int)y0;

                        w.OnLaserPointer(laserOwner, x, y, type, true);
                    }
                    else
                    {
                        // For remote videos, coordinates are multiplied by the whiteboard's
                        // m_scale and passed with the normalized flag false. The products are
                        // truncated to int.
                        int x2 = (int)(x * v.m_scale);
                        int y2 = (int)(y * v.m_scale);
                        w.OnLaserPointer(laserOwner, x2, y2, type, false);
                    }
                }
            }
            else if (whiteboard != null)
            {
                // With no matching video whiteboard, the point goes to the main whiteboard with
                // coordinates unchanged and the normalized flag set.
                whiteboard.OnLaserPointer(laserOwner, x, y, type, true);
            }
        }

        //
        // Vclient Interface Methods
        //
        public void OnEjected(UInt64 me, UInt64 kickedBy)
        {
            if (roomClient == null)
                return;

            // Falls back to the generic removal text when the ejecting user is no longer in the
            // room's user list.
            string msg = Resx.AppResources.Label_RemoveFromRoom;
            UserRecord ur = roomClient.FindUser(kickedBy);
            if (ur != null)
            {
                msg = String.Format(Resx.AppResources.Label_EjectMsg, ur.displayName);
            }
            m_isEjected = true;
            // The exit is reported to the server on the calling thread straight away. Only the
            // page navigation and alert are posted to the UI thread.
            roomClient.sendRoomExit(roomClient.userRecord.logonToken, RoomExitCode.ROOM_EXIT_CODE_REMOVED_BY_OWNER);
            Logger.DLog("RoomPage.OnEjected() - By id = " + kickedBy.ToString() + ", msg = " + msg);

            Device.BeginInvokeOnMainThread(() =>
            {
                this.ExitRoomEx(RoomExitCode.ROOM_EXIT_CODE_REMOVED_BY_OWNER, Resx.AppResources.Title_Removed, msg);
            });
        }

        //
        // Vclient Interface Methods
        //
        // Callback from server when RoomInterface user with
        // canMoveParticipants privilege has moved our user
        // to another room.
        //
        public void OnMoveToRoom(
            UInt64 initiatingUserId,
            string initiatingUserName,
            UInt64 sourceRoomId,
            UInt64 targetRoomId,
            string targetRoomName,
            MeetingRoleType assignedMeetingRole)
        {
            // The move is not handled here. Its fields are appended in a fixed order into a
            // ThreadMessage and handed to listener through Util.SendNonThreadMessage.
            ThreadMessage m = new ThreadMessage(35);
            m.Append(initiatingUserId);
            m.Append(initiatingUserName);
            m.Append(sourceRoomId);
            m.Append(targetRoomId);
            m.Append(targetRoomName);
            m.Append(assignedMeetingRole);
            
            Util.SendNonThreadMessage(m, listener, this);
        }

        public void onAVRC_ControlRequest(ulong senderId)
        {
            if (roomClient == null)
                return;
            Logger.DLog("ELLETOR Room: received AV Control request from id= {0}", senderId);
            // Only one request can be pending at a time. A second requester is refused at once,
            // while the first waits for an answer.
            if (roomClient.m_AVRC_pendingControllerId != 0)
            {
                roomClient.Send_AVRC_RequestControlResponse(senderId, false);
            }
            else
            {
                roomClient.m_AVRC_pendingControllerId = senderId;
                // With auto-grant on, the request is accepted without asking. Otherwise
                // GetRequestResponse runs as async void and this callback returns before the user
                // answers.
                if(roomClient.m_autoGrantControl)
                {
                    roomClient.onAVRC_slot_acceptControl();
                }
                else
                {
                    GetRequestResponse();
                }
            }
        }

        /// <summary>
        /// Asks the local user whether to allow remote control and accepts or declines the pending
        /// request. On the two device types tested by App, no dialog is shown and the answer stays
        /// true, so control is granted.
        /// </summary>
        private async void GetRequestResponse()
        {
            if (roomClient == null)
                return;
            bool response = true;
            if (!App.IsRunningOnGlass2(roomClient.userRecord) && !App.IsRunningOnEpsonBT200(roomClient.userRecord))
            {
                // Ask the user
                m_dialog = new BasicDialog(
                    Resx.AppResources.Title_RemoteControl,
                    Resx.AppResources.Label_AllowRemoteControl,
                    Resx.AppResources.Button_Yes, Resx.AppResources.Button_No);
                // The dialog is sized to the whole page so it covers everything beneath it while
                // open.
                RelativeLayout rl = (RelativeLayout)Content;
                rl.Children.Add(m_dialog,
                                    Constraint.Constant(0),
                                    Constraint.Constant(0),
                                    Constraint.RelativeToParent(parent => { return parent.Width; }),
                                    Constraint.RelativeToParent(parent => { return parent.Height; })
                                    );
                // In focus-state mode, keyboard focus moves to the dialog and the previous owner
                // is saved so it can be restored after the answer.
                if (App.IsShowFocusState)
                {
                    m_dialog.SetFocus();
                    m_prevViewWithKeyboardFocus = m_viewWithKeyboardFocus;
                    m_viewWithKeyboardFocus = m_dialog;
                }

                // Awaiting for the dialog answer
                response = await m_dialog.BasicDialogCompletedTask;
                // The dialog field is cleared after removal, which onAVRC_ControlFinished relies
                // on when it checks for an open dialog.
                rl.Children.Remove(m_dialog);
                m_dialog = null;

                // Restore the keyboard focus
                if (App.IsShowFocusState)
                {
                    m_viewWithKeyboardFocus = m_prevViewWithKeyboardFocus;
                    m_prevViewWithKeyboardFocus = null;
                    m_viewWithKeyboardFocus.SetFocus();
                }
            }

            Logger.DLog("RoomPage.GetRequestResponse() - BasicDialog closed, answer = {0}", response);

            // A decline is sent only while a request is still pending. onAVRC_ControlFinished
            // zeroes the pending id before it cancels the dialog, so a request withdrawn by its
            // sender is not declined again.
            if (response)
            {
                roomClient.onAVRC_slot_acceptControl();
            }
            else if (roomClient.m_AVRC_pendingControllerId != 0)
            {
                roomClient.onAVRC_slot_declineControl();
            }
        }
      
        public void onAVRC_GetSettings(ulong senderId)
        {
            if (roomClient == null)
                return;
            // Settings are only reported to the current controller, and requests from anyone else
            // are ignored.
            if (senderId != roomClient.m_AVRC_ControllerId)
                return;
            Logger.DLog("ELLETOR Room: send AV settings to controller id={0}", senderId);
            int maxZoom = 0;
            // The maximum zoom comes from an app property when it is set, and stays 0 when it is
            // not.
            if (Application.Current.Properties.ContainsKey("BackCameraMaxZoomFactor"))
            {
                maxZoom = (int)Application.Current.Properties["BackCameraMaxZoomFactor"];
            }
            Logger.DLog("ELLETOR Room: send AV settings maxZoom ={0}", maxZoom);

            // Resolution and the capability list are fixed at 640x480. Volumes default to 50 when
            // no audio interface exists.
            int videoWidth = 640;
            int videoHeight = 480;
            int myMicVolume = 50;
            int mySpeakerVolume = 50;
            // The toolbar counts zoom from 1, while the controller counts from 0. For example, a
            // toolbar zoom of 1 is reported as 0, and onAVRC_SetCameraZoom adds the 1 back.
            int curZoom = m_videoToolbar.CurrentZoom - 1;  // Normalized for SP
            List<MySize> capabilityList = new List<MySize>();
            capabilityList.Add(new MySize(640, 480));
            if (m_iAudio != null)
            {
                myMicVolume = m_iAudio.GetMicVolume();
                mySpeakerVolume = m_iAudio.GetSpeakerVolume();
            }


            roomClient.Send_AVRC_GetSettingsResponse(
                roomClient.m_AVRC_ControllerId,
                roomClient.userRecord.displayName,
                RoomState.IsMicOn,
                RoomState.IsSpeakerOn,
                RoomState.IsCameraOn,
                flashOn,
                myMicVolume,
                mySpeakerVolume,
                curZoom,
                videoWidth,
                videoHeight,
                maxZoom,
                capabilityList);
        }

        public void onAVRC_EnableMicrophone(ulong senderId, bool enabled)
        {
            if (roomClient == null)
                return;
            if (senderId == roomClient.m_AVRC_ControllerId)
            {
                // The mic is changed through the button handler, which toggles, so it is only
                // invoked when the requested state differs from the current one.
                if (enabled != RoomState.IsMicOn)
                    OnAudioMicButtonClicked();
            }
        }

        public void onAVRC_EnableSpeaker(ulong senderId, bool enabled)
        {
            if (roomClient == null)
                return;
            if (senderId == roomClient.m_AVRC_ControllerId)
            {
                // Speaker and camera take the requested state directly, so repeating a request
                // with the same state is passed straight to the toggle helpers.
                turnSpeakerOnOff(enabled);
            }
        }
            
        public void onAVRC_EnableCamera(ulong senderId, bool enabled)
        {
            if (roomClient == null)
                return;
            if (senderId == roomClient.m_AVRC_ControllerId)
            {
                turnCameraOnOff(enabled);
            }
        }

        public void onAVRC_EnableLight(ulong senderId, bool enabled)
        {
            if (roomClient == null)
                return;
            if (senderId != roomClient.m_AVRC_ControllerId)
                return;
            // The light request is broadcast and flashOn is recorded, so later settings reports
            // include it.
            MessagingCenter.Send<RoomPage, bool>(this, "Enable_Light", enabled);
            flashOn = enabled;
        }

        public void onAVRC_SetMicVolume(ulong senderId, int value)
        {
            if (roomClient == null)
                return;
            if (senderId == roomClient.m_AVRC_ControllerId)
            {
                if (m_iAudio != null)
                {
                    m_iAudio.SetMicVolume(value);
                }
            }
        }

        public void onAVRC_SetCameraZoom(ulong senderId, int value)
        {
            if (roomClient == null)
                return;
            if (senderId != roomClient.m_AVRC_ControllerId)
                return;
            // Zoom requests are ignored while the front camera is active.
            if (cameraFacing == CameraFacing.CameraFacing_Front)
                return;
            // Converts the controller's zero-based zoom back to the toolbar's one-based value. For
            // example, 2 becomes 3. The value is applied to the camera and mirrored on the
            // toolbar.
            value++;  // Normalized for SP
            OnCameraZoomChanged(value);
            if (m_videoToolbar != null)
            {
                m_videoToolbar.SetCurrentZoom(value);
            }
        }

        public void onAVRC_SetSpeakerVolume(ulong senderId, int value)
        {
            if (roomClient == null)
                return;
            if (senderId == roomClient.m_AVRC_ControllerId)
            {
                if (m_iAudio != null)
                {
                    m_iAudio.SetSpeakerVolume(value);
                }
            }
        }

        public void onAVRC_ControlFinished(ulong senderId)
        {
            if (roomClient == null)
                return;
            Logger.DLog("RoomPage.onAVRC_ControlFinished() - senderId = {0}", senderId);

            // If sender is the current controller the remote control ends,
            // otherwise a pending request is cancelled.
            if (senderId == roomClient.m_AVRC_ControllerId)
            {
                // Ending control by the current controller clears the controller id, so later
                // commands from that sender fail the controller check.
                roomClient.m_AVRC_ControllerId = 0;
                ShowInfoMsg(Resx.AppResources.Label_RemoteControlEnded);
            }
            else
            {
                // A sender who is not the controller is treated as withdrawing a pending request.
                // If the request dialog is still showing, it is cancelled so GetRequestResponse
                // can finish.
                roomClient.m_AVRC_pendingControllerId = 0;

                if (m_dialog != null)
                {
                    if (m_dialog.IsVisible)
                    {
                        Logger.DLog("RoomPage.onAVRC_ControlFinished() - cancel the request dialog");
                        m_dialog.Cancel();
                    }
                }
            }
        }

        //
        /// This method performs Featured Use
        /// tracking for Snap Camera
        /// 
        private void featureSnapCameraUsed()
        {

            // This featureID ( TTFU_Selected_SnapCamera ), supports only the simple event case
            // GMT logging time	 StartTime and EndTime are equal
            // QuantityofEvents = 0.
            // JSON file is "empty file".

            DateTime currentTimestamp = DateTime.UtcNow;
            // Start and end are the same instant, with a quantity of 0 and empty JSON, and the
            // record is published on the "FeaturedUsed" channel for a subscriber to log.
            ManagerClient.FeatureInfo featureInfo = new ManagerClient.FeatureInfo
            {
                featureId = ManagerClient.FeatureUse.TTFU_Selected_SnapCamera,
                startTime = currentTimestamp,
                endTime = currentTimestamp,
                roomId = RoomId(),
                quantity = 0,
                jsonInfo = string.Empty
            };

            MessagingCenter.Send<RoomPage, ManagerClient.FeatureInfo>(this, "FeaturedUsed", featureInfo);
        }

        public void onAVRC_GetCameraSnap(ulong senderId)
        {
            if (roomClient == null)
                return;
            // A snapshot is taken only for the current controller, through the same path as a
            // local snapshot request.
            if (senderId != roomClient.m_AVRC_ControllerId)
                return;
            OnTakeSnapshotRequest();
        }

        private void OnRotateImageRequest()
        {
            // Locks the page object, as OnTakeSnapshotRequest does, and rotates only the local
            // camera's whiteboard. Nothing happens when self video is not shown.
            lock (this)
            {
                VideoWhiteboard v = this.GetMyVideoWhiteboard();
                if (v != null)
                {
                    v.RotateView.Invoke(this, new EventArgs());
                }
            }
        }

        private void OnTakeSnapshotRequest()
        {
            Logger.DLog("OnTakeSnapshotRequest");
            lock (this)
            {
                if (roomClient == null)
                    return;
                // Checks run in order: first the content limit, then whether an earlier snapshot
                // is still uploading. Each failure shows its own message and no snapshot is taken.
                if (roomClient.IsUnderContentLimit(0) == false)
                {
                    ShowInfoMsg(Resx.AppResources.Label_ContentExceeded);
                }
                else if (SnapshotUpload.Instance.OKToUpload == false)
                {
                    ShowInfoMsg(Resx.AppResources.Label_SnapshotStillUploading);
                }
                else
                {
                    VideoWhiteboard v = this.GetMyVideoWhiteboard();
                    // A snapshot needs the self-video whiteboard. Without it the request is
                    // silently dropped, with no message and no usage record.
                    if (v != null)
                    {
                        // Check for featured user tracking 
                        featureSnapCameraUsed();

                        // The page is marked busy and the upload is flagged as about to start
                        // before SnapView is invoked. The snapshot timer is then started.
                        ShowInfoMsg(Resx.AppResources.Label_TakingSnapshot);
                        IsBusy = true;
                        SnapshotUpload.Instance.SetAboutToUpload();
                        v.SnapView.Invoke(this, new EventArgs());
                        SnapshotTimerStartStop(true);
                    }
                }
            }
        }

        public void onAVRC_SetCameraResolution(ulong senderId, int width, int height)
        {
        }

        //
        // Vclient interface method
        //
        public void onContentLimitError()
        {
            ShowInfoMsg(Resx.AppResources.Label_ContentExceeded);
        }

        private void OnWhiteBoardTapped(object s, EventArgs e)
        {
            Logger.DLog("-- whiteboard tapped ---");
            // While a whiteboard is being edited, taps go to that editor instead of changing the
            // full-screen view.
            if (m_whiteboardBeingEdited != null)
            {
                m_whiteboardBeingEdited.OnTapped();
            }
            else
            {
                OnViewTapped(whiteboard);
            }
        }

        public void OnViewTapped(View v)
        {
            Logger.DLog("-- OnViewTapped: view = {0} ---", v.GetType());
            // A tap on the whiteboard's drawing surface is mapped to the whiteboard itself, so it
            // compares equal to m_fullscreenView.
            if (v == whiteboard.m_surface)
                v = whiteboard; // normalize this. 

            // Tapping the view that is already full screen resets its pinch and pan, applied to
            // the surface for the whiteboard, and then sets it full screen again.
            if (m_fullscreenView == v)
            {
                // already fullscreen. Pinchpan Reset
                PinchPanHelper.Reset(v == whiteboard ? whiteboard.m_surface : v);
            }
            SetFullScreenWidget(v);
        }

        private void OnViewTapped(object s, EventArgs e)
        {
            View v = (View)s;
            Logger.DLog("-- tapped View : sender = {0}", v.GetType());
            if (m_whiteboardBeingEdited != null)
            {
                m_whiteboardBeingEdited.OnTapped();
            }
            else if (!m_showingContentPage)
            {
                OnViewTapped(v);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Logger.DLog("RoomPage - hardware Back button pressed.");

            // Each press closes only the first open item in this order: popup menu, menu panel,
            // invite dialog, chat, people list, content view. Only when none is open does it leave
            // the room.
            if (m_popupMenu.IsVisible)
            {
                m_popupMenu.IsVisible = false;
            }
            else if ((m_menuPanel != null) && (m_menuPanel.IsVisible))
            {
                m_menuPanel.CloseMenu();
            }
            else if ((m_inviteToRoomDlg != null) && (m_inviteToRoomDlg.IsVisible))
            {
                m_inviteToRoomDlg.IsVisible = false;
                OnInviteDlgClosed(null, null);
            }
            else if (chatView != null && chatView.IsVisible)
            {
                chatView.IsVisible = false;
            }
            else if (peopleView != null && peopleView.IsVisible)
            {
                peopleView.IsVisible = false;
            }
            else if (contentView != null && contentView.IsVisible)
            {
                contentView.Close();
            }
            else
            {
                OnBackButtonClicked(true);
            }

            // Always return true. We don't want do exit the app when no user
            // action is defined for hardware Back button. Otherwise a user
            // is rudely removed without any indication.
            return true;
        }

        public string getFileTypeAsString(string aItemName, CONTENT_TYPE aItemType)
        {
            switch (aItemType)
            {
                case CONTENT_TYPE.CONTENT_TYPE_FOLDER:
                    return Resx.AppResources.Label_Folder;
                case CONTENT_TYPE.CONTENT_TYPE_FOLDER_FAVORITE:
                    return Resx.AppResources.Label_SharedFolder;
                case CONTENT_TYPE.CONTENT_TYPE_VIDEOMAIL:
                    return Resx.AppResources.Label_VideoMail;
                case CONTENT_TYPE.CONTENT_TYPE_IMAGE:
                    return Resx.AppResources.Label_Image;
                case CONTENT_TYPE.CONTENT_TYPE_FILE:
                    // File types are told apart by the name's trailing characters, matched
                    // case-sensitively and without needing a dot. So "Deck.PPTX" or a null name
                    // gives the generic file label.
                    if (aItemName != null)
                    {
                        if (aItemName.EndsWith("ppt") || aItemName.EndsWith("pptx"))
                            return Resx.AppResources.Label_Powerpoint;
                        if (aItemName.EndsWith("doc") || aItemName.EndsWith("docx"))
                            return Resx.AppResources.Label_WordDoc;
                        if (aItemName.EndsWith("xls") || aItemName.EndsWith("xlsx"))
                            return Resx.AppResources.Label_Excel;
                        if (aItemName.EndsWith("pdf"))
                            return Resx.AppResources.Label_PDF;
                    }
                    return Resx.AppResources.Label_File;
                case CONTENT_TYPE.CONTENT_TYPE_HTML:
                    return Resx.AppResources.Label_Notes;
                case CONTENT_TYPE.CONTENT_TYPE_FAVORITE_HTML:
                    return Resx.AppResources.Label_Notes;
                case CONTENT_TYPE.CONTENT_TYPE_WHITEBOARD:
                    return Resx.AppResources.Label_Whiteboard;
                case CONTENT_TYPE.CONTENT_TYPE_TIMER:
                    return Resx.AppResources.Label_Timer;
                case CONTENT_TYPE.CONTENT_TYPE_FAVORITE_TIMER:
                    return Resx.AppResources.Label_Timer;
                case CONTENT_TYPE.CONTENT_TYPE_SURVEY:
                    return Resx.AppResources.Label_Survey;
                case CONTENT_TYPE.CONTENT_TYPE_FAVORITE_SURVEY:
                    return Resx.AppResources.Label_Survey;
                case CONTENT_TYPE.CONTENT_TYPE_TASK_ITEM:
                    return Resx.AppResources.Label_URL;
                case CONTENT_TYPE.CONTENT_TYPE_FAVORITE_URL:
                    return Resx.AppResources.Label_URL;
                case CONTENT_TYPE.CONTENT_TYPE_WEBTOUR_HTML:
                    return Resx.AppResources.Label_WebTour;
                case CONTENT_TYPE.CONTENT_TYPE_FAVORITE_WEBTOUR_HTML:
                    return Resx.AppResources.Label_WebTour;
                case CONTENT_TYPE.CONTENT_TYPE_PROFILE_QUESTION:
                    return Resx.AppResources.Label_Profile;
                case CONTENT_TYPE.CONTENT_TYPE_SURVEY_QUESTION_LIST:
                    return Resx.AppResources.Label_List;
                case CONTENT_TYPE.CONTENT_TYPE_PROFILE_QUESTION_TABLE:
                    return Resx.AppResources.Label_Table;
                case CONTENT_TYPE.CONTENT_TYPE_FAVORITE_TASK_ITEM:
                    return Resx.AppResources.Label_URL;
                case CONTENT_TYPE.CONTENT_TYPE_FAVORITE_PROFILE_QUESTION:
                    return Resx.AppResources.Label_Profile;
                case CONTENT_TYPE.CONTENT_TYPE_FAVORITE_SURVEY_QUESTION_LIST:
                    return Resx.AppResources.Label_List;
                case CONTENT_TYPE.CONTENT_TYPE_FAVORITE_PROFILE_QUESTION_TABLE:
                    return Resx.AppResources.Label_Table;
            }
            // other 
            return Resx.AppResources.Label_Content;
        }

        void OnCameraZoomChanged(int value)
        {
            Logger.DLog("RoomPage.OnVideoZoomChanged = {0}", value);
            // The zoom level is broadcast on "Camera_Zoom" and shown briefly as text. For example,
            // a value of 2 displays "2x".
            MessagingCenter.Send<RoomPage, int>(this, "Camera_Zoom", value);
            ShowInfoMsg(string.Format("{0}x", value), true);
        }

        void OnSizeChanged(object sender, EventArgs e)
        {
            // Runs on the UI thread because it changes layout and the order of views.
            Device.BeginInvokeOnMainThread(() =>
            {
                Logger.DLog("RoomPage.OnSizeChanged");

                if (taskView != null)
                {
                    taskView.Rotated();
                }

                // Landscape is taken to mean Width > Height, so a square page counts as portrait.
                if (m_editToolbox != null)
                    m_editToolbox.SetOrientation(Width > Height);

                if (m_toolbar != null)
                    m_toolbar.SetOrientation(Width > Height);

                // (re)raise self video to front
                if (RoomState.IsCameraOn)
                {
                    // Chat/People/Content
                    if (chatView != null && chatView.IsVisible)
                        ((RelativeLayout)this.Content).RaiseChild(chatView);
                    if (contentView != null && contentView.IsVisible)
                        ((RelativeLayout)this.Content).RaiseChild(contentView);
                    if (peopleView != null && peopleView.IsVisible)
                        ((RelativeLayout)this.Content).RaiseChild(peopleView);
                }
                // MenuPanel, PopupMenu, InviteToRoom
                if (m_menuPanel != null && m_menuPanel.IsVisible)
                    ((RelativeLayout)this.Content).RaiseChild(m_menuPanel);
                if (m_popupMenu != null && m_popupMenu.IsVisible)
                    ((RelativeLayout)this.Content).RaiseChild(m_popupMenu);
                if (m_inviteToRoomDlg != null && m_inviteToRoomDlg.IsVisible)
                    ((RelativeLayout)this.Content).RaiseChild(m_inviteToRoomDlg);
                
            });
        }

        private void AdjustForStatusBar()
        {
            // Only iOS is adjusted, and only when a device service is registered. On other
            // platforms the padding is left alone.
            if (Device.RuntimePlatform == Device.iOS)
            {
                bool statusBarVisible = false;
                double x = 0;
                double y = 0;
                IDevice dev = DependencyService.Get<IDevice>(DependencyFetchTarget.GlobalInstance);
                if (dev != null)
                {
                    dev.GetStatusBarDetails(ref statusBarVisible, ref x, ref y);
                    Logger.DLog("AdjustStatusBar isVisible:{0}", statusBarVisible);

                    // Top padding is the reported status bar height plus 1%. For example, a y of
                    // 20 gives a padding of 20.2.
                    if (statusBarVisible)
                        this.Padding = new Thickness { Top = (y) * 1.01 };
                    else
                        this.Padding = new Thickness { Top = 0 };
                }
            }
        }

        public async void ExitRoom(RoomExitCode code)
        {
            Logger.DLog("RoomPage.ExitRoom: code = {0} ", code);
            // The exit code is stored both on the page and on the app before any navigation
            // happens.
            m_exitCode = code;
            ((App)Application.Current).SetRoomExitReason(code);
            NavigationPage np = (NavigationPage)Application.Current.MainPage;
            // If another page is on top of the room, it is popped or removed first, so
            // OnBackButtonClicked runs with the room as the current page.
            if (np.CurrentPage != this)
            {
                await ((App)Application.Current).PopOrRemoveCurrentPageAsync();
            }
            this.OnBackButtonClicked(true);
        }

        public async void ExitRoomEx(RoomExitCode code, string title, string msg)
        {
            // ExitRoom is async void and is not awaited, so the alert can appear before navigation
            // finishes. The alert is skipped when the app is in the background.
            ExitRoom(code);
            if (App.IsAppInForeground)
            {
                await Application.Current.MainPage.DisplayAlert(title, msg, Resx.AppResources.Button_OK);
            }
        }

        public void SuspendRoomAudio()
        {
            Logger.DLog("RoomPage.SuspendRoomAudio() - IsAudioSuspended = {0}", IsAudioSuspended);
            // The flag makes repeated suspends do nothing, so the saved states are never
            // overwritten with the already-muted ones.
            if (IsAudioSuspended == false)
            {
                IsAudioSuspended = true;

                Logger.DLog("RoomPage.SuspendRoomAudio() - save Audio states - mic = {0}, speaker = {1}", RoomState.IsMicOn, RoomState.IsSpeakerOn);
                // Mic and speaker states are saved before they are turned off, so ResumeRoomAudio
                // can restore exactly what was on.
                m_savedMicOn = RoomState.IsMicOn;
                m_savedSpeakerOn = RoomState.IsSpeakerOn;

                if (RoomState.IsMicOn)
                    turnMicOnOff(false);
                if (RoomState.IsSpeakerOn)
                    turnSpeakerOnOff(false);
            }
        }

        public void ResumeRoomAudio()
        {
            Logger.DLog("RoomPage.ResumeRoomAudio() - IsAudioSuspended = {0}", IsAudioSuspended);
            // Only restores after a matching suspend. A resume without a suspend does nothing.
            if (IsAudioSuspended == true)
            {
                IsAudioSuspended = false;

                //
                // ELLETOR iPad has some issue when setting things back. hardware needs
                // some time to recover, hence the sleep.
                //
                if (Device.RuntimePlatform == Device.iOS)
                    Thread.Sleep(1000);

                Logger.DLog("RoomPage.ResumeRoomAudio() - restore Audio - mic (if ELLETOR) = {0}, speaker = {1}", m_savedMicOn, m_savedSpeakerOn);

                // NOTE: the order is important.
                turnSpeakerOnOff(m_savedSpeakerOn);
                turnMicOnOff(m_savedMicOn);
            }
        }

        public void OnNetworkHealth(RoomUserHealth aHealth)
        {
            // Health updates are dropped while the toolbar does not exist.
            if (m_toolbar != null)
                m_toolbar.SetHealth(aHealth);
        }

    }
}
