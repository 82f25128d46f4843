/*
 * Declares platform-service contracts: checking and requesting camera and microphone permission
 * with a cleanup step, and measuring image size from bytes or text size for a font and width
 * limit.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Base
{
    public interface ISystemPermissions
    {
        Task<bool> CheckAndRequestCameraPermission();
        void CheckAndRequestCameraPermissionCleanup();
        bool HasCameraPermission();

        Task<bool> CheckAndRequestMicrophonePermission();
        void CheckAndRequestMicrophonePermissionCleanup();
        bool HasMicrophonePermission();
    }

    public interface IImageSize
    {
        Size GetSize(byte[] data);
    }

    public interface ITextBounds
    {
        Size GetSize(string text, Font font, double maxWidth);
    }
}
