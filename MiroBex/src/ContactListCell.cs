/*
 * Builds the list row for one contact: a horizontal strip of picture, name, pending-chat icon and
 * status icon, each bound to properties of the row's item. The strip is wrapped in a SwipeMenuView
 * together with delete, profile and chat buttons and a tap recognizer. All the buttons and the tap
 * recognizer bind their commands to the item and pass the item itself as the parameter.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MiroBex
{
	public class ContactListCell : ViewCell
	{

		public ContactListCell()
		{
			#region StackLayout

			StackLayout sl = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.White,
				Padding = new Thickness(12, 4),
				Spacing = 10
			};

			Label nameLabel = new Label()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// SET CONTACT NAME BINDING
			nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
			// Update the background's content description when
			// the contact label changes.
			nameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
			// Each time the bound name arrives or changes, the row's StyleId is set to that name
			// and an "ApplyContentDesc" message carrying the row is sent. The cast requires
			// Application.Current to be an App instance.
			nameLabel.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName.Equals("Text") == true)
				{
					String label = nameLabel.Text;
					sl.StyleId = label;
					MessagingCenter.Send<App, View>((App)Application.Current, "ApplyContentDesc", sl);
				}
			};

			Image pic = new Image()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				HeightRequest = 36
			};
			// SET CONTACT PICTURE BINDING
			pic.SetBinding(Image.SourceProperty, new Binding("Picture"));

			// Only visibility is bound here, so the image stays fixed and just shows or hides with
			// HasPendingChat.
			Image pendingPic = new Image()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				HeightRequest = 36,
				Source = "chat_pending_24.png"
			};

			// SET PENDING CHAT BINDING
			pendingPic.SetBinding(Image.IsVisibleProperty, new Binding("HasPendingChat"));

			Image status = new Image()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				HeightRequest = 36
			};
			// SET CONTACT OR PENDING STATUS BINDING
			status.SetBinding(Image.SourceProperty, new Binding("Icon"));

			// Children are shown left to right in this order, and the name label's FillAndExpand
			// takes the spare width, so both icons end up at the right edge.
			sl.Children.Add(pic);
			sl.Children.Add(nameLabel);
			sl.Children.Add(pendingPic);
			sl.Children.Add(status);

			#endregion

			#region swipemenu

			Button delete = new Button
			{
				ImageSource = "delete_white_24.png",
				BackgroundColor = Color.Red
			};
			delete.SetBinding(Button.CommandProperty, new Binding("DeleteContactCommand"));
			// "." binds the item itself, which the command handlers cast back to the contact
			// before acting.
			delete.SetBinding(Button.CommandParameterProperty, new Binding("."));

			Button profile = new Button
			{
				ImageSource = "person_white_24.png",
				BackgroundColor = UiUtils.draroroDarkBlue
			};
			profile.SetBinding(Button.CommandProperty, new Binding("OpenProfileCommand"));
			profile.SetBinding(Button.CommandParameterProperty, new Binding("."));
			profile.SetBinding(Button.BackgroundColorProperty, new Binding("BackgroundColor"));

			Button chat = new Button
			{
				ImageSource = "chat_bubble_outline_white_24.png",
				BackgroundColor = UiUtils.draroroDarkBlue
			};
			chat.SetBinding(Button.CommandProperty, new Binding("ChatCommand"));
			chat.SetBinding(Button.CommandParameterProperty, new Binding("."));
			chat.SetBinding(Button.BackgroundColorProperty, new Binding("BackgroundColor"));

			var menulist = new System.Collections.Generic.List<Button>() { delete, profile, chat };

			var onTapRecognizer = new TapGestureRecognizer();

			// Tap gesture recognizer will trigger the chat command for this contact.
			onTapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ChatCommand"));
			onTapRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

			// The tap recognizer runs ChatCommand, so the command's CanExecute decides whether a
			// plain tap on the row opens a chat.
			var svmCell = new SwipeMenuView(sl, menulist, onTapRecognizer);
			View = svmCell;

			#endregion
		}
	}
}
