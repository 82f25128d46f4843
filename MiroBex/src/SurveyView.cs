/*
 * Shows one survey at a time inside a room. A content view decodes a survey blob into a question,
 * answers and flags, builds a panel with one progress row per answer, and later fills those rows
 * with vote counts. SurveyView holds the current survey's id and its SurveyItem, and each per-id
 * update is dropped unless its id matches that id and an item exists. Whether a viewer sees
 * percentages depends on two flags, participant and shared, and is re-applied whenever either
 * changes. A thumbnail mode swaps the whole content for a compact label and close button.
 */
using System;
using Xamarin.Forms;
using MiroBex.Resx;
using Vclient;
using Base;
using static Base.Util;

namespace MiroBex
{
    public class SurveyView : ContentView
    {
        /// <summary>
        /// Decoded form of a survey blob. parseBlob fills the fields in one fixed reading order,
        /// which must match the order in which the blob was written.
        /// </summary>
        public class SurveyData
        {
            public string lastResults;
            public bool autoStart;
            public bool alwaysShared;
            public bool voteChange;
            public bool showCounts;
            public uint numSelectionsAllowed;
            public string question;
            public string[] answers;

            /// <summary>
            /// Reads the blob in sequence: a results string, four flags, the selection limit, the
            /// question, then a count followed by that many answer strings. Changing the order of
            /// any read shifts every field after it.
            /// </summary>
            public static SurveyData parseBlob(int dataSize, byte[] dataBuf)
            {
                SurveyData surveyData = new SurveyData();
                ObjectMsg omsg = new ObjectMsg(dataBuf, dataSize, null);
		        
                surveyData.lastResults = omsg.ReadString();
                surveyData.autoStart = omsg.ReadBool();
                surveyData.alwaysShared = omsg.ReadBool();
                surveyData.voteChange = omsg.ReadBool();
                surveyData.showCounts = omsg.ReadBool();
                surveyData.numSelectionsAllowed = omsg.ReadUInt32();
                surveyData.question = omsg.ReadString();

                uint numAnswers = omsg.ReadUInt32();
                // Every answer occupies at least one byte of the blob
                if (numAnswers > (uint)Math.Max(dataSize, 0))
                {
                    // Example: a 20-byte blob that claims 1000 answers is rejected here, before an
                    // array of 1000 is allocated. A negative dataSize is treated as zero, so any
                    // nonzero count then fails.
                    throw new ArgumentOutOfRangeException(nameof(dataBuf), "Answer count exceeds the size of the survey data.");
                }
                surveyData.answers = new string[numAnswers];
                for (uint i=0; i < numAnswers; i++)
                {
                    surveyData.answers[i] = omsg.ReadString();
                }
                return surveyData;
            }
        }

        /// <summary>
        /// One row per answer: a progress bar and a percent label, which are hidden together,
        /// beside the answer text, which stays visible.
        /// </summary>
        private class SurveyLineItem : StackLayout
        {
            private ProgressBar m_progress;
            private Label m_lblPercent;
            private Label m_lblTitle;
            private string m_title;
            private bool resultsVisible;

            public SurveyLineItem(string title)
            {
                // Set defaults
                m_progress = new ProgressBar { WidthRequest = 100 };
                m_lblPercent = new Label { TextColor = Color.Black, FontSize = 16, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.NoWrap };
                m_lblTitle = new Label { TextColor = Color.Black, FontSize = 16, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.NoWrap };
                resultsVisible = true;

                m_title = title;
                Orientation = StackOrientation.Horizontal;
                Padding = new Thickness(10);

                // Compose it all
                Children.Add(m_progress);
                Children.Add(m_lblPercent);
                Children.Add(m_lblTitle);

                // Going through the setter is what first writes the title and the "0%" text into
                // the labels; without it the row would show empty labels until the first update.
                Progress = 0;
            }

            public double Progress 
            {
                get { return m_progress.Progress; }
                set
                {
                    m_progress.Progress = value;
                    // The fraction is scaled and truncated, not rounded: 0.666 shows as 66%, and
                    // 1.0 as 100%.
                    string progressStr = String.Format("{0}%", (int)(value * 100));
                    m_lblPercent.Text = progressStr;
                    m_lblTitle.Text = m_title;
                }
            }
            public string Title
            {
                get { return m_title; }
            }

