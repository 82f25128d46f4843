/*
 * An editing palette overlay lets the user pick a drawing tool and a colour, erase, or close the
 * panel, and it reports every choice through MessagingCenter rather than through events. The
 * constructor builds the buttons and nested stacks, then calls Reset so that Select and Black
 * start out highlighted. Shared state is the current tool, the current colour and the two
 * permission flags that Configure sets. Show and Hide send "IsEditing", tool and colour clicks
 * send "ToolChanged" or "ColorChanged", and the erase buttons send "EraseSelected" or "EraseAll".
 * SetOrientation lays the tools and palette side by side or stacked.
 */
using System;

using Xamarin.Forms;

namespace MiroBex
{
	/// <summary>
	/// Listeners only receive these messages if they subscribe with EditToolbox as the sender type
	/// and with exactly the same message strings, so renaming a string silently disconnects them.
	/// </summary>
	public class EditToolbox : ContentView
	{
		/// <summary>
		/// Aqua marks the chosen tool or colour and White marks the rest; the handlers swap between
		/// just these two values.
		/// </summary>
		private Color m_borderColorSelected = Xamarin.Forms.Color.Aqua;
		private Color m_borderColorUnselected = Xamarin.Forms.Color.White;
		/// <summary>
		/// Black at 75% opacity behind the tool icons.
		/// </summary>
		private Color m_backgroundColor = Xamarin.Forms.Color.FromRgba(0, 0, 0, 0.75);

		/// <summary>
		/// No button maps to None; it is only assigned when creation is disabled, by Configure or
		/// by a tool click.
		/// </summary>
		public enum EditTool { None, Select, Pencil, Highlighter, Rectangle, Oval };
		private EditTool m_currentSelectedTool = EditTool.Select;
		private Color m_currentSelectedColor = Xamarin.Forms.Color.Black;
		/// <summary>
		/// Gates tool and colour clicks and is set only through Configure.
		/// </summary>
		private bool m_canCreate = true;
		private bool m_canDelete = true;

		private Button m_buttonSelect;
		private Button m_buttonPencil;
		private Button m_buttonHighlighter;
		private Button m_buttonRectangle;
		private Button m_buttonOval;

		private Button m_buttonEraseSelected;
		private Button m_buttonEraseAll;
		/// <summary>
		/// Shows the current colour as its background and toggles the colour strip open or closed.
		/// </summary>
		private Button m_buttonColorPalette;

		/// <summary>
		/// The colour strip, which stays hidden until the palette button toggles it.
		/// </summary>
		private StackLayout m_colorPalette;
		private Button m_buttonColorWhite;
		private Button m_buttonColorBlack;
		private Button m_buttonColorRed;
		private Button m_buttonColorBlue;
		private Button m_buttonColorYellow;
		private Button m_buttonColorGreen;


