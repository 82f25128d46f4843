/*
 * Builds the whole room screen when the page is constructed and wires it to the rest of the page's
 * partial class. It creates the RoomClient first and hands it to the whiteboard and most content
 * views. Each content view starts hidden and forwards taps and its own messages to page handlers.
 * All views are stacked in one RelativeLayout whose child order sets which view draws on top. The
 * constructor then subscribes to many MessagingCenterX messages, each routed to a handler method,
 * and copies stored preferences into page fields and into the Settings object. Last, on two device
 * kinds it adds tiny hidden buttons for voice commands.
 */
namespace MiroBex
{
	using System;
	using System.Linq;
	using Base;
	using static Base.Util;
	using Base.Content;
	using Xamarin.Forms;
	using Vclient;
	using Whiteboard;
	using MyRoomUtil;

	public partial class RoomPage : ContentPage, IDisposable, IVclientRoomInterface, IKeysGesturesHandler
    {
        /// <summary>
        /// The userRecord argument goes only to the RoomClient; later code reads the user through
        /// roomClient.userRecord, while device detection reads the static App.s_userRecord instead.
        /// </summary>
        public RoomPage(UserRecord userRecord)
        {
            // The background colour field is read when mainLayout is created further down, so this
            // override must happen before the layout exists or the black background would not
            // apply.
            if (App.IsRunningOnDigiLens(App.s_userRecord))
            {
                m_theme_default_background_color = Color.FromRgb(0, 0, 0);
            }
            Logger.DLog(" -- RoomPage  -- ");

            // This runs before any Subscribe call in this constructor, so whatever it clears
            // cannot remove the subscriptions registered below.
            UnSubscribeFromAll();

            // The settings are loaded once into a local and read only in the preferences block
            // near the end, where each value is copied into a page field.
            var settings = Vclient.VSettings.load();

            // The page passes itself as the room interface, which this class implements, and the
            // client must exist before the views below because most of them take roomClient in
            // their constructors.
            roomClient = new RoomClient(userRecord, this, null, null);
            // The whiteboard itself is hidden at first, but the gesture recognizers and pinch/pan
            // helper below attach to its m_surface rather than to the whiteboard view.
            whiteboard = new Whiteboard(roomClient, Color.White)
                            {
                                IsVisible = false
                            };
            // DependencyFetchTarget.NewInstance makes DependencyService build a separate instance
            // for this page instead of returning the shared global one.
            m_iAgora = DependencyService.Get<IAgora>(DependencyFetchTarget.NewInstance);

            // pinch/pan is implemented in PinchPanHelper, which is attaching most recently to the
            // Image control, as the Forms doesn't support multi-touch (limits to single touch).
            var tappedGrWhiteboardView = new TapGestureRecognizer();
            // Whiteboard single taps go to OnWhiteBoardTapped, while every other content view
            // below routes its taps to OnViewTapped.
            tappedGrWhiteboardView.Tapped += (s, e) => {
                    this.OnWhiteBoardTapped(s, e);
                };
            // Add Recognizer to display Top Bar and Open/Close content (Whiteboard in this case) Button viewBelow
            this.whiteboard.m_surface.GestureRecognizers.Add(tappedGrWhiteboardView);

            // Add Double Tap Reset Recognizer to the Whiteboard
            m_whiteboardDoubleTapGR = new TapGestureRecognizer();
            // The surface now carries both a single-tap and a double-tap recognizer; the
            // double-tap one is kept in a field, unlike the local single-tap recognizers.
            m_whiteboardDoubleTapGR.NumberOfTapsRequired = 2;
            m_whiteboardDoubleTapGR.Tapped += OnViewDoubleTapped;
            // Double taps on the surface are handled by OnViewDoubleTapped.
            whiteboard.m_surface.GestureRecognizers.Add(m_whiteboardDoubleTapGR);

            // PinchPanHelper is bound to m_surface, which is also the element the LayoutChanged
            // handler resets when the whiteboard is full screen.
            whiteboard.Handler = new PinchPanHelper(this, whiteboard.m_surface);
            // Whiteboard messages reach the page through the listener delegate and are handled by
            // MessageFromWhiteboardView.
            whiteboard.listener += MessageFromWhiteboardView;

            // From here each content view follows the same pattern: it is created hidden, a
            // single-tap recognizer forwards to OnViewTapped, and where it has a listener a
            // dedicated MessageFrom handler is attached.
            m_notes = new Notes(this, roomClient)
                        {
                            IsVisible = false
                        };
            var tappedGrNotesView = new TapGestureRecognizer();
            tappedGrNotesView.Tapped += (s, e) => {
                    this.OnViewTapped(s, e);
                };
            m_notes.GestureRecognizers.Add(tappedGrNotesView);
            m_notes.listener += MessageFromNotesView;

            // This view takes only the page, not roomClient, and exposes its delegate as
            // m_listener rather than listener.
            m_unknownContent = new UnknownContent(this)
                        {
                            IsVisible = false
                        };
            var tappedGrContentView = new TapGestureRecognizer();
            tappedGrContentView.Tapped += (s, e) => {
                    this.OnViewTapped(s, e);
                };
            m_unknownContent.GestureRecognizers.Add(tappedGrContentView);
            // Messages from this view go to MessageFromUnknownContentView.
            m_unknownContent.m_listener += MessageFromUnknownContentView;

            // The hosted video view gets roomClient and reports through
            // MessageFromHostedVideoView.
            m_hostedVideo = new HostedVideo(this, roomClient)
                        {
                            IsVisible = false
                        };
            var tappedGrHVC = new TapGestureRecognizer();
            tappedGrHVC.Tapped += (s, e) => {
                    this.OnViewTapped(s, e);
                };
            m_hostedVideo.GestureRecognizers.Add(tappedGrHVC);
            m_hostedVideo.listener += MessageFromHostedVideoView;

            // The table view follows the same hidden, tap-forwarding, listener pattern as the
            // views above.
            m_table = new Table(this, roomClient)
                        {
                            IsVisible = false
                        };
            var tappedGrTable = new TapGestureRecognizer();
            tappedGrTable.Tapped += (s, e) => {
                    this.OnViewTapped(s, e);
                };
            m_table.GestureRecognizers.Add(tappedGrTable);
            m_table.listener += MessageFromTableView;

            // Settings is not added to the layout here; it only receives the stored preference
            // values through the m_settings?.set calls near the end.
            m_settings = new Settings(this);

            // Two TimerView instances share one class and differ only by CONTENT_TYPE, TIMER here
            // and LEFTTIMER below, each with its own message handler.
            m_timerView = new TimerView(this, roomClient, CONTENT_TYPE.TIMER)
                        {
                            IsVisible = false
                        };
            var tappedGrTimer = new TapGestureRecognizer();
            tappedGrTimer.Tapped += (s, e) => {
                    this.OnViewTapped(s, e);
                };
            m_timerView.GestureRecognizers.Add(tappedGrTimer);
            m_timerView.listener += MessageFromTimerView;

            // The LEFTTIMER instance reports through MessageFromLeftTimerView, separately from the
            // TIMER instance.
            m_leftTimerView = new TimerView(this, roomClient, CONTENT_TYPE.LEFTTIMER)
                        {
                            IsVisible = false
                        };
            var tappedGrLeftTimer = new TapGestureRecognizer();
            tappedGrLeftTimer.Tapped += (s, e) =>
            {
                this.OnViewTapped(s, e);
            };
            m_leftTimerView.GestureRecognizers.Add(tappedGrLeftTimer);
            m_leftTimerView.listener += MessageFromLeftTimerView;

            // The two survey views, the profile view and the URL view forward taps but have no
            // listener subscription in this constructor.
            m_surveyView = new SurveyView(this, roomClient, CONTENT_TYPE.SURVEY)
            {
                IsVisible = false
            };
            var tappedGrSurvey = new TapGestureRecognizer();
            tappedGrSurvey.Tapped += (s, e) => {
                this.OnViewTapped(s, e);
            };
            m_surveyView.GestureRecognizers.Add(tappedGrSurvey);

            // Like the TIMER pair, the second SurveyView differs from the first only by its
            // LEFTSURVEY content type.
            m_leftSurveyView = new SurveyView(this, roomClient, CONTENT_TYPE.LEFTSURVEY)
            {
                IsVisible = false
            };
            var tappedGrLeftSurvey = new TapGestureRecognizer();
            tappedGrLeftSurvey.Tapped += (s, e) => {
                this.OnViewTapped(s, e);
            };
            m_leftSurveyView.GestureRecognizers.Add(tappedGrLeftSurvey);

            m_profileView = new ProfileView(this, roomClient, CONTENT_TYPE.PROFILE)
            {
                IsVisible = false
            };
            var tappedGrProfileView = new TapGestureRecognizer();
            tappedGrProfileView.Tapped += (s, e) => {
                this.OnViewTapped(s, e);
            };
            m_profileView.GestureRecognizers.Add(tappedGrProfileView);

            // taskView is also driven directly by the swipe-up and swipe-down messages below,
            // which call its previous and next handlers while it is visible.
            taskView = new TaskView(this, roomClient)
                        {
                            IsVisible = false
                        };
            var tappedGrTaskView = new TapGestureRecognizer();
            tappedGrTaskView.Tapped += (s, e) => {
                    this.OnViewTapped(s, e);
                };
            taskView.GestureRecognizers.Add(tappedGrTaskView);
            // Messages from the task view go to MessageFromTaskView.
            taskView.listener += MessageFromTaskView;

            m_urlView = new UrlView(this, roomClient)
                        {
                            IsVisible = false
                        };
            var tappedGrUrlView = new TapGestureRecognizer();
            tappedGrUrlView.Tapped += (s, e) => {
                this.OnViewTapped(s, e);
            };
            m_urlView.GestureRecognizers.Add(tappedGrUrlView);

            // The progress bar starts at zero and hidden and is not placed in mainLayout by this
            // constructor.
            networkTestProgressBar = new ProgressBar
                                        {
                                            Progress = 0,
                                            IsVisible = false
                                        };

            // These starting values are overridden by the two IsBusy bindings below once the
            // binding context is set.
            waitIndicator = new ActivityIndicator();
            waitIndicator.IsRunning = true;
            waitIndicator.IsEnabled = true;
            waitIndicator.IsVisible = false;
            // Setting the page as binding context lets the "IsBusy" path resolve against the
            // page's own IsBusy property.
            waitIndicator.BindingContext = this;

            // Visibility and spinning both follow IsBusy, so setting IsBusy to true near the end
            // of the constructor shows the spinner.
            waitIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, new Binding("IsBusy", BindingMode.Default));
            waitIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", BindingMode.Default));

