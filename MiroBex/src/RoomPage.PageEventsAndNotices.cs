/*
 * Handles RoomPage's page and control events, shows short on-screen notices, and defines a list
 * cell that displays a room's image and name. Work that depends on layout is queued onto the main
 * thread so it runs after the current UI change finishes. IndicateVisionImage updates the
 * toolbar's vision indicator and, through MessagingCenter, asks for a snapshot of whichever view
 * is showing. Info messages stack as frames in one shared overlay layout, which hides itself once
 * the last message expires.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using Base;
using Vclient;
using WBrd = Whiteboard;

using System.Collections.Generic;
using System.Collections.Specialized;

using MyRoomUtil;


namespace MiroBex
{
    public partial class RoomPage: ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable
    {
        /// <summary>
        /// When a full-screen view exists, its pinch and pan state is reset and the status-bar
        /// adjustment is reapplied before the videos are laid out again; without one, only the
        /// video layout runs.
        /// </summary>
        void OnPageSizeChanged(System.Object sender, System.EventArgs e)
        {
            // use BeginInvokeOnMainThread to ensure the layout is adjusted
            // after view switch is done (to use correct m_fullscreenView version)
            Device.BeginInvokeOnMainThread(() =>
            {
                if (m_fullscreenView != null) {
                    View v = m_fullscreenView;
                    // For the whiteboard, the reset is applied to its m_surface rather than to the
                    // whiteboard view itself.
                    View pActiveView = (v == whiteboard) ? whiteboard.m_surface : v;
                    PinchPanHelper.Reset(pActiveView);
                    PinchPanHelper.Reset(pActiveView);    
                    AdjustForStatusBar();
                }
                this.LayoutVideos();
            });
        }

        void OnFloatingViewsChanged(System.Object s, NotifyCollectionChangedEventArgs e)
        {
            // The button state is recomputed from the current count of floating views each time
            // this collection-change handler runs.
            this.EnableNextViewButton(this.floatingViews.Count);
        }

        void OnPopupMenuDismiss(System.Object s, EventArgs e)
        {
            m_popupMenu.IsVisible = false;
        }

        void OnInviteClicked(System.Object s, EventArgs e)
        {
            OnInviteToRoom();
        }
    }
}

namespace MiroBex
{
    public partial class RoomPage: ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable
    {
        public async Task IndicateVisionImage()
        {
            // Random.Next excludes its upper bound, so the wait before the main-thread work is 100
            // to 499 ms.
            int msec = (new System.Random().Next(100, 500));
            await Task.Delay(msec);
            Device.BeginInvokeOnMainThread(
                () => 
	            {
	                if (m_toolbar == null)
	                    return;
	                    
	                m_toolbar.SetVisionAR(App.m_isVisionARServiceActive);
	                
	                Logger.DLog("vision = {0} taskview visible:{1}", App.m_isVisionARServiceActive, taskView.IsVisible);
                    if (App.m_isVisionARServiceActive)
                    {
                        if (taskView.IsVisible)
                        {
                            MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "VisionARTaskViewShot");
                        }
                        else
                        {
                            MessagingCenter.Send<App>((App)Xamarin.Forms.Application.Current, "VisionARContentShot");
                        }
                    }
                    // This line is reached only when m_toolbar is not null, after the indicator is
                    // updated and any shot is requested.
                    m_visionImageInProgress = false;
                }
            );
        }
        
        public void ShowMessageOnTopOfControls(string msg)
        {
              ShowInfoMsg(msg, true);
        }
        
        /// <summary>
        /// Because the method is async void, callers cannot await it. Each call adds its own frame
        /// and later removes only that frame, so messages shown close together stack and the
        /// overlay stays visible until the last one expires.
        /// </summary>
        public async void ShowInfoMsg(string msg, bool log = true)
        {
              if (log) Logger.DLog("ShowInfoMsg: {0}",msg);
              var infoMsg = new Frame { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center,
              
                                       Padding = new Thickness(14, 6),
                                       BackgroundColor = UiUtils.draroroDarkBlue,
                                       HasShadow = false,
                                       BorderColor = Color.Silver,
                                       CornerRadius = 20f,
                                       Margin =  4,
                                       Content = new Label {
                                           TextColor = Color.White,
                                           HorizontalTextAlignment = TextAlignment.Center,
                           LineBreakMode = LineBreakMode.WordWrap,
                                           FontSize = UiUtils.FontSizeBody,
                                           Text = msg
                                       }
                                       };
              m_infoMsgLayout.Children.Add(infoMsg);
              m_infoMsgLayout.IsVisible = true;
              ((RelativeLayout)Content).RaiseChild(m_infoMsgLayout);
                // InfoMsgDuration is in seconds. The continuation may run off the UI thread, so
                // the removal is marshalled back to the main thread.
                await Task.Delay(InfoMsgDuration * 1000).ContinueWith(antecedent => {
                    Device.BeginInvokeOnMainThread(() => {
                      m_infoMsgLayout.Children.Remove(infoMsg);
                      if (m_infoMsgLayout.Children.Count == 0)
                          m_infoMsgLayout.IsVisible = false;
                    });
                });
        }
    }
}

namespace MiroBex
{
    /// <summary>
    /// Row for a room list: a 50-high image followed by a large label, bound to the Image and Name
    /// properties of the cell's binding context.
    /// </summary>
    public class RoomRowCell: ViewCell
    {
        public RoomRowCell()
        {
            StackLayout sl = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(12,4),
                Spacing = 10
            };

            Label nameLabel =  new Label {
                VerticalOptions = LayoutOptions.Center };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameLabel.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            // The binding sets the text after construction, so the row layout is tagged with the
            // room name and ApplyContentDesc is sent whenever the bound name arrives or changes.
            nameLabel.PropertyChanged += (s, e) => 
            {
                if (e.PropertyName.Equals("Text"))
                {
                    sl.StyleId = nameLabel.Text;
                    MessagingCenter.Send<App, Xamarin.Forms.View>((App)Xamarin.Forms.Application.Current, "ApplyContentDesc", sl);
                }
            };
            Image image = new Image { VerticalOptions = LayoutOptions.Start, HeightRequest = 50} ;
            image.SetBinding(Image.SourceProperty, new Binding ("Image"));
            sl.Children.Add(image);
            sl.Children.Add (nameLabel);
                        
            View = sl;
        }
    }
}
