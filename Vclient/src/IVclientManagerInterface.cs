using System.Threading.Tasks;
using Base;

namespace Vclient
{
	/// <summary>
	/// What ManagerClient reports to the page that registered itself with SetVclientInterface.
	/// </summary>
	public interface IVclientManagerInterface
	{
		void OnBuddyListChanged();
		void OnPendingBuddies();
		void OnBuddySearchSuccess(ulong aBuddyId, string aName, string aPresence, string aEmail, string aCompany, ulong aImageTimestamp);
		void OnBuddySearchFailed(string aEmail);
		void OnRoomModelChanged();
		void OnRoomKeys(RoomRecord theRoom, Util.RoomKeyType keyType);
		void OnQuickKey(ulong rid, string key, Util.RoomKeyType type);
		Task DisplayAlert(string title, string message, string cancel);
	}
}
