/*
 * Builds and runs a sign-in screen with two collapsible paths (email with either a password or a
 * browser-based server-side step, and name plus room key), plus a single re-enter button shown
 * instead in some states. User actions fill fields on manager.userRecord and either send a request
 * on a live connection or call BeginConnect; the outcome comes back through the public On...
 * callbacks (account info, login error, portal setup, authorization, client URLs, password reset,
 * lost connection), which update the same widgets. IsBusy drives a full-screen spinner guarded by
 * a 20 second one-shot timer, and IsWaitingAuthentication marks a pending browser step guarded by
 * an 1800 second timer. Layout is built once in the constructor but only placed into the
 * RelativeLayout on each SizeChanged, so nothing appears before the first size event.
 */
using System;
using System.Threading;
using Xamarin.Forms;
using Vclient;
using Base;
using MyRoomUtil;

namespace MiroBex
{
    /// <summary>
    /// Page owning all login widgets; every handler here expects to run on the UI thread, and the
    /// two timer callbacks marshal back to it before touching controls.
    /// </summary>
    public class LoginPage : ContentPage
    {
        /// <summary>
        /// Connection and session object shared with the rest of the app; handlers write logon
        /// details into its userRecord before calling BeginConnect or a Send method, so the record
        /// must be filled first.
        /// </summary>
        private ManagerClient manager;
        /// <summary>
        /// Spinner whose visibility and running state are bound to the page's IsBusy, so
        /// SetSpinning only has to change IsBusy.
        /// </summary>
        ActivityIndicator waitIndicator;
        /// <summary>
        /// Full-size container for the spinner; SetSpinning tints it and raises it above the other
        /// children so it also blocks taps while busy.
        /// </summary>
        StackLayout waitIndicatorLayout;

        /// <summary>
        /// Single-button path shown instead of the login options after logout or lost connection
        /// under Util.IsVRG; it starts a device logon.
        /// </summary>
        Button m_buttonReenterRoom;
        StackLayout m_layoutDeviceOptions;

        /// <summary>
        /// Full-page overlay added last in both layouts so it covers everything while IsVisible is
        /// true; its Done event hides it again.
        /// </summary>
        SettingsView m_settingsView;
        Image m_settings;

        Image m_appLogo;
        Image m_draroroLogo;
        StackLayout m_logoLayout;

        Frame m_layoutEmail;
        StackLayout m_layoutEmailInput;
        Button m_emailLoginButton;
        Entry m_emailEntry;
        Entry m_passwordEntry;
        Button m_buttonVerifyEmail;
        Button m_buttonVerifyPassword;
        Label m_loginMessage;

        Frame m_layoutKey;
        StackLayout m_layoutKeyInput;
        Button m_keyLoginButton;
        Entry m_nameEntry;
        Entry m_keyEntry;
        Button m_buttonEnterRoom;
        Label m_privacyLabel;
        Label m_eulaLabel;
        /// <summary>
        /// Set when the terms link is tapped while disconnected, so OnClientUrlsLoaded can replay
        /// the tap once the URL table has arrived.
        /// </summary>
        Boolean m_waitingForEulaUrl = false;
        /// <summary>
        /// Same deferral as m_waitingForEulaUrl, for the privacy link; OnClientUrlsLoaded serves
        /// only one of the two per call.
        /// </summary>
        Boolean m_waitingForPrivacyUrl = false;

        StackLayout m_layoutAllOptions;
        StackLayout m_layoutLoginOptions;
        ScrollView m_scrollView;

        Label m_labelCreateAccount;
        /// <summary>
        /// Set by the create-account tap and consumed (reset) in OnClientUrlsLoaded, which then
        /// opens the URL or shows an error.
        /// </summary>
        bool m_openCreateAccountLink = false;

        /// <summary>
        /// Root of the page; it starts empty and its children are cleared and re-added on every
        /// size change.
        /// </summary>
        RelativeLayout m_mainLayout;
        /// <summary>
        /// True from StartAuthenticationTimer until the authorization response, timeout, resume, or
        /// lost connection clears it; several callbacks check it to know whether a browser step is
        /// still pending.
        /// </summary>
        public bool IsWaitingAuthentication { get; private set; }

        /// <summary>
        /// Guards InitializeUI so margins and paddings are computed only from the first size the
        /// page receives.
        /// </summary>
        bool m_isUISet = false;
        /// <summary>
        /// One-shot timer that forces the spinner off if no response stops it within
        /// M_TIME_LIMIT_GENERAL seconds.
        /// </summary>
        Timer m_spinningTimer;

        Label m_labelAuthenticationMsg;
        Button m_buttonServerSideAuth;
        /// <summary>
        /// One-shot timer limiting how long the browser step may take before it is reported as a
        /// timeout.
        /// </summary>
        Timer m_authenticationTimer;
        /// <summary>
        /// Spinner limit in seconds, used by StartSpinningTimer.
        /// </summary>
        private const int M_TIME_LIMIT_GENERAL = 20;
        /// <summary>
        /// Server-side authentication limit in seconds; also sent in failure reports as
        /// timeLimitInSeconds.
        /// </summary>
        private const int M_TIME_LIMIT_SERVER_SIDE_AUTHENTICATION = 1800;  // 30 mins

        Label m_labelForgotPassword;

        private VoiceCommandMgr m_vcMgr;

        /// <summary>
        /// Handle of the open dialog offering the authentication page; non-null only while that
        /// dialog is shown, so SetAuthenticationMessage knows whether to close it.
        /// </summary>
        private object m_directToAuthPageDlg;
        /// <summary>
        /// Failure report for the browser step; created lazily, reset at each start, and filled by
        /// the response and timeout handlers before HandleFederatedIdFailure sends it.
        /// </summary>
        private FederatedIdentityDetails m_fedIdFailureDetails;

        //Created styles for email login option against suggested color pallet
        Color m_draroroSlate = Color.FromRgb(96, 121, 141);
        Color m_draroroGreen = Color.FromRgb(1, 169, 130);
        Color m_draroroPurple = Color.FromRgb(97, 71, 103);
        Color m_draroroGray = Color.FromRgb(204, 204, 204);
        /// <summary>
        /// Text color for links after they have been opened; the constructor replaces this default
        /// with a per-platform value.
        /// </summary>
        string m_hexColorVisitedLink = "0B0080";

        /// <summary>
        /// Builds every control, wires handlers, and sets initial visibility: password field, its
        /// button, auth message, refresh button, forgot-password link and reenter option all start
        /// hidden, and the email path is the only one with its input showing by default.
        /// </summary>
        public LoginPage(ManagerClient aManager)
        {
            manager = aManager;
            // Voice command manager for this page; its help list is filled in
            // updateHelpCommandList on appearing and cleared while settings are open.
            m_vcMgr = new VoiceCommandMgr(this, true);

            m_settingsView = new SettingsView()
            {
                IsVisible = false
            };
            // Closing settings rebuilds the voice help list that OnSettingsButtonClicked cleared.
            m_settingsView.Done += OnSettingsButtonDone;

            string imageFilename = "draroroLogo.png";
            Image imDRAROROLogo = new Image
            {
                Source = new FileImageSource
                {
                    File = imageFilename
                },
                Aspect = Aspect.AspectFit,
                IsOpaque = true,
                Opacity = 1,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
            };
            m_draroroLogo = imDRAROROLogo;

            // The main logo file depends on Util.IsVRG; the logo background below follows the same
            // switch.
            imageFilename = Util.IsVRG ? "vrg.png" : "myroom.png";
            m_appLogo = new Image
            {
                Source = new FileImageSource
                {
                    File = imageFilename
                },
                Aspect = Aspect.AspectFit,
                IsOpaque = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            imageFilename = "gear.png";
            Image imSettings = new Image
            {
                Source = new FileImageSource
                {
                    File = imageFilename
                },
                Aspect = Aspect.AspectFill,
                IsOpaque = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true,
                StyleId = "hf_make_clickable|" + MiroBex.Resx.AppResources.Title_Settings,
            };
            m_settings = imSettings;

            // The gear is an Image, not a Button, so a tap recognizer supplies the click behavior.
            var aclTapped = new TapGestureRecognizer();
            aclTapped.Tapped += (s, e) =>
            {
                OnSettingsButtonClicked(s, e);
            };
            m_settings.GestureRecognizers.Add(aclTapped);

            // Under Util.IsVRG the logo area is transparent because the logo layout and scroll
            // view there overlap the full page; otherwise the logo panel has its own slate
            // background.
            var backgroundColor = Util.IsVRG ? Color.Transparent : m_draroroSlate;
            StackLayout slLogoLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = backgroundColor,
                Children = { m_appLogo, m_draroroLogo }
            };
            m_logoLayout = slLogoLayout;

            Button bButtonEmailOption = new Button
            {
                BackgroundColor = Color.White,
                Text = MiroBex.Resx.AppResources.Button_SignInEmail,
                TextColor = m_draroroGreen,
                BorderColor = m_draroroGreen,
                BorderWidth = 2,
                AutomationId = "LoginPage_EmailLoginButton"
            };
            m_emailLoginButton = bButtonEmailOption;
            // Expands the email path and collapses the key path, unless the email input is already
            // shown.
            m_emailLoginButton.Clicked += OnEmailSignInButtonClicked;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                m_emailLoginButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            }

