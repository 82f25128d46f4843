using System;
using Vclient;
using Base;
using static Base.Util;

using Xamarin.Forms;

namespace MiroBex
{
	public partial class LoginPage : ContentPage
	{
		public bool IsWaitingAuthentication
		{
			get { return m_isWaitingClientAuthorization; }
		}

		/// <summary>
		/// Sets a 5000 ms manager socket timeout and subscribes to manager events for the page's
		/// lifetime.
		/// </summary>
		public LoginPage (ManagerClient man)
		{
			InitializeComponent ();

			ShowReenterOption(false);

            m_manager = man;
			m_manager.MgSocketTimeout = 5000;

			// default to "No" in the "Save User Name" switch
			m_saveUserName.IsToggled = false;

			Reload ();
			LocalizeText ();

			m_manager.ReceivedMgConnectRequest += OnListenReceivedAsync;
			MessagingCenterX.Subscribe<LoginPage> (this, "AppTapped", (sender) => {
				AppTapped ();
			}, null);

			m_user.PropertyChanged += (sender, args) => {
				if (args.PropertyName == "Text") {
					LoginEntryChanged();
				}
			};
			m_password.PropertyChanged += (sender, args) => {
				if (args.PropertyName == "Text") {
					LoginEntryChanged();
				}
			};
			m_room_key.PropertyChanged += (sender, args) => {
				if (args.PropertyName == "Text") {
					LoginEntryChanged();
				}
			};

			m_manager.listener += AsyncMsgMgr;
		}

		public void Reload()
		{
			// default to white color - otherwise sometimes it is gray
			m_logon_button.TextColor = Color.White;
			m_appNameText.TextColor = Constants.colorDarkBrand;

			m_bgLayout.BackgroundColor = Constants.colorBackgroundDark; 

			m_user.BackgroundColor = Constants.colorBackgroundDarkLighter;
			m_user.TextColor = Color.White;
			
			m_password.BackgroundColor = Constants.colorBackgroundDarkLighter;
			m_password.TextColor = Color.White;
			
			m_room_key.BackgroundColor = Constants.colorBackgroundDarkLighter;
			m_room_key.TextColor = Color.White;

			m_versionLabel.TextColor = Constants.colorLightText;

			m_freeTrialText.TextColor = Color.White;
			m_freeTrialText.BackgroundColor = Constants.colorBackgroundDarkLighter;

			m_saveUserName.Checked = true;
		}

		private void ReloadVRG()
		{
			m_logon_button.TextColor = Color.White;
			m_appNameText.TextColor = Color.White;
			m_bgLayout.BackgroundColor = Constants.colorBackgroundPage;

			m_versionLabel.TextColor = Constants.colorLightText;
		}
			
		void OnHaveServerAccount(object sender, EventArgs args)
		{
			HaveServerAccount(!m_haveServerAccount);
		}

		/// <summary>
		/// Fields count by mode: user or password with a server account, the room key without one.
		/// With none filled the button turns off, and filling one turns it back on.
		/// </summary>
		public void LoginEntryChanged()
		{
			//only enable if they've come to the login fields and entered
			//something in at least one of the fields
			bool anyHaveContent = false;
			if (m_haveServerAccount && !String.IsNullOrWhiteSpace(m_user.Text))
			{ 
				anyHaveContent = true;
			}
			if (m_haveServerAccount && !String.IsNullOrWhiteSpace(m_password.Text))
			{ 
				anyHaveContent = true;
			}
			if (!m_haveServerAccount && !String.IsNullOrWhiteSpace(m_room_key.Text))
			{ 
				anyHaveContent = true;
			}
			//must have content to enable button
			if (anyHaveContent)
			{	//entered an email address use gal/pwd logging
				m_autoEnterWithKey = false;
				m_logon_button.IsEnabled = true;
			}
			else
			{
				m_logon_button.IsEnabled = false;
			}
		}
			
		/// <summary>
		/// The constructor for this object is set to start listening
		/// to the server. If we are sent a direct lauch into a room key
		/// then when we have successfully connected we will close this form
		/// and send a message to the server with the key.
		/// Or if we fail to connect we will show this form.
		/// </summary>
		async void OnListenReceivedAsync (object sender, EventArgs e)
		{
			//We are running in a worker thread, so update the UI in the main thread
			await Device.InvokeOnMainThreadAsync (() => 
				{
					//it's sending us to a key
					if (m_manager.userRecord.logonType == LogonType.QuickOrTryKey)
					{
						SetSpinning(true);
					}
				});
		}