            // `next` button used by users using Voice or Numeric commands to advance to the next item in the
            // Whiteboard floatingView.
            m_buttonNextView = new Button()
            {
                ImageSource = "next.png",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 1,
                HeightRequest = 1,
                IsVisible = false, // Not visible until more than one item in floatingview
                StyleId = MiroBex.Resx.VoiceCommands.VC_NextView
            };
            // The button's 1x1 size and transparent colour keep it visually unobtrusive, its
            // StyleId carries the voice command text, and its visibility is driven by
            // EnableNextViewButton from the floatingViews count.
            m_buttonNextView.Clicked += (object s, EventArgs e) => { this.OnNextViewButtonClicked(); };

            // Every child is placed by constraints evaluated against the parent at layout time,
            // and children later in Children draw above earlier ones.
            var mainLayout = new RelativeLayout();
            mainLayout.BackgroundColor = m_theme_default_background_color;

            // The first child added, so it starts at the bottom; InputTransparent lets touches
            // fall through to views under it.
            m_blankFullScreenView = new BoxView();
            m_blankFullScreenView.BackgroundColor = Color.Transparent;
            m_blankFullScreenView.InputTransparent = true;
            // The blank box fills the parent exactly, so it always covers the whole page area.
            mainLayout.Children.Add(
                view: m_blankFullScreenView,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

            // taskView and most content views use identical constraints (origin 0,0 with the
            // parent's width and height), so they overlap exactly and only visibility and z-order
            // decide what shows.
            mainLayout.Children.Add(
                view: this.taskView,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

            // Timer floatingView
            mainLayout.Children.Add(
                view: m_timerView,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );
            // Left Timer floatingView
            mainLayout.Children.Add(
                view: m_leftTimerView,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

			// Survey floatingView
			mainLayout.Children.Add(
				view: m_surveyView,
				xConstraint: Constraint.Constant(0),
				yConstraint: Constraint.Constant(0),
				widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
				heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
			);
			// Left Survey floatingView
			mainLayout.Children.Add(
				view: m_leftSurveyView,
				xConstraint: Constraint.Constant(0),
				yConstraint: Constraint.Constant(0),
				widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
				heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
			);

			// Profile floatingView
			mainLayout.Children.Add(
                view: m_profileView,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

            // Wait Indicator
            mainLayout.Children.Add(
                view: waitIndicator,
                xConstraint: Constraint.RelativeToParent(parent => { return parent.Width / 2; }),
                yConstraint: Constraint.RelativeToParent(parent => { return parent.Height / 2; })
            );

            // The whiteboard is added after the floating views and the wait indicator but is moved
            // down again by the LowerChild sequence below.
            mainLayout.Children.Add(
                view: whiteboard,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

            mainLayout.Children.Add(
                view: m_notes,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

            mainLayout.Children.Add(
                view: m_unknownContent,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );
            mainLayout.Children.Add(
                view: this.m_hostedVideo,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );
            mainLayout.Children.Add(
                view: this.m_table,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

            mainLayout.Children.Add(
                view: m_urlView,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

			// The order in which the floatingview are added to the mainlayout is significant, with
			// items added last being first on top in terms of Z.
			mainLayout.LowerChild(this.whiteboard);
			// Each LowerChild call moves its view to the very bottom, so the sequence reverses:
			// afterwards the stack from the bottom is m_urlView, m_profileView, m_leftSurveyView,
			// m_surveyView, m_leftTimerView, m_timerView, m_table, m_hostedVideo,
			// m_unknownContent, m_notes, taskView, whiteboard, and then the blank box and wait
			// indicator, which are never lowered and so sit above all of them.
			mainLayout.LowerChild(this.taskView);
			mainLayout.LowerChild(this.m_notes);
			mainLayout.LowerChild(this.m_unknownContent);
			mainLayout.LowerChild(m_hostedVideo);
			mainLayout.LowerChild(m_table);
			mainLayout.LowerChild(m_timerView);
            mainLayout.LowerChild(m_leftTimerView);
            mainLayout.LowerChild(m_surveyView);
            mainLayout.LowerChild(m_leftSurveyView);
            mainLayout.LowerChild(m_profileView);
            // A new content view has to be placed in this LowerChild sequence or it will stay
            // above all the existing content views.
            mainLayout.LowerChild(m_urlView);

			// The toolbar is added after the LowerChild calls, so it draws above every content
			// view.
			m_toolbar = new RoomToolbar(roomClient.userRecord);

            // The toolbar gets only a width constraint and keeps its own height, which the
            // indicator and button constraints below read.
            mainLayout.Children.Add(
                view: m_toolbar,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; })
            );
            // These five toolbar actions come through C# events, while the other toolbar buttons
            // reach the page as MessagingCenterX messages sent by RoomToolbar.
            m_toolbar.SpeechRecognitionClicked += OnSpeechRecognitionButtonClicked;
			m_toolbar.OpenContentClicked += OnContentButtonClicked;
            m_toolbar.NextSlideClicked += OnNextSlideClicked;
            m_toolbar.PreviousSlideClicked += OnPreviousSlideClicked;
            m_toolbar.ChangeVideoWindowStateClicked += OnChangeVideoWindowStateClicked;

            // The popup menu covers the full parent; its selections come back through the
            // "MenuItemSelected" message rather than an event.
            m_popupMenu = new PopupMenu();
            mainLayout.Children.Add(
                view: m_popupMenu,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

            // Property changes on the popup menu, such as its IsVisible flips, are delivered to
            // OnPopupMenuPropertyChanged.
            m_popupMenu.PropertyChanged += OnPopupMenuPropertyChanged;

            // The video toolbar keeps its own size and sits 70 units above the parent's bottom
            // edge, so an 800-high page places its top at 730.
            m_videoToolbar = new VideoToolbar();
            mainLayout.Children.Add(
                view: m_videoToolbar,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.RelativeToParent(parent => { return parent.Height - 70; })
            );

            // The info message row fills the page but is centred horizontally and anchored to the
            // bottom, and it stays hidden until it is shown.
            m_infoMsgLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Spacing = 2
            };
            m_infoMsgLayout.IsVisible = false;
            mainLayout.Children.Add(
                view: m_infoMsgLayout,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

            // The recording label has no background and empty text, so it shows nothing until code
            // elsewhere fills it in.
            m_recordingLabel = new Label
            {
                Padding = new Thickness(5, 2, 5, 2),
                MinimumWidthRequest = 150,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = Xamarin.Forms.LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
				Text = ""
            };
            m_recordingLabel.IsVisible = false;

            // The sharing label's text is fixed from resources, and its green background marks it
            // apart from the recording label.
            m_sharingScreenLabel = new Label
            {
                Padding = new Thickness(5, 2, 5, 2),
                BackgroundColor = Color.Green,
                MinimumWidthRequest = 150,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = Xamarin.Forms.LineBreakMode.NoWrap,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = MiroBex.Resx.AppResources.Label_SharingScreen
            };
            m_sharingScreenLabel.IsVisible = false;

            m_indicatorsLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 4,
                    Margin = 2,
                };
            // Both indicator labels stack vertically in one layout, so showing either one needs
            // only its own IsVisible switched on.
            m_indicatorsLayout.Children.Add(m_recordingLabel);
            m_indicatorsLayout.Children.Add(m_sharingScreenLabel);

            // The y constraint reads m_toolbar.Height at layout time: a 56-high toolbar puts the
            // indicators at 60, and a null toolbar falls back to 4; the whiteboard and video
            // buttons below use the same expression.
            mainLayout.Children.Add(
                view: this.m_indicatorsLayout,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.RelativeToParent(parent => { return m_toolbar != null ? m_toolbar.Height + 4 : 4; }),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; })
            );

            // Both images start with an empty source, so they show nothing until a real source is
            // assigned.
            m_roomBackground = new Image
            {
                Source = "",
                Aspect = Aspect.AspectFit
            };

            m_roomLogoImage = new Image
            {
                Source = "",
                Aspect = Aspect.AspectFit
            };

            mainLayout.Children.Add(
                view: m_roomBackground,
                xConstraint: Constraint.RelativeToParent(parent =>
                {
                    // The image's own measured Width is read at layout time, so the image is
                    // centred on it: a parent at X 0 and 1000 wide with a 400-wide image gives x =
                    // 0 + 500 - 200 = 300.
                    return parent.X + parent.Width * 0.5 - m_roomBackground.Width * 0.5;
                }),
                yConstraint: Constraint.RelativeToParent(parent =>
                {
                    // The vertical centring works the same way, subtracting half the image's
                    // current Height from the parent's midpoint.
                    return parent.Y + parent.Height * 0.5 - m_roomBackground.Height * 0.5;
                })
            );

            mainLayout.Children.Add(
                view: this.m_roomLogoImage,
                xConstraint: Constraint.RelativeToParent(parent =>
                {
                    // The logo box is a quarter of the parent's width, inset 20 from the right: a
                    // 1000-wide parent at X 0 gives 1000 - 250 - 20 = 730.
                    return parent.X + parent.Width - parent.Width / 4 - 20; // leave 20 pixels between window corner and image
                }),
                yConstraint: Constraint.RelativeToParent(parent =>
                {
                    // The height side mirrors this: an 800-high parent at Y 0 gives 800 - 80 - 20
                    // = 700.
                    return parent.Y + parent.Height - parent.Height / 10 - 20;
                }),
                widthConstraint: Constraint.RelativeToParent(parent =>
                {
                    // These width and height constraints give the logo its 250 by 80 box in the
                    // example above, and AspectFit keeps the image inside it.
                    return parent.Width / 4;
                }),
                heightConstraint: Constraint.RelativeToParent(parent =>
                {
                    return parent.Height / 10;
                })
            );


            // The next-view button is added after the images and indicators, so it draws above
            // them.
            mainLayout.Children.Add(
                view: this.m_buttonNextView,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

            // The hands-up view fills the page and, being added late, draws above the content
            // views and toolbar when shown.
            m_handsUpView = new HandsUpView();
            m_handsUpView.IsVisible = false;
            mainLayout.Children.Add(
                view: this.m_handsUpView,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height; })
            );

            // All three platform values are 48, so every whiteboard and video button below is a
            // 48x48 square.
            var buttonWidth = DeviceUtils.OnPlatform(48d, 48d, 48d);
            m_editWhiteboardButton = new Button
            {
                ImageSource = "editRoundGray.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonWidth,
                BackgroundColor = Color.Transparent,
            };

            // The edit button sits 10 from the left edge, just under the toolbar, and starts
            // hidden.
            m_editWhiteboardButton.Clicked += this.OnEditWhiteboardButtonClicked;
            m_editWhiteboardButton.IsVisible = false;
            mainLayout.Children.Add(
                view: this.m_editWhiteboardButton,
                xConstraint: Constraint.Constant(10),
                yConstraint: Constraint.RelativeToParent(parent => { return m_toolbar != null ? m_toolbar.Height + 4 : 4; })
            );

            // The previous, next and close whiteboard buttons sit 180, 120 and 60 from the right
            // edge: on a 1000-wide page they start at 820, 880 and 940, and with width 48 each
            // leaves a 12-unit gap.
            m_previousWhiteboardButton = new Button
            {
                ImageSource = "backBlack.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonWidth,
                BackgroundColor = Color.FromRgb(245,245,245),
            };

            m_previousWhiteboardButton.Clicked += this.OnPreviousWhiteboardButtonClicked;
            m_previousWhiteboardButton.IsVisible = false;
            mainLayout.Children.Add(
                view: this.m_previousWhiteboardButton,
                xConstraint: Constraint.RelativeToParent(parent => { return parent.Width - 180; }),
                yConstraint: Constraint.RelativeToParent(parent => { return m_toolbar != null ? m_toolbar.Height + 4 : 4; })
            );


            m_nextWhiteboardButton = new Button
            {
                ImageSource = "forwardBlack.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonWidth,
                BackgroundColor = Color.FromRgb(245,245,245),
            };

            // The next-whiteboard button is wired to OnNextWhiteboardButtonClicked and placed in
            // the middle slot, 120 from the right edge.
            m_nextWhiteboardButton.Clicked += this.OnNextWhiteboardButtonClicked;
            m_nextWhiteboardButton.IsVisible = false;
            mainLayout.Children.Add(
                view: this.m_nextWhiteboardButton,
                xConstraint: Constraint.RelativeToParent(parent => { return parent.Width - 120; }),
                yConstraint: Constraint.RelativeToParent(parent => { return m_toolbar != null ? m_toolbar.Height + 4 : 4; })
            );

            m_closeWhiteboardButton = new Button
            {
                ImageSource = "closeBlack.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonWidth,
                BackgroundColor = Color.FromRgb(245,245,245),
            };

            // The close-whiteboard button takes the rightmost slot, 60 from the right edge.
            m_closeWhiteboardButton.Clicked += this.OnCloseWhiteboardButtonClicked;
            m_closeWhiteboardButton.IsVisible = false;
            mainLayout.Children.Add(
                view: this.m_closeWhiteboardButton,
                xConstraint: Constraint.RelativeToParent(parent => { return parent.Width - 60; }),
                yConstraint: Constraint.RelativeToParent(parent => { return m_toolbar != null ? m_toolbar.Height + 4 : 4; })
            );


            // The start, restart and close video buttons reuse the same three x positions and
            // toolbar-based y as the whiteboard buttons, so the two sets occupy the same spots.
            m_startVideoButton = new Button
            {
                ImageSource = "forwardBlack.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonWidth,
                BackgroundColor = Color.FromRgb(245,245,245),
            };

            m_startVideoButton.Clicked += this.OnStartVideoButtonClicked;
            m_startVideoButton.IsVisible = false;
            mainLayout.Children.Add(
                view: this.m_startVideoButton,
                xConstraint: Constraint.RelativeToParent(parent => { return parent.Width - 180; }),
                yConstraint: Constraint.RelativeToParent(parent => { return m_toolbar != null ? m_toolbar.Height + 4 : 4; })
            );

            m_restartVideoButton = new Button
            {
                ImageSource = "restart.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonWidth,
                BackgroundColor = Color.FromRgb(245,245,245),
            };

            // The restart button shares the middle slot with the next-whiteboard button, so the
            // two sit in the same place.
            m_restartVideoButton.Clicked += this.OnRestartVideoButtonClicked;
            m_restartVideoButton.IsVisible = false;
            mainLayout.Children.Add(
                view: this.m_restartVideoButton,
                xConstraint: Constraint.RelativeToParent(parent => { return parent.Width - 120; }),
                yConstraint: Constraint.RelativeToParent(parent => { return m_toolbar != null ? m_toolbar.Height + 4 : 4; })
            );

            m_closeVideoButton = new Button
            {
                ImageSource = "closeBlack.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonWidth,
                BackgroundColor = Color.FromRgb(245,245,245),
            };

            // The close-video button shares the rightmost slot with the close-whiteboard button.
            m_closeVideoButton.Clicked += this.OnCloseVideoButtonClicked;
            m_closeVideoButton.IsVisible = false;
            mainLayout.Children.Add(
                view: this.m_closeVideoButton,
                xConstraint: Constraint.RelativeToParent(parent => { return parent.Width - 60; }),
                yConstraint: Constraint.RelativeToParent(parent => { return m_toolbar != null ? m_toolbar.Height + 4 : 4; })
            );


            // The edit toolbox keeps its own width, is placed at (10, 10), and is 16 units shorter
            // than the parent.
            m_editToolbox = new EditToolbox();
            mainLayout.Children.Add(
                view: this.m_editToolbox,
                xConstraint: Constraint.Constant(10),
                yConstraint: Constraint.Constant(10),
                heightConstraint: Constraint.RelativeToParent(parent => { return parent.Height - 16; })
            );

            // The layout becomes the page content only after every child above has been added.
            this.Content = mainLayout;

            // Through the two bindings on waitIndicator, this makes the spinner visible and
            // running.
            this.IsBusy = true;

            IsAudioSuspended = false;

            // Each subscription registers this page as the subscriber, with the sender type fixing
            // which class may send the message.
            MessagingCenterX.Subscribe<RoomToolbar>(this, "SettingsClicked", (sender) =>
            {
                OnSettingsClicked(null, null);
            });

            MessagingCenterX.Subscribe<RoomToolbar>(this, "CloseContentClicked", (sender) => {
                this.OnCloseContentClicked(null, null);
            });

            // The sender check means only this page's own toolbar can toggle the mic; the same
            // filter is applied to the speaker, camera and glasses buttons, but not to the other
            // toolbar messages.
            MessagingCenterX.Subscribe<RoomToolbar>(this, "MicButtonClicked", (sender) =>
            {
                Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "MicButtonClicked");
                if (sender == m_toolbar)
                    this.OnAudioMicButtonClicked();
            });

            // Received from the services layer identifying that the headset microphone state had changed.
            MessagingCenterX.Subscribe<Application, Boolean>(this, "MicOnOff", (sender, on) =>
                {
                    // The value sent with the message gives the on or off state passed to
                    // turnMicOnOff.
                    turnMicOnOff(on);
                }
            );

            // Received from the services layer identifying that the audio has been interrupted or resumed.
            MessagingCenterX.Subscribe<Application, Boolean>(this, "AudioInterruption", (sender, on) =>
                {
                    // The Boolean sent with the message tells OnAudioInterruption whether audio
                    // was interrupted or resumed.
                    this.OnAudioInterruption(on);
                }
            );


            MessagingCenterX.Subscribe<RoomToolbar>(this, "SpeakerButtonClicked", (sender) =>
            {
                Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "SpeakerButtonClicked");
                if (sender == m_toolbar)
                    this.OnAudioSpeakerButtonClicked();
            });

            MessagingCenterX.Subscribe<RoomToolbar>(this, "CallButtonClicked", (sender) => {
                // This message has no sender check, so any RoomToolbar can trigger
                // OnCallButtonClicked.
                this.OnCallButtonClicked();
            });

            MessagingCenterX.Subscribe<App>(this, "VideoFileEnded", (sender) => {
                // The end of a played video file is reported through a message from App rather
                // than an event on the view.
                this.OnVideoFileEnded();
            });

            MessagingCenterX.Subscribe<RoomToolbar>(this, "CameraButtonClicked", (sender) =>
            {
                Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "CameraButtonClicked");
                if (sender == m_toolbar)
                    this.OnVideoButtonClicked();
            });