            /// <summary>
            /// Hides only the bar and the percent; the answer title stays visible, so a participant
            /// can still read the choices.
            /// </summary>
            public void setResultsVisible( bool aResultsVisible )
            {
                resultsVisible = aResultsVisible;
                m_progress.IsVisible = resultsVisible;
                m_lblPercent.IsVisible = resultsVisible;
            }

        }

        /// <summary>
        /// Panel for the current survey. Every loop here assumes Children holds the title at 0, the
        /// subtitle at 1, answer rows from 2 on, and the footer last, so the row count is Count
        /// minus 3. Before initializeData the panel is empty, the row count is -3, and the loops do
        /// nothing.
        /// </summary>
        public class SurveyItem : StackLayout
        {
            /// <summary>
            /// These counts feed only the footer's participation percentage.
            /// </summary>
            private int m_totalUsers;
            private int m_votingUsers;
            private bool m_isSurveyActive;
            private bool m_isSurveyShared;
            private bool m_isParticipant;
            /// <summary>
            /// These three labels are reused across initializeData calls, which clears and re-adds
            /// them rather than creating new ones.
            /// </summary>
            private Label m_title = new Label { TextColor = Color.Green, FontSize = 16, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            private Label m_subTitle = new Label { TextColor = Color.Green, FontSize = 12, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 0, 10) };
            private Label m_footer = new Label { TextColor = Color.Black, FontSize = 12, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.NoWrap, Margin = new Thickness(0,10,0,0) };

            public SurveyItem()
            {
                Padding = new Thickness(10);
                Orientation = StackOrientation.Vertical;
                HorizontalOptions = LayoutOptions.FillAndExpand;
                BackgroundColor = Color.Yellow;
            }

            /// <summary>
            /// Re-applies the row rule: results show when the viewer is not a participant, or when
            /// the survey is shared.
            /// </summary>
            public void SetIsParticipant(bool aIsParticipant)
            {
                m_isParticipant = aIsParticipant;
                int numLines = Children.Count - 3;
                for (int i=0; i < numLines; i++)
                {
                    var lineItem = Children[i + 2] as SurveyLineItem;
                    lineItem.setResultsVisible(!m_isParticipant || m_isSurveyShared);
                }
                updateFooter();
            }


            /// <summary>
            /// Rebuilds every row from scratch, so old progress values are lost and rows start at
            /// 0% until updateData runs. Row visibility uses the flags already set, so IsShared and
            /// the participant flag must be set before this call.
            /// </summary>
            public void initializeData(string name, SurveyData data)
            {
                // Clear old data
                Children.Clear();

                // Add title and subtitles
                m_title.Text = name;
                Children.Add(m_title);
                m_subTitle.Text = data.question;
                Children.Add(m_subTitle);

                // Add data items
                var answToUse = data.answers;
                foreach (var answ in answToUse)
                {
                    var lineItem = new SurveyLineItem(answ);
                    lineItem.setResultsVisible(!m_isParticipant || m_isSurveyShared);
                    Children.Add(lineItem);
                }

                // Footer
                Children.Add(m_footer);
                updateFooter();
            }

            /// <summary>
            /// Computes each answer's share of all votes cast, not of all users.
            /// </summary>
            public void updateData(int totalUsers, int votingUsers, int[] voteCnt)
            {
                int numLines = Children.Count - 3;
                // Counts beyond the number of rows are ignored, and missing counts read as 0; a
                // null array leaves every row at 0%.
                int numCounts = (voteCnt == null) ? 0 : Math.Min(numLines, voteCnt.Length);
                int totalVotes = 0;
                for (int i=0; i < numCounts; i++)
                {
                    totalVotes += voteCnt[i];
                }

                for (int i=0; i < numLines; i++)
                {
                    int count = (i < numCounts) ? voteCnt[i] : 0;
                    // Example: voteCnt {1, 3} gives totalVotes 4, so the rows show 25% and 75%.
                    // With no votes every row shows 0% instead of dividing by zero.
                    double percent = (totalVotes == 0) ? 0 : (double)count / (double)totalVotes;
                    var lineItem = Children[i + 2] as SurveyLineItem;
                    lineItem.Progress = percent;
                    lineItem.setResultsVisible(!m_isParticipant || m_isSurveyShared);
                }

                m_totalUsers = totalUsers;
                m_votingUsers = votingUsers;
                updateFooter();
            }

