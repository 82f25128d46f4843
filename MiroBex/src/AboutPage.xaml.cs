/*
 * Builds an About screen that fills labels with product, registration, version, device and IM
 * manager details, and uses the App's upgrade strategy to choose between an in-app update box and
 * a check-for-updates link. Link labels get tap handlers that open the system browser and then
 * switch to the visited colour. Voice help commands are rebuilt each time the page appears. When
 * the focus state is shown, the constructor builds a tab order of visible buttons and key presses
 * cycle focus through it. FederatedIdentityDetails is a separate holder for sign-in details that
 * can be reset for reuse.
 */
using System;
using System.Collections.Generic;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MyRoomUtil;
using Base;
using static Base.Util;

namespace MiroBex
{
	/// <summary>
	/// Plain holder for sign-in details; Reset clears only the email, response code and details, so
	/// startDT and logonType keep their values.
	/// </summary>
	internal class FederatedIdentityDetails
	{
		public string emailAddress = "";

		public short responseCode;

		/// <summary>
		/// Set in UTC when the instance is created; Reset does not move it.
		/// </summary>
		public DateTime startDT = DateTime.UtcNow;

		public LogonType logonType = LogonType.Unknown;

		public Dictionary<string, string> details = new Dictionary<string, string>();

		/// <summary>
		/// The dictionary is cleared in place rather than replaced, so any code holding a reference
		/// to it sees it empty.
		/// </summary>
		public void Reset()
		{
			emailAddress = "";
			responseCode = 0;
			details.Clear();
		}
	}

	public partial class AboutPage : ContentPage, IKeysGesturesHandler
	{
		private string m_clientVersion;
		private string m_serverVersion;
		private string m_whatsNewUrl;
		private string m_myRoomUrl;
		private string m_checkForUpdatesUrl;
		/// <summary>
		/// Hex strings passed to Color.FromHex: the first colours an unvisited link label, the
		/// second replaces it once the browser has been opened.
		/// </summary>
		private string m_hexColorLink = "0645AD";
		private string m_hexColorVisitedLink = "0B0080";

		private VoiceCommandMgr m_vcMgr;

		private View m_viewWithKeyboardFocus;
		private List<View> m_viewsInTabOrder;

		public event EventHandler GetDeviceRegistrationKey;