            // The visibility check runs on the thread that sent the message; only the actual step
            // back is queued onto the main thread.
            MessagingCenterX.Subscribe<App>(this, "VisionARSwipeUp", (sender) => {
                Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "VisionARSwipeUp");
                if (taskView != null)
                {
                    // While the task view is visible, a swipe moves within it and returns early,
                    // so the room's content list is not also stepped.
                    if (taskView.IsVisible)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            // Back up to previous Slide event.
                            var t_args = new System.EventArgs();
                            taskView.OnPreviousButtonClicked(this, t_args);
                        });
                        return;
                    }
                }
                Device.BeginInvokeOnMainThread(() => {
                    // When no task view is visible, the swipe steps the room client back to the
                    // previous content item instead.
                    roomClient.SetPreviousContentItem();
                });
            });

            // This handler mirrors the swipe-up one: it advances the task view when visible,
            // otherwise the room's content item.
            MessagingCenterX.Subscribe<App>(this, "VisionARSwipeDown", (sender) => {
                Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "VisionARSwipeDown");
                if (taskView != null)
                {
                    if (taskView.IsVisible)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            // Advance to next Slide event.
                            var t_args = new System.EventArgs();
                            taskView.OnNextButtonClicked(this, t_args);
                        });
                        return;
                    }
                }
                Device.BeginInvokeOnMainThread(() => {
                    roomClient.SetNextContentItem();
                });
            });

            // The main-thread block clears the scanning flag and turns the camera off before
            // showing the result.
            MessagingCenterX.Subscribe<App>(this, "USBCameraQRCodeResult", (sender) => {
                Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "USBCameraQRCodeResult");
                Device.BeginInvokeOnMainThread(() => {
                    App.m_isUsingUSBCameraQRCode = false;
                    turnCameraOnOff(false);
                    if (App.m_USBCameraQRCodeText != null)
                    {
                        Logger.DLog("about to display from USB QR Code:{0}", App.m_USBCameraQRCodeText);
                        OnDisplayContentItem(App.m_USBCameraQRCodeText);
                        // The stored text is cleared after display, so a repeated message with
                        // nothing new shows nothing.
                        App.m_USBCameraQRCodeText = null;
                    }
                });
            });

            // Single and double taps from the glasses are only logged here and trigger no action.
            MessagingCenterX.Subscribe<App>(this, "VisionARSingleTap", (sender) => {
                Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "VisionARSingleTap");
            });
            MessagingCenterX.Subscribe<App>(this, "VisionARDoubleTap", (sender) => {
                Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "VisionARDoubleTap");
            });

            MessagingCenterX.Subscribe<RoomToolbar>(this, "QRCodeReaderButtonClicked", (sender) => {
                Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "QRCodeReaderButtonClicked");
                // The checks run in order: an ongoing USB scan, then an active camera, then an
                // attached USB camera; only when all three fail does the on-screen reader open.
                if (App.m_isUsingUSBCameraQRCode)   // do not process while QR Code processing is On-going.
                    return;
                if (RoomState.CameraState == RoomState.MediaState.ON)  // Cannot display QR Code Reader on while Camera/Video Chat is in use
                {
                    return;
                }
                else if (App.m_isUSBCameraAttached)  // Use USB Camera to process scanned QR Code image.
                {
                    ScanQRUSBCamera();
                }
                else
                {
                    // An open popup menu is hidden before the scanner appears.
                    if (this.m_popupMenu != null) {
                        if (m_popupMenu.IsVisible) {
                            m_popupMenu.IsVisible = false;
                        }
                    }
                    OnScanQrCode();
				}
			});

			// Unlike the others, this subscription uses Application.Current as the subscriber, and
			// it acts only while App.m_isVisionARServiceActive is set.
			MessagingCenterX.Subscribe<App>(Application.Current, "VisionARGlassesAttached", (sender) => {
				Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "VisionARGlassesAttached");
				if (!App.m_isVisionARServiceActive)
				{
					return;
				}
				// The content display is requested through DisplayVisionARContentDelayed with a
				// delay argument of 1000.
				DisplayVisionARContentDelayed(1000);
			});

			MessagingCenterX.Subscribe<RoomToolbar>(this, "VisionARButtonClicked", (sender) => {
				Logger.DLog("RoomPage.MessagingCenter message received: {0} ", "VisionARButtonClicked");
				if (sender == m_toolbar)
					this.OnVisionARButtonClicked();
			});


			// The Boolean sent with the message says whether turnCameraOnOff switches the camera
			// on or off.
			MessagingCenterX.Subscribe<Application, Boolean>(this, "CameraTurnOnOrOff", (sender, isOn) => {
                turnCameraOnOff(isOn);
            });

			// Start Recording Event Handler
			MessagingCenterX.Subscribe<RoomToolbar>(this, "StartRecordingButtonClicked", (sender) => {
                // Starting and stopping a recording close any open popup menu first; pausing does
                // not.
                if (this.m_popupMenu != null)
                {
				    if (m_popupMenu.IsVisible)
				    {
					    m_popupMenu.IsVisible = false;
				    }
                }
                this.OnStartRecordingButtonClicked();
			});

			// Pause Recording Event Handler
			MessagingCenterX.Subscribe<RoomToolbar>(this, "PauseRecordingButtonClicked", (sender) => {
				this.OnPauseRecordingButtonClicked();
			});

			// Stop Recording Event Handler
			MessagingCenterX.Subscribe<RoomToolbar>(this, "StopRecordingButtonClicked", (sender) => {
                if (this.m_popupMenu != null)
                {
				    if (m_popupMenu.IsVisible)
				    {
					    m_popupMenu.IsVisible = false;
				    }
                }
				this.OnStopRecordingButtonClicked();
			});

            MessagingCenterX.Subscribe<RoomToolbar>(this, "BackButtonClicked", async (sender) => {
                Logger.DLog("***  Back button clicked ***");
                // DisplayAlert resolves to true for OK and false for Cancel, and Cancel leaves the
                // user in the room.
                bool answer = await DisplayAlert("", MiroBex.Resx.AppResources.Label_QueryLeaveRoom, MiroBex.Resx.AppResources.Button_OK, MiroBex.Resx.AppResources.Button_Cancel);
                if (!answer)
                    return;

                // Guests who logged on with email and password are logged out of the app entirely,
                // while other users just leave the room.
                if (roomClient.userRecord.logonType == LogonType.GuestEmailPassword)
                    ((App)(Application.Current)).LogOut();
                else
				    OnBackButtonClicked(true);
            });

            MessagingCenterX.Subscribe<RoomToolbar>(this, "CloseVRGButtonClicked", (sender) => {
                this.OnCloseVRG();
            });

            MessagingCenterX.Subscribe<RoomToolbar>(this, "QuickKeyButtonClicked", (sender) => {
                Logger.DLog("***  Quick key button clicked ***");
				if (this.m_popupMenu != null)
				{
					if (m_popupMenu.IsVisible)
					{
						m_popupMenu.IsVisible = false;
					}
				}
				this.OnQuickKeyButtonClicked();
            });


			MessagingCenterX.Subscribe<View>(this, "ChatClicked", (s) => {
				if (this.m_popupMenu != null)
				{
					if (m_popupMenu.IsVisible)
					{
						m_popupMenu.IsVisible = false;
					}
				}
                OnChatButtonClicked(null, null);
            });

            MessagingCenterX.Subscribe<View> (this, "TranslateClicked", (s) => {
                OnToggleTranslateChat();
            });

			MessagingCenterX.Subscribe<RoomToolbar>(this, "AboutButtonClicked", (sender) => {
				if (this.m_popupMenu != null)
				{
					if (m_popupMenu.IsVisible)
					{
						m_popupMenu.IsVisible = false;
					}
				}
				this.OnShowAboutPage();
			});

			// The message name is spelled "UplaodLogsClicked", and senders must use that exact
			// spelling.
			MessagingCenterX.Subscribe<RoomToolbar>(this, "UplaodLogsClicked", (sender) => {
				if (this.m_popupMenu != null)
				{
					if (m_popupMenu.IsVisible)
					{
						m_popupMenu.IsVisible = false;
					}
				}

				App a = (App)Application.Current;
				String uid = roomClient.userRecord.displayName;
				String uem = roomClient.userRecord.email;
				String lid = String.Empty;
				String appName = String.Empty;
				String ver = String.Empty;
				// Only display name and email are filled in; the other three arguments are passed
				// as empty strings.
				a.uploadLogFiles(uid, uem, lid, appName, ver);

			});

			// message received when the More.. button is clicked
			MessagingCenterX.Subscribe<RoomToolbar, Rectangle>(this, "MoreButtonClicked", (sender, arg) => {
                // The Rectangle sent with the message is not used by this handler.
                this.OnMoreButtonClicked();
			});


            // Message received from the PopupMenu when a menu item is clicked.
            MessagingCenterX.Subscribe<PopupMenu, string>(this, "MenuItemSelected", (sender, arg) => {
                // Comparing Ids limits handling to selections from this page's own popup menu.
                if (sender.Id == m_popupMenu.Id)
                {
                    OnMenuItemSelected(arg);
                }
            });

            MessagingCenterX.Subscribe<VideoToolbar>(this, "SwapCameraClicked", (sender) => {
                // The sender is passed on and the event args are null.
                this.OnFlipCameraClicked(sender, null);
            });

			MessagingCenterX.Subscribe<View>(this, "SnapVideoClicked", (sender) =>
			{
                this.OnTakeSnapshotRequest();
			});

			MessagingCenterX.Subscribe<VideoToolbar>(this, "RotateCameraViewClicked", (sender) =>
			{
				this.OnRotateImageRequest();
			});

            // After toggling the snapshot resolution, the camera is switched off and on again if
            // it was running, so it restarts with the new setting.
            MessagingCenterX.Subscribe<View>(this, "ToggleSnapshotSize", (s) => { m_settings.toggleSnapshotResolution(); if (RoomState.IsCameraOn) { turnCameraOnOff(false); turnCameraOnOff(true); }; });
            MessagingCenterX.Subscribe<View>(this, "CameraFlashClicked", (sender) => {
                // Disable Flash/Flight Toggle if camerea/VideoChat is off.
                if (!RoomState.IsCameraOn)
                {
                    return;
                }
                // Flash toggling is ignored while the camera is off; otherwise the new state
                // updates the toolbar and is broadcast as "Enable_Light" through the plain
                // MessagingCenter.
                flashOn=!flashOn;
                m_videoToolbar.setFlashStatus(flashOn);
                MessagingCenter.Send<RoomPage, Boolean>(this, "Enable_Light", flashOn);
                // The light state is also sent to a controller, but only when m_AVRC_ControllerId
                // is greater than zero.
                if (roomClient!=null && roomClient.m_AVRC_ControllerId > 0)
                {
                    roomClient.Send_AVRC_EnableLight(roomClient.m_AVRC_ControllerId, flashOn);
                }
            });
			// Two different messages, one from any View and one from the toolbar, both toggle face
			// blurring.
			MessagingCenterX.Subscribe<View>(this, "Camera_Face_Detect", (sender) => { this.OnToggleFaceBlurring(); });
            MessagingCenterX.Subscribe<RoomToolbar>(this, "ToggleFaceBlurring", (s) => { this.OnToggleFaceBlurring(); });

			// Camera Zoom
			MessagingCenterX.Subscribe<View, int>(this, "ZoomValueChanged", ((sender, value) => {
					if (!RoomState.IsCameraOn)
						return;
					// The local camera gets the value as received, while the controller is sent
					// one less: a value of 3 zooms locally to 3 and sends 2.
					this.OnCameraZoomChanged(value); 
                    if (roomClient!=null && roomClient.m_AVRC_ControllerId > 0)
                    {
                        value--;
                        roomClient.Send_AVRC_CameraZoom(roomClient.m_AVRC_ControllerId, value);
                    }
                }
                )
			);

            // Voice activated mic volume change command - value will range from 0 - 100 for a percentage of the max mic volume.
            MessagingCenterX.Subscribe<RoomToolbar, int>(this, "MicLevelCmd", ((sender, value) => {
                                                                                  // The value is scaled by 25/100 and then by 255
                                                                                  // before the int cast truncates it: a value of 10
                                                                                  // gives 2.5 times 255, which is 637.5 and becomes
                                                                                  // 637.
                                                                                  double floatValue = (value * (double)25)/(double)100 * (double)255; // convert to a percentage of the total -- 25 is the max value, 0 is the min value.
                                                                                  // When m_iAudio is null the volume change is
                                                                                  // skipped, but the log line still runs.
                                                                                  if (m_iAudio != null) {
                                                                                      m_iAudio.SetMicVolume((int)floatValue);
                                                                                  }
																				  Logger.DLog("adjusting mic level : {0} mapped to {1}", value, (int)floatValue);
            }
            )
                                                                       );

            // Voice activated zoom command - value will range from 0 - 100 for a percentage.
            MessagingCenterX.Subscribe<RoomToolbar, int>(this, "ZoomVoiceCmd", ((sender, value) => {
                        if (!RoomState.IsCameraOn)
                            return;
                                                                                    // A value of 0 or more is used directly as the
                                                                                    // target zoom level; negative values are step
                                                                                    // commands instead.
                                                                                    int minZoom = value;
                                                                                    if (value < 0) {
                                                                                        // do stepped zoom
                                                                                        int step = (value == (-1)) ? 1 : (-1);
                                                                                        minZoom = m_videoToolbar.CurrentZoom + step;
                                                                                    }

                                                                                    // Only when SetCurrentZoom returns true is the level
                                                                                    // read back from m_videoToolbar.CurrentZoom and
                                                                                    // applied, so the camera follows the toolbar's value
                                                                                    // rather than the requested one.
                                                                                    if (m_videoToolbar.SetCurrentZoom(minZoom)) {
                                                                                        minZoom = m_videoToolbar.CurrentZoom;
                                                                                        OnCameraZoomChanged(minZoom);
                                                                                        if (roomClient!=null && roomClient.m_AVRC_ControllerId > 0) {
                                                                                            // As with the slider zoom, the controller receives
                                                                                            // the applied level minus one.
                                                                                            minZoom--;
                                                                                            roomClient.Send_AVRC_CameraZoom(roomClient.m_AVRC_ControllerId, minZoom);
                                                                                        }
                                                                                    }
                }
                )
                                                                       );


			// Edit Toolbox
			MessagingCenterX.Subscribe<EditToolbox, Boolean>(this, "IsEditing", (sender, value) => {
				// Only an IsEditing value of false acts, stopping whiteboard editing; true is
				// ignored here.
				if (value == false)
				{
					EditWhiteboardStop();
				}
			});
			MessagingCenterX.Subscribe<EditToolbox, EditToolbox.EditTool>(this, "ToolChanged", (sender, value) => {
                OnEditToolboxToolChanged(value);
            });
			MessagingCenterX.Subscribe<EditToolbox, Color>(this, "ColorChanged", (sender, value) => {
                		OnEditToolboxColorChanged(value);
            });
			MessagingCenterX.Subscribe<EditToolbox>(this, "EraseSelected", (sender) => {
				OnEditToolboxEraseSelected();
			});

			MessagingCenterX.Subscribe<EditToolbox>(this, "EraseAll", (sender) => {
				OnEditToolboxEraseAll();
			});

            /* Handle the VideoResolution cmd arg. */
            MessagingCenterX.Subscribe<RoomToolbar>(this, "ToggleResolution", (s) => {
                OnToggleVideoResolution();
            });
            /* Handle the NewMsgSound cmd arg. */
            MessagingCenterX.Subscribe<RoomToolbar>(this, "ToggleChatSound", (s) => { OnToggleRingtone(); });
            /* Handle the Speaker cmd arg. */
            MessagingCenterX.Subscribe<RoomToolbar>(this, "ToggleSpeakerPhone", (s) => {
                                                        // The new mode starts from m_audioOutputMode, and
                                                        // this handler does not write the field back itself.
                                                        AudioOutputMode audioSpeakerPhone = m_audioOutputMode;
                                                        // On iOS the mode simply flips between speaker phone
                                                        // and ear phone.
                                                        if (BaseDevice.CreateNewInstance.Invoke().IsIos()) {
                                                            if (audioSpeakerPhone == AudioOutputMode.SPEAKER_PHONE) {
                                                                audioSpeakerPhone = AudioOutputMode.EAR_PHONE;
                                                            } else {
                                                                audioSpeakerPhone = AudioOutputMode.SPEAKER_PHONE;
                                                            }
                                                        } else {
						    // On other platforms the mode cycles through every enum value by
						    // ordinal, so with three values, 2 wraps to 0; this relies on the
						    // values being numbered 0 to count - 1.
						    int count = Enum.GetNames(typeof(AudioOutputMode)).Length;
                                                            audioSpeakerPhone = (AudioOutputMode)(((int) audioSpeakerPhone + 1) % count);
                                                        }
                                                        // The message showing the new mode appears before
                                                        // the mode is applied.
                                                        ShowInfoMsg(MiroBex.Resx.AppResources.Title_AudioOutput + ": " + AudioModeToString(audioSpeakerPhone), true);
                                                        OnToggleAudioSpeakerPhone(audioSpeakerPhone);
            });
            /* Handle the NetworkHealth cmd arg. */
            MessagingCenterX.Subscribe<RoomToolbar>(this, "ToggleNetworkHealth", (s) => { OnToggleNetworkHealth(); });

            // Closing the timer dialog refreshes the help command list.
            MessagingCenterX.Subscribe<App>(this, "TimerDlgDismissed", (s) => { updateHelpCommandList(); });

            MessagingCenterX.Subscribe<App, String>(this, "CameraToastInfo", ((sender, arg) => {
                ShowInfoMsg(arg, true);
            })
            );
			// Received from the services layer identifying that the USBACamera has been disconnected. We stop the video at this point.
            MessagingCenterX.Subscribe<App, string>(this, "USBCameraDisconnected", (sender, arg) => {
                // When the USB camera is disconnected and the camera is on, the camera-button
                // handler runs on the main thread to switch video off.
                Device.BeginInvokeOnMainThread(() => {
                    if (RoomState.IsCameraOn)
                        this.OnVideoButtonClicked();
                });
            }
            );

            // The camera is switched off, face detection is cleared, and the cleared flag is
            // stored under the same key that this constructor reads when the page is next created.
            MessagingCenterX.Subscribe<App>(this, "FaceDetectionNotSupported", (s) => {
                                               turnCameraOnOff(false);
                                               m_face_detect = false;
                                               m_videoToolbar.setFaceDetectStatus(m_face_detect);
                                               Application.Current.Properties["IsFaceDetectMode"] = m_face_detect;
                                               ShowInfoMsg("This device does not support Face Detection", true);
            });

            // Message received from the SpeechRecognizer that recognized text has arrived
            MessagingCenterX.Subscribe<App, string>(this, "SpeechRecognitionResults", (sender, arg) =>
                {
                    // Run this on a different thread so that it doesn't block the main thread with
                    // processing and a possible UI display of the speech help menu.
                    OnSpeechRecognitionResultsAsync(arg);
                }
            );

            // If a video analysis box is tapped receive the box contents to process via the command system.
            MessagingCenterX.Subscribe<Whiteboard, Annotation>(this, "VideoAnalysisBoxTapped", (sender, value) => { OnVideoAnalysisItemTapped(value); });

            // The message name is spelled "ShareScreenStausChanged", and senders must use that
            // exact spelling.
            MessagingCenterX.Subscribe<App, Boolean>(this, "ShareScreenStausChanged", (sender, value) => { OnShareScreenStatus(value); });

            // Capture changes to the size of the page for use in the re-positioning of the Video Hosted View.
            this.LayoutChanged += (sender, e) =>
                {
                    // All layout-change work runs on the main thread, with LayoutVideos called
                    // every time and the pan/zoom reset only while a view is full screen.
                    Device.BeginInvokeOnMainThread(() => {
                        if (m_fullscreenView != null) {
                            var fullscreenElement = this.m_fullscreenView;
                            // The whiteboard maps to its m_surface because that is the element
                            // PinchPanHelper was bound to; other full-screen views are reset
                            // directly.
                            var padElement = fullscreenElement == (View)whiteboard ? whiteboard.m_surface : fullscreenElement;

                            PinchPanHelper.Reset(padElement);
                            PinchPanHelper.Reset(padElement);

                            AdjustForStatusBar();
                        }
                        LayoutVideos();
                    });
                };

			// Capture changes in size to the page for use in the re-positioning of the Video Hosted View.
            this.SizeChanged += OnSizeChanged;

			// This sets an empty back-button title for navigation from this page.
			NavigationPage.SetBackButtonTitle(this, "");

			// enforce camera facing to be what user's preference
			if (Application.Current.Properties.ContainsKey("IsFrontCameraSelected"))
			{
				// The stored value is cast to Boolean, with true choosing the front camera and
				// false the back camera.
				cameraFacing = ((Boolean) Application.Current.Properties["IsFrontCameraSelected"]
								? CameraFacing.FRONT : CameraFacing.BACK);
			}
			// eneforce Face Detect mode to be the user preference
			if (Application.Current.Properties.ContainsKey("IsFaceDetectMode"))
			{
				// This reads back the face-detect flag that the unsupported-device handler above
				// stores.
				m_face_detect = (Boolean)Application.Current.Properties["IsFaceDetectMode"];
			}

            // Any add or remove in floatingViews passes the new count to EnableNextViewButton,
            // which controls the hidden next-view button.
            floatingViews.CollectionChanged += (s, e) =>
                {
                    EnableNextViewButton(floatingViews.Count);
                };

			// Start Preferences initialized with values from setting
			m_isTaskListAutoAudioEnabled = settings.IsTaskListAutoAudioEnabled;
			// Each stored preference is copied into a page field and then pushed into m_settings,
			// so both hold the same value from the start.
			m_settings?.setTaskListAutoAudioState(m_isTaskListAutoAudioEnabled);
			m_isRingtoneEnabled = settings.IsRingtoneEnabled;
			m_settings?.setRingtoneState(m_isRingtoneEnabled);
			m_isVideoLargeResolutionEnabled = settings.IsVideoLargeResolutionEnabled;
			m_settings?.setVideoLargeState(m_isVideoLargeResolutionEnabled);
			m_settings?.setVideoLargeState(m_isVideoLargeResolutionEnabled);
			m_isEnhancedCameraEnabled = settings.IsEnhancedCameraEnabled;
			m_settings?.setEnhancedCameraEnabled(m_isEnhancedCameraEnabled);
			m_isMaxSnapshotResEnabled = settings.IsMaxSnapshotResEnabled;
			m_settings?.setMaxSnapshotResEnabled(m_isMaxSnapshotResEnabled);
			// The audio output mode loaded here is the starting point the speaker-phone toggle
			// handler cycles from.
			m_audioOutputMode = settings.AudioOutputMode;
			m_settings?.setAudioSpeakerPhoneState(m_audioOutputMode);
			m_isNetworkHealthEnabled = settings.IsNetworkHealthEnabled;

			if (settings.IsUDPSetByUser)
			{
				m_isUDPEnabled = settings.IsUDPEnabled;
			}
			else
			{
				m_isUDPEnabled = settings.IsUDPEnabled;
			}

			// The P2P setting is read directly into its field.
			m_isP2PEnabled = settings.IsP2PEnabled;

			// The network health, UDP and P2P values are passed to m_settings after all three
			// fields are set.
			m_settings?.setNetworkHealthState(m_isNetworkHealthEnabled);
			m_settings?.setUDPState(m_isUDPEnabled);
			m_settings?.setP2PState(m_isP2PEnabled);

			// The toolbar's health meter follows the stored network-health preference.
			if (m_toolbar != null)
				m_toolbar.EnableHealthMeter(m_isNetworkHealthEnabled);

            // The translate-chat preference is stored on roomClient instead of in a page field.
            roomClient.bTranslateChat = settings.IsTranslateChatEnabled;
            m_settings?.setTranslateChatState(roomClient.bTranslateChat);

			// The edit button is enabled only when both the static Settings.AllowEditWhiteboard
			// and the stored preference are true.
			m_isShowEditButtonEnabled = (Settings.AllowEditWhiteboard && settings.IsShowEditButtonStateSet);
			m_settings?.setShowEditButtonState(m_isShowEditButtonEnabled);
			// End Preferences

			InfoMsgDuration = settings.InfoMessageDuration;

            // The voice command manager is created only after all the views and buttons above
            // exist.
            m_vcMgr = new VoiceCommandMgr(this);

            // Attempt to handle the case where the QR Code processing hangs the HMT display by adding a close button
            if (App.IsRunningOnHMT(App.s_userRecord) || App.IsRunningOnDigiLens(App.s_userRecord)) {
                var buttonRow = new StackLayout();
                var btnHiddenCloseMenu = new Button();
                btnHiddenCloseMenu.WidthRequest = 1;
                btnHiddenCloseMenu.HeightRequest = 1;
                btnHiddenCloseMenu.BackgroundColor = Color.Transparent;
                btnHiddenCloseMenu.StyleId = "hf_no_number|" + MiroBex.Resx.AppResources.Voice_CloseMenu;
                // The close-menu button only hides m_popupMenu.
                btnHiddenCloseMenu.Clicked += (object s, EventArgs e) => { m_popupMenu.IsVisible = false; };

                m_btnHiddenInviteToRoom = new Button();
                m_btnHiddenInviteToRoom.WidthRequest = 1;
                m_btnHiddenInviteToRoom.HeightRequest = 1;
                m_btnHiddenInviteToRoom.BackgroundColor = Color.Transparent;
                m_btnHiddenInviteToRoom.StyleId = "hf_no_number|" + MiroBex.Resx.AppResources.Label_InviteToRoom;
                // The invite button's enabled state is checked once here against
                // BROADCAST_INVITE_EMAIL, so a permission change later does not update it.
                m_btnHiddenInviteToRoom.IsEnabled = haveRoomPermission(RoomPermissions.BROADCAST_INVITE_EMAIL);
                m_btnHiddenInviteToRoom.Clicked += (object s, EventArgs e) => { OnInviteToRoom(); };

                buttonRow.Children.Add(btnHiddenCloseMenu);
                buttonRow.Children.Add(m_btnHiddenInviteToRoom);
                mainLayout.Children.Add(
                    view: buttonRow,
                    xConstraint: Constraint.Constant(0),
                    yConstraint: Constraint.Constant(0)
                );
            }
			// The status bar adjustment runs once here, after the content is set, and again from
			// the LayoutChanged handler whenever a view is full screen.
			AdjustForStatusBar();

        }
    }
}
