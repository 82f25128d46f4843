using Android.Runtime;

namespace Com.Brisaren.Usb {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.brisaren.usb']/interface[@name='IButtonCallback']"
	[Register ("com/brisaren/usb/IButtonCallback", "", "Com.Brisaren.Usb.IButtonCallbackInvoker")]
	public partial interface IButtonCallback : IJavaObject {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.brisaren.usb']/interface[@name='IButtonCallback']/method[@name='onButton' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[Register ("onButton", "(II)V", "GetOnButton_IIHandler:Com.Brisaren.Usb.IButtonCallbackInvoker, UVCCameraCommon")]
		void OnButton (int p0, int p1);
	}
}