		/// <summary>
		/// whatsNewUrl and myRoomUrl may be null; each link is shown only when its URL is an
		/// absolute, well-formed URI.
		/// </summary>
		public AboutPage(Base.UserRecord userRecord, string clientVersion, string serverVersion, string imManager, string whatsNewUrl = null, string myRoomUrl = null)
		{
			Logger.DLog("AboutPage: clientVersion = {0}, serverVersion = {1}, IM mgr = {2}, whatsNewUrl = {3}, myRoomUrl = {4}",
						clientVersion, serverVersion, imManager, whatsNewUrl, myRoomUrl);

			m_clientVersion = clientVersion;
			m_serverVersion = serverVersion;
			m_whatsNewUrl   = whatsNewUrl;
			m_myRoomUrl = myRoomUrl;
			m_hexColorLink = "0645AD";
			m_hexColorVisitedLink = "0B0080";

			InitializeComponent();

			// The bar colours are changed only when the main page is a NavigationPage; otherwise
			// only this page's background is set.
			NavigationPage current = Application.Current.MainPage as NavigationPage;
			if (current != null)
			{
				current.BarTextColor = Color.White;
				current.BarBackgroundColor = UiUtils.draroroSlate;
				current.BackgroundColor = UiUtils.draroroSlate;
			}
			this.BackgroundColor = Color.White;

			        Title = string.Format(MiroBex.Resx.AppResources.Title_About, APP_SHORTTITLE);

			        lbl_productName.Text = APP_TITLE;
			img_draroroLogo.Source         = "draroroLogo.png";
			        lbl_draroroCopyright.Text = MiroBex.Resx.AppResources.Label_DraroroCopyright;
			if (!Util.IsVRG)
			{
				img_logo.Source = "myroom.png";
			}

			// organizationName must not be null; an empty name hides the registration label
			// instead of showing an empty sentence.
			if (userRecord.organizationName.Length > 0)
			{
				lbl_registration.Text = string.Format(MiroBex.Resx.AppResources.Label_RegisteredTo, userRecord.organizationName);
			}
			else
			{
				lbl_registration.IsVisible = false;
			}

              lbl_versionTitle.Text  = MiroBex.Resx.AppResources.Title_Version;
			lbl_versionNumber.Text   = APP_SHORTTITLE + " - " + clientVersion;

			btn_getAddlDeviceRegistrationKey.Text = MiroBex.Resx.AppResources.Label_GetDeviceRegistrationKey;
			btn_getAddlDeviceRegistrationKey.IsVisible = Util.IsVRG;

			// Each strategy fully decides which of the two update containers is visible, so every
			// branch below sets both of them.
			App.AboutBoxUpgradeStrategy aboutBoxUpgradeStrategy = App.GetAboutBoxUpgradeStrategy();

			if (aboutBoxUpgradeStrategy == App.AboutBoxUpgradeStrategy.ShowMyRoomUpgrade)
			{
				checkForUpdatesContainer.IsVisible = false;
				// The update box appears only when the server version is strictly newer than the
				// client; see canShowUpdateOption.
				if (canShowUpdateOption(clientVersion, serverVersion))
				{
					lbl_newVersionTitle.Text = MiroBex.Resx.AppResources.Title_LatestVersion;
					lbl_newVersionNumber.Text = serverVersion;
					btn_updateVersion.Text = MiroBex.Resx.AppResources.Button_UpdateVersion;

					if (m_whatsNewUrl != null && m_whatsNewUrl.Length > 0 &&
					    Uri.IsWellFormedUriString(m_whatsNewUrl, UriKind.Absolute))
					{
						lbl_whatsNew.Text = MiroBex.Resx.AppResources.Label_WhatsNew;
						lbl_whatsNew.TextColor = Color.FromHex(m_hexColorLink);
						var whatsNewTapped = new TapGestureRecognizer();
						whatsNewTapped.Tapped += OnWhatsNewTapped;
						lbl_whatsNew.GestureRecognizers.Add(whatsNewTapped);
						lbl_whatsNew.IsVisible = true;
					}
					else
					{
						lbl_whatsNew.IsVisible = false;
					}

					// Show message about new version
					newVersionContainer.IsVisible = true;
				}
				else
				{
					// Hide message about new version
					newVersionContainer.IsVisible = false;
				}
			}
			else if (aboutBoxUpgradeStrategy == App.AboutBoxUpgradeStrategy.ShowGoogleUpdateCheckLink)
			{
				// Hide message about new version
				newVersionContainer.IsVisible = false;

				// Setup the check for updates container
				m_checkForUpdatesUrl = App.GetCheckForUpdateUrl();
				// The URL must not be null; an empty URL hides the whole container.
				if (m_checkForUpdatesUrl.Length > 0)
				{
					checkForUpdatesContainer.IsVisible = true;
					btn_checkForUpdates.Text = MiroBex.Resx.AppResources.Button_CheckForUpdates;
				}
				else
				{
					checkForUpdatesContainer.IsVisible = false;
				}
			}
			else
			{
				// Hide both the new version message and the Check for Updates container.
				newVersionContainer.IsVisible = false;
				checkForUpdatesContainer.IsVisible = false;
			}

			updateDeviceInfo();

			        lbl_imMgrTitle.Text = MiroBex.Resx.AppResources.Title_ImManager;
			lbl_imMgrAddress.Text = imManager;

			lbl_productIncludesTitle.Text = MiroBex.Resx.AppResources.Title_ProductInformation;
			lbl_productIncludesText.Text = MiroBex.Resx.AppResources.Label_ProductIncludesDetail;
			if (myRoomUrl != null && myRoomUrl.Length > 0 &&
				Uri.IsWellFormedUriString(myRoomUrl, UriKind.Absolute))
			{
				lbl_myRoomLink.Text    = myRoomUrl;
				lbl_myRoomLink.TextColor = Color.FromHex(m_hexColorLink);
				var myRoomTapped = new TapGestureRecognizer();
				myRoomTapped.Tapped += OnMyRoomLinkTapped;
				lbl_myRoomLink.GestureRecognizers.Add(myRoomTapped);
				lbl_myRoomLink.IsVisible = true;
			}
			else
			{
				lbl_myRoomLink.IsVisible = false;
			}

			// On iOS the update button is hidden even when the new-version box shows, which also
			// keeps it out of the tab order built below.
			if (Device.RuntimePlatform == Device.iOS)
			{
				btn_updateVersion.IsVisible = false;
			}

			// Create button for less-visual voice commands
			Grid wrapper = (Grid)Content;
			Button cmdClose = new Button
			{
				WidthRequest = 1,
				HeightRequest = 1,
				BackgroundColor = Color.Transparent,
				StyleId = MiroBex.Resx.VoiceCommands.VC_CloseDialog,
			};
			Grid.SetRow(cmdClose, 0);
			wrapper.Children.Add(cmdClose);

			cmdClose.Clicked += (s, e) =>
			{
				Application.Current.MainPage.Navigation.PopAsync();
			};

			// Create the voice command mgr without escaping for the AboutBox page
			m_vcMgr = new VoiceCommandMgr(this, false);

			// The tab order exists only in this mode; it holds the update button, then the key
			// button (each only if visible), then the close button, so it is never empty here.
			if (App.IsShowFocusState)
			{
				btn_close.IsVisible = true;
				btn_close.StyleId = MiroBex.Resx.VoiceCommands.VC_CloseDialog;
				m_viewsInTabOrder = new List<View>();
				if (btn_updateVersion.IsVisible)
				{
					m_viewsInTabOrder.Add(btn_updateVersion);
				}
				if (btn_getAddlDeviceRegistrationKey.IsVisible)
				{
					m_viewsInTabOrder.Add(btn_getAddlDeviceRegistrationKey);
				}
				m_viewsInTabOrder.Add(btn_close);
			}
		}

