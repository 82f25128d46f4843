/*
 * Shows one timer at a time, tracked by m_CID, either as a full panel with a close button or as a
 * compact thumbnail. RoomPage drives it: openTimer and update fill the nested TimerItem, and
 * removeTimer clears it again. UpdatePermissions shows or hides the close button based on the
 * room's OPENCONTENT permission. Pressing close hands the current id back to
 * RoomPage.OnCloseContentView. A tap anywhere on the content sends OPEN_LAST_CONTENT to the
 * listener event. The ThumbnailMode setter changes the outer padding and colour, and TimerItem's
 * setThumbnailMode decides which of its label groups is visible.
 */
using System;
using Base;
using Vclient;
using Base.Content;
using Xamarin.Forms;
using static Base.Util;
using MiroBex.Resx;
using MiroBex;
using System.Timers;

namespace MiroBex
{
  class TimerView : ContentView
  {
    /// <summary>
    /// Id of the timer on screen, where Guid.Empty means none; IsAnyTimerPresent, HasTimerInfo,
    /// removeTimer and the close button all key off this value.
    /// </summary>
    public Guid m_CID = Guid.Empty;
    RoomPage m_roomPage;
    Vclient.RoomClient m_roomClient;
    TimerItem m_timerItem;
    CONTENT_TYPE m_contentType;
    /// <summary>
    /// Kept so that a timer swapped in by openTimer or update gets the mode the view is already in.
    /// </summary>
    bool m_thumbNameMode = false;
    Button m_buttonClose;
    public event EventHandler<ThreadMessage> listener;
    /// <summary>
    /// Holds the id passed to onOpenedByMe; because it starts as Guid.Empty,
    /// wasOpenedByMe(Guid.Empty) returns true until the first call.
    /// </summary>
    Guid m_openedByMeCID = Guid.Empty;
    public void onOpenedByMe(Guid itemId)
    {
      m_openedByMeCID = itemId;
    }
    public bool wasOpenedByMe(Guid itemId)
    {
      return m_openedByMeCID == itemId;
    }

    public TimerView(RoomPage aRoomPage, Vclient.RoomClient aRoomClient, CONTENT_TYPE aContentType)
    {
      m_roomPage = aRoomPage;
      m_roomClient = aRoomClient;
      m_contentType = aContentType;

      // A top inset of 60 belongs to full mode; the ThumbnailMode setter sets it back to 0 or 60.
      Padding = new Thickness(0, 60, 0, 0);
      BackgroundColor = m_roomPage.getRoomBackgroundColor();

      // On an iOS phone the width is forced to 48, which with inc 4 makes a 52 by 52 close button.
      double buttonWidth = DeviceUtils.OnPlatform(64, 48, 48);
      if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
      {
        buttonWidth = 48;
      }
      double inc = 4;
      double buttonHeight = buttonWidth + inc;
      m_buttonClose = new Button() { ImageSource = "closeBlack.png", WidthRequest = buttonWidth + inc, HeightRequest = buttonHeight, BackgroundColor = Color.FromRgb(245, 245, 245) };
      m_buttonClose.Clicked += OnCloseClicked;

      // Created once and reused; changing timers clears it and fills it again rather than building
      // a new item.
      m_timerItem = new TimerItem(m_contentType);

      var buttonSL = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { m_buttonClose } };


