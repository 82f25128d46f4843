/*
 * Fills a device-registration panel with text from app resources, the registration key, and the
 * key's expiry converted to local time. The close button and the try-it section are mutually
 * exclusive: close appears only when requested and try-it is off. Tapping the try-it label raises
 * TryItClicked; the close button only hides the dialog.
 */
using System;
using System.Threading;
using Xamarin.Forms;

using Base;

namespace MiroBex
{
    public partial class RegisterDeviceDialog : ContentView
    {
        /// <summary>
        /// Raised with the dialog as sender when the try-it label is tapped. It stays null until
        /// someone subscribes, which OnTryItClicked checks.
        /// </summary>
        public EventHandler TryItClicked;

        public RegisterDeviceDialog(string regKey, DateTime expirationDateTime, bool includeCloseButton = false,
            bool showTryItButton = false)
        {
            InitializeComponent();

            Color myColor = Color.Black;

            lbl_title.Text = Resx.AppResources.Title_RegisterDevice;
            lbl_title.TextColor = myColor;

            lbl_registrationKey.Text = Resx.AppResources.Label_RegistrationKey;
            lbl_registrationKey.TextColor = myColor;

            lbl_instructions.Text = Resx.AppResources.Label_GiveKeyToAdmin;
            lbl_instructions.TextColor = myColor;

            lbl_registrationKeyValue.Text = regKey;
            lbl_registrationKeyValue.TextColor = myColor;

            // ToLocalTime treats a value of Unspecified kind as UTC and leaves a Local value
            // unchanged, which matches the "(UTC)" label in the log line below.
            DateTime localExpirationDateTime = expirationDateTime.ToLocalTime();
            string expiryDateTimeString = localExpirationDateTime.ToShortDateString() + " ";
            // note en is not specific
            if (Thread.CurrentThread.CurrentCulture.Name == "en-US")
            {
                // Only the exact en-US culture gets the 12-hour pattern, for example "3:05 PM".
                // Every other culture uses its own short time pattern.
                expiryDateTimeString += localExpirationDateTime.ToString("h:mm tt");
            }
            else
            {
                expiryDateTimeString += localExpirationDateTime.ToShortTimeString();
            }

            Logger.DLog("RegisterDeviceDialog: expires = {0}(UTC), {1}(local time)",
                expirationDateTime, expiryDateTimeString);

            lbl_expiration.Text = String.Format(Resx.AppResources.Label_RegistrationKeyExpiration,
                expiryDateTimeString);

            btn_closeDialog.Text = Resx.AppResources.Label_Close;

            // For example, includeCloseButton=true with showTryItButton=true hides the close
            // button and shows the try-it section.
            btn_closeDialog.IsVisible = includeCloseButton && !showTryItButton;
            horizontalRule_close.IsVisible = btn_closeDialog.IsVisible;

            frm_tryIt.IsVisible = showTryItButton;
            horizontalRule_tryIt.IsVisible = showTryItButton;

            lbl_TryItTitle.Text = Resx.AppResources.Label_NotReadyToRegister;

            var tgrRecognizer = new TapGestureRecognizer();
            tgrRecognizer.Tapped += (s, e) => { OnTryItClicked(s, e); };
            lbl_tryIt.Text = Resx.AppResources.Label_TryVRGNow;
            lbl_tryIt.TextColor = UiUtils.draroroGreen;
            lbl_tryIt.StyleId = "hf_make_clickable|" + lbl_tryIt.Text;
            lbl_tryIt.GestureRecognizers.Add(tgrRecognizer);
        }

        private void OnCloseButtonClicked(object sender, System.EventArgs e)
        {
            // Hides the dialog but leaves it in the layout, so the owner can show it again by
            // setting IsVisible.
            IsVisible = false;
        }

        public void SetFocus()
        {
            // Focus goes to the close button only when it is visible. Otherwise nothing is
            // focused.
            if (btn_closeDialog.IsVisible)
            {
                btn_closeDialog.Focus();
            }
        }

        private void OnTryItClicked(object sender, EventArgs e)
        {
            if (TryItClicked != null)
            {
                TryItClicked(this, new EventArgs());
            }
        }
    }
}
