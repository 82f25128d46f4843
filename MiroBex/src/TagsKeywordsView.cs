/*
 * Shows a modal overlay for viewing and editing the search tags (key/value pairs) and keywords of
 * one content item, and collects the edits for a single save when the overlay is closed. SetItem
 * selects the item and reads the room permissions, OnSearchTagsResult supplies the current tags
 * and keywords, and UpdateUI rebuilds the tappable chips from them. Tapping a chip copies it into
 * an editor row; the check button adds or replaces an entry in m_tagPairs or m_keywords and adds a
 * chip, and delete buttons remove both the entry and the chip. Each add or delete raises
 * m_isSearchTagsModified, so OnCloseClicked asks whether to send the whole collections back
 * through the room client. On phones the two sections collapse against each other in landscape so
 * that only one is expanded.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Vclient;

namespace MiroBex
{
    public class TagsKeywordsView : ContentView
    {
        /// <summary>
        /// Character limits handed to the Entry controls' MaxLength, so typed text is cut off at
        /// these lengths before it reaches the tag or keyword collections.
        /// </summary>
        private const int MAX_LEN_TAG_NAME = 20;
        private const int MAX_LEN_TAG_VALUE = 50;
        private const int MAX_LEN_KEYWORD_VALUE = 50;
        /// <summary>
        /// Starts true and is set false only by DisallowModifyTags; nothing in this class sets it
        /// back. It gates the editor rows and the delete buttons on the chips.
        /// </summary>
        private bool m_hasUserPermissionToModifyTags = true;

        /// <summary>
        /// Accent green used for enabled check buttons and the divider; m_colorDisabled replaces it
        /// (and the red of cancel buttons) whenever a button is disabled.
        /// </summary>
        private readonly Color m_draroroGreen = Color.FromRgb(1, 169, 130);
        private readonly Color m_colorDisabled = Color.Gray;

        private RoomPage m_roomPage;
        private RoomClient m_roomClient;

        /// <summary>
        /// Item whose tags are being edited; set by SetItem and read by OnSearchTagsResult and
        /// OnCloseClicked, so SetItem must run before either of them.
        /// </summary>
        private Base.Content.DBItem m_dbitem;
        /// <summary>
        /// Current tags keyed by tag name, so one name holds at most one value. OnSearchTagsResult
        /// replaces this reference with the caller's dictionary, and later edits change that same
        /// object.
        /// </summary>
        private Dictionary<string, string> m_tagPairs;
        /// <summary>
        /// Current keywords in display order; OnKeywordOkClicked keeps them free of duplicates by
        /// checking Contains before adding.
        /// </summary>
        private List<string> m_keywords;

        // this value is ONLY changed when the DBItem is opened in the room, so this will
        // not change while this tags&kw dialog is open.
        private bool m_hasRoomPermissionAddContentTags = false;

        // this value is ONLY changed when the DBItem is opened in the room, so this will
        // not change while this tags&kw dialog is open.
        private bool m_hasRoomPermissionModifyContentTags = false;

        // this one CAN change while the tags dialog is open because
        // an admin of this room can grant/revoke permission triggering a
        // UpdatePermission event we will listen for.
        private bool m_hasRoomPermissionDeleteContentTags = false;

        /// <summary>
        /// True while the tag editor holds a pair copied from a chip; it suppresses the replace
        /// confirmation in OnTagOkClicked and is cleared by ResetTagEditor.
        /// </summary>
        private bool m_isEditingExistingTag = false;
        /// <summary>
        /// Raised by every add, replace or delete and cleared by SetItem and OnCloseClicked; it
        /// decides whether closing prompts to save.
        /// </summary>
        private bool m_isSearchTagsModified = false;

        private Label m_labelTitle;
        private Entry m_entryTagKey;
        private Entry m_entryTagValue;
        private Entry m_entryKeyword;
        private Button m_btnTagOk;
        private Button m_btnTagCancel;
        private Button m_btnKeywordOk;
        private Button m_btnKeywordCancel;
        private Image m_imgExpandTags;
        private Image m_imgExpandKeywords;
        private TapGestureRecognizer m_tagTGR;
        private TapGestureRecognizer m_keywordTGR;
        /// <summary>
        /// Wrapping containers holding one chip per tag or keyword; RemoveElementByClassId finds
        /// chips in them by ClassId.
        /// </summary>
        private FlexLayout m_tagPairsLayout;
        private FlexLayout m_keywordsLayout;
        /// <summary>
        /// Editor rows, shown or hidden by UpdatePermissions and DisallowModifyTags; each sits
        /// inside the section view that the toggles collapse.
        /// </summary>
        private StackLayout m_tagEditorLayout;
        private StackLayout m_keywordEditorLayout;
        private StackLayout m_tagsView;
        private StackLayout m_keywordsView;

        /// <summary>
        /// Device-dependent sizes picked once in the constructor and reused for every control,
        /// including the chips built later.
        /// </summary>
        private double m_preferredLabelFontSize;
        private double m_preferredBtnWidth;
        private int m_preferredBtnCornerRadius;

        public TagsKeywordsView(RoomPage aRoomPage, RoomClient aRoomClient)
        {
            m_roomPage = aRoomPage;
            m_roomClient = aRoomClient;
            m_tagPairs = new Dictionary<string, string>();
            m_keywords = new List<string>();

            // Phones get the Medium named font size and other idioms the Large one, so the text
            // scales with the screen class.
            m_preferredLabelFontSize = (Device.Idiom == TargetIdiom.Phone)
                ? Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                : Device.GetNamedSize(NamedSize.Large, typeof(Label));
            // Buttons are square; e.g. on a tablet the width is 36, so the corner radius is 36 / 2
            // = 18 and the button renders as a circle.
            m_preferredBtnWidth = Device.Idiom == TargetIdiom.Phone ? 24 : 36;
            m_preferredBtnCornerRadius = (int)(m_preferredBtnWidth / 2);

            // title
            m_labelTitle = new Label
            {
                FontSize = m_preferredLabelFontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
            };
            // Closing goes through OnCloseClicked, which may ask to save before hiding the view.
            var closeButton = new Button
            {
                ImageSource = "closeBlack.png",
                WidthRequest = 48,
                HeightRequest = 48,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            closeButton.Clicked += OnCloseClicked;

            // Wrap lets chips flow onto new lines when they exceed the width, starting from the
            // left edge.
            m_tagPairsLayout = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.Start,
            };
            m_keywordsLayout = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.Start,
            };

            // tags section
            m_imgExpandTags = new Image
            {
                Source = "arrowDown.png",
                WidthRequest = m_preferredBtnWidth,
                HeightRequest = m_preferredBtnWidth, 
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            // Tapping the arrow or the "Tags" label expands or collapses the tags section; the
            // recognizer sits on the whole row so both parts respond.
            var tapGestureRecognizerLeft = new TapGestureRecognizer();
            tapGestureRecognizerLeft.Tapped += ToggleTagsSection;
            StackLayout expandTagsButton = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { m_imgExpandTags, new Label{
                    Text = MiroBex.Resx.AppResources.Label_Tags,
                    TextColor = Color.Black,
                    FontSize = m_preferredLabelFontSize,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                }}
            };
            expandTagsButton.GestureRecognizers.Add(tapGestureRecognizerLeft);

            // editor to show when creating/editing a tag pair
            var addTagKey = new Entry
            {
                MaxLength = MAX_LEN_TAG_NAME,
                Placeholder = MiroBex.Resx.AppResources.Label_Name,
                PlaceholderColor = Color.Gray,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = m_preferredLabelFontSize,
                Text = "",
            };
            m_entryTagKey = addTagKey;
            // Both tag entries share one handler, because the check button depends on the key and
            // the value together.
            m_entryTagKey.TextChanged += OnTagTextChanged;

            var addTagValue = new Entry
            {
                MaxLength = MAX_LEN_KEYWORD_VALUE, 
                Placeholder = MiroBex.Resx.AppResources.Label_Value,
                PlaceholderColor = Color.Gray,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = m_preferredLabelFontSize,
                Text = "",
             };
             m_entryTagValue = addTagValue;
             m_entryTagValue.TextChanged += OnTagTextChanged;

            // Starts enabled until the first ResetTagEditor (called from SetItem) greys it out;
            // from then on OnTagTextChanged keeps its state in step with the entries.
            var btnTagOk = new Button
            {
                ImageSource = "checkmarkWhite.png", 
                WidthRequest = m_preferredBtnWidth,
                HeightRequest = m_preferredBtnWidth, 
                CornerRadius = m_preferredBtnCornerRadius,
                BackgroundColor = Color.FromRgb(1, 169, 130),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            m_btnTagOk = btnTagOk;
            m_btnTagOk.Clicked += OnTagOkClicked;

            var btnTagCancel = new Button
            {
                ImageSource = "closeWhite.png",
                WidthRequest = m_preferredBtnWidth,
                HeightRequest = m_preferredBtnWidth,
                CornerRadius = m_preferredBtnCornerRadius,
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            m_btnTagCancel = btnTagCancel;
            m_btnTagCancel.Clicked += OnTagCancelClicked;

            // Editor row reads "name : value" followed by the check and cancel buttons.
            StackLayout addTagPair = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = 
                { 
                    m_entryTagKey, 
                    new Label {
                        Text = " : ",
                        TextColor = Color.Black,
                        FontAttributes = FontAttributes.Bold,
                        FontSize = m_preferredLabelFontSize,
                        HorizontalOptions = LayoutOptions.Center, 
                        VerticalOptions = LayoutOptions.Center,
                    }, 
                    m_entryTagValue,
                    m_btnTagOk,
                    m_btnTagCancel,
                }
            };
            m_tagEditorLayout = addTagPair;

            // Tag chips scroll vertically inside the section, with the editor row pinned below
            // them; m_tagsView is what ShowTagsSection hides.
            StackLayout expandTagsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = 
                {
                    new ScrollView
                    {
                        Orientation = ScrollOrientation.Vertical,
                        Content = m_tagPairsLayout,
                    },
                    m_tagEditorLayout,
                }
            };
            m_tagsView = expandTagsLayout;

            // keywords section
            m_imgExpandKeywords = new Image
            {
                Source = "arrowDown.png",
                WidthRequest = m_preferredBtnWidth,
                HeightRequest = m_preferredBtnWidth, 
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            var tapGestureRecognizerRight = new TapGestureRecognizer();
            tapGestureRecognizerRight.Tapped += ToggleKeywordsSection;
            // Same structure as the tags header: tapping the arrow or label calls
            // ToggleKeywordsSection.
            StackLayout expandKeywordsButton = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { m_imgExpandKeywords, new Label{
                    TextColor = Color.Black, FontSize = m_preferredLabelFontSize, HorizontalOptions = LayoutOptions.Fill,
                    Text = MiroBex.Resx.AppResources.Label_Keywords,
                }}
            };
            expandKeywordsButton.GestureRecognizers.Add(tapGestureRecognizerRight);

            // editor to show when creating/editing a keyword
            var addKeyword = new Entry
            {
                MaxLength = MAX_LEN_KEYWORD_VALUE, 
                Placeholder = MiroBex.Resx.AppResources.Label_Keywords,
                PlaceholderColor = Color.Gray,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = m_preferredLabelFontSize,
                Text = "",
            };
            m_entryKeyword = addKeyword;
            m_entryKeyword.TextChanged += OnKeywordTextChanged;

            var btnKeywordOk = new Button
            {
                ImageSource = "checkmarkWhite.png", 
                WidthRequest = m_preferredBtnWidth,
                HeightRequest = m_preferredBtnWidth, 
                CornerRadius = m_preferredBtnCornerRadius,
                BackgroundColor = Color.FromRgb(1, 169, 130),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            m_btnKeywordOk = btnKeywordOk;
            m_btnKeywordOk.Clicked += OnKeywordOkClicked;

            var btnKeywordCancel = new Button
            {
                ImageSource = "closeWhite.png",
                WidthRequest = m_preferredBtnWidth,
                HeightRequest = m_preferredBtnWidth,
                CornerRadius = m_preferredBtnCornerRadius,
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            m_btnKeywordCancel = btnKeywordCancel;
            m_btnKeywordCancel.Clicked += OnKeywordCancelClicked;

            // Keyword editor row: a single entry plus check and cancel buttons, hidden together
            // with the tag editor by the permission logic.
            StackLayout addKeywordPair = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { m_entryKeyword, m_btnKeywordOk, m_btnKeywordCancel }
            };
            m_keywordEditorLayout = addKeywordPair;

            StackLayout expandKeywordsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = 
                {
                    new ScrollView
                    {
                        Orientation = ScrollOrientation.Vertical,
                        Content = m_keywordsLayout,
                    },
                    m_keywordEditorLayout,
                }
            };
            m_keywordsView = expandKeywordsLayout;

            // White panel stacking the title row, the tags header and section, a green divider,
            // then the keywords header and section.
            var tagStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Padding = Device.Idiom == TargetIdiom.Phone ? 4 : 10,
                Margin = Device.Idiom == TargetIdiom.Phone ? 6 : MAX_LEN_TAG_NAME,
                Children = 
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 0,
                        Children = {m_labelTitle, closeButton}
                    },
                    expandTagsButton,
                    m_tagsView,
                    new BoxView { 
                        HeightRequest = 2,
                        Margin = new Thickness(0, Device.Idiom == TargetIdiom.Phone ? 2 : 8), 
                        BackgroundColor = m_draroroGreen, 
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    },
                    expandKeywordsButton,
                    m_keywordsView,
                }
            };

            // Full-size backdrop in black with alpha 127 of 255, roughly half transparent, so the
            // page underneath shows dimmed behind the panel.
            var overLayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 127),
            };
            // Places the panel at x 0 and y 30 on phones (40 elsewhere), as wide as the parent and
            // 40 (or 60) shorter than it; e.g. a 700-high phone parent gives a 660-high panel.
            overLayout.Children.Add(tagStackLayout,
                Constraint.Constant(0),
                Constraint.Constant(Device.Idiom == TargetIdiom.Phone ? 30 : 40),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height - (Device.Idiom == TargetIdiom.Phone ? 40 : 60); }));

            this.Content = overLayout;

            // One recognizer per chip kind is shared by every chip label; the handlers read the
            // tapped Label from sender. They are created here, before any chip is built by
            // AddTagPairToUI or AddKeywordToUI.
            m_tagTGR = new TapGestureRecognizer();
            m_tagTGR.Tapped += OnTagPairTapped;

            m_keywordTGR = new TapGestureRecognizer();
            m_keywordTGR.Tapped += OnKeywordTapped;

            // On Phones, handle rotation to first show the TagsView and KeywordsView at the same time.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // Only phones react to size changes, letting OnSizeChanged collapse one section
                // when the view becomes wider than tall.
                this.SizeChanged += OnSizeChanged;
            }
        }

        /// <summary>
        /// Prepares the overlay for a new item: sets the title, clears the modified flag, re-reads
        /// permissions and empties both editors. The chips are rebuilt when OnSearchTagsResult
        /// delivers this item's tags.
        /// </summary>
        public void SetItem(Base.Content.DBItem dbitem)
        {
            Base.Logger.DLog("TagsKeywordsView.SetItem: item name = {0} ", dbitem.name);
            m_dbitem = dbitem;
            m_labelTitle.Text = dbitem.name;
            m_isSearchTagsModified = false;
            UpdatePermissions();
            ResetTagEditor();
            ResetKeywordEditor();
        }

        /// <summary>
        /// This is called when the DBItem is opened in a room. Since the permissions to modify the
        /// DBItem tags and keywords are only checked when it is opened in a room, if the user permission
        /// changes while this tags&kw dialog is open, we will not be able to update the permissions.
        /// However, the delete permission CAN change by an admin of the room granting/revoking permission.
        /// Therefore, we must respond to the UpdatePermissions event from the RoomClient.
        /// </summary>
        public void UpdatePermissions()
        {
            m_hasRoomPermissionAddContentTags = m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.ADD_CONTENT_TAGS);
            m_hasRoomPermissionModifyContentTags = m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.MODIFY_CONTENT_TAGS);
            // Only the delete permission triggers a rebuild, and only when it differs from the
            // stored value, because it decides whether each chip gets a delete button; the chips
            // are rebuilt from the current collections.
            if (m_hasRoomPermissionDeleteContentTags != m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.DELETE_CONTENT_TAGS))
            {
                m_hasRoomPermissionDeleteContentTags = m_roomPage.haveRoomPermission(Base.Util.RoomPermissions.DELETE_CONTENT_TAGS);
                UpdateUI();
            }

            // An editor row is shown only if the user may modify tags and the room grants add or
            // modify permission. DisallowModifyTags also hides both rows directly.
            m_tagEditorLayout.IsVisible = (m_hasRoomPermissionAddContentTags || m_hasRoomPermissionModifyContentTags) && m_hasUserPermissionToModifyTags;
            m_keywordEditorLayout.IsVisible = (m_hasRoomPermissionAddContentTags || m_hasRoomPermissionModifyContentTags) && m_hasUserPermissionToModifyTags;
        }

        /// <summary>
        /// Results for any other item are ignored, so a late reply for an earlier item leaves the
        /// open one alone. Accepted results replace both collections and redraw every chip.
        /// </summary>
        public void OnSearchTagsResult(Guid itemId, Dictionary<string, string> tags, List<string> keywords)
        {
            if (itemId == m_dbitem.itemID)
            {
                m_tagPairs = tags;
                m_keywords = keywords;
                UpdateUI();
            }
        }

        /// <summary>
        /// Permanently removes editing for this view: the editor rows vanish at once, and later
        /// UpdatePermissions calls and chip rebuilds keep them and the delete buttons off because
        /// the user flag stays false.
        /// </summary>
        public void DisallowModifyTags()
        {
            m_hasUserPermissionToModifyTags = false;
            m_tagEditorLayout.IsVisible = false;
            m_keywordEditorLayout.IsVisible = false;
        }

        /// <summary>
        /// Check needs non-blank text after trimming, while cancel only needs any text; e.g. "  "
        /// disables check but enables cancel so the spaces can be cleared.
        /// </summary>
        private void OnKeywordTextChanged(object sender, TextChangedEventArgs e)
        {
            m_btnKeywordOk.IsEnabled = m_entryKeyword.Text.Trim().Length > 0;
            m_btnKeywordOk.BackgroundColor = m_btnKeywordOk.IsEnabled ? m_draroroGreen : m_colorDisabled;
            m_btnKeywordCancel.IsEnabled = m_entryKeyword.Text.Length > 0;
            m_btnKeywordCancel.BackgroundColor = m_btnKeywordCancel.IsEnabled ? Color.Red : m_colorDisabled;
        }

        /// <summary>
        /// Copies the tapped keyword into the editor. Assigning Text fires OnKeywordTextChanged,
        /// which would enable the check button, so the following lines disable it again because
        /// resubmitting an unchanged keyword would do nothing.
        /// </summary>
        private void OnKeywordTapped(object sender, EventArgs e)
        {
            Base.Logger.DLog("TagsKeywordsView.OnKeywordTapped: text = {0} ", ((Label)sender).Text);
            m_entryKeyword.Text = ((Label)sender).Text;
            m_btnKeywordOk.IsEnabled = false;
            m_btnKeywordOk.BackgroundColor = m_colorDisabled;
        }

        private void OnKeywordCancelClicked(object sender, EventArgs e)
        {
            ResetKeywordEditor();
        }

        /// <summary>
        /// Trims the entry, adds it only if not already present, and adds just the one new chip
        /// instead of rebuilding all of them. The editor is cleared even when the keyword was a
        /// duplicate.
        /// </summary>
        private void OnKeywordOkClicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(m_entryKeyword.Text))
            {
                Base.Logger.DLog("TagsKeywordsView.OnKeywordOkClicked: keyword text[{0}] ", m_entryKeyword.Text);
                var keyword = m_entryKeyword.Text.Trim();
                if (!m_keywords.Contains(keyword))
                {
                    m_keywords.Add(keyword);
                    AddKeywordToUI(keyword);
                    m_isSearchTagsModified = true;
                }
                ResetKeywordEditor();
            }
        }

        /// <summary>
        /// Check requires both trimmed fields to be non-empty; cancel is enabled if either field
        /// has any text at all.
        /// </summary>
        private void OnTagTextChanged(object sender, TextChangedEventArgs e)
        {
            m_btnTagOk.IsEnabled = m_entryTagKey.Text.Trim().Length > 0 && m_entryTagValue.Text.Trim().Length > 0;
            m_btnTagOk.BackgroundColor = m_btnTagOk.IsEnabled ? m_draroroGreen : m_colorDisabled;
            m_btnTagCancel.IsEnabled = m_entryTagKey.Text.Length > 0 || m_entryTagValue.Text.Length > 0;
            m_btnTagCancel.BackgroundColor = m_btnTagCancel.IsEnabled ? Color.Red : m_colorDisabled;
        }

        /// <summary>
        /// Chip text has the form "key : value", so splitting on ':' gives the two parts; e.g.
        /// "color : red" yields "color" and "red". Text with any other number of colons is not
        /// split into two parts and the tap is ignored.
        /// </summary>
        private void OnTagPairTapped(object sender, EventArgs e)
        {
            var text = ((Label)sender).Text;
            Base.Logger.DLog("TagsKeywordsView.OnTagPairTapped: text = {0} ", text);

            var tagPair = text.Split(':');
            if (tagPair.Length == 2)
            {
                m_entryTagKey.Text = tagPair[0].Trim();
                m_entryTagValue.Text = tagPair[1].Trim();
                // Assigning the texts above fires OnTagTextChanged, which enables the check
                // button; it is disabled again here because the fields match the existing pair
                // until the user edits one.
                m_btnTagOk.IsEnabled = false;
                m_btnTagOk.BackgroundColor = m_colorDisabled;
                m_isEditingExistingTag = true;
            }
        }

        private void OnTagCancelClicked(object sender, EventArgs e)
        {
            ResetTagEditor();
        }

        /// <summary>
        /// Adds a tag or replaces the value of an existing key. If the key exists with the same
        /// value, the editor is just cleared. If it exists with another value, the user is asked to
        /// confirm unless the pair came from tapping its chip.
        /// </summary>
        private async void OnTagOkClicked(object sender, EventArgs e)
        {
            var key   = m_entryTagKey.Text.Trim();
            var value = m_entryTagValue.Text.Trim();
            Base.Logger.DLog("TagsKeywordsView.OnTagOkClicked: key[{0}], value[{1}] ", key, value);

            if (key.Length > 0 && value.Length > 0)
            {
                // Stays true unless the confirmation is declined; a decline leaves the dictionary,
                // the chips and the editor text unchanged.
                var doit = true;

                if (m_tagPairs.ContainsKey(key))
                {
                    var existingValue = m_tagPairs[key];
                    // ignore if the new value is the same as the existing one
                    if (existingValue == value)
                    {
                        Base.Logger.DLog("TagsKeywordsView.OnTagOkClicked: the new value is the same as the existing value. ");
                        ResetTagEditor();
                        return;
                    }

                    // prompt to confirm replace
                    if (!m_isEditingExistingTag)
                    {
                        var queryText = string.Format(MiroBex.Resx.AppResources.Label_ReplaceExistingTag, key, existingValue, value);
                        doit = await m_roomPage.DisplayAlert("", queryText, MiroBex.Resx.AppResources.Button_OK, MiroBex.Resx.AppResources.Button_Cancel);
                        Base.Logger.DLog("TagsKeywordsView.OnTagOkClicked: {0} {1} ", queryText, doit);
                    }

                    if (doit) // remove the existing 
                    {
                        // The old chip's ClassId is built from the stored value, e.g. "color :
                        // red", exactly as AddTagPairToUI built it, so RemoveElementByClassId can
                        // find it.
                        var pairStr = string.Format("{0} : {1}", key, existingValue);
                        m_tagPairs.Remove(key);
                        RemoveElementByClassId(pairStr, m_tagPairsLayout);
                    }
                }

                // The key has either never existed or was just removed above, so Dictionary.Add
                // does not meet a duplicate; e.g. replacing color red with blue removes "color :
                // red" and adds "color : blue".
                if (doit)
                {
                    Base.Logger.DLog("TagsKeywordsView.OnTagOkClicked: add new tag pair");
                    m_tagPairs.Add(key, value);
                    AddTagPairToUI(key, value);
                    ResetTagEditor();
                    m_isSearchTagsModified = true;
                }
            }
        }

        /// <summary>
        /// Prompts to save only if something changed; on OK the full tag dictionary and keyword
        /// list are sent for the item, not a list of differences. The flag is cleared whichever
        /// answer is given, then both editors are emptied and the overlay hidden.
        /// </summary>
        private async void OnCloseClicked(object sender, EventArgs e)
        {
            Base.Logger.DLog("TagsKeywordsView.OnCloseClicked: m_isSearchTagsModified? {0} ", m_isSearchTagsModified);
            if (m_isSearchTagsModified)
            {
                var queryText = MiroBex.Resx.AppResources.Label_SaveChanges;
                var saveChanges = await m_roomPage.DisplayAlert("", queryText, MiroBex.Resx.AppResources.Button_OK, MiroBex.Resx.AppResources.Button_Cancel);
                Base.Logger.DLog("TagsKeywordsView.OnCloseClicked: saveChanges? {0} ", saveChanges);
                if (saveChanges)
                {
                    m_roomClient.SendModifySearchTags(m_dbitem.itemID, m_tagPairs, m_keywords);
                }
                m_isSearchTagsModified = false;
            }

            ResetTagEditor();
            ResetKeywordEditor();
            this.IsVisible = false;
        }

        /// <summary>
        /// Rebuilds all chips from the collections, tags in dictionary enumeration order and
        /// keywords in list order; it runs after new results arrive or after the delete permission
        /// changes.
        /// </summary>
        private void UpdateUI()
        {
            m_tagPairsLayout.Children.Clear();
            foreach (var tagPair in m_tagPairs)
            {
                AddTagPairToUI(tagPair.Key, tagPair.Value);
            }
            m_keywordsLayout.Children.Clear();
            foreach (var kw in m_keywords)
            {
                AddKeywordToUI(kw);
            }
        }

        /// <summary>
        /// Builds one tag chip: a label carrying the shared tap recognizer, plus a delete button
        /// when both the room's delete permission and the user flag are set.
        /// </summary>
        private void AddTagPairToUI(string key, string value)
        {
            var pairStr = string.Format("{0} : {1}", key, value);

            var tagStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label{
                        Text = pairStr,
                        TextColor = Color.Black,
                        LineBreakMode = LineBreakMode.NoWrap,
                        FontSize = m_preferredLabelFontSize,
                        VerticalOptions = LayoutOptions.Center,
                        GestureRecognizers = {m_tagTGR},
                    },
                }
            };

            // only allow user to delete the tag if he/she has permission to modify tags
            if (m_hasRoomPermissionDeleteContentTags && m_hasUserPermissionToModifyTags)
            {
                // The button's ClassId holds the chip text so OnDeleteTagClicked can recover the
                // key from the button alone.
                var deleteButton = new Button
                {
                    ImageSource = "closeWhite.png", 
                    WidthRequest = m_preferredBtnWidth,
                    HeightRequest = m_preferredBtnWidth, 
                    CornerRadius = m_preferredBtnCornerRadius,
                    BackgroundColor = Color.FromRgb(1, 169, 130),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    ClassId = pairStr
                };
                deleteButton.Clicked += OnDeleteTagClicked;
                tagStack.Children.Add(deleteButton);
            }

            // The wrapper carries the same ClassId; RemoveElementByClassId matches on these
            // StackLayout wrappers, which are the direct children of m_tagPairsLayout.
            var stackWrapper = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = 0,
                Margin = 2,
                Children = 
                {
                    new Frame
                    {
                        BorderColor = Color.FromRgb(1, 169, 130),
                        BackgroundColor = Color.White,
                        HasShadow = false,
                        Padding = new Thickness(8, 6),
                        Content = tagStack,
                    }
                },
                ClassId = pairStr
            };
            m_tagPairsLayout.Children.Add(stackWrapper);
        }

        /// <summary>
        /// Keyword version of AddTagPairToUI: the keyword itself is the label text and the ClassId
        /// of both the delete button and the wrapper.
        /// </summary>
        private void AddKeywordToUI(string kw)
        {
            var keyStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label{
                        Text = kw,
                        TextColor = Color.Black,
                        LineBreakMode = LineBreakMode.NoWrap,
                        FontSize = m_preferredLabelFontSize,
                        VerticalOptions = LayoutOptions.Center,
                        GestureRecognizers = {m_keywordTGR},
                    },
                }
            };

            // only allow user to delete the keyword if he/she has permission to modify tags
            if (m_hasRoomPermissionDeleteContentTags && m_hasUserPermissionToModifyTags)
            {
                var deleteButton = new Button
                {
                    ImageSource = "closeWhite.png", 
                    WidthRequest = m_preferredBtnWidth,
                    HeightRequest = m_preferredBtnWidth, 
                    CornerRadius = m_preferredBtnCornerRadius,
                    BackgroundColor = Color.FromRgb(1, 169, 130),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    ClassId = kw
                };
                deleteButton.Clicked += OnDeleteKeywordClicked;
                keyStack.Children.Add(deleteButton);
            }

            var stackWrapper = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = 0,
                Margin = 2,
                Children = 
                {
                    new Frame
                    {
                        BorderColor = Color.FromRgb(1, 169, 130),
                        BackgroundColor = Color.White,
                        HasShadow = false,
                        Padding = new Thickness(8, 6),
                        Content = keyStack,
                    }
                },
                ClassId = kw
            };
            m_keywordsLayout.Children.Add(stackWrapper);
        }

        /// <summary>
        /// Takes the key from the text before the colon in the button's ClassId, removes that key
        /// from the dictionary and its chip from the layout. ClassId text with any other number of
        /// colons removes nothing.
        /// </summary>
        private void OnDeleteTagClicked(object sender, EventArgs e)
        {
            var str = ((Button)sender).ClassId;
            if (!string.IsNullOrWhiteSpace(str))
            {
                Base.Logger.DLog("TagsKeywordsView.OnTagDeleteClicked: str = {0} ", str);

                var tagPair = str.Split(':');
                if (tagPair.Length == 2)
                {
                    var key = tagPair[0].Trim();
                    m_tagPairs.Remove(key);
                    RemoveElementByClassId(str, m_tagPairsLayout);
                    m_isSearchTagsModified = true;
                }
            }
        }

        /// <summary>
        /// The ClassId is the keyword itself, so it serves both as the list value to remove and as
        /// the chip to find.
        /// </summary>
        private void OnDeleteKeywordClicked(object sender, EventArgs e)
        {
            var kw = ((Button)sender).ClassId;
            Base.Logger.DLog("TagsKeywordsView.OnDeleteKeywordClicked: kw = {0} ", kw);
            if (!string.IsNullOrWhiteSpace(kw))
            {
                m_keywords.Remove(kw);
                RemoveElementByClassId(kw, m_keywordsLayout);
                m_isSearchTagsModified = true;
            }
        }

        /// <summary>
        /// Removes the first direct child that is a StackLayout with the given ClassId; any other
        /// child type is skipped. The break stops the loop right after the removal so the changed
        /// collection is not enumerated further.
        /// </summary>
        private void RemoveElementByClassId(string classId, Layout<View> layout)
        {
            foreach (var child in layout.Children)
            {
                if (child is StackLayout && ((StackLayout)child).ClassId == classId) 
                {
                    Base.Logger.DLog("TagsKeywordsView.RemoveElementByClassId: removing [{0}] ", classId);
                    layout.Children.Remove(child);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears both tag fields, greys out both buttons and ends the edit of an existing chip.
        /// Setting Text fires OnTagTextChanged first; the explicit settings below leave the same
        /// disabled state.
        /// </summary>
        private void ResetTagEditor()
        {
            m_entryTagKey.Text = "";
            m_entryTagValue.Text = "";
            m_btnTagOk.IsEnabled = false;
            m_btnTagOk.BackgroundColor = m_colorDisabled;
            m_btnTagCancel.IsEnabled = false;
            m_btnTagCancel.BackgroundColor = m_colorDisabled;
            m_isEditingExistingTag = false;
        }

        /// <summary>
        /// Keyword equivalent of ResetTagEditor, used after a keyword is added, on cancel, on close
        /// and by SetItem.
        /// </summary>
        private void ResetKeywordEditor()
        {
            m_entryKeyword.Text = "";
            m_btnKeywordOk.IsEnabled = false;
            m_btnKeywordOk.BackgroundColor = m_colorDisabled;
            m_btnKeywordCancel.IsEnabled = false;
            m_btnKeywordCancel.BackgroundColor = m_colorDisabled;
        }

        /// <summary>
        /// On Phones, when in landscape, the tags and keywords sections are both visible.
        /// However, the Xamarin rendering engine, when the app is in portrait mode first,
        /// and then the phone is rotated into landscape, will only render one section
        /// never displaying both sections.
        /// Therefore, if we detect the Width is larger than the Height of the TagsView,
        /// we will show only one section - the keywords if a keyword is being edited, the tags otherwise.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            if (Device.Idiom == TargetIdiom.Phone)
            {
                Base.Logger.DLog("TagsKeywordsView.OnSizeChanged: on phone - Landscape? {0}; tags section visible? {1}, keywords section visible? {2}", 
                                 Width > Height, m_tagsView.IsVisible , m_keywordsView.IsVisible);
                // Acts only in landscape with both sections expanded; e.g. a phone view of 800 by
                // 400 with both open collapses one of them, while a portrait size leaves them as
                // they are.
                if (Width > Height && m_tagsView.IsVisible && m_keywordsView.IsVisible)
                {
                    // Landscape + tag editor visible = scenario1
                    // Landscape + only keyword editor visible = scenario2

                    if (m_entryKeyword.Text.Length > 0)
                    {
                        // scenario2 - hide the tags section
                        ShowTagsSection(false);
                        ShowKeywordsSection(true);
                    }
                    else
                    {
                        // scenario1 - hide the keyword editor section
                        ShowTagsSection(true);
                        ShowKeywordsSection(false);
                    }
                }
            }
        }

        /// <summary>
        /// Flips the tags section; on a phone in landscape the keywords section is set to the
        /// opposite state, so exactly one is expanded. E.g. collapsing tags there expands keywords.
        /// </summary>
        private void ToggleTagsSection(object sender, EventArgs e)
        {
            var isShow = !m_tagsView.IsVisible;
            ShowTagsSection(isShow);

            if (Device.Idiom == TargetIdiom.Phone && this.Width > this.Height)
            {
                ShowKeywordsSection(!isShow);
            }
        }

        /// <summary>
        /// Mirror of ToggleTagsSection: on a landscape phone, expanding keywords collapses tags and
        /// collapsing keywords expands tags.
        /// </summary>
        private void ToggleKeywordsSection(object sender, EventArgs e)
        {
            var isShow = !m_keywordsView.IsVisible;
            ShowKeywordsSection(isShow);

            if (Device.Idiom == TargetIdiom.Phone && this.Width > this.Height)
            {
                ShowTagsSection(!isShow);
            }
        }

        /// <summary>
        /// The arrow points down while the section is expanded and up while it is collapsed.
        /// </summary>
        private void ShowTagsSection(bool isShow)
        {
            m_imgExpandTags.Source = isShow ? "arrowDown.png" : "arrowUp.png";
            m_tagsView.IsVisible = isShow;
        }

        /// <summary>
        /// Same arrow convention as ShowTagsSection, applied to the keywords header and section.
        /// </summary>
        private void ShowKeywordsSection(bool isShow)
        {
            m_imgExpandKeywords.Source = isShow ? "arrowDown.png" : "arrowUp.png";
            m_keywordsView.IsVisible = isShow;
        }
    }
}