            /// <summary>
            /// Zeroes the bars and the counts but keeps the rows, the title and the flags.
            /// </summary>
            public void clearData()
            {
                int numLines = Children.Count - 3;
                for (int i=0; i < numLines; i++)
                {
                    var lineItem = Children[i + 2] as SurveyLineItem;
                    lineItem.Progress = 0;
                }

                m_totalUsers = 0;
                m_votingUsers = 0;
                updateFooter();
            }

            /// <summary>
            /// Write-only. Each change re-runs the visibility rule on every row and on the footer,
            /// since both depend on it.
            /// </summary>
            public bool IsShared
            {
                set 
                { 
                    m_isSurveyShared = value;
                    int numLines = Children.Count - 3;
                    for (int i=0; i < numLines; i++)
                    {
                        var lineItem = Children[i + 2] as SurveyLineItem;
                        lineItem.setResultsVisible(!m_isParticipant || m_isSurveyShared);
                    }
                    updateFooter();
                }
            }
            public bool IsActive
            {
                set 
                { 
                    m_isSurveyActive = value;
                    updateFooter();
                }
            }

            /// <summary>
            /// Picks the row with the highest progress; the strict comparison keeps the earliest
            /// row on ties. Example: rows at 0.25 "A" and 0.75 "B" yield "75% B".
            /// </summary>
            public string getThumbnailText()
            {
                int numLines = Children.Count - 3;
                // Fewer than one row covers both a survey with no answers and a panel not yet
                // initialized.
                if (numLines < 1)
                {
                    return String.Empty;
                }
                var currentMax = Children[2] as SurveyLineItem;
                for (int i=1; i < numLines; i++)
                {
                    var lineItem = Children[i + 2] as SurveyLineItem;
                    if ( lineItem.Progress > currentMax.Progress )
                    {
                        currentMax = lineItem;
                    }
                }
                string result = String.Format("{0}% {1}", (int)(currentMax.Progress * 100), currentMax.Title);
                return result;
            }

            private void updateFooter()
            {
                // Participation is voting users over total users as a percentage, rounded for
                // display: 3 of 4 gives 75%. With no voters it is 0.
                double percParticipant = (m_votingUsers == 0) ? 0 : ((double)m_votingUsers / (double)m_totalUsers) * 100;
                string active = m_isSurveyActive ? AppResources.Label_SurveyActive : AppResources.Label_SurveyStopped;
                string shared = m_isSurveyShared ? AppResources.Label_SurveyShared : AppResources.Label_SurveyNotShared;
                string participation = AppResources.Label_SurveyParticipation;
                string resultStr;
                // Participants in an unshared survey see only the active or stopped status,
                // matching their hidden result rows.
                if (!m_isParticipant || m_isSurveyShared)
                {
                    resultStr = string.Format("{0}% {1}. [{2}] [{3}]", (int)Math.Round(percParticipant), participation, active, shared);
                }
                else
                {
                    resultStr = active;
                }
                m_footer.Text = resultStr;
            }
        }

        // Attributes
        private RoomPage m_roomPage;
        private RoomClient m_roomClient;
        private SurveyItem m_surveyItem;

        /// <summary>
        /// Id of the survey shown now, or Guid.Empty when there is none; every per-id method
        /// compares against it.
        /// </summary>
        public Guid m_CID = Guid.Empty;
        private Base.Content.CONTENT_TYPE m_contentType;
        /// <summary>
        /// Holds a single id only; each onOpenedByMe call replaces it.
        /// </summary>
        private Guid m_openedByMeCID = Guid.Empty;
        private bool m_isParticipant = false;
        
        /// <summary>
        /// Copied from the last parsed blob's autoStart and alwaysShared flags and reset when the
        /// survey is removed; callers read them through needsAutoStart and needsAutoShared.
        /// </summary>
        private bool m_needsAutoStart = false;
        private bool m_needsAutoShared = false;

