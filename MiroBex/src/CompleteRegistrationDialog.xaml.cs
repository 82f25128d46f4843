/*
 * Shows a registration confirmation dialog that names the user and the organization and offers
 * terms-of-service and privacy links and OK and Cancel buttons. The user's answer is reported
 * through a TaskCompletionSource<bool> that callers await through RegistrationCompletedTask: OK
 * gives true, Cancel or a call to Cancel() gives false. Link taps open the URL in the system
 * browser and recolor the link once the open call returns. On iOS the fixed 18 and 14 font sizes
 * are replaced by the platform's Medium and Small named sizes.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;

using Xamarin.Forms;
using Xamarin.Essentials;

using MiroBex.Resx;
using Base;

namespace MiroBex
{
    [DesignTimeVisible(false)]
    public partial class CompleteRegistrationDialog : ContentView
    {
        private string m_termsUrl;
        private string m_privacyUrl;
        private bool m_accepted;
        /// <summary>
        /// Set in OnSizeAllocated to the button given initial focus.
        /// </summary>
        private Button m_currentButton;
        /// <summary>
        /// Unvisited link color; a link switches to m_hexColorVisitedLink after its URL has been
        /// opened.
        /// </summary>
        private string m_hexColorLink = "0645AD";
        private string m_hexColorVisitedLink = "0B0080";
        private double m_fontSizeMedium = 18;
        private double m_fontSizeSmall = 14;
        /// <summary>
        /// Created in the constructor, so RegistrationCompletedTask is valid as soon as the dialog
        /// exists.
        /// </summary>
        private TaskCompletionSource<bool> m_taskCompleteSrc { get; set; }
        /// <summary>
        /// Completes once; a later OK or Cancel tap is ignored, while a second Cancel() call hits
        /// SetResult on an already-completed source, which throws InvalidOperationException.
        /// </summary>
        public Task<bool> RegistrationCompletedTask { get { return m_taskCompleteSrc.Task; } }
        /// <summary>
        /// OnSizeAllocated moves focus only while this is false.
        /// </summary>
        private bool m_hasTouchSupport = true;

        public CompleteRegistrationDialog(string name, string org, string termsUrl, string privacyUrl)
        {
            InitializeComponent();
            m_taskCompleteSrc = new TaskCompletionSource<bool>();

            m_termsUrl = termsUrl;
            m_privacyUrl = privacyUrl;

            m_hexColorLink = "0645AD";
            m_hexColorVisitedLink = "0B0080";

            if (Device.RuntimePlatform == Device.iOS)
            {
                m_fontSizeMedium = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                m_fontSizeSmall = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            }

            Color textColor = Color.Black;
            this.lbl_title.Text = AppResources.Title_CompleteRegistration;
            this.lbl_title.TextColor = textColor;
            this.lbl_title.FontSize = m_fontSizeMedium;

            // The format string receives name and org as its first and second arguments.
            this.lbl_deviceWillBeRegistered.Text = string.Format(AppResources.Label_DeviceRegisteredToOrg, name, org);
            this.lbl_deviceWillBeRegistered.TextColor = textColor;
            this.lbl_deviceWillBeRegistered.FontSize = m_fontSizeMedium;

            this.lbl_bySelectingOK.Text = AppResources.Label_BySelectingOK;
            this.lbl_bySelectingOK.FontSize = m_fontSizeSmall;

            this.lbl_termsLink.Text = AppResources.Label_TermsOfServiceLinkText;
            this.lbl_termsLink.TextColor = Color.FromHex(m_hexColorLink);
            this.lbl_termsLink.FontSize = m_fontSizeSmall;

            TapGestureRecognizer tapTermsOfService = new TapGestureRecognizer();
            tapTermsOfService.Tapped += OnTermsOfServiceTapped;
            this.lbl_termsLink.GestureRecognizers.Add(tapTermsOfService);

            this.lbl_privacyLink.Text = AppResources.Label_PrivacyStatement;
            this.lbl_privacyLink.TextColor = Color.FromHex(m_hexColorLink);
            this.lbl_privacyLink.FontSize = m_fontSizeSmall;

            TapGestureRecognizer tapPrivacyLink = new TapGestureRecognizer();
            tapPrivacyLink.Tapped += OnPrivacyTapped;
            this.lbl_privacyLink.GestureRecognizers.Add(tapPrivacyLink);

            this.btn_accept.Text = AppResources.Button_OK;
            this.btn_accept.Clicked += OnButtonClicked;

            this.btn_cancel.Text = AppResources.Button_Cancel;
            this.btn_cancel.Clicked += OnButtonClicked;
        }

        /// <summary>
        /// Resolves the task with false without any button press.
        /// </summary>
        public void Cancel()
        {
            m_accepted = false;
            m_taskCompleteSrc.SetResult(m_accepted);
        }
     
        void OnButtonClicked(object sender, EventArgs e)
        {
            // Identifies the OK button by comparing its Text with the localized OK string; any
            // other sender counts as a refusal.
            if (((Button)sender).Text == AppResources.Button_OK)
            {
                m_accepted = true;
            }
            else
            {
                m_accepted = false;
            }

            // TrySetResult keeps the first answer and ignores later clicks without throwing.
            m_taskCompleteSrc.TrySetResult(m_accepted);
        }

        async void OnTermsOfServiceTapped(object sender, EventArgs e)
        {
            // A null or malformed URL makes the Uri constructor throw before the browser opens,
            // and then the link color stays unchanged.
            await Browser.OpenAsync(new Uri(m_termsUrl));
            lbl_termsLink.TextColor = Color.FromHex(m_hexColorVisitedLink);
        }

        async void OnPrivacyTapped(object sender, EventArgs e)
        {
            await Browser.OpenAsync(new Uri(m_privacyUrl));
            lbl_privacyLink.TextColor = Color.FromHex(m_hexColorVisitedLink);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Zero sizes come before the real layout pass and are skipped; focus is given only
            // after a real size is allocated.
            if (!m_hasTouchSupport && width > 0 && height > 0)
            {
                btn_accept.Focus();
                m_currentButton = btn_accept;
            }
        }
     
        public void SetFocus()
        {
            Logger.DLog("CompleteRegistrationDialog.SetFocus ");

            // Focus moves to OK only when neither button already has it, so focus on Cancel is
            // kept.
            if (!btn_accept.IsFocused && !btn_cancel.IsFocused)
            {
                btn_accept.Focus();
            }
        }
    }
}
