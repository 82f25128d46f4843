using System;
using Android.Runtime;
using Android.Hardware;
using JavaObject = Java.Lang.Object;
  
namespace MiroBex.Droid { 
	// Metadata.xml XPath interface reference: path="/api/package[@name='android.hardware']/interface[@name='Camera.PreviewCallback']"
	[Register ("android/hardware/Camera$PreviewCallback", "", "MiroBex.Droid.INonMarshalingPreviewCallbackInvoker")]
	public partial interface INonMarshalingPreviewCallback : IJavaObject {
		// Metadata.xml XPath method reference: path="/api/package[@name='android.hardware']/interface[@name='Camera.PreviewCallback']/method[@name='onPreviewFrame' and count(parameter)=2 and parameter[1][@type='byte[]'] and parameter[2][@type='android.hardware.Camera']]"
        [Register ("onPreviewFrame", "([BLandroid/hardware/Camera;)V", "GetOnPreviewFrame_arrayBLandroid_hardware_Camera_Handler:MiroBex.Droid.INonMarshalingPreviewCallbackInvoker, MiroBex.Droid, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
		unsafe void OnPreviewFrame (IntPtr data, global::Android.Hardware.Camera camera);
	}
}
