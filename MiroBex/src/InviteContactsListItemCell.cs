/*
 * Shows one contact in a list as a vertical stack with a name label bound to "Name" and an email
 * label bound to "Email". Each time the name text changes, the stack's StyleId is set to that name
 * and the stack is sent to the app in an "ApplyContentDesc" message. A blank email is replaced
 * with a grey placeholder.
 */
using MiroBex.Resx;
using Vclient;
using Xamarin.Forms;

namespace MiroBex
{
    class InviteContactsListItemCell : ViewCell
    {
        public InviteContactsListItemCell()
        {
            var sl = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(6,2),
                Margin = new Thickness(20, 2, 10, 2),
                Spacing = 2
            };

            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = 0
            };
            // Each time the bound Name changes the label's text, this handler runs again for the
            // new item.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            nameLabel.PropertyChanged += (s, e) =>
            {
                if(e.PropertyName == Label.TextProperty.PropertyName)
                {
                    string txt = nameLabel.Text;
                    sl.StyleId = txt;
                    // The stack, not the label, is what gets sent, so whatever handles
                    // "ApplyContentDesc" sees the whole cell with the name as its StyleId.
                    MessagingCenter.Send<App, View>((App)App.Current, "ApplyContentDesc", sl);
                }
            };            
            var emailLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = 0
            };
            emailLabel.SetBinding(Label.TextProperty, new Binding("Email"));
            emailLabel.BindingContextChanged += (s, e) => emailLabel.SetBinding(Label.TextProperty, new Binding("Email"));
            emailLabel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == Label.TextProperty.PropertyName)
                {
                    // The placeholder assignment raises Text's PropertyChanged once more, but the
                    // new text is not blank, so this branch does not run again.
                    if(string.IsNullOrWhiteSpace(emailLabel.Text))
                    {
                        emailLabel.Text = $"({AppResources.Label_NoEmailAddress})";
                        emailLabel.TextColor = Color.Gray;
                    }
                }
            };

            sl.Children.Add(nameLabel);
            sl.Children.Add(emailLabel);

            View = sl;
        }
    }
}
