/*
 * ContactGroupViewModel is both the list of a group's contact rows and the header data: id, name,
 * expand state and commands. ContactsListGroupCell binds its views to those properties by name.
 * Tapping the header runs ExpandCollapseGroupCommand, and the swipe buttons run the delete, edit
 * and add commands, each with the group itself as the parameter. Changing IsExpanded notifies both
 * itself and the arrow icon, so the header updates without a rebind.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using System.Windows.Input;

namespace MiroBex
{
    /// <summary>
    /// The collection items are the group's contacts, and the properties below describe the group
    /// header.
    /// </summary>
    public class ContactGroupViewModel : ObservableCollection<ContactItemView>
    {
        // For contacts control - parent group
        public UInt64 GroupId { get; set; }
        public string GroupName { get; set; }

        // Expand/Collapse
        private bool m_isExpanded = true;
        public bool IsExpanded
        {
            get => m_isExpanded;

            set
            {
                // Notifying only on an actual change avoids redundant refreshes.
                // ExpandStateIconSrc is also notified because it is computed and has no setter of
                // its own to raise the event.
                if (m_isExpanded != value)
                {
                    m_isExpanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExpandStateIconSrc)));
                }
            }
        }

        /// <summary>
        /// For example, an expanded group shows arrowDown.png and a collapsed group shows
        /// arrowRight.png.
        /// </summary>
        public string ExpandStateIconSrc => IsExpanded ? "arrowDown.png" : "arrowRight.png";

        // Control Commands
        public ICommand AddContactCommand { get; set; }
        public ICommand DeleteGroupCommand { get; set; }
        public ICommand EditGroupCommand { get; set; }
        public ICommand ExpandCollapseGroupCommand { get; set; }
    }

    // A cell for group-type item. For use in a List View such as Contacts List
    // It provide collapsing/expanding and swiping actions
    class ContactsListGroupCell : ViewCell
    {
        public ContactsListGroupCell()
        {
            var sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.FromHex("#e8f3fc"),
                Padding = new Thickness(12, 4),
                Spacing = 10
            };

            //
            // Text
            //
            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Binding paths are plain strings, so renaming GroupName in the view model would leave
            // the label empty without any error.
            nameLabel.SetBinding(Label.TextProperty, "GroupName");
            nameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            // Apply accesibility labels
            nameLabel.PropertyChanged += (s, e) =>
            {
                // Whenever the bound name arrives or changes, the header layout gets the name as
                // its StyleId and is sent with the "ApplyContentDesc" message. The cast requires
                // Application.Current to be an App.
                if (e.PropertyName.Equals("Text"))
                {
                    string text = nameLabel.Text;

                    sl.StyleId = text;
                    MessagingCenter.Send<App, View>((App)Application.Current, "ApplyContentDesc", sl);
                }
            };


            //
            // Arrow Image for expand/collapse state
            //
            var stateImage = new Image
            {
                HeightRequest = 36,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // Follows IsExpanded through the computed icon property.
            stateImage.SetBinding(Image.SourceProperty, "ExpandStateIconSrc");

            // Add label and image to stack layout
            sl.Children.Add(nameLabel);
            sl.Children.Add(stateImage);

            var tap = new TapGestureRecognizer();
            // The "." path makes the command parameter the binding context itself, which is the
            // group view model.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "ExpandCollapseGroupCommand");
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var btnDelete = new Button
            {
                ImageSource = "delete_white_24.png",
                BackgroundColor = Color.Red
            };
            btnDelete.SetBinding(ImageButton.CommandProperty, "DeleteGroupCommand");
            btnDelete.SetBinding(ImageButton.CommandParameterProperty, ".");

            var btnAdd = new Button
            {
                ImageSource = "person_add_white_24.png",
                BackgroundColor = UiUtils.draroroDarkBlue
            };
            btnAdd.SetBinding(ImageButton.CommandProperty, "AddContactCommand");
            btnAdd.SetBinding(ImageButton.CommandParameterProperty, ".");

            var btnEdit = new Button
            {
                ImageSource = "edit_white_24.png",
                BackgroundColor = UiUtils.draroroDarkBlue
            };
            // The edit button also passes the whole group, like the header tap.
            btnEdit.SetBinding(Button.CommandProperty, "EditGroupCommand");
            btnEdit.SetBinding(Button.CommandParameterProperty, ".");

            // The buttons are passed to the swipe menu in this order: delete, edit, add.
            var menuList =
                new System.Collections.Generic.List<Button> { btnDelete, btnEdit, btnAdd };

            // The cell's whole view is the swipe menu built from the header layout, the buttons
            // and the header tap recognizer.
            var mainView = new SwipeMenuView(sl, menuList, tap);
            View = mainView;
        }
    }
}
