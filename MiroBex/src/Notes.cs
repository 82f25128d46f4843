/*
 * Shows one note item either as a full view (a title bar with a close button over a plain-text
 * label or an HTML web view) or as a compact thumbnail tile with its own close button. SetItem
 * stores the item and its data, tries to decompress the payload, and sends the text to the label
 * or the HTML to the web view. SetData turns a raw buffer for the current data ID into a new
 * DBData and reruns SetItem. SetThumbnailMode switches between the two layouts, and m_thumbMode
 * stops SetItem from changing visibility while the thumbnail is shown. Both close buttons go to
 * RoomPage.OnCloseContentView, and a tap on the thumbnail raises a POPCODE_MOUSE message to
 * listener subscribers.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Text;
using Base;

using Vclient;

using Xamarin.Essentials;
using Base.Content;
using Xamarin.Forms.Shapes;

namespace MiroBex
{
    public class Notes : ContentView
    {
        RoomPage m_roomPage;
        RoomClient m_roomClient;

        /// <summary>
        /// Set by SetItem and read by the close handler and SetThumbnailMode. It becomes null
        /// whenever SetItem is given a null item.
        /// </summary>
        public DBItem m_dbitem;
        CONTENT_TYPE m_contentType;
        /// <summary>
        /// Holds the data last given to SetItem. SetData accepts a buffer only when its ID matches
        /// this data's dataID.
        /// </summary>
        DBData m_dbdata;

        Label m_title;
        Button m_buttonClose;
        Button m_thumbButtonClose;
        Label m_txt;
        Label m_thumbTxt;
        WebView m_webview;
        StackLayout m_titleLayout;
        StackLayout m_thumbView;

        /// <summary>
        /// While true, SetItem still updates the content but leaves all visibility to
        /// SetThumbnailMode.
        /// </summary>
        bool m_thumbMode;

        public event System.EventHandler<ThreadMessage> listener;

        public Notes(RoomPage aRoomPage, RoomClient aRoomClient)
        {
            m_roomPage = aRoomPage;
            m_roomClient = aRoomClient;

            m_contentType = CONTENT_TYPE.CONTENT_TYPE_NOTE;

            // Before any SetThumbnailMode call, the title bar and the thumbnail tile are both
            // visible, and the body label and web view are hidden.
            m_thumbMode = false;

            m_title = new Label
            {
                Text = "Title",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };

            m_thumbTxt = new Label
            {
                Text = "Notes",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };

            // The platform-chosen width is only an input here. Each close button uses buttonHeight
            // for both its width and its height.
            double buttonWidth = DeviceUtils.OnPlatform<double>(+64, +48, +48);
            // iPhones are forced to 48 whatever OnPlatform returned.
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
            {
                buttonWidth = 48;
            }
            // For example, a width of 48 gives 52, so each close button asks to be a 52 by 52
            // square.
            double buttonHeight = buttonWidth + 4;

            m_buttonClose = new Button
            {
                ImageSource = ImageSource.FromFile("closeBlack.png"),
                WidthRequest = buttonHeight,
                HeightRequest = buttonHeight,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End
            };
            m_buttonClose.Clicked += OnCloseClicked;

            m_thumbButtonClose = new Button
            {
                ImageSource = ImageSource.FromFile("closeBlack.png"),
                WidthRequest = buttonHeight,
                HeightRequest = buttonHeight,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End
            };
            m_thumbButtonClose.Clicked += OnCloseClicked;

            var middlestack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new Image
                    {
                        Source=ImageSource.FromFile("textleft.png")
                    },
                    m_thumbTxt
                }
            };

            m_thumbView = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(245, 245, 245),
                Children =
                {
                    m_thumbButtonClose,
                    middlestack,
                }
            };
            
            // Starts hidden. SetItem shows it only for CONTENT_TYPE_NOTE_TEXT items.
            m_txt = new Label
            {

                Text = "body",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };

            // Starts hidden. SetItem shows it only for CONTENT_TYPE_NOTE items.
            m_webview = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                IsVisible = false
            };

            m_titleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    m_title, m_buttonClose
                }
            };

            // All four parts stay in the tree and only their IsVisible changes. SetThumbnailMode
            // swaps the 60-unit top padding for 0 and back.
            var stackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0,
                Padding = new Thickness(0, 60, 0, 0),
                Children =
                {
                    m_titleLayout,
                    m_thumbView,
                    m_txt,
                    m_webview
                }
            };

            this.Content = stackLayout;

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) => OnThumbnailClicked(s, e);
            m_thumbView.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Uses m_dbitem.itemID, so SetItem must already have stored a non-null item.
        /// </summary>
        void OnCloseClicked(object sender, EventArgs e)
        {
            m_roomPage.OnCloseContentView(m_dbitem.itemID, m_contentType);
        }

        /// <summary>
        /// Only the full-view close button follows the draw permission. The thumbnail close button
        /// stays as it is.
        /// </summary>
        public void UpdatePermissions()
        {
            bool bPermission = m_roomPage.haveRoomPermission(Util.RoomPermissions.PERMISSION_DRAW);
            m_buttonClose.IsVisible = bPermission;
        }

        void OnThumbnailClicked(object s, EventArgs e)
        {
            Logger.DLog("-- OnThumbnailClicked View ---");
            // The message goes to subscribers of the listener event, with this view as the sender.
            Util.SendNonThreadMessage(new ThreadMessage((int)Base.Util.PublicOpcodes.POPCODE_MOUSE), listener, this);
        }

        /// <summary>
        /// Ignores the buffer if no data is loaded yet or the ID differs from the current data. buf
        /// must not be null, because its Length is read.
        /// </summary>
        public void SetData(Guid dataID, byte[] buf)
        {
            if (m_dbdata == null)
            {
                return;
            }
            if (dataID != m_dbdata.dataID)
            {
                return;
            }

            DBData dbdata = new DBData();
            dbdata.dataID = dataID;
            dbdata.type = CONTENT_TYPE.CONTENT_TYPE_NOTE;
            dbdata.setData(buf, buf.Length);

            // The stored item is retyped as CONTENT_TYPE_NOTE, so the rebuilt content is shown in
            // the web view as HTML even if the item was plain text before.
            m_dbitem.type = CONTENT_TYPE.CONTENT_TYPE_NOTE;
            SetItem(m_dbitem, dbdata);
        }

        public void SetItem(DBItem dbitem, DBData dbdata)
        {
            try
            {
                // The fields are assigned before the null check. Passing null therefore clears the
                // stored item or data while leaving the widgets showing the old content.
                m_dbitem = dbitem;
                m_dbdata = dbdata;
                if (dbitem == null || dbdata == null)
                {
                    return;
                }

                m_title.Text = dbitem.name;
                m_thumbTxt.Text = dbitem.name;

                byte[] body = null;
                // Payloads shorter than 3 bytes are not passed to decompression and go straight to
                // the raw fallback below.
                if (dbdata.size >= 3)
                {
                    body = ZLib.qUncompress(dbdata.blob);
                }

                // If decompression yields null or an empty array, the raw blob is decoded as
                // uncompressed UTF-8 instead.
                if (body != null && body.Length > 0)
                {
                    // Only CONTENT_TYPE_NOTE_TEXT goes to the plain label. Every other type is
                    // loaded into the web view as HTML.
                    if (dbitem.type == CONTENT_TYPE.CONTENT_TYPE_NOTE_TEXT)
                    {
                        m_txt.Text = System.Text.Encoding.UTF8.GetString(body);
                    }
                    else
                    {
                        HtmlWebViewSource html = new HtmlWebViewSource();
                        html.Html = System.Text.Encoding.UTF8.GetString(body);
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // On Android each "font-weight:600" in the HTML becomes
                            // "font-weight:bold". Other platforms get the HTML unchanged.
                            string replacedText = html.Html.Replace("font-weight:600", "font-weight:bold");
                            html.Html = replacedText;
                        }
                        m_webview.Source = html;
                    }
                }
                else
                {
                    if (dbitem.type == CONTENT_TYPE.CONTENT_TYPE_NOTE_TEXT)
                    {
                        m_txt.Text = System.Text.Encoding.UTF8.GetString(dbdata.blob);
                    }
                    else
                    {
                        HtmlWebViewSource html = new HtmlWebViewSource();
                        html.Html = System.Text.Encoding.UTF8.GetString(dbdata.blob);
                        // This is the same Android weight rewrite, applied to the undecompressed
                        // blob.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            string replacedText = html.Html.Replace("font-weight:600", "font-weight:bold");
                            html.Html = replacedText;
                        }
                        m_webview.Source = html;
                    }
                }

                if(m_thumbMode == false)
                {
                    // A type that is neither note kind hides both widgets, even though the web
                    // view was given its HTML above.
                    m_txt.IsVisible = (dbitem.type == CONTENT_TYPE.CONTENT_TYPE_NOTE_TEXT);
                    m_webview.IsVisible = (dbitem.type == CONTENT_TYPE.CONTENT_TYPE_NOTE);
                }
            }
            catch(Exception ex)
            {
                // Any exception is only logged. Fields and widgets already updated before the
                // failure keep their new values.
                Logger.DLog("Exception {0}: {1}", ex.GetType().Name, ex.Message);
            }
        }

        /// <summary>
        /// This is the only place that changes the 60-unit top padding, and it is the place that
        /// restores body visibility after thumbnail mode.
        /// </summary>
        public void SetThumbnailMode(bool thumbMode)
        {
            this.m_thumbMode = thumbMode;
            if (thumbMode == true)
            {
                this.m_titleLayout.IsVisible = false;
                this.m_txt.IsVisible = false;
                this.m_webview.IsVisible = false;
                this.m_thumbView.IsVisible = true;
                ((StackLayout)this.Content).Padding = new Thickness(0, 0, 0, 0);
            }
            else
            {
                // With no stored item, the body widgets keep whatever visibility they last had.
                if (this.m_dbitem != null)
                {
                    this.m_txt.IsVisible = (this.m_dbitem.type == CONTENT_TYPE.CONTENT_TYPE_NOTE_TEXT);
                    this.m_webview.IsVisible = (this.m_dbitem.type == CONTENT_TYPE.CONTENT_TYPE_NOTE);
                }
                this.m_thumbView.IsVisible = false;
                this.m_titleLayout.IsVisible = true;
                ((StackLayout)this.Content).Padding = new Thickness(0, 60, 0, 0);
            }
        }

        /// <summary>
        /// Changes only the displayed titles and not m_dbitem.name, so the next SetItem puts back
        /// the item's own name.
        /// </summary>
        public void SetName(string aNewName)
        {
            this.m_title.Text = aNewName;
            this.m_thumbTxt.Text = aNewName;
        }
    }
}
