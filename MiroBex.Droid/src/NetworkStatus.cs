using Android.Net;
using Base;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MiroBex.Droid.NetworkStatus))]
namespace MiroBex.Droid
{
	/// <summary>
	/// Reads the active network from the ConnectivityManager and tells App when it comes or goes.
	/// </summary>
	public class NetworkStatus : INetworkStatus
	{
		public bool IsConnected { get; private set; } = true;

		public void UpdateNetworkConnection()
		{
			ConnectivityManager cm = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);
			bool connected = cm.ActiveNetworkInfo?.IsConnected == true;
			if (connected != IsConnected)
			{
				IsConnected = connected;
				MessagingCenter.Send((App)Application.Current, connected ? "NetworkAvailable" : "NetworkUnAvailable");
			}
		}
	}
}
