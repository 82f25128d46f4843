/*
 * Builds a list row for an organization, with a name label bound to OrganizationName and a red
 * italic pending-registration label whose visibility is bound to IsRegistrationPending. Whenever
 * the bound name changes, the row layout's StyleId is set to that name. An "ApplyContentDesc"
 * message carrying the row is then sent through MessagingCenter, with the current App as the
 * sender.
 */
using System;

using Xamarin.Forms;

using Xamarin.Essentials;

namespace MiroBex
{
    internal class OrganizationCell : ViewCell
    {
        public OrganizationCell()
        {
            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            var sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(12, 4),
                Spacing = 20,
                Children =
                {
                    nameLabel,
                    new Label
                    {
                        VerticalOptions=LayoutOptions.Center,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        TextColor = Color.Red,
                        FontAttributes = FontAttributes.Italic,
                        Text = Resx.AppResources.Label_RegistrationPending,
                    },
                }
            };
            nameLabel.SetBinding(Label.TextProperty, "OrganizationName");
            // Other property changes on the label are ignored, so the message goes out only when
            // the displayed name changes.
            nameLabel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName.Equals("Text"))
                {
                    var name = nameLabel.Text;
                    sl.StyleId = name;
                    // The cast assumes Application.Current is an App.
                    MessagingCenter.Send<App, Xamarin.Forms.View>((App)Xamarin.Forms.Application.Current, "ApplyContentDesc", sl);
                }
            };
            // Index 1 is the pending label because it was added second. Reordering the children
            // would bind the wrong view.
            sl.Children[1].SetBinding(Label.IsVisibleProperty, "IsRegistrationPending");
            View = sl;
        }
    }
}