            Entry bEmailEntry = new Entry
            {
                Keyboard = Keyboard.Email,
                PlaceholderColor = m_draroroGray,
                Placeholder = MiroBex.Resx.AppResources.Label_Email,
                Text = ""
            };
            m_emailEntry = bEmailEntry;
            // Any edit to the email collapses the password and server-side steps and re-evaluates
            // the verify button, so a changed address must be verified again.
            m_emailEntry.TextChanged += OnEmailTextChanged;

            // Password input stays hidden until OnAccountInfoResponse reports a password-based
            // account.
            Entry bPasswordEntry = new Entry
            {
                PlaceholderColor = m_draroroGray,
                IsPassword = true,
                Placeholder = MiroBex.Resx.AppResources.Label_Password,
                IsVisible = false,
                Text = ""
            };
            m_passwordEntry = bPasswordEntry;
            m_passwordEntry.TextChanged += OnPasswordChanged;

            // Round arrow buttons: the first platform value gives height 40, so size is 44 and the
            // corner radius 22; the others give 36, size 40 and radius 20, which makes each button
            // a circle.
            var height = DeviceUtils.OnPlatform<double>(40, 36, 36);
            double padding = 4;
            var size = height + padding;
            int halfsize = (int)(size / 2);
            // Arrow next to the email that asks for the account's logon info; it is gray and
            // disabled until the email holds non-whitespace text.
            Button bButtonVerifyEmail = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = size,
                HeightRequest = size,
                BackgroundColor = Color.Gray,
                CornerRadius = halfsize,
                ImageSource = "forwardArrowWhite.png"
            };
            m_buttonVerifyEmail = bButtonVerifyEmail;
            m_buttonVerifyEmail.Clicked += OnVerifyEmailClicked;

