using Android.Runtime;

namespace Com.Brisaren.Usb {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.brisaren.usb']/interface[@name='IFrameCallback']"
	[Register ("com/brisaren/usb/IFrameCallback", "", "Com.Brisaren.Usb.IFrameCallbackInvoker")]
	public partial interface IFrameCallback : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.brisaren.usb']/interface[@name='IFrameCallback']/method[@name='onFrame' and count(parameter)=1 and parameter[1][@type='java.nio.ByteBuffer']]"
		[Register ("onFrame", "(Ljava/nio/ByteBuffer;)V", "GetOnFrame_Ljava_nio_ByteBuffer_Handler:Com.Brisaren.Usb.IFrameCallbackInvoker, UVCCameraCommon")]
		void OnFrame (Java.Nio.ByteBuffer? p0);
	}
}