		public EditToolbox ()
		{
			// Starting hidden means the first Show call is a real transition and sends "IsEditing"
			// true.
			IsVisible = false;

			// The three platform arguments are equal, so every button is 42 units square on all
			// platforms.
			double size = Base.DeviceUtils.OnPlatform<double> (42, 42, 42);

			m_buttonSelect = new Button { ImageSource = "toolSelect.png", WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = m_backgroundColor };
			m_buttonSelect.Clicked += OnToolButtonClicked;
			m_buttonPencil = new Button { ImageSource = "toolPencil.png", WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = m_backgroundColor };
			m_buttonPencil.Clicked += OnToolButtonClicked;
			m_buttonHighlighter = new Button { ImageSource = "toolHighlighter.png", WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = m_backgroundColor };
			m_buttonHighlighter.Clicked += OnToolButtonClicked;
			m_buttonRectangle = new Button { ImageSource = "toolRectangle.png", WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = m_backgroundColor };
			m_buttonRectangle.Clicked += OnToolButtonClicked;
			m_buttonOval = new Button { ImageSource = "toolOval.png", WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = m_backgroundColor };
			m_buttonOval.Clicked += OnToolButtonClicked;

			// The erase and palette buttons keep a fixed white border and are never re-highlighted
			// by the selection handlers.
			m_buttonEraseSelected = new Button { ImageSource = "toolEraseSelected.png", WidthRequest = size, BorderWidth = 2, HeightRequest = size, BorderColor = Xamarin.Forms.Color.White, BackgroundColor = m_backgroundColor };
			m_buttonEraseSelected.Clicked += OnButtonEraseSelectedClicked;
			m_buttonEraseAll = new Button { ImageSource = "toolEraseAll.png", WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = Xamarin.Forms.Color.White, BackgroundColor = m_backgroundColor };
			m_buttonEraseAll.Clicked += OnButtonEraseAllClicked;
			m_buttonColorPalette = new Button { ImageSource = "toolColorWhite.png", WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = Xamarin.Forms.Color.White, BackgroundColor = Xamarin.Forms.Color.Black };
			m_buttonColorPalette.Clicked += OnColorPaletteButtonClicked;

			// Each colour button's BackgroundColor is the colour it selects; OnColorButtonClicked
			// reads it back, so changing it here changes the colour that is sent.
			m_buttonColorWhite = new Button { WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = Color.White };
			m_buttonColorWhite.Clicked += OnColorButtonClicked;
			m_buttonColorBlack = new Button { WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = Color.Black };
			m_buttonColorBlack.Clicked += OnColorButtonClicked;
			m_buttonColorRed = new Button { WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = Color.Red };
			m_buttonColorRed.Clicked += OnColorButtonClicked;
			m_buttonColorBlue = new Button { WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = Color.Blue };
			m_buttonColorBlue.Clicked += OnColorButtonClicked;
			m_buttonColorYellow = new Button { WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = Color.Yellow };
			m_buttonColorYellow.Clicked += OnColorButtonClicked;
			m_buttonColorGreen = new Button { WidthRequest = size, HeightRequest = size, BorderWidth = 2, BorderColor = m_borderColorUnselected, BackgroundColor = Color.Green };
			m_buttonColorGreen.Clicked += OnColorButtonClicked;


			StackLayout layoutToolsTop = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = Xamarin.Forms.Color.Transparent,
				Spacing = 4,
				Children =
				{
					m_buttonSelect, m_buttonPencil, m_buttonHighlighter, m_buttonRectangle, m_buttonOval,
					m_buttonEraseSelected, m_buttonEraseAll, m_buttonColorPalette
				}
			};

			// A separator between the tools and the palette; it is shown only while the palette is
			// open.
			var line = new BoxView { BackgroundColor = Xamarin.Forms.Color.Silver, HeightRequest = 2 };
			m_line = line;
			m_line.IsVisible = false;

			StackLayout layoutToolsBottom = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = Xamarin.Forms.Color.Transparent,
				Spacing = 4,
				Children =
				{
					m_buttonColorWhite, m_buttonColorBlack, m_buttonColorRed, m_buttonColorBlue,  m_buttonColorYellow, m_buttonColorGreen
				}
			};

			m_colorPalette = layoutToolsBottom;
			m_colorPalette.IsVisible = false;

			// The close button sits in the frame above the scroll view, so it stays visible
			// however far the tools are scrolled.
			var closeButton = new Button
			{
				ImageSource = "closeBlack.png",
				WidthRequest = 36,
				HeightRequest = 36,
				BackgroundColor = Xamarin.Forms.Color.Transparent,
				HorizontalOptions = LayoutOptions.End
			};
			// Going through Hide means closing also sends "IsEditing" false.
			closeButton.Clicked += (object s, EventArgs e) =>
			{
				Hide();
			};

