/*
 * Shows an overlay reporting byte-count progress. A framed card holds an optional title and
 * message, a progress bar, a percentage and a "received / total" size line. StartProgress stores
 * the total, resets the display and makes the overlay visible. SetProgress then takes each new
 * received count, and Finish hides the overlay. SetProgress divides by the total stored by
 * StartProgress, so StartProgress must run first. BytesToString formats sizes in B, KB or MB,
 * using powers of 1024.
 */
using System;
using Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MiroBex
{
    public class ProgressDialog : ContentView
    {
        ProgressBar m_progressBar;
        Label m_labelTitle;
        Label m_labelMessage;
        Label m_labelPrecentage;
        Label m_labelOfTotal;

        /// <summary>
        /// Total size set by StartProgress and used as the divisor in SetProgress; it stays 0 until
        /// StartProgress runs.
        /// </summary>
        long m_totalBytes = 0;

        public ProgressDialog()
        {
            m_progressBar = new ProgressBar
            {
                Progress = 0,
                ProgressColor = UiUtils.draroroGreen,
            };

            // Title and message start hidden and appear only once SetTitle or SetMessage gives
            // them text that is not blank.
            m_labelTitle = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                IsVisible = false
            };

            m_labelMessage = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                IsVisible = false
            };

            m_labelPrecentage = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };

            m_labelOfTotal = new Label()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };


            var contentSl = new StackLayout()
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                Children =
                {
                    m_labelTitle,
                    m_labelMessage,
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Vertical,
                        Spacing = 2,
                        Children =
                        {
                             m_progressBar,
                             new StackLayout()
                             {
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    m_labelPrecentage,
                                    m_labelOfTotal
                                }
                             }
                        }
                    }
                }
            };

            var content = new Frame
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill,
                BorderColor = Color.Silver,
                HasShadow = false,
                Padding = 10,
                Content = contentSl
            };

            // The background colour has alpha 127 of 255, so it darkens whatever lies behind the
            // overlay while the card sits in front.
            var sl = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 127),
                Padding = 10,
                Children = {
                    new BoxView { BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.FillAndExpand },
                    content,
                    new BoxView { BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.FillAndExpand },
                }
            };

            this.Content = sl;
        }

        public void SetTitle(string aTitle)
        {
            m_labelTitle.Text = aTitle;
            // Null, empty or whitespace-only text hides the label, so passing null hides the title
            // again.
            m_labelTitle.IsVisible = !string.IsNullOrWhiteSpace(m_labelTitle.Text);
        }

        public void SetMessage(string aMessage)
        {
            m_labelMessage.Text = aMessage;
            m_labelMessage.IsVisible = !string.IsNullOrWhiteSpace(m_labelMessage.Text);
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. The overlay is already visible and
        /// the labels already read zero before the await.
        /// </summary>
        public async void StartProgress(long totalBytes)
        {
            m_totalBytes = totalBytes;

            m_progressBar.Progress = 0;
            m_labelOfTotal.Text = BytesToString(0) + " / " + BytesToString(totalBytes);
            m_labelPrecentage.Text = string.Format("{0}%", 0);

            this.IsVisible = true;

            // Animates the bar to 0 over 250 ms, the same duration and easing that SetProgress
            // uses.
            await m_progressBar.ProgressTo(0,  250,  Easing.Linear);
        }

        public async void SetProgress(long bytesReceived)
        {
            // Example: 512 of 2048 bytes gives 0.25, shown as 25% with a quarter-filled bar. The
            // int cast truncates, so 999 of 1000 shows 99%.
            float progressValue = (float)bytesReceived / (float)m_totalBytes;
            m_labelOfTotal.Text = BytesToString(bytesReceived) + " / " + BytesToString(m_totalBytes);
            m_labelPrecentage.Text = string.Format("{0}%", (int)(progressValue * 100));

            // Each call starts a new 250 ms animation toward the latest value. Callers do not wait
            // for it, since the method is async void.
            await m_progressBar.ProgressTo(progressValue, 250, Easing.Linear);
        }

        public void Finish()
        {
            this.IsVisible = false;
        }

        /// <summary>
        /// Picks the unit by size: values below 1024 stay in bytes, values below 1024*1024 are
        /// divided by 1024, and larger ones by 1024*1024. Negative values fall into the bytes
        /// branch. With the "F" format and a culture using two decimal digits, 1536 becomes "1.50
        /// KB" and 3145728 becomes "3.00 MB".
        /// </summary>
        string BytesToString(long sizeInBytes)
        {
            const double KILO = 1024;
            const double MEGA = KILO * KILO;

            decimal size = sizeInBytes;
            // This plain byte string is returned unchanged if the conversion below throws and is
            // logged.
            string strResult = sizeInBytes.ToString() + " " + "B";
            try
            {
                if (sizeInBytes < KILO)
                {
                    strResult = size.ToString("F") + " " + "B";
                }
                else if (sizeInBytes < MEGA)
                {
                    size = (decimal)((double)sizeInBytes / KILO);
                    strResult = size.ToString("F") + " " + "KB";
                }
                else
                {
                    size = (decimal)((double)sizeInBytes / MEGA);
                    strResult = size.ToString("F") + " " + "MB";
                }
            }
            catch (Exception ex)
            {
                Logger.DLog("ProgressDialog.BytesToString: exception = {0}", ex);
            }
            return (strResult);
        }

    }
}
