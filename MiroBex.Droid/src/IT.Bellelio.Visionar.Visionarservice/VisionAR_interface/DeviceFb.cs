/*
 * Wraps a Java object built from an Android USB connection and device, and forwards calls to it
 * through JNI. Brightness, Contrast and WriteImage each pack their arguments into a stack buffer,
 * invoke the matching Java method and return its int result. CalculateCheckSum and
 * ScalePreserveRatio are static calls on the Java class. The three virtual methods also have a
 * Java-to-managed pair, a cached delegate factory plus an n_ thunk, so a managed subclass override
 * can be reached from Java. Every JNI lookup goes through the shared _members table, keyed by the
 * name-plus-signature strings.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace IT.Bellelio.Visionar.Visionarservice.VisionAR_interface {
	// Metadata.xml XPath class reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='DeviceFb']"
	[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionAR_interface/DeviceFb", DoNotGenerateAcw=true)]
	public class DeviceFb : global::Java.Lang.Object {
		/// <summary>
		/// Binds this type to the Java class by its JNI name. Every constructor, method and field
		/// call below resolves through this one table, using the "name.signature" id strings as
		/// keys.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionAR_interface/DeviceFb", typeof (DeviceFb));

		/// <summary>
		/// Returns the Java class handle held by _members. It is borrowed, so callers must not
		/// delete it.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// The runtime uses this to wrap an existing Java object. transfer says whether the wrapper
		/// takes over the given JNI reference or leaves it with the caller.
		/// </summary>
		protected DeviceFb (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='DeviceFb']/constructor[@name='DeviceFb' and count(parameter)=2 and parameter[1][@type='android.hardware.usb.UsbDeviceConnection'] and parameter[2][@type='android.hardware.usb.UsbDevice']]"
		[Register (".ctor", "(Landroid/hardware/usb/UsbDeviceConnection;Landroid/hardware/usb/UsbDevice;)V", "")]
		public unsafe DeviceFb (global::Android.Hardware.Usb.UsbDeviceConnection connection, global::Android.Hardware.Usb.UsbDevice device) : base (
			IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle is already present when the runtime builds this object for a Java-side
			// instance of a managed subclass. Returning here stops a second Java object from being
			// created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// A null connection or device is sent as IntPtr.Zero, so it reaches the Java
				// constructor as null instead of failing here.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((connection == null) ? IntPtr.Zero : ((global::Java.Lang.Object) connection).Handle);
				__args [1] = new JniArgumentValue ((device == null) ? IntPtr.Zero : ((global::Java.Lang.Object) device).Handle);
				// Passing this.GetType() lets a managed subclass be created as its own Java type.
				// Creation is split so that SetHandle attaches this wrapper to the new object
				// before FinishCreateInstance runs.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/hardware/usb/UsbDeviceConnection;Landroid/hardware/usb/UsbDevice;)V", this.GetType (), __args);
				// TransferLocalRef hands the local reference from creation to this wrapper, which
				// then owns the Java object.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Landroid/hardware/usb/UsbDeviceConnection;Landroid/hardware/usb/UsbDevice;)V", this, __args);
			} finally {
				// Keeps both argument wrappers reachable until JNI has finished with their raw
				// handles, even if construction throws.
				GC.KeepAlive (connection);
				GC.KeepAlive (device);
			}
		}

	/// <summary>
	/// Static cache, so one delegate is shared by all instances rather than being rebuilt for each
	/// brightness callback.
	/// </summary>
	static Delegate cb_brightness_I;
#pragma warning disable 0169
	/// <summary>
	/// The Register attribute on Brightness names this method. The runtime calls it for the native
	/// entry point when it registers a Java subclass that overrides brightness.
	/// </summary>
	static Delegate GetBrightness_IHandler ()
	{
		if (cb_brightness_I == null)
			cb_brightness_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_I) n_Brightness_I);
		return cb_brightness_I;
	}

	static int n_Brightness_I (IntPtr jnienv, IntPtr native__this, int value)
	{
		// DoNotTransfer: the reference belongs to the Java caller, so the managed peer is only
		// looked up. The call then dispatches virtually to any managed override.
		var __this = global::Java.Lang.Object.GetObject<IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.DeviceFb> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return __this.Brightness (value);
	}
#pragma warning restore 0169

	/// <summary>
	/// Returns the shared table, so members inherited from Java.Lang.Object resolve against this
	/// Java class.
	/// </summary>
	[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
	[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
	public override global::Java.Interop.JniPeerMembers JniPeerMembers {
		get { return _members; }
	}

	/// <summary>
	/// ThresholdClass and ThresholdType tell the runtime where this binding sits in the Java and
	/// managed type chains. It uses them when choosing between virtual and non-virtual calls.
	/// </summary>
	[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
	[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
	protected override IntPtr ThresholdClass {
		get { return _members.JniPeerType.PeerReference.Handle; }
	}

	[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
	[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
	protected override global::System.Type ThresholdType {
		get { return _members.ManagedPeerType; }
	}

	// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='DeviceFb']/method[@name='brightness' and count(parameter)=1 and parameter[1][@type='int']]"
	[Register ("brightness", "(I)I", "GetBrightness_IHandler")]
	public virtual unsafe int Brightness (int value)
	{
		const string __id = "brightness.(I)I";
		
		// A single int argument needs only a one-slot stack buffer. Nothing has to be freed
		// afterwards.
		JniArgumentValue* __args = stackalloc JniArgumentValue [1];
		__args [0] = new JniArgumentValue (value);
		// For this exact type the Java method is called virtually. For a managed subclass the Java
		// implementation is called non-virtually, so an override that calls base does not loop
		// back into itself.
		var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
		return __rm;
	}

	// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='DeviceFb']/method[@name='calculateCheckSum' and count(parameter)=3 and parameter[1][@type='byte[]'] and parameter[2][@type='int'] and parameter[3][@type='int']]"
	[Register ("calculateCheckSum", "([BII)I", "")]
	public static unsafe int CalculateCheckSum (byte[]? bytes, int len, int pos)
	{
		const string __id = "calculateCheckSum.([BII)I";
		// Copies the managed array into a new Java byte array, held as a local reference for the
		// call.
		IntPtr native_bytes = global::Android.Runtime.JNIEnv.NewArray (bytes);
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [3];
			__args [0] = new JniArgumentValue (native_bytes);
			__args [1] = new JniArgumentValue (len);
			__args [2] = new JniArgumentValue (pos);
			var __rm = _members.StaticMethods.InvokeInt32Method (__id, __args);
			return __rm;
		} finally {
			// After the call, any changes Java made are copied back into the caller's array and
			// the local reference is released. With null bytes, nothing is copied back or deleted.
			if (bytes != null) {
				global::Android.Runtime.JNIEnv.CopyArray (native_bytes, bytes);
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_bytes);
			}
			GC.KeepAlive (bytes);
		}
	}

	static Delegate cb_contrast_I;
#pragma warning disable 0169
	/// <summary>
	/// Same registration scheme as brightness. The cache is separate because each delegate wraps a
	/// different thunk.
	/// </summary>
	static Delegate GetContrast_IHandler ()
	{
		if (cb_contrast_I == null)
			cb_contrast_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_I) n_Contrast_I);
		return cb_contrast_I;
	}

	static int n_Contrast_I (IntPtr jnienv, IntPtr native__this, int value)
	{
		var __this = global::Java.Lang.Object.GetObject<IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.DeviceFb> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return __this.Contrast (value);
	}
#pragma warning restore 0169

	// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='DeviceFb']/method[@name='contrast' and count(parameter)=1 and parameter[1][@type='int']]"
	[Register ("contrast", "(I)I", "GetContrast_IHandler")]
	public virtual unsafe int Contrast (int value)
	{
		const string __id = "contrast.(I)I";
		
		JniArgumentValue* __args = stackalloc JniArgumentValue [1];
		__args [0] = new JniArgumentValue (value);
		var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
		return __rm;
	}

	// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='DeviceFb']/method[@name='scalePreserveRatio' and count(parameter)=3 and parameter[1][@type='android.graphics.Bitmap'] and parameter[2][@type='int'] and parameter[3][@type='int']]"
	[Register ("scalePreserveRatio", "(Landroid/graphics/Bitmap;II)Landroid/graphics/Bitmap;", "")]
	public static unsafe global::Android.Graphics.Bitmap? ScalePreserveRatio (global::Android.Graphics.Bitmap imageToScale, int destinationWidth, int destinationHeight)
	{
		const string __id = "scalePreserveRatio.(Landroid/graphics/Bitmap;II)Landroid/graphics/Bitmap;";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [3];
			__args [0] = new JniArgumentValue ((imageToScale == null) ? IntPtr.Zero : ((global::Java.Lang.Object) imageToScale).Handle);
			__args [1] = new JniArgumentValue (destinationWidth);
			__args [2] = new JniArgumentValue (destinationHeight);
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
			// The returned local reference passes to the wrapper. A Java null gives a null Bitmap,
			// which is why the return type is nullable.
			return global::Java.Lang.Object.GetObject<global::Android.Graphics.Bitmap> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		} finally {
			GC.KeepAlive (imageToScale);
		}
	}

	static Delegate cb_writeImage_Landroid_graphics_Bitmap_IZ;
#pragma warning disable 0169
	static Delegate GetWriteImage_Landroid_graphics_Bitmap_IZHandler ()
	{
		if (cb_writeImage_Landroid_graphics_Bitmap_IZ == null)
			cb_writeImage_Landroid_graphics_Bitmap_IZ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIZ_I) n_WriteImage_Landroid_graphics_Bitmap_IZ);
		return cb_writeImage_Landroid_graphics_Bitmap_IZ;
	}

	/// <summary>
	/// Neither this nor img takes ownership of its reference, since both references belong to the
	/// Java caller.
	/// </summary>
	static int n_WriteImage_Landroid_graphics_Bitmap_IZ (IntPtr jnienv, IntPtr native__this, IntPtr native_img, int batteryLevel, bool invert)
	{
		var __this = global::Java.Lang.Object.GetObject<IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.DeviceFb> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		var img = global::Java.Lang.Object.GetObject<global::Android.Graphics.Bitmap> (native_img, JniHandleOwnership.DoNotTransfer)!;
		return __this.WriteImage (img, batteryLevel, invert);
	}
#pragma warning restore 0169

	// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='DeviceFb']/method[@name='writeImage' and count(parameter)=3 and parameter[1][@type='android.graphics.Bitmap'] and parameter[2][@type='int'] and parameter[3][@type='boolean']]"
	[Register ("writeImage", "(Landroid/graphics/Bitmap;IZ)I", "GetWriteImage_Landroid_graphics_Bitmap_IZHandler")]
	public virtual unsafe int WriteImage (global::Android.Graphics.Bitmap? img, int batteryLevel, bool invert)
	{
		const string __id = "writeImage.(Landroid/graphics/Bitmap;IZ)I";
		try {
			JniArgumentValue* __args = stackalloc JniArgumentValue [3];
			// A null image is sent as Java null. batteryLevel and invert are passed unchanged,
			// with invert as a JNI boolean.
			__args [0] = new JniArgumentValue ((img == null) ? IntPtr.Zero : ((global::Java.Lang.Object) img).Handle);
			__args [1] = new JniArgumentValue (batteryLevel);
			__args [2] = new JniArgumentValue (invert);
			var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
			return __rm;
		} finally {
			// Keeps img alive until Java is done with its handle, so a finalizer cannot release it
			// in the middle of the call.
			GC.KeepAlive (img);
		}
	}

	}
}