			StackLayout mainLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill,
				BackgroundColor = Xamarin.Forms.Color.Transparent,
				Spacing = 4,
				Children =
				{
					layoutToolsTop, m_line, m_colorPalette
				}
			};

			// Kept so SetOrientation can switch this stack's direction later.
			m_mainLayout = mainLayout;

			// The scroll view keeps buttons reachable when the tools and palette are too tall or
			// wide to fit.
			ScrollView sv_mainLayout = new ScrollView
			{ Orientation = ScrollOrientation.Vertical, Content = m_mainLayout };

			var frame = new Frame
			{
				BackgroundColor = Xamarin.Forms.Color.FromRgba(25, 25, 25, 0.85),
				BorderColor = Color.Silver,
				Padding = 4,
				Content = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill,
					BackgroundColor = Xamarin.Forms.Color.Transparent,
					Spacing = 4,
					Children =
					{ closeButton, new BoxView { BackgroundColor = Xamarin.Forms.Color.Silver, HeightRequest = 2}, sv_mainLayout}
				}
			};

			var layout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.FillAndExpand,
				Children = { frame }
			};

			Content = layout;

			// Must run after m_line and m_colorPalette are assigned, because Reset writes to both
			// of them.
			Reset();
		}

		/// <summary>
		/// Sends "IsEditing" only on a hidden-to-visible change, so repeated calls send nothing
		/// extra.
		/// </summary>
		public void Show()
		{
			if (!IsVisible)
			{
				IsVisible = true;
				MessagingCenter.Send<EditToolbox, bool>(this, "IsEditing", true);
			}
		}

		/// <summary>
		/// The mirror of Show: it sends "IsEditing" false only when the panel was visible.
		/// </summary>
		public void Hide()
		{
			if (IsVisible)
			{
				IsVisible = false;
				MessagingCenter.Send<EditToolbox, bool>(this, "IsEditing", false);
			}
		}

		public bool IsEditing()
		{
			return IsVisible;
		}

		public EditTool CurrentTool()
		{
			return m_currentSelectedTool;
		}

		public Color CurrentColor()
		{
			return m_currentSelectedColor;
		}

		/// <summary>
		/// Sets the tool to Select and the colour to Black, highlights only those two buttons and
		/// collapses the palette. No "ToolChanged" or "ColorChanged" message is sent, so listeners
		/// are not told about the reset.
		/// </summary>
		public void Reset()
		{
			m_currentSelectedTool = EditTool.Select;
			m_currentSelectedColor = Color.Black;

			m_buttonSelect.BorderColor = m_borderColorSelected;
			m_buttonColorPalette.ImageSource = "toolColorWhite.png";
			m_buttonColorPalette.BackgroundColor = Xamarin.Forms.Color.Black;
			m_buttonColorBlack.BorderColor = m_borderColorSelected;

			m_line.IsVisible = false;
			m_colorPalette.IsVisible = false;
		}

		/// <summary>
		/// In landscape the separator becomes a 2-wide vertical bar between the side-by-side tools
		/// and palette; in portrait it is a 2-high horizontal bar.
		/// </summary>
		public void SetOrientation(bool isLandscapeOrientation)
		{
			if (isLandscapeOrientation)
			{
				m_mainLayout.Orientation = StackOrientation.Horizontal;
				m_line.HeightRequest = 0;
				m_line.WidthRequest = 2;
			}
			else
			{
				m_mainLayout.Orientation = StackOrientation.Vertical;
				m_line.HeightRequest = 2;
				m_line.WidthRequest = 0;
			}
		}

        /// <summary>
        /// Hides the buttons the caller may not use. Turning creation off forces the tool to None
        /// and collapses the palette. Turning it back on only reshows the buttons, so the tool
        /// stays None until a tool button is clicked.
        /// </summary>
        public void Configure(bool canCreate, bool canDelete)
        {
			m_canCreate = canCreate;
			m_canDelete = canDelete;

			m_buttonSelect   .IsVisible = canCreate;
			m_buttonPencil   .IsVisible = canCreate;
			m_buttonHighlighter.IsVisible = canCreate;
			m_buttonRectangle.IsVisible = canCreate;
			m_buttonOval     .IsVisible = canCreate;

			m_buttonEraseSelected.IsVisible = canDelete;
			m_buttonEraseAll     .IsVisible = canDelete;

			m_buttonColorPalette.IsVisible = canCreate;

			if (!canCreate)
			{
				// Sends only on an actual change, so repeated Configure(false, ...) calls do not
				// resend "ToolChanged".
				if (m_currentSelectedTool != EditTool.None)
				{
					m_currentSelectedTool = EditTool.None;
					MessagingCenter.Send<EditToolbox, EditTool>(this, "ToolChanged", m_currentSelectedTool);
				}

				m_colorPalette.IsVisible = false;
				m_line.IsVisible = false;
			}
		}

		void OnToolButtonClicked(object sender, EventArgs e)
		{
			// With creation disabled, any click forces None instead of the chosen tool and sends
			// "ToolChanged" once if the tool was not already None.
			if (!m_canCreate)
			{
				if (m_currentSelectedTool != EditTool.None)
				{
					m_currentSelectedTool = EditTool.None;
					MessagingCenter.Send<EditToolbox, EditTool>(this, "ToolChanged", m_currentSelectedTool);
				}

				return;
			}

			// Starting from the current tool means a sender that matches no tool button leaves the
			// tool unchanged and sends nothing.
			EditTool newTool = m_currentSelectedTool;

			if (sender == m_buttonSelect)
				newTool = EditTool.Select;
			else if (sender == m_buttonPencil)
				newTool = EditTool.Pencil;
			else if (sender == m_buttonHighlighter)
				newTool = EditTool.Highlighter;
			else if (sender == m_buttonRectangle)
				newTool = EditTool.Rectangle;
			else if (sender == m_buttonOval)
				newTool = EditTool.Oval;

			// Clicking the tool that is already active is a no-op: borders are unchanged and no
			// message is sent.
			if (newTool != m_currentSelectedTool)
			{
				m_currentSelectedTool = newTool;

				// Borders are assigned by sender identity, so exactly the clicked tool button
				// turns Aqua and the other four turn White.
				m_buttonSelect   .BorderColor = (sender == m_buttonSelect   ) ? m_borderColorSelected : m_borderColorUnselected;
				m_buttonPencil   .BorderColor = (sender == m_buttonPencil   ) ? m_borderColorSelected : m_borderColorUnselected;
				m_buttonHighlighter.BorderColor = (sender == m_buttonHighlighter) ? m_borderColorSelected : m_borderColorUnselected;
				m_buttonRectangle.BorderColor = (sender == m_buttonRectangle) ? m_borderColorSelected : m_borderColorUnselected;
				m_buttonOval     .BorderColor = (sender == m_buttonOval     ) ? m_borderColorSelected : m_borderColorUnselected;

				Base.Logger.DLog("EditToolbox.OnToolButtonClicked - new tool = {0}", m_currentSelectedTool);
				MessagingCenter.Send<EditToolbox, EditTool>(this, "ToolChanged", m_currentSelectedTool);
			}
		}

		void OnButtonEraseSelectedClicked(object sender, EventArgs e)
		{
			Base.Logger.DLog("EditToolbox.OnButtonEraseSelectedClicked()");
			MessagingCenter.Send<EditToolbox>(this, "EraseSelected");
		}

		void OnButtonEraseAllClicked(object sender, EventArgs e)
		{
			Base.Logger.DLog("EditToolbox.OnButtonEraseAllClicked()");
			MessagingCenter.Send<EditToolbox>(this, "EraseAll");
		}

		/// <summary>
		/// Each click flips the palette's visibility, and the separator follows it, for example
		/// closed to open shows both.
		/// </summary>
		void OnColorPaletteButtonClicked(object sender, EventArgs e)
		{
			Base.Logger.DLog("EditToolbox.OnColorPaletteButtonClicked - m_colorPalette.IsVisible = {0}", m_colorPalette.IsVisible);
			m_colorPalette.IsVisible = !m_colorPalette.IsVisible;
			m_line.IsVisible = m_colorPalette.IsVisible;
		}

		void OnColorButtonClicked(object sender, EventArgs e)
		{
			if (!m_canCreate)
				return;

			// The cast relies on this handler being attached only to the six colour buttons.
			Button colorButton = (Button)sender;
			Color newColor = colorButton.BackgroundColor;

			// Colours are compared by value, so clicking the already-chosen colour changes nothing
			// and sends no message.
			if (newColor != m_currentSelectedColor)
			{
				m_currentSelectedColor = newColor;
				m_buttonColorPalette.BackgroundColor = m_currentSelectedColor;

				// White and Yellow are light backgrounds, so the dark icon is used. For example,
				// picking Yellow gives a yellow button with "toolColor.png", while picking Red
				// gives "toolColorWhite.png".
				if (m_currentSelectedColor == Xamarin.Forms.Color.White || m_currentSelectedColor == Xamarin.Forms.Color.Yellow)
				{
					m_buttonColorPalette.ImageSource = "toolColor.png";
				}
				else
				{
					m_buttonColorPalette.ImageSource = "toolColorWhite.png";
				}

				// As with the tools, only the clicked colour button gets the Aqua border.
				m_buttonColorWhite .BorderColor = (sender == m_buttonColorWhite)  ? m_borderColorSelected : m_borderColorUnselected;
				m_buttonColorBlack .BorderColor = (sender == m_buttonColorBlack)  ? m_borderColorSelected : m_borderColorUnselected;
				m_buttonColorRed   .BorderColor = (sender == m_buttonColorRed)    ? m_borderColorSelected : m_borderColorUnselected;
				m_buttonColorBlue  .BorderColor = (sender == m_buttonColorBlue)   ? m_borderColorSelected : m_borderColorUnselected;
				m_buttonColorYellow.BorderColor = (sender == m_buttonColorYellow) ? m_borderColorSelected : m_borderColorUnselected;
				m_buttonColorGreen .BorderColor = (sender == m_buttonColorGreen)  ? m_borderColorSelected : m_borderColorUnselected;

				Base.Logger.DLog("EditToolbox.OnColorButtonClicked - new color = {0}", m_currentSelectedColor);
				
				MessagingCenter.Send<EditToolbox, Color>(this, "ColorChanged", m_currentSelectedColor);
			}
		}
		/// <summary>
		/// Declared here but assigned in the constructor before Reset, SetOrientation or the
		/// palette handler can use it.
		/// </summary>
		BoxView m_line;
		StackLayout m_mainLayout;
	}
}