        /// <summary>
        /// The full view (a close button and the survey panel inside a scroll view) and the
        /// thumbnail view are both built once in the constructor, so ThumbnailMode can swap between
        /// them without losing state.
        /// </summary>
        private StackLayout   m_slFullView;
        private ScrollView    m_scrollView;
        private StackLayout   m_thumbView;
        private Button        m_thumbButtonClose;
        private Button        m_buttonClose;
        private Label         m_lblThumbnail;
	        
        // Creators
       public SurveyView(RoomPage aRoomPage, RoomClient aRoomClient, Base.Content.CONTENT_TYPE aContentType)
        {
            // The thumbnail label reads "Survey" until addSurvey sets it to the survey's name.
            m_lblThumbnail = new Label { TextColor = Color.Black, BackgroundColor = Color.Transparent, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 0, 0, 0), Text = "Survey" };

	        m_roomPage = aRoomPage;
	        m_roomClient = aRoomClient;
	        m_contentType = aContentType;

	        Padding = new Thickness(0, 60, 0, 0);
	        BackgroundColor = m_roomPage.getRoomBackgroundColor();

	        // Buttons are square and 4 units larger than the platform size: for 48 they are 52 by
	        // 52. On an iOS phone the size is forced to 48, whatever OnPlatform returned.
	        var buttonSize = DeviceUtils.OnPlatform(64.0, 48.0, 48.0);
	        if (Device.RuntimePlatform == "iOS" && Device.Idiom == TargetIdiom.Phone)
	        {
	            buttonSize = 48.0;
	        }
	        var buttonHeight = buttonSize + 4;
	        var buttonWidth = buttonHeight;

	        m_buttonClose = new Button { ImageSource = "closeBlack.png", WidthRequest = buttonWidth, HeightRequest = buttonHeight, BackgroundColor = Color.FromRgb(245, 245, 245), HorizontalOptions = LayoutOptions.End };
	        // Both close buttons use the same handler, so closing works the same from either mode.
	        m_buttonClose.Clicked += OnCloseClicked;
	        m_thumbButtonClose = new Button { ImageSource = "closeBlack.png", WidthRequest = buttonWidth, HeightRequest = buttonHeight, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.End };
	        m_thumbButtonClose.Clicked += OnCloseClicked;

            var surveyStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand }; 

            // The content type picks only the icon; any type other than SURVEY_CENTER gets the
            // left icon.
            if ( m_contentType == Base.Content.CONTENT_TYPE.SURVEY_CENTER )
            {
                surveyStack.Children.Add(new Image { Source = "surveyCenter.png" }); 
            }
            else
            {
                surveyStack.Children.Add(new Image { Source = "surveyLeft.png" }); 
            }

            surveyStack.Children.Add(m_lblThumbnail);

	        m_thumbView = new StackLayout { Orientation = StackOrientation.Vertical, Children = { m_thumbButtonClose, surveyStack } };

