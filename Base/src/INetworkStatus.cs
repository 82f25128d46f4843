/*
 * Reports network connectivity and refreshes that state on request.
 */
namespace Base
{
    public interface INetworkStatus
    {
        bool IsConnected { get; }
        void UpdateNetworkConnection();
    }
}
