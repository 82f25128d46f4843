/*
 * Builds one horizontal row holding a description label and Copy and Email buttons, and forwards
 * each button press to the owning HostedVideo together with the row's index and the matching
 * action. The owner fills the row with SetInfo and clears it with Reset. m_index stays -1 until
 * SetInfo runs, so a press on an unassigned row passes -1 to the owner.
 */
using System;
using Xamarin.Forms;
using MiroBex.Resx;
using Base;

namespace MiroBex
{
    public class HostedVideoLaunchOption : StackLayout
    {
        Label m_descriptionLabel = new Label()
        {
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            BackgroundColor = Color.White,
            TextColor= Color.Black
        };

        Button m_copyButton = new Button() {
            Text = $" {AppResources.Button_CopyToClipboard} ",
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
            BorderWidth = 1.0f,
            BorderColor = Color.Black,
            TextColor = Color.Black,
            BackgroundColor=Color.White,
        };

        Button m_emailButton = new Button() {
            Text = $" {AppResources.Label_SendEmail} ",
            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
            BorderWidth = 1.0f,
            BorderColor = Color.Black,
            TextColor = Color.Black,
            BackgroundColor = Color.White,
        };

        public int m_index = -1;

        HostedVideo m_hostedVideo = null;

        public HostedVideoLaunchOption(HostedVideo aHostedVideo)
        {
            m_hostedVideo = aHostedVideo;
            // Phones get the shorter copy label. It keeps the same single-space padding on both
            // sides that the field initializer gives the longer text.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                m_copyButton.Text = $" {AppResources.Button_Copy} ";
            }
            

            m_copyButton.Clicked += OnCopyButtonClicked;
            m_emailButton.Clicked += OnEmailButtonClicked;

            // The label starts empty, so a freshly built row shows only its two buttons until
            // SetInfo supplies a description.
            m_descriptionLabel.Text = "";

            this.Orientation = StackOrientation.Horizontal;
            this.Padding = new Thickness(10);

            this.Children.Add(m_descriptionLabel);
            this.Children.Add(m_copyButton);
            this.Children.Add(m_emailButton);
        }

        public void Reset()
        {
            m_index = -1;
            m_descriptionLabel.Text = "";
        }

        public void SetInfo(int aIndex, string aLinkDescription)
        {
            m_index = aIndex;
            m_descriptionLabel.Text = aLinkDescription;
        }

        public void OnCopyButtonClicked(object sender, EventArgs e)
        {
            m_hostedVideo.OnButtonClicked(m_index, HostedVideo.LaunchActionType.COPY);
        }

        public void OnEmailButtonClicked(object sender, EventArgs e)
        {
            // BaseDevice.CreateNewInstance runs before the email action is dispatched, so the
            // owner's handler runs after it. The copy handler makes no such call.
            BaseDevice.CreateNewInstance();
            m_hostedVideo.OnButtonClicked(m_index, HostedVideo.LaunchActionType.EMAIL);
        }
    }
}
