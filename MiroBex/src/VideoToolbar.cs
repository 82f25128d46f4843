/*
 * Builds a camera toolbar: a framed horizontal row of image buttons whose visibility follows
 * camera capabilities read from App.Current.Properties. Button presses are broadcast as
 * MessagingCenter string messages instead of calling camera code directly. Zoom is an integer kept
 * between 1 and a maximum set through SetMaxZoom, and SetCurrentZoom derives the zoom buttons'
 * enabled state and images from it. The close button slides the toolbar left by its frame width
 * and reveals the open button. A one-shot 10-second idle timer, armed only while the toolbar is
 * visible and expanded, triggers that same collapse, and each button press restarts it. Arrow keys
 * move focus through a fixed tab-order list, skipping hidden or disabled buttons.
 */
using Base;
using MyRoomUtil;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Xamarin.Forms;

namespace MiroBex
{
    /// <summary>
    /// Also handles keyboard input through IKeysGesturesHandler, using the focus state kept in the
    /// fields below.
    /// </summary>
    public class VideoToolbar : ContentView, IKeysGesturesHandler
    {
        #region Private fields

        private Button m_buttonClose;
        private Button m_buttonOpen;
        private Button m_buttonSwap;
        private Button m_buttonRotate;
        private Button m_buttonSnap;
        private Button m_buttonFlash;
        private Button m_buttonFace;
        private Button m_buttonZoomIn;
        private Button m_buttonZoomOut;
        private Layout<View> m_zoomButtonsLayout;
        private Frame m_frame;
        /// <summary>
        /// Lower zoom bound, used both for clamping and as the threshold above which the zoom
        /// buttons are shown.
        /// </summary>
        private const int m_minZoom = 1;

        /// <summary>
        /// Null whenever the toolbar is hidden or collapsed; HandleVisibilityChange creates and
        /// disposes it, and RestartTimer does nothing while it is null.
        /// </summary>
        private Timer m_idleTimer;

        /// <summary>
        /// Never below m_minZoom once SetMaxZoom has run; defaults to 1, so both zoom buttons start
        /// unusable.
        /// </summary>
        private int m_maxZoom = 1;
        private int m_currentZoom = 1;

        /// <summary>
        /// True while keyboard navigation owns the toolbar; opening or closing only moves focus
        /// when this is set.
        /// </summary>
        private bool m_toolbarHasFocus;
        /// <summary>
        /// Mirrors the on-screen order, with the two zoom buttons taken out of their nested layout;
        /// focus indices refer to this list.
        /// </summary>
        private System.Collections.Generic.List<Button> m_tabOrder = new System.Collections.Generic.List<Button>();
        /// <summary>
        /// -1 means no button is tracked yet; OnKeyPressedEvent treats that as the cue to call
        /// SetFocus.
        /// </summary>
        private int m_tabIndexInFocus = -1;

        #endregion

