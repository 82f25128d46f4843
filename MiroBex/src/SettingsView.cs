/*
 * Shows an overlay panel where the user edits and saves a proxy host and port, and opens an
 * upload-logs page. The constructor builds the whole tree: a half-transparent black backdrop
 * around a white panel. The panel holds a title and close row, a framed proxy input row with OK
 * and Cancel buttons, and a framed tappable upload-logs label. Whenever the view becomes visible,
 * InitSettings loads the saved host and port and disables both buttons. Typing in either entry
 * enables them. OK saves and disables them again, and Cancel reloads the saved values. Close hides
 * the view and raises Done.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Base;
using Vclient;

namespace MiroBex
{
	public class SettingsView : ContentView
	{
		/// <summary>
		/// Raised after Close has hidden the view, with this view as sender and the click's event
		/// args passed through.
		/// </summary>
		public event EventHandler Done;

		public SettingsView()
		{
			m_draroroSlate = Color.FromRgb(96, 121, 141);
			m_draroroGreen = Color.FromRgb(1, 169, 130);
			m_draroroGray = Color.FromRgb(104, 104, 104);
			m_colorDisabled = Color.Gray;
			// 24 on phones and 36 elsewhere; halving gives a corner radius of 12 or 18, which
			// makes the square OK and Cancel buttons round.
			m_preferredBtnWidth = Device.Idiom == TargetIdiom.Phone ? 24 : 36;
			m_preferredBtnCornerRadius = (int) (m_preferredBtnWidth / 2.0);

			m_labelTitle = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.Black,
				Text = Resx.AppResources.Title_Settings
			};
			Button btnClose = new Button
			{
				ImageSource = "closeBlack.png",
				WidthRequest = Device.Idiom == TargetIdiom.Phone ? 36 : 48,
				HeightRequest = Device.Idiom == TargetIdiom.Phone ? 36 : 48,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Start,
				StyleId = Resx.AppResources.Label_Close
			};
			btnClose.Clicked += OnCloseClicked;

			m_proxyLabel = new Label
			{
				TextColor = Color.Black,
				Text = Resx.AppResources.Label_EnterProxyHostPort,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};
			m_HostEntry = new Entry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				TextColor = Color.Black,
				PlaceholderColor = m_draroroGray,
				Placeholder = Resx.AppResources.Label_Host,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				Text = "",
				StyleId = Resx.AppResources.Label_Host
			};
			// Host and port share one handler, so an edit in either field enables both OK and
			// Cancel.
			m_HostEntry.TextChanged += OnProxyTextChanged;
			m_PortEntry = new Entry
			{
				WidthRequest = 100,
				BackgroundColor = Color.White,
				TextColor = Color.Black,
				PlaceholderColor = m_draroroGray,
				Placeholder = Resx.AppResources.Label_Port,
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				Text = "",
				StyleId = Resx.AppResources.Label_Port
			};
			m_PortEntry.TextChanged += OnProxyTextChanged;
			m_btnProxyOk = new Button
			{
				ImageSource = "checkmarkWhite.png",
				WidthRequest = m_preferredBtnWidth,
				HeightRequest = m_preferredBtnWidth,
				CornerRadius = m_preferredBtnCornerRadius,
				BackgroundColor = m_draroroGreen,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				StyleId = Resx.AppResources.Button_OK
			};
			m_btnProxyOk.Clicked += OnProxyOkClicked;
			m_btnProxyCancel = new Button
			{
				ImageSource = "closeWhite.png",
				WidthRequest = m_preferredBtnWidth,
				HeightRequest = m_preferredBtnWidth,
				CornerRadius = m_preferredBtnCornerRadius,
				BackgroundColor = Color.Red,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				StyleId = Resx.AppResources.Button_Cancel
			};
			m_btnProxyCancel.Clicked += OnProxyCancelClicked;
			// A label sits above one row holding host, a fixed 100-wide port field, a 4-unit
			// transparent spacer, then OK and Cancel; only the host entry expands to take spare
			// width.
			StackLayout inputs = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Children =
				{
					m_proxyLabel,
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							m_HostEntry,
							m_PortEntry,
							new BoxView
							{
								WidthRequest = 4,
								BackgroundColor = Color.Transparent
							},
							m_btnProxyOk,
							m_btnProxyCancel
						}
					}
				}
			};

			TapGestureRecognizer tapUploadLogs = new TapGestureRecognizer();
			tapUploadLogs.Tapped += OnUploadLogsTappedAsync;
			m_labelUploadLogs = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.Black,
				Text = Resx.AppResources.Label_UploadLogs,
				GestureRecognizers = { tapUploadLogs },
				StyleId = "hf_make_clickable|" + Resx.AppResources.Label_UploadLogs
			};

			StackLayout settingsLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				Padding = Device.Idiom == TargetIdiom.Phone ? 10 : 20,
				Spacing = 10,
				Children =
				{
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.Center,
						Padding = 0,
						Children =
						{
							m_labelTitle, btnClose
						}
					},
					new Frame
					{
						Padding = 10,
						BorderColor = m_draroroGreen,
						Content = inputs,
						HasShadow = false,
					},
					new Frame
					{
						Padding = 10,
						BorderColor = m_draroroGreen,
						Content = m_labelUploadLogs,
						HasShadow = false
					}
				}
			};
			Content = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromRgba(0, 0, 0, 127),
				Padding = Device.Idiom == TargetIdiom.Phone ? 10 : 20,
				Children =
				{
					settingsLayout
				}
			};
			// Reloads only when IsVisible turns true, so edits left unsaved from an earlier
			// showing are discarded each time the panel reappears; hiding the view does not
			// reload.
			PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == IsVisibleProperty.PropertyName && IsVisible)
				{
					Logger.DLog("SettingsView.IsVisible - init settings ");
					InitSettings();
				}
			};
		}

		private void OnProxyTextChanged(object sender, TextChangedEventArgs e)
		{
			// InitSettings writes the entries in code, which raises TextChanged too; the flag
			// stops those writes from enabling the buttons as if the user had edited.
			if (!m_isInitializingSettings)
			{
				m_btnProxyOk.IsEnabled = true;
				// IsEnabled was just set to true, so this always picks green; the colour tracks
				// the enabled state because disabled buttons are painted gray.
				m_btnProxyOk.BackgroundColor = m_btnProxyOk.IsEnabled ? m_draroroGreen : m_colorDisabled;
				m_btnProxyCancel.IsEnabled = true;
				m_btnProxyCancel.BackgroundColor = m_btnProxyCancel.IsEnabled ? Color.Red : m_colorDisabled;
			}
		}

		/// <summary>
		/// Discards edits by re-reading the saved values, which also disables both buttons again.
		/// </summary>
		private void OnProxyCancelClicked(object sender, EventArgs e)
		{
			Logger.DLog("SettingsView - discard proxy settings. reload the saved settings.");
			InitSettings();
		}

		private void OnProxyOkClicked(object sender, EventArgs e)
		{
			// If load returns null nothing is stored, yet the log still reports the entered values
			// and both buttons are disabled as if the save succeeded.
			IVSettings settings = VSettings.load(false);
			if (settings != null)
			{
				settings.ProxyHost = m_HostEntry.Text;
				settings.ProxyPort = m_PortEntry.Text;
				settings.SaveSettings();
			}

			Logger.DLog("SettingsView - save proxy settings - host[{0}], port[{1}] ",
				m_HostEntry.Text, m_PortEntry.Text);
			m_btnProxyOk.IsEnabled = false;
			m_btnProxyOk.BackgroundColor = m_btnProxyOk.IsEnabled ? m_draroroGreen : m_colorDisabled;
			m_btnProxyCancel.IsEnabled = false;
			m_btnProxyCancel.BackgroundColor = m_btnProxyCancel.IsEnabled ? Color.Red : m_colorDisabled;
		}

		private async void OnUploadLogsTappedAsync(object sender, EventArgs e)
		{
			// Skips the push when an UploadLogsPage is already the top page, so repeated taps
			// don't stack copies; the check compares type names and needs MainPage to be a
			// NavigationPage.
			if (!(Application.Current.MainPage as NavigationPage).CurrentPage.GetType().Name.Equals(typeof(UploadLogsPage).Name))
			{
				Logger.DLog("SettingsView - show UploadLogs page");
				UploadLogsPage uploadLogsPage = new UploadLogsPage("", "");
				await Application.Current.MainPage.Navigation.PushAsync(uploadLogsPage);
			}
		}

		private void OnCloseClicked(object sender, EventArgs e)
		{
			// Setting IsVisible to false does not trigger InitSettings, because the
			// PropertyChanged handler only acts on a true value.
			IsVisible = false;

			Done?.Invoke(this, e);
		}

		private void InitSettings()
		{
			// Must be set before the entries are written and cleared only at the end, or
			// OnProxyTextChanged would re-enable the buttons this method disables.
			m_isInitializingSettings = true;

			IVSettings settings = VSettings.load(false);
			// When load returns null the entries keep whatever text they already hold.
			if (settings != null)
			{
				m_HostEntry.Text = settings.ProxyHost;
				m_PortEntry.Text = settings.ProxyPort;
			}

			Logger.DLog("SettingsView.InitSettings - host[{0}], port[{1}] ",
				m_HostEntry.Text, m_PortEntry.Text);
			m_btnProxyOk.IsEnabled = false;
			m_btnProxyOk.BackgroundColor = m_btnProxyOk.IsEnabled ? m_draroroGreen : m_colorDisabled;
			m_btnProxyCancel.IsEnabled = false;
			m_btnProxyCancel.BackgroundColor = m_btnProxyCancel.IsEnabled ? Color.Red : m_colorDisabled;

			m_isInitializingSettings = false;
		}

		/// <summary>
		/// Re-applies the current resource strings to the title, the proxy label, both placeholders
		/// and the upload-logs label; entry text, saved settings and StyleIds are left unchanged.
		/// </summary>
		public void Reload()
		{
			m_labelTitle.Text = Resx.AppResources.Title_Settings;
			m_proxyLabel.Text = Resx.AppResources.Label_EnterProxyHostPort;
			m_HostEntry.Placeholder = Resx.AppResources.Label_Host;
			m_PortEntry.Placeholder = Resx.AppResources.Label_Port;
			m_labelUploadLogs.Text = Resx.AppResources.Label_UploadLogs;
		}

		#region Members
		private Color m_draroroSlate;
		private Color m_draroroGreen;
		private Color m_draroroGray;
		private Color m_colorDisabled;

		private double m_preferredBtnWidth;
		private int m_preferredBtnCornerRadius;

		private Label m_labelTitle;
		private Label m_proxyLabel;
		private Entry m_HostEntry;
		private Entry m_PortEntry;
		private Button m_btnProxyOk;
		private Button m_btnProxyCancel;
		private Label m_labelUploadLogs;

		/// <summary>
		/// True only while InitSettings runs.
		/// </summary>
		private bool m_isInitializingSettings = false;
		#endregion
	}
}