            // Arrow next to the password that submits email logon; hidden until a password account
            // is confirmed.
            Button bButtonVerifyPassword = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = size,
                HeightRequest = size,
                BackgroundColor = Color.Gray,
                CornerRadius = halfsize,
                ImageSource = "forwardArrowWhite.png",
                IsVisible = false
            };
            m_buttonVerifyPassword = bButtonVerifyPassword;
            m_buttonVerifyPassword.Clicked += OnVerifyPasswordClicked;

            // Status text for the server-side step, shown in the grid's third row beside the
            // refresh button.
            Label lAuthenticationMsg = new Label
            {
                IsVisible = false,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            m_labelAuthenticationMsg = lAuthenticationMsg;

            // Refresh button that restarts the server-side step after a failure, timeout, or
            // resume; SetAuthenticationMessage shows it only when given an image.
            Button bServerSideAuthButton = new Button
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = size,
                HeightRequest = size,
                BackgroundColor = m_draroroGreen,
                CornerRadius = halfsize,
                ImageSource = "refreshWhite.png"
            };
            m_buttonServerSideAuth = bServerSideAuthButton;
            m_buttonServerSideAuth.Clicked += OnServerSideAuthClicked;

            m_labelCreateAccount = new Label
            {
                Text = MiroBex.Resx.AppResources.Label_CreateFreeAccount,
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline,
                HorizontalTextAlignment = TextAlignment.Start
            };
            var tapCreateAccount = new TapGestureRecognizer();
            tapCreateAccount.Tapped += OnCreateAccountTapped;
            m_labelCreateAccount.GestureRecognizers.Add(tapCreateAccount);

            m_loginMessage = new Label
            {
                TextColor = Color.Red,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic
            };

            // Shown only once a password account is confirmed; tapping it sends a reset request
            // for the entered email.
            m_labelForgotPassword = new Label
            {
                Text = MiroBex.Resx.AppResources.Label_ForgotPassword,
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline,
                HorizontalTextAlignment = TextAlignment.Start,
                IsVisible = false
            };
            var tapForgotPassword = new TapGestureRecognizer();
            tapForgotPassword.Tapped += OnForgotPasswordTapped;
            m_labelForgotPassword.GestureRecognizers.Add(tapForgotPassword);

            // Two-column grid: the star column gives each entry or message all remaining width,
            // and the auto column keeps each round button at its requested size.
            Grid gEntriesGrid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            gEntriesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gEntriesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            gEntriesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            gEntriesGrid.Children.Add(m_emailEntry, 0, 0);
            gEntriesGrid.Children.Add(m_buttonVerifyEmail, 1, 0);

            // row 2
            gEntriesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gEntriesGrid.Children.Add(m_passwordEntry, 0, 1);
            gEntriesGrid.Children.Add(m_buttonVerifyPassword, 1, 1);

            // row 3
            gEntriesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gEntriesGrid.Children.Add(m_labelAuthenticationMsg, 0, 2);
            gEntriesGrid.Children.Add(m_buttonServerSideAuth, 1, 2);

            // Email input area: grid rows, a spacer, the red/black status message, then the two
            // links.
            StackLayout slEmailInputLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 10,
                Children = {
                    gEntriesGrid,
                    new BoxView { HeightRequest = 6 },
                    m_loginMessage,
                    m_labelForgotPassword,
                    m_labelCreateAccount
                }
            };
            m_layoutEmailInput = slEmailInputLayout;

            // Frame around the email option; ShowEmailLoginContainer switches its border and
            // background between expanded and collapsed looks.
            Frame frmLayoutEmail = new Frame
            {
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = { m_emailLoginButton, m_layoutEmailInput }
                },
                BorderColor = m_draroroGray,
                Padding = 0,
                HasShadow = false
            };
            m_layoutEmail = frmLayoutEmail;

            Button bButtonKeyOption = new Button
            {
                BackgroundColor = Color.White,
                Text = MiroBex.Resx.AppResources.Button_SignInKey,
                TextColor = m_draroroGreen,
                BorderColor = m_draroroGreen,
                BorderWidth = 2,
                AutomationId = "LoginPage_KeyLoginButton"
            };
            m_keyLoginButton = bButtonKeyOption;
            m_keyLoginButton.Clicked += OnEnterWithKeyButtonClicked;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                m_keyLoginButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            }

            Entry bNameEntry = new Entry
            {
                PlaceholderColor = m_draroroGray,
                Placeholder = MiroBex.Resx.AppResources.Label_Name,
                Text = ""
            };
            m_nameEntry = bNameEntry;

            Entry bKeyEntry = new Entry
            {
                PlaceholderColor = m_draroroGray,
                Placeholder = MiroBex.Resx.AppResources.Label_Key,
                Text = ""
            };
            m_keyEntry = bKeyEntry;

            // Submits name and key via OnEnterRoomButtonClicked.
            Button bReenterRoom = new Button
            {
                BackgroundColor = m_draroroGreen,
                Text = MiroBex.Resx.AppResources.Button_Enter,
                TextColor = Color.White
            };
            m_buttonEnterRoom = bReenterRoom;
            m_buttonEnterRoom.Clicked += OnEnterRoomButtonClicked;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                m_buttonEnterRoom.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            }

            // Visited-link color per platform; the first value matches the field's default.
            m_hexColorVisitedLink = DeviceUtils.OnPlatform<string>("0B0080", "00BFE5", "00BFE5");

            m_eulaLabel = new Label
            {
                Text = MiroBex.Resx.AppResources.Label_TermsOfServiceLinkText,
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline,
                HorizontalTextAlignment = TextAlignment.Start
            };
            var tapEula = new TapGestureRecognizer();
            tapEula.Tapped += OnEulaTapped;
            m_eulaLabel.GestureRecognizers.Add(tapEula);

            m_privacyLabel = new Label
            {
                Text = MiroBex.Resx.AppResources.Label_PrivacyStatement,
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline,
                HorizontalTextAlignment = TextAlignment.Start
            };
            var tapPrivacy = new TapGestureRecognizer();
            tapPrivacy.Tapped += OnPrivacyTapped;
            m_privacyLabel.GestureRecognizers.Add(tapPrivacy);

            // Key input area: name, key, spacer, enter button, spacer, then the terms and privacy
            // links, so those links are visible only while the key path is expanded.
            StackLayout slKeyInputLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = {
                    m_nameEntry,
                    m_keyEntry,
                    new BoxView { HeightRequest = 6 },
                    m_buttonEnterRoom,
                    new BoxView { HeightRequest = 6 },
                    m_eulaLabel,
                    m_privacyLabel
                }
            };
            m_layoutKeyInput = slKeyInputLayout;

            Frame frmLayoutKey = new Frame
            {
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = { m_keyLoginButton, m_layoutKeyInput }
                },
                BorderColor = m_draroroGray,
                Padding = 0,
                HasShadow = false
            };
            m_layoutKey = frmLayoutKey;

            Button bReenterRoomButton = new Button
            {
                BackgroundColor = Color.White,
                Text = MiroBex.Resx.AppResources.Button_Login,
                TextColor = m_draroroGreen,
                BorderColor = m_draroroGreen,
                BorderWidth = 2,
                AutomationId = "LoginPage_ReenterRoomButton"
            };
            m_buttonReenterRoom = bReenterRoomButton;
            m_buttonReenterRoom.Clicked += OnReenterButtonClicked;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                m_buttonReenterRoom.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            }

            // Holds only the reenter button and starts hidden; ShowReenterOption toggles it
            // independently of the login options.
            StackLayout slLayoutDeviceOptions = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Children = { m_buttonReenterRoom }
            };
            m_layoutDeviceOptions = slLayoutDeviceOptions;
            m_layoutDeviceOptions.IsVisible = false;    //initially hide reenter room option

            waitIndicator = new ActivityIndicator();
            waitIndicator.IsRunning = true;
            waitIndicator.IsEnabled = true;
            waitIndicator.IsVisible = true;
            // Binding against the page itself makes IsVisible and IsRunning follow the page's
            // IsBusy.
            waitIndicator.BindingContext = this;
            waitIndicator.SetBinding(Xamarin.Forms.ActivityIndicator.IsVisibleProperty, "IsBusy");
            waitIndicator.SetBinding(Xamarin.Forms.ActivityIndicator.IsRunningProperty, "IsBusy");
            waitIndicator.Color = m_draroroGreen;
            waitIndicator.VerticalOptions = LayoutOptions.CenterAndExpand;
            waitIndicator.HorizontalOptions = LayoutOptions.Center;

            var waitIndicatorStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { waitIndicator }
            };
            waitIndicatorLayout = waitIndicatorStack;

            StackLayout slLoginOptions = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children = {
                    m_layoutEmail,
                    new BoxView {HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 2, BackgroundColor = m_draroroGray},
                    m_layoutKey
                }
            };
            m_layoutLoginOptions = slLoginOptions;

            // Both option groups share one vertical stack inside the scroll view, so whichever is
            // visible is centered and can scroll on small screens.
            StackLayout slAllLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children = {
                    m_layoutLoginOptions,
                    m_layoutDeviceOptions
                }
            };
            m_layoutAllOptions = slAllLayout;

            m_scrollView = new ScrollView
            {
                Content = m_layoutAllOptions
            };

            m_mainLayout = new RelativeLayout();
            if (App.IsShowFocusState)
            {
                m_mainLayout.BackgroundColor = Color.White;
            }

            // The root is set as content now, but children are only added by OnSizeChanged once a
            // real size is known.
            Content = m_mainLayout;

            // Applies the iOS status-bar padding before layout so the first size event already
            // reflects it.
            AdjustForStatusBar();
            this.SizeChanged += OnSizeChanged;
            NavigationPage.SetBackButtonTitle(this, "");

            // Under Util.IsVRG the entries are left empty; otherwise the saved email, password and
            // name are restored from settings.
            if (!Util.IsVRG)
            {
                PopulateEmailPasswordEntries();
                PopulateNameKeyEntries();
            }
            this.IsWaitingAuthentication = false;
        }

        /// <summary>
        /// Single switch for the busy state: true raises the tinted overlay on top and arms the 20
        /// second guard; false clears the tint, sends the overlay to the back and disposes the
        /// guard timer.
        /// </summary>
        public void SetSpinning(Boolean spin)
        {
            this.IsBusy = spin;
            if (spin)
            {   // spinning
                waitIndicatorLayout.BackgroundColor = DeviceUtils.OnPlatform<Color>(
                    Color.FromRgba(200, 200, 200, 125),     //ios
                    Color.FromRgba(0, 0, 0, 125),           //android
                    Color.FromRgba(200, 200, 200, 125));    //UWP
                m_mainLayout.RaiseChild(waitIndicatorLayout);
                StartSpinningTimer();
            }
            else
            {
                waitIndicatorLayout.BackgroundColor = Color.Transparent;
                m_mainLayout.LowerChild(waitIndicatorLayout);
                StopSpinningTimer();
            }
        }

        /// <summary>
        /// Hiding only hides the container; showing also resets to the default state with key input
        /// collapsed and email input expanded.
        /// </summary>
        public void ShowLoginOptions(Boolean isEnabled)
        {
            m_layoutLoginOptions.IsVisible = isEnabled;
            if (isEnabled)
            {
                ShowKeyLoginContainer(false);
                ShowEmailLoginContainer(true);
            }
        }

        /// <summary>
        /// Toggles the reenter container without changing the login options; callers handle the two
        /// separately.
        /// </summary>
        public void ShowReenterOption(Boolean isEnabled)
        {
            m_layoutDeviceOptions.IsVisible = isEnabled;

            // when the program starts, the custom HMT implementation is
            // forcing the reenter button to be focused because for some
            // reason the settings page appears slightly missaligned.
            // The issue was reproddicing consistently on SS program restart
            // when the login page is being loaded to start the prev. logged
            // program.
            if (App.IsShowFocusState)
            {
                m_buttonReenterRoom.Focus();
            }
        }

        #region User Interface Events
        /// <summary>
        /// Reached from the email header button and on re-showing; does nothing when the email
        /// input is already expanded, so repeated taps keep any entered state.
        /// </summary>
        void OnEmailSignInButtonClicked(object sender, EventArgs e)
        {
            if (!m_layoutEmailInput.IsVisible)
            {
                ShowKeyLoginContainer(false);
                ShowEmailLoginContainer(true);
            }
        }

        /// <summary>
        /// Opens the settings overlay and clears the voice help list so only the overlay's own
        /// commands apply while it is open.
        /// </summary>
        void OnSettingsButtonClicked(object sender, EventArgs e)
        {
            m_settingsView.IsVisible = true;
            m_vcMgr.Clear();
            m_vcMgr.UpdateShowHelp();
        }

        void OnSettingsButtonDone(object sender, EventArgs e)
        {
            m_settingsView.IsVisible = false;
            updateHelpCommandList();
        }

        /// <summary>
        /// Mirror of OnEmailSignInButtonClicked for the key path; also called by
        /// OnEnterWithAttendRoomKey to expand it programmatically.
        /// </summary>
        void OnEnterWithKeyButtonClicked(object sender, EventArgs e)
        {
            if (!m_layoutKeyInput.IsVisible)
            {
                ShowEmailLoginContainer(false);
                ShowKeyLoginContainer(true);
            }
        }

        /// <summary>
        /// Validates name and key, saves both to settings, then starts an attendee connection.
        /// Example: name "  Ann " and key " 42 " become "Ann" and "42"; a key of "   " trims to
        /// empty and shows the missing-fields alert instead.
        /// </summary>
        async void OnEnterRoomButtonClicked(object sender, EventArgs e)
        {
            // Null check first because Trim on a null Text would throw.
            bool isNameKeyNonNull = (m_nameEntry.Text != null && m_keyEntry.Text != null);
            string name = string.Empty;
            string roomKey = string.Empty;
            if (isNameKeyNonNull)
            {
                name = m_nameEntry.Text;
                name = name.Trim();
                roomKey = m_keyEntry.Text;
                roomKey = roomKey.Trim();
                isNameKeyNonNull = ((name.Length > 0) && (roomKey.Length > 0)); // if those fields were whitespace, then treat it as being empty
            }

            if (!isNameKeyNonNull)
            {
                await DisplayAlert(MiroBex.Resx.AppResources.Title_MissingFields, MiroBex.Resx.AppResources.Label_EnterValidNameKey, MiroBex.Resx.AppResources.Button_OK);
            }
            else
            {
                // Settings are saved before the network check, so the values persist even when the
                // connection attempt is refused offline.
                Vclient.IVSettings s = VSettings.load(false);
                s.Name = name;
                s.RoomKey = roomKey;
                s.SaveSettings();

                Logger.DLog("Login - OnEnterRoomButtonClicked: name[{0}]", name);
                // Spinner starts only when a connection attempt is actually made; the offline case
                // shows its own alert.
                if (VerifyNetworkAvailable())
                {
                    SetSpinning(true);
                    manager.userRecord.displayName = name;
                    manager.userRecord.Key = roomKey;
                    manager.userRecord.logonType = Util.LogonType.Attendee;
                    manager.userRecord.automaticallyLogon = true;
                    manager.BeginConnect();
                }
            }
        }

        /// <summary>
        /// Device logon sends no name, key or email, only the logon type, with automatic logon
        /// enabled.
        /// </summary>
        private void OnDeviceSignInButtonClicked(object sender, EventArgs e)
        {
            Logger.DLog("Login - OnDeviceSignInButtonClicked");
            if (VerifyNetworkAvailable())
            {
                SetSpinning(true);
                manager.userRecord.logonType = Util.LogonType.Device;
                manager.userRecord.automaticallyLogon = true;
                manager.BeginConnect();
            }
        }

        private void OnReenterButtonClicked(object sender, EventArgs e)
        {
            Logger.DLog("Login - OnReenterButtonClicked");
            OnDeviceSignInButtonClicked(sender, e);
        }

        /// <summary>
        /// Re-reads every localized string into the controls, refreshes the settings overlay, and
        /// forces a new layout pass.
        /// </summary>
        public void Reload()
        {
            LoadTextStrings();
            if (m_settingsView != null)
            {
                m_settingsView.Reload();
            }
            ForceLayout();
        }
        #endregion

        #region Layout Methods
        /// <summary>
        /// Runs on every size change: InitializeUI only acts the first time, then the root is
        /// emptied and rebuilt for the current orientation. A square page takes the portrait branch
        /// because only Width greater than Height counts as landscape.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            InitializeUI();

            m_mainLayout.Children.Clear();
            if (this.Width > this.Height)
            {   // landscape
                LayoutLandscape();
            }
            else
            {   // portrait
                LayoutPortrait();
            }
        }

        /// <summary>
        /// Padding is 1% of the longer side: a 1920 by 1080 page gives 19.2, so the app logo gets a
        /// top margin of 57.6 and each option area 19.2 on every edge.
        /// </summary>
        private void InitializeUI()
        {
            if (m_isUISet)
            {
                return;  // already did the work to initialize the UI
            }
            m_isUISet = true;

            // use the longer of width/height to determine desired padding for text area
            var sides = (this.Width > this.Height) ? this.Width : this.Height;
            double padding = (double)(sides * .010);
            Logger.DLog("Login - InitializeUI: Width = {0}, Height = {1}, Device.Idiom = {2}, mainlayout = {3}x{4}, longestSide = {5} desiredPadding = {6}",
                this.Width, this.Height, Device.Idiom, m_mainLayout.Width, m_mainLayout.Height, sides, padding);
            m_draroroLogo.Margin = new Thickness(0, 0, 0, padding);
            m_appLogo.Margin = new Thickness(0, padding * 3, 0, 0);

            m_layoutAllOptions.Padding = (Thickness)(padding);
            m_layoutLoginOptions.Padding = (Thickness)(padding);
            m_layoutEmailInput.Padding = (Thickness)(padding);
            m_layoutKeyInput.Padding = (Thickness)(padding);

            // Under Util.IsVRG the logo margin is based on the shorter side instead: 1080 gives
            // 216 on a tablet or 108 otherwise, and the reenter button width becomes 864.
            if (Util.IsVRG)
            {
                var shorterSide = (this.Width > this.Height) ? this.Height : this.Width;
                var topMargin = Device.Idiom == TargetIdiom.Tablet? ((double)(shorterSide * .2)) : ((double)(shorterSide * .1));
                Logger.DLog("Login - InitializeUI: shortestSide = {0}, topMargin = {1}", shorterSide, topMargin);
                m_appLogo.Margin = new Thickness(0, topMargin, 0, 0);
                m_buttonReenterRoom.WidthRequest = (double)(shorterSide * .8);
            }
        }

        /// <summary>
        /// Children are added back-to-front: spinner layer first (raised only while busy), then
        /// logo, scroll view, gear, and finally the settings overlay so it covers all when visible.
        /// </summary>
        private void LayoutLandscape()
        {
            // Under Util.IsVRG every layer spans the whole page and the logo is pinned to the top.
            if (Util.IsVRG)
            {   // VRG - login
                m_appLogo.VerticalOptions = LayoutOptions.StartAndExpand;

                m_mainLayout.Children.Add(waitIndicatorLayout, 
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((parent) => {
                        return parent.Width;
                    }),
                    Constraint.RelativeToParent((parent) => {
                        return parent.Height;
                    }));

                m_mainLayout.Children.Add(m_logoLayout, Constraint.Constant(0),
                                                        Constraint.Constant(0),
                                                        Constraint.RelativeToParent((parent) => {
                                                            return parent.Width;
                                                        }),
                                                        Constraint.RelativeToParent((parent) => {
                                                            return parent.Height;
                                                        }));

                m_mainLayout.Children.Add(m_scrollView, Constraint.Constant(0),
                                                        Constraint.Constant(0),
                                                        Constraint.RelativeToParent((parent) => {
                                                            return parent.Width;
                                                        }),
                                                        Constraint.RelativeToParent((parent) => {
                                                            return parent.Height;
                                                        }));
                // The gear is 60 by 60 placed 70 from the bottom; horizontally it sits 10 from the
                // left when App.IsRunningOnHMT is true, otherwise 10 from the right edge.
                m_mainLayout.Children.Add(m_settings,
                                          Constraint.RelativeToParent((parent) =>
                                          {
                                              return App.IsRunningOnHMT(App.s_userRecord) ? 10 : parent.Width - 70;
                                          }),
                                          Constraint.RelativeToParent((parent) => {
                                              return parent.Height - 70;
                                          }),
                                          Constraint.Constant(60),
                                          Constraint.Constant(60));

                m_mainLayout.Children.Add(m_settingsView,
                                          Constraint.Constant(0),
                                          Constraint.Constant(0),
                                          Constraint.RelativeToParent((parent) => {
                                              return parent.Width;
                                          }),
                                          Constraint.RelativeToParent((parent) => {
                                              return parent.Height;
                                          }));
            }
            else
            {   // MME app
                // Side-by-side layout: a 1000 wide page gives the logo panel x 0 to 350 and the
                // scroll view and spinner x 350 to 1000, so the spinner covers only the options
                // side.
                m_appLogo.VerticalOptions = LayoutOptions.CenterAndExpand;

                m_mainLayout.Children.Add(waitIndicatorLayout,
                                          Constraint.RelativeToParent((parent) => {
                                              return parent.Width * .35;
                                          }),
                                          Constraint.Constant(0),
                                          Constraint.RelativeToParent((parent) => {
                                              return parent.Width * .65;
                                          }),
                                          Constraint.RelativeToParent((parent) => {
                                              return parent.Height;
                                          }));

                m_mainLayout.Children.Add(m_logoLayout, Constraint.Constant(0), 
                                                        Constraint.Constant(0), 
                                                        Constraint.RelativeToParent((parent) => {
                                                            return parent.Width * .35;
                                                        }),
                                                        Constraint.RelativeToParent((parent) => {
                                                            return parent.Height;
                                                        }));

                m_mainLayout.Children.Add(m_scrollView, Constraint.RelativeToParent((parent) => {
                                                            return parent.Width * .35;
                                                        }),
                                                        Constraint.Constant(0), 
                                                        Constraint.RelativeToParent((parent) => {
                                                            return parent.Width * .65;
                                                        }), 
                                                        Constraint.RelativeToParent((parent) => {
                                                            return parent.Height;
                                                        }));

                // Gear fixed 10 from the right and bottom edges: x = width - 70, y = height - 70,
                // size 60.
                m_mainLayout.Children.Add(m_settings,
                                          Constraint.RelativeToParent((parent) =>
                                          {
                                              return parent.Width - 70;
                                          }),
                                          Constraint.RelativeToParent((parent) => {
                                              return parent.Height - 70;
                                          }),
                                          Constraint.Constant(60),
                                          Constraint.Constant(60));

                m_mainLayout.Children.Add(m_settingsView,
                                          Constraint.Constant(0),
                                          Constraint.Constant(0),
                                          Constraint.RelativeToParent((parent) => {
                                              return parent.Width;
                                          }),
                                          Constraint.RelativeToParent((parent) => {
                                              return parent.Height;
                                          }));
            }

            m_mainLayout.ForceLayout();
        }

        /// <summary>
        /// Same layer order as landscape, but the logo and options both span the whole page, with
        /// the logo pinned to the top.
        /// </summary>
        private void LayoutPortrait()
        {
            m_appLogo.VerticalOptions = LayoutOptions.StartAndExpand;

            m_mainLayout.Children.Add(waitIndicatorLayout, Constraint.Constant(0),
                                                        Constraint.Constant(0),
                                                        Constraint.RelativeToParent((parent) => {
                                                            return parent.Width;
                                                        }),
                                                        Constraint.RelativeToParent((parent) => {
                                                            return parent.Height;
                                                        }));

            m_mainLayout.Children.Add(m_logoLayout, Constraint.Constant(0), Constraint.Constant(0), 
                                                    Constraint.RelativeToParent((parent) => {
                                                        return parent.Width;
                                                    }),
                                                    Constraint.RelativeToParent((parent) => {
                                                        return parent.Height;
                                                    }));

            m_mainLayout.Children.Add(m_scrollView, Constraint.Constant(0), Constraint.Constant(0),
                                                    Constraint.RelativeToParent((parent) => {
                                                        return parent.Width;
                                                    }),
                                                    Constraint.RelativeToParent((parent) => {
                                                        return parent.Height;
                                                    }));

            m_mainLayout.Children.Add(m_settings,
                                      Constraint.RelativeToParent((parent) =>
                                      {
                                          return parent.Width - 70;
                                      }),
                                      Constraint.RelativeToParent((parent) =>
                                      {
                                          return parent.Height - 70;
                                      }),
                                      Constraint.Constant(60),
                                      Constraint.Constant(60));

            m_mainLayout.Children.Add(m_settingsView,
                                      Constraint.Constant(0),
                                      Constraint.Constant(0),
                                      Constraint.RelativeToParent((parent) => {
                                          return parent.Width;
                                      }),
                                      Constraint.RelativeToParent((parent) => {
                                          return parent.Height;
                                      }));

            m_mainLayout.ForceLayout();
        }
        #endregion

        #region Login Events
        /// <summary>
        /// Handles the reply to the account lookup sent for a verified email; the strategy decides
        /// whether the password field, the browser step, or a not-registered message comes next.
        /// </summary>
        public void OnAccountInfoResponse(string emailAddress, Util.AuthenticationStrategy authenticationStrategy, string authenticationProviderJson)
        {
            Logger.DLog("Login - OnAccountInfoResponse: email[{0}], strategy[{1}], json[{2}]", emailAddress, authenticationStrategy, authenticationProviderJson);
            SetSpinning(false);

            switch (authenticationStrategy)
            {
                // Password account: shows the password row and the forgot link, turns the email
                // arrow into a disabled check mark, and calls OnPasswordChanged so a restored
                // password immediately enables the submit arrow.
                case Util.AuthenticationStrategy.UserNameWithPassword:
                    {
                        m_labelCreateAccount.IsVisible = false;
                        m_labelForgotPassword.IsVisible = true;
                        m_labelForgotPassword.IsEnabled = true;
                        m_buttonVerifyEmail.BackgroundColor = Color.White;
                        m_buttonVerifyEmail.ImageSource = "checkMark.png";
                        m_buttonVerifyEmail.IsEnabled = false;
                        m_passwordEntry.IsVisible = true;
                        m_buttonVerifyPassword.IsVisible = true;
                        OnPasswordChanged(null, null);
                    }
                    break;
                // Browser account: the email is saved to settings, then the browser step starts;
                // the password row stays hidden.
                case Util.AuthenticationStrategy.ServerSide:
                    {
                        m_labelCreateAccount.IsVisible = false;
                        m_buttonVerifyEmail.BackgroundColor = Color.White;
                        m_buttonVerifyEmail.ImageSource = "checkMark.png";
                        m_buttonVerifyEmail.IsEnabled = false;
                        Vclient.IVSettings s = VSettings.load(false);
                        if (s != null)
                        {
                            s.Email = emailAddress;
                            s.SaveSettings();
                        }
                        StartServerSideAuthenticationProcess();
                    }
                    break;
                // Unknown account: shows the address in the message and leaves the email arrow
                // gray and disabled until the text changes again.
                case Util.AuthenticationStrategy.NotFound:
                    {
                        SetLoginMessage(string.Format(MiroBex.Resx.AppResources.Label_AccountNotRegistered, m_emailEntry.Text), true);

                        m_buttonVerifyEmail.BackgroundColor = Color.Gray;
                        m_buttonVerifyEmail.ImageSource = "forwardArrowWhite.png";
                        m_buttonVerifyEmail.IsEnabled = false;
                    }
                    break;
                default:
                    Logger.DLog("Login - OnAccountInfoResponse: Unhandled strategy: {0}", authenticationStrategy);
                    break;
            }
        }

        /// <summary>
        /// Shows a login failure. A bad password disables the submit arrow until the password is
        /// edited; a not-preregistered code returns with no message; any other code resets the
        /// email path first. The message is set last because OnEmailTextChanged clears it.
        /// </summary>
        public void OnLoginError(int respCode, string errorMsg)
        {
            Logger.DLog("Login - OnLoginError: respCode = {0}; errorMsg = {1}", (ResponseCode)respCode, errorMsg);

            if (((ResponseCode)respCode) == ResponseCode.OC_PASSWORD_INVALID)
            {
                if (m_passwordEntry.IsVisible)
                {
                    m_buttonVerifyPassword.BackgroundColor = Color.Gray;
                    m_buttonVerifyPassword.IsEnabled = false;
                }
            }
            else if (((ResponseCode)respCode) == ResponseCode.OC_ACCOUNT_NOT_PREREGISTERED)
            {
                return;
            }
            else
            {
                OnEmailTextChanged(null, null);
            }

            SetLoginMessage(errorMsg, true);
        }

        /// <summary>
        /// Errors show red italic text, other messages plain black; an empty string clears the
        /// message.
        /// </summary>
        private void SetLoginMessage(string msg, Boolean isError)
        {
            m_loginMessage.TextColor = isError ? Color.Red : Color.Black;
            m_loginMessage.FontAttributes = isError ? FontAttributes.Italic : FontAttributes.None;
            m_loginMessage.Text = msg;
        }

        /// <summary>
        /// Called once the server's URL table is available; it serves whichever pending link
        /// request set its flag.
        /// </summary>
        public async void OnClientUrlsLoaded()
        {
            // The spinner is stopped here only for the create-account request.
            if (m_openCreateAccountLink)
            {
                SetSpinning(false);
            }
            SetLoginMessage("", false);

            if (m_openCreateAccountLink)
            {
                m_openCreateAccountLink = false;
                string k = "CreateAccount";
                string createAccountURL;
                bool uriResult = false;
                // Opens the browser only if the "CreateAccount" key exists and holds a well-formed
                // absolute URI; otherwise an error message is shown.
                if (manager.clientUrls.TryGetValue(k, out createAccountURL))
                {
                    Logger.DLog("Login - OnClientUrlsLoaded: create account url = {0}", createAccountURL);
                    uriResult = Uri.IsWellFormedUriString(createAccountURL, UriKind.Absolute);
                }
                if (uriResult)
                {
                    Logger.DLog("Login - OnClientUrlsLoaded: launch browser");
                    await Xamarin.Essentials.Browser.OpenAsync(new Uri(createAccountURL), Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
                }
                else
                {
                    Logger.DLog("Login - OnClientUrlsLoaded: either key wasn't found or url was invalid");
                    SetLoginMessage(MiroBex.Resx.AppResources.Label_UnableCreateAccount, true);
                }
            }

            // Replays the deferred tap now that the handler's connected branch can look up the
            // URL; the terms link wins if both flags are set, and the privacy flag then waits for
            // a later call.
            if (m_waitingForEulaUrl)
            {
                m_waitingForEulaUrl = false;
                OnEulaTapped(null, null);
            }
            else if (m_waitingForPrivacyUrl)
            {
                m_waitingForPrivacyUrl = false;
                OnPrivacyTapped(null, null);
            }
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Expanded look: header button flat and transparent inside a gray-bordered white frame;
        /// collapsed look: outlined green button and an invisible frame. Expanding also calls
        /// OnEmailTextChanged, which hides the password and server-side rows.
        /// </summary>
        private void ShowEmailLoginContainer(Boolean isShow)
        {
            if (isShow)
            {
                m_layoutEmailInput.IsVisible = true;

                m_emailLoginButton.BorderColor = Color.Transparent;
                m_emailLoginButton.BackgroundColor = Color.Transparent;
                m_layoutEmail.BorderColor = m_draroroGray;
                m_layoutEmail.BackgroundColor = Color.White;

                OnEmailTextChanged(null, null);
            }
            else
            {
                m_layoutEmailInput.IsVisible = false;

                m_emailLoginButton.BorderColor = m_draroroGreen;
                m_emailLoginButton.BackgroundColor = Color.White;
                m_layoutEmail.BorderColor = Color.Transparent;
                m_layoutEmail.BackgroundColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Same expanded and collapsed looks as ShowEmailLoginContainer, for the key path, without
        /// resetting any field.
        /// </summary>
        private void ShowKeyLoginContainer(Boolean isShow)
        {
            if (isShow)
            {
                m_layoutKeyInput.IsVisible = true;

                m_keyLoginButton.BorderColor = Color.Transparent;
                m_keyLoginButton.BackgroundColor = Color.Transparent;
                m_layoutKey.BorderColor = m_draroroGray;
                m_layoutKey.BackgroundColor = Color.White;
            }
            else
            {
                m_layoutKeyInput.IsVisible = false;

                m_keyLoginButton.BorderColor = m_draroroGreen;
                m_keyLoginButton.BackgroundColor = Color.White;
                m_layoutKey.BorderColor = Color.Transparent;
                m_layoutKey.BackgroundColor = Color.Transparent;
            }
        }

        /// <summary>
        /// iOS only: if the platform service reports a status bar, the page's top padding becomes
        /// its height times 1.01, so 20 gives 20.2; without the service nothing changes.
        /// </summary>
        private void AdjustForStatusBar()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                bool hasStatusBar = false;
                double width = 0.0, height = 0.0;

                IDevice device = DependencyService.Get<IDevice>();
                if (device != null)
                {
                    device.GetStatusBarDetails(ref hasStatusBar, ref width, ref height);
                    if (hasStatusBar)
                    {
                        this.Padding = new Thickness
                        {
                            Top = height * 1.01
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies the localized text of every labelled control; the settings title used on the
        /// gear is not refreshed here.
        /// </summary>
        private void LoadTextStrings()
        {
            m_emailLoginButton.Text = MiroBex.Resx.AppResources.Button_SignInEmail;
            m_emailEntry.Placeholder = MiroBex.Resx.AppResources.Label_Email;
            m_passwordEntry.Placeholder = MiroBex.Resx.AppResources.Label_Password;
            m_keyLoginButton.Text = MiroBex.Resx.AppResources.Button_SignInKey;
            m_nameEntry.Placeholder = MiroBex.Resx.AppResources.Label_Name;
            m_keyEntry.Placeholder = MiroBex.Resx.AppResources.Label_Key;
            m_buttonEnterRoom.Text = MiroBex.Resx.AppResources.Button_Enter;
            m_buttonReenterRoom.Text = MiroBex.Resx.AppResources.Button_Login;
            m_labelCreateAccount.Text = MiroBex.Resx.AppResources.Label_CreateFreeAccount;
            m_labelForgotPassword.Text = MiroBex.Resx.AppResources.Label_ForgotPassword;
            m_privacyLabel.Text = MiroBex.Resx.AppResources.Label_PrivacyStatement;
            m_eulaLabel.Text = MiroBex.Resx.AppResources.Label_TermsOfServiceLinkText;
        }

        /// <summary>
        /// Restores the saved email and password; skipped when settings fail to load.
        /// </summary>
        private void PopulateEmailPasswordEntries()
        {
            IVSettings s = VSettings.load(false);
            if (s != null)
            {
                m_emailEntry.Text = s.Email;
                m_passwordEntry.Text = s.Password;
            }
        }

        /// <summary>
        /// Restores only the saved name; the room key is restored separately through
        /// RestoreRoomKey.
        /// </summary>
        private void PopulateNameKeyEntries()
        {
            IVSettings s = VSettings.load(false);
            if (s != null)
            {
                m_nameEntry.Text = s.Name;
            }
        }

        /// <summary>
        /// True fills the key field from saved settings; false, or unavailable settings, clears it.
        /// </summary>
        public void RestoreRoomKey(Boolean isRestore)
        {
            string roomKey = string.Empty;
            if (isRestore)
            {
                IVSettings s = VSettings.load(false);
                if (s != null)
                {
                    roomKey = s.RoomKey;
                }
            }
            m_keyEntry.Text = roomKey;
        }

        /// <summary>
        /// A one-shot timer: a period of -1 ms disables repeating. Calling again while it exists
        /// restarts the full 20 seconds.
        /// </summary>
        private void StartSpinningTimer()
        {
            if (m_spinningTimer == null)
            {
                var aTimerCB = new TimerCallback(OnSpinningTimeout);
                m_spinningTimer = new Timer(aTimerCB, null, TimeSpan.FromSeconds(M_TIME_LIMIT_GENERAL), TimeSpan.FromMilliseconds(-1));
            }
            else
            {
                m_spinningTimer.Change(TimeSpan.FromSeconds(M_TIME_LIMIT_GENERAL), TimeSpan.FromMilliseconds(-1));
            }
        }

        /// <summary>
        /// Disposing and nulling lets the next StartSpinningTimer create a fresh timer.
        /// </summary>
        private void StopSpinningTimer()
        {
            Logger.DLog("Login - StopSpinningTimer");
            if (m_spinningTimer != null)
            {
                m_spinningTimer.Dispose();
                m_spinningTimer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it reads IsBusy and then switches to the UI thread
        /// before touching controls.
        /// </summary>
        private void OnSpinningTimeout(object state)
        {
            Logger.DLog("Login - OnSpinningTimeout: IsBusy = {0}", IsBusy);
            if (this.IsBusy)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetSpinning(false);
                });
            }
        }

        /// <summary>
        /// Returns the app's network flag. When offline it also shows an alert, unless
        /// App.m_IsReconnect is set. The alert is not awaited, so the method returns at once.
        /// </summary>
        private Boolean VerifyNetworkAvailable()
        {
            bool networkAvailable = ((App)Application.Current).IsNetworkAvailable;
            Logger.DLog("Login - VerifyNetworkAvailable: m_isNetworkAvailable = {0}", networkAvailable);
            if (!networkAvailable)
            {
                Logger.DLog("Login - VerifyNetworkAvailable: display 'Unable to Connect' dialog");
                if (!App.m_IsReconnect)
                {
                    DisplayAlert(MiroBex.Resx.AppResources.Title_LostManager, MiroBex.Resx.AppResources.Label_LostManagerConnection, MiroBex.Resx.AppResources.Button_OK);
                }
            }
            return networkAvailable;
        }

        /// <summary>
        /// Connected: the URL table is used right away through OnClientUrlsLoaded. Otherwise an
        /// anonymous form sign-in connection with automatic logon off is started, and the flag set
        /// above is acted on when OnClientUrlsLoaded runs.
        /// </summary>
        private void OnCreateAccountTapped(object sender, EventArgs e)
        {
            Logger.DLog("Login - OnCreateAccountTapped");
            m_openCreateAccountLink = true;
            SetLoginMessage("", false);
            if (manager.isConnected())
            {   //if already connected, then just see if we need to refresh the URLs
                OnClientUrlsLoaded();
            }
            else
            {
                SetSpinning(true);
                manager.userRecord.email = "";
                manager.userRecord.pwd = "";
                manager.userRecord.logonType = Util.LogonType.FormSignIn;
                manager.userRecord.automaticallyLogon = false;
                manager.BeginConnect();
            }
        }

        /// <summary>
        /// Clears any message and enables the green submit arrow only for a password with
        /// non-whitespace text.
        /// </summary>
        private void OnPasswordChanged(object sender, TextChangedEventArgs e)
        {
            SetLoginMessage("", false);
            if (String.IsNullOrWhiteSpace(m_passwordEntry.Text))
            {
                m_buttonVerifyPassword.BackgroundColor = Color.Gray;
                m_buttonVerifyPassword.IsEnabled = false;
            }
            else
            {
                m_buttonVerifyPassword.BackgroundColor = m_draroroGreen;
                m_buttonVerifyPassword.IsEnabled = true;
            }
        }

        /// <summary>
        /// Resets the email path to its first step: hides the password, auth message, refresh
        /// button and forgot link, shows create-account, and enables the arrow only for
        /// non-whitespace text. Also called with nulls to force this reset.
        /// </summary>
        private void OnEmailTextChanged(object sender, TextChangedEventArgs e)
        {
            m_labelAuthenticationMsg.IsVisible = false;
            m_buttonServerSideAuth.IsVisible = false;
            m_buttonVerifyPassword.IsVisible = false;
            m_passwordEntry.IsVisible = false;
            m_labelCreateAccount.IsVisible = true;
            m_labelForgotPassword.IsVisible = false;
            SetLoginMessage("", false);
            if (String.IsNullOrWhiteSpace(m_emailEntry.Text))
            {
                m_buttonVerifyEmail.BackgroundColor = Color.Gray;
                m_buttonVerifyEmail.ImageSource = "forwardArrowWhite.png";
                m_buttonVerifyEmail.IsEnabled = false;
            }
            else
            {
                m_buttonVerifyEmail.BackgroundColor = m_draroroGreen;
                m_buttonVerifyEmail.ImageSource = "forwardArrowWhite.png";
                m_buttonVerifyEmail.IsEnabled = true;
            }
        }

        /// <summary>
        /// Repeats email logon with the current entries: sends it directly on a live connection,
        /// otherwise reconnects with automatic logon so the credentials in userRecord are used. The
        /// password is trimmed, the email is not.
        /// </summary>
        public void ReConnectAfterSleep()
        {
            if (VerifyNetworkAvailable())
            {
                SetSpinning(true);
                manager.userRecord.email = m_emailEntry.Text;
                manager.userRecord.pwd = m_passwordEntry.Text?.Trim(); 
                manager.userRecord.logonType = Util.LogonType.Email;
                manager.userRecord.automaticallyLogon = true;
                if (manager.isConnected())
                {   // if we are still connected then don't reconnect!
                    manager.SendLogonByEmail(manager.userRecord.email, manager.userRecord.pwd);
                }
                else
                {
                    manager.BeginConnect();
                }
            }
        }

        /// <summary>
        /// Submits email and trimmed password; uses the live connection if there is one, otherwise
        /// BeginConnect with automatic logon on.
        /// </summary>
        private void OnVerifyPasswordClicked(object sender, EventArgs e)
        {
            Logger.DLog("Login - OnVerifyPasswordClicked");
            if (VerifyNetworkAvailable())
            {
                SetSpinning(true);
                manager.userRecord.email = m_emailEntry.Text;
                manager.userRecord.pwd = m_passwordEntry.Text?.Trim();
                manager.userRecord.logonType = Util.LogonType.Email;
                manager.userRecord.automaticallyLogon = true;
                if (manager.isConnected())
                {   // if we are still connected then don't reconnect!
                    manager.SendLogonByEmail(manager.userRecord.email, manager.userRecord.pwd);
                }
                else
                {
                    manager.BeginConnect();
                }
            }
        }

        private void OnVerifyEmailClicked(object sender, EventArgs e)
        {
            if (VerifyNetworkAvailable())
            {
                string emailAddress = m_emailEntry.Text?.Trim();
                Logger.DLog("Login - OnVerifyEmailClicked: {0}", emailAddress);

                m_buttonVerifyEmail.BackgroundColor = Color.Gray;
                m_buttonVerifyEmail.IsEnabled = false;
                if (emailAddress.IndexOf('@') > 0)
                {
                    SetSpinning(true);
                    manager.userRecord.email = emailAddress;
                    manager.userRecord.pwd = "";
                    manager.userRecord.logonType = Util.LogonType.Email;
                    manager.userRecord.automaticallyLogon = false;
                    // Earlier browser-step keys are cleared so a new lookup starts clean.
                    manager.userRecord.FederatedIdLogonKey = "";
                    manager.userRecord.FederatedIdAuthenticationKey = "";

                    if (manager.isConnected())
                    {   // if we are still connected then don't reconnect!
                        manager.SendGetAccountLogonInfo(manager.userRecord.email);
                    }
                    else
                    {
                        manager.BeginConnect();
                    }
                }
                else
                {
                    SetLoginMessage(MiroBex.Resx.AppResources.Label_EnterValidEmail, true);
                }
            }
        }

        /// <summary>
        /// Starts or restarts the browser step: resets the failure report, records the trimmed
        /// email and UTC start, shows the authenticating text with no button, locks the email
        /// entry, sends the portal setup request for userRecord.email, and arms the 1800 second
        /// timer.
        /// </summary>
        private void StartServerSideAuthenticationProcess()
        {
            Logger.DLog("Login - StartServerSideAuthenticationProcess");
            if (m_fedIdFailureDetails == null)
            {
                m_fedIdFailureDetails = new FederatedIdentityDetails();
            }
            m_fedIdFailureDetails.Reset();
            m_fedIdFailureDetails.emailAddress = m_emailEntry.Text.Trim();
            m_fedIdFailureDetails.startDT = DateTime.UtcNow;

            SetAuthenticationMessage(MiroBex.Resx.AppResources.Label_Authenticating, false, true, string.Empty);
            m_emailEntry.InputTransparent = true;
            this.manager.SendSetupPortalLogon(manager.userRecord.email);
            StartAuthenticationTimer();
        }

        /// <summary>
        /// Handles the portal setup reply: keeps the logon key, records the URL for failure
        /// reports, and offers to open a valid absolute URL in a dialog; an invalid URL is shown as
        /// a failure and reported.
        /// </summary>
        public void OnSetupPortalLogonResponse(string emailAddress, string logonKey, string authenticationUrl)
        {
            SetSpinning(false);
            if (this.manager != null)
            {
                this.manager.userRecord.FederatedIdLogonKey = logonKey;
                m_fedIdFailureDetails.details["url"] = authenticationUrl;

                if (Uri.IsWellFormedUriString(authenticationUrl, UriKind.Absolute))
                {
                    IDevice aDevice = BaseDevice.CreateNewInstance();
                    // The dialog handle is kept so SetAuthenticationMessage can close it; the
                    // callback opens the browser for a button number of 1 or more and always
                    // clears the handle.
                    m_directToAuthPageDlg = aDevice.DisplayDialogBox(DialogBoxType.OK, "", MiroBex.Resx.AppResources.Label_DirectToAuthPage, false, (btnNo) =>
                    {
                        if (btnNo >= 1)
                        {
                            Logger.DLog("Login - OnSetupPortalLogonResponse: launch browser with auth url");
                            LaunchBrowser(authenticationUrl);
                        }
                        m_directToAuthPageDlg = null;
                        return true;
                    });
                }
                else
                {
                    Logger.DLog("Login - OnSetupPortalLogonResponse: invalid url [{0}]", authenticationUrl);
                    SetAuthenticationMessage(MiroBex.Resx.AppResources.Label_PortalAuthenticationFailed, true, true, "refreshWhite.png");
                    m_fedIdFailureDetails.responseCode = (int)ResponseCode.OC_THIRD_PARTY_SETUP_PORTAL_LOGON_FAILED ;
                    HandleFederatedIdFailure();
                }
            }
        }

        /// <summary>
        /// Ends the browser step: the timer is stopped and the email entry unlocked whatever the
        /// result. Success stores the key, asks the manager to complete logon and shows the
        /// spinner; any other code, listed or not, shows the failure with a refresh button and
        /// sends a report.
        /// </summary>
        public void OnAuthorizationResponse(string emailAddress, ushort responseCode, string authenticationKey)
        {
            Logger.DLog("Login - OnAuthorizationResponse: responseCode = {0}", (ResponseCode)responseCode);
            StopAuthenticationTimer();
            m_emailEntry.InputTransparent = false;
            switch ((ResponseCode)responseCode)
            {
                case ResponseCode.OC_SUCCESS:
                    {
                        SetAuthenticationMessage("", false, false, "");
                        manager.userRecord.FederatedIdAuthenticationKey = authenticationKey;
                        manager.SendCompleteServerSideLogon();
                        SetSpinning(true);
                    }
                    break;
                case ResponseCode.OC_FEDERATED_IDENTITY_ACCESS_DENIED:
                case ResponseCode.OC_FEDERATED_IDENTITY_SERVER_TIMED_OUT:
                default:
                    {
                        SetAuthenticationMessage(MiroBex.Resx.AppResources.Label_PortalAuthenticationFailed, true, true, "refreshWhite.png");
                        m_fedIdFailureDetails.responseCode = (short)responseCode;
                        HandleFederatedIdFailure();
                    }
                    break;
            }
        }

        /// <summary>
        /// Under Util.IsVRG the reenter button is shown; otherwise, if the email input was
        /// expanded, it is re-shown so the password and server-side rows reset.
        /// </summary>
        public void OnLogOut()
        {
            Logger.DLog("Login - OnLogOut");
            if (Util.IsVRG)
            {
                this.ShowReenterOption(true);
            }
            else
            {
                if (m_layoutEmailInput.IsVisible)
                {
                    ShowEmailLoginContainer(true);
                }
            }
        }

        /// <summary>
        /// Stops the spinner, reloads text, restores the logged-out view, and if a browser step was
        /// pending stops its timer and clears its message and button, without sending a failure
        /// report.
        /// </summary>
        public void OnLostConnection()
        {
            Logger.DLog("Login - OnLostConnection - IsWaitingAuthentication? {0} ", IsWaitingAuthentication);
            SetSpinning(false);
            Reload();
            if (Util.IsVRG)
            {
                this.ShowReenterOption(true);
            }
            else
            {
                OnLogOut();
            }
            if (IsWaitingAuthentication)
            {
                Logger.DLog("Login - OnLostConnection - clear authentication state");
                StopAuthenticationTimer();
                SetAuthenticationMessage("", false, false, "");
            }
        }

        /// <summary>
        /// Sets IsWaitingAuthentication before arming the one-shot timer; a second call restarts
        /// the full 1800 seconds.
        /// </summary>
        private void StartAuthenticationTimer()
        {
            Logger.DLog("Login - StartAuthenticationTimer: {0} seconds", M_TIME_LIMIT_SERVER_SIDE_AUTHENTICATION);
            IsWaitingAuthentication = true;

            if (m_authenticationTimer == null)
            {
                var aTimerCB = new TimerCallback(OnAuthenticationTimeout);
                m_authenticationTimer = new Timer(aTimerCB, null, TimeSpan.FromSeconds(M_TIME_LIMIT_SERVER_SIDE_AUTHENTICATION), TimeSpan.FromMilliseconds(-1));
            }
            else
            {
                m_authenticationTimer.Change(TimeSpan.FromSeconds(M_TIME_LIMIT_SERVER_SIDE_AUTHENTICATION), TimeSpan.FromMilliseconds(-1));
            }
        }

        /// <summary>
        /// Clearing the flag here stops a timeout already in flight from acting, since
        /// OnAuthenticationTimeout checks the flag first.
        /// </summary>
        private void StopAuthenticationTimer()
        {
            Logger.DLog("Login - StopAuthenticationTimer");
            IsWaitingAuthentication = false;
            if (m_authenticationTimer != null)
            {
                m_authenticationTimer.Dispose();
                m_authenticationTimer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; the flag is cleared before marshalling so the timeout is
        /// handled once, and the UI update happens on the main thread.
        /// </summary>
        private void OnAuthenticationTimeout(object state)
        {
            Logger.DLog("Login - OnAuthenticationTimeout");
            if (this.IsWaitingAuthentication)
            {
                this.IsWaitingAuthentication = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    HandleServerSideAuthTimeout();
                });
            }
            m_authenticationTimer.Dispose();
            m_authenticationTimer = null;
        }

        /// <summary>
        /// Unlocks the email, shows the not-in-time text left-aligned with a refresh button, and
        /// reports the timeout code.
        /// </summary>
        private void HandleServerSideAuthTimeout()
        {
            Logger.DLog("Login - HandleServerSideAuthTimeout");
            m_emailEntry.InputTransparent = false;
            SetAuthenticationMessage(MiroBex.Resx.AppResources.Label_AuthenticationNotCompletedInTime, true, false, "refreshWhite.png");
            m_fedIdFailureDetails.responseCode = (int)ResponseCode.OC_FEDERATED_IDENTITY_TIMED_OUT;
            HandleFederatedIdFailure();
        }

        /// <summary>
        /// Refresh restarts the whole browser step, including a new start time in the failure
        /// report.
        /// </summary>
        private void OnServerSideAuthClicked(object sender, EventArgs e)
        {
            Logger.DLog("Login - OnServerSideAuthClicked");
            StartServerSideAuthenticationProcess();
        }

        /// <summary>
        /// If a browser step is still pending when the app resumes, it is stopped and the user is
        /// offered a retry with the refresh button; no failure report is sent on this path.
        /// </summary>
        public void OnResume()
        {
            Logger.DLog("Login - OnResume - IsWaitingAuthentication? {0}", IsWaitingAuthentication);
            if (IsWaitingAuthentication)
            {
                StopAuthenticationTimer();
                m_emailEntry.InputTransparent = false;
                SetAuthenticationMessage(MiroBex.Resx.AppResources.Label_AuthenticationNotCompleted, true, false, "refreshWhite.png");
            }
        }

        /// <summary>
        /// Shared display for the browser step. Any open offer dialog is closed first. Centered
        /// text uses medium size, otherwise small. An empty message hides the label and an empty
        /// image hides the refresh button, so callers pass empty strings rather than null.
        /// </summary>
        private void SetAuthenticationMessage(string msg, Boolean isError, Boolean isCenterText, string buttonImage)
        {
            //dismiss dlg asking if user wants to go directly to authentication web page
            if (m_directToAuthPageDlg != null)
            {
                BaseDevice.CreateNewInstance().CloseDialogBox(m_directToAuthPageDlg);
                m_directToAuthPageDlg = null;
            }

            m_labelAuthenticationMsg.HorizontalTextAlignment = isCenterText ? TextAlignment.Center : TextAlignment.Start;
            m_labelAuthenticationMsg.FontSize = isCenterText ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Small, typeof(Label));
            m_labelAuthenticationMsg.Text = msg;
            m_labelAuthenticationMsg.TextColor = isError ? Color.Red : Color.Black;
            m_labelAuthenticationMsg.IsVisible = (msg.Length > 0);
            if (buttonImage.Length > 0)
            {
                m_buttonServerSideAuth.BackgroundColor = m_draroroGreen;
                m_buttonServerSideAuth.ImageSource = buttonImage;
                m_buttonServerSideAuth.IsEnabled = true;
                m_buttonServerSideAuth.IsVisible = true;
            }
            else
            {
                m_buttonServerSideAuth.IsVisible = false;
            }
        }

        /// <summary>
        /// Sends a reset for the trimmed email and disables the link until OnResetPasswordResults
        /// re-enables it; blank email does nothing.
        /// </summary>
        private void OnForgotPasswordTapped(object sender, EventArgs e)
        {
            Logger.DLog("Login - OnForgotPasswordTapped");
            if (this.manager != null)
            {
                if (!String.IsNullOrWhiteSpace(m_emailEntry.Text))
                {
                    m_labelForgotPassword.IsEnabled = false;
                    manager.SendResetPassword(m_emailEntry.Text.Trim());
                }
            }
        }

        /// <summary>
        /// Server text wins over the built-in messages, and an optional URL goes on a new line.
        /// Example: success with no custom text and a URL gives the instructions, a newline, then
        /// the URL, in black.
        /// </summary>
        public void OnResetPasswordResults(int responseCode, string customResponseMsg, string customResponseUrl)
        {
            Logger.DLog("Login - OnResetPasswordResults - respondCode = {0}, customResponseMsg = {1}, customResponseUrl = {2} ", responseCode, customResponseMsg, customResponseUrl);
            m_labelForgotPassword.IsEnabled = true;

            string resultMsg = "";
            if (!string.IsNullOrWhiteSpace(customResponseMsg))
            {   
                resultMsg = customResponseMsg; 
            }
            else
            {
                resultMsg = ((ResponseCode)responseCode == ResponseCode.OC_SUCCESS) ? MiroBex.Resx.AppResources.Label_ResetPasswordInstructions : MiroBex.Resx.AppResources.Label_UnableResetPwdContactSupport;
            }
            if (!string.IsNullOrWhiteSpace(customResponseUrl))
            {   // add the optional url
                resultMsg = resultMsg+"\n"+ customResponseUrl;
            }
            SetLoginMessage(resultMsg, (ResponseCode)responseCode != ResponseCode.OC_SUCCESS);
        }

        /// <summary>
        /// Connected: opens the "Eula" URL if present and well formed, then marks the link visited.
        /// Otherwise it starts an anonymous connection and sets the flag so OnClientUrlsLoaded
        /// calls this handler again.
        /// </summary>
        private async void OnEulaTapped(object sender, EventArgs e)
        {
            if (manager.isConnected())
            {
                string eulaUrl;
                string k = "Eula";
                bool uriResult = false;
                if (manager.clientUrls.TryGetValue(k, out eulaUrl))
                {
                    uriResult = Uri.IsWellFormedUriString(eulaUrl, UriKind.Absolute);
                }
                else
                {
                    Logger.DLog("Url for Terms of service was not found");
                    return;
                }
                if (uriResult)
                {
                    await Xamarin.Essentials.Browser.OpenAsync(new Uri(eulaUrl), Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
                    // The visited color is set after the browser call returns.
                    m_eulaLabel.TextColor = Color.FromHex(m_hexColorVisitedLink);
                }
                else
                {
                    Logger.DLog("Url for Terms of service is not valid = {0}", eulaUrl);
                }
            }
            else
            {
                m_waitingForEulaUrl = true;
                SetSpinning(true);
                manager.userRecord.email = "";
                manager.userRecord.pwd = "";
                manager.userRecord.logonType = Util.LogonType.FormSignIn;
                manager.userRecord.automaticallyLogon = false;
                manager.BeginConnect();
            }
        }

        /// <summary>
        /// Same flow as OnEulaTapped for the "Privacy" key and the privacy flag.
        /// </summary>
        private async void OnPrivacyTapped(object sender, EventArgs e)
        {            
            if (manager.isConnected())
            {
                string privacyUrl;
                string k = "Privacy";
                bool uriResult = false;
                if (manager.clientUrls.TryGetValue(k, out privacyUrl))
                {
                    uriResult = Uri.IsWellFormedUriString(privacyUrl, UriKind.Absolute);
                }
                else
                {
                    Logger.DLog("Url for privacy statement was not found");
                    return;
                }
                if (uriResult)
                {
                    await Xamarin.Essentials.Browser.OpenAsync(new Uri(privacyUrl), Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
                    m_privacyLabel.TextColor = Color.FromHex(m_hexColorVisitedLink);
                }
                else
                {
                    Logger.DLog("Url for privacy statement is not valid = {0}", privacyUrl);
                }
            }
            else
            {
                m_waitingForPrivacyUrl = true;
                SetSpinning(true);
                manager.userRecord.email = "";
                manager.userRecord.pwd = "";
                manager.userRecord.logonType = Util.LogonType.FormSignIn;
                manager.userRecord.automaticallyLogon = false;
                manager.BeginConnect();
            }
        }

        /// <summary>
        /// Enters a room from an externally supplied key. Ignored while busy. It expands the key
        /// path, fills the key, and prefers a non-empty saved name; with a name it submits like the
        /// enter button, otherwise it waits for the user.
        /// </summary>
        public void OnEnterWithAttendRoomKey(string key)
        {
            if (!IsBusy)
            {
                OnEnterWithKeyButtonClicked(null, null);
                m_keyEntry.Text = key;
                // A null name becomes empty so the comparison with string.Empty below treats both
                // the same.
                if (String.IsNullOrEmpty(m_nameEntry.Text))
                {
                    m_nameEntry.Text = string.Empty;
                }

                Vclient.IVSettings s = VSettings.load(false);
                if (s != null && !String.IsNullOrEmpty(s.Name))
                {
                    m_nameEntry.Text = s.Name;
                }

                if (m_nameEntry.Text != string.Empty)
                {
                    Logger.DLog("Login - OnEnterWithAttendRoomKey: name[{0}] ", m_nameEntry.Text);
                    OnEnterRoomButtonClicked(null, null);
                }
                else
                {
                    Logger.DLog("Cannot enter yet in OnEnterWithAttendRoomKey: name is empty ");
                }
            }
        }
        #endregion

        #region Voice Command
        /// <summary>
        /// Each time the page appears, the voice help list is rebuilt for this page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            updateHelpCommandList();
        }

        /// <summary>
        /// The help list offers only the login and settings commands.
        /// </summary>
        private void updateHelpCommandList()
        {
            m_vcMgr.Clear();

            m_vcMgr.AddHelpCmd(MiroBex.Resx.AppResources.Button_Login);
            m_vcMgr.AddHelpCmd(MiroBex.Resx.AppResources.Title_Settings);

            m_vcMgr.UpdateShowHelp();
        }
        #endregion

        /// <summary>
        /// Adds the elapsed time and the limit to the report and sends it. Example: a failure 95.5
        /// seconds after the start sends "95.5" with a limit of "1800".
        /// </summary>
        private void HandleFederatedIdFailure()
        {
            if (this.manager != null)
            {
                TimeSpan ts = DateTime.UtcNow - m_fedIdFailureDetails.startDT;
                m_fedIdFailureDetails.details["elapsedTimeInSeconds"] = ts.TotalSeconds.ToString();
                m_fedIdFailureDetails.details["timeLimitInSeconds"] = M_TIME_LIMIT_SERVER_SIDE_AUTHENTICATION.ToString();
                this.manager.SendFederatedIdentityFailed(m_fedIdFailureDetails.emailAddress, m_fedIdFailureDetails.startDT, m_fedIdFailureDetails.responseCode, m_fedIdFailureDetails.logonType, m_fedIdFailureDetails.details);
            }
        }

        /// <summary>
        /// Opens the authentication URL as a string in the system-preferred browser.
        /// </summary>
        private async void LaunchBrowser(string authenticationUrl)
        {
            await Xamarin.Essentials.Browser.OpenAsync(authenticationUrl, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
        }
    }
}
