/*
 * Models one collapsible group of rooms for a list that binds to the collection itself. Every room
 * added through AddRoom is kept in a private list. The observable collection holds only the rooms
 * currently shown: none while collapsed, and either all rooms or just favorites while expanded.
 * Changing IsExpanded announces itself and its arrow icon, then refills or clears the visible
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;

using Vclient;
using Base;
using Xamarin.Forms;

namespace MiroBex
{
    public class RoomGroupViewModel : ObservableCollection<RoomViewModel>, INotifyPropertyChanged
    {
        public ulong RoomGroupId;
        private bool m_isSelected = false;

		public String GroupName { get; set; }

        private bool m_isExpanded = true;
        public bool IsExpanded
        {
            get { return m_isExpanded; }
            set
            {
                if (m_isExpanded != value)
                {
                    m_isExpanded = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExpandStateIconSrc)));

                    if (m_isExpanded)
                    {
                        // Expanding refills from the IsShowOnlyFavorites property. Collapsing
                        // empties only the visible collection; m_rooms keeps every room.
                        ShowRooms(IsShowOnlyFavorites);
                    }
                    else
                    {
                        this.Clear();
                    }
                }
            }
        }

        public string ExpandStateIconSrc
        {
            get
            {
                if (!IsExpanded)
                    return "arrowRight.png";
                else
                    return "arrowDown.png";
            }
        }

        public bool IsShowOnlyFavorites { get; set; }

        /// <summary>
        /// Every room ever added, whatever the filter or expansion state; the base collection is
        /// only the visible subset.
        /// </summary>
        List<RoomViewModel> m_rooms = new List<RoomViewModel>();


        public RoomGroupViewModel()
        {
            m_isExpanded = true;
            IsShowOnlyFavorites = false;
        }

        /// <summary>
        /// Checks all stored rooms, including those hidden by collapsing or by the favorites
        /// filter.
        /// </summary>
        public bool HasFavorites()
        {
            return m_rooms.Where(r => r.IsFavorite).Count() > 0;
        }

        /// <summary>
        /// A room added while the group is collapsed is stored but not shown; it appears on the
        /// next expand. The filter used here is the IsShowOnlyFavorites property.
        /// </summary>
        public void AddRoom(RoomViewModel rvm)
        {
            m_rooms.Add(rvm);
            if (m_isExpanded)
            {
                if (this.IsShowOnlyFavorites)
                {
                    if (rvm.IsFavorite)
                        this.Add(rvm);
                }
                else
                {
                    this.Add(rvm);
                }
            }
        }

        /// <summary>
        /// The filter argument applies only to this refill and is not stored, so AddRoom and later
        /// expands still follow IsShowOnlyFavorites. Example: three rooms, one of them a favorite,
        /// with the filter set to true, give one visible item, or none while collapsed.
        /// </summary>
        public void ShowRooms(bool isShowOnlyFavorites)
        {
            this.Clear();
            if (m_isExpanded)
            {
                foreach (var rm in m_rooms)
                {
                    if (isShowOnlyFavorites)
                    {
                        if (rm.IsFavorite)
                            this.Add(rm);
                    }
                    else
                    {
                        this.Add(rm);
                    }
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    // Only the BackgroundColorHexString change is raised, so a binding on
                    // IsSelected itself gets no change notice.
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(BackgroundColorHexString)));
                }
            }
        }

        public string BackgroundColorHexString
        {
            get
            {
                if (IsSelected == false)
                {
                    return "#e8f3fc";
                }
                else
                {
                    return UiUtils.BackgroundColorSelectedItem.ToHex();
                }
            }
        }

        public int IndexInList { get; set; }
    }
}
