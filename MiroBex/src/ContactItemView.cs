using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace MiroBex
{
	/// <summary>
	/// A contact row of the contacts list (ContactListCell binds these).
	/// </summary>
	public class ContactItemView : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public ulong BuddyId { get; set; }
		public ulong BuddyGroupId { get; set; }
		public string Name { get; set; }
		public string Icon { get; set; }
		public ImageSource Picture { get; set; }
		public Color BackgroundColor { get; set; } = Color.Transparent;
		public bool IsPending { get; set; }

		private bool m_hasPendingChat;
		public bool HasPendingChat
		{
			get { return m_hasPendingChat; }
			set
			{
				if (m_hasPendingChat != value)
				{
					m_hasPendingChat = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasPendingChat)));
				}
			}
		}

		public ICommand ChatCommand { get; set; }
		public ICommand DeleteContactCommand { get; set; }
		public ICommand OpenProfileCommand { get; set; }
	}
}
