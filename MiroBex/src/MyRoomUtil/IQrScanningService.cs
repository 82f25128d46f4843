/*
 * Contract for an asynchronous QR code scan returning a string.
 */
using System.Threading.Tasks;

namespace MyRoomUtil
{
    public interface IQrScanningService
    {
        Task<string> ScanAsync();
    }
}