        public VideoToolbar()
        {
            // Because IsVisible is false here, HandleVisibilityChange short-circuits before it
            // reads m_buttonOpen, which has not been created yet.
            IsVisible = false;

            double buttonSize = DeviceUtils.OnPlatform<double>(64, 48, 48);
            // 64 for iOS, 48 for Android, 48 for WinPhone
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
            {
                // Phones on iOS use the smaller size, so only iOS tablets get 64.
                buttonSize = 48;
            }
            var buttonPadding = 4.0;
            // With the 48 size: 48 + 4 = 52 for both width and height, so the close and open
            // buttons become 52 * 0.55 = 28.6 wide; with 64 they are 68 and 37.4.
            var width = buttonSize + buttonPadding;
            var height = buttonSize + buttonPadding;
            var closeWidth = height * 0.55;


            // set up the Close (Tab Left) button
            m_buttonClose = new Button { ImageSource = "tabDotsLeft.png" };
            m_buttonClose.WidthRequest = closeWidth;
            m_buttonClose.HeightRequest = height;
            m_buttonClose.BackgroundColor = Color.Transparent;
            // StyleId carries a voice-command resource string; the snapshot, face and zoom buttons
            // get none.
            m_buttonClose.StyleId = MiroBex.Resx.VoiceCommands.VC_CloseMoreCamera;
            m_buttonClose.Clicked += OnCloseClicked;

            // set up the Swap camera button
            m_buttonSwap = new Button { ImageSource = "swapRoundGray.png" };
            m_buttonSwap.WidthRequest = width;
            m_buttonSwap.HeightRequest = height;
            m_buttonSwap.BackgroundColor = Color.Transparent;
            m_buttonSwap.StyleId = MiroBex.Resx.VoiceCommands.VC_SwapCamera;
            m_buttonSwap.Clicked += OnSwapClicked;

            // set up the Rotate camera button
            m_buttonRotate = new Button { ImageSource = "rotate.png" };
            m_buttonRotate.WidthRequest = width;
            m_buttonRotate.HeightRequest = height;
            m_buttonRotate.BackgroundColor = Color.Transparent;
            m_buttonRotate.StyleId = MiroBex.Resx.AppResources.Voice_RotateCamera;
            m_buttonRotate.Clicked += OnRotateClicked;

            // set up the Snapshot button
            m_buttonSnap = new Button { ImageSource = "snapRoundGray.png" };
            m_buttonSnap.WidthRequest = width;
            m_buttonSnap.HeightRequest = height;
            m_buttonSnap.BackgroundColor = Color.Transparent;
            m_buttonSnap.Clicked += OnSnapClicked;

            // set up the Flash camera button
            m_buttonFlash = new Button { ImageSource = "flashRoundGray.png" };
            m_buttonFlash.WidthRequest = width;
            m_buttonFlash.HeightRequest = height;
            m_buttonFlash.BackgroundColor = Color.Transparent;
            m_buttonFlash.StyleId = MiroBex.Resx.VoiceCommands.VC_ToggleFlash;
            m_buttonFlash.Clicked += OnFlashClicked;

            // set up the Face Detect button
            m_buttonFace = new Button { ImageSource = "face.png" };
            m_buttonFace.WidthRequest = width;
            m_buttonFace.HeightRequest = height;
            m_buttonFace.BackgroundColor = Color.Transparent;
            m_buttonFace.Clicked += OnFaceDetectClicked;


            // set up the Zoom In button
            m_buttonZoomIn = new Button { ImageSource = "zoomInRoundGray.png" };
            m_buttonZoomIn.WidthRequest = width;
            m_buttonZoomIn.HeightRequest = height;
            m_buttonZoomIn.BackgroundColor = Color.Transparent;
            m_buttonZoomIn.Clicked += OnZoomInClicked;

            // set up the Zoom Out button
            m_buttonZoomOut = new Button { ImageSource = "zoomOutRoundGray.png" };
            m_buttonZoomOut.WidthRequest = width;
            m_buttonZoomOut.HeightRequest = height;
            m_buttonZoomOut.BackgroundColor = Color.Transparent;
            m_buttonZoomOut.Clicked += OnZoomOutClicked;

            // set up the Open (Tab Right) button
            m_buttonOpen = new Button { ImageSource = "tabDotsRight.png" };
            m_buttonOpen.WidthRequest = closeWidth;
            m_buttonOpen.HeightRequest = height;
            m_buttonOpen.BackgroundColor = Color.Transparent;
            m_buttonOpen.StyleId = MiroBex.Resx.VoiceCommands.VC_OpenMoreCamera;
            m_buttonOpen.Clicked += OnOpenClicked;
            // Watching the open button's visibility lets collapse and expand arm or disarm the
            // idle timer.
            m_buttonOpen.PropertyChanged += OnOpenPropertyChanged;
            // Hidden at start, which means the toolbar starts expanded.
            m_buttonOpen.IsVisible = false;


            // layout items for zoomout and zoomin
            var zoomLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent,
                Spacing = 0,
                Children = { m_buttonZoomOut, m_buttonZoomIn }
            };
            // Kept as its own field so SetMaxZoom can hide both zoom buttons at once.
            m_zoomButtonsLayout = zoomLayout;


            // set up a frame within which to hold the controls
            var frame = new Frame
            {
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Silver,
                Padding = 2,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.Transparent,
                    Spacing = 10,
                    Children = {
                        m_buttonClose,
                        m_buttonSwap,
                        m_buttonRotate,
                        m_buttonFlash,
                        m_buttonSnap,
                        m_zoomButtonsLayout,
                        m_buttonFace,
                        m_buttonOpen
                    }
                }
            };
            // OnCloseClicked reads this frame's Width to work out how far to slide.
            m_frame = frame;
            Content = m_frame;


