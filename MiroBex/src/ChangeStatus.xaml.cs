/*
 * A status picker overlay: its three status rows share one tap recognizer, and tapping a row hides
 * the view and raises StatusChanged with that row's image file name, label text and mode. Tapping
 * the dimmed background or the close handler hides it and raises Closed instead. Reload reapplies
 * the localized texts that the constructor set first.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MiroBex.Resx;
using static Base.Util;

namespace MiroBex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeStatus : ContentView
    {

        /// <summary>
        /// Carries the chosen row to StatusChanged subscribers: its image file name, its label text
        /// and the matching mode.
        /// </summary>
        public class StatusDetails : EventArgs
        {
            public string ImageSrc;
            public string Text;
            public UserMode StatusMode;
        };

        // Event handler
        public EventHandler<StatusDetails> StatusChanged;
        public event EventHandler Closed;


        public ChangeStatus()
        {
            InitializeComponent();
            // Semi-transparent backdrop so that the content behind the picker stays visible while
            // it is dimmed.
            m_outermostLayout.BackgroundColor = UiUtils.Black50transparency;

            TapGestureRecognizer tgr = new TapGestureRecognizer();
            // A tap on the backdrop dismisses the picker without choosing anything, so only Closed
            // is raised.
            tgr.Tapped += (s, e) =>
            {
                this.IsVisible = false;
                Closed?.Invoke(this, new EventArgs());
            };
            m_outermostLayout.GestureRecognizers.Add(tgr);


            // One spacer goes before the existing children and one after them.
            m_outermostLayout.Children.Insert(0, UiUtils.CreateVerticalSpacer());
            m_outermostLayout.Children.Add(UiUtils.CreateVerticalSpacer());


            m_lblTitle.Text = AppResources.Label_OnlineStatus;
            m_lblTitle.TextColor = UiUtils.draroroGreen;
            m_lblTitle.FontSize = UiUtils.FontSizeMedium;

            m_statusAvailableText.Text = AppResources.Label_Available;
            m_statusAvailableText.FontSize = UiUtils.FontSizeMedium;

            m_statusAwayText.Text = AppResources.Label_Away;
            m_statusAwayText.FontSize = UiUtils.FontSizeMedium;


            m_statusDnDText.Text = AppResources.Label_DoNotDisturb;
            m_statusDnDText.FontSize = UiUtils.FontSizeMedium;

            // Because one recognizer serves all three rows, OnStatusTapped has to use the sender
            // to tell them apart.
            TapGestureRecognizer tgrStatus = new TapGestureRecognizer();
            tgrStatus.Tapped += OnStatusTapped;
            m_statusAvailable.GestureRecognizers.Add(tgrStatus);
            m_statusAway.GestureRecognizers.Add(tgrStatus);
            m_statusDoNotDisturb.GestureRecognizers.Add(tgrStatus);

        }

        private void OnStatusTapped(object sender, EventArgs e)
        {
            // The view is hidden even when the sender does not have the expected shape, in which
            // case no event is raised.
            this.IsVisible = false;

            StackLayout selectedLayout = sender as StackLayout;
            if (selectedLayout != null)
            {
                // A row needs an image at index 0 and a label at index 1; a row with fewer
                // children raises nothing.
                if (selectedLayout.Children.Count > 1)
                {
                    // Get Image source (first child)
                    string imageSrc = "";

                    Image controlImage = selectedLayout.Children[0] as Image;
                    if (controlImage != null)
                    {
                        FileImageSource controlFileSource = controlImage.Source as FileImageSource;
                        if (controlFileSource != null)
                        {
                            // Only file-based sources give a name; any other source kind leaves
                            // imageSrc empty.
                            imageSrc = controlFileSource.File; // rely on filename
                        }
                    }

                    // Get Text (second child)
                    string text = "";
                    Label textLabel = selectedLayout.Children[1] as Label;
                    if (textLabel != null)
                    {
                        text = textLabel.Text;
                    }

                    // Get Mode
                    UserMode mode = UserMode.Available;
                    // Mode is chosen by comparing the sender with the row fields; any row that is
                    // not Away or DoNotDisturb counts as Available.
                    if (sender == m_statusAway)
                    {
                        mode = UserMode.Away;
                    }
                    else if (sender == m_statusDoNotDisturb)
                    {
                        mode = UserMode.DoNotDisturb;
                    }

                    StatusChanged?.Invoke(this, new StatusDetails()
                    {
                        ImageSrc = imageSrc,
                        Text = text,
                        StatusMode = mode
                    });

                }
            }
        }

        /// <summary>
        /// Re-reads the same resource strings as the constructor, so the texts follow the current
        /// resource culture; font sizes and colors are not touched.
        /// </summary>
        public void Reload()
        {
            m_lblTitle.Text = AppResources.Label_OnlineStatus;
            m_statusAvailableText.Text = AppResources.Label_Available;
            m_statusAwayText.Text = AppResources.Label_Away;
            m_statusDnDText.Text = AppResources.Label_DoNotDisturb;
        }

        /// <summary>
        /// Hides the picker and raises Closed, just as a backdrop tap does.
        /// </summary>
        private void OnCloseTapped(object s, EventArgs e)
        {
            this.IsVisible = false;
            Closed?.Invoke(this, new EventArgs());
        }
    }
}
