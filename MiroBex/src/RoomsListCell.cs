/*
 * Builds the two Xamarin.Forms cells of a rooms list: a group header row and a room row. Each is a
 * horizontal StackLayout whose colour, text and icons come from bindings on the cell's
 * BindingContext. The header flips IsExpanded on a RoomGroupViewModel, by a row tap or, when
 * App.IsRunningOnHMT is true, by a 1x1 transparent button. The room row toggles favorite status
 * when its favorite image is tapped. When a bound name label's text changes, a view gets that name
 * as StyleId and is sent to App through MessagingCenter "ApplyContentDesc".
 */
using System;
using Xamarin.Forms;
using Vclient;
using Base;

namespace MiroBex
{
	internal class RoomsListGroupCell: ViewCell
	{
		public RoomsListGroupCell()
		{
			StackLayout sl = new StackLayout {
				BackgroundColor = Color.FromHex( "#e8f3fc" ),
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness( 12, 4 ),
				Spacing = 10
			};
			sl.SetBinding( StackLayout.BackgroundColorProperty, "BackgroundColorHexString" );

			// Room Name
			Button btnVoiceCmd = null;
			Label nameLabel = new Label {
				VerticalOptions = LayoutOptions.Center,
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			nameLabel.SetBinding( Label.TextProperty, "GroupName" );
			nameLabel.FontSize = Device.GetNamedSize( NamedSize.Medium, typeof( Label ) );	// Sets Text Size to same as other rows
			nameLabel.PropertyChanged += ( s, e ) =>
			{
				// Only Text changes matter here; other label property changes are ignored.
				if (e.PropertyName.Equals( "Text") && btnVoiceCmd != null)
				{
					btnVoiceCmd.StyleId = nameLabel.Text;
					//Send message to App.cs to apply a desc
					MessagingCenter.Send<App, View>( ( App )Application.Current, "ApplyContentDesc", btnVoiceCmd );
				}
			};

			// Expand/Minimize Image
			Image rdpImage = new Image {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				HeightRequest = 36
			};
			rdpImage.SetBinding( Image.SourceProperty, "ExpandStateIconSrc");

			sl.Children.Add( nameLabel );
			sl.Children.Add( rdpImage );

			//Added to help with accessibility in HMT
			if (App.IsRunningOnHMT( App.s_userRecord ))
			{
				// Added after the name and icon, with a 1x1 size and transparent background so it
				// takes almost no space in the row.
				btnVoiceCmd = new Button();
				btnVoiceCmd.WidthRequest = 1;
				btnVoiceCmd.HeightRequest = 1;
				btnVoiceCmd.BackgroundColor = Color.Transparent;

				btnVoiceCmd.Clicked += (s, e) =>
				{
					// The context is read at click time, so the current binding is used; a context
					// that is not a RoomGroupViewModel is ignored.
					RoomGroupViewModel roomVM = BindingContext as RoomGroupViewModel;
					if (roomVM != null)
						roomVM.IsExpanded = !roomVM.IsExpanded;
				};
				sl.Children.Add( btnVoiceCmd );
			}
			else
			{
				// If not HMT then allow user to touch row to expand
				TapGestureRecognizer tapGesture = new TapGestureRecognizer();
				tapGesture.Tapped += (s, e) =>
				{
					RoomGroupViewModel roomVM = BindingContext as RoomGroupViewModel;
					if (roomVM != null)
						roomVM.IsExpanded = !roomVM.IsExpanded;
				};
				sl.GestureRecognizers.Add( tapGesture );
			}
			View = sl;

		}
	}
	/// <summary>
	/// Room row: type image, name and, unless hidden, a tappable favorite image bound to
	/// FavoriteImageSrc.
	/// </summary>
	public class RoomsListCell: ViewCell
	{
		public RoomsListCell()
		{
			var sl = new StackLayout();
			sl.BackgroundColor = Color.White;
			sl.Orientation = StackOrientation.Horizontal;
			sl.Padding = new Thickness( 12, 4, 10, 4 );
			sl.Spacing = 10;
			sl.SetBinding( StackLayout.BackgroundColorProperty, "BackgroundColorHexString" );
			Color listsTextColor = Color.Black;

			// Room Type
			Image rdpImage = new Image {
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 36
			};
			rdpImage.SetBinding( Image.SourceProperty, "Image" );

			// Room Name
			Label nameLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				TextColor = listsTextColor,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			nameLabel.SetBinding( Label.TextProperty, "Name" );
			nameLabel.FontSize = Device.GetNamedSize( NamedSize.Medium, typeof( Label ) );
			nameLabel.PropertyChanged += ( s, e ) =>
			{
				if (e.PropertyName.Equals( "Text" ))
				{
					//A11y for the whole row when a room is focused
					string roomName = nameLabel.Text;
					// Unlike the header, the whole row gets the room name as StyleId and is sent
					// for the description.
					sl.StyleId = roomName;
					MessagingCenter.Send<App, View>( ( App )Application.Current, "ApplyContentDesc", sl );
				}
			};

			// VRG builds do not show Favorites
			bool hideFavorites = (Util.IsVRG);
			sl.Children.Add( rdpImage );
			sl.Children.Add( nameLabel );

			// When Util.IsVRG is true, the favorite image and its tap handler are never created.
			if (!hideFavorites)
			{
				// Favorite Image, Status determines Image
				Image favoriteImage = new Image
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End,
					HeightRequest = 30
				};
				favoriteImage.SetBinding( Image.SourceProperty, "FavoriteImageSrc" );
				TapGestureRecognizer tapGesture = new TapGestureRecognizer();
				tapGesture.Tapped += (s, e) =>
				{
					var viewItem = BindingContext as RoomViewModel;
					if (viewItem != null)
					{
						// Toggled before the message is sent, so the receiver gets the model
						// already holding the new status.
						viewItem.ToggleFavoriteStatus();
						//Send message to App.cs to save setting
						MessagingCenter.Send<App, RoomViewModel>( ( App )Application.Current, "RoomFavoriteStausChanged", viewItem );
					}
				};
				favoriteImage.GestureRecognizers.Add( tapGesture );
				sl.Children.Add( favoriteImage );
			}

			View = sl;
		}
	}
}