            // build the tab order
            m_tabOrder.Clear();
            // If a button is added to the frame, it must also be added here, or the arrow keys can
            // never reach it.
            m_tabOrder.Add(m_buttonClose);
            m_tabOrder.Add(m_buttonSwap);
            m_tabOrder.Add(m_buttonRotate);
            m_tabOrder.Add(m_buttonFlash);
            m_tabOrder.Add(m_buttonSnap);
            m_tabOrder.Add(m_buttonZoomOut);
            m_tabOrder.Add(m_buttonZoomIn);
            m_tabOrder.Add(m_buttonFace);
            m_tabOrder.Add(m_buttonOpen);

        }


        #region public functions

        /// <summary>
        /// Example: max 0 (what Configure passes when the property is absent) becomes 1 and hides
        /// the zoom layout; max 4 shows it. m_currentZoom is not re-clamped here, so follow with
        /// SetCurrentZoom.
        /// </summary>
        public void SetMaxZoom(int max)
        {
            Logger.Log(LogSeverity.Verbose, LogCategory.Diagnostic, "VideoToolbar.SetMaxZoom = {0}", max);

            m_maxZoom = (max < m_minZoom) ? m_minZoom : max;
            m_zoomButtonsLayout.IsVisible = (m_maxZoom > m_minZoom);
        }


        /// <summary>
        /// Clamps value into [1, m_maxZoom] and returns true only when the stored zoom actually
        /// changed. The enabled states and images are refreshed even when it returns false. Example
        /// with max 3: 5 clamps to 3, zoom in is disabled and zoom out is enabled.
        /// </summary>
        public bool SetCurrentZoom(int value)
        {
            bool changed = false;

            if (value < m_minZoom)
            {
                value = m_minZoom;
            }
            else if (value > m_maxZoom)
            {
                value = m_maxZoom;
            }

            if (m_currentZoom != value)
            {
                changed = true;
                m_currentZoom = value;

                Logger.Log(LogSeverity.Verbose, LogCategory.Diagnostic, "VideoToolbar.SetCurrentZoom = {0}", m_currentZoom);
            }

            // Both buttons end up disabled when m_maxZoom is 1.
            m_buttonZoomOut.IsEnabled = (m_currentZoom > m_minZoom);
            m_buttonZoomIn.IsEnabled = (m_currentZoom < m_maxZoom);
            UpdatedZoomButtons();

            return changed;
        }

        public int CurrentZoom
        {
            get
            {
                return m_currentZoom;
            }

        }

        public int MaxZoom
        {
            get
            {
                return m_maxZoom;
            }

        }


        #endregion public functions

        /// <summary>
        /// Only swaps the face button image through setFaceDetectStatus; no message is sent.
        /// </summary>
        public void configureFaceDetection(bool on)
        {
            setFaceDetectStatus(on);
        }

        /// <summary>
        /// Restarts the idle timer and resets visibility for a newly selected camera. Zoom is then
        /// reset to 1 for the rear camera, or disabled for the front one. The property casts
        /// require the stored values to be int and bool; any other type throws
        /// InvalidCastException.
        /// </summary>
        public void Configure(bool isRearFacingCamera, bool allowFaceBlurring)
        {
            RestartTimer();

            int maxZoom = 0;
            bool hasTorch = false, hasFrontCamera = false, hasBackCamera = false;

            // assume all buttons are enabled
            m_buttonRotate.IsVisible = false;
            m_buttonZoomIn.IsVisible = true;
            m_buttonZoomOut.IsVisible = true;
            m_buttonSnap.IsVisible = true;
            m_buttonSwap.IsVisible = true;
            
            // A missing key leaves maxZoom at 0, which SetMaxZoom raises to 1.
            if (App.Current.Properties.ContainsKey("BackCameraMaxZoomFactor"))
            {
                maxZoom = (int)App.Current.Properties["BackCameraMaxZoomFactor"];
            }
            if (App.Current.Properties.ContainsKey("HasTorch"))
            {
                hasTorch = (bool)App.Current.Properties["HasTorch"];
            }
            if (App.Current.Properties.ContainsKey("HasFrontCamera"))
            {
                hasFrontCamera = (bool)App.Current.Properties["HasFrontCamera"];
            }
            if (App.Current.Properties.ContainsKey("HasBackCamera"))
            {
                hasBackCamera = (bool)App.Current.Properties["HasBackCamera"];
            }

            m_buttonFace.IsVisible = allowFaceBlurring;
            // The flash needs both a torch and the rear camera; swapping needs both cameras to be
            // present.
            m_buttonFlash.IsVisible = (hasTorch && isRearFacingCamera);
            m_buttonSwap.IsVisible = (hasFrontCamera && hasBackCamera);

            // For the front camera, m_maxZoom, m_currentZoom and the zoom layout's visibility are
            // left as they were; only the buttons are disabled and greyed.
            if (isRearFacingCamera == false)
            {
                m_buttonZoomOut.IsEnabled = false;
                m_buttonZoomIn.IsEnabled = false;
                UpdatedZoomButtons();
            }
            else
            {
                SetMaxZoom(maxZoom);
                // Always resets to 1 for the rear camera. This can return false if zoom was
                // already 1, but the buttons are refreshed anyway.
                SetCurrentZoom(1);
            }

            Logger.DLog("VideoToolbar.Configure: maxZoom = {0}, hasTorch = {1}, hasFrontCamera = {2}, hasBackCamera = {3}, isRearFacingCamera = {4}",
                maxZoom, hasTorch, hasFrontCamera, hasBackCamera, isRearFacingCamera);
        }


        /// <summary>
        /// Configure for a USB attached camera. This is following a setting of the Share Camera button,
        /// and this configuration applies the correct settings for the toolbar
        /// </summary>
        public void ConfigureUSBCamera()
        {
            // Leaves the idle timer and zoom state untouched, and hides the zoom buttons one by
            // one rather than through their layout.
            m_buttonFlash.IsVisible = false;
            m_buttonFace.IsVisible = false;
            m_buttonSwap.IsVisible = false;
            m_buttonZoomIn.IsVisible = false;
            m_buttonZoomOut.IsVisible = false;
            m_buttonSnap.IsVisible = true;
            m_buttonRotate.IsVisible = true;
        }

        #region private functions

        /// <summary>
        /// Slides the toolbar back to x = 0 over 250 ms and hides the open button only after the
        /// animation ends. Hiding it re-arms the idle timer through OnOpenPropertyChanged. The
        /// guard makes repeated clicks do nothing.
        /// </summary>
        async void OnOpenClicked(object sender, EventArgs e)
        {
            if (m_buttonOpen.IsVisible)
            {
                await this.TranslateTo(0, 0, 250);
                m_buttonOpen.IsVisible = false;

                if (m_toolbarHasFocus)
                {
                    SetFocusOnFirstValidButton();
                }
            }

        }

        /// <summary>
        /// Slides the toolbar left by the frame's width, then shows the open button; showing it
        /// disposes the idle timer. This also runs from the timer callback with null arguments,
        /// which it never reads.
        /// </summary>
        async void OnCloseClicked(object sender, EventArgs e)
        {
            if (m_buttonOpen.IsVisible == false)
            {
                await this.TranslateTo(-m_frame.Width, 0, 250);
                m_buttonOpen.IsVisible = true;

                if (m_toolbarHasFocus)
                {
                    m_buttonOpen.Focus();
                    // Keeps the tab index in step so the next key press starts from the open
                    // button.
                    m_tabIndexInFocus = m_tabOrder.IndexOf(m_buttonOpen);
                }
            }
        }

        // Event handler for when Rotate Camera button is clicked.
        // The event-handler uses Xamarin's messaging center to send a command that the user
        // wants to rotate the camera.
        void OnRotateClicked(object sender, EventArgs e)
        {
            Logger.DLog("rotate camera clicked");
            // The sender type is VideoToolbar here, but View for the snap, flash, face and zoom
            // messages; MessagingCenter subscribers must use the matching sender type to receive
            // each one.
            MessagingCenter.Send<VideoToolbar>(this, "RotateCameraViewClicked");
            RestartTimer();
        }

        void OnSwapClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send<VideoToolbar>(this, "SwapCameraClicked");
            RestartTimer();
        }

        void OnSnapClicked(object sender, EventArgs e)
        {
            // Sent with View as the sender type, so subscribers must subscribe on View, not
            // VideoToolbar.
            MessagingCenter.Send<View>(this, "SnapVideoClicked");
            RestartTimer();
        }

        void OnFlashClicked(object sender, EventArgs e)
        {
            MessagingCenter.Send<View>(this, "CameraFlashClicked");
            RestartTimer();
        } 



        public void setFlashStatus(bool isOn)
        {
            return;
        }

        void OnFaceDetectClicked(object sender, EventArgs e)
        {
            // Only sends the request; the image is changed later when setFaceDetectStatus is
            // called.
            MessagingCenter.Send<View>(this, "Camera_Face_Detect");
            RestartTimer();
        }


        /// <summary>
        /// The face.png image is also what the constructor loads.
        /// </summary>
        public void setFaceDetectStatus(bool isOn)
        {
            if (isOn)
            {
                m_buttonFace.ImageSource = "faceblur.png";
            }
            else
            {
                m_buttonFace.ImageSource = "face.png";
            }
        }

        /// <summary>
        /// Example: zoom 2 becomes 1, changed is true, and 1 is broadcast; at zoom 1 the value
        /// clamps to 1, nothing is sent and only the timer restarts.
        /// </summary>
        void OnZoomOutClicked(object sender, EventArgs e)
        {
            if (SetCurrentZoom(m_currentZoom - 1))
            {
                MessagingCenter.Send<View, int>(this, "ZoomValueChanged", m_currentZoom);
            }

            RestartTimer();
        }

        /// <summary>
        /// At m_maxZoom, SetCurrentZoom clamps and returns false, so no ZoomValueChanged message is
        /// sent.
        /// </summary>
        void OnZoomInClicked(object sender, EventArgs e)
        {
            if (SetCurrentZoom(m_currentZoom + 1))
            {
                MessagingCenter.Send<View, int>(this, "ZoomValueChanged", m_currentZoom);
            }

            RestartTimer();
        }

        /// <summary>
        /// Must run after any change to the zoom buttons' IsEnabled, because their images are not
        /// bound to it.
        /// </summary>
        private void UpdatedZoomButtons()
        {
            Logger.DLog("VideoToolbar.UpdateZoomButtons(): zoom out enabled = {0}, zoom in enabled = {1}",
                m_buttonZoomOut.IsEnabled, m_buttonZoomIn.IsEnabled);

            if (m_buttonZoomOut.IsEnabled)
            {
                m_buttonZoomOut.ImageSource = "zoomOutRoundGray.png";
            }
            else
            {
                m_buttonZoomOut.ImageSource = "zoomOutRoundGrayDisabled.png";
            }

            if (m_buttonZoomIn.IsEnabled)
            {
                m_buttonZoomIn.ImageSource = "zoomInRoundGray.png";
            }
            else
            {
                m_buttonZoomIn.ImageSource = "zoomInRoundGrayDisabled.png";
            }
        }

        // listen to our own "Visible" property change so we can turn on/off the
        // timer that auto-closes the toolbar
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The base call must run first so bindings and other listeners see the change before
            // the timer logic.
            base.OnPropertyChanged(propertyName);

            // Only IsVisible matters here; every other property is passed on unchanged.
            if (propertyName == IsVisibleProperty.PropertyName)
            {
                HandleVisibilityChange();
            }
        }

        // listen to our close button's "Visible" property change so we can turn on/off the
        // timer that auto-closes the toolbar
        private void OnOpenPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is always m_buttonOpen, the only control this handler is attached to.
            if (e.PropertyName == IsVisibleProperty.PropertyName)
            {
                HandleVisibilityChange();
            }

        }

        /// <summary>
        /// The timer should run only while the toolbar is visible and expanded, meaning the open
        /// button is hidden. In every other case it is disposed, so a later RestartTimer does
        /// nothing.
        /// </summary>
        private void HandleVisibilityChange()
        {
            if (IsVisible && m_buttonOpen.IsVisible == false)
            {
                if (m_idleTimer == null)
                {
                    TimerCallback callback = new System.Threading.TimerCallback(HandleTimerCallback);
                    // Due in 10 s with a period of -1 ms, which means it fires once; RestartTimer
                    // pushes the due time forward again.
                    m_idleTimer = new Timer(callback, null, TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(-1));
                }
                else
                {
                    RestartTimer();
                }
            }
            else
            {
                if (m_idleTimer != null)
                {
                    m_idleTimer.Dispose();
                    m_idleTimer = null;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; the check here avoids queueing a collapse when the toolbar
        /// is already collapsed.
        /// </summary>
        private void HandleTimerCallback(object state)
        {
            if (m_buttonOpen.IsVisible == false)
            {
                // the timer fires on a non-UI thread, and the UI API cannot be accessed
                // from a non-UI thread
                Device.BeginInvokeOnMainThread(() =>
                {
                    // OnCloseClicked checks again on the UI thread, so a collapse that happened in
                    // between is not repeated.
                    OnCloseClicked(null, null);
                });
            }
        }

        /// <summary>
        /// Each button press calls this, so the toolbar collapses 10 s after the last press. When
        /// the timer is null, nothing is armed.
        /// </summary>
        private void RestartTimer()
        {
            if (m_idleTimer != null)
            {
                m_idleTimer.Change(TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(-1));
            }
        }

        #endregion private functions


        #region keyboard handling

        /// <summary>
        /// Set the focus on "this" to start keyboard handling after the toolbar is opened like when shared camera is turned on.
        /// Focus may be lost when you click on a different input field or click outside the ConferenceRoomPage.
        /// </summary>
        public void SetFocus()
        {
            m_toolbarHasFocus = true;

            // When collapsed, only the open button is reachable.
            if (m_buttonOpen.IsVisible)
            {
                m_buttonOpen.Focus();
                m_tabIndexInFocus = m_tabOrder.IndexOf(m_buttonOpen);
            }
            else
            {
                // The remembered index wins. If that button has since been hidden or disabled,
                // nothing gets focus and the index is kept.
                if ((m_tabIndexInFocus >= 0) && (m_tabIndexInFocus < m_tabOrder.Count))
                {
                    var button = m_tabOrder[m_tabIndexInFocus];
                    if (button.IsEnabled && button.IsVisible)
                    {
                        button.Focus();
                    }
                }
                else
                {
                    SetFocusOnFirstValidButton();
                }
            }
        }


        /// <summary>
        /// Returns true when the key moved focus inside the toolbar. Down or right moves forward
        /// and any other key moves backward, without wrapping. Example: focus on snap (index 4)
        /// with the zoom layout hidden; pressing right skips indices 5 and 6 and lands on face (7)
        /// if it is visible.
        /// </summary>
        public bool OnKeyPressedEvent(KeyCode keyCode)
        {
            // Revert to keyboard home position when keyboard is rebound, i.e. m_tabIndexInFocus = -1
            if (m_tabIndexInFocus < 0)
            {
                SetFocus();
                return true;
            }

            // While collapsed, the toolbar gives up keyboard ownership so the key can be handled
            // elsewhere.
            if (m_buttonOpen.IsVisible)
            {
                m_toolbarHasFocus = false;
                return false;
            }

            var isRightKey = (keyCode == KeyCode.ARROW_DOWN || keyCode == KeyCode.ARROW_RIGHT);
            var keyProcessed = false;
            var index = m_tabIndexInFocus;
            for (int i = 0; ((keyProcessed == false) && (i < m_tabOrder.Count)); i++)
            {
                // Stepping past either end breaks out of the loop, leaving keyProcessed false and
                // m_tabIndexInFocus unchanged.
                index = isRightKey ? ++index : --index;
                if (index >= m_tabOrder.Count || index < 0)
                {
                    break;
                }

                var button = m_tabOrder[index];
                if (button.IsEnabled && button.IsVisible)
                {
                    button.Focus();
                    m_tabIndexInFocus = index;
                    keyProcessed = true;
                }
            }


            Logger.DLog("VideoToolbar.OnKeyPressedEvent - isNewFocusSet? {0}, idx = {1} ", keyProcessed, index);

            // A press that finds no button to focus hands keyboard ownership back.
            m_toolbarHasFocus = keyProcessed;
            return keyProcessed;
        }

        /// <summary>
        /// Leaves m_tabIndexInFocus unchanged if no button is both visible and enabled.
        /// </summary>
        private void SetFocusOnFirstValidButton()
        {
            for (int i = 0; i < m_tabOrder.Count; ++i)
            {
                var button = m_tabOrder[i];
                if (button.IsEnabled && button.IsVisible)
                {
                    button.Focus();
                    m_tabIndexInFocus = i;
                    break;
                }
            }
        }

        #endregion keyboard handling

        public void EnableSnapshot(bool isEnabled)
        {
            Logger.DLog("VideoToolbar.EnableSnapshot? {0} ", isEnabled);
            // Only visibility changes; the idle timer is not restarted.
            m_buttonSnap.IsVisible = isEnabled;
        }

        /// <summary>
        /// Returns the rotate voice command only while the rotate button is shown, as it is after
        /// ConfigureUSBCamera; otherwise it returns an empty string.
        /// </summary>
        public string RotateCameraVoiceCmd()
        {
            string cmd = "";

            if ((m_buttonRotate != null) && (m_buttonRotate.IsVisible == true))
            {
                cmd = MiroBex.Resx.AppResources.Voice_RotateCamera;
            }

            return cmd;
        }
    }
}//namespace MiroBex
