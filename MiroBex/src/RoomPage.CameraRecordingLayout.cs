/*
 * Manages the room page's local camera view, its recording controls and the arrangement of its
 * floating views into one fullscreen view plus a thumbnail grid. Turning the camera on wraps a new
 * CameraPreview in a VideoWhiteboard and adds it to floatingViews. The camera, task list and
 * whiteboard show/hide paths all end in SetFullScreenWidget, which picks the fullscreen view,
 * switches thumbnail modes and input, and calls LayoutVideos to place every child in the page's
 * RelativeLayout. Recording runs a repeating 10-second timer that counts elapsed seconds, sends
 * keep-alives and stops at the room client's minute limit. These paths share floatingViews,
 * m_fullscreenView, cameraPreview and the recording flags, and assume Content is a RelativeLayout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Timers;

using Vclient;
using Whiteboard;
using MyRoomUtil;

using Base;
using static Base.Util;
using Xamarin.Essentials;
using Uri = System.Uri;
using System.Security.Cryptography;

namespace MiroBex
{
	public partial class RoomPage : ContentPage, IVclientRoomInterface, IKeysGesturesHandler
	{
		/// <summary>
		/// Shows or removes the local camera. v starts as the current fullscreen view, each branch
		/// picks the view that should be fullscreen next, and SetFullScreenWidget applies that
		/// choice near the end after the toolbars and the lighting controller are updated.
		/// </summary>
		public void turnCameraOnOff(bool videoOn)
		{
			Logger.DLog("RoomPage.turnCameraOnOff -> {0} ", videoOn);

            // A missing ISystemPermissions service counts as no permission. This return happens
            // before RoomState.CameraState is touched, so the recorded state stays unchanged.
            bool hasCameraPermission = DependencyService.Get<ISystemPermissions>()?.HasCameraPermission() ?? false;
            if (!hasCameraPermission) 
            {
                Logger.DLog("RoomPage.turnCameraOnOff: no permission to use camera ");
                return;
            }

			// The state is recorded before the early returns below, so it is updated even when the
			// preview already exists or no video whiteboard is found.
			RoomState.CameraState = videoOn ? RoomState.MediaState.ON : RoomState.MediaState.OFF;
			var vSettings = VSettings.load(false);
			bool USBCameraOnly = vSettings.IsUSBVideoEnabled;

			// The cast throws if Content is not a RelativeLayout.
			RelativeLayout l = (RelativeLayout) this.Content;
			View v = m_fullscreenView;

            // Detection needs both the local flag and the room permission. canDetectFaces is also
            // passed to the video toolbar on its own, so the toolbar is configured from the
            // permission while faceDetect controls whether detection is switched on.
            bool canDetectFaces = this.haveRoomPermission(RoomPermissions.CoreMedia_FaceDetection);
            bool faceDetect = m_face_detect && canDetectFaces;

			if (videoOn) {
				((App) Application.Current).GetCameraDetails();

				// A second call with true keeps the existing preview and also skips the toolbar,
				// lighting and layout steps below.
				if (this.cameraPreview != null)
					return;

				// determine camera codec
				this.roomClient.cameraCodecInUse = MediaCodec.MediaJPEG1MJPEG;

				// Uses this.cameraFacing, which OnFlipCameraClicked sets before it calls
				// OnVideoButtonClicked.
				this.cameraPreview = new CameraPreview(this.roomClient, this.cameraFacing, faceDetect)
                {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				// The annotation layer is tied to the current user's id and the current stream id.
				VideoWhiteboard myVidWb = new VideoWhiteboard(this.cameraPreview, this.roomClient,
					            					this.roomClient.userRecord.userId, this.roomClient.CurrentStreamId());

				// This handler is removed again in the off branch before the whiteboard is
				// disposed.
				myVidWb.SnapViewFailed += OnSnapViewFailed;

				// An attached USB camera with USB-only video enabled turns mirroring off, and the
				// front camera turns it on. A rear camera leaves the whiteboard's own setting.
				if (App.m_isUSBCameraAttached && USBCameraOnly)
                {
					myVidWb.whiteboard.MirrorAnnotations(false);
				}
                else if ( cameraFacing == CameraFacing.Front)
                {
					myVidWb.whiteboard.MirrorAnnotations(true);
				}

                // A single tap goes to OnViewTapped, and the page's shared double-tap recognizer
                // is attached as well.
                TapGestureRecognizer clickGestureRecognizer = new TapGestureRecognizer();
                clickGestureRecognizer.Tapped += (s, e) => {
                    OnViewTapped(s, e);
                };
                
                myVidWb.GestureRecognizers.Add(clickGestureRecognizer);
                myVidWb.GestureRecognizers.Add(m_whiteboardDoubleTapGR);
                
				// The camera becomes fullscreen only when nothing else was floating before it is
				// added, or on the Android 4.1-or-older check. Otherwise v keeps the current
				// fullscreen view and the camera becomes a thumbnail.
				if (floatingViews.Count < 1 || isAndroidVersion41OrLess(this.roomClient.userRecord))
                {
					v = myVidWb;
				}

                floatingViews.Add(myVidWb);

			    // Marks the start of camera use. The off branch reports the span from here to now
			    // and then resets this value to DateTime.MinValue.
			    this.cameraStartTime = DateTime.UtcNow;
                // Fire-and-forget: after two seconds the toast request is sent on the main thread,
                // because MessagingCenter subscribers may update UI.
                Task.Run(async () => {
                    await Task.Delay(2000); // 2 seconds						
                    Device.BeginInvokeOnMainThread(() => {
                        MessagingCenter.Send<RoomPage>(this, "RequestCameraToastInfo");
                    });
                });
			}
            else
            {
				// With no local video whiteboard, nothing is torn down and the toolbar and layout
				// steps below are skipped.
				VideoWhiteboard myVidWb = GetMyVideoWhiteboard();

				if (myVidWb == null)
					return;

                floatingViews.Remove(myVidWb);
                
				// If the camera was fullscreen, the visible whiteboard takes over with input
				// enabled. Otherwise the first remaining floating view takes over. v stays null
				// only when floatingViews is empty, and SetFullScreenWidget then clears the
				// fullscreen view.
				if (myVidWb == m_fullscreenView)
                {
                    v = null;
                    if (this.whiteboard.IsVisible)
                    {
                        v = this.whiteboard;
                        this.whiteboard.AllowInput(true);
                    } 
					else if (floatingViews.Count > 0)
                    {
						v = floatingViews[0];
					}					
				}

                // The view is removed from the layout and its event is unhooked before Dispose.
                // cameraPreview is cleared so that the guard on the on path lets the next call
                // build a fresh preview.
                l.Children.Remove(myVidWb);
                myVidWb.SnapViewFailed -= OnSnapViewFailed;
				myVidWb.Dispose();
                myVidWb = null;
				this.cameraPreview = null;

                // Usage record for the camera session, spanning cameraStartTime to now, with
                // quantity 0 and empty JSON. It is published through MessagingCenter under
                // "FeaturedUsed".
                var feature6 = new ManagerClient.FeatureInfo()
                {
                    featureId = ManagerClient.FeatureUse.MYROOM_SMARTPHONE_CAMERA,
                    startTime = this.cameraStartTime,
                    endTime = DateTime.UtcNow,
                    roomId = this.RoomId(),
                    quantity = 0,
                    jsonInfo = string.Empty,
                };

                MessagingCenter.Send<RoomPage, ManagerClient.FeatureInfo>(this, "FeaturedUsed", feature6);
                this.cameraStartTime = DateTime.MinValue;

				// The blank fullscreen placeholder leaves the floating list and is pushed to the
				// bottom of the z-order.
				if (floatingViews.Contains(m_blankFullScreenView))
                {
					floatingViews.Remove(m_blankFullScreenView);
					((RelativeLayout) this.Content).LowerChild(m_blankFullScreenView);
				}
			}

            // Keeps the main toolbar's camera button in line with videoOn and refreshes the help
            // command list.
            if (this.m_toolbar != null)
            {
                this.m_toolbar.SetCamera(videoOn, false);
                updateHelpCommandList();
			}

			// The video toolbar is visible only while the camera is on. When shown, it is set up
			// for rear or front facing and for face detection, snapshots follow the
			// Core_SendSnapshot permission, and it is raised and given keyboard focus.
			if (m_videoToolbar != null) {
                this.m_videoToolbar.IsVisible = videoOn;
                if (videoOn)
                {
                    m_videoToolbar.Configure(cameraFacing == CameraFacing.Rear, canDetectFaces);
                    m_videoToolbar.configureFaceDetection(faceDetect);
                    bool canSendSnapshot = this.haveRoomPermission(RoomPermissions.Core_SendSnapshot);
                    m_videoToolbar.EnableSnapshot(canSendSnapshot);
					if (App.m_isUSBCameraAttached && USBCameraOnly) {
						m_videoToolbar.ConfigureUSBCamera();
					}
					l.RaiseChild(m_videoToolbar);
					m_viewWithKeyboardFocus = m_videoToolbar;
					m_videoToolbar.SetFocus();
                }
			}

            // send lighting control message
			if (this.roomClient != null  &&  this.roomClient.m_AVRC_ControllerId > 0)
            {
				// toggle camera state
				this.roomClient.Send_AVRC_EnableCamera (this.roomClient.m_AVRC_ControllerId, videoOn);
                // reset camera zoom level, this sets camera zoom scale to 1:1
                this.roomClient.Send_AVRC_CameraZoom(this.roomClient.m_AVRC_ControllerId, 0);
                if (!videoOn)
                {
                    // turn off flashlight
                    this.roomClient.Send_AVRC_EnableLight (this.roomClient.m_AVRC_ControllerId, false);
                }
			}

			// Applies the chosen fullscreen view and triggers LayoutVideos, which re-adds the
			// children with their new frames.
			SetFullScreenWidget(v);

            // Chat, content and people panels are raised above the new camera view here. This also
            // happens while whiteboard editing is active, when RaiseToplevelViews returns without
            // raising anything.
            if (videoOn)
            {
                if (chatView != null && chatView.IsVisible)
                {
                    l.RaiseChild(chatView);
                }

                if (contentView != null && contentView.IsVisible)
                {
                    l.RaiseChild(contentView);
                }

                if (this.peopleView != null && this.peopleView.IsVisible)
                {
                    l.RaiseChild(this.peopleView);
                }
            }

            updateHelpCommandList();

            // When the camera goes off with the Vision AR service active, a USB camera attached
            // and no QR text yet read, the AR content is shown after a one-second delay.
            if (App.m_isVisionARServiceActive && !videoOn && App.m_isUSBCameraAttached && App.m_USBCameraQRCodeText == null)
            {
                DisplayVisionARContentDelayed(1000);
            }
		}

		/// <summary>
		/// Acts only while the camera is on. The new facing is the opposite of the preview's actual
		/// facing; with no preview, Rear is assumed, so the result is Front.
		/// </summary>
		private void OnFlipCameraClicked(object sender, EventArgs e)
        {
            Logger.DLog("OnFlipCameraClicked");
			
            if (RoomState.IsCameraOn)
            {				
				CameraFacing new_f = CameraFacing.Rear;

                if (this.cameraPreview != null)
                {
                    new_f = this.cameraPreview.cameraFacing;
                }

                if (new_f == CameraFacing.Rear)
                {
                    this.cameraFacing = CameraFacing.Front;
                }
                else
                {
                    this.cameraFacing = CameraFacing.Rear;
                }
				
                // OnVideoButtonClicked runs now, and a second time on the main thread after the
                // 200 ms delay.
                OnVideoButtonClicked();

                // Allow time for AVFoundation to switch the camera
                Task.Run(async () => {
                    await Task.Delay(200); // 0.2 seconds						
                    Device.BeginInvokeOnMainThread(() => {
                        OnVideoButtonClicked();
                    });
                });

				// Stores the chosen facing as a bool under "IsFrontCameraSelected" in
				// Application.Current.Properties.
				Xamarin.Forms.Application.Current.Properties["IsFrontCameraSelected"] = (this.cameraFacing == CameraFacing.Front);
            }
        }

		/// <summary>
		/// The timer fires on a thread-pool thread, so the work is moved to the main thread. Each
		/// tick adds 10 seconds, matching the 10000 ms interval. Integer division decides the
		/// limit: with a 5-minute limit, 290 s gives 4 and sends a keep-alive, while 300 s gives 5
		/// and stops. A limit of 0 stops on the first tick.
		/// </summary>
		private void OnRecordingTimeout(object source, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
                this.m_recordingSeconds += 10;
                if ((this.m_recordingSeconds / 60) >= roomClient.m_maxRecordingMinutes)
                {
                    Logger.DLog("Recording time limit reached ({0} minutes)", roomClient.m_maxRecordingMinutes);
                    // Stopping first stops the timer and zeroes the counter, so no further ticks
                    // count before the message is shown.
                    this.OnStopRecordingButtonClicked();
                    string msg = String.Format(MiroBex.Resx.AppResources.Label_RecordingLimitReached, roomClient.m_maxRecordingMinutes);
                    DisplayMessage(msg);
                }
                else
                {
                    roomClient.SendRecordingKeepAlive(m_recordingStreamId);
                }
            });
		}

		/// <summary>
		/// Starts or resumes recording. The seconds counter is reset only when the recording was
		/// not paused, so a resumed recording keeps counting toward the limit. The timer is created
		/// once and then reused with Start.
		/// </summary>
		public void OnStartRecordingClicked2()
		{
			m_iAmRecording = true;
			if (!m_iPausedRecording)
			{
				m_recordingSeconds = 0;
			}
			m_iPausedRecording = false;
			if (m_recordingTimer == null)
			{
				// 10-second repeating timer. Setting Enabled to true already starts it, and the
				// Start call after that has the same effect.
				m_recordingTimer = new System.Timers.Timer(10000);
				m_recordingTimer.Elapsed += OnRecordingTimeout;
				m_recordingTimer.AutoReset = true;
				m_recordingTimer.Enabled = true;
				m_recordingTimer.Start();
			}
			else
			{
				m_recordingTimer.Start();
			}
			roomClient.sendStartRecording(m_recordingTitle, m_recordingDescription);
			m_toolbar.ShowRecordingButtons(false, false, true, true);
		}

		/// <summary>
		/// Requires the Record permission and no other user recording. The title uses local time as
		/// abbreviated month, day, year and 24-hour time. On a wearable, or when resuming from
		/// pause, recording starts at once; otherwise the DescribeRecording page is pushed.
		/// </summary>
		async private void OnStartRecordingButtonClicked()
		{
            Logger.DLog("OnStartRecordingButtonClicked");
			if (!haveRoomPermission(RoomPermissions.CoreMedia_Record))
			{
				return;
			}
			if (m_someOneElseIsRecording)
			{
				return;
			}

			DateTime today = DateTime.Now;
			m_recordingTitle = $"Recording {today:MMM dd, yyyy HH:mm}";
			// The title is regenerated on every call, including a resume, and pause and stop send
			// whatever title is current.
			if (App.IsWearable() || m_iPausedRecording)
			{
				if (!m_iPausedRecording)
				{
					m_recordingSeconds = 0;
				}
				if (!m_iAmRecording)
				{
					m_iAmRecording = true;
					m_iPausedRecording = false;
				}
				roomClient.sendStartRecording(m_recordingTitle, m_recordingDescription);
				if (m_recordingTimer == null)
				{
					m_recordingTimer = new System.Timers.Timer(10000);
					m_recordingTimer.Elapsed += OnRecordingTimeout;
					m_recordingTimer.AutoReset = true;
					m_recordingTimer.Enabled = true;
					m_recordingTimer.Start();
				}
				else
				{
					m_recordingTimer.Start();
				}
				m_toolbar.ShowRecordingButtons(false, false, true, true);
			}
			else
			{
                // MainPage must be a NavigationPage. Comparing type names keeps DescribeRecording
                // from being pushed twice when it is already the current page.
                if (((NavigationPage)Application.Current.MainPage).CurrentPage.GetType().Name != 
                    typeof(DescribeRecording).Name)
				{
					DescribeRecording popup = new DescribeRecording(this, m_recordingTitle, "");
					await Application.Current.MainPage.Navigation.PushAsync(popup);
				}
			}
		}

		/// <summary>
		/// Acts only while recording. The timer is stopped without clearing m_recordingSeconds, so
		/// elapsed time carries over. The paused flag makes the next start skip both the counter
		/// reset and the describe page.
		/// </summary>
		private void OnPauseRecordingButtonClicked()
		{
            Logger.DLog("OnPauseRecordingButtonClicked");
			if (m_iAmRecording)
			{
				roomClient.sendPauseRecording(m_recordingTitle);
				m_toolbar.ShowRecordingButtons(true, true, false, true);
				m_iPausedRecording = true;
				if (m_recordingTimer != null)
				{
					m_recordingTimer.Stop();
				}
			}
		}
		/// <summary>
		/// Acts only while recording. It sends the stop, clears the recording flags and title,
		/// shows the record button if the Record permission allows, stops the timer, zeroes the
		/// count and shows the uploaded message.
		/// </summary>
		private void OnStopRecordingButtonClicked()
		{
            Logger.DLog("OnStopRecordingButtonClicked");
			if (m_iAmRecording)
			{
				roomClient.sendStopRecording(m_recordingTitle);
				m_iAmRecording = false;
				m_iPausedRecording = false;
				m_recordingTitle = "";
				m_toolbar.ShowRecordingButtons(false, haveRoomPermission(RoomPermissions.CoreMedia_Record), false, false);
				if (m_recordingTimer != null)
				{
					m_recordingTimer.Stop();
				}
				m_recordingSeconds = 0;
                ShowInfoMsg(MiroBex.Resx.AppResources.Label_RecordingUploaded, true);
            }
		}
		/// <summary>
		/// The alert appears only while the app is in the foreground; otherwise the message is
		/// dropped.
		/// </summary>
		private async void DisplayMessage(string msg)
		{
            if (App.IsAppInForeground)
            {
			    await DisplayAlert("", msg, MiroBex.Resx.AppResources.Button_OK);
            }
		}
		/// <summary>
		/// On Glass2 or Epson BT200 no dialog is shown and result stays true, so the other user's
		/// recording is force-stopped without asking.
		/// </summary>
		private async void ConfirmForceStopRecording()
		{
			bool result = true;

			// don't show the dialog if running on glass2 or epson 200. Just close popup.
			if ((App.IsRunningOnGlass2(roomClient.userRecord) == false) && 
			    (App.IsRunningOnEpsonBT200(roomClient.userRecord) == false))
			{
				m_dialog = new BasicDialog(Resx.AppResources.Title_Confirm,
				                           Resx.AppResources.Label_StopAnothersRecording,
				                           Resx.AppResources.Button_Yes,
				                           Resx.AppResources.Button_No);

				RelativeLayout rl = (RelativeLayout)Content;
				// The dialog is added at the origin with width and height bound to the parent, so
				// it covers the whole layout as an overlay.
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
				}
				                                          )
				               );

				// Waits until the user answers. The dialog is then removed and the field cleared.
				result = await m_dialog.BasicDialogCompletedTask;

				rl.Children.Remove(m_dialog);
				m_dialog = null;
			}
			Logger.DLog("RoomPage.ConfirmForceStopRecording() - BasicDialog closed, answer = {0}", result);

			// On yes, the force stop is sent and the other-recorder flag is cleared, so
			// OnStartRecordingButtonClicked no longer returns early.
			if (result)
			{
				roomClient.SendForceStopRecording();
				m_someOneElseIsRecording = false;
				m_iPausedRecording = false;
				m_recordingTitle = "";
				m_toolbar.ShowRecordingButtons(false, haveRoomPermission(RoomPermissions.CoreMedia_Record), false, false);
			}
		}

		/// <summary>
		/// The local timer is stopped and the count zeroed whether or not this user was recording.
		/// Confirmation is asked only when someone else is recording.
		/// </summary>
		private void OnForceStopRecording()
		{
			// in case i am recording
			if (m_recordingTimer != null)
			{
				m_recordingTimer.Stop();
			}
			m_recordingSeconds = 0;
			if (m_someOneElseIsRecording)
			{
				ConfirmForceStopRecording();
			}
		}

		/// <summary>
		/// Returns the Handler of a Whiteboard or VideoWhiteboard cast to PinchPanHelper, and null
		/// for any other view, including null. The cast throws if the Handler is of another type.
		/// </summary>
		private static PinchPanHelper getPinchPanHelper(View v)
        {
			if (v is Whiteboard.Whiteboard) {
				return (PinchPanHelper)((Whiteboard.Whiteboard) v).Handler;
			}
            if (v is VideoWhiteboard) {
				return (PinchPanHelper) ((VideoWhiteboard) v).Handler;
			}
			return null;
		}

		/// <summary>
		/// The outgoing fullscreen view first ends whiteboard editing if it is being replaced, has
		/// its pinch and pan reset (the whiteboard through its surface) and is marked floating. The
		/// incoming view is then marked non-floating, thumbnail modes and input follow it, and
		/// LayoutVideos places everything.
		/// </summary>
		private void SetFullScreenWidget(View v)
        {
			if (m_fullscreenView != null)
            {
				if (m_isEditingWhiteboard && v != m_fullscreenView)
                {
					EditWhiteboardStop();
				}
				
				if (m_fullscreenView == whiteboard)
                {
					PinchPanHelper.Reset (whiteboard.m_surface);
				}
                else 
                {
					PinchPanHelper.Reset (m_fullscreenView);
				}

                PinchPanHelper fragView = getPinchPanHelper (m_fullscreenView);
				
                if (fragView != null)
                {
					fragView.IsFloating = true;
				}
			}

			// A null v clears the fullscreen view only when floatingViews is empty. Otherwise the
			// previous view stays fullscreen, even if it has already been removed from
			// floatingViews.
			if (v == null)
            {
				if (floatingViews.Count == 0) {
					m_fullscreenView = v;
				}
			}
            else
            {
				m_fullscreenView = v;
			}

            PinchPanHelper p = getPinchPanHelper (v);

			if (p != null) {
				p.IsFloating = false;
			}

            // Each content view is in thumbnail mode unless it is the fullscreen view, and the
            // whiteboard accepts input only when it is fullscreen.
            whiteboard.AllowInput(m_fullscreenView == whiteboard);
            taskView.SetThumbnailMode(m_fullscreenView != taskView);
			m_notes.SetThumbnailMode(m_fullscreenView != m_notes);
			m_unknownContent.SetThumbnailMode(m_fullscreenView != m_unknownContent);
			m_hostedVideo.SetThumbnailMode(m_fullscreenView != m_hostedVideo);
			m_table.SetThumbnailMode(m_fullscreenView != m_table);
			m_timerView.ThumbnailMode = (m_fullscreenView != m_timerView);
			m_leftTimerView.ThumbnailMode = (m_fullscreenView != m_leftTimerView);
			m_surveyView.ThumbnailMode = (m_fullscreenView != m_surveyView);
            m_leftSurveyView.ThumbnailMode = (m_fullscreenView != m_leftSurveyView);
			m_profileView.ThumbnailMode = (m_fullscreenView != m_profileView);
			m_urlView.SetThumbnailMode(m_fullscreenView != m_urlView);

			// Among video whiteboards, only the fullscreen one accepts annotation input.
			foreach (View fv in floatingViews)
            {
				if (fv is VideoWhiteboard)
                {
					VideoWhiteboard vb = (VideoWhiteboard) fv;
					if (vb.whiteboard != null)
                    {
						if (vb == m_fullscreenView) {
							vb.whiteboard.AllowInput(true);
						} else {
							vb.whiteboard.AllowInput(false);
						}
					}
				}
			}

			LayoutVideos();

			// The room background and logo appear when there is no fullscreen view or it is
			// hidden.
			m_roomBackground.IsVisible = (m_fullscreenView == null || m_fullscreenView.IsVisible == false);
			m_roomLogoImage.IsVisible = (m_roomBackground.IsVisible);
		}

		/// <summary>
		/// In content-page mode, every video whiteboard is hidden and re-added at full layout size,
		/// then the method returns. Otherwise the fullscreen view fills the page and the other
		/// floating views become thumbnails laid out from the bottom-right corner, right to left
		/// and then upward by row.
		/// </summary>
		public void LayoutVideos()
        {
            if (m_showingContentPage)
            {
                if (floatingViews.Count > 0)
                {
                    RelativeLayout rl = this.Content as RelativeLayout;

                    for (int i = 0; i < floatingViews.Count; i++)
                    {
                        if (floatingViews[i] is VideoWhiteboard vw)
                        {
                            vw.IsVisible = false;
                            rl.Children.Add(vw,
								            Constraint.Constant(0),
							                Constraint.Constant(0),
                                            Constraint.Constant(rl.Width),
							                Constraint.Constant(rl.Height));
                        }
                    }
                }
                return;
            }

			if (whiteboard != null)
            {
				whiteboard.WidthRequest = Width;
				whiteboard.HeightRequest = Height;
			}

            RelativeLayout parent = (RelativeLayout) this.Content;
			// N includes the fullscreen view, but the grid is sized for floatingCount, which
			// excludes it.
			int N = floatingViews.Count;

			if (N > 0) {
				double parentWidth = parent.Width;
				double parentHeight = parent.Height;

				int floatingCount = N;
				if (m_fullscreenView != null) {
					floatingCount--;
				}

				// col_count is passed to the grid calculation and is also used below as the pixel
				// gap between thumbnails.
				int col_count = 2;

				int thumbnailWidth;
				int thumbnailHeight;
				int thumbCountPerRow;

				CalculateThumbnailGridProperties(floatingCount, col_count, out thumbnailWidth, out thumbnailHeight, 
				                                 out thumbCountPerRow);

				int row_count = 1;
				int rowIndex = 0;

				for (int index = 0; index < N; index++)
                {
					View view = floatingViews[index];
					view.IsVisible = true;

                    // On iOS a Whiteboard already in the layout is removed here, because every
                    // branch below adds the view again with Children.Add.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        if ((view is Whiteboard.Whiteboard) && parent.Children.Contains(view))
                        {
                            parent.Children.Remove(view);
                        }
                    }

                    if (view == m_fullscreenView)
                    {
						// SNAP resize camera image in fullscreen & snap or border content
						if (view is VideoWhiteboard)
                        {
							// Works out the fullscreen content size w x h, then fits it to the
							// page keeping aspect ratio and centers it.
							var fsView = (VideoWhiteboard)view;

							double h = 0;
							double w = 0;
							// For the local iOS camera, the size request follows page orientation:
							// 1280x720 or 640x480 on a landscape page, and the swapped sizes on a
							// portrait page, depending on the large-resolution flag.
							if (fsView.BottomView() == this.cameraPreview && Device.RuntimePlatform == "iOS")
                            {
								if (Width > Height)
                                {
									if (this.m_isVideoLargeResolutionEnabled)
                                    {
										fsView.WidthRequest = 1280;
										fsView.HeightRequest = 720;
									}
									else
                                    {
										fsView.WidthRequest = 640;
										fsView.HeightRequest = 480;
									}
								}
								else
                                {
									if (this.m_isVideoLargeResolutionEnabled)
                                    {
										fsView.WidthRequest = 720;
										fsView.HeightRequest = 1280;
									}
									else
                                    {
										fsView.WidthRequest = 480;
										fsView.HeightRequest = 640;
									}
								}
							}

							// For remote video, only the standard sizes adopt the stream's
							// dimensions. Rotations of 90 or 270 force portrait with the larger
							// side as height, so 640x480 rotated 90 becomes 480 wide and 640 high.
							// Other sizes keep their existing requests.
							if (fsView.BottomView() is RemoteVideoView)
                            {
								RemoteVideoView vView = (RemoteVideoView) fsView.BottomView();
								bool standard = false;

								// Matches 640x480 or 1280x720 in either orientation; for example
								// w=720 and h=1280 passes the second pair.
								if ((vView.w == 640 || vView.h == 640) && (vView.w == 480 || vView.h == 480) ||
								   (vView.w == 1280 || vView.h == 1280) && (vView.w == 720 || vView.h == 720))
                                {
									standard = true;
								}
									
								// for different resolutions not from MyRoomi
								if (standard == true)
                                {
									fsView.WidthRequest = vView.w;
									fsView.HeightRequest = vView.h;
									if (vView.rotation == Base.Util.Rotation.Rotate90|| vView.rotation == Base.Util.Rotation.Rotate270)
                                    {
										fsView.HeightRequest = Math.Max(vView.h, vView.w);
										fsView.WidthRequest = Math.Min(vView.h, vView.w);
									}
								}
							}

							h = fsView.HeightRequest;
							w = fsView.WidthRequest;

							// Requests below 1, such as unset values, fall back to the page size.
							if (w < 1)
                            {
								w = Width;
							}
							if (h < 1)
                            {
								h = Height;
							}

							double tx = 0;
							double ty = 0;
							double whx = 0;
							double why = 0;
							double lut = 1;
							double scale = 1;

							// The first two branches apply only to the local iOS camera: content
							// narrower than the page is fitted to full height, and content shorter
							// than the page is fitted to full width. Other content is
							// aspect-fitted: a remote 640x480 stream on a 1000x600 page first gets
							// 1000x750, which is too tall, so it becomes 800x600 with scale 1.25.
							if (w < Width && fsView.BottomView() == this.cameraPreview && Device.RuntimePlatform == "iOS")
                            {
								lut = (w/h);
								why = Height;
								whx = why * lut;
								scale = whx/w;
							}
                            else if (h < Height && fsView.BottomView() == this.cameraPreview && Device.RuntimePlatform == "iOS")
                            {
								lut = (h/w);
								whx = Width;
								why = whx * lut;
								scale = why/h;
							}
							else if (w > h)
                            {
								lut = (h/w);
								whx = Width;
								why = whx * lut;
								if (why > Height)
                                {
									lut = (w/h);
									why = Height;
									whx = why * lut;
									scale = whx/w;
								}
								else
                                {
									scale = why/h;
								}
							}
							else 
                            {
								lut = (w/h);
								why = Height;
								whx = why * lut;
								if (whx > Width)
                                {
									lut = (h/w);
									whx = Width;
									why = whx * lut;
									scale = why/h;
								}
								else
                                {
									scale = whx/w;
								}
							}
							// Overflow gives a negative offset that crops equally on both sides,
							// and underflow gives a positive offset that letterboxes. The 800x600
							// example gets tx=100 and ty=0.
							if (whx > Width)
                            {
								tx = -(whx - Width) / 2;
							}
							if (why > Height)
                            {
								ty = -(why - Height) / 2;
							}

							if (Width > whx)
                            {
								tx = (Width - whx) / 2; 
							}
							if (Height > why)
                            {
								ty = (Height - why) / 2; 
							}
							VideoWhiteboard vw = (VideoWhiteboard)view;
							// The scale and the frame are passed on so the annotation layer
							// matches the displayed video.
							vw.m_scale = scale;
							vw.WhiteBoardSize(tx, ty, whx, why);
						} // end camera image 

						// Reapplies the stored zoom, on the whiteboard's surface rather than the
						// whiteboard itself.
						if (view == whiteboard) {
							PinchPanHelper.applyPreviousZoomValue(whiteboard.m_surface);
						}
                        else
                        {
							PinchPanHelper.applyPreviousZoomValue(view);	
						}


						// The first time each video whiteboard is fullscreen, scale and
						// translation are reset to identity. m_initialZoom then keeps this from
						// happening again.
						if (view is VideoWhiteboard)
                        {
							VideoWhiteboard vw = (VideoWhiteboard)view;
							if (vw.m_initialZoom == false)
                            {
                                view.Scale = 1;
                                view.TranslationX = 0;
                                view.TranslationY = 0;
								vw.m_initialZoom = true;
							}
						}

						parent.Children.Add(m_fullscreenView,
							                  Constraint.Constant(0),
							                  Constraint.Constant(0),
							                  Constraint.Constant(Width),
							                  Constraint.Constant(Height));
					}
                    else
                    {
						// Starts a new row once thumbCountPerRow thumbnails are placed. With a
						// page 1000 wide, thumbnails 200x150 and a gap of 2, the first two land at
						// x=800 and x=598. The first row lands at y = pageHeight - 152, and each
						// further row is 152 higher.
						if (rowIndex == thumbCountPerRow)
                        {
							rowIndex = 0;
							row_count++;
						}

						int thumbX = rowIndex * thumbnailWidth + col_count * rowIndex;
						thumbX = (int) parentWidth - thumbX - thumbnailWidth;	// flow from right to left
						int thumbY = ((int) parentHeight) - (thumbnailHeight + col_count) * row_count;

						if (view is VideoWhiteboard)
                        {
							VideoWhiteboard vw = (VideoWhiteboard)view;
							// Thumbnails get a zero-sized annotation area.
							vw.WhiteBoardSize(0,0,0, 0);
						}

						parent.Children.Add(view,
							                Constraint.Constant(thumbX),
							                Constraint.Constant(thumbY),
							                Constraint.Constant(thumbnailWidth),
							                Constraint.Constant(thumbnailHeight)
						);
						rowIndex++;
					}
				}
			}

            // Normally the fullscreen view is lowered beneath everything else. While editing it is
            // raised instead, with the edit toolbox and info message above it.
            if (m_fullscreenView != null)
            {
                if (!m_isEditingWhiteboard)
                {
					parent.LowerChild(m_fullscreenView);
				}
                else
                {
					parent.RaiseChild(m_fullscreenView);
					parent.RaiseChild(m_editToolbox);
					parent.RaiseChild(m_infoMsgLayout);
				}
			}

			// Restores the z-order of the overlay views and then runs the page's final layout
			// pass.
			RaiseToplevelViews();
			ReLayout();
        }
		/// <summary>
		/// Skipped entirely while editing, so the edit ordering set in LayoutVideos is kept. Each
		/// raise puts a view on top, so the visible invite dialog ends topmost, above people,
		/// content, chat, the toolbar, the video toolbar and the next button.
		/// </summary>
		private void RaiseToplevelViews()
        {
			if (m_isEditingWhiteboard)
			{
				return;
			}

			RelativeLayout parent = (RelativeLayout) this.Content;

            if (m_buttonNextView.IsVisible)
            {
				parent.RaiseChild(m_buttonNextView);
			}

            if (m_videoToolbar != null && m_videoToolbar.IsVisible)
            {
				parent.RaiseChild(m_videoToolbar);
			}

            parent.RaiseChild(m_toolbar);
			ShowEditWhiteboardButton();

            if (chatView != null && chatView.IsVisible)
            {
				parent.RaiseChild(chatView);
			}

            if (contentView != null && contentView.IsVisible)
            {
				parent.RaiseChild(contentView);
			}

            if (peopleView != null && peopleView.IsVisible)
            {
				parent.RaiseChild(peopleView);
			}

            if (m_inviteToRoomDlg != null && m_inviteToRoomDlg.IsVisible)
            {
				parent.RaiseChild(m_inviteToRoomDlg);
			}
		}

		/// <summary>
		/// In content-page mode, only visibility changes, and a hidden task view stops being the
		/// fullscreen view. Otherwise showing adds the task view once and makes it fullscreen.
		/// Hiding removes it and stops its audio, and if it was fullscreen, the first remaining
		/// floating view takes over.
		/// </summary>
		private void ShowTaskList(bool show)
        {
            if (m_showingContentPage)
            {
                taskView.IsVisible = show;
                if (!show && (m_fullscreenView == taskView))
                {
                    m_fullscreenView = null;
                }
                return;
            }

            View v = m_fullscreenView;

			if (show) {
				if (floatingViews.Contains(taskView) == false) {
					floatingViews.Add(taskView);
				}
				v = taskView;
                taskView.IsVisible = true;
			} else {
				floatingViews.Remove(taskView);
				if (taskView == m_fullscreenView) {
					v = null;
				}
				taskView.IsVisible = false;
                taskView.startAudio(false);
                if ((v == null) && (floatingViews.Count > 0))
                {
					v = floatingViews[0];	// full screen
				}
			}

			SetFullScreenWidget(v);
		}

		/// <summary>
		/// Follows the same rules as ShowTaskList for the whiteboard; showing it also enables
		/// annotation input.
		/// </summary>
		private void ShowWhiteboard(bool show)
        {
            if (m_showingContentPage)
            {
                whiteboard.IsVisible = show;
                if (!show && (m_fullscreenView == whiteboard))
                {
                    m_fullscreenView = null;
                }
                return;
            }

			View v = m_fullscreenView;

			if (show) {
				if (floatingViews.Contains(whiteboard) == false) {
					floatingViews.Add(whiteboard);
				}
				v = whiteboard;
				whiteboard.IsVisible = true;
				whiteboard.AllowInput(true);
			} 
            else
            {
				floatingViews.Remove(whiteboard);
				if (whiteboard == m_fullscreenView)
                {
					v = null;
				}
				whiteboard.IsVisible = false;
				if ((v == null) && (floatingViews.Count > 0)) {
					v = floatingViews[0];	// full screen
				}
			}

			SetFullScreenWidget(v);
		}
	}
}
