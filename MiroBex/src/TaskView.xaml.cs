/*
 * Shows one step of a task list whose steps live in the room client's shared taskViewModel list.
 * The view can show a title row, a header with step number, title and navigation buttons, an image
 * and an HTML description, or collapse to a compact thumbnail. Incoming content subitems are
 * parsed into step number, title, description and optional audio frames, and are kept in the list
 * sorted by step number. SetCurrentIndex is the main entry for moving between steps: it stops
 * audio, keeps the hidden voice-command buttons in step with the list, and renders the step
 * through setStep. Audio plays from a 20 ms timer that marshals onto the main thread and feeds
 * each frame that is due into the room client as an OP_AUDIO message.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Vclient;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Net.NetworkInformation;
using Xamarin.Forms.Xaml;
using Base.Content;
using Whiteboard;
using System.Timers;
using MiroBex.Resx;

namespace MiroBex
{
    /// <summary>
    /// The step list itself is owned by m_roomClient.taskViewModel. This view reads that list,
    /// reorders it and removes items from it, so any other holder of the list sees these changes.
    /// </summary>
    class TaskView : ContentView
    { 
        Label stepNumberLabel;
        Label stepTitleLabel;
        Label taskListName;
        WebView descriptionLabel;
        Image image;
        /// <summary>
        /// 1-based step number of the shown step. Navigation turns it into a list index by
        /// subtracting 1, while setStep resets it from the item's StepNumber, so the two only agree
        /// when step numbers run 1..Count without gaps.
        /// </summary>
        int currentIndex = 1;
        Label thumbnail;
        Button nextButton;
        Button prevButton;
        Button audioButton;

        Button m_thumbButtonClose;
        Button m_buttonClose;

        RoomClient m_roomClient = null;
        RoomPage m_roomPage = null;
        StackLayout m_thumbView;
        StackLayout m_titleLayout;
        StackLayout centerLayout;
        StackLayout headerLayout;
        /// <summary>
        /// Holds one 1x1 transparent button per step, each with a voice-command string in StyleId.
        /// ReadjustVoiceCommands keeps the number of children equal to the number of steps.
        /// </summary>
        StackLayout m_invButtons = null; // invisible buttons

        /// <summary>
        /// Index of the next frame in m_audioFrames to hand to the speaker; startAudio resets it to
        /// 0.
        /// </summary>
        int m_audioFrameIdx = 0;
        bool m_playing_audio = false;
        /// <summary>
        /// Frames of the step being played. startAudio sets this to null on stop and points it at
        /// the step's own list on start.
        /// </summary>
        List<ObjectMsg> m_audioFrames = new List<ObjectMsg>();
        /// <summary>
        /// Its Elapsed event is raised off the UI thread, which is why OnTimer posts its work to
        /// the main thread.
        /// </summary>
        Timer aTimer;
        /// <summary>
        /// Sequence number written into each OP_AUDIO message; it goes up once per sent frame and
        /// is reset to 0 by startAudio.
        /// </summary>
        uint m_packetid = 0;
        /// <summary>
        /// Measures playback time since the start; playFrame compares frame timestamps in
        /// milliseconds against it.
        /// </summary>
        Stopwatch m_playTimer = new Stopwatch();

        /// <summary>
        /// Identifier handed to RoomPage when this view is closed; it starts as Guid.Empty.
        /// </summary>
        public Guid m_itemId { get; set; }

        public TaskView(RoomPage aRoomPage, RoomClient aRoomClient)
        {
            m_roomPage = aRoomPage;
            m_roomClient = aRoomClient;
            m_itemId = System.Guid.Empty;
                
            // The top padding is chosen per platform from the three values passed to
            // DeviceUtils.OnPlatform.
            Padding = new Thickness(10, DeviceUtils.OnPlatform(60, 50, 50), 10, 20);

            var taskListLabel = MiroBex.Resx.AppResources.Label_TaskList;
            // Turns two-character backslash-n sequences in the resource text into real line
            // breaks, so the thumbnail label can break lines.
            taskListLabel = taskListLabel.Replace("\\n", "\n");
            thumbnail = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = taskListLabel,
            };

            // Close buttons are 64 on the first platform and 48 elsewhere, and are forced to 48 on
            // iOS phones. Adding 4 gives a square button, for example 52 x 52 for size 48.
            double size = DeviceUtils.OnPlatform(64.0, 48.0, 48.0);
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
            {
                size = 48.0;
            }
            double w = size + 4.0;
            double h = w;


            m_buttonClose = new Button
            {
                ImageSource = "closeBlack.png",
                WidthRequest = w,
                HeightRequest = h,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End
            };
            // Both close buttons share this handler: this one shows in the full layout, the thumb
            // one in thumbnail mode.
            m_buttonClose.Clicked += OnCloseClicked;

            m_thumbButtonClose = new Button
            {
                ImageSource = "closeBlack.png",
                WidthRequest = w,
                HeightRequest = h,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End
            };
            m_thumbButtonClose.Clicked += OnCloseClicked;



            StackLayout hor2 = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            ((StackLayout)hor2).Children.Add(new Image
            {
                Source = "taskList.png"   
            });
            hor2.Children.Add(thumbnail);
            // Compact layout with its own close button; only SetThumbnailMode(true) makes it
            // visible.
            m_thumbView = new StackLayout { Orientation = StackOrientation.Vertical };
            m_thumbView.Children.Add(m_thumbButtonClose);
            m_thumbView.Children.Add(hor2);

            stepNumberLabel = new Label { 
                FontSize = DeviceUtils.OnPlatform(Device.GetNamedSize(NamedSize.Medium, typeof(Label)), 
                                                  Device.GetNamedSize(NamedSize.Small, typeof(Label)), 
                                                  Device.GetNamedSize(NamedSize.Small, typeof(Label))),
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            
            stepTitleLabel = new Label {
                FontSize = DeviceUtils.OnPlatform(Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                                  Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                                                  Device.GetNamedSize(NamedSize.Small, typeof(Label))),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
            };
            
            taskListName = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = DeviceUtils.OnPlatform(Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                                                  Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                                  Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black };
            m_titleLayout = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Fill };
            m_titleLayout.Children.Add(taskListName);
            m_titleLayout.Children.Add(m_buttonClose);
            
            descriptionLabel = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // Links clicked in the description open in the system browser. The navigation is
            // cancelled so the WebView stays on the step's HTML, even if launching fails; URLs
            // that do not start with "http" navigate normally.
            descriptionLabel.Navigating += (object s, WebNavigatingEventArgs e) => 
            {
                if (e.Url.StartsWith("http"))
                {
                    try
                    {
                        LaunchBrowser(e.Url);
                    }
                    catch (Exception)
                    {
                    }
                    e.Cancel = true;
                }
            };

            image = new Image();

            // Square navigation buttons: 48 on the first platform, 36 on the others.
            var buttonWidth = DeviceUtils.OnPlatform(48.0, 36.0, 36.0);
            var buttonHeight = buttonWidth;
            prevButton = new Button {
                ImageSource = "backWhite.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonHeight,
                BackgroundColor = Color.Transparent,
                StyleId = Resx.VoiceCommands.VC_PreviousTask
            };
            prevButton.Clicked += OnPreviousButtonClicked;

            audioButton = new Button
            {
                ImageSource = "speakerOff.png",
                WidthRequest = buttonWidth,
                HeightRequest = buttonHeight,
                BackgroundColor = Color.Transparent
            };
            audioButton.Clicked += OnAudioButtonClicked;

            nextButton = new Button {
                ImageSource = "forwardWhite.png", 
                WidthRequest = buttonWidth,
                HeightRequest = buttonHeight,
                BackgroundColor = Color.Transparent,
                StyleId = Resx.VoiceCommands.VC_NextTask
            };
            nextButton.Clicked += OnNextButtonClicked;

            // A 1x1 container inside the header, so the hidden voice-command buttons are in the
            // visual tree without taking visible space.
            m_invButtons = new StackLayout
            {
                WidthRequest = 1,
                HeightRequest = 1,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal,
                Padding = 0
            };

            // Semi-transparent black bar (alpha 0.4) holding the step number, title, hidden
            // buttons and prev/audio/next.
            headerLayout = new StackLayout {
                BackgroundColor = Color.FromRgba (0, 0, 0, 0.4),
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0), 

                Children = {
                    stepNumberLabel,
                    stepTitleLabel,
                    m_invButtons,
                    prevButton,
                    audioButton,
                    nextButton,
                }
            };
            // The image sits in a ScrollView so a tall picture can be scrolled; the description
            // WebView follows it in centerLayout.
            var descriptionScrollView = new ScrollView
            {
                Content = image,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
            };
            centerLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 0), 
                Children = {
                    { descriptionScrollView },
                    { descriptionLabel },
                }
            };

            
            var backgroundFrame = new Frame();
            backgroundFrame.BackgroundColor = Color.FromRgb(245, 245, 245);
            backgroundFrame.BorderColor = Color.Silver;
            backgroundFrame.HasShadow = false;
            backgroundFrame.Padding = 6;

            // Vertical order is title row, header, content, thumbnail. SetThumbnailMode switches
            // visibility between the first three and the last.
            var vert = new StackLayout { Orientation = StackOrientation.Vertical };
            vert.Children.Add(m_titleLayout);
            vert.Children.Add(headerLayout);
            vert.Children.Add(centerLayout);
            vert.Children.Add(m_thumbView);

            backgroundFrame.Content = vert;

            Content = backgroundFrame;


            // 20 ms repeating timer, created disabled; only startAudio enables it.
            aTimer = new System.Timers.Timer(20);
            aTimer.Elapsed += OnTimer;
            aTimer.AutoReset = true;
            aTimer.Enabled = false;

            // A tap anywhere on the frame posts ENABLE_TASK_VIEW through OnThumbnailClicked,
            // whether or not the view is in thumbnail mode.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => { OnThumbnailClicked(s, e); };
            Content.GestureRecognizers.Add(tapGestureRecognizer);

            // Called once here, before layout. Xamarin.Forms starts Width and Height at -1, so the
            // portrait test fails and phones begin with a horizontal centre layout.
            Rotated();
        }

        /// <summary>
        /// Stops and releases the timer and nulls the field, so a second call does nothing.
        /// OnDisappearing does the same release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (aTimer != null)
                {
                    aTimer.Stop();
                    aTimer.Dispose();
                    aTimer = null;
                }
            }
        }

        protected virtual void OnDisappearing()
        {
            if(aTimer != null)
            {
                aTimer.Stop();
                aTimer.Dispose();
                aTimer = null;
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or observe its failures. The URL opens in the
        /// system-preferred browser mode.
        /// </summary>
        async void LaunchBrowser(string url)
        {
            await Browser.OpenAsync(new Uri(url), BrowserLaunchMode.SystemPreferred);
        }

        void OnThumbnailClicked(object s, EventArgs e)
        {
            Logger.DLog("-- OnThumbnailClicked View ---");
            // Posts an ENABLE_TASK_VIEW thread message to the handlers of the listener event, with
            // this view as the sender.
            Util.SendNonThreadMessage(new ThreadMessage((int)Base.Util.ThreadMessageType.ENABLE_TASK_VIEW), listener, this);
        }

        void OnCloseClicked(object sender, EventArgs e)
        {
            // RoomPage receives this view's item id and the task-view content type and decides how
            // to close it.
            m_roomPage.OnCloseContentView(m_itemId, CONTENT_TYPE.CT_TASKVIEW);
        }

        /// <summary>
        /// Both close buttons are visible only when the user has MANAGE_ROOMVIEW_TOOLS.
        /// </summary>
        public void UpdatePermissions()
        {
            var permission = m_roomPage.haveRoomPermission(Util.RoomPermissions.MANAGE_ROOMVIEW_TOOLS);
            m_buttonClose.IsVisible = permission;
            m_thumbButtonClose.IsVisible = permission;
        }

        /// <summary>
        /// Portrait stacks image and description vertically, while landscape puts them side by side
        /// on phones only. On other idioms, landscape keeps whatever orientation was set before.
        /// </summary>
        public void Rotated()
        {
            if (this.Height > this.Width)
            {
                centerLayout.Orientation = StackOrientation.Vertical;
            }
            else
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    centerLayout.Orientation = StackOrientation.Horizontal;
                }
            }
        }
        /// <summary>
        /// Wraps backwards: from step 1 it jumps to the last step, for example 1 → 5 when Count is
        /// 5. A currentIndex below 1 does nothing. With an empty list, step 1 goes to 0, which
        /// shows the empty-task text.
        /// </summary>
        public void OnPreviousButtonClicked(object sender, EventArgs e)
        {
            if (currentIndex > 1)
            {
                SetCurrentIndex(currentIndex - 1, true);
            }
            else if (currentIndex == 1)
            {
                SetCurrentIndex(m_roomClient.taskViewModel.Count, true);
            }
        }

        /// <summary>
        /// Wraps forwards: from the last step, for example 5 of 5, it goes back to 1. With an empty
        /// list it calls SetCurrentIndex(1), which shows the empty-task text.
        /// </summary>
        public void OnNextButtonClicked(object sender, EventArgs e)
        {
            if (currentIndex < m_roomClient.taskViewModel.Count)
            {
                SetCurrentIndex(currentIndex + 1, true);
            }
            else
            {
                SetCurrentIndex(1, true);
            }
        }

        /// <summary>
        /// startAudio itself sets m_playing_audio again, so this flip only chooses start or stop.
        /// The flag stays false if the step has no frames.
        /// </summary>
        public void OnAudioButtonClicked(object sender, EventArgs e)
        {
            m_playing_audio = !m_playing_audio;
            startAudio(m_playing_audio);
        }

        /// <summary>
        /// Every call first resets all playback state to stopped, so start=true always restarts
        /// from frame 0. Playback starts only if the current step exists and has frames.
        /// m_audioFrames then refers to the step's own list rather than a copy.
        /// </summary>
        public void startAudio(bool start)
        {
            m_packetid = 0;
            m_audioFrameIdx = 0;
            m_audioFrames = null;
            m_playing_audio = false;
            aTimer.Enabled = false;
            audioButton.ImageSource = "speaker.png";
            m_playTimer.Stop();

            if (start)
            {
                var idx = currentIndex - 1;
                if (idx >= 0 && idx < m_roomClient.taskViewModel.Count)
                {
                    TaskViewModel step = m_roomClient.taskViewModel[idx];
                    m_audioFrames = step.m_audioFrames;
                    // With no frames the view stays stopped and shows speaker.png.
                    if(m_audioFrames.Count > 0)
                    {
                        audioButton.ImageSource = "rnp_stop.png";
                        m_playing_audio = true;
                        m_playTimer.Restart();
                        aTimer.Enabled = true;
       
                    }
                }
            }
        }

        /// <summary>
        /// The posted lambda reads and changes audio state only on the main thread. Ticks may still
        /// be queued after a stop, and the m_playing_audio check turns them into no-ops. Once the
        /// index passes the last frame, playback stops.
        /// </summary>
        void OnTimer(Object source, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => {
                // fires even if not visible
                if (m_playing_audio && m_audioFrames != null)
                {
                    // if not end of frames, fill buffer
                    if (m_audioFrameIdx >= 0 && m_audioFrameIdx < m_audioFrames.Count)
                    {
                        fillSpeaker();
                    }
                    else
                    {
                        startAudio(false); //stop
                    }
                }
            });
        }

        /// <summary>
        /// Plays consecutive frames until one is not yet due, then waits for the next tick. The
        /// index only moves past frames that were played or skipped for a bad size.
        /// </summary>
        private void fillSpeaker()
        {
            while (m_audioFrameIdx >= 0 && m_audioFrameIdx < m_audioFrames.Count)
            {
                var curFrame = m_audioFrames[m_audioFrameIdx];
                bool bFilled = playFrame(curFrame);
                if (!bFilled)
                {
                    break;
                }
                m_audioFrameIdx++;
            }
        }

        /// <summary>
        /// Frame layout: int32 timestamp in ms, a type byte, uint16 buffer id, a channel byte, a
        /// reserved byte, int16 size, then size bytes. Returns false when the frame is more than
        /// 250 ms ahead of playback. For example, at elapsed 1000 a stamp of 1300 waits and a stamp
        /// of 1250 plays.
        /// </summary>
        private bool playFrame(ObjectMsg curFrame)
        {
            long elapsed = m_playTimer.ElapsedMilliseconds;

            // Rewinding lets a frame that was deferred on an earlier tick be read again from its
            // start.
            curFrame.Rewind();
            var stamp = curFrame.ReadInt32();
            var type = curFrame.ReadByte();

            if (stamp > elapsed + 250)
            {
                return false;
            }

            var bufferid = curFrame.ReadUInt16();
            var channel = curFrame.ReadByte();
            var zeros = curFrame.ReadByte();   // reserved
            var size = curFrame.ReadInt16();
            // A size below 1 counts as handled (returns true), so the bad frame is skipped instead
            // of stalling every later frame.
            if( size < 1 || size > 5000000 )
            {
                return true;
            }
            byte[] data = curFrame.ReadBytes(size);

            if (data != null && data.Length > 0)
            {
                // Repackages the payload as OP_AUDIO: speaker address 1, channel, size, packet id,
                // data and a trailing int16 0. After FinishSend, ReadHeader prepares the message
                // for reading, and it is handed to the room client's OP_AUDIO receive handler.
                var msg = new ObjectMsg((ushort)Vclient.OPTYPES.OP_AUDIO);
                msg.SendUInt64(1); // speakerAddr
                msg.SendByte(channel);
                msg.SendInt16((short)size);
                msg.SendUInt32(m_packetid++);
                msg.SendBytes(data, size);
                msg.SendInt16(0);
                msg.FinishSend();

                msg.ReadHeader();
                m_roomClient.Rcv_OP_AUDIO(msg);
            }

            return true;
        }

        /// <summary>
        /// Thumbnail mode has no padding, a light grey background and only m_thumbView. Full mode
        /// has 60 top padding, a transparent background and the title, header and content.
        /// </summary>
        public void SetThumbnailMode(bool thumbMode)
        {
            if (thumbMode)
            {
                Padding = new Thickness(0,0,0,0);
                BackgroundColor = Color.FromRgb(245, 245, 245);
                headerLayout.IsVisible = false;
                m_titleLayout.IsVisible = false;
                centerLayout.IsVisible = false;
                m_thumbView.IsVisible = true;
            }
            else
            {
                Padding = new Thickness(0, 60, 0, 0);
                BackgroundColor = Color.Transparent;
                headerLayout.IsVisible = true;
                m_titleLayout.IsVisible = true;
                centerLayout.IsVisible = true;
                m_thumbView.IsVisible = false;
            }
        }

        /// <summary>
        /// Grows or shrinks the hidden buttons to match the step count. For example, with 3 buttons
        /// and 5 steps, buttons for steps 4 and 5 are added; with 2 steps, the last button is
        /// removed. Removing from the end keeps button i tied to step i+1.
        /// </summary>
        private void ReadjustVoiceCommands()
        {
            int oldItems = m_invButtons.Children.Count;
            int newItems = m_roomClient.taskViewModel.Count - oldItems;
            if (newItems == 0)
            {
                return;
            }
            if (newItems < 0)
            {
                // newItems is negative here, so the loop removes -newItems buttons.
                for (int i = newItems; i < 0; i++)
                {
                    m_invButtons.Children.RemoveAt(m_invButtons.Children.Count - 1);
                }
                return;
            }
            for (int i = 0; i < newItems; i++)
            {
                int newItemIdx = oldItems + i; //indexed from 0
                int stepNum = newItemIdx + 1;  //step number starts from  1
                // The step number fills the VC_TaskGoTo format, for example 4 for the fourth
                // button added.
                var vcs = string.Format(Resx.VoiceCommands.VC_TaskGoTo, stepNum);
                var btn1 = new Button
                {
                    WidthRequest = 1,
                    HeightRequest = 1,
                    BackgroundColor = Color.Transparent,
                    StyleId = vcs
                };
                // stepNum is declared inside the loop, so each lambda keeps its own step. A click
                // goes through SetCurrentIndex with prevNext false.
                btn1.Clicked += (s, e) =>
                {
                    SetCurrentIndex(stepNum);
                };
                m_invButtons.Children.Add(btn1);

                // Passes the new button to subscribers of "ApplyContentDesc", sent from the
                // current App instance.
                MessagingCenter.Send<App, View>((App)Application.Current, "ApplyContentDesc", (View)btn1);

            }
        }

        /// <summary>
        /// An unknown id gives null, which the TaskViewModel overload ignores.
        /// </summary>
        public void setStep(System.Guid stepId)
        {
            var item = FindItemFromSubitemId(stepId);
            setStep(item);
        }

        /// <summary>
        /// Renders an item directly. Unlike SetCurrentIndex, it does not stop playing audio, resync
        /// voice buttons or notify VisionAR. int.Parse throws if StepNumber is not an integer.
        /// </summary>
        public void setStep(TaskViewModel item)
        {       
            if (item != null)
            {
                stepNumberLabel.Text = MiroBex.Resx.AppResources.Title_Step + " " + item.StepNumber + ":";
                stepTitleLabel.Text = item.Title;
                currentIndex = int.Parse(item.StepNumber);

                string desc = item.Description;
                // Any description containing "body" is used as is. Otherwise it is wrapped in a
                // white body with black paragraph text, so "Hello" becomes <body …><p><font
                // color="black">Hello</font ></p></body>.
                if (!desc.Contains("body"))
                {
                    desc = "<body style=\"background-color:white;\">";
                    desc += "<p><font color=\"black\">";
                    desc += item.Description;
                    desc += "</font ></p>";
                    desc += "</body>";
                }

                HtmlWebViewSource webViewSource = new HtmlWebViewSource();
                webViewSource.Html = desc;
                descriptionLabel.Source = webViewSource;

                image.Source = (ImageSource)item.ImageSource;

                //store raw data
                App.m_rawTaskViewSubItem = new DBSubItem(item.subItem);
                if (item.subItemData != null)
                {
                    App.m_rawTaskViewSubItemData = new DBData(item.subItemData.dataID, item.subItemData.type, item.subItemData.blob, item.subItemData.size);
                }
                else
                {
                    App.m_rawTaskViewSubItemData = null;
                }

                var font = new Font( );
                if (item.Description.Length > 0)
                {
                    descriptionLabel.IsVisible = true;

                    var fontLarge = font.WithSize(Device.GetNamedSize(NamedSize.Medium, typeof(Label)));
                    // Measures the description text with the platform ITextBounds service at
                    // Medium size within the current width, and sizes the WebView to match. When
                    // an image is present, the height is replaced by a quarter of the view height,
                    // for example 200 for a height of 800.
                    var calcSizeLarge = DependencyService.Get<ITextBounds>().GetSize(item.Description, fontLarge, this.Width);

                    descriptionLabel.WidthRequest = calcSizeLarge.Width;
                    descriptionLabel.HeightRequest = calcSizeLarge.Height;

                    if (image.Source != null)
                    {
                        descriptionLabel.HeightRequest = this.Height * 0.25;
                    }
                }
                else
                {
                    descriptionLabel.IsVisible = false;
                }
               
                // The image is shown only when the step has a non-null source.
                if (image.Source == null)
                {
                    image.IsVisible = false;
                }
                else
                {
                    image.IsVisible = true;
                }

                //audio
                if(item.m_audioFrames.Count > 0)
                {
                    // speaker.png marks a step that has audio; with auto audio enabled on the room
                    // page, playback starts right away.
                    audioButton.ImageSource = "speaker.png";

                    if (m_roomPage.m_isTaskListAutoAudioEnabled)
                    {
                        startAudio(true);
                    }
                }
                else
                {
                    audioButton.ImageSource = "speakerOff.png";
                }

                // Measures the step label text at its own font size, so the NoWrap label gets a
                // minimum width that fits text such as "Step 3:".
                var fontLargeNum = font.WithSize(stepNumberLabel.FontSize);
                var calcSizeNum = DependencyService.Get<ITextBounds>().GetSize(stepNumberLabel.Text, fontLargeNum, this.Width);
                stepNumberLabel.MinimumWidthRequest = calcSizeNum.Width;
            }
        }

        /// <summary>
        /// Stops audio, resyncs the voice buttons, stores the step number and renders it. prevNext
        /// is forwarded to SendTaskViewToVisionAR and is true only from the prev/next buttons. An
        /// out-of-range number shows the empty-task text but still stays in currentIndex, so Next
        /// from 0 goes to 1.
        /// </summary>
        public void SetCurrentIndex(int stepNumberIdx, bool prevNext = false)
        {
            if (m_playing_audio)
            {
                startAudio(false); //stop
            }

            ReadjustVoiceCommands();

            currentIndex = stepNumberIdx;

            // Step number 3 maps to list index 2.
            var idx = stepNumberIdx - 1; //Task list indexed from 0
            if (idx >= 0 && idx < m_roomClient.taskViewModel.Count)
            {
                var td = m_roomClient.taskViewModel[idx];
                if (td != null)
                {
                    setStep(td);

                    //send to 3d model
                    m_roomPage.SendTaskViewToVisionAR( prevNext );
                }
            }
            else
            {
                stepNumberLabel.Text = MiroBex.Resx.AppResources.Label_EmptyTask;
                stepTitleLabel.Text = string.Empty;

                var desc = "<body style=\"background-color:white;\"> </body>";
                HtmlWebViewSource webViewSource = new HtmlWebViewSource();
                webViewSource.Html = desc;
                descriptionLabel.Source = webViewSource;
                image.Source = null;
            }
        }

        /// <summary>
        /// The blob holds an int32 step, a title string, a description string, and optionally an
        /// int32 frame count followed by frames as int16 length plus bytes. Frames with length ≤ 0
        /// are skipped without reading bytes. A failure while reading audio is logged, and the
        /// frames read so far are kept.
        /// </summary>
        public void OnAddContentSubItem(DBSubItem subitem)
        {
            if (subitem == null)
                return;

            if (subitem.size < 1)
                return;

            var objmsg = new ObjectMsg(subitem.blob, (int)subitem.size);
            var newStep = objmsg.ReadInt32();
            var newTitle = objmsg.ReadString();
            var newDescription = objmsg.ReadString();

            List<ObjectMsg> audioFrames = new List<ObjectMsg>();

            try
            {
                if (objmsg.CanReadBytes(4))
                {
                    var audioFrameCount = objmsg.ReadInt32();

                    for (int idx = 0; idx < audioFrameCount; idx++)
                    {
                        short length = objmsg.ReadInt16();
                        if (length > 0)
                        {
                            ObjectMsg audioFrame = new ObjectMsg(objmsg.ReadBytes(length), length);
                            audioFrames.Add(audioFrame);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.DLog("exception reading task view objmsg {0}", e.ToString());
            }


            //image
            DBData dbdata = m_roomClient.GetData(subitem.dataID, CONTENT_TYPE.CT_IMAGE, true);

            //for editing
            DBData dbdata2 = null;
            DBSubItem subitemBackup = null;
            // Editing copies are kept only with MANAGE_ROOMVIEWCONTENTS. Without it, a new item
            // gets null subItem and subItemData.
            if (m_roomPage.haveRoomPermission(Util.RoomPermissions.MANAGE_ROOMVIEWCONTENTS))
            {
                subitemBackup = new DBSubItem(subitem);
                if (dbdata != null)
                {
                    dbdata2 = new DBData(dbdata.dataID, dbdata.type, dbdata.blob, dbdata.size);
                }
            }

            ImageSource imgSource = null;
            try
            {
                // Blobs of 24 bytes or fewer are not treated as an image. The lambda makes a new
                // MemoryStream over the same blob each time a stream is requested.
                if (dbdata != null && dbdata.size > 24)
                {
                    imgSource = ImageSource.FromStream(() => new MemoryStream(dbdata.blob));
                    ImageCache.AddImage(dbdata.dataID.ToString(), imgSource);
                }
            }
            catch (Exception e)
            {
                Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);
            }

            // An existing item is updated in place and re-sorted only when its step number
            // changed; its subItem and subItemData are left as they were.
            var findItem = FindItemFromSubitemId(subitem.subitemID);
            if (findItem != null)
            {
                var oldStepNum = int.Parse(findItem.StepNumber);
                //modify item
                findItem.StepNumber = newStep.ToString();
                findItem.Title = newTitle;
                findItem.Description = newDescription;
                findItem.DataId = subitem.dataID.ToString();
                findItem.ImageSource = imgSource;

                if (oldStepNum != newStep)
                {
                    insert(findItem);
                }
            }
            else
            {
                //add item new model item
                var item = new TaskViewModel
                {
                    subItem = subitemBackup,
                    subItemData = dbdata2,
                    SubitemId = subitem.subitemID,
                    DataId = subitem.dataID.ToString(),
                    StepNumber = newStep.ToString(),
                    Title = newTitle,
                    Description = newDescription,
                    ImageSource = imgSource
                };
                insert(item);
                findItem = item;
            }

            if (findItem != null)
            {
                // Audio frames are replaced for both updated and new items.
                findItem.setAudioFrames(audioFrames);
            }

            // If the changed step is the one on screen, it is re-rendered, for example newStep 2
            // while currentIndex is 2.
            if (newStep == currentIndex)
            {
                SetCurrentIndex(newStep);
            }
        }

        public void OnDeleteContentSubitem(Guid subitemId)
        {
            RemoveItemFromModel(subitemId);
        }

        /// <summary>
        /// Removes the step first so that re-sorting an existing item does not duplicate it. It is
        /// then inserted before the first item whose step number is ≥ its own: in 1,2,4, step 3
        /// goes to index 2. An equal step number goes before the existing one, and a sorted list
        /// stays sorted.
        /// </summary>
        private void insert(TaskViewModel step)
        {
            if (step == null)
            {
                return;
            }

            m_roomClient.taskViewModel.Remove(step);

            var myStepNum = int.Parse(step.StepNumber);
            int idx = 0;
            foreach (var taskItem in m_roomClient.taskViewModel)
            {
                var taskStepNum = int.Parse(taskItem.StepNumber);
                if (taskStepNum >= myStepNum)
                {
                    break;
                }
                idx++;
            }
            m_roomClient.taskViewModel.Insert(idx, step);
        }

        public void OnModifyData(DBData data)
        {
            // Modified data takes the same path as freshly downloaded data.
            OnContentDataDownloaded(data);
        }

        /// <summary>
        /// Matches the first item whose DataId equals the data id string and gives it the image.
        /// Any exception is logged and swallowed.
        /// </summary>
        public void OnContentDataDownloaded(DBData dbdata)
        {
            try
            {
                if (dbdata != null)
                {
                    string key = dbdata.dataID.ToString();

                    var findItem = FindItemFromDataId(key);
                    if (findItem != null)
                    {
                        if (dbdata.blob != null && dbdata.size > 24)
                        {
                            var imgSource = ImageSource.FromStream(() => new MemoryStream(dbdata.blob));
                            ImageCache.AddImage(key, imgSource);
                            findItem.DataId = key;
                            findItem.ImageSource = imgSource;

                            //for editing
                            if (m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.MANAGE_ROOMVIEWCONTENTS))
                            {
                                findItem.subItemData = new DBData(dbdata.dataID, dbdata.type, dbdata.blob, dbdata.size);
                            }

                            // Refreshing through SetCurrentIndex also stops any audio that is
                            // playing.
                            SetCurrentIndex(currentIndex); //refresh
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);
            }
        }


        /// <summary>
        /// Replaces both the title row text and the thumbnail's localized task-list text with the
        /// name.
        /// </summary>
        public void SetTaskListName(string name)
        {
            taskListName.Text = name;
            thumbnail.Text = name;
        }

        /// <summary>
        /// Linear search that returns the first match or null.
        /// </summary>
        TaskViewModel FindItemFromSubitemId(Guid subitemId)
        {
            for (int i = 0; i < m_roomClient.taskViewModel.Count; i++)
            {
                if (m_roomClient.taskViewModel[i].SubitemId == subitemId)
                {
                    return m_roomClient.taskViewModel[i];
                }
            }

            return null;
        }

        TaskViewModel FindItemFromDataId(string dataIdStr)
        {
            for (int i = 0; i < m_roomClient.taskViewModel.Count; i++)
            {
                if (m_roomClient.taskViewModel[i].DataId == dataIdStr)
                {
                    return m_roomClient.taskViewModel[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the first item with this subitem id. If its StepNumber string equals
        /// currentIndex, the view jumps to step 1, which shows the empty-task text when the list is
        /// now empty. Returns whether an item was found.
        /// </summary>
        private bool RemoveItemFromModel(Guid subitemId)
        {
            for (int i = 0; i < m_roomClient.taskViewModel.Count; i++)
            {
                if (m_roomClient.taskViewModel[i].SubitemId == subitemId)
                {
                    bool bCurrentStep = false;
                    if (m_roomClient.taskViewModel[i].StepNumber == currentIndex.ToString())
                    {
                        bCurrentStep = true;
                    }
                    m_roomClient.taskViewModel.RemoveAt(i);
                    if (bCurrentStep)
                    {
                        SetCurrentIndex(1);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Raised through Util.SendNonThreadMessage when the thumbnail is tapped.
        /// </summary>
        public event EventHandler<ThreadMessage> listener;
    }

}
