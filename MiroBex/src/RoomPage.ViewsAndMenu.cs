using Base;
using MyRoomUtil;
using System;
using Vclient;
using Xamarin.Forms;
using static Base.Util;
using Whiteboard;
using System.Timers;
using MiroBex.Resx;
using static Vclient.VSettings;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Threading;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace MiroBex
{
    public partial class RoomPage : ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable
    {
        #region Fields
        bool m_theme_dark;
        bool m_autoStartVideoFirstTime = true;

        private Guid currentTaskListStep;

        public Color m_theme_default_background_color;
        Color buttonColor;//dialog button color
        Color buttonHiLiteColor;//dialog button high light color
        Guid m_openedFromIdentifiedItemMenuCID;
        ObservableCollection<View> floatingViews = new ObservableCollection<View>();
        Dictionary<ulong, ushort> m_pausedVideo = new Dictionary<ulong, ushort>();
        string m_eventName;
        public string m_recordingTitle;
        public string m_recordingDescription;
        ushort m_recordingStreamId;
        public bool m_isTaskListAutoAudioEnabled;
        bool m_isRingtoneEnabled;
        AudioOutputMode m_audioOutputMode;
        bool m_isUDPEnabled;
        bool m_isP2PEnabled;
        bool m_isShowEditButtonEnabled;
        int M_SNAPSHOT_TIMER_INTERVAL_SECONDS = 30;
        #endregion

        private static string AudioModeToString(AudioOutputMode mode)
        {
            switch (mode)
            {
                case AudioOutputMode.Automatic:
                    return AppResources.Label_AudioAutomatic;
                case AudioOutputMode.Earpiece:
                    return AppResources.Label_AudioEarpiece;
                case AudioOutputMode.Bluetooth:
                    return AppResources.Label_AudioBluetooth;

                default:
                    return AppResources.Label_AudioSpeakerphone;
            }
        }
        public void ShowQRButton(bool b)
        {
            if (b)
            {
                if (VSettings.load(false).IsQRButtonEnabled && CameraAllowed && !RoomState.IsCameraOn)
                {
                    m_toolbar.ShowQRCodeButton();
                }
            }
            else
            {
                m_toolbar.HideQRButton();
            }
        }
        /// <summary>
        /// Skipped while the vision service is active with the USB camera on. The in-progress flag
        /// allows one capture at a time, so overlapping calls return at once.
        /// </summary>
        async void DisplayVisionARContentDelayed(int msec)
        {
            if (App.m_isVisionARServiceActive && RoomState.IsCameraOn && App.m_isUSBCameraAttached)
            {
                return;
            }
            if (m_visionImageInProgress)
            {
                return;
            }
            // The flag is set before the background task starts, so a second call made during the
            // delay is dropped.
            m_visionImageInProgress = true;
            Logger.DLog("DisplayVisionARContentDelayed delay={0}", msec);
            try
            {
                await Task.Run(async () =>
                {
                    if (msec > 0)
                    {
                        await Task.Delay(msec);
                    }
       
                    // Each CreateNewInstance call may return a new device object; the save-file
                    // callback is checked first, and the capture is skipped with a log entry if it
                    // is missing.
                    if (BaseDevice.CreateNewInstance.Invoke().OnScreenDeviceSaveFile != null)
                    {
                        BaseDevice.CreateNewInstance.Invoke().OnScreenDeviceSaveFile(App.m_contentAppearingPageName,
                            string.Format("{0}/visionar.jpg", RoomState.Instance.InternalStoragePath()),
                            (path) =>
                            {
                                BaseDevice.CreateNewInstance.Invoke().updateSnap2Portal(path, SnapshotUploadType.ContentChange, RoomState.Instance.m_continuousSnapshotTimerSeconds);
                            });
                    }
                    else
                    {
                        Logger.DLog("visionar screen capture failed - OnScreenDeviceSaveFile not available!");
                    }
                    // If the capture call throws inside the task, the exception reaches the catch
                    // below, which clears the flag as well, so later captures still run.
                    m_visionImageInProgress = false;
                });
            }
            catch (Exception e)
            {
                Logger.DLog("exception displaying vision ar content delayed: {0}", e.ToString());
                m_visionImageInProgress = false;
            }
        }

        /// <summary>
        /// An interruption only suspends room audio. When it ends, audio is not resumed here and
        /// must be resumed by some other path.
        /// </summary>
        private void OnAudioInterruption(bool on)
        {
            if (on)
            {
                Logger.DLog("onAudioInterruption begin");
                SuspendRoomAudio();
            }
            else
            {
                Logger.DLog("onAudioInterruption end but waiting");
                //No automatic resume.
            }
        }
        /// <summary>
        /// Adds the view to the root RelativeLayout so it fills the whole page. This requires
        /// Content to be a RelativeLayout.
        /// </summary>
        public void addView(View v)
        {
            RelativeLayout rl = Content as RelativeLayout;
            rl.Children.Add(v,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Width;
                }),
                Constraint.RelativeToParent((parent) =>
                {
                    return parent.Height;
                })
            );
        }
        private void FloatingViews_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }
        public void MessageFromTaskView(object sender, ThreadMessage e)
        {
            if (e.m_opcode == (int)PublicOpcodes.POPCODE_MOUSE)
            {
                Logger.DLog("-- MessageFromTaskView ---");
                OnViewTapped(taskView, null);
            }
        }
        public void MessageFromWhiteboardView(object sender, ThreadMessage e)
        {
            if (e.m_opcode == (int)PublicOpcodes.POPCODE_MOUSE)
            {
                Logger.DLog("-- MessageFromWhiteboardView thumbnail clicked ---");
                OnViewTapped(whiteboard, null);
            }
        }
        public void MessageFromLeftTimerView(object sender, ThreadMessage e)
        {
            if (e.m_opcode == (int)PublicOpcodes.POPCODE_MOUSE)
            {
                OnViewTapped(m_leftTimerView, null);
            }
        }
        public void MessageFromTimerView(object sender, ThreadMessage e)
        {
            if (e.m_opcode == (int)PublicOpcodes.POPCODE_MOUSE)
            {
                OnViewTapped(m_timerView, null);
            }
        }
        public void MessageFromUrlView(object sender, ThreadMessage e)
        {
            if (e.m_opcode == (int)PublicOpcodes.POPCODE_MOUSE)
            {
                OnViewTapped(m_urlView, null);
            }
        }
        public void MessageFromTableView(object sender, ThreadMessage e)
        {
            if (e.m_opcode == (int)PublicOpcodes.POPCODE_MOUSE)
            {
                Logger.DLog("-- MessageFromTableView ---");
                OnViewTapped(m_table, null);
            }
        }
        public void MessageFromNotesView(object sender, ThreadMessage e)
        {
            if (e.m_opcode == (int)PublicOpcodes.POPCODE_MOUSE)
            {
                Logger.DLog("-- MessageFromNotesView ---");
                OnViewTapped(m_notes, null);
            }
        }
        public void MessageFromUnknownContentView(object sender, ThreadMessage e)
        {
            if (e.m_opcode == (int)PublicOpcodes.POPCODE_MOUSE)
            {
                Logger.DLog("-- MessageFromUnknownContentView ---");
                OnViewTapped(m_unknownContent, null);
            }
        }
        public void MessageFromHostedVideoView(object sender, ThreadMessage e)
        {
            if (e.m_opcode == (int)PublicOpcodes.POPCODE_MOUSE)
            {
                Logger.DLog("-- MessageFromHostedVideoView ---");
                OnViewTapped(m_hostedVideo, null);
            }
        }
        /// <summary>
        /// Returns 0 when no room client exists.
        /// </summary>
        public ulong RoomId()
        {
            if (roomClient != null)
            {
                return roomClient.roomId;
            }
            return 0;
        }


        private void ReLayout()
        {
            ((Layout)Content).ForceLayout();
        }

        private void OnRequestQuickKey()
        {
            if (haveRoomPermission(RoomPermissions.ROOM_PERMISSION_ROOM_INFO))
            {
                // The request message layout expects a stream id, so a zero placeholder fills that
                // slot.
                ushort dummyStreamId = 0; //stream id not useful here
                // The message is room id, then the value 1, then the stream id, in that order. The
                // receiver reads these fields by position.
                ThreadMessage tm = new ThreadMessage((int)PublicOpcodes.POPCODE_RMS_REQ_QUICK_KEY);
                tm.Append(roomClient.roomId);
                tm.Append(1);
                tm.Append(dummyStreamId);
                Util.SendNonThreadMessage(tm, listener, this);
            }
            else
            {
                ShowInfoMsg(AppResources.Title_NoQuickKeyPermission);
            }
        }
        static void DisplayTimedAlert(string title, string msg, int seconds)
        {
            BaseDevice.CreateNewInstance.Invoke().TimedDialog(title, msg, seconds);
        }
        public void OnQuickKey(ulong rid, string key, RoomKeyType type)
        {
            // The key is shown in a dialog that closes itself after 5 seconds.
            DisplayTimedAlert(AppResources.Label_QuickKey+"      " + key, AppResources.Label_QuickKeyMsg, 5 );
        }
        private void OnMenuItemSelected(string text)
        {
            string peopleCountLabel = AppResources.Label_RoomPeopleCount;
            // The people-count label carries a count after a colon, so only the text before it is
            // kept for matching. Substring stops at pos-1, which also drops the character just
            // before the colon, and Trim removes any leftover spaces. A colon at index 0 gives pos
            // 0, so the whole label is kept.
            int pos = peopleCountLabel.IndexOf(':', 0);
            // Only applied when a colon was found past the first character; otherwise the full
            // label is used as is.
            if (pos > 0)
                peopleCountLabel = peopleCountLabel.Substring(0, pos-1).Trim();

            if (text == AppResources.Label_About)
                OnShowAboutPage();
            else if (text == AppResources.Label_UploadLogs)
                OnShowUploadLogsPage();
            else if (text == AppResources.Label_CloseVRG)
                OnCloseVRG();
            else if (text.Contains(peopleCountLabel))
                OnPeopleButtonClicked(null, null);
            else if (text == AppResources.Label_CloseMyRoom)
                OnCloseVRG();
            else if (text == AppResources.Label_QuickKey)
                OnRequestQuickKey();
            else if (text == AppResources.Label_Chat)
                OnChatButtonClicked(null, null);
            else if (text == AppResources.Title_Settings)
                OnSettingsClicked(null, null);
            else if (text == AppResources.Label_StartRecording)
                OnStartRecordingButtonClicked();
            else if (text == AppResources.Label_StopRecording)
                OnForceStopRecording();
            else if (text == AppResources.Label_Content)
                OnContentButtonClicked(null, null);
            else if (text == AppResources.Label_ResolveIssue)
                OnStartResolveIssue();
            else if (text == AppResources.Label_EndResolveIssue)
                OnEndResolveIssue();
            else if (text == AppResources.Label_InviteToRoom)
                OnInviteToRoom();
            else if (text == AppResources.Label_ScanQrCode)
                OnScanQrCode();
            else if( text == AppResources.Label_ShareScreen )
                OnShareScreen(true); 
            else if( text == AppResources.Label_StopSharingScreen )
                OnShareScreen(false); 
        }
        /// <summary>
        /// Returns without doing anything when no room client exists. Otherwise it marks analytics
        /// as running and then asks for a key frame one second later through a one-shot timer.
        /// </summary>
        private void OnStartResolveIssue()
        {
            if (roomClient == null)
            {
                return;
            }
            roomClient.m_resolveIssueInProgress = true;
            m_toolbar.ShowSpeechRecognitionButton(true);
            roomClient.SendStartAnalytics();
            // Any earlier timer is stopped and disposed first, so repeated starts never leave two
            // pending key-frame requests.
            if (delayKeyFrameRequestTimer != null)
            {
                delayKeyFrameRequestTimer.Stop();
                delayKeyFrameRequestTimer.Dispose();
                delayKeyFrameRequestTimer = null;
            }
            delayKeyFrameRequestTimer = new System.Timers.Timer(1000);
            delayKeyFrameRequestTimer.Elapsed += OnDelayNeedKeyFrame;
            // Because AutoReset is false, the timer fires once.
            delayKeyFrameRequestTimer.AutoReset = false;
            delayKeyFrameRequestTimer.Enabled = true;
        }
        private void OnDelayNeedKeyFrame(Object source, ElapsedEventArgs e)
        {
            Logger.DLog("OnDelayNeedKeyFrame");
            // The timer elapses on a thread-pool thread, so the key-frame request is marshalled
            // back to the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                OnNeedKeyFrame();
            });
        }
        private void OnEndResolveIssue()
        {
            if (roomClient == null)
            {
                return;
            }
            // Clears analytics state and removes video-analysis annotations from every floating
            // video whiteboard. Other floating views are skipped by the type test.
            m_showIdentifiedItemMenuOnContentClose = false;
            roomClient.m_resolveIssueInProgress = false;
            m_toolbar.ShowSpeechRecognitionButton(false);
            roomClient.SendStopAnalytics();
            foreach (var vw in floatingViews)
            {
                VideoWhiteboard vwb = vw as VideoWhiteboard;
                if (vwb != null)
                {
                    if (vwb.whiteboard.HasVideoAnalysisAnnotations)
                    {
                        vwb.whiteboard.ClearVideoAnalysisAnnotations();
                    }
                }
            }
        }
        async void OnShowUploadLogsPage()
        {
            // The page is pushed only if it is not already on top, so repeated taps do not stack
            // duplicate pages.
            if (((NavigationPage)App.Current.MainPage).CurrentPage.GetType().Name != typeof(UploadLogsPage).Name)
            {
                UploadLogsPage logsPage = new UploadLogsPage(roomClient.userRecord.displayName, roomClient.userRecord.email);
                await App.Current.MainPage.Navigation.PushAsync(logsPage);
            }
        }

        async void OnShowAboutPage()
        {
            System.GC.Collect();
            if (((NavigationPage)App.Current.MainPage).CurrentPage.GetType().Name != typeof(AboutPage).Name)
            {
                // The version is appended as a fragment to the base URL, for example
                // baseUrl/Support/WhatsNew#<latestVersion>.
                string WhatsNewUrl = roomClient.userRecord.baseUrl + "/Support/WhatsNew#" + roomClient.userRecord.latestVersion;
                AboutPage aboutPage = new AboutPage(roomClient.userRecord, Util.MyRoomVersion, roomClient.userRecord.latestVersion,
                                                        ServerInfo.IPAddress, WhatsNewUrl, "http://www.product-site.example");
                await App.Current.MainPage.Navigation.PushAsync(aboutPage);
            }
        }
        /// <summary>
        /// Chat, people and content panels are mutually exclusive. The other panels are hidden
        /// first, then this one is created on first use or toggled after that.
        /// </summary>
        private void OnPeopleButtonClicked(object sender, EventArgs e)
        {
            if (contentView != null && contentView.IsVisible)
            {
                contentView.Close();
            }

            if (chatView != null && chatView.IsVisible)
            {
                chatView.IsVisible = false;
            }
            var rl = Content as RelativeLayout;
            if (rl != null)
            {
                if (peopleView == null)
                {
                    // The panel is placed under the toolbar. yPos is captured once, so a later
                    // change in toolbar height does not move the panel.
                    double yPos = 0.0;
                    if (m_toolbar != null)
                    {
                        yPos = m_toolbar.Height;
                    }
                    peopleView = new PeopleItemView(roomClient);
                    rl.Children.Add(peopleView,
                        Constraint.Constant(0),
                        Constraint.Constant(yPos),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            // The height is the parent height minus the toolbar offset, so the
                            // panel fills the rest of the page.
                            return (parent.Height - yPos);
                        })
                    );
                }
                else
                {
                    peopleView.IsVisible = (!peopleView.IsVisible);
                    if (peopleView.IsVisible)
                    {
                        // The panel is raised on each show so it draws above views added after it.
                        rl.RaiseChild(peopleView);
                    }
                }
            }
        }

        async void OnSettingsClicked(object sender, EventArgs e)
        {
            if (chatView != null && chatView.IsVisible)
            {
                chatView.IsVisible = false;
            }
            if (peopleView != null && peopleView.IsVisible)
            {
                peopleView.IsVisible = false;
            }
            if (contentView != null && contentView.IsVisible)
            {
                contentView.Close();
            }
            // The settings page is pushed only if it is not already current. The hands-up and
            // info-message views are moved onto it, and its Disappearing event is wired to restore
            // them.
            if (((NavigationPage)App.Current.MainPage).CurrentPage.GetType().Name != typeof(Settings).Name)
            {
                // onChildPageClosed uses this flag to apply a pending video-resolution toggle once
                // settings close.
                m_showingSettingsPage = true;
                m_settings.addView(m_handsUpView);
                m_settings.addView(m_infoMsgLayout);
                // Removed first, so that however often settings open, each close runs it once.
                m_settings.Disappearing -= onChildPageClosed;
                m_settings.Disappearing += onChildPageClosed;
                m_settings.SetNetProtocols(roomClient.HaveUDP(), roomClient.HaveTCP(), roomClient.HaveP2P());
                m_settings.updatePermissions();
                await App.Current.MainPage.Navigation.PushAsync(m_settings);

				// On these headsets the inventory buttons are removed from the toolbar after
				// settings open.
				if (App.IsRunningOnHMT(App.s_userRecord) || App.IsRunningOnDigiLens(App.s_userRecord))
				{
					m_toolbar?.RemoveInvButtons();
				}
			}
        }

        public void OnOculusData(ObjectMsg m)
        {
        }

        public void updateSettings()
        {
            if (m_settings != null)
            {
                if (roomClient != null)
                {
                    m_settings.SetNetProtocols(roomClient.HaveUDP(), roomClient.HaveTCP(), roomClient.HaveP2P());
                }
            }
        }
        private void OnChatButtonClicked(object sender, EventArgs e)
        {
            if (contentView != null && contentView.IsVisible)
            {
                contentView.Close();
            }
            if (peopleView != null && peopleView.IsVisible)
            {
                peopleView.IsVisible = false;
            }
            var rl = Content as RelativeLayout;
            if (rl != null)
            {
                if (chatView == null)
                {
                    double yPos = 0.0;
                    if (m_toolbar != null)
                    {
                        yPos = m_toolbar.Height;
                    }
                    // The chat panel is built lazily on first open and then only toggled. It
                    // scrolls to the end each time it becomes visible.
                    chatView = new ChatView(roomClient.chatModel, roomClient);
                    rl.Children.Add(chatView,
                        Constraint.Constant(0),
                        Constraint.Constant(yPos),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return (parent.Height - yPos);
                        })
                    );
                    chatView.DelayScrollToEnd();
                }
                else
                {
                    chatView.IsVisible = (!chatView.IsVisible);
                    if (chatView.IsVisible)
                    {
                        chatView.DelayScrollToEnd();
                        rl.RaiseChild(chatView);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is restored while the app is in the background.
        /// </summary>
        void onChildPageClosed(object sender, EventArgs args)
        {
            if (!App.IsAppInForeground)
            {
                return;
            }
            // Content-panel closes do not re-add these two views here; they are restored only when
            // a page such as settings closes.
            if (!(sender is ContentItemView))
            {
                addView(m_handsUpView);
                addView(m_infoMsgLayout);
            }
            if (m_showingSettingsPage)
            {
                // A resolution change made in settings takes effect only by switching the camera
                // off and on again. This is skipped if the camera is off, and the pending flag is
                // cleared either way.
                if (m_toggleVideoOnOff)
                {
                    if (RoomState.IsCameraOn)
                    {
                        Logger.DLog("toggling video resolution:" + m_isVideoLargeResolutionEnabled);
                        turnCameraOnOff(false); //turn off current video
                        turnCameraOnOff(true); //turn on new resolution video
                    }
                    m_toggleVideoOnOff = false;
                }
                m_showingSettingsPage = false;
            }
            if (m_showingContentPage)
            {
                // The content panel took ownership of the whiteboard and table as thumbnails, so
                // fresh instances are built and all shared views are added back onto the page.
                RelativeLayout rl = (RelativeLayout)Content;
                ShowWhiteboard(false);
                contentView.removeView(whiteboard);
                whiteboard = new Whiteboard.Whiteboard(roomClient, Color.White) {
                    IsVisible = false
                };
                var tapWhiteBoard = new TapGestureRecognizer();
                tapWhiteBoard.Tapped += (s, e) => OnWhiteBoardTapped(s, e);
                whiteboard.m_surface.GestureRecognizers.Add(tapWhiteBoard);
                whiteboard.Handler = new PinchPanHelper(this,whiteboard.m_surface); 

                whiteboard.listener += MessageFromWhiteboardView;
                addView(whiteboard);
                // The new whiteboard is lowered so it draws behind the other page children.
                rl.LowerChild(whiteboard);

                ShowTable(false);
                contentView.removeView(m_table);
                m_table = null;
                m_table = new Table(this, roomClient) {
                    IsVisible = false
                };
                var tapTable = new TapGestureRecognizer();
                tapTable.Tapped += (s, e) => OnViewTapped(s, e);
                m_table.GestureRecognizers.Add(tapTable);
                m_table.listener += MessageFromTableView;

                addView(m_notes);
                addView(m_unknownContent);
                addView(m_hostedVideo);
                addView(taskView);
                addView(m_timerView);
                addView(m_leftTimerView);
                addView(m_table);
                addView(m_surveyView);
                addView(m_leftSurveyView);
                addView(m_profileView);
                addView(m_urlView);
                m_showingContentPage = false;
                var cid = roomClient.GetCenterContentID();
                // Center content takes priority. If there is none, the left item found leaves
                // thumbnail mode for whichever view owns it.
                if (cid == Guid.Empty)
                {
                    cid = roomClient.GetLeftContentID();
                    if (cid != Guid.Empty)
                    {
                        if (m_leftTimerView.HasTimerInfo(cid))
                        {
                            m_leftTimerView.ThumbnailMode = false;
                        }
                        else if (m_leftSurveyView.HasSurveyItem(cid))
                        {
                            m_leftSurveyView.ThumbnailMode = false;

                        }
                        else if (m_profileView.HasItem(cid))
                        {
                            m_profileView.ThumbnailMode = false;
                        }
                    }
                }
                // With no content selected at all, the videos are laid out instead.
                if (cid != Guid.Empty)
                {
                    roomClient.SetCurrentContentItem(cid);
                }
                else
                {
                    LayoutVideos();
                }
                // The handler is unsubscribed before the reference is dropped, so a later close of
                // this panel cannot run this restore twice.
                contentView.Closed -= onChildPageClosed;
                contentView = null;
            }
        }

        private void OnContentButtonClicked(object sender, EventArgs e)
        {
            if (chatView != null && chatView.IsVisible)
            {
                chatView.IsVisible = false;
            }
            if (peopleView != null && peopleView.IsVisible)
            {
                peopleView.IsVisible = false;
            }
            var c = Content;
            RelativeLayout rl = c as RelativeLayout;
            if (rl != null)
            {
                if (contentView == null)
                {
                    // Set before the panel is built so onChildPageClosed knows to rebuild the
                    // content views.
                    m_showingContentPage = true;
                    contentView = new ContentItemView(roomClient);
                    double yPos = 0.0;
                    if (m_toolbar != null)
                    {
                        yPos = m_toolbar.Height;
                    }
                    rl.Children.Add(contentView,
                        Constraint.Constant(0),
                        Constraint.Constant(yPos),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return parent.Width;
                        }),
                        Constraint.RelativeToParent((parent) =>
                        {
                            return (parent.Height - yPos);
                        })
                    );
                    // We will bring back the whiteboard and the task list in the ContentItemView
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        floatingViews.Remove(whiteboard);
                        floatingViews.Remove(m_table);

                        ShowWhiteboard(false);

                        rl.Children.Remove(whiteboard);
                        // The listener is detached before the table is dropped, so the old
                        // instance no longer forwards taps.
                        m_table.listener -= MessageFromTableView;

                        rl.Children.Remove(m_table);
                        if (whiteboard != null)
                        {
                            whiteboard.Dispose();
                        }
                        whiteboard = null;
                        m_table = null;

                        whiteboard = new Whiteboard.Whiteboard(roomClient, Color.White)
                        {
                            IsVisible = false
                        };

                        m_table = new Table(this, roomClient);
                        m_table.IsVisible = false;
                        contentView.addView(m_table, Width, Height, true);
                        m_table.SetThumbnailMode(true);
                        contentView.addView(m_timerView, Width, Height, true);
                        m_timerView.ThumbnailMode = true;
                        contentView.addView(taskView, Width, Height, true);
                        taskView.SetThumbnailMode(true);

                        //Notes
                        contentView.addView(m_notes, Width, Height, true);
                        m_notes.SetThumbnailMode(true);

                        // UnknownContent
                        contentView.addView(m_unknownContent, Width, Height, true);
                        m_unknownContent.SetThumbnailMode(true);
						
	                    // Hosted Video
                        contentView.addView(m_hostedVideo, Width, Height, true);
                        m_hostedVideo.SetThumbnailMode(true);

                        // whiteboard
                        contentView.addView(whiteboard, Width, Height, true);
                        whiteboard.ThumbMode(true);

                        contentView.addView(m_urlView, Width, Height, true);
                        m_urlView.SetThumbnailMode(true);
                        contentView.addView(m_surveyView, Width, Height, true);
                        m_surveyView.ThumbnailMode = true;
                        contentView.addView(m_leftSurveyView, Width, Height, true);
                        m_leftSurveyView.ThumbnailMode = true;
                        contentView.addView(m_profileView, Width, Height, true);
                        m_profileView.ThumbnailMode = true;
                        contentView.addView(m_leftTimerView, Width, Height, true);
                        m_leftTimerView.ThumbnailMode = true;

                        // Closing the panel runs onChildPageClosed, which moves the views back
                        // onto the page.
                        contentView.Closed += onChildPageClosed;




                        var cid = roomClient.GetCenterContentID();
                        if (cid == Guid.Empty)
                        {
                            cid = roomClient.GetLeftContentID();
                        }
                        if (cid != Guid.Empty)
                        {
                            roomClient.SetCurrentContentItem(cid);
                        }
                        contentView.doLayout();
                    });
                }
                else
                {
                    contentView.Close();
                }
            }
        }
        private void OnCloseVRG()
        {
            Logger.DLog("RoomPage.OnCloseVRG()");
            // On Android the whole app exits; on other platforms the user is only logged out.
            if (Device.RuntimePlatform == Device.Android)
            {
                (Xamarin.Forms.Application.Current as App).exitApplication();
            }
            else
            {
                (Xamarin.Forms.Application.Current as App).LogOut();
            }
        }

        public void CloseRoom(bool clearRoomState=true)
        {
            OnBackButtonClicked(clearRoomState);
        }

        async void OnBackButtonClicked(bool clearRoomState=true)
        {
            Logger.DLog("RoomPage.OnBackButtonClicked(): exit code = {0}", m_exitCode);
            (Xamarin.Forms.Application.Current as App).SetRoomExitReason(m_exitCode);
            // A logout exit keeps snapshot and room state. Every other exit clears snapshots, and
            // also room state unless the caller opts out.
            if (m_exitCode != RoomExitCode.EXIT_LOGOUT) { 
                SnapshotUpload.Instance.Clear();
                if(clearRoomState)
                    RoomState.Clear();
            }

            if (m_dlgYesNo != null)
            {
                onYesNoShow(false);
            }
            m_yesNoPollRunning = false;

            m_videoToolbar.IsVisible = false;
            m_autoStartVideo = false;
            m_autoStartVideoFirstTime = true;
            // Recording and screen sharing are stopped before the page is popped, so their
            // shutdown still has a live page and client.
            if (m_iAmRecording && roomClient != null)
            {
                OnStopRecordingButtonClicked();
            }

            // HMT code snippet: When exiting room also pause video if playing
            if (m_videoFileView != null)
            {
                Logger.DLog("pausing video since exiting room");
                m_videoFileView.PauseVideo(this, new EventArgs());
            }

            // User selected "Leave Room" while screen is being shared, stop sharing (which will also stop Oculus capture)
            if (m_isSharingScreen)
            {
                OnShareScreen(false);
            }

            // If another room page is found under this one after the pop, it is popped as well, so
            // the user never lands on a stale room.
            if ( await (Xamarin.Forms.Application.Current as App).PopOrRemoveCurrentPageAsync() )
            {
                if ( ((NavigationPage)App.Current.MainPage).CurrentPage.GetType() == typeof(RoomPage))
                {
                    Logger.DLog("ERROR: RoomPage.OnBackButtonClicked(): after pop, there is another room page under this one. pop it off.");
                    await (Xamarin.Forms.Application.Current as App).PopOrRemoveCurrentPageAsync();
                }
            }

            // The room-exit message is sent after navigation and before Dispose, since Dispose may
            // release the client.
            if (roomClient != null )
            {
                Logger.DLog("Exiting room. Code: {0}", m_exitCode);
                roomClient.sendRoomExit(roomClient.userRecord.logonToken, m_exitCode);
            }

            Dispose();
        }

        /// <summary>
        /// App shutdown path. State is always cleared regardless of the exit code, recording is
        /// stopped by a direct message instead of the UI handler, and no navigation takes place.
        /// </summary>
        public void PrepareToExitApp()
        {
            Logger.DLog("RoomPage.PrepareToExitApp: exit code = {0}", m_exitCode);
            (Xamarin.Forms.Application.Current as App).SetRoomExitReason(m_exitCode);

            SnapshotUpload.Instance.Clear();
            RoomState.Clear();

            if (m_iAmRecording && roomClient != null)
            {
                roomClient.sendStopRecording(m_recordingTitle);
            }

            if (roomClient != null )
            {
                Logger.DLog("RoomPage.PrepareToExitApp: Exiting room. Code: {0}", m_exitCode);
                roomClient.sendRoomExit(roomClient.userRecord.logonToken, m_exitCode);
            }

            Dispose();
        }


        void EnableNextViewButton(int viewCount)
        {
            // The next-view button is shown only when at least two views exist to switch between.
            if (viewCount < 2)
            {
                m_buttonNextView.IsVisible = false;
            }
            else
            {
                m_buttonNextView.IsVisible = true;
            }
        }
        /// <summary>
        /// Switch to next Content that's floating
        /// </summary>
        void OnNextViewButtonClicked()
        {
            var j = floatingViews.Count;
            // With zero or one floating view there is nothing to cycle to, so the fullscreen
            // widget is left unchanged.
            if (j <= 1)
                return;

            View next = null;
            // Walks the list backwards to find the fullscreen view and picks the entry just before
            // it, wrapping from index 0 to the last entry. With three views [A,B,C] and C
            // fullscreen, next is B; with A fullscreen, next is C. If the fullscreen view is not
            // in the list, next stays null and that null is passed on.
            for (int i = j - 1; i >= 0; i--)
            {
                if (floatingViews[i] == m_fullscreenView)
                {
                    if(i == 0)
                    {
                        next = floatingViews[j-1];
                    }
                    else
                    {
                        next = floatingViews[i - 1];
                    }
                    break;
                }
            }
            SetFullScreenWidget(next);
        }
    }
}