      var sl = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10), Children = { buttonSL, m_timerItem } };

      Content = sl;

      // The recognizer sits on the whole layout, and TimerItem is input-transparent, so a tap on
      // the timer text also lands here.
      TapGestureRecognizer ttgrec = new TapGestureRecognizer();
      ttgrec.Tapped += (s, e) => { OnThumbnailClicked(s, e); };
      Content.GestureRecognizers.Add(ttgrec);
    }
    /// <summary>
    /// The setter stores the flag first so later timer swaps reuse it, then adjusts this view and
    /// forwards the mode to the item.
    /// </summary>
    public bool ThumbnailMode
    {
      get { return m_thumbNameMode; }
      set
      {
        m_thumbNameMode = value;
        if (value)
        {
          Padding = new Thickness(0, 0, 0, 0);
          BackgroundColor = Color.FromRgb(245, 245, 245);
        }
        else
        {
          Padding = new Thickness(0, 60, 0, 0);
          BackgroundColor = m_roomPage.getRoomBackgroundColor();
        }
        if (m_timerItem != null)
        {
          m_timerItem.setThumbnailMode(value);
        }
      }
    }
    public void UpdatePermissions()
    {
      if (m_roomPage.haveRoomPermission(RoomPermissions.OPENCONTENT))
        m_buttonClose.IsVisible = true;
      else
        m_buttonClose.IsVisible = false;
    }
    private void OnThumbnailClicked(object s, EventArgs e)
    {
      Util.SendNonThreadMessage(new ThreadMessage((int)ROOMPAGE_MSG.OPEN_LAST_CONTENT), listener, this);
    }
    /// <summary>
    /// Only reports the current id and type; m_CID is left alone here, so the view stays filled
    /// until RoomPage calls removeTimer or update.
    /// </summary>
    private void OnCloseClicked(object sender, EventArgs e)
    {
      m_roomPage.OnCloseContentView(m_CID, m_contentType);
    }

    public bool IsAnyTimerPresent
    {
      get
      {
        if (m_CID == Guid.Empty)
          return false;
        return true;
      }
    }

    public bool HasTimerInfo(Guid aItemId)
    {
      if (aItemId == m_CID)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Does nothing for any id other than the one shown, so stale close notifications for earlier
    /// timers are ignored.
    /// </summary>
    public void removeTimer(Guid itemId)
    {
      if (itemId == m_CID)
      {
        m_timerItem.Clear();
        m_CID = Guid.Empty;
      }
    }

    /// <summary>
    /// Rebuilds only when a different id arrives; reopening the shown timer just refreshes the
    /// permission-dependent close button.
    /// </summary>
    public void openTimer(Guid itemId, Vclient.DisplayArea displayArea, string name, string message, uint duration, bool countUp, bool autostart)
    {
      if (m_CID != itemId || m_timerItem == null)
      {
        removeTimer(m_CID);
        m_CID = itemId;

        m_timerItem.setThumbnailMode(m_thumbNameMode);
        // A count-up timer starts from 0 and a countdown from its full duration, e.g. duration 10
        // gives minCount 10; since running is passed as false, the labels show the stopped text
        // either way.
        uint minCount;
        if (countUp == true)
          minCount = 0;
        else
          minCount = duration;
        m_timerItem.update(name, message, duration, minCount, false);
      }

      UpdatePermissions();
    }

    /// <summary>
    /// Returns true only when a different, non-closed timer replaces the shown one; a close of the
    /// shown id clears it, a close of another id is ignored, and a change to the shown id just
    /// refreshes its labels.
    /// </summary>
    public bool update(Guid itemId, Vclient.DisplayArea displayArea, string name, string message, uint duration, uint minutes, bool countUp, bool running, bool closed)
    {
      bool aRetVal = false;
      if (m_CID == itemId)
      {
        if (closed == true)
        {
          removeTimer(itemId);
          aRetVal = false;
        }
        else
        {
          m_timerItem.update(name, message, duration, minutes, running);
          aRetVal = false;
        }
      }
      else
      {
        if (closed)
        {
          aRetVal = false;
        }
        else
        {
          // The old timer is cleared before m_CID moves to the new id, because removeTimer matches
          // against the current m_CID.
          removeTimer(m_CID);
          m_CID = itemId;
          m_timerItem.setThumbnailMode(m_thumbNameMode);
          m_timerItem.update(name, message, duration, minutes, running);
          aRetVal = true;
        }
      }

      return aRetVal;
    }

    /// <summary>
    /// Holds two label groups for one timer: a full group with title, subtitle and time, and a
    /// thumbnail group with an icon, title and time.
    /// </summary>
    class TimerItem : StackLayout
    {
      private Label m_title;
      private Label m_subTitle;
      public Label m_time;
      private Label m_lblThumbnail;
      public Label m_timeThumbnail;

      public StackLayout m_slThumbnailTitle;
      public StackLayout m_slThumbnail;
      public StackLayout m_slFullView;

      /// <summary>
      /// All three inner layouts start hidden, so nothing shows until setThumbnailMode is called.
      /// </summary>
      public TimerItem(Base.Content.CONTENT_TYPE aContentType)
      {
        m_title = new Label() { TextColor = Color.Black, FontSize = 16, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
        m_subTitle = new Label() { TextColor = Color.Black, FontSize = 12, HorizontalOptions = LayoutOptions.Center };
        m_time = new Label() { TextColor = Color.Green, FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };


        m_lblThumbnail = new Label()
        {
          TextColor = Color.Black,
          BackgroundColor = Color.Transparent,
          FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
          HorizontalOptions = LayoutOptions.FillAndExpand,
          HorizontalTextAlignment = TextAlignment.Center,
          Margin = new Thickness(0, 0, 0, 0),
          Text = "Timer"
        };
        m_timeThumbnail = new Label() { TextColor = Color.Black, FontSize = 12, HorizontalOptions = LayoutOptions.CenterAndExpand };

        m_slThumbnailTitle = new StackLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal, IsVisible = false };
        m_slThumbnail = new StackLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Vertical, IsVisible = false };
        m_slFullView = new StackLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Vertical, IsVisible = false };


        this.Padding = new Thickness(10);
        Orientation = StackOrientation.Vertical;
        this.HorizontalOptions = LayoutOptions.FillAndExpand;
        this.BackgroundColor = Color.Transparent;
        m_slFullView.Children.Add(m_title);
        m_slFullView.Children.Add(m_subTitle);
        m_slFullView.Children.Add(m_time);

        this.Children.Add(m_slFullView);


        // The thumbnail icon is picked once from the content type: COUNTDOWN gets timerCenter.png
        // and every other type gets timerLeft.png.
        if (aContentType == CONTENT_TYPE.COUNTDOWN)
        {
          m_slThumbnailTitle.Children.Add(new Image() { Source = "timerCenter.png" });

        }
        else
        {
          m_slThumbnailTitle.Children.Add(new Image() { Source = "timerLeft.png" });
        }
        m_slThumbnailTitle.Children.Add(m_lblThumbnail);

        m_slThumbnail.Children.Add(m_slThumbnailTitle);
        m_slThumbnail.Children.Add(m_timeThumbnail);

        this.Children.Add(m_slThumbnail);

        // Lets touches pass through the item to the tap recognizer on TimerView's content.
        this.InputTransparent = true;

        Clear();

        // Sets the full-mode colour after the transparent default above, the same colour
        // setThumbnailMode(false) uses.
        base.BackgroundColor = Color.FromUint(0xFFF0E68C);
      }
      public void Clear()
      {
        m_title.Text = "";
        m_subTitle.Text = "";
        m_time.Text = "";
        m_timeThumbnail.Text = "";
      }
      /// <summary>
      /// Full and thumbnail groups are always given opposite visibility, along with matching
      /// padding and background.
      /// </summary>
      public void setThumbnailMode(bool isThumbnail)
      {
        this.Padding = isThumbnail ? new Thickness(0) : new Thickness(10);
        this.BackgroundColor = isThumbnail ? Color.Transparent : Color.FromUint(0xFFF0E68C);
        m_slFullView.IsVisible = !isThumbnail;
        m_slThumbnailTitle.IsVisible = isThumbnail;
        m_slThumbnail.IsVisible = isThumbnail;
      }
      /// <summary>
      /// Both time labels get the same text: running with 1 gives the one-minute label, running
      /// with 5 formats Label_Minutes with 5, and not running gives the stopped label whatever
      /// minutes holds.
      /// </summary>
      public void update(string title, string subtitle, uint duration, uint minutes, bool isRunning)
      {
        m_title.Text = title;
        m_lblThumbnail.Text = title;
        m_subTitle.Text = subtitle;
        if (isRunning == true)
        {
          string str = "";
          if (minutes == 1)
          {
            str = AppResources.Label_OneMinute;
          }
          else
          {
            str = String.Format(AppResources.Label_Minutes, minutes);
          }

          m_time.Text = str;
          m_timeThumbnail.Text = str;
        }
        else
        {
          m_time.Text = AppResources.Label_Stopped;
          m_timeThumbnail.Text = AppResources.Label_Stopped;
        }
      }
    }
  }
}