		/// <summary>
		/// For example, manufacturer "Maker", model "M1", architecture "arm64" and release "10"
		/// give "Maker M1 (arm64)\r\n10"; with an empty architecture the brackets are left out.
		/// </summary>
		private void updateDeviceInfo ()
		{
			        lbl_deviceTitle.Text = MiroBex.Resx.AppResources.Title_Device;

			IDevice device = BaseDevice.CreateNewInstance.Invoke();
			string architecture = device.GetArchitecture();
			string deviceInfo = device.GetManufacturer() + " " + device.GetModel();

			if (!string.IsNullOrEmpty(architecture))
			{
				deviceInfo += " (" + architecture + ")";
			}

			deviceInfo += "\r\n" + device.GetVersionRelease();

			lbl_deviceInfo.Text = deviceInfo;
		}

		/// <summary>
		/// The visited colour is applied only after Browser.OpenAsync completes.
		/// </summary>
		private async void OnMyRoomLinkTapped(object sender, System.EventArgs e)
		{
			Uri baseUri = new Uri(m_myRoomUrl);
			await Browser.OpenAsync(baseUri);
			lbl_myRoomLink.TextColor = Color.FromHex(m_hexColorVisitedLink);
		}

		private async void OnWhatsNewTapped (object sender, System.EventArgs e)
		{
			Uri baseUri = new Uri (m_whatsNewUrl);
			await Browser.OpenAsync(baseUri);
			lbl_whatsNew.TextColor = Color.FromHex(m_hexColorVisitedLink);
		}

		/// <summary>
		/// The About page is popped first, and the App's update runs after that.
		/// </summary>
		private async void OnUpdateVersionClicked (object sender, System.EventArgs arg)
		{
			await Application.Current.MainPage.Navigation.PopAsync();
			((App)Application.Current).UpdateVersion();
		}

		private async void OnCheckForUpdatesClicked (object sender, System.EventArgs e)
		{
			// m_checkForUpdatesUrl is assigned only in the check-for-updates strategy branch,
			// which is also the only branch that shows this button's container.
			if (m_checkForUpdatesUrl.Length > 0)
			{
				Logger.DLog("AboutPage.OnCheckForUpdatesClicked(): open URL[{0}]", m_checkForUpdatesUrl);
				Uri baseUri = new Uri (m_checkForUpdatesUrl);
				await Browser.OpenAsync(baseUri);
			}
		}

		private bool canShowUpdateOption (string clientVersion, string serverVersion)
		{
			bool result = false;
			if ((clientVersion != null) && (serverVersion != null))
			{
				if (serverVersion != clientVersion)
				{
					String[] versionServerArray = serverVersion.Split(new char[] { '.' });
					String[] versionClientArray = clientVersion.Split(new char[] { '.' });

					// For a one-dimensional array GetLength(0) is the same as Length.
					if ((versionServerArray.GetLength(0) == 4) && (versionClientArray.GetLength(0) == 4))
					{
						try
						{
							int sMajor = Int32.Parse(versionServerArray [0]);
							int sMinor = Int32.Parse(versionServerArray [1]);
							int sMD    = Int32.Parse(versionServerArray [2]);
							int sBuild = Int32.Parse(versionServerArray [3]);

							int cMajor = Int32.Parse(versionClientArray [0]);
							int cMinor = Int32.Parse(versionClientArray [1]);
							int cMD    = Int32.Parse(versionClientArray [2]);
							int cBuild = Int32.Parse(versionClientArray [3]);

							if (cMajor < sMajor)
							{
								result = true;
							}
							else if (cMajor == sMajor)
							{
								if (cMinor < sMinor)
								{
									result = true;
								}
								else if (cMinor == sMinor)
								{
									if (cMD < sMD)
									{
										result = true;
									}
									else if (cMD == sMD)
									{
										if (cBuild < sBuild)
										{
											result = true;
										}
									}
								}
							}
						}
						catch (FormatException)
						{
							// Something is wrong in the version numbers, cannot continue
							result = false;
						}
					}
				}
			}
			Logger.DLog("AboutPage.canShowUpdateOption: {0}", result);
			return result;
		}