	        m_slFullView = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10) };
	        m_slFullView.Children.Add(m_buttonClose);

	        m_scrollView = new ScrollView { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Orientation = ScrollOrientation.Both, Content = m_slFullView };

	        Content = m_scrollView;
        }

        /// <summary>
        /// Stores the flag so a survey added later receives it, and passes it to the current item
        /// if there is one.
        /// </summary>
        public void SetIsParticipant( bool aIsParticipant )
        {
            m_isParticipant = aIsParticipant;
            if ( null != m_surveyItem )
            {
                m_surveyItem.SetIsParticipant(aIsParticipant);
            }
        }

        public void onOpenedByMe( Guid itemId)
        {
            m_openedByMeCID = itemId;
        }

        public bool wasOpenedByMe( Guid itemId )
        {
            return m_openedByMeCID == itemId;
        }

        public bool needsAutoStart()
        {
            return m_needsAutoStart;
        }

        public bool needsAutoShared()
        {
            return m_needsAutoShared;
        }

        public bool ThumbnailMode
        {
            // The full mode restores the same top padding and room color that the constructor
            // sets.
            set 
            { 
                if (value)
                {
                    Padding = new Thickness(0, 0, 0, 0);
                    BackgroundColor = Color.FromRgb(245, 245, 245);
                    Content = m_thumbView;
                }
                else
                {
                    Padding = new Thickness(0, 60, 0, 0);
                    BackgroundColor = m_roomPage.getRoomBackgroundColor();
                    Content = m_scrollView;
                }
            }
        }

        void OnCloseClicked(object sender, EventArgs e)
        {
            m_roomPage.OnCloseContentView(m_CID, m_contentType);
        }

        /// <summary>
        /// Both close buttons show only when the room grants the change-contents permission.
        /// </summary>
        public void UpdatePermissions()
        {
            bool yes = m_roomPage.haveRoomPermission(RoomPermissions.PERM_ROOM_CHANGE_CONTENTS);
            m_buttonClose.IsVisible = yes;
            m_thumbButtonClose.IsVisible = yes;
        }

	    // Role in the Room Ui - Add/Update/Remove Survey
        public bool addSurvey(Guid id, DisplayArea displayArea, string name, int dataSize, byte[] dataBuf)
        {
            // Returns true when a new panel was created, and false when the same id was added
            // again and its panel reused. Either way, the blob is parsed again and the panel
            // rebuilt.
            bool retVal = ((m_CID == id) && (m_surveyItem != null));
            if (!retVal)
            {
                // Check to see if we need to remove an existing survey
                if (m_CID!=Guid.Empty)
                {
                    // removeSurvey takes the old panel off the layout and clears m_CID and the
                    // auto flags before the replacement is built.
                    removeSurvey(m_CID);
                }

                // Create the new View item
                m_surveyItem = new SurveyItem();
                // The participant flag must be set before initializeData, so the first rows get
                // the right visibility.
                m_surveyItem.SetIsParticipant(m_isParticipant);

                // Add it to our StackLayout
                m_slFullView.Children.Add(m_surveyItem);
            }

            m_CID = id;
            SurveyData sData = SurveyData.parseBlob(dataSize, dataBuf);
            // Sharing is reset to off on every add, including a repeat add of the same id, before
            // the rows are built with that flag.
            m_surveyItem.IsShared = false;
            m_surveyItem.initializeData(name, sData);

            m_lblThumbnail.Text = name;
            m_needsAutoStart = sData.autoStart;
            m_needsAutoShared = sData.alwaysShared;

            // Checked again on each add, so the close buttons match the current permissions.
            UpdatePermissions();
            return !retVal;
        }

        public void removeSurvey( Guid id )
        {
            // Survey still alive test
            if ((id == m_CID) && (m_surveyItem != null))
            {
                // Remove the surveyItem
                m_slFullView.Children.Remove(m_surveyItem);

                // Free the resources
                m_surveyItem = null;
                m_CID = Guid.Empty;
                m_needsAutoStart = false;
                m_needsAutoShared = false;
            }
        }

        public void updateSurvey( Guid id, int totalUsers, int votingUsers, int[] voteCnt )
        {
	        // Like the other per-id methods, this does nothing for an unknown id or when no panel
	        // exists.
	        if ((m_CID == id) && (m_surveyItem != null))
	        {
		        m_surveyItem.updateData(totalUsers, votingUsers, voteCnt);
	        }
        }

        public void clearSurvey( Guid id )
        {
	        if ((id == m_CID) && (m_surveyItem != null))
	        {
		        m_surveyItem.clearData();
	        }
        }

        public void updateIsActive( Guid id, bool value )
        {
	        if ((id == m_CID) && (m_surveyItem != null))
	        {
		        m_surveyItem.IsActive = value;
	        }
        }

        public void updateIsShared( Guid id, bool value )
        {
	        if ((id == m_CID) && (m_surveyItem != null))
	        {
		        m_surveyItem.IsShared = value;
	        }
        }

        public bool IsAnySurveyPresent
        {
            get { return (m_surveyItem != null); }
        }

        public bool HasSurveyItem(Guid aItemId)
        {
            // True only for the id of the survey shown now, and only while its panel exists.
            if ((aItemId == m_CID) && (m_surveyItem != null))
	        {
                return true;
	        }

            return false;
        }
    }
}