		/// <summary>
		/// there is a disconnect because the app has been 
		/// sent to the background and killed
		/// so we need to try to reconnect here
		/// and setup the page accordingly
		/// </summary>
		public void ReConnectAfterSleep()
		{
			//set some mGmt variables/properties
			m_manager.ResetMgCollections();

			//set to re-connect
			m_autoEnterWithKey = true;
			m_logon_button.IsEnabled = false;

			//Attempt to reconnect
			SetSpinning(true);
			MessagingCenter.Send<LoginPage> (this, "AppTapped");
		}

		/// <summary>
		/// Locals the strings callback.
		/// </summary>
		private void LocalizeText()
		{
			m_freeTrialText.Text = MiroBex.Resx.AppResources.Label_TryItFree;
			m_have_server_account.Text = MiroBex.Resx.AppResources.Label_HaveServerAccount;
			m_logon_button.Text = MiroBex.Resx.AppResources.Button_Enter;
			m_labelUsernameEmail.Text = MiroBex.Resx.AppResources.Label_UsernameEmail;
			m_labelPassword.Text = MiroBex.Resx.AppResources.Label_Password;
			m_roomCode.Text = MiroBex.Resx.AppResources.Label_RoomCode;
			m_saveUserNameText.Text = MiroBex.Resx.AppResources.Label_SaveUserName;
		}

		/// <summary>
		/// Hit the web server to get the versions
		/// its almost like broadcasting a general message to the room using a different connection
		/// step one - in OnLoginPressed - make an initial connection, and get room listing
		/// </summary>
		async public void OnLoginPressed(object sender, EventArgs args)
		{
			Logger.DLog("OnLoginPressed");
				
            m_loginFailedDlgShown = false;
			m_logon_button.IsEnabled = false;
            SetSpinning(true);
			if (!string.IsNullOrWhiteSpace(m_user.Text) && !string.IsNullOrWhiteSpace(m_password.Text))
			{
				await DoAuthenticateAccount(m_user.Text, m_password.Text);
			}
			else
			{
				m_manager.BeginConnect ();
			}
		}

		private void OnSignInWithEmailPressed(object sender, EventArgs args)
		{
			m_manager.userRecord.customAuthInfoUrl = null;
			m_manager.userRecord.customLogonUrl = null;
			m_manager.userRecord.automaticallyLogon = false;
			m_manager.userRecord.logonType = LogonType.QuickOrTryKey;
			m_manager.userRecord.displayName = "";
			m_manager.userRecord.Key = "";
			SetSpinning(false);
			ShowTryItOption(false);
			ShowRoomKeyOption(false);
			ShowSignInOptions(true);

			m_user.Text = "";
			m_password.Text = "";
		}

		private void OnTryItRoomKeyPressed(object sender, EventArgs args)
		{
			m_manager.userRecord.customAuthInfoUrl = null;
			m_manager.userRecord.customLogonUrl = null;
			m_manager.userRecord.automaticallyLogon = false;
			m_manager.userRecord.logonType = LogonType.QuickOrTryKey;
			m_manager.userRecord.displayName = "";
			m_manager.userRecord.Key = "";
			SetSpinning(false);
			ShowSignInOptions (false);
			ShowRoomKeyOption(true);
			ShowTryItOption(true);
		}

		public void OnWaitingManagerLogon()
		{
			Invoke(() =>
				{
					ShowTryItOption(false);
					ShowSignInOptions(false);
					ShowRoomKeyOption(false);

					m_logon_button.Text = MiroBex.Resx.AppResources.Button_EnterVirtualRoom;
				});
		}

		public void OnLogOut()
		{
			Logger.DLog("LoginPage.OnLogOut");

			RestoreRoomKey(false);

			SetSpinning(false);

			m_logon_button.Text = MiroBex.Resx.AppResources.Button_SignIn;
			m_logon_button.IsEnabled = true;

			//displayed failed dialog, don't go back to current state
			if (m_loginFailedDlgShown)
			{
				m_loginFailedDlgShown = false;
			}
			else
			{
				ShowSignInOptions(m_haveServerAccount && !IsVRG);

				ShowRoomKeyOption(!m_haveServerAccount && !IsVRG);

				ShowReenterOption(IsVRG  && m_manager.userRecord.automaticallyLogon);
			}
		}

		public void OnLostConnection()
		{
            Logger.DLog("OnLostConnection");
			SetSpinning(false);

			if ( CurrentMode == LoginPageMode.WaitingClientAuthorization )
			{
				
				SetSpinning(false);

				ShowSignInOptions(m_haveServerAccount);

				ShowRoomKeyOption(!m_haveServerAccount);

				ShowTryItOption(false);

				m_logon_button.Text =  MiroBex.Resx.AppResources.Button_Enter;
			}
		}

