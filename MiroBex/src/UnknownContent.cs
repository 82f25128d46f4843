/*
 * Placeholder view for a content item whose type is not recognised. It shows the item's name
 * together with a fixed message, in either a full layout or a thumbnail layout. SetItem stores the
 * item and fills the labels. SetData only takes in a buffer whose id matches the data already
 * stored. Both close buttons route to RoomPage.OnCloseContentView, and a tap on the thumbnail text
 * sends OPEN_LAST_CONTENT to m_listener.
 */
using System;
using Base;
using Base.Content;
using System.Xml.Serialization;
using static Base.Util;
using Vclient;
using Xamarin.Forms;
using MiroBex.Resx;

namespace MiroBex
{
  class UnknownContent : ContentView
  {
    RoomPage m_roomPage;
    public DBItem m_dbitem;
    DBData m_dbdata;
    /// <summary>
    /// Set from the item's itemID in SetItem; Guid.Empty until an item has been given.
    /// </summary>
    public Guid m_CID = Guid.Empty;
    public CONTENT_TYPE m_contentType;

    // full view
    Label m_title = new Label { Text = "Title", BackgroundColor = Color.White, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
    /// <summary>
    /// Hidden at first and shown only when full mode is entered while an item is set.
    /// </summary>
    Label m_txt = new Label { Text = AppResources.Label_UnknownContent, BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, IsVisible = false, Margin = new Thickness(10, 20) };
    // thumb view
    Label m_thumbTxt = new Label { Text = "Unrecognized Content", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black, BackgroundColor = Color.Transparent };
    /// <summary>
    /// One close button per layout, so a close control is available in either mode; both share one
    /// handler and the same permission check.
    /// </summary>
    Button m_thumbButtonClose, m_buttonClose;
    StackLayout m_thumbView;
    StackLayout m_fullView;

    public event EventHandler<ThreadMessage> m_listener;

    private void OnThumbnailClicked(object s, EventArgs e)
    {
      Logger.DLog("-- OnThumbnailClicked View ---");
      Util.SendNonThreadMessage(new ThreadMessage((int)ROOMPAGE_MSG.OPEN_LAST_CONTENT), m_listener, this);
    }

    public UnknownContent(RoomPage aRoomPage)
    {
      m_roomPage = aRoomPage;
      // thumb mode

      double buttonWidth = DeviceUtils.OnPlatform(64, 48, 48);
      if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
      {
        buttonWidth = 48;
      }
      double inc = 4;
      double buttonHeight = buttonWidth + inc;
      m_buttonClose = new Button() { ImageSource = "closeBlack.png", WidthRequest = buttonWidth + inc, HeightRequest = buttonHeight, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.End };
      m_buttonClose.Clicked += OnCloseClicked;
      m_thumbButtonClose = new Button() { ImageSource = "closeBlack.png", WidthRequest = buttonWidth + inc, HeightRequest = buttonHeight, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.End };
      m_thumbButtonClose.Clicked += OnCloseClicked;

      StackLayout nameSL = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, Children = { m_thumbTxt } };

      m_thumbView = new StackLayout() { Orientation = StackOrientation.Vertical, Children = { m_thumbButtonClose, nameSL } };
      // full view


      m_fullView = new StackLayout() { Orientation = StackOrientation.Vertical, Children = { m_buttonClose, m_title, m_txt } };

      // Both layouts are visible until SetThumbnailMode picks one.
      StackLayout sl = new StackLayout { BackgroundColor = Color.White, Spacing = 0, Padding = new Thickness(0, 60.0, 0, 0), Children = { m_fullView, m_thumbView } };

      this.Content = sl;

      TapGestureRecognizer ttgrec = new TapGestureRecognizer();
      ttgrec.Tapped += (s, e) => { OnThumbnailClicked(s, e); };
      // Only the thumbnail text carries the tap recognizer, so taps elsewhere in the view do not
      // open the last content.
      m_thumbTxt.GestureRecognizers.Add(ttgrec);
    }

    /// <summary>
    /// Ignores the buffer unless an earlier SetItem stored data with this same dataID; a match
    /// builds fresh data typed UNKNOWN, forces the item's type to UNKNOWN and passes both through
    /// SetItem.
    /// </summary>
    public void SetData(Guid dataID, byte[] buf)
    {
      if (m_dbdata == null)
        return;
      if (dataID != m_dbdata.dataID)
        return;
      DBData dbdata = new DBData();
      dbdata.dataID = dataID;
      dbdata.type = CONTENT_TYPE.UNKNOWN;
      dbdata.setData(buf, buf.Length);

      m_dbitem.type = CONTENT_TYPE.UNKNOWN;
      m_contentType = m_dbitem.type;

      SetItem(m_dbitem, dbdata);
    }
    /// <summary>
    /// All four fields are replaced before the null check, so a null dbdata still overwrites the
    /// stored state but leaves labels and permissions as they were; exceptions are logged and not
    /// rethrown.
    /// </summary>
    public void SetItem(DBItem dbitem, DBData dbdata)
    {
      try
      {
        m_dbitem = dbitem;
        m_dbdata = dbdata;
        m_CID = m_dbitem.itemID;
        m_contentType = m_dbitem.type;
        if (dbitem == null || dbdata == null)
          return;
        m_title.Text = dbitem.name;
        m_thumbTxt.Text = dbitem.name;

        this.UpdatePermissions();
        return;
      }
      catch (Exception e)
      {
        Logger.DLog("Exception {0}: {1}", e.GetType().Name, e.Message);
      }
    }
    /// <summary>
    /// Thumbnail mode drops the top padding to 0 and full mode restores 60, matching the inset set
    /// in the constructor.
    /// </summary>
    public void SetThumbnailMode(bool thumbMode)
    {
      if (thumbMode == true)
      {
        m_fullView.IsVisible = false;
        m_thumbView.IsVisible = true;
        (Content as StackLayout).Padding = new Thickness(0, 0, 0, 0);
      }
      else
      {
        if (m_dbitem != null)
        {
          m_txt.IsVisible = true;
        }
        m_thumbView.IsVisible = false;
        m_fullView.IsVisible = true;
        (Content as StackLayout).Padding = new Thickness(0, 60, 0, 0);
      }
    }
    /// <summary>
    /// Nothing is sent until an item has been set, since the id and type come from m_dbitem.
    /// </summary>
    private void OnCloseClicked(object sender, EventArgs e)
    {
      if (m_dbitem != null)
      {
        m_roomPage.OnCloseContentView(m_dbitem.itemID, m_dbitem.type);
      }
    }
    public void UpdatePermissions()
    {
      if (m_roomPage.haveRoomPermission(RoomPermissions.OPENCONTENT))
      {
        m_buttonClose.IsVisible = true;
        m_thumbButtonClose.IsVisible = true;
      }
      else
      {
        m_buttonClose.IsVisible = false;
        m_thumbButtonClose.IsVisible = false;
      }
    }
    /// <summary>
    /// Renames both title labels without touching the stored item's name.
    /// </summary>
    public void SetName(string aNewName)
    {
      m_title.Text = aNewName;
      m_thumbTxt.Text = aNewName;
    }

  }
}
