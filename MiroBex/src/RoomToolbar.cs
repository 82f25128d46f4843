using Base;
using static Base.Util;
using MyRoomUtil;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MiroBex
{
    public class RoomToolbar : ContentView, IKeysGesturesHandler, IDisposable
    {
        /// <summary>
        /// One voice command is built per entry when the toolbar is constructed, so changing these
        /// arrays later has no effect.
        /// </summary>
        public string[] ZOOMLEVELS = new string[5] { MiroBex.Resx.VoiceCommands.VC_One, MiroBex.Resx.VoiceCommands.VC_Two, MiroBex.Resx.VoiceCommands.VC_Three, MiroBex.Resx.VoiceCommands.VC_Four, MiroBex.Resx.VoiceCommands.VC_Five };
        public string[] MICLEVELS = new string[4] { MiroBex.Resx.VoiceCommands.VC_TwentyFive, MiroBex.Resx.VoiceCommands.VC_Fifty, MiroBex.Resx.VoiceCommands.VC_SeventyFive, MiroBex.Resx.VoiceCommands.VC_OneHundred };

        private List<Button> m_camInvButtons = new List<Button>();
        private List<Button> m_tabOrder = new List<Button>();
        /// <summary>
        /// -1 means no toolbar button has been given focus yet.
        /// </summary>
        private int m_tabIndexInFocus = -1;

        private bool m_showMetrics;
        private StackLayout m_toolbarLayout;
        private Button m_buttonBack;
        private Button m_buttonStatus;
        private bool m_p2pMode;
        private Label m_p2pStatus;
        private Button m_buttonMic;
        private Button m_buttonSpeaker;
        private Button m_buttonCamera;
        private Button m_buttonVisionAR;
        private Button m_buttonQRCodeReader;
        private Button m_buttonStartRecording;
        private Button m_buttonPauseRecording;
        private Button m_buttonStopRecording;
        private Button m_buttonMore;
        private Label m_labelRoomName;
        private Label m_labelRoomPeopleCnt;
        private Button m_buttonSpeechRecognition;
        private StackLayout m_invButtonStackLayout;
        private Button m_invButtonSnapshot;
        private Button m_invButtonCloseVRG;
        private Button m_invButtonQuickKey;
        private Button m_invButtonAbout;
        private Button m_invButtonUploadLogs;
        private Button m_invButtonSettings;
        private Button m_invButtonChatSound;
        private Button m_invButtonResolution;
        private Button m_invButtonSpeakerphone;
        private Button m_invButtonNetworkHealth;
        private Button m_invButtonToggleChat;
        private Button m_invButtonToggleTranslate;
        private Button m_invButtonToggleFlash;
        private Button m_invButtonStartRecording;
        private Button m_invButtonToggleSnapshot;
        private Button m_invButtonCloseContent;
        private Button m_invButtonFaceBlurring;
        private Button m_invButtonScanQr;
        private Button m_invButtonOpenContent;
        private Button m_invButtonNextSlide;
        private Button m_invButtonPreviousSlide;
        private Button m_invButtonMaximizeVideo;
        private Button m_invButtonMinimizeVideo;
        private Button m_invButtonOpenAbout;
        private Button m_buttonCall;

        public EventHandler SpeechRecognitionClicked;
        public EventHandler OpenContentClicked;
        public EventHandler NextSlideClicked;
        public EventHandler PreviousSlideClicked;

        public EventHandler<WindowStateEventArgs> ChangeVideoWindowStateClicked;

        public class WindowStateEventArgs : EventArgs
        {
            public bool isMaximized;
        }

        public RoomToolbar(UserRecord userRecord)
        {
            // The base size is 40 on the first platform and 36 on the others. Adding 4 for touch
            // gives square buttons of 44x44 or 40x40, because the height uses the same value as
            // the width.
            double sizeInPixels = DeviceUtils.OnPlatform(40.0, 36.0, 36.0);
            double extraSpaceForTouch = 4.0;
            double sizeiInPixelsPlusExtraSpaceForTouch = sizeInPixels + extraSpaceForTouch;
            double sizeWithBottomPadding = sizeiInPixelsPlusExtraSpaceForTouch;

            BaseDevice.CreateNewInstance();

            m_buttonBack = new Button
            {
                ImageSource = "backWhite.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.Transparent,
                StyleId = MiroBex.Resx.VoiceCommands.VC_CloseRoom};
            m_buttonBack.Clicked += OnButtonBackClicked;
            if (App.isAndroidVersion40x(userRecord))
            {
                m_buttonBack.IsVisible = false;
            }


            m_p2pStatus = new Label
            {
                Text = "p2p",
                TextColor = Color.White,
                FontSize = DeviceUtils.OnPlatform(
                Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Device.GetNamedSize(NamedSize.Small, typeof(Label))),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
            };

            // The p2p label stays hidden until both OnP2Pstatus and EnableHealthMeter turn it on.
            m_p2pStatus.IsVisible = false;
            m_p2pMode = false;

            m_buttonSpeechRecognition = new Button
            {
                ImageSource = "speechRecognition.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.Transparent
            };
            m_buttonSpeechRecognition.Clicked += OnButtonSpeechRecognitionClicked;
            m_buttonSpeechRecognition.IsVisible = false;

            m_buttonStatus = new Button
            {
                ImageSource = "bars5.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.Transparent
            };

            m_buttonMic = new Button
            {
                ImageSource = "micOff.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.Transparent,
                StyleId = MiroBex.Resx.VoiceCommands.VC_ToggleMic
            };
            m_buttonMic.Clicked += OnButtonMicClicked;

            m_buttonSpeaker = new Button
            {
                ImageSource = "speakerOff.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.Transparent,
                StyleId = MiroBex.Resx.VoiceCommands.VC_ToggleSpeaker,
            };
            m_buttonSpeaker.Clicked += OnButtonSpeakerClicked;

            // A fixed 40x40 size with corner radius 20 makes the call button a circle. It is
            // hidden unless the room type below makes it visible.
            m_buttonCall = new Button
            {
                ImageSource = "call.png",
                WidthRequest = 40,
                HeightRequest = 40,
                CornerRadius = 20,
                IsVisible = false,
                BackgroundColor = Color.FromHex("00b388")
            };

            m_buttonCall.Clicked += OnButtonCallClicked;

            // Endpoint rooms replace mic and speaker with the call button. The Show and Hide
            // methods can change this later.
            if (userRecord.roomType == RoomType.EndPoint)
            {
                m_buttonMic.IsVisible = false;
                m_buttonSpeaker.IsVisible = false;
                m_buttonCall.IsVisible = true;
            }


            m_buttonCamera = new Button
            {
                ImageSource = "cameraOff.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.Transparent,
                StyleId = MiroBex.Resx.VoiceCommands.VC_ToggleCamera
            };
            m_buttonCamera.Clicked += OnButtonCameraClicked;

            m_buttonVisionAR = new Button
            {
                ImageSource = "visionAROff.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.Transparent
            };
            m_buttonVisionAR.Clicked += OnVisionARButtonClicked;
            m_buttonVisionAR.IsVisible = false;

            m_buttonQRCodeReader = new Button
            {
                ImageSource = "qr.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.Transparent,
            };
            m_buttonQRCodeReader.Clicked += OnQRCodeReaderButtonClicked;
            m_buttonQRCodeReader.IsVisible = false;

            m_buttonStartRecording = new Button
            {
                ImageSource = "rnp_start.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.FromRgba(204, 0, 0, 175)
            };
            m_buttonStartRecording.Clicked += OnButtonStartRecordingClicked;
            m_buttonStartRecording.IsVisible = false;

            m_buttonPauseRecording = new Button
            {
                ImageSource = "rnp_pause.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.FromRgba(204, 0, 0, 175),
                StyleId = MiroBex.Resx.VoiceCommands.VC_PauseRecording
            };
            m_buttonPauseRecording.Clicked += OnButtonPauseRecordingClicked;
            m_buttonPauseRecording.IsVisible = false;

            m_buttonStopRecording = new Button
            {
                ImageSource = "rnp_stop.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.FromRgba(204, 0, 0, 175),
                StyleId = MiroBex.Resx.VoiceCommands.VC_StopRecording
            };
            m_buttonStopRecording.Clicked += OnButtonStopRecordingClicked;
            m_buttonStopRecording.IsVisible = false;

            // Voice-command buttons are 1x1 and transparent, so they take no visible room. The
            // command text is kept in StyleId, and that text is what the command is matched
            // against.
            m_invButtonStartRecording = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_StartRecording)
            };
            m_invButtonStartRecording.Clicked += OnButtonStartRecordingClicked;

            m_invButtonSnapshot = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_TakeSnapshot)
            };
            m_invButtonSnapshot.Clicked += OnButtonSnapshotClicked;
            // Buttons in this list are shown only while the camera is on. SetCamera updates all of
            // them together.
            m_camInvButtons.Add(m_invButtonSnapshot);


            m_invButtonToggleSnapshot = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_ToggleSnapshotSize)
            };
            m_invButtonToggleSnapshot.Clicked += OnButtonToggleSnapshotClicked;
            m_camInvButtons.Add(m_invButtonToggleSnapshot);


            m_invButtonCloseVRG = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_CloseVRG)
            };
            m_invButtonCloseVRG.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<RoomToolbar>(this, "CloseVRGButtonClicked"); });


            m_buttonMore = new Button
            {
                ImageSource = "more.png",
                WidthRequest = sizeiInPixelsPlusExtraSpaceForTouch,
                HeightRequest = sizeWithBottomPadding,
                BackgroundColor = Color.Transparent,
                StyleId = MiroBex.Resx.AppResources.Voice_MoreMenu
            };
            m_buttonMore.Clicked += OnButtonMoreClicked;

            m_invButtonQuickKey = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_QuickKey)
            };
            m_invButtonQuickKey.Clicked += OnButtonQuickKeyClicked;

            m_invButtonAbout = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_About)
            };
            m_invButtonAbout.Clicked += OnButtonAboutClicked;

            m_invButtonUploadLogs = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_UploadLogs)
            };
            m_invButtonUploadLogs.Clicked += OnButtonUploadLogsClicked;

            m_invButtonSettings = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_Settings)
            };
            m_invButtonSettings.Clicked += OnButtonSettingsClicked;

            m_invButtonCloseContent = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_CloseContent)
            };
            m_invButtonCloseContent.Clicked += OnButtonCloseContentClicked;

            m_invButtonResolution = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_ToggleResolution)
            };
            m_invButtonResolution.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<RoomToolbar>(this, "ToggleResolution"); });
            m_camInvButtons.Add(m_invButtonResolution);

            m_invButtonChatSound = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_ToggleChatSound)
            };
            m_invButtonChatSound.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<RoomToolbar>(this, "ToggleChatSound"); });

            m_invButtonSpeakerphone = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_ToggleSpeakerPhone)
            };
            m_invButtonSpeakerphone.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<RoomToolbar>(this, "ToggleSpeakerPhone"); });

            m_invButtonNetworkHealth = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_ToggleNetworkHealth)
            };
            m_invButtonNetworkHealth.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<RoomToolbar>(this, "ToggleNetworkHealth"); });

            m_invButtonToggleChat = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_ToggleChat)
            };
            // MessagingCenter matches subscribers by sender type as well as message name. Messages
            // sent as View reach only subscribers that registered with View, and messages sent as
            // RoomToolbar reach only those that registered with RoomToolbar.
            m_invButtonToggleChat.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<View>(this, "ChatClicked"); });

            m_invButtonToggleTranslate = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_ToggleTranslate)
            };
            m_invButtonToggleTranslate.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<View>(this, "TranslateClicked"); });

            m_invButtonToggleFlash = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.VoiceCommands.VC_ToggleFlash)
            };
            m_invButtonToggleFlash.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<View>(this, "CameraFlashClicked"); });
            m_camInvButtons.Add(m_invButtonToggleFlash);

            m_invButtonFaceBlurring = new Button
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.AppResources.Voice_ToggleFaceBlurring)
            };
            m_invButtonFaceBlurring.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<RoomToolbar>(this, "ToggleFaceBlurring"); });
            m_camInvButtons.Add(m_invButtonFaceBlurring);

            m_invButtonScanQr = new Button()
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.AppResources.Label_ScanQrCode)
            };
            // This sends the same message as the visible QR button, so one subscriber handles both
            // the voice command and the tap.
            m_invButtonScanQr.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<RoomToolbar>(this, "QRCodeReaderButtonClicked"); });

            m_invButtonOpenContent = new Button()
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.AppResources.Voice_OpenContent)
            };
            m_invButtonOpenContent.Clicked += new EventHandler((s, e) => { Logger.DLog("m_invButtonOpenContent clicked"); OpenContentClicked?.Invoke(this, new EventArgs()); });

            m_invButtonNextSlide = new Button()
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.AppResources.Voice_NextSlide)
            };
            m_invButtonNextSlide.Clicked += new EventHandler((s, e) => { Logger.DLog("m_invButtonNextSlide clicked"); NextSlideClicked?.Invoke(this, new EventArgs()); });

            m_invButtonPreviousSlide = new Button()
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.AppResources.Voice_PreviousSlide)
            };
            m_invButtonPreviousSlide.Clicked += new EventHandler((s, e) => { Logger.DLog("m_invButtonPreviousSlide clicked"); PreviousSlideClicked?.Invoke(this, new EventArgs()); });

            m_invButtonMaximizeVideo = new Button()
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.AppResources.Voice_MaximizeVideo)
            };
            m_invButtonMaximizeVideo.Clicked += new EventHandler((s, e) => { Logger.DLog("m_invButtonMaximizeVideo clicked"); ChangeVideoWindowStateClicked?.Invoke(this, new WindowStateEventArgs { isMaximized = true }); });

            m_invButtonMinimizeVideo = new Button()
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.AppResources.Voice_MinimizeVideo)
            };
            m_invButtonMinimizeVideo.Clicked += new EventHandler((s, e) => { Logger.DLog("m_invButtonMinimizeVideo clicked"); ChangeVideoWindowStateClicked?.Invoke(this, new WindowStateEventArgs { isMaximized = false }); });


            // This reuses the About handler, so both voice commands send the same message.
            m_invButtonOpenAbout = new Button()
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                StyleId = VoiceCommandMgr.buildCmdNoNumber(MiroBex.Resx.AppResources.Voice_OpenAbout)
            };
            m_invButtonOpenAbout.Clicked += OnButtonAboutClicked;

            m_labelRoomName = new Label
            {
                TextColor = Color.White,
                FontSize = DeviceUtils.OnPlatform(
                Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Device.GetNamedSize(NamedSize.Small, typeof(Label))),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            m_labelRoomName.IsVisible = false;

            m_labelRoomPeopleCnt = new Label
            {
                TextColor = Color.White,
                FontSize = DeviceUtils.OnPlatform(
                Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Device.GetNamedSize(NamedSize.Micro, typeof(Label))),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            m_labelRoomPeopleCnt.IsVisible = false;

            // Alpha 102 of 255 gives a grey that is about 40% opaque. The check below makes the
            // background fully transparent instead.
            BackgroundColor = Color.FromRgba(84, 84, 84, 102);

            if (App.IsRunningOnDigiLens(App.s_userRecord))
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0);
            }

            var invButtonStackLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children ={ m_invButtonCloseVRG, m_invButtonQuickKey, m_invButtonAbout,
                m_invButtonUploadLogs, m_invButtonSettings, m_invButtonCloseContent,
                m_invButtonSnapshot, m_invButtonToggleSnapshot, m_invButtonResolution,
                m_invButtonChatSound, m_invButtonSpeakerphone, m_invButtonNetworkHealth,
                m_invButtonToggleChat, m_invButtonToggleTranslate, m_invButtonToggleFlash,
                m_invButtonStartRecording, m_invButtonFaceBlurring, m_invButtonScanQr,
                m_invButtonOpenContent, m_invButtonNextSlide, m_invButtonPreviousSlide,
                m_invButtonMaximizeVideo, m_invButtonMinimizeVideo, m_invButtonOpenAbout
                }
            };
            m_invButtonStackLayout = invButtonStackLayout;
            // buttons for voice mapping for mic sensitivity
            // index is 0-based
            for (int j = 0; j < MICLEVELS.Length; j++)
            {
                string vc = string.Format(MiroBex.Resx.VoiceCommands.VC_MicLevel, MICLEVELS[j]);
                vc = VoiceCommandMgr.buildCmdNoNumber(vc);
                var invButtonMicLevel = new Button
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = vc
                };
                // The level is copied into a local inside the loop so each lambda captures its own
                // value. With four entries the commands send levels 1, 2, 3, 4. Capturing j itself
                // would make every button send 5, because j is 4 when the loop ends.
                var micLevel = j + 1;
                invButtonMicLevel.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<RoomToolbar, int>(this, "MicLevelCmd", micLevel); });
                invButtonStackLayout.Children.Add(invButtonMicLevel);
            }

            // buttons for voice mapping for Zoom
            // index is 0-based
            for (int i = 0; i < ZOOMLEVELS.Length; i++)
            {
                string vc = string.Format(MiroBex.Resx.VoiceCommands.VC_ZoomLevel, ZOOMLEVELS[i]);
                vc = VoiceCommandMgr.buildCmdNoNumber(vc);

                var invButtonZoomLevel = new Button
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = vc
                };
                // Zoom commands send levels 1 to 5. Unlike the mic buttons, they join the
                // camera-only list, so SetCamera shows and hides them.
                var zmLevel = i + 1;
                invButtonZoomLevel.Clicked += new EventHandler((s, e) => { MessagingCenter.Send<RoomToolbar, int>(this, "ZoomVoiceCmd", zmLevel); });
                invButtonStackLayout.Children.Add(invButtonZoomLevel);
                m_camInvButtons.Add(invButtonZoomLevel);
            }

            var toolbarLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0),
                Spacing = 8,
                Children =
                {
                    m_buttonBack, m_buttonStatus, m_p2pStatus,
                    new StackLayout
                    {
                        Padding = new Thickness(0),
                        Spacing = 0,
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Children = { m_labelRoomName, m_labelRoomPeopleCnt }
                    },
                    new StackLayout
                    {
                        Padding = new Thickness(0),
                        Spacing = 10,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        Children =
                        {
                            m_buttonSpeechRecognition, m_buttonStartRecording, m_buttonPauseRecording, m_buttonStopRecording,
                            m_buttonCall, m_buttonMic, m_buttonSpeaker, m_buttonQRCodeReader, m_buttonVisionAR, m_buttonCamera, m_buttonMore
                        }
                    }
                }
            };

            m_toolbarLayout = toolbarLayout;
            Content = m_toolbarLayout;

            // These calls run after the camera-only list is complete. SetCamera(false) hides those
            // voice buttons, so camera voice commands are off until the camera is reported on.
            SetMic(false);
            SetSpeaker(false);
            SetCamera(false, true);

            // The tab order follows the on-screen order: the back button, then the right-hand
            // group from left to right. The status meter and the labels are not in it.
            m_tabOrder.Clear();
            m_tabOrder.Add(m_buttonBack);
            m_tabOrder.Add(m_buttonSpeechRecognition);
            m_tabOrder.Add(m_buttonStartRecording);
            m_tabOrder.Add(m_buttonPauseRecording);
            m_tabOrder.Add(m_buttonStopRecording);
            m_tabOrder.Add(m_buttonCall);
            m_tabOrder.Add(m_buttonMic);
            m_tabOrder.Add(m_buttonSpeaker);
            m_tabOrder.Add(m_buttonQRCodeReader);
            m_tabOrder.Add(m_buttonVisionAR);
            m_tabOrder.Add(m_buttonCamera);
            m_tabOrder.Add(m_buttonMore);

        }

        //*************************************************************
        // Destructor
        //*************************************************************
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RoomToolbar()
        {
            Base.DisposeUtils.LogUndisposed(this);

            // On the finalizer path isDisposing is false, so nothing is released here beyond the
            // logging above.
            Dispose(false);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // Only an explicit Dispose detaches the handlers and clears these fields. After that,
            // any member that uses these buttons throws NullReferenceException, so nothing may be
            // called on the toolbar once it is disposed.
            if (isDisposing)
            {
                if (m_buttonMic != null) { m_buttonMic.Clicked -= OnButtonMicClicked; m_buttonMic = null; }
                if (m_buttonSpeaker != null) { m_buttonSpeaker.Clicked -= OnButtonSpeakerClicked; m_buttonSpeaker = null; }
                if (m_buttonCamera != null) { m_buttonCamera.Clicked -= OnButtonCameraClicked; m_buttonCamera = null; }
                if (m_buttonBack != null) { m_buttonBack.Clicked -= OnButtonBackClicked; m_buttonBack = null; }
                if (m_buttonVisionAR != null) { m_buttonVisionAR.Clicked -= OnVisionARButtonClicked; m_buttonVisionAR = null; }
                if (m_buttonQRCodeReader != null) { m_buttonQRCodeReader.Clicked -= OnQRCodeReaderButtonClicked; m_buttonQRCodeReader = null; }
            }
        }

        public void OnP2Pstatus(bool on)
        {
            m_p2pMode = on;

            // The p2p label needs both p2p mode and the health meter. EnableHealthMeter applies
            // the same rule when metrics are turned on or off.
            if (on && m_showMetrics)
                m_p2pStatus.IsVisible = true;
            else
                m_p2pStatus.IsVisible = false;
        }
        // Orientation
        public void SetOrientation(bool isLandscapeOrientation)
        {
            bool val = true;
            // The room labels are hidden only on a phone in portrait. Until this method runs, they
            // keep the hidden state set in the constructor.
            if (Device.Idiom == TargetIdiom.Phone && isLandscapeOrientation == false)
                val = false;
#pragma warning disable CS0618
            m_labelRoomName.IsVisible = val;
            m_labelRoomPeopleCnt.IsVisible = val;
#pragma warning restore CS0618
        }

        void OnButtonMicClicked(object sender, EventArgs e)
        {
            Logger.DLog("RoomToolbar.OnButtonMicClicked");
            MessagingCenter.Send(this, "MicButtonClicked");
        }

        void OnButtonSpeakerClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "SpeakerButtonClicked");
        }

        void OnButtonCallClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "CallButtonClicked");
        }

        public void OnQRCodeReaderButtonClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "QRCodeReaderButtonClicked");
        }

        public void OnVisionARButtonClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "VisionARButtonClicked");
        }

        void OnButtonCameraClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "CameraButtonClicked");
        }

        void OnButtonStartRecordingClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "StartRecordingButtonClicked");
        }

        void OnButtonPauseRecordingClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "PauseRecordingButtonClicked");
        }

        void OnButtonStopRecordingClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "StopRecordingButtonClicked");
        }

        void OnButtonBackClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "BackButtonClicked");
        }

        void OnButtonMoreClicked(object sender, EventArgs e)
        {
            // The bounds are taken before Unfocus and sent with the message so the receiver can
            // place the menu. They are relative to the button's parent layout.
            var boundingBox = m_buttonMore.Bounds;
            m_buttonMore.Unfocus();

            MessagingCenter.Send(this, "MoreButtonClicked", boundingBox);
        }

        void OnButtonQuickKeyClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "QuickKeyButtonClicked");
        }

        void OnButtonAboutClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "AboutButtonClicked");
        }

        void OnButtonUploadLogsClicked(object sender, EventArgs e)
        {
            // Subscribers must use this exact message string.
            MessagingCenter.Send(this, "UplaodLogsClicked");
        }

        void OnButtonSettingsClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "SettingsClicked");
        }

        void OnButtonCloseContentClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "CloseContentClicked");
        }

        void OnButtonSnapshotClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send<View>(this, "SnapVideoClicked");
        }

        void OnButtonToggleSnapshotClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send<View>(this, "ToggleSnapshotSize");
        }


        public void SetRoomName(string name)
        {
            m_labelRoomName.Text = name;
        }

        public void SetRoomPeopleCount(int count)
        {
            m_labelRoomPeopleCnt.Text = string.Format(MiroBex.Resx.AppResources.Label_RoomPeopleCount, count);
        }

        // Mic / Speaker / Camera
        public void HideCameraButton()
        {
            m_buttonCamera.IsVisible = false;
        }

        public void ShowVisionARbutton()
        {
            m_buttonVisionAR.IsVisible = true;
        }

        public void ShowQRCodeButton()
        {
            m_buttonQRCodeReader.IsVisible = true;
        }

        public void HideQRButton()
        {
            m_buttonQRCodeReader.IsVisible = false;
        }

        public void ShowCameraButton()
        {
            m_buttonCamera.IsVisible = true;
        }

        public void HideMicButton()
        {
            m_buttonMic.IsVisible = false;
        }

        public void ShowMicButton()
        {
            m_buttonMic.IsVisible = true;
        }

        public void ShowCallButton()
        {
            m_buttonCall.IsVisible = true;
        }

        public void HideCallButton()
        {
            m_buttonCall.IsVisible = false;
        }

        public void SetCallButtonEnabled(bool aEnabled)
        {
            m_buttonCall.IsEnabled = aEnabled;
            // The enabled color is the same green the constructor gives the call button.
            if (aEnabled)
                m_buttonCall.BackgroundColor = Color.FromHex("00b388");
            else
                m_buttonCall.BackgroundColor = Color.LightGray;
        }

        public void HideSpeakerButton()
        {
            m_buttonSpeaker.IsVisible = false;
        }

        public void ShowSpeakerButton()
        {
            m_buttonSpeaker.IsVisible = true;
        }

        public void SetMic(bool isOn)
        {
            if (isOn)
                m_buttonMic.ImageSource = "mic.png";
            else
                m_buttonMic.ImageSource = "micOff.png";
        }

        public void SetSpeaker(bool isOn)
        {
            if (isOn)
                m_buttonSpeaker.ImageSource = "speaker.png";
            else
                m_buttonSpeaker.ImageSource = "speakerOff.png";
        }

        public void SetCamera(bool isOn, bool isConstructor = false)
        {
            // The chosen file name is the camera state that isCameraOn reads back.
            m_buttonCamera.ImageSource = isOn ? "camera.png" : "cameraOff.png";
            foreach (var button in m_camInvButtons)
            {
                button.IsVisible = isOn;
            }
        }

        public void SetVisionAR(bool isOn)
        {
            m_buttonVisionAR.ImageSource = isOn ? "visionAROn.png" : "visionAROff.png";
        }

        public void SetHealth(RoomUserHealth aHealth)
        {
            switch (aHealth)
            {
                // Excellent and Tip both show five bars. Unknown and any value not listed here
                // show zero bars.
                case RoomUserHealth.Excellent:
                    m_buttonStatus.ImageSource = "bars5.png";
                    break;
                case RoomUserHealth.Poor:
                    m_buttonStatus.ImageSource = "bars1.png";
                    break;
                case RoomUserHealth.Fair:
                    m_buttonStatus.ImageSource = "bars2.png";
                    break;
                case RoomUserHealth.Good:
                    m_buttonStatus.ImageSource = "bars3.png";
                    break;
                case RoomUserHealth.VeryGood:
                    m_buttonStatus.ImageSource = "bars4.png";
                    break;
                case RoomUserHealth.Tip:
                    m_buttonStatus.ImageSource = "bars5.png";
                    break;
                case RoomUserHealth.Unknown:
                default:
                    m_buttonStatus.ImageSource = "bars0.png";
                    break;
            }
        }

        public void EnableHealthMeter(bool visible)
        {
            // The flag is stored before the check so that a later OnP2Pstatus call sees the
            // current meter state.
            m_showMetrics = visible;
            m_buttonStatus.IsVisible = visible;
            if (!m_showMetrics)
            {
                m_p2pStatus.IsVisible = false;
            }

            if (visible && m_p2pMode)
                m_p2pStatus.IsVisible = true;
        }

        public void EnableTranslate(bool enable)
        {
            m_invButtonToggleTranslate.IsEnabled = enable;
        }

        public void ShowRecordingButtons(bool showStart, bool enableInvStart, bool showPause, bool showStop)
        {
            m_buttonStartRecording.IsVisible = showStart;
            // The hidden start-recording voice button is enabled or disabled rather than hidden.
            // The visible buttons are only shown or hidden.
            m_invButtonStartRecording.IsEnabled = enableInvStart;
            m_buttonPauseRecording.IsVisible = showPause;
            m_buttonStopRecording.IsVisible = showStop;
        }

        public void ShowSpeechRecognitionButton(bool isShow)
        {
            if (m_buttonSpeechRecognition != null)
            {
                // The button is shown only when both the caller asks for it and speech recognition
                // is available.
                bool isSpeechRecognition = App.IsSpeechRecognitionAvailable();
                m_buttonSpeechRecognition.IsVisible = isSpeechRecognition ? isShow : false;
            }
        }

        void OnButtonSpeechRecognitionClicked(object sender, EventArgs e)
        {
            SpeechRecognitionClicked?.Invoke(this, new EventArgs());
        }

        public void AddInvButtons()
        {
            if (m_invButtonStackLayout != null
            && !m_toolbarLayout.Children.Contains(m_invButtonStackLayout))
            {
                // The toolbar has five direct children, so idx is 4. The hidden stack goes just
                // before the right-hand button group. The Contains check keeps a second call from
                // inserting the stack twice.
                var idx = m_toolbarLayout.Children.Count - 1;
                Logger.DLog("RoomToolbar.AddInvButtons: insert at idx[{0}] ", idx);
                m_toolbarLayout.Children.Insert(idx, m_invButtonStackLayout);
            }
        }

        public void RemoveInvButtons()
        {
            if (m_invButtonStackLayout != null)
            {
                Logger.DLog("RoomToolbar.RemoveInvButtons ");
                // Removing a stack that is not in the layout does nothing, so calling this
                // repeatedly is harmless.
                m_toolbarLayout.Children.Remove(m_invButtonStackLayout);
            }
        }

        public void SetFocus(bool isPositionStart)
        {
            // The index is set even when the chosen button cannot take focus, so the next arrow
            // key starts from the end that was asked for. It is 0 for the back button and 11 for
            // the more button.
            if (isPositionStart)
                m_tabIndexInFocus = 0;
            else
                m_tabIndexInFocus = m_tabOrder.Count - 1;

            var b = m_tabOrder[m_tabIndexInFocus];
            if (b.IsEnabled && b.IsVisible)
                b.Focus();
        }

        public void SetFocus()
        {
            if (m_tabIndexInFocus >= 0 && m_tabIndexInFocus < m_tabOrder.Count)
            {
                // focus last element in focus
                var b = m_tabOrder[m_tabIndexInFocus];
                // If the remembered button is now hidden or disabled, nothing gets focus and the
                // index is kept.
                if (b.IsEnabled && b.IsVisible)
                    b.Focus();
            }
            else
            {
                // focus first element which can be in focus
                for (int j = 1; j < m_tabOrder.Count; j++)
                {
                    var b = m_tabOrder[j];
                    if (b.IsEnabled && b.IsVisible)
                    {
                        b.Focus();
                        m_tabIndexInFocus = j;
                        break;
                    }
                }
            }
        }

        public bool OnKeyPressedEvent(KeyCode keyCode)
        {
            // With no button focused yet, the first key press only places focus and reports it as
            // handled. It does not move the focus.
            if (m_tabIndexInFocus < 0)
            {
                SetFocus();
                return true;
            }

            bool forward = (keyCode == KeyCode.RightArrow);
            bool found = false;

            int nextIndex = m_tabIndexInFocus;
            // Each key press tries at most one full cycle of the tab order. If no button is
            // enabled and visible, the loop ends with found false and the focused index unchanged.
            for (int i = 0; !found && i < m_tabOrder.Count; i++)
            {
                if (!forward)
                    nextIndex--;
                else
                    nextIndex++;
                // Wrap-around from the last button to the first happens only while the camera is
                // off. With the camera on, the loop stops here and the method returns false.
                if (nextIndex >= m_tabOrder.Count)
                {
                    nextIndex = 0;
                    // Camera state is read back from the camera button's icon, so SetCamera must
                    // stay the only place that changes that icon.
                    if (this.isCameraOn())
                        break; // skip wrap over to first element
                }
                // This is the backward case: wrap from the first button to the last, blocked in
                // the same way while the camera is on.
                if (nextIndex < 0)
                {
                    nextIndex = m_tabOrder.Count - 1;
                    if (this.isCameraOn())
                        break;// skip wrap over to last element
                }

                var b = m_tabOrder[nextIndex];
                if (b.IsEnabled && b.IsVisible)
                {
                    b.Focus();
                    m_tabIndexInFocus = nextIndex;
                    found = true;
                }
            }
            // When found is false, nextIndex can be the wrapped index or the last index tried, not
            // the index that stays focused.
            Logger.DLog("RoomToolbar.OnKeyPressedEvent - isNewFocusSet? {0}, idx = {1} ", found, nextIndex);
            return found;
        }

        private bool isCameraOn()
        {
            bool isCameraOn = false;
            // Setting ImageSource from a string file name yields a FileImageSource, so the cast
            // works for icons set by SetCamera. Any other source type counts as camera off.
            var fis = m_buttonCamera.ImageSource as FileImageSource;
            if (fis != null)
            {
                // Only the exact name "camera.png" counts as on. Renaming the icon in SetCamera
                // without changing this line makes the camera always read as off.
                isCameraOn = (fis.File == "camera.png");
            }
            return isCameraOn;
        }
    }

} // namespace MiroBex