		public void OnResume()
		{
			Logger.DLog("LoginPage.OnResume - current page = {0}", CurrentMode);

			if (CurrentMode == LoginPageMode.WaitingClientAuthorization)
			{
				if (!IsShowingPage(m_clientAuthInfoWebView) && m_clientAuthInfoWebView.CanGoBack)
				{
					m_clientAuthInfoWebView.GoBack();
				}
			}
		}

		/// <summary>
		/// Returns true when the page used the back press. Auth web views go back first, and the
		/// custom logon view closes once it has no history.
		/// </summary>
		public bool BackButtonPressed()
		{
			bool handled = false;

			Logger.DLog ("LoginPage::BackButtonPressed - current mode = {0}", CurrentMode);

			if ( CurrentMode == LoginPageMode.WaitingClientAuthorization )
			{	// Google Sign In
				if (IsShowingPage(m_authWebView))
				{
					OnAuthorizationBackButtonPressed();
					return true;
				}
				else if (IsShowingPage(m_accountManagementAuthWebView))
				{
					OnAuthorizationBackButtonPressed();
					return true;
				}

				// Custom Logon Url
				if (IsShowingPage(m_clientAuthInfoWebView))
				{
					if (m_clientAuthInfoWebView.CanGoBack)
					{
						m_clientAuthInfoWebView.GoBack();
						return true;
					}

					CloseWebFormsGrid(false);
					SetSpinning(false);

					ShowSignInOptions(false);
					ShowRoomKeyOption(false);
					ShowTryItOption(false);
					ShowReenterOption(false);

					m_logon_button.Text = MiroBex.Resx.AppResources.Button_Enter;

					handled = true;
				}
			}

			return handled;
		}

		void SignInToggled(object sender, EventArgs args)
		{
			ReflectSignInToggleState(m_sign_in_check.Checked);
		}

		public void ReflectSignInToggleState(bool value)
		{
			if (value != m_sign_in_check.Checked)
			{
				m_sign_in_check.Checked = value;
			}

			m_signInManually.IsEnabled = value;
			m_signInManually.IsVisible = value;

			m_saveUserNameText.IsVisible = value;
			m_saveUserName.IsListening = value;
			m_saveUserName.IsVisible = value;
		}

		void Invoke(Action a)
		{
			Device.BeginInvokeOnMainThread (a);
		}

		void LanguageSelection_Clicked(object sender, EventArgs e)
		{
			LaunchLanguageSelection();
		}

		public async void LaunchLanguageSelection()
		{
			string lang = await DisplayActionSheet ("Language Selection?", "Cancel", null, LocalizedStringsUtil.SupportedLanguages());

			if ( lang != null && lang != "Cancel" )
			{
				Logger.DLog ("LAUNCH LANGUAGE SELECTION> {0}", lang);
				if (lang == "English")
				{
					((App)Application.Current).SetLanguage("en-US");
				}
				else
				{
					var myCulture = LocalizedStringsUtil.SupportedLanguageToCultureInfo(lang);
					if (myCulture != null)
					{
						((App)Application.Current).SetLanguage(myCulture.Name);
					}
					else
					{
						((App)Application.Current).SetLanguage("en-US");
					}
				}
				Reload ();
			}
		}

		void OnTapGestureTapped(object sender, EventArgs args)
		{
			Logger.DLog("Disabling login page buttons.");

			m_logon_button.IsEnabled = false;

			MessagingCenter.Send<LoginPage> (this, "AppTapped");
		}

		void SetLoginButtonTextColor(Color color)
		{
			m_logon_button.TextColor = color;	
		}

		public void ShowReenterOption(bool show)
		{
			Invoke(() =>
				{
					m_grid_reenter_option.IsVisible = show;
					// Make reenter button able to come back even during login process
					// the user of the device may need this option.
					m_reenter.IsEnabled = show;

					if (show)
					{
						m_mainView.Padding = Constants.shortPortraitModeMarginThickness;
					}
					else
					{
						m_mainView.Padding = Constants.regularPortraitModeMarginThickness;
					}

				});
		}

		/// <summary>
		/// Always re-enables the button, and hides it while spinning.
		/// </summary>
		public void SetSpinning(bool spinning)
		{
			SetLoginButtonTextColor(Color.White);

			Invoke(() =>
				{
					m_activity_indicator.IsRunning = spinning;
					//by default it's true in xaml, so if nothing turned off
					m_logon_button.IsEnabled = true;
					m_logon_button.IsVisible = !m_activity_indicator.IsRunning;
				});

		}

		private bool m_isWaitingClientAuthorization;
		private bool m_loginFailedDlgShown;
	}
}
