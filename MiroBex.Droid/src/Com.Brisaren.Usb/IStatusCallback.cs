using Android.Runtime;

namespace Com.Brisaren.Usb {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.brisaren.usb']/interface[@name='IStatusCallback']"
	[Register ("com/brisaren/usb/IStatusCallback", "", "Com.Brisaren.Usb.IStatusCallbackInvoker")]
	public partial interface IStatusCallback : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.brisaren.usb']/interface[@name='IStatusCallback']/method[@name='onStatus' and count(parameter)=5 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='int'] and parameter[4][@type='int'] and parameter[5][@type='java.nio.ByteBuffer']]"
		[Register ("onStatus", "(IIIILjava/nio/ByteBuffer;)V", "GetOnStatus_IIIILjava_nio_ByteBuffer_Handler:Com.Brisaren.Usb.IStatusCallbackInvoker, UVCCameraCommon")]
		void OnStatus (int p0, int p1, int p2, int p3, Java.Nio.ByteBuffer? p4);
	}
}
