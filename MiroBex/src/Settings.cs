/*
 * Builds a scrollable settings page of rows, each pairing a label with a Switch or a Picker. Each
 * row starts from a value loaded from VSettings, and on change saves the new value back and
 * forwards it to the room page when one was given. The constructor calls the make* builders in a
 * fixed order; each appends its row through AddSettingsPair, with separator lines between groups.
 * The room page calls the public set*State methods to mirror its own state into the controls;
 * these raise m_disableEvent around the change so the change handlers neither save nor call back
 * into the room. updatePermissions and enableShowEditButton show or hide rows from the room's
 * permissions. When focus state is shown, the page keeps a tab order that key presses move a
 * highlight through.
 */
namespace MiroBex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;

    using MyRoomUtil;

    using Whiteboard;

    using MiroBex.Resx;

    using Base;
    using Xamarin.Forms;

    using Application = Xamarin.Forms.Application;
    using Button = Xamarin.Forms.Button;
    using Color = Xamarin.Forms.Color;
    using ContentPage = Xamarin.Forms.ContentPage;
    using ImageSource = Xamarin.Forms.ImageSource;
    using Label = Xamarin.Forms.Label;
    using Switch = Xamarin.Forms.Switch;
    using TextAlignment = Xamarin.Forms.TextAlignment;
    using TextDecorations = Xamarin.Forms.TextDecorations;
    using IVSettings = Vclient.IVSettings;
    using VSettings = Vclient.VSettings;
    using AudioOutputMode = Vclient.AudioOutputMode;
    using ManagerClient = Vclient.ManagerClient;
    using Util = Base.Util;

    /// <summary>
    /// Settings page that also receives key presses through IKeysGesturesHandler for keyboard-style
    /// navigation; the most recently constructed instance is remembered in s_theSettings.
    /// </summary>
    public class Settings : ContentPage, MyRoomUtil.IKeysGesturesHandler
    {
        /// <summary>
        /// The whiteboard edit row is built, and enableShowEditButton and setShowEditButtonState do
        /// anything, only when this is true, that is on any device App.IsWearable reports false
        /// for.
        /// </summary>
        public static bool AllowEditWhiteboard { get { return !App.IsWearable(); } }

        /// <summary>
        /// May be null; every handler checks it before forwarding a change, and the row-visibility
        /// code treats a missing room as allowing the camera for the snapshot row but not for the
        /// auto-show snapshots row.
        /// </summary>
        private RoomPage m_room; // the chat room page - the room we've been invited to

        private Label m_netLabel; // displays networking protocols enabled - TCP/UDP/P2P
        /// <summary>
        /// OnPlatform gets the same medium named size for every platform, so all row labels start
        /// at one size; adjustFontSizeForLabels may replace it later in landscape.
        /// </summary>
        private double labelFontSize = Base.DeviceUtils.OnPlatform<double>(Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                                                     Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                                                     Device.GetNamedSize(NamedSize.Medium, typeof(Label)));

        // Save video resolution settings choice
        private Label m_videoResolutionLabel;
        /// <summary>
        /// Switch state is saved to IsVideoLargeResolutionEnabled and passed to the room's
        /// SetVideoResolution.
        /// </summary>
        private Switch m_videoResolutionToggle;

        // Save snapshot/3DNav photo resolution settings choice
        private Label m_snapshotResolutionLabel;
        /// <summary>
        /// Its starting state comes from the static s_useMaxSnapshot flag rather than from a
        /// settings load.
        /// </summary>
        private Switch m_snapshotResolutionToggle;

        // USB Video
        private Label m_USBVideoLabel;
        /// <summary>
        /// Stays null off Android because makeUSBVideoChoice returns early there.
        /// </summary>
        private Switch m_USBVideoToggle;

        // VisionAR AutoStart
        private Label m_VisionARAutostartLabel;
        /// <summary>
        /// Stays null off Android because makeVisionAutostartChoice returns early there.
        /// </summary>
        private Switch m_VisionARAutostartToggle;

        // Task List Audio
        private Label m_taskListAudioLabel;
        private Switch m_taskListAudioToggle;

       // QR Code Button
        private Label m_QRCodeButtonLabel;
        /// <summary>
        /// Built hidden; updatePermissions shows it when the room allows the camera.
        /// </summary>
        private Switch m_QRCodeButtonToggle;

        // ringtone
        private Label m_ringtoneToggleLabel;
        private Switch m_ringtoneToggle;

        // speaker phone / audio output - automatic / speakerphone / earpiece
        private Label m_audioSpeakerPhoneLabel;
        /// <summary>
        /// Items differ between iOS and other platforms, see makeAudioSpeakerChoice.
        /// </summary>
        private Picker m_audioOutputSelector;

        // Show NetStats
        private Label m_showNetStatsLabel;
        private Switch m_showNetStatsToggle;

        // UDP toggle
        private Label m_allowUDP_Label;
        private Switch m_allowUDP_Toggle;

        // P2P toggle
        private Label m_allowP2P_Label;
        private Switch m_allowP2P_Toggle;

        // Translate Chat Toggle
        private Label m_translateChatLabel;
        private Switch m_translateChatToggle;

        // Language selection
        private Label m_languageChoice;
        /// <summary>
        /// Stays null for corporate logons and when Util.IsVRG, and the constructor checks that to
        /// decide whether to add a separator.
        /// </summary>
        private Picker m_languagePicker;


        // USE_CAMERA2_API
        private Label m_cameraLabel;
        /// <summary>
        /// Only built when IsCamera2APISupported passes, so code reading it checks for null or
        /// relies on that check first.
        /// </summary>
        private Switch m_cameraToggle;

        /// <summary>
        /// Created in the constructor and used only to ask whether the device is iOS while the
        /// audio output picker is built.
        /// </summary>
        private IDevice m_device = null;

        // ShowEditButton
        private Label m_annotationToolbarButtonLabel;
        private Switch m_annotationToolbarButtonToggle;

        public enum TranslateChatState
        {
            Unavailable,
            On,
            Off
        };
        /// <summary>
        /// Raised while code changes a switch or picker itself, so the change handlers that fire
        /// synchronously from that assignment skip saving and skip calling back into the room. Each
        /// setter lowers it again right after its single assignment.
        /// </summary>
        private bool m_disableEvent;

        private VoiceCommandMgr m_vcMgr;
        /// <summary>
        /// Last constructed page; IsCamera2APIInUse reads its m_useCamera2API on HMT and falls back
        /// to the support check while this is still null.
        /// </summary>
        private static Settings s_theSettings;

        // Upload new content row
        private Label m_newContentToDailyFolderLabel;
        private Switch m_newContentToDailyFolderToggle;

        // Show snapshots automatically upon upload choice
        private Label m_showSnapshotsAutomaticallyLabel;
        private Switch m_showSnapshotsAutomaticallyToggle;

        // Delete account
        // No UI element here because the verification dialog box will come up as a result of the click

        private StackLayout m_mainLayout;

        // Message Duration
        private Label m_msgDurationName;
        /// <summary>
        /// Allowed durations in seconds; list position doubles as the picker index, so the order
        /// here is the order shown and the order OnInfoMsgDurationSelectedItemChanged maps back
        /// from.
        /// </summary>
        private List<int> m_msgDurationOptions = new List<int> { 3, 5, 10, 15, 20, 30 };

        /// <summary>
        /// Kept so ShowHideVideoSeparator can hide the line under the video group when none of its
        /// switches is visible.
        /// </summary>
        private BoxView m_videoSettingSeparator;
        /// <summary>
        /// Only created when AllowEditWhiteboard; enableShowEditButton hides it together with the
        /// edit row.
        /// </summary>
        private BoxView m_editButtonSeparator;

        private ScrollView m_scrollView;

        // keyboard focus
        private View m_viewWithKeyboardFocus;
        /// <summary>
        /// Created only when App.IsShowFocusState is true during construction; it then holds the
        /// close button first and every row added afterwards by AddSettingsPair, and stays null
        /// otherwise.
        /// </summary>
        private List<View> m_viewsInTabOrder;

        /// <summary>
        /// The field initializer runs before the constructor body, so the value starts as the
        /// support check; the UseCamera2API setter and makeCameraChoice may overwrite it.
        /// </summary>
        private bool m_useCamera2API = IsCamera2APISupported();
        private Button m_closeBtn;
        
        /// <summary>
        /// Builds the whole page once; rows appear in the order of the make* calls below. r may be
        /// null, in which case changes are only saved to VSettings.
        /// </summary>
        public Settings (RoomPage r)
        {
            // Recorded first so the static IsCamera2APIInUse sees this instance even while the
            // rest of construction runs.
            s_theSettings = this;
            // Bar colors are only set when the app's main page is a NavigationPage; otherwise the
            // as cast yields null and the step is skipped.
            var page = Application.Current.MainPage as NavigationPage;
            if (page != null)
            {
                page.BarTextColor = Color.White;
                page.BarBackgroundColor = UiUtils.draroroSlate;
                page.BackgroundColor = UiUtils.draroroSlate;
            }

            Title = Resx.AppResources.Title_Settings;

            // Content must be the RelativeLayout before any addView call, because addView casts
            // Content to RelativeLayout.
            Content = new RelativeLayout();
            BackgroundColor = Color.White;

            m_room = r;
            // Needed before makeAudioSpeakerChoice, which asks it whether the device is iOS.
            m_device = BaseDevice.CreateNewInstance();

            // Runs before makeCameraChoice, so m_cameraToggle is still null and only the field and
            // the stored setting can change, and only while the user has not set the camera choice
            // by hand; unsupported devices end up false.
            UseCamera2API = true;

            // Vertical list that every row and separator is appended to; it becomes the scroll
            // view's content at the end of the constructor.
            m_mainLayout = new StackLayout() { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 10), Spacing = 4 };

            Util.LogonType logonType;

            // On these two device kinds the page also gets two 1x1 transparent buttons whose
            // StyleId values are VoiceCommands names, one popping the page and one stepping the
            // audio output.
            if (App.IsRunningOnHMT(App.s_userRecord) || App.IsRunningOnDigiLens(App.s_userRecord))
            {
                // a dummy label to fill up row 0
                m_mainLayout.Children.Add(new Label
                {
                    Text = "dummy label for row 0",
                    TextColor = Color.Transparent,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
                });

                // One unit wide and high with a transparent background, so it takes no visible
                // space.
                Button dummyCloseSettingsButton = new Button()
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = VoiceCommands.VC_CloseSettings,
                };
                // Pops this page off the navigation stack; the returned task is not awaited.
                dummyCloseSettingsButton.Clicked += (s, e) => { Application.Current.MainPage.Navigation.PopAsync(); };

                // addView stretches it over the whole page underneath the scroll view added later,
                // so it takes no row in the list.
                addView(dummyCloseSettingsButton);

                Button dummyToggleSpeakerPhoneButton = new Button()
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = VoiceCommands.VC_ToggleSpeakerPhone,
                };
                // Steps the audio picker to its next entry; the picker's own change handler then
                // saves and applies the mode.
                dummyToggleSpeakerPhoneButton.Clicked += OnButtonNextAudioOutputClicked;

                addView(dummyToggleSpeakerPhoneButton);
            }

            // The close button and the tab-order list exist only when focus state is shown.
            if (App.IsShowFocusState)
            {
                // Right-aligned icon button at the top of the list, above the first settings row.
                m_closeBtn = new Button()
                {
                    ImageSource = (ImageSource)"closeBlack.png",
                    WidthRequest = 28,
                    HeightRequest = 28,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.End,
                    StyleId = VoiceCommands.VC_CloseDialog
                };

                m_closeBtn.Clicked += (object sender, EventArgs ea) => { ClosePage(); };
                // Native focus is kept only while the keyboard highlight is on this button; focus
                // arriving any other way is dropped at once.
                m_closeBtn.Focused += (object sender, FocusEventArgs ea) =>
                {
                    if (m_viewWithKeyboardFocus != m_closeBtn)
                    {
                        m_closeBtn.Unfocus(); // prevent default unselected visual from showing
                    }
                };

                m_mainLayout.Children.Add(m_closeBtn);

                // Created here, before any make* call, so every row AddSettingsPair adds
                // afterwards lands in the tab order.
                if (m_viewsInTabOrder == null)
                {
                    m_viewsInTabOrder = new List<View>();
                }
                // The close button is always index 0, so SetFocus() starts there.
                m_viewsInTabOrder.Add(m_closeBtn);
            }

            makeChatSoundChoice();
            // Separator after the task-list audio and ringtone rows.
            AddSeparatorLine();

            makeAudioSpeakerChoice();
            // The picker is hidden on iOS devices that are not phones, in which case no separator
            // follows it.
            if(m_audioOutputSelector.IsVisible)
            {
                AddSeparatorLine();
            }

            // Video group: VisionAR autostart, QR button, video quality, USB video, camera and
            // snapshot rows share one separator, which ShowHideVideoSeparator may hide.
            makeVisionAutostartChoice();
            makeQRButtonChoice();
            makeVideoQualityChoice();
            makeUSBVideoChoice();
            // The camera row is only built where the support check passes; otherwise
            // m_cameraToggle stays null.
            if (IsCamera2APISupported())
            {
                makeCameraChoice();
            }
            // Built after the camera row because its visibility reads m_cameraToggle.
            makeSnapshotResolutionChoice();
            // Stored only after the snapshot row is built, so the ShowHideVideoSeparator call made
            // while building that row finds it null and does nothing.
            m_videoSettingSeparator = AddSeparatorLine();

            // The edit row and its separator only exist on devices that are not wearables.
            if (AllowEditWhiteboard)
            {
                makeShowEditButtonChoice();
                m_editButtonSeparator = AddSeparatorLine();
            }

            makeTranslateChatChoice();
            AddSeparatorLine();

            MakeLangSelection();
            // MakeLangSelection leaves the picker null for corporate logons and when Util.IsVRG,
            // which also drops this separator.
            if (m_languagePicker != null)
            {
                AddSeparatorLine();
            }

            // Info message duration setting
            MakeInfoMsgDurationSetting();
            AddSeparatorLine();

            // Upload and auto-show snapshot rows share one separator.
            MakeUploadNewContentChoice();
            MakeShowSnapshotsAutoChoice();
            AddSeparatorLine();

            // The network health, UDP and P2P rows form the last group of switches.
            makeNetStatChoice();
            makeUDPChoice();
            makeP2PChoice();
            AddSeparatorLine();

            // Delete account
            logonType = ((App)App.Current).m_manager.m_userRecord.logonType;
            // The delete-account link only appears on iOS for corporate logons; tapping it sends a
            // request through the manager client instead of changing a setting.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (logonType == Util.LogonType.Corporate)
                {
                    // A blue underlined label styled as a link; it is not a switch row and is
                    // added outside AddSettingsPair, so it never enters the tab order.
                    Label deleteAccountLabel = new Label()
                    {
                        Text = AppResources.Label_DeleteAccount,
                        TextColor = Color.Blue,
                        TextDecorations = TextDecorations.Underline,
                        HorizontalTextAlignment = TextAlignment.Start
                    };

                    // A tap gesture is the only way this label reacts; labels have no click event
                    // of their own.
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += OnDeleteAccountTapped;
                    deleteAccountLabel.GestureRecognizers.Add(tapGestureRecognizer);

                    StackLayout stackLayout = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Fill,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(10, 4)
                    };

                    stackLayout.Children.Add(deleteAccountLabel);
                    m_mainLayout.Children.Add(stackLayout);
                    AddSeparatorLine();
                }
            }

            // Expanding white filler pushes the network label to the bottom of the page when the
            // rows do not fill the screen.
            m_mainLayout.Children.Add(new BoxView() { BackgroundColor = Color.White, VerticalOptions = LayoutOptions.FillAndExpand });

            // The label starts with all three protocols shown as on until SetNetProtocols is
            // called.
            makeNetLabel();
            m_mainLayout.Children.Add(m_netLabel);

            // The whole list scrolls vertically; it is also the view SetFocus(View) scrolls to
            // keep the highlighted row in sight.
            m_scrollView = new ScrollView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = ScrollOrientation.Vertical, Content = m_mainLayout };
            addView(m_scrollView);

            // Made after every view exists; updateHelpCommandList refills it each time the page
            // appears.
            m_vcMgr = new VoiceCommandMgr(this, false);
        }

        /// <summary>
        /// Pins v to the top-left corner and sizes it to the parent's full width and height, so
        /// every view added here overlaps the others; null is ignored.
        /// </summary>
        public void addView(View v)
        {
            if (v != null)
            {
                ((RelativeLayout)Content).Children.Add(v,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => { return parent.Width; }),
                    Constraint.RelativeToParent((parent) => { return parent.Height; }));
            }
        }
        /// <summary>
        /// Single centered line without wrapping, pinned to the bottom by the filler added before
        /// it.
        /// </summary>
        private void makeNetLabel()
        {
            m_netLabel = new Label
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.Black,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_TCP_ON + " - " + AppResources.Label_UDP_ON + " - " + AppResources.Label_P2P_ON
            };
        }
        /// <summary>
        /// QR button row from the stored value, except that while the user has not set it by hand
        /// it defaults to on for those two device checks or when the VisionAR service is active.
        /// The row is built hidden, and updatePermissions reveals it when the room allows the
        /// camera.
        /// </summary>
        private void makeQRButtonChoice()
        {
            // QR Code Button
            IVSettings settings = VSettings.load();
            bool showQRButton = settings.IsQRButtonEnabled;

            // The manual flag is set by OnQRButtonShowTapped, after which the stored value is used
            // as is.
            if (!settings.IsQRButtonEnabledManuallySet)
            {
                Logger.DLog("Settings - Show QR Button has not been set by user - use default");
                if (App.IsRunningOnDigiLens(App.s_userRecord) || App.m_isVisionARServiceActive)
                {
                    Logger.DLog("Settings - default Show QR Button to ON for digilens and visionar");
                    showQRButton = true;
                }
            }

            m_QRCodeButtonToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_QRButton
            };

            // Set before the Toggled handler is attached, so building the row raises no save; the
            // other rows follow the same order.
            m_QRCodeButtonToggle.IsToggled = showQRButton;

            m_QRCodeButtonToggle.Toggled += OnQRButtonShowTapped;

            m_QRCodeButtonLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_QRButton,
            };

            // Starts hidden until updatePermissions decides from the room's camera permission.
            m_QRCodeButtonLabel.IsVisible = false;
            m_QRCodeButtonToggle.IsVisible = false;

            var tapGestureRecognizer3 = new TapGestureRecognizer();
            tapGestureRecognizer3.Tapped += (s, e) =>
            {
                OnQRButtonShowTapped(null, null);
            };
            m_QRCodeButtonLabel.GestureRecognizers.Add(tapGestureRecognizer3);


            AddSettingsPair(m_QRCodeButtonLabel, m_QRCodeButtonToggle);
        }
        /// <summary>
        /// Builds two rows, task-list audio and ringtone, from one settings load; their order here
        /// is their order on the page.
        /// </summary>
        private void makeChatSoundChoice ()
        {
            // TaskListAutoAudio / AutoPlayTaskAudio
            var settings = VSettings.load();
            var enabled = settings.IsTaskListAutoAudioEnabled;

            m_taskListAudioToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_AutoPlayTaskAudio
            };

            m_taskListAudioToggle.IsToggled = enabled;

            m_taskListAudioToggle.Toggled += OnTaskListAudioTapped;

            m_taskListAudioLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_AutoPlayTaskAudio
            };

            // ringtone
            enabled = settings.IsRingtoneEnabled;
            // Reuses the same settings object loaded above, so both rows start from one snapshot
            // of the stored values.
            m_ringtoneToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_Ringtone,
            };

            m_ringtoneToggle.IsToggled = enabled;
            m_ringtoneToggle.Toggled += OnRingtoneTapped;

            m_ringtoneToggleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_Ringtone
            };

            var tapGestureRecognizerRingtone = new TapGestureRecognizer();
            tapGestureRecognizerRingtone.Tapped += (s, e) =>
            {
                OnRingtoneTapped(null, null);
            };
            m_ringtoneToggleLabel.GestureRecognizers.Add(tapGestureRecognizerRingtone);

            var tapGestureRecognizerTaskListAudio = new TapGestureRecognizer();
            tapGestureRecognizerTaskListAudio.Tapped += (s, e) =>
            {
                OnTaskListAudioTapped(null, null);
            };
            // This recognizer sits on the switch itself, not on the label as in the other rows.
            m_taskListAudioToggle.GestureRecognizers.Add(tapGestureRecognizerTaskListAudio);


            AddSettingsPair(m_taskListAudioLabel, m_taskListAudioToggle);
            AddSettingsPair(m_ringtoneToggleLabel, m_ringtoneToggle);
        }

        /// <summary>
        /// Builds the language picker unless the logon is corporate or Util.IsVRG is true, leaving
        /// m_languagePicker null in those cases. The picker item order and the two switch
        /// statements here and in OnLanguageSelectedItemChanged must stay in the same order, since
        /// only the index links a language name to its code.
        /// </summary>
        void MakeLangSelection()
        {
            if (((App)App.Current).m_manager.m_userRecord.logonType == Util.LogonType.Corporate)
            {
                return;
            }

            if (Util.IsVRG) { return; }

            // given the current user language, what language picker selection to use?
            string userLang = "";
            // With no stored language the value stays an empty string, which falls to the English
            // default below.
            if (Application.Current.Properties.ContainsKey("UserLanguage"))
            {
                userLang = Application.Current.Properties["UserLanguage"] as string;
                Logger.DLog("storedUserLang = {0}", userLang);
            }

            m_languagePicker = new Picker()
            {
                Title = AppResources.Label_ChooseLanguage,
                Items = { string.Format(AppResources.Lang_ChinSimp),
                          string.Format(AppResources.Lang_ChinTrad),
                          string.Format(AppResources.Lang_Czech),
                          string.Format(AppResources.Lang_Dutch),
                          string.Format(AppResources.Lang_English),
                          string.Format(AppResources.Lang_French),
                          string.Format(AppResources.Lang_German),
                          string.Format(AppResources.Lang_Greek),
                          string.Format(AppResources.Lang_Hungarian),
                          string.Format(AppResources.Lang_Indonesian),
                          string.Format(AppResources.Lang_Italian),
                          string.Format(AppResources.Lang_Japanese),
                          string.Format(AppResources.Lang_Korean),
                          string.Format(AppResources.Lang_Polish),
                          string.Format(AppResources.Lang_Portuguese),
                          string.Format(AppResources.Lang_Russian),
                          string.Format(AppResources.Lang_Spanish),
                          string.Format(AppResources.Lang_Thai),
                          string.Format(AppResources.Lang_Vietnamese) },
                StyleId = AppResources.Label_ChooseLanguage
            };

            // Hooked to Unfocused rather than SelectedIndexChanged, so the choice is applied when
            // the picker loses focus, whether or not the index moved.
            m_languagePicker.Unfocused += OnLanguageSelectedItemChanged;

            // Language values match xliff file prefix or language code to be used by VTranslation.
            switch (userLang.ToLower())
            {
                case "zh-hans":
                    m_languagePicker.SelectedIndex = 0;
                    break;
                case "zh-hant":
                    m_languagePicker.SelectedIndex = 1;
                    break;
                case "cs":
                    m_languagePicker.SelectedIndex = 2;
                    break;
                case "nl":
                    m_languagePicker.SelectedIndex = 3;
                    break;
                case "en":
                    m_languagePicker.SelectedIndex = 4;
                    break;
                case "fr":
                    m_languagePicker.SelectedIndex = 5;
                    break;
                case "de":
                    m_languagePicker.SelectedIndex = 6;
                    break;
                case "el":
                    m_languagePicker.SelectedIndex = 7;
                    break;
                case "hu":
                    m_languagePicker.SelectedIndex = 8;
                    break;
                case "id":
                    m_languagePicker.SelectedIndex = 9;
                    break;
                case "it":
                    m_languagePicker.SelectedIndex = 10;
                    break;
                case "ja":
                    m_languagePicker.SelectedIndex = 11;
                    break;
                case "ko":
                    m_languagePicker.SelectedIndex = 12;
                    break;
                case "pl":
                    m_languagePicker.SelectedIndex = 13;
                    break;
                case "pt":
                    m_languagePicker.SelectedIndex = 14;
                    break;
                case "ru":
                    m_languagePicker.SelectedIndex = 15;
                    break;
                case "es":
                    m_languagePicker.SelectedIndex = 16;
                    break;
                case "th":
                    m_languagePicker.SelectedIndex = 17;
                    break;
                case "vi":
                    m_languagePicker.SelectedIndex = 18;
                    break;
                default:
                    m_languagePicker.SelectedIndex = 4;
                    break;
            }

            // Word-wrapping label, unlike most rows, so a long translated title can take several
            // lines.
            m_languageChoice = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_ChooseLanguage
            };

            AddSettingsPair(m_languageChoice, m_languagePicker);
        }

        /// <summary>
        /// Maps the chosen index back to a language code, stores it in
        /// Application.Current.Properties, applies it through App.SetLanguage, and shows a message
        /// asking the user to leave the room only when the app is in the foreground and the code
        /// differs from the stored one. It runs on every unfocus, so an unchanged choice just
        /// stores and applies the same code again without the message.
        /// </summary>
        async void OnLanguageSelectedItemChanged(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            if (picker != null)
            {
                // map the picker selection to a language code as used by VTranslation
                string userLang = "en"; // default

                var selectedIndex = picker.SelectedIndex;
                Logger.DLog("OnLanguageSelectedItemChanged: selected item[{0}] ", picker.SelectedItem.ToString());
                // An index outside 0 to 18 keeps the "en" default.
                switch (selectedIndex)
                {
                    case 0:
                        userLang = "zh-Hans";
                        break;
                    case 1:
                        userLang = "zh-Hant";
                        break;
                    case 2:
                        userLang = "cs";
                        break;
                    case 3:
                        userLang = "nl";
                        break;
                    case 4:
                        userLang = "en";
                        break;
                    case 5:
                        userLang = "fr";
                        break;
                    case 6:
                        userLang = "de";
                        break;
                    case 7:
                        userLang = "el";
                        break;
                    case 8:
                        userLang = "hu";
                        break;
                    case 9:
                        userLang = "id";
                        break;
                    case 10:
                        userLang = "it";
                        break;
                    case 11:
                        userLang = "ja";
                        break;
                    case 12:
                        userLang = "ko";
                        break;
                    case 13:
                        userLang = "pl";
                        break;
                    case 14:
                        userLang = "pt";
                        break;
                    case 15:
                        userLang = "ru";
                        break;
                    case 16:
                        userLang = "es";
                        break;
                    case 17:
                        userLang = "th";
                        break;
                    case 18:
                        userLang = "vi";
                        break;

                }

                // lower-case the sub-language qualifier else some NLTranslate calls won't understand.
                userLang = userLang.ToLower();

                // If we are changing the user language, remember this fact so we can ask them to exit.
                string storedUserLang = null;
                if (Application.Current.Properties.ContainsKey("UserLanguage"))
                {
                    storedUserLang = Application.Current.Properties["UserLanguage"] as string;
                    Logger.DLog("storedUserLang = {0}", storedUserLang);
                }

                // Compared after lower-casing, and the value is also stored in lower case, so
                // picking the same language again gives false; a missing stored value gives true.
                bool langChanged = (storedUserLang != userLang);

                string postSetLangMessage = AppResources.ExitRoomAfterLanguageChange;
                // Stored and applied before the alert, so the alert only informs and does not gate
                // the change.
                Application.Current.Properties["UserLanguage"] = userLang;
                ((App)App.Current).SetLanguage(userLang);

                if (App.IsAppInForeground && langChanged)
                {
                    await DisplayAlert(AppResources.Title_MyRoomMessage, postSetLangMessage, AppResources.Button_OK);
                }

            }
        }

        /// <summary>
        /// Message duration picker: the stored seconds select the matching option, and any value
        /// not in m_msgDurationOptions is replaced by 3, so a stored 7 becomes 3 and selects index
        /// 0.
        /// </summary>
        private void MakeInfoMsgDurationSetting()
        {
            var settings = VSettings.load();
            int seconds = settings.InfoMessageDuration;
            Logger.DLog("Settings.MakeInfoMsgDurationSetting: duration = {0} ", seconds);
            if ( !m_msgDurationOptions.Contains(seconds) )
            {
                seconds = 3; // fix it
            }

            Picker msgDurationPicker = new Picker { Title = AppResources.Label_MessageDuration, StyleId = AppResources.Label_MessageDuration };
            foreach (var option in m_msgDurationOptions)
            {
                // Each option fills the resource format string's placeholder, so 10 becomes that
                // string with 10 in it; the items therefore share indices with
                // m_msgDurationOptions.
                string label = string.Format(AppResources.Label_MessageDurationSeconds, option);
                msgDurationPicker.Items.Add(label);
            }
            // IndexOf always finds the value here because of the check above.
            msgDurationPicker.SelectedIndex = m_msgDurationOptions.IndexOf(seconds);
            // Attached after the initial SelectedIndex is set, so building the picker does not
            // save or touch the room.
            msgDurationPicker.SelectedIndexChanged += new EventHandler(OnInfoMsgDurationSelectedItemChanged);

            // message duration picker settings label
            m_msgDurationName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_MessageDuration
            };
            // On HMT the label becomes clickable and focuses the picker, and the picker gets the
            // delayed unfocus handler; the StyleId prefix is set only in this case.
            if (App.IsRunningOnHMT(App.s_userRecord))
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    msgDurationPicker.Focus();
                };
                m_msgDurationName.StyleId = "hf_make_clickable|" + AppResources.Label_MessageDuration;
                m_msgDurationName.GestureRecognizers.Add(tapGestureRecognizer);

                msgDurationPicker.Unfocused += OnPickerUnfocused;
            }
            
            AddSettingsPair(m_msgDurationName, msgDurationPicker);
        }

        /// <summary>
        /// Turns the picker index into seconds, so index 2 gives 10, pushes it to the room if there
        /// is one and saves it; an out-of-range index, such as -1 when nothing is selected, is only
        /// logged.
        /// </summary>
        private void OnInfoMsgDurationSelectedItemChanged(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            if (picker != null)
            {
                Logger.DLog("OnInfoMsgDurationSelectedItemChanged: selected item[{0}], selectedIndex[{1}] ", picker.SelectedItem, picker.SelectedIndex);

                if ( (picker.SelectedIndex >= 0) &&
                     (picker.SelectedIndex < m_msgDurationOptions.Count) )
                {
                    int seconds = m_msgDurationOptions[picker.SelectedIndex];
                    Logger.DLog("OnInfoMsgDurationSelectedItemChanged: duration[{0}] ", seconds);

                    // set the room variable
                    if (m_room != null)
                    {
                        m_room.InfoMsgDuration = seconds;
                    }

                    // save setting
                    var settings = VSettings.load();
                    settings.InfoMessageDuration = seconds;
                    settings.SaveSettings();
                }
                else
                {
                    Logger.DLog("OnInfoMsgDurationSelectedItemChanged: invalid index");
                }

                // On HMT the picker is released after any selection, valid or not.
                if (App.IsRunningOnHMT(App.s_userRecord))
                {
                    picker.Unfocus();
                }
            }
        }

        /// <summary>
        /// On HMT, waits 225 ms after the unfocus event and then, on the main thread, unfocuses the
        /// picker again if it still holds focus. The Task.Delay continuation does not run on the UI
        /// thread, so the UI call goes through Device.BeginInvokeOnMainThread.
        /// </summary>
        private void OnPickerUnfocused(object sender, FocusEventArgs e)
        {
            if (App.IsRunningOnHMT(App.s_userRecord))
            {
                Picker picker = sender as Picker;
                if (picker != null)
                {
                    // delay 
                    Task.Delay(225).ContinueWith(_ =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (picker.IsFocused) // they did not use the picker
                            {
                                picker.Unfocus();
                            }
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Flag for the maximum snapshot resolution, shared by all instances; it starts false and
        /// is changed only by the snapshot switch handler and setMaxSnapshotResEnabled.
        /// </summary>
        public static bool UseMaxResSnapshot { get { return s_useMaxSnapshot; } }
        private static bool s_useMaxSnapshot = false;

        /// <summary>
        /// Flipping the switch raises its Toggled event, so OnSnapshotResolutionTapped copies and
        /// saves the new value.
        /// </summary>
        public void toggleSnapshotResolution()
        {
            m_snapshotResolutionToggle.IsToggled = !m_snapshotResolutionToggle.IsToggled;
        }

        /// <summary>
        /// Copies the switch into the static flag and saves it; it raises m_disableEvent itself
        /// meanwhile, so a nested change event during the save is ignored.
        /// </summary>
        private void OnSnapshotResolutionTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                m_disableEvent = true;
                s_useMaxSnapshot = m_snapshotResolutionToggle.IsToggled;

                IVSettings settings = VSettings.load();
                settings.IsMaxSnapshotResEnabled = s_useMaxSnapshot;
                settings.SaveSettings();
                m_disableEvent = false;
            }
        }
        /// <summary>
        /// The row shows only when Camera2 is supported, the room allows the camera (true when
        /// there is no room), and the camera switch is on; the switch and label themselves only
        /// show on HMT. Called whenever any of those inputs may change, and it refreshes the video
        /// separator afterwards.
        /// </summary>
        private void showOrHideSnapshotResolutionRow()
        {
            if (m_snapshotResolutionToggle != null)
            {
                bool cameraSupported = true;
                if (m_room != null)
                {
                    cameraSupported = m_room.CameraAllowed;
                }

                // The support check comes first, so && stops before m_cameraToggle is read on
                // devices where that switch was never built.
                var isVisible = IsCamera2APISupported() && cameraSupported && m_cameraToggle.IsToggled;

                // Since it's useless on non-HMT products, lets not show and look buggy
                if (App.IsRunningOnHMT(App.s_userRecord))
                {
                    m_snapshotResolutionToggle.IsVisible = m_snapshotResolutionLabel.IsVisible = isVisible;
                }
                else
                {
                    m_snapshotResolutionToggle.IsVisible = m_snapshotResolutionLabel.IsVisible = false;
                }

                // Parent is the row StackLayout made by AddSettingsPair; its visibility follows
                // isVisible on every device, while the child visibility above also depends on HMT.
                var stackLayout = m_snapshotResolutionLabel.Parent as StackLayout;
                if (stackLayout != null)
                {
                    stackLayout.IsVisible = isVisible;
                }

                ShowHideVideoSeparator();
            }
        }
        /// <summary>
        /// Snapshot resolution row; it starts from the static flag, and its visibility is settled
        /// at once by showOrHideSnapshotResolutionRow, which needs the row already added so the
        /// label has a parent.
        /// </summary>
        private void makeSnapshotResolutionChoice()
        {
            // Save snapshot/3DNav photo resolution settings choice
            m_snapshotResolutionToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_MaxSnapshotRes,
            };

            m_snapshotResolutionToggle.IsToggled = UseMaxResSnapshot;

            m_snapshotResolutionToggle.Toggled += OnSnapshotResolutionTapped;

            m_snapshotResolutionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_MaxSnapshotRes
            };

            // Tapping this label flips the switch, which then saves through the Toggled handler.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                toggleSnapshotResolution();
            };
            m_snapshotResolutionLabel.GestureRecognizers.Add(tapGestureRecognizer);

            AddSettingsPair(m_snapshotResolutionLabel, m_snapshotResolutionToggle);

            showOrHideSnapshotResolutionRow();
        }

        /// <summary>
        /// Android only; elsewhere both fields stay null and updatePermissions checks for that. The
        /// row is built hidden and revealed by updatePermissions when the room allows VisionAR.
        /// </summary>
        private void makeVisionAutostartChoice()
        {
            if (Device.RuntimePlatform != Device.Android)
            {
                return;
            }

            // VisionAR AutoStart
            var settings = VSettings.load();
            var enabled = settings.IsVisionARAutostartEnabled;

            m_VisionARAutostartToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_VisionAR
            };

            m_VisionARAutostartToggle.IsToggled = enabled;

            m_VisionARAutostartToggle.Toggled += OnVisionARAutostartTapped;

            m_VisionARAutostartLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_VisionAR
            };

            m_VisionARAutostartLabel.IsVisible = false;
            m_VisionARAutostartToggle.IsVisible = false;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnVisionARAutostartTapped(null, null);
            };
            m_VisionARAutostartLabel.GestureRecognizers.Add(tapGestureRecognizer);

            AddSettingsPair(m_VisionARAutostartLabel, m_VisionARAutostartToggle);
        }

        /// <summary>
        /// Android only; elsewhere both fields stay null. The row is built hidden and revealed by
        /// updatePermissions only when a USB camera is attached and the room allows the camera.
        /// </summary>
        private void makeUSBVideoChoice()
        {
            if (Device.RuntimePlatform != Device.Android)
            {
                return;
            }
            // USB Video
            var settings = VSettings.load();
            var enabled = settings.IsUSBVideoEnabled;

            m_USBVideoToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_USBVideo
            };

            m_USBVideoToggle.IsToggled = enabled;

            m_USBVideoToggle.Toggled += OnUSBVideoTapped;

            m_USBVideoLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_USBVideo
            };

            m_USBVideoLabel.IsVisible = false;
            m_USBVideoToggle.IsVisible = false;

            var tapGestureRecognizer4 = new TapGestureRecognizer();
            tapGestureRecognizer4.Tapped += (s, e) =>
            {
                OnUSBVideoTapped(null, null);
            };
            m_USBVideoLabel.GestureRecognizers.Add(tapGestureRecognizer4);

            AddSettingsPair(m_USBVideoLabel, m_USBVideoToggle);
        }

        /// <summary>
        /// Always built; updatePermissions hides the label, the switch and the row container when
        /// the room does not allow the camera.
        /// </summary>
        private void makeVideoQualityChoice()
        {
            // Save video resolution settings choice
            var settings = VSettings.load();
            var largeVideoEnabled = settings.IsVideoLargeResolutionEnabled;

            m_videoResolutionToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_EnableLargeVideo
            };

            m_videoResolutionToggle.IsToggled = largeVideoEnabled;

            m_videoResolutionToggle.Toggled += OnVideoResolutionTapped;

            m_videoResolutionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_EnableLargeVideo
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnVideoResolutionTapped(null, null);
            };
            m_videoResolutionLabel.GestureRecognizers.Add(tapGestureRecognizer);
            AddSettingsPair(m_videoResolutionLabel, m_videoResolutionToggle);
        }
        /// <summary>
        /// Audio output picker with four entries (automatic, earpiece, speakerphone, Bluetooth) off
        /// iOS and two (earpiece, speakerphone) on iOS. The stored AudioOutputMode is cast straight
        /// to the selected index, so the picker position and the enum value are treated as the same
        /// number.
        /// </summary>
        private void makeAudioSpeakerChoice()
        {
            // load settings
            var settings = VSettings.load();
            var mode = settings.AudioOutputMode;

            // speaker
            m_audioOutputSelector = new Picker
            {
                Title = AppResources.Title_AudioOutput,
                VerticalOptions = LayoutOptions.Center,
                FontSize = labelFontSize,
            };

            if (!m_device.IsIos())
            {
                m_audioOutputSelector.Items.Add(AppResources.Label_AudioAutomatic);
            }
            m_audioOutputSelector.Items.Add(AppResources.Label_AudioEarpiece);
            m_audioOutputSelector.Items.Add(AppResources.Label_AudioSpeakerphone);
            if (!m_device.IsIos())
            {
                m_audioOutputSelector.Items.Add(AppResources.Label_AudioBluetooth);
            }
            // Set before SelectedIndexChanged is hooked, so this initial selection neither saves
            // nor calls into the room.
            m_audioOutputSelector.SelectedIndex = (int)mode;

            m_audioOutputSelector.SelectedIndexChanged += OnAudioOutputChanged;

            m_audioSpeakerPhoneLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Title_AudioOutput
            };

            // On HMT the label becomes clickable and focuses the picker, like the message duration
            // row.
            if (App.IsRunningOnHMT(App.s_userRecord))
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    m_audioOutputSelector.Focus();
                };
                m_audioSpeakerPhoneLabel.StyleId = "hf_make_clickable|" + AppResources.Title_AudioOutput;
                m_audioSpeakerPhoneLabel.GestureRecognizers.Add(tapGestureRecognizer);

                m_audioOutputSelector.Unfocused += OnPickerUnfocused;
            }

            AddSettingsPair(m_audioSpeakerPhoneLabel, m_audioOutputSelector);

            // On iOS tablets and other non-phone idioms the whole row is hidden, and the
            // constructor then skips its separator.
            if (Device.Idiom != TargetIdiom.Phone && m_device.IsIos())
            {
                m_audioOutputSelector.IsVisible = false;
                m_audioSpeakerPhoneLabel.IsVisible = false;
                var stackLayout = m_audioSpeakerPhoneLabel.Parent as StackLayout;
                if (stackLayout != null)
                {
                    stackLayout.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Cycles forward through the picker entries and wraps: with four entries index 3 goes to
        /// 0, and -1 (no selection) also goes to 0. Setting SelectedIndex raises
        /// OnAudioOutputChanged, which saves and applies the mode.
        /// </summary>
        private void OnButtonNextAudioOutputClicked(object sender, EventArgs e)
        {
            var ind = m_audioOutputSelector.SelectedIndex;
            if (ind + 1 >= m_audioOutputSelector.Items.Count)
            {
                ind = 0;
            }
            else
            {
                ind++;
            }

            m_audioOutputSelector.SelectedIndex = ind;
        }

        /// <summary>
        /// Network health row; the room is told through SetNetworkHealthEnabled when it changes.
        /// </summary>
        private void makeNetStatChoice()
        {
            // Show snetstats
            var settings = VSettings.load();
            var netstatsEnabled = settings.IsNetworkHealthEnabled;

            m_showNetStatsToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_ShowNetworkHealth
            };

            m_showNetStatsToggle.IsToggled = netstatsEnabled;
            m_showNetStatsToggle.Toggled += OnNetworkHealthTapped;

            m_showNetStatsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_ShowNetworkHealth
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnNetworkHealthTapped(null, null);
            };
            m_showNetStatsLabel.GestureRecognizers.Add(tapGestureRecognizer);

            AddSettingsPair(m_showNetStatsLabel, m_showNetStatsToggle);
        }

        /// <summary>
        /// UDP row; the user-set flag is written only when the user changes it, not when the room
        /// pushes state through setUDPState.
        /// </summary>
        private void makeUDPChoice()
        {
            var settings = VSettings.load();
            var allowUDP = settings.IsUDPEnabled;

            m_allowUDP_Toggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_AllowUDP
            };

            m_allowUDP_Toggle.IsToggled = allowUDP;
            m_allowUDP_Toggle.Toggled += OnAllowUDPTapped;

            m_allowUDP_Label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_AllowUDP
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnAllowUDPTapped(null, null);
            };
            m_allowUDP_Label.GestureRecognizers.Add(tapGestureRecognizer);

            AddSettingsPair(m_allowUDP_Label, m_allowUDP_Toggle);
        }

        /// <summary>
        /// P2P row, built the same way as the UDP row and with the same user-set flag handling.
        /// </summary>
        private void makeP2PChoice()
        {
            var settings = VSettings.load();
            var allowP2P = settings.IsP2PEnabled;

            m_allowP2P_Toggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_AllowP2P
            };

            m_allowP2P_Toggle.IsToggled = allowP2P;
            m_allowP2P_Toggle.Toggled += OnAllowP2PTapped;

            m_allowP2P_Label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_AllowP2P
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnAllowP2PTapped(null, null);
            };
            m_allowP2P_Label.GestureRecognizers.Add(tapGestureRecognizer);

            AddSettingsPair(m_allowP2P_Label, m_allowP2P_Toggle);
        }

        /// <summary>
        /// Translate chat row; enableTranslate can later grey out the label and switch without
        /// hiding them.
        /// </summary>
        private void makeTranslateChatChoice()
        {
            var settings = VSettings.load();
            var enChat = settings.IsTranslateChatEnabled;

            m_translateChatToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_TranslateChat
            };

            m_translateChatToggle.IsToggled = enChat;
            m_translateChatToggle.Toggled += OnTranslateChatTapped;

            m_translateChatLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_TranslateChat
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnTranslateChatTapped(null, null);
            };
            m_translateChatLabel.GestureRecognizers.Add(tapGestureRecognizer);

            AddSettingsPair(m_translateChatLabel, m_translateChatToggle);
        }

        /// <summary>
        /// Only called when AllowEditWhiteboard; enableShowEditButton later shows the row only to
        /// users with annotate or clear-own-annotation permission.
        /// </summary>
        private void makeShowEditButtonChoice()
        {
            var settings = VSettings.load();
            var editButtonEnabled = settings.IsShowEditButtonEnabled;

            m_annotationToolbarButtonToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            m_annotationToolbarButtonToggle.IsToggled = editButtonEnabled;

            m_annotationToolbarButtonToggle.Toggled += OnShowEditButtonTapped;

            m_annotationToolbarButtonLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_AnnotationToolbar
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnShowEditButtonTapped(null, null);
            };
            m_annotationToolbarButtonLabel.GestureRecognizers.Add(tapGestureRecognizer);

            AddSettingsPair(m_annotationToolbarButtonLabel, m_annotationToolbarButtonToggle);

        }

        /// <summary>
        /// Ignored while m_disableEvent is raised; otherwise saves the switch state and forwards it
        /// to the room if there is one. The ringtone, video, USB, network, UDP, P2P, translate and
        /// edit handlers below follow the same pattern.
        /// </summary>
        private void OnTaskListAudioTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                var settings = VSettings.load();
                settings.IsTaskListAutoAudioEnabled = m_taskListAudioToggle.IsToggled;
                settings.SaveSettings();

                if(m_room != null)
                {
                    m_room.SetTaskListAutoAudio(m_taskListAudioToggle.IsToggled);
                }
            }
        }

        private void OnRingtoneTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                var settings = VSettings.load();
                settings.IsRingtoneEnabled = m_ringtoneToggle.IsToggled;
                settings.SaveSettings();
                if (m_room != null)
                {
                    m_room.SetRingtoneEnabled(m_ringtoneToggle.IsToggled);
                }
            }
        }

        private void OnVideoResolutionTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                var settings = VSettings.load();
                settings.IsVideoLargeResolutionEnabled = m_videoResolutionToggle.IsToggled;
                settings.SaveSettings();

                if (m_room != null)
                {
                    m_room.SetVideoResolution(m_videoResolutionToggle.IsToggled);
                }
            }
        }

        /// <summary>
        /// Marks the choice as made by the user, so makeQRButtonChoice stops applying its device
        /// default the next time the page is built.
        /// </summary>
        private void OnQRButtonShowTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                var settings = VSettings.load();
                settings.IsQRButtonEnabled = m_QRCodeButtonToggle.IsToggled;
                // this is a user setting
                settings.IsQRButtonEnabledManuallySet = true;
                settings.SaveSettings();

                if (m_room != null)
                {
                    // The room is told to show or hide the QR button to match the saved value.
                    if (settings.IsQRButtonEnabled)
                        m_room.ShowQRButton(true);
                    else
                        m_room.ShowQRButton(false);
                }
            }
        }

        // Autostart VisionAR
        private void OnVisionARAutostartTapped(object sender, EventArgs e)
        {
            // Only turning the option on triggers the room's VisionAR action right away; turning
            // it off just saves.
            if (!m_disableEvent)
            {
                var settings = VSettings.load();
                settings.IsVisionARAutostartEnabled = m_VisionARAutostartToggle.IsToggled;
                settings.SaveSettings();

                if (m_room != null && settings.IsVisionARAutostartEnabled)
                {
                    m_room.OnVisionARButtonClicked();
                }
            }
        }

        private void OnUSBVideoTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                var settings = VSettings.load();
                settings.IsUSBVideoEnabled = m_USBVideoToggle.IsToggled;
                settings.SaveSettings();

                if (m_room != null)
                {
                    m_room.SetUSBVideo(m_USBVideoToggle.IsToggled);
                }
            }
        }

        // Based on OS version and runtime platform, is Camera2 API supported
        public static bool IsCamera2APISupported()
        {
            // If app is running on DigiLens, then return we support
            if (App.IsRunningOnDigiLens(App.s_userRecord))
                return true;

            // If app is running on HMT, then return we support
            if (App.IsRunningOnHMT(App.s_userRecord))
                return true;

            // If app is not running on Android, then return we don't support
            if (Device.RuntimePlatform != Device.Android)
                return false;

            // Elsewhere on Android the version text must parse as a whole number, since int.Parse
            // throws a FormatException otherwise; "30" passes and "29" fails.
            return int.Parse(BaseDevice.CreateNewInstance().GetVersion()) > 29;
        }

        /// <summary>
        /// Write-only: applies a default camera choice only while the user has not chosen one,
        /// clamps it to false when unsupported, saves it, and mirrors it into the switch under
        /// m_disableEvent when the switch exists.
        /// </summary>
        public bool UseCamera2API
        {
            set
            { 
                IVSettings settings = VSettings.load();
                if (!settings.IsEnhancedCameraManuallySet)
                {
                    m_useCamera2API = value;
                    if (!IsCamera2APISupported())
                    {
                        m_useCamera2API = false;
                    }

                    settings.IsEnhancedCameraEnabled = m_useCamera2API;

                    settings.SaveSettings();

                    if (m_cameraToggle != null)
                    {
                        m_disableEvent = true;
                        m_cameraToggle.IsToggled = m_useCamera2API;
                        m_disableEvent = false;
                    }
                }
            }
        }
        /// <summary>
        /// On HMT, the current choice of the last built page, or the support check before any page
        /// exists; on other devices, just the support check.
        /// </summary>
        public static bool IsCamera2APIInUse
        {
            get
            {
                if (App.IsRunningOnHMT(App.s_userRecord))
                {
                    if(s_theSettings == null)
                    {
                        return IsCamera2APISupported();
                    }
                    return s_theSettings.m_useCamera2API;
                }
                else
                {
                    return IsCamera2APISupported();
                }
            }
        }
        
        /// <summary>
        /// Starts from the stored value, forced to false when unsupported, and keeps the field in
        /// step with the switch. Built hidden; updatePermissions shows it only on HMT when the room
        /// allows the camera.
        /// </summary>
        private void makeCameraChoice()
        {
            var settings = VSettings.load();
            var useEnhancedCamera = settings.IsEnhancedCameraEnabled;

            if (!IsCamera2APISupported())
            {
                useEnhancedCamera = false;
            }

            m_cameraToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_EnhancedCamera
            };

            m_useCamera2API = useEnhancedCamera;

            m_cameraToggle.IsToggled = m_useCamera2API;
            m_cameraToggle.Toggled += OnUseCameraTapped;

            m_cameraLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_EnhancedCamera
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                OnUseCameraTapped(null, null);
            };
            m_cameraLabel.GestureRecognizers.Add(tapGestureRecognizer);

            m_cameraLabel.IsVisible = false;
            m_cameraToggle.IsVisible = false;

            AddSettingsPair(m_cameraLabel, m_cameraToggle);
        }

        /// <summary>
        /// Flips the field rather than reading the switch, so it works both for a switch toggle and
        /// for a label tap. From the label tap (sender null) it pushes the new value into the
        /// switch, and m_disableEvent stops the resulting Toggled event from flipping it back. It
        /// then records the choice as manual, saves it and refreshes the snapshot row.
        /// </summary>
        private void OnUseCameraTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                m_disableEvent = true;
                m_useCamera2API = !m_useCamera2API;

                if (sender != m_cameraToggle)
                {
                   m_cameraToggle.IsToggled = m_useCamera2API;
                }

                IVSettings settings = VSettings.load();
                settings.IsEnhancedCameraManuallySet = true;
                settings.IsEnhancedCameraEnabled = m_useCamera2API;

                settings.SaveSettings();

                showOrHideSnapshotResolutionRow();

                m_disableEvent = false;
            }
        }

        /// <summary>
        /// Saves and forwards the new mode unless the change came from setAudioSpeakerPhoneState;
        /// on HMT the picker is released either way.
        /// </summary>
        private void OnAudioOutputChanged(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                AudioOutputMode userAudio = (AudioOutputMode)m_audioOutputSelector.SelectedIndex;
                IVSettings settings = VSettings.load();
                settings.AudioOutputMode = userAudio;
                settings.SaveSettings();

                if(m_room != null) {
                    m_room.SetAudioSpeakerPhoneMode(userAudio);
                }
            }

            if (App.IsRunningOnHMT(App.s_userRecord))
            {
                Picker picker = sender as Picker;
                if (picker != null)
                {
                    picker.Unfocus();
                }
            }
        }

        private void OnNetworkHealthTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                var isEnabled = m_showNetStatsToggle.IsToggled;

                var settings = VSettings.load();
                settings.IsNetworkHealthEnabled = isEnabled;
                settings.SaveSettings();

                if(m_room != null)
                {
                    m_room.SetNetworkHealthEnabled(isEnabled);
                }

            }
        }

        /// <summary>
        /// Records that the user set UDP, alongside the value.
        /// </summary>
        private void OnAllowUDPTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                var isEnabled = m_allowUDP_Toggle.IsToggled;

                var settings = VSettings.load();
                settings.IsUDPEnabled = isEnabled;
                settings.IsUDPSetByUser = true;
                settings.SaveSettings();

                if (m_room != null)
                {
                    m_room.SetAllowUDP(isEnabled);
                }
            }
        }

        /// <summary>
        /// Records that the user set P2P, alongside the value.
        /// </summary>
        private void OnAllowP2PTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                var isEnabled = m_allowP2P_Toggle.IsToggled;

                var settings = VSettings.load();
                settings.IsP2PEnabled = isEnabled;
                settings.IsP2PSetByUser = true;
                settings.SaveSettings();

                if (m_room != null)
                {
                    m_room.SetAllowP2P(isEnabled);
                }
            }
        }

        private void OnTranslateChatTapped(object sender, EventArgs e)
        {
            if (!m_disableEvent)
            {
                var isEnabled = m_translateChatToggle.IsToggled;

                var settings = VSettings.load();
                settings.IsTranslateChatEnabled = isEnabled;
                settings.SaveSettings();

                if (m_room != null)
                {
                    m_room.SetTranslateChatEnabled(isEnabled);
                }
            }
        }

        /// <summary>
        /// Forwards to the room's SetShowEditWhiteboardButton after saving; only reachable where
        /// the edit row was built.
        /// </summary>
        private void OnShowEditButtonTapped(object sender, ToggledEventArgs e)
        {
            if (!m_disableEvent)
            {
                var showEditButtonEnabled = m_annotationToolbarButtonToggle.IsToggled;

                var settings = VSettings.load();
                settings.IsShowEditButtonEnabled = showEditButtonEnabled;
                settings.SaveSettings();

                if (m_room != null)
                {
                    m_room.SetShowEditWhiteboardButton(showEditButtonEnabled);
                }
            }
        }

        /// <summary>
        /// Greys out or re-enables both the label and the switch; visibility is left unchanged.
        /// </summary>
        public void enableTranslate(bool isEnabled)
        {
            m_translateChatLabel.IsEnabled = m_translateChatToggle.IsEnabled = isEnabled;
        }

        /// <summary>
        /// Mirrors room state into the switch without saving or calling back into the room; the
        /// set*State methods below follow the same pattern.
        /// </summary>
        public void setTranslateChatState(bool isEnabled)
        {
            m_disableEvent = true;

            m_translateChatToggle.IsToggled = isEnabled;

            m_disableEvent = false;
        }

        public void setTaskListAutoAudioState(bool isEnabled)
        {
            m_disableEvent = true;

            m_taskListAudioToggle.IsToggled = isEnabled;

            m_disableEvent = false;
        }

        public void setRingtoneState(bool isEnabled)
        {
            m_disableEvent = true;

            m_ringtoneToggle.IsToggled = isEnabled;

            m_disableEvent = false;
        }

        public void setNetworkHealthState(bool isEnabled)
        {
            m_disableEvent = true;

            m_showNetStatsToggle.IsToggled = isEnabled;

            m_disableEvent = false;
        }

        public void setUDPState(bool isEnabled)
        {
            m_disableEvent = true;

            m_allowUDP_Toggle.IsToggled = isEnabled;

            m_disableEvent = false;
        }

        public void setP2PState(bool isEnabled)
        {
            m_disableEvent = true;

            m_allowP2P_Toggle.IsToggled = isEnabled;

            m_disableEvent = false;
        }

        /// <summary>
        /// Clamps to false when Camera2 is unsupported. It updates the field, the switch and row
        /// visibility without saving the value.
        /// </summary>
        public void setEnhancedCameraEnabled(bool isEnabled)
        {
            if (isEnabled && !IsCamera2APISupported())
            {
                isEnabled = false;
            }
            m_useCamera2API = isEnabled;
            if (m_cameraToggle != null)
            {
                m_disableEvent = true;
                m_cameraToggle.IsToggled = isEnabled;
                m_disableEvent = false;
            }
            showOrHideSnapshotResolutionRow();
        }

        /// <summary>
        /// Also updates the static flag, so UseMaxResSnapshot follows the room at once; nothing is
        /// saved.
        /// </summary>
        public void setMaxSnapshotResEnabled(bool isEnabled)
        {
            m_disableEvent = true;

            m_snapshotResolutionToggle.IsToggled = isEnabled;
            s_useMaxSnapshot = isEnabled;

            m_disableEvent = false;
        }

        public void setUSBVideoState(bool isEnabled)
        {
            m_disableEvent = true;

            m_USBVideoToggle.IsToggled = isEnabled;

            m_disableEvent = false;
        }

        public void setVideoLargeState(bool isEnabled)
        {
            m_disableEvent = true;

            m_videoResolutionToggle.IsToggled = isEnabled;

            m_disableEvent = false;
        }

        /// <summary>
        /// The index is the enum value, matching how makeAudioSpeakerChoice fills the picker.
        /// </summary>
        public void setAudioSpeakerPhoneState(AudioOutputMode mode)
        {
            m_disableEvent = true;

            m_audioOutputSelector.SelectedIndex = (int)mode;

            m_disableEvent = false;
        }

        /// <summary>
        /// The text always reads TCP, UDP, P2P in that order even though the parameters come UDP
        /// first; (false, true, true) gives the TCP on, UDP off and P2P on labels joined by " - ".
        /// </summary>
        public void SetNetProtocols(bool haveUDP, bool haveTCP, bool haveP2P)
        {
            m_netLabel.Text = (haveTCP ? AppResources.Label_TCP_ON : AppResources.Label_TCP_OFF);
            m_netLabel.Text += " - ";
            m_netLabel.Text += (haveUDP ? AppResources.Label_UDP_ON : AppResources.Label_UDP_OFF);
            m_netLabel.Text += " - ";
            m_netLabel.Text += (haveP2P ? AppResources.Label_P2P_ON : AppResources.Label_P2P_OFF);
        }

        /// <summary>
        /// Shows the edit row, its container and its separator when the room grants annotate or
        /// clear-own-annotation permission, and hides them otherwise. Without a room, or where
        /// whiteboard editing is off, it does nothing and the row keeps whatever visibility it had.
        /// </summary>
        public void enableShowEditButton()
        {
            if (!AllowEditWhiteboard || m_room == null)
            {
                return;
            }

            var hasAnno = m_room.haveRoomPermission(Util.RoomPermissions.Annotate);
            var hasClearMine = m_room.haveRoomPermission(Util.RoomPermissions.ClearMyAnnoPerm);

            var show = hasAnno || hasClearMine;

            m_annotationToolbarButtonLabel.IsVisible = m_annotationToolbarButtonToggle.IsVisible = show;
            var stackLayout = m_annotationToolbarButtonLabel.Parent as StackLayout;
            if (stackLayout != null) {
                stackLayout.IsVisible = m_annotationToolbarButtonLabel.IsVisible;
            }
            if (m_editButtonSeparator != null)
            {
                m_editButtonSeparator.IsVisible = m_annotationToolbarButtonLabel.IsVisible;
            }
        }

        /// <summary>
        /// The early return also covers the case where the edit switch was never built.
        /// </summary>
        public void setShowEditButtonState(bool isEnabled)
        {
            if (!AllowEditWhiteboard)
            {
                return;
            }

            m_disableEvent = true;

            m_annotationToolbarButtonToggle.IsToggled = isEnabled;

            m_disableEvent = false;
        }

        /// <summary>
        /// Recomputes row visibility from the room's permissions and from whether a USB camera is
        /// attached; without a room nothing changes. The row helpers at the end run after the
        /// visibility here is set, since they read it.
        /// </summary>
        public void updatePermissions()
        {
            if (m_room == null)
                return;

            bool haveRoomVideoPermissions = m_room.CameraAllowed;
            bool visionAREnabled = m_room.VisionARAllowed;
            // The USB row needs both an attached USB camera and camera permission.
            bool usbVideoEnabled = App.m_isUSBCameraAttached && m_room.CameraAllowed;
            bool cameraToggleEnable = IsCamera2APISupported() && m_room.CameraAllowed;
            bool qrVisionAREnabled = m_room.CameraAllowed;

            // For non HMT, don't show control and keep it as FALSE
            if (!App.IsRunningOnHMT(App.s_userRecord))
            {
                // The camera row is forced hidden off HMT even where Camera2 is supported.
                cameraToggleEnable = false;
            }

            // Null checks cover rows that are Android only or only built when Camera2 is
            // supported.
            if (m_QRCodeButtonLabel != null)
                m_QRCodeButtonLabel.IsVisible = qrVisionAREnabled;
            if (m_QRCodeButtonToggle != null)
                m_QRCodeButtonToggle.IsVisible = qrVisionAREnabled;
            if (m_USBVideoLabel != null)
                m_USBVideoLabel.IsVisible = usbVideoEnabled;
            if (m_USBVideoToggle != null)
                m_USBVideoToggle.IsVisible = usbVideoEnabled;
            if (m_VisionARAutostartLabel != null)
                m_VisionARAutostartLabel.IsVisible = visionAREnabled;
            if (m_VisionARAutostartToggle != null)
                m_VisionARAutostartToggle.IsVisible = visionAREnabled;

            m_videoResolutionLabel.IsVisible = haveRoomVideoPermissions;
            m_videoResolutionToggle.IsVisible = haveRoomVideoPermissions;
            var v2SL = m_videoResolutionLabel.Parent as StackLayout;
            if (v2SL != null) {
                v2SL.IsVisible = haveRoomVideoPermissions;
            }

            if (m_cameraLabel != null)
                m_cameraLabel.IsVisible = cameraToggleEnable;
            if (m_cameraToggle != null)
                m_cameraToggle.IsVisible = cameraToggleEnable;

            // The snapshot row and the video separator read the camera switch, so they are
            // refreshed after its visibility is set above.
            showOrHideSnapshotResolutionRow();
            enableShowEditButton();
            ShowHideVideoSeparator();
            ShowHideShowSnapshotsAutoChoice();
        }

        /// <summary>
        /// In portrait every listed label goes back to the medium size. In landscape the ringtone
        /// label is the probe: if its laid-out height already exceeds its font size nothing
        /// changes; otherwise the size becomes that height minus 6, so a label 20 units high with
        /// font 22 gets 14.
        /// </summary>
        private void adjustFontSizeForLabels(bool isPortraitMode)
        {
            double fontSize;

            if (isPortraitMode)
            {
                fontSize = Base.DeviceUtils.OnPlatform<double>(Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                                Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                                Device.GetNamedSize(NamedSize.Medium, typeof(Label)));
            }
            else
            {
                double usedHeight = m_ringtoneToggleLabel.Height;
                double currentFontSize = m_ringtoneToggleLabel.FontSize;

                if(usedHeight > currentFontSize)
                {
                    return;
                }

                fontSize = usedHeight - 6;
            }

            // Only these labels and the three below are resized; rows such as the QR, USB,
            // VisionAR, language and upload rows keep the size they were built with.
            m_videoResolutionLabel.FontSize = m_snapshotResolutionLabel.FontSize = m_taskListAudioLabel.FontSize
                = m_ringtoneToggleLabel.FontSize = m_audioSpeakerPhoneLabel.FontSize = m_showNetStatsLabel.FontSize
                    = m_allowUDP_Label.FontSize = m_allowP2P_Label.FontSize = m_translateChatLabel.FontSize = fontSize;

            // The camera label only exists where Camera2 is supported.
            if(m_cameraLabel != null)
            {
                m_cameraLabel.FontSize = fontSize;
            }

            m_msgDurationName.FontSize = fontSize;

            // The edit label only exists when whiteboard editing is allowed.
            if (AllowEditWhiteboard)
            {
                m_annotationToolbarButtonLabel.FontSize = fontSize;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Height greater than width counts as portrait; a square size is treated as landscape.
            bool isPortraitMode = height > width;

            adjustFontSizeForLabels(isPortraitMode);
        }

        /// <summary>
        /// Each time the page shows, the edit row is refreshed from the room's current permissions,
        /// the help command list is rebuilt, and with focus state shown the highlight moves back to
        /// the first entry.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            enableShowEditButton();
            updateHelpCommandList();

            if (App.IsShowFocusState)
            {
                SetFocus();
            }
        }

        private void updateHelpCommandList()
        {
            // Cleared first, so each call rebuilds the list from scratch.
            m_vcMgr.Clear();
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_CloseSettings);
            m_vcMgr.AddHelpCmd(AppResources.Label_AutoPlayTaskAudio);
            m_vcMgr.AddHelpCmd(AppResources.Label_Ringtone);
            m_vcMgr.AddHelpCmd(AppResources.Label_TranslateChat);
            m_vcMgr.AddHelpCmd(AppResources.Label_ShowNetworkHealth);
            m_vcMgr.AddHelpCmd(VoiceCommands.VC_ToggleSpeakerPhone);
            m_vcMgr.AddHelpCmd(AppResources.Label_EnableLargeVideo);
            m_vcMgr.AddHelpCmd(AppResources.Label_EnhancedCamera);
            m_vcMgr.AddHelpCmd(AppResources.Label_MaxSnapshotRes);
            m_vcMgr.AddHelpCmd(AppResources.Label_UploadContentToDailyFolder);
            m_vcMgr.UpdateShowHelp();
        }

        /// <summary>
        /// Wraps a label and its control in one horizontal row, label on the left and control at
        /// the end, appends it to the list, and registers the whole row when the tab order exists.
        /// In that case Pickers are disabled, which also keeps SetFocus(View) from focusing them.
        /// </summary>
        private void AddSettingsPair(Label settingName, View settingControl)
        {
            settingName.HorizontalOptions = LayoutOptions.StartAndExpand;
            settingName.VerticalOptions = LayoutOptions.Center;
            settingName.LineBreakMode = LineBreakMode.WordWrap;
            settingName.TextColor = Color.Black;

            settingControl.HorizontalOptions = LayoutOptions.End;
            settingControl.VerticalOptions = LayoutOptions.Center;

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 4)
            };

            stackLayout.Children.Add(settingName);
            stackLayout.Children.Add(settingControl);

            m_mainLayout.Children.Add(stackLayout);

            if (m_viewsInTabOrder != null)
            {
                m_viewsInTabOrder.Add(stackLayout); // tab to the whole row to keep the pair together

                Picker p = settingControl as Picker;
                if( p != null)
                {
                    p.IsEnabled = false; // Picker nested within the row cannot receive focus
                }
            }
        }

        /// <summary>
        /// Appends a rule from UiUtils to the list and returns it, so callers can keep it and hide
        /// it later.
        /// </summary>
        private BoxView AddSeparatorLine()
        {
            BoxView line = UiUtils.CreateHorizontalRule();
            m_mainLayout.Children.Add(line);
            return line;
        }
        /// <summary>
        /// The separator stays visible if any of the three video switches exists and is visible;
        /// with no camera row and the other two hidden, it is hidden.
        /// </summary>
        private void ShowHideVideoSeparator()
        {
            bool videoSettingsHidden =
                ((m_videoResolutionToggle == null) || !m_videoResolutionToggle.IsVisible) &&
                ((m_cameraToggle == null) || !m_cameraToggle.IsVisible) &&
                ((m_snapshotResolutionToggle == null) || !m_snapshotResolutionToggle.IsVisible);

            if (m_videoSettingSeparator != null)
            {
                m_videoSettingSeparator.IsVisible = !videoSettingsHidden;
            }
        }

        /**
         * Upload New Content row
         **/
        private void MakeUploadNewContentChoice()
        {
            // The upload row is always visible and only saves; there is no room call for it.
            IVSettings settings = VSettings.load();
            bool uploadNewContentToDailyFolder = settings.IsUploadNewContentToDailyFolder;

            m_newContentToDailyFolderToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_UploadContentToDailyFolder
            };

            m_newContentToDailyFolderToggle.IsToggled = uploadNewContentToDailyFolder;

            m_newContentToDailyFolderToggle.Toggled += OnUploadNewContentTapped;

            m_newContentToDailyFolderLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_UploadContentToDailyFolder
            };

            AddSettingsPair(m_newContentToDailyFolderLabel, m_newContentToDailyFolderToggle);
        }

        private void OnUploadNewContentTapped(object sender, ToggledEventArgs e)
        {
            if (!m_disableEvent)
            {
                var isEnabled = m_newContentToDailyFolderToggle.IsToggled;

                var settings = VSettings.load();
                settings.IsUploadNewContentToDailyFolder = isEnabled;
                settings.SaveSettings();
            }
        }

        /**
         * Show snapshots automatically row
         **/
        private void MakeShowSnapshotsAutoChoice()
        {
            // The starting value comes from App rather than a fresh VSettings load, while changes
            // are saved to IsShowSnapshotsAutomatically.
            bool showAutomatically = App.getShowSnapsAutomaticallySettingValue();

            m_showSnapshotsAutomaticallyToggle = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                StyleId = AppResources.Label_showSnapshotsAutomatically
            };

            m_showSnapshotsAutomaticallyToggle.IsToggled = showAutomatically;

            m_showSnapshotsAutomaticallyToggle.Toggled += OnShowSnapsAutoTapped;

            m_showSnapshotsAutomaticallyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = labelFontSize,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_showSnapshotsAutomatically
            };

            AddSettingsPair(m_showSnapshotsAutomaticallyLabel, m_showSnapshotsAutomaticallyToggle);            
        }

        private void OnShowSnapsAutoTapped(object sender, ToggledEventArgs e)
        {
            if (!m_disableEvent)
            {
                var showAutomatically = m_showSnapshotsAutomaticallyToggle.IsToggled;

                var settings = VSettings.load();
                settings.IsShowSnapshotsAutomatically = showAutomatically;
                settings.SaveSettings();
            }
        }

        /// <summary>
        /// Shows the row only when a room exists and allows the camera; only the row container's
        /// visibility changes.
        /// </summary>
        private void ShowHideShowSnapshotsAutoChoice()
        {
            if (m_showSnapshotsAutomaticallyLabel != null)
            {
                bool shouldShow = false;

                if (m_room != null)
                {
                    shouldShow = m_room.CameraAllowed;
                }

                var sl = m_showSnapshotsAutomaticallyLabel.Parent as StackLayout;
                if (sl != null)
                {
                    sl.IsVisible = shouldShow;
                }
            }           
        }

        /// <summary>
        /// Sends the delete-account subtype, cast to ushort, through SendGetUrlForLongItem with 0
        /// as its first argument when the app has a manager client; nothing else happens here.
        /// </summary>
        void OnDeleteAccountTapped(object sender, EventArgs e)
        {
            Logger.DLog("settings - delete account");

            ManagerClient gmc = ((App)Application.Current).GetManagerClient();
            if (gmc != null)
                gmc.SendGetUrlForLongItem(0, (ushort)Util.SubType.DeleteAccountRequest);
        }

        /// <summary>
        /// Same pop as the HMT dummy close button; the task is not awaited.
        /// </summary>
        private void ClosePage()
        {
            Logger.DLog("Settings.ClosePage");
            App.Current.MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Does nothing unless focus state is shown; otherwise highlights the first entry in the
        /// tab order, the close button.
        /// </summary>
        public void SetFocus()
        {
            if (!App.IsShowFocusState)
            {
                return;
            }

            if (m_viewsInTabOrder.Count > 0)
            {
                SetFocus(m_viewsInTabOrder[0]);
            }
        }

        /// <summary>
        /// Always reports the key as handled. The first key press only places the highlight on the
        /// first entry, and Enter is swallowed. Tab and Right move forward and any other key moves
        /// backward, skipping entries whose view is hidden.
        /// </summary>
        public bool OnKeyPressedEvent(KeyCode keyCode)
        {
            Logger.DLog("Settings.OnKeyPressedEvent: keyCode = {0} ", keyCode);

            if (m_viewWithKeyboardFocus == null) // no control selection yet, use default
            {
                SetFocus();
                return true; // already handled
            }

            switch (keyCode)
            {
                case KeyCode.Enter:
                    // only close dialog from close button, ignore enter from other controls
                    return true; // already handled
            }

            // handle tab/altTab navigation
            bool isTab =
                (keyCode == KeyCode.Tab) ||
                (keyCode == KeyCode.Right);

            // -1 when the highlighted view is not in the list, so Tab then lands on index 0 and
            // other keys on the last index.
            int tabIdx = m_viewsInTabOrder.IndexOf(m_viewWithKeyboardFocus);

            bool foundVisbileTab = false;
            // Steps at most Count times with wrap-around: with five entries, index 4 plus Tab
            // gives 0, or 1 if entry 0 is hidden. If every entry is hidden, the loop stops after
            // Count steps, back on the starting index.
            for (int i=0; !foundVisbileTab && i<m_viewsInTabOrder.Count; i++)
            {
                // keep moving in tab order in case elements not visible
                if (isTab)
                {
                    tabIdx++; // move from current element
                    if (tabIdx>=m_viewsInTabOrder.Count)
                    {
                        tabIdx = 0;
                    }
                }
                else
                {
                    tabIdx--; // move from current element
                    if (tabIdx < 0)
                    {
                        tabIdx = m_viewsInTabOrder.Count - 1;
                    }
                }

                if(m_viewsInTabOrder[tabIdx].IsVisible)
                {
                    foundVisbileTab = true;
                }
            }

            Logger.DLog("Settings.OnKeyPressedEvent: new idx = {0} ", tabIdx);

            View v = m_viewsInTabOrder[tabIdx];
            SetFocus(v);
            return true;
        }

        /// <summary>
        /// Moves the highlight: the previous view loses its highlight color and, if it is a row,
        /// its control loses focus. The new view gets the selected color; a Button gets native
        /// focus, a row focuses its control only when enabled and visible, and the scroll view
        /// brings it into view.
        /// </summary>
        private void SetFocus(View v)
        {
            if (m_viewWithKeyboardFocus != null)
            {
                m_viewWithKeyboardFocus.BackgroundColor = Color.Transparent;

                StackLayout sl = m_viewWithKeyboardFocus as StackLayout;
                if (sl != null)
                {
                    if (sl.Children.Count > 1)
                    {
                        // Children[1] is the control AddSettingsPair placed after the label.
                        View v2 = sl.Children[1]; // don't touch parent

                        if (v2.IsFocused)
                        {
                            v2.Unfocus();
                        }
                    }
                }

                m_viewWithKeyboardFocus = null; // clear so we don't set unselected bgcolor in case of button
            }

            m_viewWithKeyboardFocus = v; // old value cleared or set to unselected bgcolor
            m_viewWithKeyboardFocus.BackgroundColor = UiUtils.BackgroundColorSelectedItem;

            // The close button's Focused handler keeps this focus because m_viewWithKeyboardFocus
            // already points at it.
            if (m_viewWithKeyboardFocus is Button)
            {
                m_viewWithKeyboardFocus.Focus();
            }
            else
            {
                StackLayout sl = m_viewWithKeyboardFocus as StackLayout;
                if (sl != null)
                {
                    if (sl.Children.Count > 1)
                    {
                        View v2 = sl.Children[1]; // don't touch parent

                        if(v2.IsEnabled && v2.IsVisible)
                        {
                            v2.Focus();
                        }
                    }
                }
            }

            // Scrolls without animation, and the returned task is not awaited.
            m_scrollView.ScrollToAsync(m_viewWithKeyboardFocus, ScrollToPosition.MakeVisible, false);
        }
    }
}
