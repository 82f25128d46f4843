/*
 * Builds a modal overlay menu: a translucent full-size layout holding a frame, a scroll view and a
 * vertical stack of tappable labels plus a hand-up switch. Callers set the permission flags and
 * counts, then call Show, which copies them into label visibility and text, makes the panel
 * visible and returns a task for the chosen MenuItem. Taps on labels or the switch go through
 * OnMenuItemTapped, which hides the panel and completes that task on the main thread. Background
 * taps and CloseMenu complete it with None instead. Each Show call replaces the
 * TaskCompletionSource, so a selection completes the task from the latest Show.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Base;
namespace MiroBex
{
    public class MenuPanel : ContentView
    {
        /// <summary>
        /// The value the Show task completes with. None means the menu closed without a choice: a
        /// background tap, CloseMenu, or a tap whose sender matches no known label.
        /// </summary>
        public enum MenuItem
        {
            None,
            HandUp,
            QuickKey,
            ChatView,
            ContentList,
            PeopleList,
            HandsUpList,
            StartRecording,
            ForceStopRecording,
            TranslateChat,
            Settings,
            About,
            UploadLogs,
            CloseApp,
            LogOut,
            OnlineHelp,
            InviteToRoom,
            ScanQrCode,
            StartScreenShare,
            StopScreenShare
        }

        /// <summary>
        /// Show reads these flags to set item visibility. The show methods for people, hands-up
        /// list, recording and hand-up write both the label visibility and the matching flag, so
        /// the choice survives the next Show, which reapplies the flags.
        /// </summary>
        public bool canRaiseHand;
        public bool canSeeRaisedHands;
        public bool canTranslateChat;
        public bool canSeePeople;
        public bool canStartRecording;
        public bool canForceStopRecording;

        /// <summary>
        /// Show copies these into the switch state and the label text only when it runs. Changing
        /// them while the menu is open does not update what is displayed.
        /// </summary>
        public bool HandIsUp;
        public bool TranslateChatIsOn;
        public int PeopleCount;
        public int HandsUpCount;

        ScrollView m_scrollView;
        StackLayout m_menuList;
        Label m_quickKey;
        Label m_chatView;
        Label m_settings;
        Label m_contentList;
        Label m_peopleList;
        Label m_handsUpList;
        Label m_startRecording;
        Label m_forceStopRecording;
        Label m_about;
        Label m_uploadLogs;
        Label m_closeApp;
        Label m_handUpToggleLabel;
        Xamarin.Forms.Switch m_handUpToggle;
        StackLayout m_handsUpContainer;
        Label m_logout;
        BoxView m_logoutHorizontalRule;
        Label m_onlineHelp;
        Label m_inviteToRoom;
        Label m_scanQrCode;
        Label m_startScreenShare;
        Label m_stopScreenShare;
        BoxView m_hr1;
        /// <summary>
        /// True while Show sets the switch programmatically, so the Toggled handler does not report
        /// that change as a user selection.
        /// </summary>
        bool m_isIgnoreChangeEvent;

        /// <summary>
        /// Created anew by each Show and completed by a tap, a background tap or CloseMenu. It is
        /// null until Show first runs.
        /// </summary>
        TaskCompletionSource<MenuItem> m_seletedMenuItem;

        public MenuPanel()
        {
            // The panel stays hidden until Show makes it visible.
            this.IsVisible = false;

            // The first two platform values use the Large named size and the third uses Medium.
            // Every menu label below uses this size.
            double menuPanelItemFontSize = DeviceUtils.OnPlatform<double>
                                           (Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                                            Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                                            Device.GetNamedSize(NamedSize.Medium, typeof(Label)));

            // A single recognizer is shared by all labels. The handler tells them apart by
            // comparing the sender, which is the tapped label, against each field.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += new EventHandler((s, e) => { OnMenuItemTapped(s, e); });

            m_handUpToggle = new Xamarin.Forms.Switch
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.End,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
            };

            m_handUpToggle.IsToggled = false;
            // Toggled fires for user flips and also for IsToggled assignments made in Show. The
            // flag drops the latter. The switch's new state is not passed on: the caller receives
            // only HandUp and reads HandIsUp itself.
            m_handUpToggle.Toggled += new EventHandler<ToggledEventArgs>((s, e) =>
                                             {
                                                 if (!m_isIgnoreChangeEvent)
                                                 {
                                                     OnMenuItemTapped(s, e);
                                                 }
                                             });

            m_handUpToggleLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = Resx.AppResources.Label_HandUp
            };
            // Tapping the label also yields HandUp, but it does not flip the switch.
            m_handUpToggleLabel.GestureRecognizers.Add(tapGestureRecognizer);
            // Visibility is set on this container rather than on the label, so the label and the
            // switch hide together.
            m_handsUpContainer = new StackLayout()
            {
                Padding = new Thickness(10, 4),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    m_handUpToggleLabel,
                    m_handUpToggle,
                }
            };

            m_quickKey = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_QuickKey
            };
            m_quickKey.GestureRecognizers.Add(tapGestureRecognizer);
            m_chatView = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_Chat
            };
            m_chatView.GestureRecognizers.Add(tapGestureRecognizer);
            m_settings = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Title_Settings
            };
            m_settings.GestureRecognizers.Add(tapGestureRecognizer);
            m_contentList = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_Content
            };
            m_contentList.GestureRecognizers.Add(tapGestureRecognizer);
            m_peopleList = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_RoomPeopleCount
            };
            m_peopleList.GestureRecognizers.Add(tapGestureRecognizer);
            m_handsUpList = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Title_HandsUp
            };
            m_handsUpList.GestureRecognizers.Add(tapGestureRecognizer);
            m_startRecording = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_StartRecording
            };
            m_startRecording.GestureRecognizers.Add(tapGestureRecognizer);
            m_forceStopRecording = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_StopRecording
            };
            m_forceStopRecording.GestureRecognizers.Add(tapGestureRecognizer);
            m_scanQrCode = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_ScanQrCode
            };
            m_scanQrCode.GestureRecognizers.Add(tapGestureRecognizer);
            m_startScreenShare = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_ShareScreen
            };
            m_startScreenShare.GestureRecognizers.Add(tapGestureRecognizer);
            // Starts hidden; setScreenShareOptions decides which of the start and stop items
            // appears.
            m_stopScreenShare = new Label()
            {
                Padding = new Thickness(10, 4),
                IsVisible = false,
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_StopSharingScreen
            };
            m_stopScreenShare.GestureRecognizers.Add(tapGestureRecognizer);
            m_about = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_About
            };
            m_about.GestureRecognizers.Add(tapGestureRecognizer);
            m_uploadLogs = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_UploadLogs
            };
            m_uploadLogs.GestureRecognizers.Add(tapGestureRecognizer);

            // Kept in a field so that showLogOutMenuItem can hide the rule together with the
            // sign-out item.
            m_logoutHorizontalRule = UiUtils.CreateHorizontalRule();
            m_logout = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
               FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_Sign_Out
            };
            m_logout.GestureRecognizers.Add(tapGestureRecognizer);
            m_onlineHelp = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_OnlineHelp
            };
            m_onlineHelp.GestureRecognizers.Add(tapGestureRecognizer);
            m_inviteToRoom = new Label()
            {
                Padding = new Thickness(10, 4),
                TextColor = Color.Black,
                FontSize = menuPanelItemFontSize,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Resx.AppResources.Label_InviteToRoom
            };
            m_inviteToRoom.GestureRecognizers.Add(tapGestureRecognizer);


            // The order of Children is the on-screen order. m_hr1 is captured inline so that Show
            // can hide this rule when all three items above it are hidden.
            m_menuList = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Spacing = 10,
                Padding = 0,

                Children =
                {
                    m_handsUpContainer,
                    m_quickKey,
                    m_inviteToRoom,
                    (m_hr1 = UiUtils.CreateHorizontalRule()),
                    m_chatView,
                    m_contentList,
                    m_peopleList,
                    m_handsUpList,
                    m_startRecording,
                    m_forceStopRecording,
                    m_scanQrCode,
                    m_startScreenShare,
                    m_stopScreenShare,
                    UiUtils.CreateHorizontalRule(),
                    m_settings,
                    m_about,
                    m_onlineHelp,
                    m_uploadLogs,
                    m_logoutHorizontalRule,
                    m_logout,
                }
            };

            m_scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Content = m_menuList
            };
            Frame frame = new Frame
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = 10,
                Padding = new Thickness(0, 10),
                HasShadow = false,
                Content = m_scrollView
            };

            // The half-opaque black background (alpha 127 of 255) covers the whole panel and dims
            // the page behind the menu. The frame is placed at the origin, with constraints equal
            // to the parent's full width and height.
            RelativeLayout layout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 127),

                Children =
                {
                    { frame,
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
                    },
                }
            };

            this.Content = layout;

            // This recognizer sits on the root layout, so a tap on the dimmed area outside the
            // menu closes it with None.
            var bg_gestureRecognizers = new TapGestureRecognizer();
            bg_gestureRecognizers.Tapped += new EventHandler((s, e) => { OnBackgroundTapped(); });

            this.Content.GestureRecognizers.Add(bg_gestureRecognizers);
        }
        void OnSizeChanged()
        {
            InvalidateMeasure();
        }

        /// <summary>
        /// These show methods only toggle visibility and have no matching flag. Show does not reset
        /// them, so each setting lasts until it is changed again.
        /// </summary>
        public void showQuickKeyMenuItem(bool show)
        {
            m_quickKey.IsVisible = show;
        }
        public void showContentMenuItem(bool show)
        {
            m_contentList.IsVisible = show;
        }
        public void showChatMenuItem(bool show)
        {
            m_chatView.IsVisible = show;
        }
        /// <summary>
        /// The flag must be set as well, because Show reapplies canSeePeople and would otherwise
        /// undo a direct visibility change.
        /// </summary>
        public void showPeopleMenuItem(bool show)
        {
            m_peopleList.IsVisible = show;
            canSeePeople = show;
        }
        public void showHandsUpListMenuItem(bool show)
        {
            m_handsUpList.IsVisible = show;
            canSeeRaisedHands = show;
        }

        public void showStartRecording(bool show)
        {
            m_startRecording.IsVisible = show;
            canStartRecording = show;
        }

        public void showForceStopRecording(bool show)
        {
            m_forceStopRecording.IsVisible = show;
            canForceStopRecording = show;
        }

        /// <summary>
        /// Show recomputes the container as canRaiseHand || canSeeRaisedHands. After
        /// showHandupMenuItem(false), the container therefore reappears on the next Show if
        /// canSeeRaisedHands is still true.
        /// </summary>
        public void showHandupMenuItem(bool show)
        {
            m_handsUpContainer.IsVisible = show;
            canRaiseHand = show;
        }

        /// <summary>
        /// Hides or shows the rule with the item, so no divider is left above empty space.
        /// </summary>
        public void showLogOutMenuItem(bool show)
        {
            m_logoutHorizontalRule.IsVisible = show;
            m_logout.IsVisible = show;
        }

        public void showOnlineHelpMenuItem(bool show)
        {
            m_onlineHelp.IsVisible = show;
        }

        public void showInviteToRoomMenuItem(bool show)
        {
            m_inviteToRoom.IsVisible = show;
        }

 public void showScanQrCode(bool show)
        {
            m_scanQrCode.IsVisible = show;
        }

        /// <summary>
        /// Three cases: enabled and sharing shows only the stop item; enabled and not sharing shows
        /// only the start item; disabled hides both whatever isSharing is.
        /// </summary>
        public void setScreenShareOptions(bool isEnabled, bool isSharing)
        {
            if (isEnabled)
            {
                m_startScreenShare.IsVisible = !isSharing;
                m_stopScreenShare.IsVisible = isSharing;
            }
            else
            {
                m_startScreenShare.IsVisible = false;
                m_stopScreenShare.IsVisible = false;
            }
        }

        /// <summary>
        /// The panel is hidden at once so the overlay disappears right away. The sender is then
        /// mapped to a MenuItem and the task is completed on the main thread. For example, a tap on
        /// m_chatView yields ChatView.
        /// </summary>
        void OnMenuItemTapped(object sender, EventArgs e)
        {
            IsVisible = false;

            Device.BeginInvokeOnMainThread(() =>
            {

                MenuItem menuItem = MenuItem.None;

                   // The switch and its label both map to HandUp. Any sender that matches no field
                   // falls through and keeps None.
                   if (sender == m_handUpToggle || sender == m_handUpToggleLabel)
                    menuItem = MenuItem.HandUp;
                else if (sender == m_quickKey)
                    menuItem = MenuItem.QuickKey;
                else if (sender == m_chatView)
                    menuItem = MenuItem.ChatView;
                else if (sender == m_settings)
                    menuItem = MenuItem.Settings;
                else if (sender == m_contentList)
                    menuItem = MenuItem.ContentList;
                else if (sender == m_peopleList)
                    menuItem = MenuItem.PeopleList;
                else if (sender == m_handsUpList)
                    menuItem = MenuItem.HandsUpList;
                    else if (sender == m_startRecording)
                    menuItem = MenuItem.StartRecording;
                else if (sender == m_forceStopRecording)
                    menuItem = MenuItem.ForceStopRecording;
                else if (sender == m_about)
                    menuItem = MenuItem.About;
                else if (sender == m_uploadLogs)
                    menuItem = MenuItem.UploadLogs;
                else if (sender == m_closeApp)
                    menuItem = MenuItem.CloseApp;
                else if (sender == m_logout)
                    menuItem = MenuItem.LogOut;
                else if (sender == m_onlineHelp)
                    menuItem = MenuItem.OnlineHelp;
                else if (sender == m_inviteToRoom)
                    menuItem = MenuItem.InviteToRoom;
                else if (sender == m_scanQrCode)
                    menuItem = MenuItem.ScanQrCode;
                else if (sender == m_startScreenShare)
                    menuItem = MenuItem.StartScreenShare;
                else if (sender == m_stopScreenShare)
                    menuItem = MenuItem.StopScreenShare;

                IsVisible = false;
                // This resumes whoever awaits the Show task. It needs Show to have run first,
                // because m_seletedMenuItem is null until then.
                m_seletedMenuItem.SetResult(menuItem);

            });

        }
        /// <summary>
        /// Runs for taps on the dimmed area. The menu closes and None is reported, so the caller
        /// knows nothing was chosen.
        /// </summary>
        void OnBackgroundTapped()
        {
            IsVisible = false;
            m_seletedMenuItem.SetResult(MenuItem.None);
        }
        /// <summary>
        /// For code-driven dismissal. The null-conditional skips the call when Show has never run.
        /// TrySetResult does nothing if the task is already complete, so repeated calls, or a call
        /// after a selection, are harmless.
        /// </summary>
        public void CloseMenu()
        {
            IsVisible = false;
            m_seletedMenuItem?.TrySetResult(MenuItem.None);
        }
        /// <summary>
        /// Rebuilds the menu state from the public fields and then reveals the panel. The returned
        /// task completes when a selection is made or the menu is dismissed.
        /// </summary>
        public Task<MenuItem> Show()
        {
            // Set before the IsToggled assignment below, because that assignment raises Toggled
            // and would otherwise report HandUp at once.
            m_isIgnoreChangeEvent = true;

            // A fresh source is created for each Show, so the returned task and the one a later
            // tap completes belong to the same opening.
            m_seletedMenuItem = new TaskCompletionSource<MenuItem>();

            // For example, a user who may not raise a hand but may see raised hands still gets the
            // container and its switch.
            m_handsUpContainer.IsVisible = canRaiseHand || canSeeRaisedHands;

            m_handUpToggle.IsToggled = HandIsUp;

            // The resource text is used as a format string with the count as its argument. Both
            // labels are refreshed here on every Show.
            m_peopleList.Text = string.Format(Resx.AppResources.Label_RoomPeopleCount, PeopleCount);
            m_peopleList.IsVisible = canSeePeople;
            m_handsUpList.Text = string.Format(Resx.AppResources.Title_HandsUp, HandsUpCount);
            m_handsUpList.IsVisible = canSeeRaisedHands;

            m_startRecording.IsVisible = canStartRecording;

            m_forceStopRecording.IsVisible = canForceStopRecording;

            // The first rule separates the hand-up, quick-key and invite items from the rest. When
            // all three are hidden it is hidden too. Show only ever hides it; nothing here makes
            // it visible again.
            if (!m_handsUpContainer.IsVisible && m_quickKey.IsVisible == false && m_inviteToRoom.IsVisible == false)
            {
                m_hr1.IsVisible = false;
            }
            this.IsVisible = true;

            // Cleared only after the switch has its new value, so later user flips are reported as
            // HandUp.
            m_isIgnoreChangeEvent = false;

            // Callers await this task to get the chosen item or None.
            return m_seletedMenuItem.Task;
        }
    }

}
