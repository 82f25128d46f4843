/*
 * Lists the organizations held by a ManagerClient and reacts to taps on them. Each row comes from
 * OrganizationsListCell, which binds the organization name and shows a red pending label when
 * registration is pending. Tapping a row asks the manager to log on to that organization. For a
 * pending one, it passes the id, name and device name to the App instead. RefreshList rebinds the
 * list to the manager's collection, and Dispose drops both the manager and the list's source.
 */
using Base;
using MiroBex.Resx;
using System;
using Vclient;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MiroBex
{
    class OrganizationsListCell : ViewCell
    {
        public OrganizationsListCell()
        {
            var sl = new StackLayout()
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(12, 4),
                Spacing = 2
            };

            var nameLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };
            // The name and the pending flag come from the bound row object; the cell stores no
            // data of its own.
            nameLabel.SetBinding(Label.TextProperty, "OrganizationName");
            nameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            // Whenever the bound name changes, the row layout takes the name as its StyleId. It is
            // then sent through MessagingCenter under "ApplyContentDesc" to whoever subscribes on
            // the App.
            nameLabel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName.Equals("Text"))
                {
                    var txt = nameLabel.Text;
                    sl.StyleId = txt;
                    MessagingCenter.Send((App)Application.Current, "ApplyContentDesc", (View)sl);
                }
            };

            var pendingLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Bold,
                Text = AppResources.Label_RegistrationPending,
                Margin = new Thickness(20, 0, 0, 0)
            };
            pendingLabel.SetBinding(Label.IsVisibleProperty, "IsRegistrationPending");

            sl.Children.Add(nameLabel);
            sl.Children.Add(pendingLabel);

            this.View = sl;
        }
    }

    public class OrganizationsListView : ContentView, IDisposable
    {
        private bool disposedValue = false;

        ManagerClient m_manager;
        public OrganizationsListView(ManagerClient aManager)
        {
            m_manager = aManager;
            this.VerticalOptions = LayoutOptions.FillAndExpand;

            // The list is bound to the manager's organizations object itself, and RefreshList
            // rebinds to that same member.
            m_ogranizationsList = new ListView()
            {
                BackgroundColor = Color.White,
                ItemsSource = m_manager.organizations,
                ItemTemplate = new DataTemplate(typeof(OrganizationsListCell)),
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true
            };
            m_ogranizationsList.ItemTapped += new EventHandler<ItemTappedEventArgs>(OnOrganizationTapped);
            this.Content = m_ogranizationsList;
        }

        ListView m_ogranizationsList;

        public void RefreshList()
        {
            // Clearing ItemsSource first forces the ListView to rebind. Assigning the same
            // collection object again on its own would not count as a property change.
            m_ogranizationsList.ItemsSource = null;
            m_ogranizationsList.ItemsSource = m_manager.organizations;
        }

        void OnOrganizationTapped(object sender, ItemTappedEventArgs e)
        {
            // Reads SelectedItem rather than the tap argument. Nothing happens if the selected row
            // is not an OrganizationRecord, or if the manager is null after Dispose.
            var organization = ((ListView)sender).SelectedItem as OrganizationRecord;
            if (organization != null && m_manager != null)
            {
                if (!organization.IsRegistrationPending)
                {
                    m_manager.SendOrganizationLogon(organization.Id);
                }
                else
                {
                    ((App)Application.Current).OnAdditionalDeviceRegistrationPending(organization.Id, organization.OrganizationName, organization.DeviceName, true);
                }
            }
            ((ListView)sender).SelectedItem = null; //used to deselect item
        }

        #region IDisposable Support
        /// <summary>
        /// The disposedValue flag makes every Dispose call after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    m_manager = null;
                    m_ogranizationsList.ItemsSource = null;
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