		/// <summary>
		/// The help list is rebuilt on every appearance, not only on first load.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			updateHelpCommandList();
		}

		/// <summary>
		/// Clearing first stops commands from piling up when the page appears again; the update
		/// command is added under the same check that shows the update box.
		/// </summary>
		private void updateHelpCommandList()
		{
			m_vcMgr.Clear();

			m_vcMgr.AddHelpCmd(MiroBex.Resx.VoiceCommands.VC_CloseDialog);

			if (canShowUpdateOption(m_clientVersion, m_serverVersion))
			{
				m_vcMgr.AddHelpCmd(MiroBex.Resx.AppResources.Button_UpdateVersion);
			}

			m_vcMgr.UpdateShowHelp();
		}

		/// <summary>
		/// The page is popped before the key request. The event is raised on the main thread, and
		/// when nobody has subscribed the App handles the request itself.
		/// </summary>
		private async void OnGetAddlDeviceRegistrationKey(object sender, System.EventArgs e)
		{
			Logger.DLog ("AboutPage.OnGetAddlDeviceRegistrationKey()");
			await Application.Current.MainPage.Navigation.PopAsync();

			Device.BeginInvokeOnMainThread(() =>
			{
				if (GetDeviceRegistrationKey == null)
				{
					((App)Application.Current).GetAdditionalDeviceRegistrationKey();
				}
				else
				{
					GetDeviceRegistrationKey(this, new EventArgs());
				}
			});
		}

		private void OnCloseButtonClicked(object sender, System.EventArgs e)
		{
			Logger.DLog("AboutPage.ClosePage");
			Application.Current.MainPage.Navigation.PopAsync();
		}

		public void SetFocus()
		{
			if (!App.IsShowFocusState)
			{
				return;
			}

			// Starts keyboard focus at the first view in tab order.
			if (m_viewsInTabOrder.Count > 0)
			{
				SetFocus(m_viewsInTabOrder[0]);
			}
		}

		/// <summary>
		/// The first key press only places focus on the first view and consumes the key. Left or
		/// Tab moves forward and Right or Shift+Tab moves back, both wrapping; for example, with
		/// three views and focus at index 2, Tab gives 3, which wraps to 0. Any other key
		/// re-focuses the current view. The method returns true every time.
		/// </summary>
		public bool OnKeyPressedEvent(KeyCode keyCode)
		{
			Logger.DLog("AboutPage.OnKeyPressedEvent: keyCode = {0} ", keyCode);

            if (m_viewWithKeyboardFocus == null)
            {
                SetFocus();
                return true;
            }

            // If the focused view is not in the list, IndexOf gives -1, so Tab lands on index 0
            // and Shift+Tab on the last view.
            int id = m_viewsInTabOrder.IndexOf(m_viewWithKeyboardFocus);

			if (keyCode == KeyCode.POV0_Left || keyCode == KeyCode.Keyboard_Tab)
			{
				id += 1;
				if (id >= m_viewsInTabOrder.Count)
				{
					id = 0;
				}
			}
			else if (keyCode == KeyCode.POV0_Right || keyCode == KeyCode.Keyboard_ShiftTab)
			{
				id -= 1;
				if (id < 0)
				{
					id = m_viewsInTabOrder.Count - 1;
				}
			}

			View v = m_viewsInTabOrder[id];

			SetFocus(v);

			return true;
		}

		/// <summary>
		/// The focused view is recorded whatever its type, but only a Button gets a real Focus
		/// call.
		/// </summary>
		private void SetFocus(View v)
		{
			m_viewWithKeyboardFocus = v;
			if (v is Button)
			{
				((Button)v).Focus();
			}
		}
	}
}
