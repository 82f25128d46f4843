/*
 * Wraps a RoomRecord for display: assigning the record copies its favorite flag and name and picks
 * a door image from its owner status. Favorite toggling writes back to the record, and selection
 * changes update the row colour. Only FavoriteImageSrc and BackgroundColorHexString are announced
 * through PropertyChanged; Image, Name and IsFavorite are plain properties.
 */
using System.ComponentModel;
using Base;
namespace Vclient
{
    public class RoomViewModel : INotifyPropertyChanged
    {
        private RoomRecord m_roomRecord;

        private bool m_isSelected;
        public event PropertyChangedEventHandler PropertyChanged;

        public RoomRecord roomRecord
        {
            get { return m_roomRecord; }
            set
            {
                m_roomRecord = value;
                this.IsFavorite = m_roomRecord.isFavorite;
                this.Name = m_roomRecord.roomName;

                // Only the exact string "0" selects door.png; any other owner status selects
                // door2.png.
                if (m_roomRecord.ownerStatus == "0")
                {
                    this.Image = "door.png";
                }
                else
                {
                    this.Image = "door2.png";
                }
            }
        }

        public string Image { get; set; }
        public string Name { get; set; }
        public bool IsFavorite { get; set; }
        public string FavoriteImageSrc
        {
            get
            {
                if (!this.IsFavorite)
                {
                    return "starOutlineGray.png";
                }

                return "starFilledGold.png";
            }
        }

        public RoomViewModel()
        {
        }

        public void ToggleFavoriteStatus()
        {
            // Needs roomRecord to be assigned first. IsFavorite is updated before the event so
            // that listeners reading FavoriteImageSrc get the new star.
            bool oldValue = m_roomRecord.isFavorite;
            m_roomRecord.isFavorite = !oldValue;
            this.IsFavorite = m_roomRecord.isFavorite;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(FavoriteImageSrc)));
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
                // Setting the same value again raises nothing.
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(BackgroundColorHexString)));
                    }
                }
            }
        }

        public string BackgroundColorHexString
        {
            get
            {
                // Unselected rows are white; selected rows get the light blue.
                if (!this.IsSelected)
                {
                    return "#FFFFFF";
                }

                return "#87CEFA";
            }
        }
    }
}
