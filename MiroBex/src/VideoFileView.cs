/*
 * Holds a video item's display name, file name and content ID. Start, pause, stop, restart, rotate
 * and rename are public delegate fields, not events, so any holder can set or invoke them.
 */
using Base.Content;
using Xamarin.Forms;
using System;

namespace MiroBex
{
    public class VideoFileView : View
    {
        public EventHandler StartVideo;
        public EventHandler PauseVideo;
        public EventHandler StopVideo;
        public EventHandler RestartVideo;
        public EventHandler RotateView;
        public EventHandler RenameVideo;

        public string m_fileName;
        public string m_itemName;

        public Guid m_Cid = Guid.Empty;
        bool m_isInForeground;

        public VideoFileView(string _itemName, string _fileName, Guid _id)
        {
            m_itemName = _itemName;
            m_fileName = _fileName;
            m_Cid = _id;
        }

        public bool IsInForeground {
            get { return m_isInForeground; }
            // Raises PropertyChanged only when the value actually changes, so bindings get no
            // repeated notifications.
            set { if( m_isInForeground!= value) { m_isInForeground = value; OnPropertyChanged();}
            }
        }
    }
}
