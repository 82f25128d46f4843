/*
 * Shows a shared whiteboard or video overlay and keeps its annotation items in sync with a room
 * client. Subitems and data blobs from the room are turned into WhiteboardItem children of an
 * inner surface, and the surface is letterboxed to the background image's aspect ratio. Touch
 * strokes on a lazily created drawing overlay become new annotations that are sent out and also
 * loaded locally. Every add schedules one deferred z-order pass: a timer posts back to the
 * captured synchronization context, and the pass restacks items from the stored order list, lifts
 * lasers and border, and sinks the background. When no DBItem is set, the whiteboard acts as a
 * video overlay, and annotations and z-order are routed to a user and stream instead of being
 * stored as subitems.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

using Xamarin.Forms;

using NGraphics;
using NControl.Abstractions;

using Base;
using Base.Content;

using Vclient;

using Point = NGraphics.Point;
using Size = Xamarin.Forms.Size;
using Color = Xamarin.Forms.Color;
using Font = Xamarin.Forms.Font;


namespace Whiteboard  {

    public class Whiteboard : ContentView, IDisposable {

        //State
        WhiteboardItem borderItem;

        /// <summary>
        /// Opcode of the ThreadMessage raised to listener when the thumbnail title or name is
        /// tapped.
        /// </summary>
        const int WB_CLICKED = 39;
        /// <summary>
        /// Opcode posted from the timer thread back to WakeUp to run the deferred z-order pass.
        /// </summary>
        const int LOAD_Z_ORDER = 12;

        /// <summary>
        /// MessagingCenter message name sent with the tapped annotation as payload when a video
        /// analysis box is tapped.
        /// </summary>
        public const string VideoAnalysisBoxTapped = "VideoAnalysisBoxTapped";
        public object Handler { get; set; }
        public bool IsDisposed { get { return m_isDisposed; } }

        /// <summary>
        /// Latest WB_ZORDER subitem: a count followed by that many subitem GUIDs, in back-to-front
        /// order.
        /// </summary>
        private DBSubItem m_zorderSubitem;

        private RoomClient    m_roomClient;

        /// <summary>
        /// Null means this whiteboard is a video overlay. Annotations then go through
        /// SendVideoAnnotation using the routing ids, not through stored subitems.
        /// </summary>
        public DBItem         m_dbitem;

        bool m_allowInput = true;

        /// <summary>
        /// True from the moment a z-order pass is scheduled until it runs, so a burst of adds
        /// shares one pass.
        /// </summary>
        bool              m_waitingToLoadZorder;

        /// <summary>
        /// Background aspect ratios, width/height and height/width, computed by FindDesktopRatio
        /// and used to letterbox the surface.
        /// </summary>
        double            widthRatio = 1.0;
        double            heightRatio = 1.0;

        bool              m_mirror_annotations = false;

        /// <summary>
        /// One-shot timer for the deferred z-order pass. It is non-null only while a pass is
        /// pending.
        /// </summary>
        Timer             m_timer;
        /// <summary>
        /// Captured in the constructor, so the timer callback can hand work back to the thread that
        /// created the view.
        /// </summary>
        SynchronizationContext m_syncContext;

        /// <summary>
        /// Pixel size of the background image. Size.Zero means no background, so the surface fills
        /// the whole view.
        /// </summary>
        Size              m_backgroundSize = Size.Zero;

        WhiteboardItem    m_backgroundImage;

        /// <summary>
        /// Inner layout holding only WhiteboardItem children. Several loops cast every child to
        /// WhiteboardItem.
        /// </summary>
        public WbSurface  m_surface;

        Color             m_backgroundColor;

        ulong             m_videoRoutingUserId;
        ushort            m_videoRoutingStreamId;

        EditMode          m_editMode;

        Color             m_editingColor = Color.Black;

        WhiteboardItem    m_selectedItem;

        /// <summary>
        /// Start point of the current stroke in surface coordinates. It is converted to thousandths
        /// only when the first move arrives.
        /// </summary>
        Point             m_newAnnotationStartPoint;

        /// <summary>
        /// Transparent touch overlay created on the first drawing mode. It is placed over the
        /// surface with the same bounds and transform.
        /// </summary>
        NControlView      m_drawingSurface;

        /// <summary>
        /// Item being drawn by the current touch gesture. It is null between gestures.
        /// </summary>
        WhiteboardItem    m_newWhiteboardItem;

        ActivityIndicator m_waitIndicator;
        Label             m_nameLabel;
        Button            m_thumbButtonClose;
        StackLayout       m_thumbTitleLayout;
        bool              m_thumbMode;
        bool              m_isDisposed;

        public bool       HasVideoAnalysisAnnotations { get; set; }

        /// <summary>
        /// Edit modes. The upper-case names are aliases with the same values, so either spelling
        /// compares equal.
        /// </summary>
        public enum EditMode {
            None = 0,
            Select,
            Pencil,
            Highlighter,
            Rectangle,
            Oval,
            NONE = None,
            SELECT = Select,
            PENCIL = Pencil,
            HIGHLIGHTER = Highlighter,
            RECTANGLE = Rectangle,
            OVAL = Oval
        }

        public event EventHandler<ThreadMessage> listener;


        /// <summary>
        /// Builds the view tree: an outer AbsoluteLayout holding the surface, the wait indicator
        /// and the thumbnail title, added in that order, so the title is drawn on top. The surface
        /// starts at a 320x240 request until OnSizeAllocated places it.
        /// </summary>
        public Whiteboard(RoomClient roomClient, Color backgroundColor) {
            m_dbitem = null;
            m_roomClient = roomClient;
            m_waitingToLoadZorder = false;
            // Captures the current context. If the view is constructed off a UI thread with no
            // context, it is null and OnTimer posts nothing.
            m_syncContext = SynchronizationContext.Current;
            m_allowInput = true;
            m_mirror_annotations = false;
            m_backgroundColor = backgroundColor;
            m_mirror_annotations = false;
            m_thumbMode = false;
            HasVideoAnalysisAnnotations = false;

            m_surface = new WbSurface(this) {
                BackgroundColor = backgroundColor,
                Padding = new Thickness(0, 0, 0, 0),
                IsClippedToBounds = true,
                WidthRequest = 320,
                HeightRequest = 240,
                InputTransparent = false
            };

            m_waitIndicator = new ActivityIndicator();
            m_waitIndicator.IsRunning = true;
            m_waitIndicator.IsEnabled = true;
            m_waitIndicator.IsVisible = false;
            // X and width are proportional and Y and height are absolute: the indicator is
            // centred, 60% wide and 60 high, at y = 370.
            AbsoluteLayout.SetLayoutBounds(m_waitIndicator, new Rectangle(.5, 370, .6, 60));
            AbsoluteLayout.SetLayoutFlags(m_waitIndicator, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);

            m_nameLabel = new Label() {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                BackgroundColor = Color.FromRgb(245,245,245)
            };

            // Button edge is 64 or 48 depending on platform, forced to 48 on iOS tablets, plus 4
            // for the request.
            double btnSize = DeviceUtils.OnPlatform(64.0, 48.0, 48.0);
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet) {
                btnSize = 48;
            }
            double btnWidth = btnSize + 4;
            double btnHeight = btnSize + 4;
            m_thumbButtonClose = new Button {
                ImageSource = "closeBlack.png",
                WidthRequest = btnWidth,
                HeightRequest = btnHeight,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.FromRgb(245, 245, 245)
            };
            m_thumbButtonClose.Clicked += OnCloseClicked;

            // Blank-text label that fills the row left of the close button, so tapping the empty
            // part of the title bar also counts as a thumbnail tap.
            var titleLbl = new Label() {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                BackgroundColor = Color.Transparent,
                Text = "                ",
            };

            var toprow = new StackLayout() {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Children = {
                    titleLbl,m_thumbButtonClose
                }
            };


            m_thumbTitleLayout = new StackLayout()
            {
                Padding = new Thickness(5, 0, 0, 0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                     toprow, m_nameLabel
                },
                IsVisible = false
            };

            // Taps on either the name or the blank title label raise WB_CLICKED to listener
            // through OnThumbnailClicked.
            m_nameLabel.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(() => {
                    OnThumbnailClicked(null, null);
                })
            });

            titleLbl.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(() => {
                    OnThumbnailClicked(null, null);
                })
            });

            var layout = new AbsoluteLayout { 
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    m_surface, 
                    m_waitIndicator,
                    m_thumbTitleLayout
                }
            };


            Content = layout;
         
        }

        /// <summary>
        /// Asks the room client to set the current content item to Guid.Empty, passing 0 and true.
        /// </summary>
        void OnCloseClicked(object sender, EventArgs e) {
            m_roomClient.SetCurrentContentItem(Guid.Empty, 0, true);
        }


        /// <summary>
        /// The close button is visible only while the room grants CANCLOSE. SetItem calls this when
        /// in thumbnail mode.
        /// </summary>
        public void UpdatePermissions() {
           bool closeVisible = m_roomClient.HaveRoomPermission(Util.RoomPermissions.CANCLOSE);
            m_thumbButtonClose.IsVisible = closeVisible;
        }

    #region IDisposable implementation

        public void Dispose() {
            Dispose(isDisposing:true);
            GC.SuppressFinalize(this);
        }

        ~Whiteboard() {
            DisposeUtils.LogUndisposed(this);
            Dispose(isDisposing:false);
        }

        /// <summary>
        /// Runs once, guarded by m_isDisposed. The finalizer path only sets the flag. The explicit
        /// path also stops any pending z-order timer, then empties the surface and drops it.
        /// OnSizeAllocated and WbSurface check IsDisposed before touching the surface.
        /// </summary>
        protected virtual void Dispose(bool isDisposing) {
            if (!m_isDisposed) {
                m_isDisposed = true;
                if (isDisposing) {
                    if (m_timer != null) {
                        m_timer.Dispose();
                        m_timer = null;
                    }
                    m_surface.Children.Clear();
                    m_surface = null;
                }
            }
        }

        #endregion IDisposable implementation



        /// <summary>
        /// Disabling input also switches to thumbnail mode, and enabling it leaves thumbnail mode.
        /// The flag is pushed to every current item, and later items copy m_allowInput when they
        /// are created.
        /// </summary>
        public void AllowInput(bool allow) {
            this.m_allowInput = allow;
            this.ThumbMode(!this.m_allowInput);
            foreach (var child in m_surface.Children) {
                ((WhiteboardItem)child).AllowInput(allow);
            }
        }

        /// <summary>
        /// The title bar visibility changes only when an item is set. The border follows thumbnail
        /// mode regardless, with failures only logged.
        /// </summary>
        public void ThumbMode(bool isThumbnail) {
            m_thumbMode = isThumbnail;
            if (m_dbitem != null) {
                if (isThumbnail) {
                    m_thumbTitleLayout.IsVisible = true;
                }
                else {
                    m_thumbTitleLayout.IsVisible = false;
                }
            }

            try {
                if (borderItem != null) {
                    borderItem.IsVisible = isThumbnail;
                }
            }
            catch (Exception e) {
                Logger.e(LogCategory.MAIN, e);
            }
        }

        void OnThumbnailClicked(object s, EventArgs e) {
            Logger.DLog("-- Whiteboard OnThumbnailClicked View ---");
            Util.SendNonThreadMessage(new ThreadMessage(WB_CLICKED), listener, this);
        }


        /// <summary>
        /// Stores the flag for items created later and pushes it to every existing item. The
        /// coordinate conversions below read the same flag.
        /// </summary>
        public void MirrorAnnotations(bool mirror){
            m_mirror_annotations = mirror;
            foreach (var child in m_surface.Children) {
                ((WhiteboardItem)child).MirrorAnnotations(mirror);
            }
        }

        /// <summary>
        /// The border ignores input and is hidden by default. It is sized from this view's current
        /// Width and Height, and WbSurface resizes it on each layout.
        /// </summary>
        void addBorderChild() {
            borderItem = new WhiteboardItem(this);
            borderItem.m_allowInput = false;
            borderItem.m_isOutliner = true;
            borderItem.IsVisible = false;
            borderItem.m_annotation.type = AnnotationType.RECTANGLE;
            borderItem.WidthRequest = Width;
            borderItem.HeightRequest = Height;
            borderItem.InputTransparent = true;
            m_surface.Children.Add(borderItem);            
        }


        /// <summary>
        /// Drops the background and all items, including the border, then adds a fresh border. Any
        /// selection, laser or z-order subitem reference is not reset here.
        /// </summary>
        public void Clear() {
            borderItem = null;
            SetBackgroundImage(null);
            m_surface.Children.Clear();
            addBorderChild();
        }

        /// <summary>
        /// Centres the surface, letterboxed to the background aspect ratio when there is one.
        /// Example: a 1280x720 background gives heightRatio 0.5625. In an 800x600 view, 800*0.5625
        /// = 450 is not &gt; 600, so the surface is 800x450 at y = (600-450)/2 = 75. The drawing
        /// overlay gets the same bounds.
        /// </summary>
        protected override void OnSizeAllocated (double width, double height) {

            if (IsDisposed) {
                return;
            }

            base.OnSizeAllocated (width, height);

            double x = 0;
            double y = 0;
            double width2 = width;
            double height2 = height;

            Scale = 1;
            if (m_backgroundSize != Size.Zero) {
                FindDesktopRatio();
                // The full-width surface would be taller than the view, so the height is kept and
                // the width is narrowed instead.
                if(width * heightRatio > height) {  // => ビューの幅をはみ出す                              
                    width2 = height * widthRatio ;
                } else {
                    height2 = width * heightRatio;
                }
            }

            x = (width  - width2)  / 2.0f;
            y = (height - height2) / 2.0f;

            var layoutBounds = new Rectangle(x, y, width2, height2);

            if (m_surface != null) {
                AbsoluteLayout.SetLayoutBounds(m_surface, layoutBounds);
            }

            if (m_drawingSurface != null) {
                AbsoluteLayout.SetLayoutFlags(m_drawingSurface, AbsoluteLayoutFlags.None);
                AbsoluteLayout.SetLayoutBounds(m_drawingSurface, layoutBounds);
            }


            // The title bar is a fixed 70 high across the full width, laid out only in thumbnail
            // mode.
            if (m_thumbMode) {
                var titleBounds = new Rectangle(0, 0, width, 70);
                AbsoluteLayout.SetLayoutBounds(m_thumbTitleLayout, titleBounds);
            }

        }

        /// <summary>
        /// Computes width/height and height/width from the background size. Each dimension is first
        /// raised to at least 640x480, so a 320x200 image is treated as 640x480, giving ratio 4/3.
        /// Scale is reset to 1 in that case and capped at 3.
        /// </summary>
        void FindDesktopRatio() {
            if (m_backgroundSize == Size.Zero) {
                Scale = 1;
                widthRatio = 1.0;
                heightRatio = 1.0;
                return;
            }

            double w = m_backgroundSize.Width;
            double h = m_backgroundSize.Height;

            if (w < 640 || h < 480) {               
                if (w < 640) {
                    w = 640;
                }
                if (h < 480) {
                    h = 480;
                }
                Scale = 1;
            }

            if (Scale > 3) {
                Scale = 3;
            }
                    
            widthRatio  = (float)w / (float)h;
            heightRatio = (float)h / (float)w;
        }


        /// <summary>
        /// Must be given a non-null item, because its name is read before Clear. It wipes all
        /// items, so subitems are expected to be loaded again afterwards.
        /// </summary>
        public void SetItem(DBItem dbitem) {
            m_dbitem = dbitem;
            m_nameLabel.Text = m_dbitem.name;
            Clear();
            if (m_thumbMode) {
                this.UpdatePermissions();
                m_thumbTitleLayout.IsVisible = true;
            }
        }

        public DBItem GetItem() {
            return m_dbitem;
        }

        /// <summary>
        /// Returns Guid.Empty for the video overlay case, when no item is set.
        /// </summary>
        public Guid GetItemId() {
            if (m_dbitem != null) {
                return m_dbitem.itemID;
            } else {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Replaces the background item. With data, the surface turns black, and a non-interactive
        /// IMAGE item is added and filled through LoadDataForWBitem, which also records the image
        /// size. With null, the configured color and the border come back. m_backgroundSize is
        /// reset first, so layout falls back to full view until a size is known.
        /// </summary>
        public void SetBackgroundImage(DBData dbdata) {
            m_backgroundSize = Size.Zero;
            
            if (m_backgroundImage != null) {
                m_surface.Children.Remove(m_backgroundImage);
                m_backgroundImage = null;
            }

            if (dbdata != null){
                m_surface.BackgroundColor = Color.Black;

                m_backgroundImage = new WhiteboardItem(this);
                m_backgroundImage.m_allowInput = false;
                m_backgroundImage.m_isBackground = true;
                m_backgroundImage.m_annotation.type = AnnotationType.IMAGE;
                m_backgroundImage.m_annotation.dataId = dbdata.dataID;
                m_backgroundImage.m_annotation.dataSize = dbdata.size;

                m_surface.Children.Add(m_backgroundImage);

                LoadDataForWBitem(dbdata, m_backgroundImage);
                if (borderItem != null) {
                    borderItem.IsVisible = false;
                }
            } else {
                m_surface.BackgroundColor = m_backgroundColor;
                if (borderItem != null) {
                    borderItem.IsVisible = true;
                }
            }
        }


        /// <summary>
        /// Removes the item with this subitem id, clearing the selection first if it points at that
        /// item. If no item matches and the id is the stored z-order subitem, that order list is
        /// forgotten.
        /// </summary>
        public void DeleteSubitem(Guid subitemId) {

            if (m_selectedItem != null && m_selectedItem.m_annotation.m_subitemId == subitemId) {
                m_selectedItem = null;
            }

            WhiteboardItem wbItem = ItemFromId(subitemId);
            if (wbItem != null) {
                m_surface.Children.Remove(wbItem);
            }
            else {
                if (m_zorderSubitem != null) {
                    if (subitemId == m_zorderSubitem.subitemID) {
                        m_zorderSubitem = null;
                    }
                }
            }
        }

        /// <summary>
        /// Attaches arriving data to the first item whose annotation references that data id. Data
        /// with no matching item is ignored.
        /// </summary>
        public void LoadData(DBData dbdata) {
            WhiteboardItem wbItem = ItemFromDataId(dbdata.dataID);
            if (wbItem != null) {
                LoadDataForWBitem(dbdata, wbItem);
            }

        }


        /// <summary>
        /// Coordinates (-1, -1) remove the owner's laser. Otherwise the owner's laser item is found
        /// or created, red and non-interactive, raised to the top, then moved. The type argument is
        /// not used here.
        /// </summary>
        public void OnLaserPointer(ulong laserOwner, int x, int y, int type, bool percentage) {

            if (x == -1 && y == -1) {
                DeleteLaser(laserOwner);
                return;
            }

            WhiteboardItem wbItem = FindLaserOwner(laserOwner);
            if (wbItem == null) {
                wbItem = new WhiteboardItem(this);
                wbItem.laserId = laserOwner;
                wbItem.m_allowInput = false;

                wbItem.m_mirror_annotations = m_mirror_annotations;
                wbItem.m_annotation.type = AnnotationType.LASERPOINTER;
                wbItem.m_annotation.r = 255;
                wbItem.m_annotation.g = 0;
                wbItem.m_annotation.b = 0;           
                m_surface.Children.Add(wbItem);
                m_surface.RaiseChild(wbItem);
            }

            wbItem.SetLaserPosition(x, y, percentage);
            wbItem.LayoutFromAnnoationData();
        }


        /// <summary>
        /// Adds or replaces a video overlay annotation by subitem id. It takes the annotation
        /// object itself, not a copy, and it schedules a z-order pass.
        /// </summary>
        public void AddVideoAnnotation(Annotation a) {
            WhiteboardItem wbItem = ItemFromId(a.m_subitemId);
            if (wbItem == null) {
                wbItem = new WhiteboardItem(this);
            }

            wbItem.m_allowInput = m_allowInput;
            wbItem.m_mirror_annotations = m_mirror_annotations;
            wbItem.m_annotation = a;
                    
            // Plain-text annotation drawn 6 points larger than its stored size. Its preferred size
            // is measured with the ITextBounds service, wrapped at this view's Width.
            if(wbItem.m_annotation.type == AnnotationType.TEXT) {
                double red   = wbItem.m_annotation.r / 255.0;
                double green = wbItem.m_annotation.g / 255.0;
                double blue  = wbItem.m_annotation.b / 255.0;
                Color newColor = Color.FromRgb(red, green, blue);
                wbItem.Content = new Label() {
                    Text = wbItem.m_annotation.plainText,
                    TextColor = newColor,
                    FontFamily = wbItem.m_annotation.fontFamily,
                    FontSize = wbItem.m_annotation.fontPointSize+6 ,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                };
                wbItem.IsClippedToBounds = true;
                Font fnt;
                fnt = new Font();
                fnt = fnt.WithSize(wbItem.m_annotation.fontPointSize+6);
                var size2 = DependencyService.Get<ITextBounds>().GetSize(
                        wbItem.m_annotation.plainText,
                        fnt,
                        Width);
                wbItem.m_annotation.preferredWidth = size2.Width;
                wbItem.m_annotation.preferredHeight = size2.Height;
            }

            if (!m_surface.Children.Contains(wbItem)) {
                m_surface.Children.Add(wbItem);
            }
            wbItem.LayoutFromAnnoationData();

            if (!m_waitingToLoadZorder) {
                delayLoadZorder();
            }
        }

        /// <summary>
        /// Routes a room subitem. WB_ZORDER subitems are stored for the next z-order pass.
        /// ANNOTATION subitems create or update an item by subitem id. Any other type only
        /// schedules the pass.
        /// </summary>
        public void LoadSubitem(DBSubItem subitem, bool _new) {
            if (subitem.type == CONTENT_TYPE.WB_ZORDER) {
                m_zorderSubitem = subitem;
            }
            else if (subitem.type == CONTENT_TYPE.ANNOTATION) {
                 bool reNew = false;
                //ミラーモードだったら描画もミラーモードにしないとダメ。
                WhiteboardItem wbItem = ItemFromId(subitem.subitemID);
                if (wbItem == null) {
                    wbItem = new WhiteboardItem(this);
                    wbItem.m_allowInput = m_allowInput;
                    wbItem.m_mirror_annotations = m_mirror_annotations;
                    m_surface.Children.Add(wbItem);
                }
                else {
                    reNew = true;
                }

                ObjectMsg msg = new ObjectMsg(subitem.blob, subitem.blob.Length);
                // When a freshly added subitem already has an item, the item's in-memory
                // annotation is kept and the blob is not parsed again. Ids, data id and size are
                // still copied below.
                if (!(_new && reNew)) {
                    wbItem.m_annotation.recv(msg);
                }

                wbItem.m_annotation.m_subitemId = subitem.subitemID;
                wbItem.m_annotation.dataId = subitem.dataID;
                wbItem.m_annotation.dataSize = subitem.dataSize;

                // A pinned annotation pointing at the whiteboard's own data becomes a background
                // item. It ignores input and is sunk by LoadZorder. Any other data-bearing
                // annotation gets normal input.
                if (subitem.dataID != Guid.Empty) {
                    if (m_dbitem != null) {
                        if (subitem.dataID == m_dbitem.dataID && wbItem.m_annotation.pinned) {
                            // at least one annotation points to the
                            // whiteboard's item. Backgrorund items don't
                            // receive gesture events
                            wbItem.m_allowInput = false;
                            wbItem.m_isBackground = true;
                            wbItem.m_mirror_annotations = m_mirror_annotations;
                        }
                        else {
                            wbItem.m_allowInput = m_allowInput;
                            wbItem.m_isBackground = false;
                            wbItem.m_mirror_annotations = m_mirror_annotations;
                        }
                    }
                }

                // Text is rendered as HTML from ModifiedHtml. Tablets use the Micro named size
                // instead of the stored point size.
                if (wbItem.m_annotation.type == AnnotationType.TEXT) {
                    double red   = wbItem.m_annotation.r / 255.0;
                    double green = wbItem.m_annotation.g / 255.0;
                    double blue  = wbItem.m_annotation.b / 255.0;
                    Color newColor = Color.FromRgb(red, green, blue);
                    string htmlText =  wbItem.m_annotation.ModifiedHtml();
                    wbItem.Content = new Label() {
                         TextType = TextType.Html,
                         Text = htmlText,
                        TextColor = newColor,
                         FontFamily = wbItem.m_annotation.fontFamily,
                        FontSize = Device.Idiom == TargetIdiom.Tablet ? Device.GetNamedSize(NamedSize.Micro, typeof(Label)) : wbItem.m_annotation.fontPointSize,
                        HorizontalOptions   = LayoutOptions.Fill,
                        VerticalOptions     = LayoutOptions.Fill,
                        LineBreakMode       = LineBreakMode.WordWrap
                        
                    };

                    wbItem.IsClippedToBounds = true;
                }
                else if (_new) {
                    DBData dbdata = null;
                    if (subitem.dataID != Guid.Empty) {
                        if (m_roomClient != null) {
                            dbdata = m_roomClient.GetData(subitem.dataID, CONTENT_TYPE.IMAGE, true);
                        }
                    }
                    if (dbdata != null) {
                        LoadDataForWBitem(dbdata, wbItem);
                        dbdata = null;
                    }
                }

                wbItem.LayoutFromAnnoationData();
            }

            if (!m_waitingToLoadZorder) {
                delayLoadZorder();
            }
        }

        /// <summary>
        /// The first call starts a 500 ms one-shot timer. Calls while a pass is pending only set
        /// the flag, so many adds in a burst yield one pass.
        /// </summary>
        void delayLoadZorder() {
            m_waitingToLoadZorder = true;
            if (m_timer == null) {
                TimerCallback timerCallback = new TimerCallback(OnTimer);
                m_timer = new Timer(timerCallback, this, 500, Timeout.Infinite);
            }               
        }

        /// <summary>
        /// Runs on a thread-pool thread. It only posts the LOAD_Z_ORDER message to the captured
        /// context, so WakeUp runs on the creating thread.
        /// </summary>
        static void OnTimer(object state){
            Whiteboard wb = (Whiteboard)state;
            var msg = new ThreadMessage(LOAD_Z_ORDER);
            if (wb.m_syncContext != null && !wb.IsDisposed){
                wb.m_syncContext.Post(wb.WakeUp, msg);
            }
        }

        /// <summary>
        /// Runs the deferred pass. It releases the timer so the next add can schedule again,
        /// restacks items unless video analysis annotations are present, and re-adds the border at
        /// the end of the child list. It then sinks the background image last, so it ends up below
        /// everything.
        /// </summary>
        public void WakeUp(object state){            
            if (IsDisposed){
                return;
            }

            if (((ThreadMessage)state).m_opcode == LOAD_Z_ORDER){               
                if (m_timer != null) {
                    m_timer.Dispose();
                    m_timer = null;
                }
                if (!HasVideoAnalysisAnnotations){
                   LoadZorder();
                   BringLasersToFront();
                }

                if (borderItem != null) {                    
                    m_surface.Children.Remove(borderItem);
                    addBorderChild();
                }

                m_waitingToLoadZorder = false;
                if (m_backgroundImage != null) {
                    m_surface.LowerChild(m_backgroundImage);
                }
            }
        }

        /// <summary>
        /// Parses the stored order list (an Int32 count, then GUIDs) and raises each listed item in
        /// list order, so the last GUID ends on top. Background items are lowered instead. Unknown
        /// ids are skipped, and an invalid blob gives an empty list.
        /// </summary>
        public void LoadZorder() {
            m_waitingToLoadZorder = false;
            if (m_zorderSubitem == null) {
                return;
            }

            if (m_zorderSubitem.size < 1 || m_zorderSubitem.blob == null) {
                return;
            }
                
            List<Guid> idList = new List<Guid>();

            ObjectMsg msg = new ObjectMsg(m_zorderSubitem.blob, m_zorderSubitem.blob.Length);
            if (msg.Valid) {
                int count= msg.ReadInt32();
                for (int i=0; i<count; i++) {
                    Guid subitemId = msg.ReadGuid();
                    idList.Add(subitemId);
                }
            }

            var len = idList.Count;
            for (var i=0; i<len; i++) {
                var subitemId = idList[i];
                WhiteboardItem wbItem = ItemFromId(subitemId);
                if (wbItem != null) {
                    if (wbItem.m_isBackground) {
                        m_surface.LowerChild(wbItem); // to send it to back - just in case
                    }
                    else {
                        m_surface.RaiseChild(wbItem);
                    }
                }
            }

            if (m_backgroundImage != null) {
                m_surface.LowerChild(m_backgroundImage);
            }
        }

        /// <summary>
        /// Only acts on IMAGE items with a non-empty blob. For the background item, it records the
        /// image size through IImageSize when the width is positive, which drives the letterboxing
        /// in OnSizeAllocated.
        /// </summary>
        private void LoadDataForWBitem(DBData _data, WhiteboardItem wbItem) {

            if (wbItem.m_annotation.type == AnnotationType.IMAGE
                && _data.size > 0 && _data.blob != null) {
                
                if (wbItem.m_isBackground) {
                    m_backgroundSize = Size.Zero;
                    m_surface.BackgroundColor = Color.Black;

                    var imgSize = DependencyService.Get<IImageSize>();
                    if (imgSize != null) {
                        Size imgRes = imgSize.GetSize(_data.blob);
                        if (imgRes.Width > 0) {
                            m_backgroundSize = imgRes;
                        }
                    }
                }

                wbItem.m_annotation.dataId = _data.dataID;
                wbItem.m_annotation.dataSize = _data.size;
                wbItem.m_annotation.type = AnnotationType.IMAGE;
                var image = new Image() {
                    Aspect = Aspect.AspectFit
                };
                // The factory returns a new MemoryStream over the blob on each call, so the image
                // source can be read more than once.
                image.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(_data.blob));
                wbItem.SetImage(image);
            }
        }


        /// <summary>
        /// Items with a non-zero laserId are collected first and raised afterwards, so the child
        /// list is not changed while it is being enumerated.
        /// </summary>
        void BringLasersToFront() {
            List<WhiteboardItem> laserList = new List<WhiteboardItem>();
            foreach (WhiteboardItem wbItem in m_surface.Children) {
                if (wbItem.laserId > 0) {
                    laserList.Add(wbItem);
                }
            }
            foreach (var wbItem in laserList) {
                m_surface.RaiseChild(wbItem);
            }
            laserList = null;
        }

        WhiteboardItem FindLaserOwner(ulong laserOwner) {
            foreach (WhiteboardItem item in m_surface.Children) {
                if (item.laserId == laserOwner) {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the first match and returns at once, so enumeration stops before the modified
        /// collection is iterated again.
        /// </summary>
        void DeleteLaser(ulong laserOwner) {
            foreach (WhiteboardItem item in m_surface.Children) {
                if (item.laserId == laserOwner) {
                    m_surface.Children.Remove(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Linear search. Items without a subitem id have Guid.Empty, so a Guid.Empty query returns
        /// the first such item, such as the border.
        /// </summary>
        WhiteboardItem ItemFromId(Guid subitemId) {
            foreach (WhiteboardItem item in m_surface.Children) {
                if (item.m_annotation.m_subitemId == subitemId) {
                    return item;
                }
            }
            return null;
        }

        WhiteboardItem ItemFromDataId(Guid dataId) {
            foreach (WhiteboardItem item in m_surface.Children) {
                if (item.m_annotation.dataId == dataId) {
                    return item;
                }
            }
            return null;
        }


        //コンバートを共通処理に。
        public void PercentToSurface(ref Xamarin.Forms.Point _pt) {
            var x = _pt.X / 1000.0;
            var y = _pt.Y / 1000.0;
            if (m_mirror_annotations) {
                x = 1 - x;
            }
            var _x = x * m_surface.Width;
            var _y = y * m_surface.Height;
            _pt.X = _x;
            _pt.Y = _y;
        }

        /// <summary>
        /// Inverse of PercentToSurface: surface pixels to thousandths with the same mirroring. It
        /// leaves the point untouched while this view has zero size.
        /// </summary>
        public void SurfaceToPercent(ref Point _pt) {
            if (Width == 0 || Height == 0) {
                return;
            }
            var _x = _pt.X;
            var _y = _pt.Y;

            var x = _x / m_surface.Width;
            var y = _y / m_surface.Height;

            if (m_mirror_annotations) {
                x = 1-x;
            }

            _pt.X = x * 1000.0;
            _pt.Y = y * 1000.0;
        }

        public void SetVideoRoutingInfo(ulong userId, ushort streamId) {
            m_videoRoutingUserId = userId;
            m_videoRoutingStreamId = streamId;
        }

        public void GetVideoRoutingInfo(out ulong userId, out ushort streamId) {
            userId = m_videoRoutingUserId;
            streamId = m_videoRoutingStreamId;
        }

        // When DBITem is null, the whiteboard is the video.  No server storage.
        public void SendUpdateAnnotation(Annotation annotation, bool storeit) {
            if (m_dbitem == null) {
                m_roomClient.SendVideoAnnotation(annotation, m_videoRoutingUserId, m_videoRoutingStreamId);
            } else {
                var msg = new ObjectMsg(OpMessage.OP_VIDEO_ANNOTATION);
                annotation.send(msg);
                msg.FinishSend();
                int msg_length = 0;
                byte[] blob = msg.ToByteArray(out msg_length);
                DBSubItem subitem = new DBSubItem(annotation.m_subitemId, m_dbitem.itemID, m_roomClient.roomId,
                    CONTENT_TYPE.ANNOTATION, blob, msg_length, annotation.dataId, annotation.dataSize);
                m_roomClient.ModifySubItem(subitem, storeit);
            }
        }

        /// <summary>
        /// Waiting mode shows a black surface with a spinner. Leaving it restores the configured
        /// color, even if a background image had set black.
        /// </summary>
        public void SetWaitingMode(bool isWaiting) {
            if (m_surface != null) {
                m_surface.BackgroundColor = isWaiting ? Color.Black : m_backgroundColor;
            }

            m_waitIndicator.IsVisible = isWaiting;
        }


        /// <summary>
        /// Acts only on a real mode change, and it always drops the selection. Drawing modes show
        /// the overlay on top with the surface's current transform. Other modes hide it and push it
        /// to the back, so taps reach the items.
        /// </summary>
        public void SetEditMode(EditMode mode) {
            Logger.DLog("Whiteboard.SetEditMode() - mode = {0}, m_editMode = {1}", mode, m_editMode);
            if (m_editMode != mode) {
                m_editMode = mode;
                ClearSelection();

                if (   m_editMode == EditMode.Pencil 
                    || m_editMode == EditMode.Highlighter
                    || m_editMode == EditMode.Rectangle
                    || m_editMode == EditMode.Oval) {

                    if (m_drawingSurface == null) {

                        m_drawingSurface = new NControlView();
                        AbsoluteLayout.SetLayoutFlags(m_drawingSurface, AbsoluteLayoutFlags.None);
                        AbsoluteLayout.SetLayoutBounds(m_drawingSurface, m_surface.Bounds);
                        ((AbsoluteLayout) Content).Children.Add(m_drawingSurface);

                        m_drawingSurface.OnTouchesBegan     += OnDrawingSurfaceTouchesBegan;
                        m_drawingSurface.OnTouchesCancelled += OnDrawingSurfaceTouchesCancelled;
                        m_drawingSurface.OnTouchesEnded     += OnDrawingSurfaceTouchesEnded;
                        m_drawingSurface.OnTouchesMoved     += OnDrawingSurfaceTouchesMoved;
                    
                    } else {
                        m_drawingSurface.IsVisible = true;
                        ((AbsoluteLayout) Content).RaiseChild(m_drawingSurface);
                    }

                    m_drawingSurface.AnchorX = m_surface.AnchorX;
                    m_drawingSurface.AnchorY = m_surface.AnchorY;
                    m_drawingSurface.Scale = m_surface.Scale;
                    m_drawingSurface.TranslationX = m_surface.TranslationX;
                    m_drawingSurface.TranslationY = m_surface.TranslationY;

                } else {
                    if (m_drawingSurface != null) {
                        m_drawingSurface.IsVisible = false;
                        ((AbsoluteLayout) Content).LowerChild(m_drawingSurface);
                    }
                }
            }
        }

        /// <summary>
        /// Only the start point is stored here. The annotation is created on the first move, so a
        /// tap without movement draws nothing.
        /// </summary>
        void OnDrawingSurfaceTouchesBegan(object sender, IEnumerable<Point> e) {
            if (AnnotationTypeFromEditMode() != AnnotationType.NONE) {
                m_newAnnotationStartPoint = e.LastOrDefault();
            }
        }

        /// <summary>
        /// The first move creates the annotation from start and current points, in thousandths. It
        /// is sent and loaded locally through LoadAndSendNewAnnotation, the z-order is published,
        /// and the resulting item is looked up. Later moves extend or reshape it and send unstored
        /// updates.
        /// </summary>
        void OnDrawingSurfaceTouchesMoved(object sender, IEnumerable<Point> e) {
            if (AnnotationTypeFromEditMode() != AnnotationType.NONE) {
                Point newAnnotationEndPoint = e.LastOrDefault();
                SurfaceToPercent(ref newAnnotationEndPoint);
                if (m_newWhiteboardItem == null) {
                
                    Annotation annot = new Annotation();
                    annot.m_subitemId = Guid.NewGuid();
                    annot.type = AnnotationTypeFromEditMode();
                    // Color channels are 0 to 1 and truncated to bytes: 1.0 gives 255, and 0.5
                    // gives 127.
                    annot.r = (byte)(m_editingColor.R * 255.0);
                    annot.g = (byte)(m_editingColor.G * 255.0);
                    annot.b = (byte)(m_editingColor.B * 255.0);

                    annot.points.Clear();
                    var pas = m_newAnnotationStartPoint;
                    SurfaceToPercent(ref pas);
                    annot.points.Add (ToMyPoint(pas));
                    annot.points.Add (ToMyPoint(newAnnotationEndPoint));

                    LoadAndSendNewAnnotation(annot);
                    SendZorder();

                    m_newWhiteboardItem = ItemFromId(annot.m_subitemId);

                } else {
                    // Pencil and highlight strokes keep every point. Rectangles and ovals keep two
                    // points by replacing the last one: [start, e1] then a move to e2 gives
                    // [start, e2].
                    if (m_newWhiteboardItem.m_annotation.type == AnnotationType.PENCIL || m_newWhiteboardItem.m_annotation.type == AnnotationType.HIGHLIGHT) {
                        m_newWhiteboardItem.m_annotation.points.Add (ToMyPoint(newAnnotationEndPoint));
                    } else {
                        var ptCnt = m_newWhiteboardItem.m_annotation.points.Count;
                        
                        if (ptCnt > 1) {
                            m_newWhiteboardItem.m_annotation.points.RemoveRange (ptCnt-1, 1);
                        }

                        m_newWhiteboardItem.m_annotation.points.Add (ToMyPoint(newAnnotationEndPoint));
                    }
                    m_newWhiteboardItem.LayoutFromAnnoationData();

                    SendUpdateAnnotation(m_newWhiteboardItem.m_annotation, false);

                }
            }
        }

        public MyPoint ToMyPoint(Point npoint) {
            return new MyPoint(npoint.X, npoint.Y);
        }

        /// <summary>
        /// Gesture end sends the final annotation with storeit true, then forgets it, so the next
        /// move starts a new annotation.
        /// </summary>
        void OnDrawingSurfaceTouchesEnded(object sender, IEnumerable<Point> e) {
            if (m_newWhiteboardItem != null) {
                SendUpdateAnnotation(m_newWhiteboardItem.m_annotation, true);
            }
            m_newWhiteboardItem = null;
        }

        /// <summary>
        /// A cancelled gesture is stored the same way as an ended one, so a partial stroke is kept.
        /// </summary>
        void OnDrawingSurfaceTouchesCancelled(object sender, IEnumerable<Point> e) {
            if (m_newWhiteboardItem != null) {
                SendUpdateAnnotation(m_newWhiteboardItem.m_annotation, true);
            }
            m_newWhiteboardItem = null;
        }

        public EditMode GetEditMode() {
            return m_editMode;
        }

        /// <summary>
        /// Sets the color for new strokes and, if an item is selected, recolors it at once using
        /// the same truncation to bytes as new strokes.
        /// </summary>
        public void SetEditColor(Color newColor) {
            Logger.DLog("Whiteboard.SetEditColor() - new Color = {0}", newColor);
            m_editingColor = newColor;
            if (m_selectedItem != null) {
                byte red   = (byte)(newColor.R * 255.0); 
                byte green = (byte)(newColor.G * 255.0);
                byte blue  = (byte)(newColor.B * 255.0);
                Logger.DLog("Whiteboard.SetEditColor() - rgb = {0}, {1}, {2}", red, green, blue);
                    m_selectedItem.SetRgbColor(red, green, blue);
            }
        }

        public Guid GetSelectedSubitemId() {
            if (m_selectedItem != null) {
                return m_selectedItem.m_annotation.m_subitemId;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Video analysis boxes always raise VideoAnalysisBoxTapped, whatever the mode. Other items
        /// are selected only in Select mode, replacing any earlier selection.
        /// </summary>
        public void WhiteboardItemTapped(WhiteboardItem wbi) {
            Logger.DLog("Whiteboard.WhiteboardItemTapped(): m_editMode = {0}, wbi.m_annotation.type = {1}", m_editMode, wbi.m_annotation.type);
            if (wbi.m_annotation.type == AnnotationType.VIDEO_ANALYSIS_BOX) {
                // special handling.  This annotation represents a face recognition box
                // drawn on the video by the video analysis feature
                MessagingCenter.Send(this, VideoAnalysisBoxTapped, wbi.m_annotation);
            } else {
                if (m_editMode == EditMode.Select) {
                    if (m_selectedItem != null && m_selectedItem != wbi) {
                        ClearSelection();
                    }
                    m_selectedItem = wbi;
                    m_selectedItem.SetSelect(true);
                }
            }
        }

        private void ClearSelection() {
            if (m_selectedItem != null) {
                    Logger.DLog("Whiteboard.ClearSelection(): deselect subitem id = {0}", m_selectedItem.m_annotation.m_subitemId);
                    m_selectedItem.SetSelect(false);
                    m_selectedItem = null;
            }
        }

        /// <summary>
        /// For a video overlay, the annotation is sent to the routing target and added locally. For
        /// a stored item, it is serialized, sent to the server as a new subitem, and loaded with
        /// _new = true so an item exists before the caller looks it up.
        /// </summary>
        private void LoadAndSendNewAnnotation(Annotation annotation) {
            Logger.DLog("Whiteboard.LoadAndSendNewAnnotation(): m_subitemId = {0}", annotation.m_subitemId);
            if (m_dbitem == null) {

                // item is null - this whiteboard *is* the video.
                Logger.DLog("Whiteboard.LoadAndSendNewAnnotation(): send to video, uid = {0}, streamId = {1}", m_videoRoutingUserId, m_videoRoutingStreamId);
                m_roomClient.SendVideoAnnotation (annotation, m_videoRoutingUserId, m_videoRoutingStreamId);

                Logger.DLog("Whiteboard.LoadAndSendNewAnnotation(): add new annotation to video");
                AddVideoAnnotation(annotation);
            } else {
            
                // server item
                var msg = new ObjectMsg (OpMessage.OP_VIDEO_ANNOTATION);
                annotation.send (msg);
                msg.FinishSend ();
                int msg_length = 0;
                byte[] blob = msg.ToByteArray (out msg_length);
                DBSubItem subitem = new DBSubItem(annotation.m_subitemId, m_dbitem.itemID, m_roomClient.roomId, 
                        CONTENT_TYPE.ANNOTATION, blob, msg_length, annotation.dataId, annotation.dataSize);

                Logger.DLog("Whiteboard.LoadAndSendNewAnnotation(): send add subitem to server, subitemId = {0}", annotation.m_subitemId);
                m_roomClient.Send_AddContentSubitem(subitem); // to the server
                LoadSubitem(subitem, true); // back to the whiteboard
            }
        }

        /// <summary>
        /// Publishes the current child order of all items that have a subitem id, but only when
        /// there are at least two. A video overlay sends it with empty ids by routing target. A
        /// stored item modifies the known z-order subitem or adds one with a new GUID, and
        /// remembers it for later calls.
        /// </summary>
        private void SendZorder() {
            Logger.DLog("Whiteboard.SendZorder()");
            List<Guid> zList = new List<Guid>();
            foreach (WhiteboardItem item in m_surface.Children) {
                if (item.m_annotation.m_subitemId != Guid.Empty) {
                    Logger.DLog("Whiteboard.SendZorder(): add item [{0}]", item.m_annotation.m_subitemId);
                    zList.Add (item.m_annotation.m_subitemId);
                }
            }
            if (zList.Count > 1) {
                var msg = new ObjectMsg(OpMessage.OP_VIDEO_ZORDER);
                msg.SendInt32(zList.Count);

                foreach (var item in zList) {
                    msg.SendGuid(item);
                }
                msg.FinishSend();
                int msg_length = 0;
                byte[] blob = msg.ToByteArray(out msg_length);

                if (m_dbitem == null) {

                    Logger.DLog("Whiteboard.SendZorder(): send VIDEO Z Order, uid = {0}, streamId = {1}", m_videoRoutingUserId, m_videoRoutingStreamId);
                    DBSubItem subitem = new DBSubItem(Guid.Empty, Guid.Empty, m_roomClient.roomId,
                                CONTENT_TYPE.WB_ZORDER, blob, msg_length);
                    m_roomClient.Send_VideoZOrder (m_videoRoutingUserId, m_videoRoutingStreamId, subitem);
                } else {
                    DBSubItem subitem = new DBSubItem((m_zorderSubitem == null) ? Guid.NewGuid() : m_zorderSubitem.subitemID,
                        m_dbitem.itemID, m_roomClient.roomId, CONTENT_TYPE.WB_ZORDER, blob, msg_length);

                    if (m_zorderSubitem != null) {
                        Logger.DLog("Whiteboard.SendZorder(): send MODIFY z order subitemId = {0}", subitem.subitemID);
                        m_roomClient.ModifySubItem(subitem, true);
                    }
                    else {
                        Logger.DLog("Whiteboard.SendZorder(): send ADD z order subitemId = {0}", subitem.subitemID);
                        m_roomClient.Send_AddContentSubitem(subitem);
                    }
                    m_zorderSubitem = subitem;
                }

            }

        }

        /// <summary>
        /// Maps drawing modes to annotation types. None and Select give NONE, which makes the touch
        /// handlers ignore input.
        /// </summary>
        private AnnotationType AnnotationTypeFromEditMode() {
            AnnotationType type = AnnotationType.NONE;
            switch (m_editMode) {
            case EditMode.Pencil:
                type = AnnotationType.PENCIL;
                break;
            case EditMode.Highlighter:
                type = AnnotationType.HIGHLIGHT;
                break;
            case EditMode.Rectangle:
                type = AnnotationType.RECTANGLE;
                break;
            case EditMode.Oval:
                type = AnnotationType.OVAL;
                break;
            default:
                type = AnnotationType.NONE;
                break;
            }
            return type;
        }

        /// <summary>
        /// A tap on empty whiteboard space in Select mode deselects.
        /// </summary>
        public void OnTapped() {
            Logger.DLog("Whiteboard.OnTapped(): m_editMode = {0}", m_editMode);
            if (m_editMode == EditMode.Select) {
                ClearSelection();
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift indices that are still to be visited.
        /// </summary>
        public void ClearVideoAnalysisAnnotations() {
            Logger.DLog("Whitebord.ClearVideoAnalysisAnnotations()");
            for (var i = m_surface.Children.Count-1; i >= 0; i--) {
                WhiteboardItem wbItem = m_surface.Children[i] as WhiteboardItem;
                if (wbItem != null && wbItem.m_annotation.type == AnnotationType.VIDEO_ANALYSIS_BOX) {
                    m_surface.Children.RemoveAt (i);
                }
            }
        }


        /// <summary>
        /// Requires an item to be set. It renames the local DBItem and the title label only.
        /// </summary>
        public void SetName(string name) {
            m_dbitem.name = name;
            m_nameLabel.Text = name;
        }

        /// <summary>
        /// Surface that re-lays out every item from its annotation data on each resize, so
        /// annotation coordinates in thousandths follow the new size. The border is stretched to
        /// the new bounds.
        /// </summary>
        public class WbSurface : AbsoluteLayout {
            private Whiteboard wb;
            public WbSurface(Whiteboard aWb) {
                wb = aWb;
            }
            protected override void OnSizeAllocated(double width, double height) {
                if (wb.IsDisposed) {
                    return;
                }
                base.OnSizeAllocated(width, height);
                foreach (var item in Children) {
                    ((WhiteboardItem)item).LayoutFromAnnoationData();
                }
                if (wb.borderItem != null) {                    
                    wb.borderItem.WidthRequest  = Width;
                    wb.borderItem.HeightRequest = Height;
                }
            }
        }
    }
}
