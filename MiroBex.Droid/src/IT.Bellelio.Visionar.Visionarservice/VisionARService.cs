/*
 * Exposes a Java Android service class to C# through JNI, so managed code can call its methods and
 * can also subclass it. Each Java member gets a managed wrapper that packs its arguments into JNI
 * values, calls the Java method through the shared _members cache and wraps the returned
 * reference. A matching static n_ callback, reached through a lazily built delegate, lets Java
 * call back into a managed override. Array arguments are copied into Java before the call and
 * copied back afterwards, so anything Java writes into them reaches the caller's array. Listener
 * interfaces are bridged in both directions: invoker classes wrap Java listener objects, and
 * implementor classes behind the Touchpad, Connect and Disconnect events turn Java callbacks into
 * .NET events. The nested Java enums are read through static field getters and through valueOf and
 * values.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

namespace IT.Bellelio.Visionar.Visionarservice
{
	// Metadata.xml XPath class reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']"
	[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionARService", DoNotGenerateAcw=true)]
	public class VisionARService : global::Android.App.Service
	{
		/// <summary>
		/// Binds the JNI class name to this managed type and caches the class reference and the
		/// method IDs, keyed by the "name.signature" strings used in the wrappers below. Every call
		/// in this class goes through it. If a signature string does not match the Java class, the
		/// lookup throws the first time that wrapper is called, not at load time.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionARService", typeof (VisionARService));

		/// <summary>
		/// Raw handle of the Java class object, for code that needs the class itself. The new
		/// modifier hides the member of the same name inherited from Service, so each bound class
		/// reports its own class.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Given to Java.Interop so that instance calls on this object resolve their IDs against
		/// this class's cache rather than against the cache of a base class such as Service.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Together with ThresholdType, this tells the runtime which Java class this wrapper stands
		/// for. When the object's managed type is a subclass of this one, calls are made
		/// non-virtually to this class's Java implementation. That way a managed override that
		/// calls base is not dispatched back into itself in an endless loop.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Managed type paired with ThresholdClass. A runtime type that differs from this one marks
		/// the object as an instance of a managed subclass.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap a Java object that already exists. The transfer argument
		/// says whether the wrapper takes ownership of javaReference and so must release it.
		/// </summary>
		protected VisionARService (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/constructor[@name='VisionARService' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe VisionARService () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// JNI signature of the parameterless Java constructor: no arguments, void result. It
			// is also the key for the cached constructor ID.
			const string __id = "()V";

			// A non-zero handle means the Java object already exists, as when Java itself created
			// an instance of a managed subclass and the runtime is now running the managed
			// constructor. Creating a second Java object here would separate this wrapper from the
			// one Java holds.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Creation is split into Start and Finish with SetHandle in between, so this
				// wrapper is registered as the peer of the new Java object before the Java
				// constructor runs. The runtime type of this is passed along so that a managed
				// subclass gets its own Java counterpart class rather than a plain base instance.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				// TransferLocalRef hands the local reference from StartCreateInstance to the
				// wrapper, which then becomes responsible for releasing it.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor on the object that was already attached. If Java calls
				// an overridden method during construction, that call can find this managed
				// instance.
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Cached callback delegate for IsConnected. It is built once on first request and then
		/// kept in a static field, so it stays reachable for as long as Java may call through it.
		/// </summary>
		static Delegate cb_IsConnected;
#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute on IsConnected. The runtime asks for it when it
		/// registers native methods for the Java class behind a managed subclass, so a Java call to
		/// IsConnected on such an object lands in n_IsConnected. JNINativeWrapper.CreateDelegate
		/// wraps the method so that a managed exception is raised in Java instead of crossing the
		/// native boundary unhandled.
		/// </summary>
		static Delegate GetIsConnectedHandler ()
		{
			if (cb_IsConnected == null)
				cb_IsConnected = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsConnected);

			return cb_IsConnected;
		}

		/// <summary>
		/// Entry point that Java calls with its JNIEnv pointer and the Java this reference. It
		/// finds the managed peer and reads the virtual property, so an override in a subclass
		/// supplies the boolean that is returned to Java.
		/// </summary>
		static bool n_IsConnected (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer is used because native__this is a local reference owned by the current
			// JNI call, and the wrapper must not free it. The null-forgiving operator takes for
			// granted that a managed peer exists for the Java object.
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.IsConnected;
		}
#pragma warning restore 0169

		/// <summary>
		/// Reads the Java IsConnected value. Its ()Z signature means no arguments and a boolean
		/// result. The value is fetched from Java on every read; nothing is cached on the managed
		/// side.
		/// </summary>
		public virtual unsafe bool IsConnected {
			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='IsConnected' and count(parameter)=0]"
			[Register ("IsConnected", "()Z", "GetIsConnectedHandler")]
			get {
				const string __id = "IsConnected.()Z";
				try {
					// Chooses between a virtual and a non-virtual Java call based on this object's
					// type (see ThresholdType), then returns the Java boolean as a bool.
					return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				} finally {
				}
			}
		}

		/// <summary>
		/// Callback delegate cache for IsTouchpadEnabled. It follows the same once-only creation as
		/// cb_IsConnected.
		/// </summary>
		static Delegate cb_IsTouchpadEnabled;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute of IsTouchpadEnabled. It gives the runtime the
		/// delegate that routes Java calls to a managed override.
		/// </summary>
		static Delegate GetIsTouchpadEnabledHandler ()
		{
			if (cb_IsTouchpadEnabled == null)
				cb_IsTouchpadEnabled = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsTouchpadEnabled);

			return cb_IsTouchpadEnabled;
		}

		/// <summary>
		/// Java-to-managed path for IsTouchpadEnabled. It looks up the peer without taking
		/// ownership of native__this and returns the virtual property's value.
		/// </summary>
		static bool n_IsTouchpadEnabled (IntPtr jnienv, IntPtr native__this)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.IsTouchpadEnabled;
		}
#pragma warning restore 0169

		/// <summary>
		/// Reads the Java IsTouchpadEnabled boolean, ()Z, through the same virtual-call path as
		/// IsConnected. Each read goes to Java.
		/// </summary>
		public virtual unsafe bool IsTouchpadEnabled {
			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='IsTouchpadEnabled' and count(parameter)=0]"
			[Register ("IsTouchpadEnabled", "()Z", "GetIsTouchpadEnabledHandler")]
			get {
				const string __id = "IsTouchpadEnabled.()Z";
				try {
					return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				} finally {
				}
			}
		}

		/// <summary>
		/// Callback delegate cache for Brightness(int). The Func type lists the JNI environment,
		/// the Java this, the int argument and the returned object handle.
		/// </summary>
		static Delegate cb_Brightness_I;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on Brightness. It builds the delegate on first
		/// use and returns the cached one after that.
		/// </summary>
		static Delegate GetBrightness_IHandler ()
		{
			if (cb_Brightness_I == null)
				cb_Brightness_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, IntPtr>) n_Brightness_I);

			return cb_Brightness_I;
		}

		/// <summary>
		/// Java passes the int by value, so it goes to the managed override unchanged. The
		/// WriteStatus the override returns is turned into a JNI reference for Java.
		/// </summary>
		static IntPtr n_Brightness_I (IntPtr jnienv, IntPtr native__this, int brightness)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// ToLocalJniHandle produces a new local reference that Java owns after the return. For
			// a null result the handle is zero, which Java sees as null.
			return JNIEnv.ToLocalJniHandle (__this.Brightness (brightness));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='Brightness' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("Brightness", "(I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetBrightness_IHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? Brightness (int brightness)
		{
			// Signature: one int argument, (I), and a writeStatus enum constant as the result. The
			// int is passed as given, with no range check in this wrapper; the Java method decides
			// what values it accepts.
			const string __id = "Brightness.(I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			try {
				// stackalloc places the one-element argument block on the stack. It only has to
				// live until the call returns, which is all JNI needs.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (brightness);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// TransferLocalRef lets the wrapper take over and release the returned local
				// reference. A Java null comes back as a null WriteStatus, which is why the return
				// type is nullable.
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		/// <summary>
		/// Callback delegate cache for Contrast(int). Its shape matches the one used for
		/// Brightness.
		/// </summary>
		static Delegate cb_Contrast_I;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on Contrast. It builds the delegate once and
		/// reuses it.
		/// </summary>
		static Delegate GetContrast_IHandler ()
		{
			if (cb_Contrast_I == null)
				cb_Contrast_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, IntPtr>) n_Contrast_I);

			return cb_Contrast_I;
		}

		/// <summary>
		/// Java-to-managed path for Contrast. The int goes to the override unchanged, and the
		/// resulting WriteStatus is returned to Java as a local reference, or as zero for null.
		/// </summary>
		static IntPtr n_Contrast_I (IntPtr jnienv, IntPtr native__this, int contrast)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.Contrast (contrast));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='Contrast' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("Contrast", "(I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetContrast_IHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? Contrast (int contrast)
		{
			// Same (I) to writeStatus shape as Brightness. Only the method name in the ID differs,
			// so each method gets its own cached method ID.
			const string __id = "Contrast.(I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (contrast);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// The result is wrapped the same way as in Brightness. A null here means Java
				// returned null, not that the call failed; failures in Java surface as exceptions.
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		/// <summary>
		/// Callback delegate cache for GetApplVers(byte[]). It is the first of the wrappers that
		/// take an array to be filled.
		/// </summary>
		static Delegate cb_GetApplVers_arrayB;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on GetApplVers. It builds the delegate on first
		/// use.
		/// </summary>
		static Delegate GetGetApplVers_arrayBHandler ()
		{
			if (cb_GetApplVers_arrayB == null)
				cb_GetApplVers_arrayB = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetApplVers_arrayB);

			return cb_GetApplVers_arrayB;
		}

		/// <summary>
		/// The Java-to-managed side of the array rule. The Java byte[] is copied into a new managed
		/// array, the override fills it, and CopyArray writes the managed contents back so the Java
		/// caller sees them. When the Java array is null, values is null and nothing is copied
		/// back.
		/// </summary>
		static IntPtr n_GetApplVers_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_values)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// GetArray copies the elements. The result is a separate managed array, not a view of
			// the Java one, which is why the copy-back after the call is needed.
			byte[]? values = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_values, JniHandleOwnership.DoNotTransfer, typeof (byte));
			var __ret = JNIEnv.ToLocalJniHandle (__this.GetApplVers (values));
			// The copy-back happens after the override returns and before the result handle goes
			// back to Java. Changes the override made to values would otherwise be lost.
			if (values != null)
				JNIEnv.CopyArray (values, native_values);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='GetApplVers' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[Register ("GetApplVers", "([B)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetGetApplVers_arrayBHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? GetApplVers (byte[]? values)
		{
			// Signature [B: one Java byte array in, one writeStatus out. A Java byte is signed, so
			// managed byte values of 128 to 255 appear in Java as -128 to -1; the bits are
			// unchanged.
			const string __id = "GetApplVers.([B)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			// NewArray creates a Java byte[] that holds a copy of values. The Java method works on
			// this copy, not on the caller's array.
			IntPtr native_values = JNIEnv.NewArray (values);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_values);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// The copy-back runs in finally, even when the call throws, so whatever the Java
				// method wrote into the array reaches the caller's values. For example, a caller
				// passing new byte[4] gets the four bytes as Java left them. The Java array's
				// local reference is then freed. When values is null, both steps are skipped.
				if (values != null) {
					JNIEnv.CopyArray (native_values, values);
					JNIEnv.DeleteLocalRef (native_values);
				}
				// Keeps the managed array reachable until all the JNI work on it is done.
				GC.KeepAlive (values);
			}
		}

		/// <summary>
		/// Callback delegate cache for GetBootVers(byte[]). It uses the same copy-in and copy-back
		/// rule as GetApplVers.
		/// </summary>
		static Delegate cb_GetBootVers_arrayB;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on GetBootVers. It builds the delegate once.
		/// </summary>
		static Delegate GetGetBootVers_arrayBHandler ()
		{
			if (cb_GetBootVers_arrayB == null)
				cb_GetBootVers_arrayB = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetBootVers_arrayB);

			return cb_GetBootVers_arrayB;
		}

		/// <summary>
		/// Copies the Java byte[] into managed memory, runs the override, and writes the array back
		/// into the Java array before returning the status.
		/// </summary>
		static IntPtr n_GetBootVers_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_values)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			byte[]? values = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_values, JniHandleOwnership.DoNotTransfer, typeof (byte));
			var __ret = JNIEnv.ToLocalJniHandle (__this.GetBootVers (values));
			if (values != null)
				JNIEnv.CopyArray (values, native_values);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='GetBootVers' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[Register ("GetBootVers", "([B)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetGetBootVers_arrayBHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? GetBootVers (byte[]? values)
		{
			// Same byte[] contract as GetApplVers. The caller supplies an array of the size the
			// Java method expects, and the bytes Java writes are copied back into it.
			const string __id = "GetBootVers.([B)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			IntPtr native_values = JNIEnv.NewArray (values);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_values);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Copies back and frees the Java array whether the call succeeded or threw. A null
				// values skips both steps.
				if (values != null) {
					JNIEnv.CopyArray (native_values, values);
					JNIEnv.DeleteLocalRef (native_values);
				}
				GC.KeepAlive (values);
			}
		}

		/// <summary>
		/// Callback delegate cache for GetIMUAcc(float[]). It is the first of the float array
		/// variants.
		/// </summary>
		static Delegate cb_GetIMUAcc_arrayF;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on GetIMUAcc.
		/// </summary>
		static Delegate GetGetIMUAcc_arrayFHandler ()
		{
			if (cb_GetIMUAcc_arrayF == null)
				cb_GetIMUAcc_arrayF = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetIMUAcc_arrayF);

			return cb_GetIMUAcc_arrayF;
		}

		/// <summary>
		/// The Java float[] is copied element by element into a managed float[]. Java and C# floats
		/// are both 32-bit IEEE values, so nothing is lost in either direction.
		/// </summary>
		static IntPtr n_GetIMUAcc_arrayF (IntPtr jnienv, IntPtr native__this, IntPtr native_values)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The managed copy is what the override sees. The copy-back below is the only way its
			// writes reach Java.
			float[]? values = (float[]?) global::Android.Runtime.JNIEnv.GetArray (native_values, JniHandleOwnership.DoNotTransfer, typeof (float));
			var __ret = JNIEnv.ToLocalJniHandle (__this.GetIMUAcc (values));
			if (values != null)
				JNIEnv.CopyArray (values, native_values);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='GetIMUAcc' and count(parameter)=1 and parameter[1][@type='float[]']]"
		[Register ("GetIMUAcc", "([F)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetGetIMUAcc_arrayFHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? GetIMUAcc (float[]? values)
		{
			// Signature [F: one Java float array in, writeStatus out. For example, a caller
			// passing new float[3] gets back the three values Java stored in its copy.
			const string __id = "GetIMUAcc.([F)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			// NewArray builds the Java float[] from values. The Java method writes into that
			// array, not into the caller's.
			IntPtr native_values = JNIEnv.NewArray (values);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_values);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Copies the Java floats back into values and frees the Java array, including when
				// the call throws.
				if (values != null) {
					JNIEnv.CopyArray (native_values, values);
					JNIEnv.DeleteLocalRef (native_values);
				}
				GC.KeepAlive (values);
			}
		}

		/// <summary>
		/// Callback delegate cache for GetIMUAccReg(int[]). It is the int array counterpart of
		/// GetIMUAcc.
		/// </summary>
		static Delegate cb_GetIMUAccReg_arrayI;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on GetIMUAccReg.
		/// </summary>
		static Delegate GetGetIMUAccReg_arrayIHandler ()
		{
			if (cb_GetIMUAccReg_arrayI == null)
				cb_GetIMUAccReg_arrayI = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetIMUAccReg_arrayI);

			return cb_GetIMUAccReg_arrayI;
		}

		/// <summary>
		/// Copies the Java int[] into a managed int[], calls the override, then writes the ints
		/// back to Java. Java int and C# int are both 32-bit signed.
		/// </summary>
		static IntPtr n_GetIMUAccReg_arrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_values)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			int[]? values = (int[]?) global::Android.Runtime.JNIEnv.GetArray (native_values, JniHandleOwnership.DoNotTransfer, typeof (int));
			var __ret = JNIEnv.ToLocalJniHandle (__this.GetIMUAccReg (values));
			if (values != null)
				JNIEnv.CopyArray (values, native_values);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='GetIMUAccReg' and count(parameter)=1 and parameter[1][@type='int[]']]"
		[Register ("GetIMUAccReg", "([I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetGetIMUAccReg_arrayIHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? GetIMUAccReg (int[]? values)
		{
			// Signature [I: one Java int array in, writeStatus out. The array is filled the same
			// way as in the float variant.
			const string __id = "GetIMUAccReg.([I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			IntPtr native_values = JNIEnv.NewArray (values);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_values);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Copies the ints Java wrote back into values and frees the Java array. A null
				// values skips both steps.
				if (values != null) {
					JNIEnv.CopyArray (native_values, values);
					JNIEnv.DeleteLocalRef (native_values);
				}
				GC.KeepAlive (values);
			}
		}

		/// <summary>
		/// Callback delegate cache for GetIMUGyro(float[]).
		/// </summary>
		static Delegate cb_GetIMUGyro_arrayF;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on GetIMUGyro.
		/// </summary>
		static Delegate GetGetIMUGyro_arrayFHandler ()
		{
			if (cb_GetIMUGyro_arrayF == null)
				cb_GetIMUGyro_arrayF = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetIMUGyro_arrayF);

			return cb_GetIMUGyro_arrayF;
		}

		/// <summary>
		/// Same float[] copy-in and copy-back as n_GetIMUAcc_arrayF, routed to the GetIMUGyro
		/// override.
		/// </summary>
		static IntPtr n_GetIMUGyro_arrayF (IntPtr jnienv, IntPtr native__this, IntPtr native_values)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			float[]? values = (float[]?) global::Android.Runtime.JNIEnv.GetArray (native_values, JniHandleOwnership.DoNotTransfer, typeof (float));
			var __ret = JNIEnv.ToLocalJniHandle (__this.GetIMUGyro (values));
			if (values != null)
				JNIEnv.CopyArray (values, native_values);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='GetIMUGyro' and count(parameter)=1 and parameter[1][@type='float[]']]"
		[Register ("GetIMUGyro", "([F)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetGetIMUGyro_arrayFHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? GetIMUGyro (float[]? values)
		{
			// Same float[] contract as GetIMUAcc, with its own method ID under the GetIMUGyro
			// name.
			const string __id = "GetIMUGyro.([F)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			IntPtr native_values = JNIEnv.NewArray (values);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_values);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Copies Java's floats back into values and frees the Java array, also on failure.
				if (values != null) {
					JNIEnv.CopyArray (native_values, values);
					JNIEnv.DeleteLocalRef (native_values);
				}
				GC.KeepAlive (values);
			}
		}

		/// <summary>
		/// Callback delegate cache for GetIMUGyroReg(int[]).
		/// </summary>
		static Delegate cb_GetIMUGyroReg_arrayI;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on GetIMUGyroReg.
		/// </summary>
		static Delegate GetGetIMUGyroReg_arrayIHandler ()
		{
			if (cb_GetIMUGyroReg_arrayI == null)
				cb_GetIMUGyroReg_arrayI = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetIMUGyroReg_arrayI);

			return cb_GetIMUGyroReg_arrayI;
		}

		/// <summary>
		/// Same int[] copy-in and copy-back as n_GetIMUAccReg_arrayI, routed to the GetIMUGyroReg
		/// override.
		/// </summary>
		static IntPtr n_GetIMUGyroReg_arrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_values)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			int[]? values = (int[]?) global::Android.Runtime.JNIEnv.GetArray (native_values, JniHandleOwnership.DoNotTransfer, typeof (int));
			var __ret = JNIEnv.ToLocalJniHandle (__this.GetIMUGyroReg (values));
			if (values != null)
				JNIEnv.CopyArray (values, native_values);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='GetIMUGyroReg' and count(parameter)=1 and parameter[1][@type='int[]']]"
		[Register ("GetIMUGyroReg", "([I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetGetIMUGyroReg_arrayIHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? GetIMUGyroReg (int[]? values)
		{
			// Same int[] contract as GetIMUAccReg, with its own method ID.
			const string __id = "GetIMUGyroReg.([I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			IntPtr native_values = JNIEnv.NewArray (values);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_values);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Copies Java's ints back into values and frees the Java array, also on failure.
				if (values != null) {
					JNIEnv.CopyArray (native_values, values);
					JNIEnv.DeleteLocalRef (native_values);
				}
				GC.KeepAlive (values);
			}
		}

		/// <summary>
		/// Callback delegate cache for GetIMUMag(float[]).
		/// </summary>
		static Delegate cb_GetIMUMag_arrayF;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on GetIMUMag.
		/// </summary>
		static Delegate GetGetIMUMag_arrayFHandler ()
		{
			if (cb_GetIMUMag_arrayF == null)
				cb_GetIMUMag_arrayF = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetIMUMag_arrayF);

			return cb_GetIMUMag_arrayF;
		}

		/// <summary>
		/// Same float[] copy-in and copy-back pattern, routed to the GetIMUMag override.
		/// </summary>
		static IntPtr n_GetIMUMag_arrayF (IntPtr jnienv, IntPtr native__this, IntPtr native_values)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			float[]? values = (float[]?) global::Android.Runtime.JNIEnv.GetArray (native_values, JniHandleOwnership.DoNotTransfer, typeof (float));
			var __ret = JNIEnv.ToLocalJniHandle (__this.GetIMUMag (values));
			if (values != null)
				JNIEnv.CopyArray (values, native_values);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='GetIMUMag' and count(parameter)=1 and parameter[1][@type='float[]']]"
		[Register ("GetIMUMag", "([F)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetGetIMUMag_arrayFHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? GetIMUMag (float[]? values)
		{
			// Same float[] contract as GetIMUAcc, with its own method ID under the GetIMUMag name.
			const string __id = "GetIMUMag.([F)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			IntPtr native_values = JNIEnv.NewArray (values);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_values);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Copies Java's floats back into values and frees the Java array, also on failure.
				if (values != null) {
					JNIEnv.CopyArray (native_values, values);
					JNIEnv.DeleteLocalRef (native_values);
				}
				GC.KeepAlive (values);
			}
		}

		/// <summary>
		/// Callback delegate cache for GetIMUMagReg(int[]).
		/// </summary>
		static Delegate cb_GetIMUMagReg_arrayI;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on GetIMUMagReg.
		/// </summary>
		static Delegate GetGetIMUMagReg_arrayIHandler ()
		{
			if (cb_GetIMUMagReg_arrayI == null)
				cb_GetIMUMagReg_arrayI = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetIMUMagReg_arrayI);

			return cb_GetIMUMagReg_arrayI;
		}

		/// <summary>
		/// Same int[] copy-in and copy-back pattern, routed to the GetIMUMagReg override.
		/// </summary>
		static IntPtr n_GetIMUMagReg_arrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_values)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			int[]? values = (int[]?) global::Android.Runtime.JNIEnv.GetArray (native_values, JniHandleOwnership.DoNotTransfer, typeof (int));
			var __ret = JNIEnv.ToLocalJniHandle (__this.GetIMUMagReg (values));
			if (values != null)
				JNIEnv.CopyArray (values, native_values);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='GetIMUMagReg' and count(parameter)=1 and parameter[1][@type='int[]']]"
		[Register ("GetIMUMagReg", "([I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetGetIMUMagReg_arrayIHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? GetIMUMagReg (int[]? values)
		{
			// Same int[] contract as GetIMUAccReg, with its own method ID.
			const string __id = "GetIMUMagReg.([I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			IntPtr native_values = JNIEnv.NewArray (values);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_values);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Copies Java's ints back into values and frees the Java array, also on failure.
				if (values != null) {
					JNIEnv.CopyArray (native_values, values);
					JNIEnv.DeleteLocalRef (native_values);
				}
				GC.KeepAlive (values);
			}
		}

		/// <summary>
		/// Callback delegate cache for GetProtVers(byte[]).
		/// </summary>
		static Delegate cb_GetProtVers_arrayB;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on GetProtVers.
		/// </summary>
		static Delegate GetGetProtVers_arrayBHandler ()
		{
			if (cb_GetProtVers_arrayB == null)
				cb_GetProtVers_arrayB = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetProtVers_arrayB);

			return cb_GetProtVers_arrayB;
		}

		/// <summary>
		/// Same byte[] copy-in and copy-back as n_GetApplVers_arrayB, routed to the GetProtVers
		/// override.
		/// </summary>
		static IntPtr n_GetProtVers_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_values)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			byte[]? values = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_values, JniHandleOwnership.DoNotTransfer, typeof (byte));
			var __ret = JNIEnv.ToLocalJniHandle (__this.GetProtVers (values));
			if (values != null)
				JNIEnv.CopyArray (values, native_values);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='GetProtVers' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[Register ("GetProtVers", "([B)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetGetProtVers_arrayBHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? GetProtVers (byte[]? values)
		{
			// Same byte[] contract as GetApplVers: the caller's array is filled from the Java copy
			// after the call.
			const string __id = "GetProtVers.([B)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			IntPtr native_values = JNIEnv.NewArray (values);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_values);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Copies Java's bytes back into values and frees the Java array, also on failure.
				if (values != null) {
					JNIEnv.CopyArray (native_values, values);
					JNIEnv.DeleteLocalRef (native_values);
				}
				GC.KeepAlive (values);
			}
		}

		/// <summary>
		/// Callback delegate cache for GetVisionARServiceVers(String[]). It is the only wrapper
		/// here that takes an array of objects instead of primitives.
		/// </summary>
		static Delegate cb_GetVisionARServiceVers_arrayLjava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on GetVisionARServiceVers.
		/// </summary>
		static Delegate GetGetVisionARServiceVers_arrayLjava_lang_String_Handler ()
		{
			if (cb_GetVisionARServiceVers_arrayLjava_lang_String_ == null)
				cb_GetVisionARServiceVers_arrayLjava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetVisionARServiceVers_arrayLjava_lang_String_);

			return cb_GetVisionARServiceVers_arrayLjava_lang_String_;
		}

		/// <summary>
		/// Each Java String element becomes a managed string. After the override runs, the
		/// copy-back turns the managed elements into Java strings again, so an element the override
		/// replaced is visible to the Java caller.
		/// </summary>
		static IntPtr n_GetVisionARServiceVers_arrayLjava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_version)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Strings are immutable in both runtimes, so the only change that can come back is an
			// element replaced in the array itself.
			string[]? version = (string[]?) global::Android.Runtime.JNIEnv.GetArray (native_version, JniHandleOwnership.DoNotTransfer, typeof (string));
			var __ret = JNIEnv.ToLocalJniHandle (__this.GetVisionARServiceVers (version));
			if (version != null)
				JNIEnv.CopyArray (version, native_version);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='GetVisionARServiceVers' and count(parameter)=1 and parameter[1][@type='java.lang.String[]']]"
		[Register ("GetVisionARServiceVers", "([Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetGetVisionARServiceVers_arrayLjava_lang_String_Handler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? GetVisionARServiceVers (string[]? version)
		{
			// Signature [Ljava/lang/String;: a Java String array in, writeStatus out. For example,
			// a caller passing new string[1] finds in version[0], after the return, whatever
			// string Java stored at index 0, or null if Java stored none.
			const string __id = "GetVisionARServiceVers.([Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			// NewArray creates a Java String[] and a Java string for each non-null element of
			// version.
			IntPtr native_version = JNIEnv.NewArray (version);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_version);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				if (version != null) {
					// Copies each element of the Java array back into version as a managed string
					// and frees the array reference, even when the call throws.
					JNIEnv.CopyArray (native_version, version);
					JNIEnv.DeleteLocalRef (native_version);
				}
				GC.KeepAlive (version);
			}
		}

		/// <summary>
		/// Callback delegate cache for Haptic(int).
		/// </summary>
		static Delegate cb_Haptic_I;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on Haptic.
		/// </summary>
		static Delegate GetHaptic_IHandler ()
		{
			if (cb_Haptic_I == null)
				cb_Haptic_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, IntPtr>) n_Haptic_I);

			return cb_Haptic_I;
		}

		/// <summary>
		/// Passes duration_ms from Java to the managed override unchanged and returns its
		/// WriteStatus to Java.
		/// </summary>
		static IntPtr n_Haptic_I (IntPtr jnienv, IntPtr native__this, int duration_ms)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.Haptic (duration_ms));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='Haptic' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("Haptic", "(I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetHaptic_IHandler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? Haptic (int duration_ms)
		{
			// Signature (I) to writeStatus. duration_ms is passed as a Java int, with no unit
			// conversion or range check in this wrapper.
			const string __id = "Haptic.(I)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (duration_ms);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		/// <summary>
		/// Callback delegate cache for StartTouchpad(). It uses an Action because the Java method
		/// returns void.
		/// </summary>
		static Delegate cb_StartTouchpad;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on StartTouchpad.
		/// </summary>
		static Delegate GetStartTouchpadHandler ()
		{
			if (cb_StartTouchpad == null)
				cb_StartTouchpad = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_StartTouchpad);

			return cb_StartTouchpad;
		}

		/// <summary>
		/// Void callback: it runs the managed override and returns nothing to Java.
		/// </summary>
		static void n_StartTouchpad (IntPtr jnienv, IntPtr native__this)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.StartTouchpad ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='StartTouchpad' and count(parameter)=0]"
		[Register ("StartTouchpad", "()V", "GetStartTouchpadHandler")]
		public virtual unsafe void StartTouchpad ()
		{
			// ()V signature: no arguments and no result. Any outcome reported by the Java side
			// reaches managed code only as an exception.
			const string __id = "StartTouchpad.()V";
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Callback delegate cache for StopTouchpad(), shaped like StartTouchpad's.
		/// </summary>
		static Delegate cb_StopTouchpad;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on StopTouchpad.
		/// </summary>
		static Delegate GetStopTouchpadHandler ()
		{
			if (cb_StopTouchpad == null)
				cb_StopTouchpad = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_StopTouchpad);

			return cb_StopTouchpad;
		}

		/// <summary>
		/// Void callback for StopTouchpad. It only forwards to the managed override.
		/// </summary>
		static void n_StopTouchpad (IntPtr jnienv, IntPtr native__this)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.StopTouchpad ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='StopTouchpad' and count(parameter)=0]"
		[Register ("StopTouchpad", "()V", "GetStopTouchpadHandler")]
		public virtual unsafe void StopTouchpad ()
		{
			// Same ()V shape as StartTouchpad. The two wrappers share no state on the managed
			// side, so any required order between them is kept by the Java class.
			const string __id = "StopTouchpad.()V";
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		/// <summary>
		/// Callback delegate cache for the one-argument WriteImg(Bitmap). Each WriteImg overload
		/// has its own cache, because Java tells overloads apart by their full signature.
		/// </summary>
		static Delegate cb_WriteImg_Landroid_graphics_Bitmap_;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on WriteImg(Bitmap).
		/// </summary>
		static Delegate GetWriteImg_Landroid_graphics_Bitmap_Handler ()
		{
			if (cb_WriteImg_Landroid_graphics_Bitmap_ == null)
				cb_WriteImg_Landroid_graphics_Bitmap_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_WriteImg_Landroid_graphics_Bitmap_);

			return cb_WriteImg_Landroid_graphics_Bitmap_;
		}

		/// <summary>
		/// Wraps the incoming Java Bitmap reference without taking ownership and forwards it to the
		/// managed one-argument WriteImg override.
		/// </summary>
		static IntPtr n_WriteImg_Landroid_graphics_Bitmap_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bmp)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Android.Graphics.Bitmap? bmp = global::Java.Lang.Object.GetObject<global::Android.Graphics.Bitmap> (native_bmp, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.WriteImg (bmp));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='WriteImg' and count(parameter)=1 and parameter[1][@type='android.graphics.Bitmap']]"
		[Register ("WriteImg", "(Landroid/graphics/Bitmap;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetWriteImg_Landroid_graphics_Bitmap_Handler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? WriteImg (global::Android.Graphics.Bitmap? bmp)
		{
			// Signature: one android.graphics.Bitmap in, writeStatus out. Only the Bitmap's Java
			// reference crosses JNI; no pixel data is copied in this wrapper.
			const string __id = "WriteImg.(Landroid/graphics/Bitmap;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null bmp is passed as a zero handle, which Java receives as null. Otherwise
				// the Bitmap wrapper's existing Java reference is passed.
				__args [0] = new JniArgumentValue ((bmp == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bmp).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the Bitmap wrapper reachable until the Java call returns, so it cannot be
				// collected and have its reference released while Java is using it.
				GC.KeepAlive (bmp);
			}
		}

		/// <summary>
		/// Callback delegate cache for WriteImg(Bitmap, includeBattery). Its delegate takes two
		/// object handles after the JNI environment and this.
		/// </summary>
		static Delegate cb_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on the two-argument WriteImg.
		/// </summary>
		static Delegate GetWriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Handler ()
		{
			if (cb_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_ == null)
				cb_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_);

			return cb_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_;
		}

		/// <summary>
		/// Wraps both incoming references without taking ownership and calls the two-argument
		/// WriteImg override.
		/// </summary>
		static IntPtr n_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bmp, IntPtr native_bat)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Android.Graphics.Bitmap? bmp = global::Java.Lang.Object.GetObject<global::Android.Graphics.Bitmap> (native_bmp, JniHandleOwnership.DoNotTransfer)!;
			// GetObject gives back a wrapper for the Java enum constant, which the override can
			// compare with IncludeBattery.Include or IncludeBattery.Plain.
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery? bat = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery> (native_bat, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.WriteImg (bmp, bat));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='WriteImg' and count(parameter)=2 and parameter[1][@type='android.graphics.Bitmap'] and parameter[2][@type='it.bellelio.visionar.visionarservice.VisionARService.includeBattery']]"
		[Register ("WriteImg", "(Landroid/graphics/Bitmap;Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetWriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Handler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? WriteImg (global::Android.Graphics.Bitmap? bmp, global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery? bat)
		{
			// The two-argument overload adds an includeBattery constant after the bitmap. Argument
			// order in __args has to follow the Java signature exactly.
			const string __id = "WriteImg.(Landroid/graphics/Bitmap;Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((bmp == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bmp).Handle);
				// The enum constant is passed as its Java reference. A null bat becomes Java null;
				// the Java method decides what null means there.
				__args [1] = new JniArgumentValue ((bat == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bat).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (bmp);
				// Both wrappers are kept alive until the Java call has returned.
				GC.KeepAlive (bat);
			}
		}

		/// <summary>
		/// Callback delegate cache for the three-argument WriteImg(Bitmap, includeBattery,
		/// invertBitmap).
		/// </summary>
		static Delegate cb_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Lit_bellelio_visionar_visionarservice_VisionARService_invertBitmap_;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on the three-argument WriteImg.
		/// </summary>
		static Delegate GetWriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Lit_bellelio_visionar_visionarservice_VisionARService_invertBitmap_Handler ()
		{
			if (cb_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Lit_bellelio_visionar_visionarservice_VisionARService_invertBitmap_ == null)
				cb_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Lit_bellelio_visionar_visionarservice_VisionARService_invertBitmap_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Lit_bellelio_visionar_visionarservice_VisionARService_invertBitmap_);

			return cb_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Lit_bellelio_visionar_visionarservice_VisionARService_invertBitmap_;
		}

		/// <summary>
		/// Wraps the bitmap and both enum constants without taking ownership and calls the
		/// three-argument WriteImg override.
		/// </summary>
		static IntPtr n_WriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Lit_bellelio_visionar_visionarservice_VisionARService_invertBitmap_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bmp, IntPtr native_bat, IntPtr native_ivt)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Android.Graphics.Bitmap? bmp = global::Java.Lang.Object.GetObject<global::Android.Graphics.Bitmap> (native_bmp, JniHandleOwnership.DoNotTransfer)!;
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery? bat = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery> (native_bat, JniHandleOwnership.DoNotTransfer)!;
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap? ivt = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap> (native_ivt, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.WriteImg (bmp, bat, ivt));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='WriteImg' and count(parameter)=3 and parameter[1][@type='android.graphics.Bitmap'] and parameter[2][@type='it.bellelio.visionar.visionarservice.VisionARService.includeBattery'] and parameter[3][@type='it.bellelio.visionar.visionarservice.VisionARService.invertBitmap']]"
		[Register ("WriteImg", "(Landroid/graphics/Bitmap;Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;Lit/bellelio/visionar/visionarservice/VisionARService$invertBitmap;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetWriteImg_Landroid_graphics_Bitmap_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Lit_bellelio_visionar_visionarservice_VisionARService_invertBitmap_Handler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? WriteImg (global::Android.Graphics.Bitmap? bmp, global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery? bat, global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap? ivt)
		{
			// The three-argument overload adds an invertBitmap constant (InvertBitmap.NoInvert or
			// InvertBitmap.Invert) as the third Java argument.
			const string __id = "WriteImg.(Landroid/graphics/Bitmap;Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;Lit/bellelio/visionar/visionarservice/VisionARService$invertBitmap;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((bmp == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bmp).Handle);
				__args [1] = new JniArgumentValue ((bat == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bat).Handle);
				// Each object argument is converted the same way: null becomes a zero handle,
				// otherwise the wrapper's own Java reference is used.
				__args [2] = new JniArgumentValue ((ivt == null) ? IntPtr.Zero : ((global::Java.Lang.Object) ivt).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (bmp);
				GC.KeepAlive (bat);
				// All three wrappers stay reachable until the call is complete.
				GC.KeepAlive (ivt);
			}
		}

		/// <summary>
		/// Callback delegate cache for WriteText(String).
		/// </summary>
		static Delegate cb_WriteText_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on WriteText(String).
		/// </summary>
		static Delegate GetWriteText_Ljava_lang_String_Handler ()
		{
			if (cb_WriteText_Ljava_lang_String_ == null)
				cb_WriteText_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_WriteText_Ljava_lang_String_);

			return cb_WriteText_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the Java string to a managed string before calling the override. The Java
		/// reference belongs to the call and is not freed here.
		/// </summary>
		static IntPtr n_WriteText_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_str)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// GetString copies the text. str is an independent managed string, and a Java null
			// gives null.
			string? str = JNIEnv.GetString (native_str, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.WriteText (str));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='WriteText' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("WriteText", "(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetWriteText_Ljava_lang_String_Handler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? WriteText (string? str)
		{
			// Signature: one java.lang.String in, writeStatus out.
			const string __id = "WriteText.(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			// NewString creates a Java string holding a copy of str. Managed strings cannot be
			// passed to JNI directly, so this local reference has to be freed afterwards.
			IntPtr native_str = JNIEnv.NewString (str);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_str);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Frees the temporary Java string whether the call succeeded or threw. Without
				// this, each call would leave a local reference in place until the JNI frame ends.
				JNIEnv.DeleteLocalRef (native_str);
			}
		}

		/// <summary>
		/// Callback delegate cache for WriteText(String, includeBattery).
		/// </summary>
		static Delegate cb_WriteText_Ljava_lang_String_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on the two-argument WriteText.
		/// </summary>
		static Delegate GetWriteText_Ljava_lang_String_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Handler ()
		{
			if (cb_WriteText_Ljava_lang_String_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_ == null)
				cb_WriteText_Ljava_lang_String_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_WriteText_Ljava_lang_String_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_);

			return cb_WriteText_Ljava_lang_String_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_;
		}

		/// <summary>
		/// Converts the string and wraps the enum constant, then calls the two-argument WriteText
		/// override.
		/// </summary>
		static IntPtr n_WriteText_Ljava_lang_String_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_ (IntPtr jnienv, IntPtr native__this, IntPtr native_str, IntPtr native_bat)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? str = JNIEnv.GetString (native_str, JniHandleOwnership.DoNotTransfer);
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery? bat = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery> (native_bat, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.WriteText (str, bat));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService']/method[@name='WriteText' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='it.bellelio.visionar.visionarservice.VisionARService.includeBattery']]"
		[Register ("WriteText", "(Ljava/lang/String;Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "GetWriteText_Ljava_lang_String_Lit_bellelio_visionar_visionarservice_VisionARService_includeBattery_Handler")]
		public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus? WriteText (string? str, global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery? bat)
		{
			// Adds an includeBattery constant after the text, in the same way the two-argument
			// WriteImg does.
			const string __id = "WriteText.(Ljava/lang/String;Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			IntPtr native_str = JNIEnv.NewString (str);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_str);
				// The string argument is a temporary Java copy, but bat is passed as its existing
				// Java reference, so only the string needs freeing in finally.
				__args [1] = new JniArgumentValue ((bat == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bat).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_str);
				// The string's local reference is freed, and bat is kept alive until this point.
				GC.KeepAlive (bat);
			}
		}

		/// <summary>
		/// Callback delegate cache for onBind(Intent), the Service lifecycle method bound here.
		/// </summary>
		static Delegate cb_onBind_Landroid_content_Intent_;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on OnBind.
		/// </summary>
		static Delegate GetOnBind_Landroid_content_Intent_Handler ()
		{
			if (cb_onBind_Landroid_content_Intent_ == null)
				cb_onBind_Landroid_content_Intent_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnBind_Landroid_content_Intent_);

			return cb_onBind_Landroid_content_Intent_;
		}

		/// <summary>
		/// Java-to-managed path for onBind. It wraps the Intent without taking ownership and
		/// returns the binder from the managed override as a local reference.
		/// </summary>
		static IntPtr n_OnBind_Landroid_content_Intent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_intent)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Android.Content.Intent? intent = global::Java.Lang.Object.GetObject<global::Android.Content.Intent> (native_intent, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.OnBind (intent));
		}
#pragma warning restore 0169

		/// <summary>
		/// Overrides Service.OnBind, so a managed call to OnBind runs the Java onBind of this class
		/// rather than a managed body. A managed subclass can override it again, and Java then
		/// reaches that override through n_OnBind_Landroid_content_Intent_.
		/// </summary>
		[Register ("onBind", "(Landroid/content/Intent;)Landroid/os/IBinder;", "GetOnBind_Landroid_content_Intent_Handler")]
		public override unsafe global::Android.OS.IBinder? OnBind (global::Android.Content.Intent? intent)
		{
			const string __id = "onBind.(Landroid/content/Intent;)Landroid/os/IBinder;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null intent is passed to Java as null.
				__args [0] = new JniArgumentValue ((intent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) intent).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// Wraps whatever binder Java returned. A null result stays null, and a binder with
				// a registered managed peer comes back as that peer.
				return global::Java.Lang.Object.GetObject<global::Android.OS.IBinder> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (intent);
			}
		}

		/// <summary>
		/// Callback delegate cache for setTouchpadListener.
		/// </summary>
		static Delegate cb_setTouchpadListener_Lit_bellelio_visionar_visionarservice_VisionARService_TouchpadListener_;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on SetTouchpadListener.
		/// </summary>
		static Delegate GetSetTouchpadListener_Lit_bellelio_visionar_visionarservice_VisionARService_TouchpadListener_Handler ()
		{
			if (cb_setTouchpadListener_Lit_bellelio_visionar_visionarservice_VisionARService_TouchpadListener_ == null)
				cb_setTouchpadListener_Lit_bellelio_visionar_visionarservice_VisionARService_TouchpadListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetTouchpadListener_Lit_bellelio_visionar_visionarservice_VisionARService_TouchpadListener_);

			return cb_setTouchpadListener_Lit_bellelio_visionar_visionarservice_VisionARService_TouchpadListener_;
		}

		/// <summary>
		/// Java-to-managed path for setTouchpadListener. A Java listener with no managed peer is
		/// wrapped in an ITouchpadListenerInvoker, as named in the interface's Register attribute.
		/// </summary>
		static void n_SetTouchpadListener_Lit_bellelio_visionar_visionarservice_VisionARService_TouchpadListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_listener)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListener? listener = (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListener?) global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListener> (native_listener, JniHandleOwnership.DoNotTransfer);
			__this.SetTouchpadListener (listener);
		}
#pragma warning restore 0169

		/// <summary>
		/// Passes the listener's Java reference to setTouchpadListener. For a managed
		/// implementation such as ITouchpadListenerImplementor, the Java counterpart object is what
		/// Java receives.
		/// </summary>
		[Register ("setTouchpadListener", "(Lit/bellelio/visionar/visionarservice/VisionARService$TouchpadListener;)V", "GetSetTouchpadListener_Lit_bellelio_visionar_visionarservice_VisionARService_TouchpadListener_Handler")]
		public virtual unsafe void SetTouchpadListener (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListener? listener)
		{
			const string __id = "setTouchpadListener.(Lit/bellelio/visionar/visionarservice/VisionARService$TouchpadListener;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null listener becomes Java null. The Touchpad event's remove accessor relies
				// on this when the last handler is removed.
				__args [0] = new JniArgumentValue ((listener == null) ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps the listener wrapper reachable until the Java call returns.
				GC.KeepAlive (listener);
			}
		}

		/// <summary>
		/// .NET event over the Java touchpad listener. Handlers receive the service as sender and
		/// the touchpad constant in TouchpadEventArgs.P0.
		/// </summary>
		public event EventHandler<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEventArgs> Touchpad {
			add {
				// AddEventHandler reuses the implementor held in
				// weak_implementor_SetTouchpadListener if it is still alive. Otherwise it builds
				// one with __CreateITouchpadListenerImplementor, passes it to SetTouchpadListener
				// and stores it weakly. The handler is then added to the implementor's Handler
				// field.
				global::Java.Interop.EventHelper.AddEventHandler<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListener, global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListenerImplementor> (
						ref weak_implementor_SetTouchpadListener,
						__CreateITouchpadListenerImplementor,
						SetTouchpadListener,
						__h => __h.Handler += value);
			}
			remove {
				// RemoveEventHandler takes the handler off the implementor. When
				// ITouchpadListenerImplementor.__IsEmpty reports no handlers left, it calls
				// SetTouchpadListener(null) so Java stops calling the implementor.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListener, global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListenerImplementor> (
						ref weak_implementor_SetTouchpadListener,
						global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListenerImplementor.__IsEmpty,
						__v => SetTouchpadListener (null),
						__h => __h.Handler -= value);
			}
		}

		/// <summary>
		/// Factory used by the Touchpad event. Passing this makes the service the sender of every
		/// Touchpad event.
		/// </summary>
		private global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListenerImplementor __CreateITouchpadListenerImplementor ()
		{
			return new global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListenerImplementor (this);
		}

		/// <summary>
		/// Callback delegate cache for setVisionARListener.
		/// </summary>
		static Delegate cb_setVisionARListener_Lit_bellelio_visionar_visionarservice_VisionARService_VisionARListener_;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute on SetVisionARListener.
		/// </summary>
		static Delegate GetSetVisionARListener_Lit_bellelio_visionar_visionarservice_VisionARService_VisionARListener_Handler ()
		{
			if (cb_setVisionARListener_Lit_bellelio_visionar_visionarservice_VisionARService_VisionARListener_ == null)
				cb_setVisionARListener_Lit_bellelio_visionar_visionarservice_VisionARService_VisionARListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetVisionARListener_Lit_bellelio_visionar_visionarservice_VisionARService_VisionARListener_);

			return cb_setVisionARListener_Lit_bellelio_visionar_visionarservice_VisionARService_VisionARListener_;
		}

		/// <summary>
		/// Java-to-managed path for setVisionARListener. A Java listener with no managed peer is
		/// wrapped in an IVisionARListenerInvoker.
		/// </summary>
		static void n_SetVisionARListener_Lit_bellelio_visionar_visionarservice_VisionARService_VisionARListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_listener)
		{
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener? listener = (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener?) global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener> (native_listener, JniHandleOwnership.DoNotTransfer);
			__this.SetVisionARListener (listener);
		}
#pragma warning restore 0169

		/// <summary>
		/// Passes the listener's Java reference to setVisionARListener. The Connect and Disconnect
		/// events both install their single shared implementor through this method.
		/// </summary>
		[Register ("setVisionARListener", "(Lit/bellelio/visionar/visionarservice/VisionARService$VisionARListener;)V", "GetSetVisionARListener_Lit_bellelio_visionar_visionarservice_VisionARService_VisionARListener_Handler")]
		public virtual unsafe void SetVisionARListener (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener? listener)
		{
			const string __id = "setVisionARListener.(Lit/bellelio/visionar/visionarservice/VisionARService$VisionARListener;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null listener becomes Java null. The remove accessors use this to clear the
				// listener.
				__args [0] = new JniArgumentValue ((listener == null) ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Keeps the listener wrapper reachable until the Java call returns.
				GC.KeepAlive (listener);
			}
		}

		/// <summary>
		/// Raised when Java calls onConnect on the installed implementor. It shares that
		/// implementor and weak_implementor_SetVisionARListener with Disconnect. For example: add
		/// handler A to Connect, and the implementor is created and set; add handler B to
		/// Disconnect, and the same implementor is reused; remove A, and the listener stays because
		/// B remains; remove B, and __IsEmpty is true, so SetVisionARListener(null) runs.
		/// </summary>
		public event EventHandler Connect {
			add {
				// Adds value to OnConnectHandler, creating and installing the shared implementor
				// first if no live one is held.
				global::Java.Interop.EventHelper.AddEventHandler<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener, global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListenerImplementor> (
						ref weak_implementor_SetVisionARListener,
						__CreateIVisionARListenerImplementor,
						SetVisionARListener,
						__h => __h.OnConnectHandler += value);
			}
			remove {
				// Removes value from OnConnectHandler. The Java listener is cleared only if
				// Disconnect has no handlers either.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener, global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListenerImplementor> (
						ref weak_implementor_SetVisionARListener,
						global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListenerImplementor.__IsEmpty,
						__v => SetVisionARListener (null),
						__h => __h.OnConnectHandler -= value);
			}
		}

		/// <summary>
		/// Raised when Java calls onDisconnect on the shared implementor. Subscribing here keeps
		/// the Java listener installed even when Connect has no handlers.
		/// </summary>
		public event EventHandler Disconnect {
			add {
				// Adds value to OnDisconnectHandler on the same implementor that Connect uses,
				// creating it if needed.
				global::Java.Interop.EventHelper.AddEventHandler<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener, global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListenerImplementor> (
						ref weak_implementor_SetVisionARListener,
						__CreateIVisionARListenerImplementor,
						SetVisionARListener,
						__h => __h.OnDisconnectHandler += value);
			}
			remove {
				// Removes value from OnDisconnectHandler. __IsEmpty checks both handler fields
				// before the listener is cleared.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener, global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListenerImplementor> (
						ref weak_implementor_SetVisionARListener,
						global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListenerImplementor.__IsEmpty,
						__v => SetVisionARListener (null),
						__h => __h.OnDisconnectHandler -= value);
			}
		}

		/// <summary>
		/// Factory shared by Connect and Disconnect. The service becomes the sender of both events.
		/// </summary>
		private global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListenerImplementor __CreateIVisionARListenerImplementor ()
		{
			return new global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListenerImplementor (this);
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.VARBinder']"
		[Register ("it/bellelio/visionar/visionarservice/VisionARService$VARBinder", DoNotGenerateAcw=true)]
		public class VARBinder : global::Android.OS.Binder {
			/// <summary>
			/// Member cache for the binder class nested in the Java service. The $ in the JNI name
			/// marks the nested class.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionARService$VARBinder", typeof (VARBinder));

			/// <summary>
			/// Makes Java.Interop resolve VARBinder calls against this class's cache rather than
			/// Binder's.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Lets the runtime tell a plain VARBinder from a managed subclass, so that a base call
			/// is made non-virtually.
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

			/// <summary>
			/// Raw Java class handle of VARBinder. It hides the inherited member of the same name.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Wraps a VARBinder that already exists in Java. transfer states whether this wrapper
			/// owns javaReference.
			/// </summary>
			protected VARBinder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.VARBinder']/constructor[@name='VisionARService.VARBinder' and count(parameter)=1 and parameter[1][@type='VisionARService']]"
			[Register (".ctor", "(Lit/bellelio/visionar/visionarservice/VisionARService;)V", "")]
			public unsafe VARBinder (global::IT.Bellelio.Visionar.Visionarservice.VisionARService __self) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// The constructor signature is built at run time from the JNI name of the type
				// that declares this instance's runtime type. For VARBinder itself this gives
				// "(Lit/bellelio/visionar/visionarservice/VisionARService;)V", matching the Register
				// attribute above.
				string __id = "(L" + global::Android.Runtime.JNIEnv.GetJniName (GetType ().DeclaringType) + ";)V";
				// A handle that is already set means Java created this object and the runtime is
				// attaching the managed side, so no second Java object is made.
				if (Handle != IntPtr.Zero)
					return;

				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// The outer service is the Java constructor's only argument. A null __self is
					// passed as Java null, and the Java constructor decides what happens then.
					__args [0] = new JniArgumentValue ((__self == null) ? IntPtr.Zero : ((global::Java.Lang.Object) __self).Handle);
					SetHandle (
							_members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args).Handle,
							JniHandleOwnership.TransferLocalRef);
					// Completes construction after SetHandle, so callbacks during the Java
					// constructor find this wrapper.
					_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
				} finally {
					// Keeps the service wrapper alive until construction, which received its
					// reference, has finished.
					GC.KeepAlive (__self);
				}
			}

			/// <summary>
			/// Callback delegate cache for getService.
			/// </summary>
			static Delegate cb_getService;
#pragma warning disable 0169
			/// <summary>
			/// Handler named in the Register attribute on the Service getter.
			/// </summary>
			static Delegate GetGetServiceHandler ()
			{
				if (cb_getService == null)
					cb_getService = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetService);

				return cb_getService;
			}

			/// <summary>
			/// Java-to-managed path for getService. It returns the service from the managed
			/// override as a local reference.
			/// </summary>
			static IntPtr n_GetService (IntPtr jnienv, IntPtr native__this)
			{
				global::IT.Bellelio.Visionar.Visionarservice.VisionARService.VARBinder __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.VARBinder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				return JNIEnv.ToLocalJniHandle (__this.Service);
			}
#pragma warning restore 0169

			/// <summary>
			/// Calls the Java getService() and wraps the service object it returns. If a managed
			/// peer is registered for that Java object, such as a VisionARService created from
			/// managed code, that same instance is returned.
			/// </summary>
			public virtual unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService Service {
				// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.VARBinder']/method[@name='getService' and count(parameter)=0]"
				[Register ("getService", "()Lit/bellelio/visionar/visionarservice/VisionARService;", "GetGetServiceHandler")]
				get {
					const string __id = "getService.()Lit/bellelio/visionar/visionarservice/VisionARService;";
					try {
						var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
						// TransferLocalRef lets the wrapper release the returned local reference
						// after it has found or made the peer.
						return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
					} finally {
					}
				}
			}

		}

		/// <summary>
		/// Managed view of the Java touchpadEvent enum. Its constants are the values that arrive in
		/// TouchpadEventArgs.P0 and in ITouchpadListener.OnKeyChanged.
		/// </summary>
		[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionARService$touchpadEvent", DoNotGenerateAcw=true)]
		public sealed class TouchpadEvent : global::Java.Lang.Enum {
			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.touchpadEvent']/field[@name='SINGLE_TAP']"
			[Register ("SINGLE_TAP")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent SingleTap {
				// Each read fetches the Java static field SINGLE_TAP through JNI and wraps it.
				// Nothing is cached on the managed side.
				get {
					const string __id = "SINGLE_TAP.Lit/bellelio/visionar/visionarservice/VisionARService$touchpadEvent;";

					// Reads the static field via its "NAME.type" ID from this enum's member cache.
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.touchpadEvent']/field[@name='DOUBLE_TAP']"
			[Register ("DOUBLE_TAP")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent DoubleTap {
				// Reads the Java constant DOUBLE_TAP on each access, in the same way as SingleTap.
				get {
					const string __id = "DOUBLE_TAP.Lit/bellelio/visionar/visionarservice/VisionARService$touchpadEvent;";

					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.touchpadEvent']/field[@name='SWIPE_DOWN']"
			[Register ("SWIPE_DOWN")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent SwipeDown {
				// Reads the Java constant SWIPE_DOWN on each access.
				get {
					const string __id = "SWIPE_DOWN.Lit/bellelio/visionar/visionarservice/VisionARService$touchpadEvent;";

					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.touchpadEvent']/field[@name='SWIPE_UP']"
			[Register ("SWIPE_UP")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent SwipeUp {
				// Reads the Java constant SWIPE_UP on each access.
				get {
					const string __id = "SWIPE_UP.Lit/bellelio/visionar/visionarservice/VisionARService$touchpadEvent;";

					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Declared after the constant properties, but those are properties, not fields, so
			/// this static field is initialized before any of their getters can run.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionARService$touchpadEvent", typeof (TouchpadEvent));

			/// <summary>
			/// Raw Java class handle of touchpadEvent. It hides the member inherited from
			/// Java.Lang.Enum.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Makes Java.Interop resolve touchpadEvent calls against this class's cache.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Class used by the runtime to choose between virtual and non-virtual calls for this
			/// enum wrapper.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type paired with ThresholdClass.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal, so code outside this assembly gets instances only by wrapping the Java
			/// constants, never by constructing them.
			/// </summary>
			internal TouchpadEvent (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Matches the Java constant name exactly, for example "SWIPE_UP", not the managed name
			/// SwipeUp. For a name with no match, Java's valueOf throws IllegalArgumentException,
			/// which reaches the caller as an exception.
			/// </summary>
			[Register ("valueOf", "(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$touchpadEvent;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent ValueOf (string? name)
			{
				const string __id = "valueOf.(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$touchpadEvent;";
				// The name becomes a temporary Java string, and finally frees it.
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					// A static call, so no instance is needed. It goes through StaticMethods
					// rather than InstanceMethods.
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			/// <summary>
			/// Returns the constants in their Java declaration order.
			/// </summary>
			[Register ("values", "()[Lit/bellelio/visionar/visionarservice/VisionARService$touchpadEvent;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent[] Values ()
			{
				const string __id = "values.()[Lit/bellelio/visionar/visionarservice/VisionARService$touchpadEvent;";
				try {
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
					// Java's values() returns a new array on each call. GetArray copies it into a
					// managed array of wrappers and releases the Java array reference.
					return (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent));
				} finally {
				}
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.includeBattery']"
		[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionARService$includeBattery", DoNotGenerateAcw=true)]
		public sealed class IncludeBattery : global::Java.Lang.Enum {
			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.includeBattery']/field[@name='INCLUDE']"
			[Register ("INCLUDE")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery Include {
				// Reads the Java constant INCLUDE on each access. It is one of the two values
				// accepted by the includeBattery parameters of WriteImg and WriteText.
				get {
					const string __id = "INCLUDE.Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;";
			
					// Fetches the static field by its ID and wraps it, taking ownership of the
					// local reference.
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.includeBattery']/field[@name='PLAIN']"
			[Register ("PLAIN")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery Plain {
				// Reads the Java constant PLAIN on each access. It is the other includeBattery
				// value.
				get {
					const string __id = "PLAIN.Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;";
			
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Member cache for includeBattery. As with touchpadEvent, it is initialized before the
			/// constant getters run, because they are properties.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionARService$includeBattery", typeof (IncludeBattery));

			/// <summary>
			/// Raw Java class handle of includeBattery.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Makes Java.Interop resolve includeBattery calls against this class's cache.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Class used by the runtime for the virtual or non-virtual choice.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type paired with ThresholdClass.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal constructor. Instances come from wrapping Java constants.
			/// </summary>
			internal IncludeBattery (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.includeBattery']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery ValueOf (string? name)
			{
				// valueOf takes the exact Java name, "INCLUDE" or "PLAIN". Any other name makes
				// Java throw.
				const string __id = "valueOf.(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;";
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					// Static Java call with the temporary name string as its only argument.
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Frees the temporary Java name string, including when valueOf throws.
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.includeBattery']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery[] Values ()
			{
				// values() gives the includeBattery constants in declaration order.
				const string __id = "values.()[Lit/bellelio/visionar/visionarservice/VisionARService$includeBattery;";
				try {
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
					// Copies the Java array into managed wrappers and releases the Java array
					// reference.
					return (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IncludeBattery));
				} finally {
				}
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.invertBitmap']"
		[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionARService$invertBitmap", DoNotGenerateAcw=true)]
		public sealed class InvertBitmap : global::Java.Lang.Enum {
			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.invertBitmap']/field[@name='NO_INVERT']"
			[Register ("NO_INVERT")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap NoInvert {
				// Reads the Java constant NO_INVERT on each access. It is one of the two values
				// for the third argument of WriteImg.
				get {
					const string __id = "NO_INVERT.Lit/bellelio/visionar/visionarservice/VisionARService$invertBitmap;";
			
					// Fetches the static field and wraps it, taking ownership of the local
					// reference.
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.invertBitmap']/field[@name='INVERT']"
			[Register ("INVERT")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap Invert {
				// Reads the Java constant INVERT on each access.
				get {
					const string __id = "INVERT.Lit/bellelio/visionar/visionarservice/VisionARService$invertBitmap;";
			
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Member cache for invertBitmap. It is initialized before the constant getters can
			/// run.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionARService$invertBitmap", typeof (InvertBitmap));

			/// <summary>
			/// Raw Java class handle of invertBitmap.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Makes Java.Interop resolve invertBitmap calls against this class's cache.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Class used by the runtime for the virtual or non-virtual choice.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type paired with ThresholdClass.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal constructor. Instances come from wrapping Java constants.
			/// </summary>
			internal InvertBitmap (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.invertBitmap']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$invertBitmap;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap ValueOf (string? name)
			{
				// valueOf takes the exact Java name, "NO_INVERT" or "INVERT". Any other name makes
				// Java throw.
				const string __id = "valueOf.(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$invertBitmap;";
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					// Static Java call with the temporary name string as its only argument.
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Frees the temporary Java name string, including when valueOf throws.
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.invertBitmap']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lit/bellelio/visionar/visionarservice/VisionARService$invertBitmap;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap[] Values ()
			{
				// values() gives the invertBitmap constants in declaration order.
				const string __id = "values.()[Lit/bellelio/visionar/visionarservice/VisionARService$invertBitmap;";
				try {
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
					// Copies the Java array into managed wrappers and releases the Java array
					// reference.
					return (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.InvertBitmap));
				} finally {
				}
			}

		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/interface[@name='VisionARService.VisionARListener']"
		[Register ("it/bellelio/visionar/visionarservice/VisionARService$VisionARListener", "", "IT.Bellelio.Visionar.Visionarservice.VisionARService/IVisionARListenerInvoker")]
		public interface IVisionARListener : IJavaObject, IJavaPeerable {

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/interface[@name='VisionARService.VisionARListener']/method[@name='onConnect' and count(parameter)=0]"
			[Register ("onConnect", "()V", "GetOnConnectHandler:IT.Bellelio.Visionar.Visionarservice.VisionARService/IVisionARListenerInvoker, VisionARService")]
			void OnConnect ();

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/interface[@name='VisionARService.VisionARListener']/method[@name='onDisconnect' and count(parameter)=0]"
			[Register ("onDisconnect", "()V", "GetOnDisconnectHandler:IT.Bellelio.Visionar.Visionarservice.VisionARService/IVisionARListenerInvoker, VisionARService")]
			void OnDisconnect ();

		}

		/// <summary>
		/// Wraps a Java object that implements VisionARListener but has no managed peer, such as a
		/// listener created in Java and passed back out. Calls on it go straight to that object's
		/// Java methods.
		/// </summary>
		[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionARService$VisionARListener", DoNotGenerateAcw=true)]
		internal class IVisionARListenerInvoker : global::Java.Lang.Object, IVisionARListener {

			/// <summary>
			/// Member cache registered under the interface's JNI name. It supplies the interface
			/// class for Validate.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionARService$VisionARListener", typeof (IVisionARListenerInvoker));

			/// <summary>
			/// Global reference to the wrapped object's own Java class, not to the interface. The
			/// method IDs below are looked up on this class.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// The interface class. Validate is the only member here that uses it.
			/// </summary>
			static IntPtr java_class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Gives Java.Interop this invoker's member cache.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get {return _members;}
			}

			/// <summary>
			/// Returns the object's concrete class, so the runtime treats calls as going to that
			/// class.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// Managed type paired with ThresholdClass.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Wraps handle as an IVisionARListener. It reuses a registered peer if there is one
			/// and otherwise builds an invoker.
			/// </summary>
			public static IVisionARListener? GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IVisionARListener> (handle, transfer);
			}

			/// <summary>
			/// Runs as the argument to the base constructor, before the handle is stored. An object
			/// that does not implement the interface is therefore rejected with
			/// InvalidCastException, and no wrapper takes hold of it.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
								JNIEnv.GetClassNameFromInstance (handle), "it.bellelio.visionar.visionarservice.VisionARService.VisionARListener"));
				return handle;
			}

			/// <summary>
			/// Frees the class global reference, then zeroes the field so a second Dispose does not
			/// free it again. The base Dispose then releases the object reference itself.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// Validates the handle, lets the base take ownership as transfer says, and then caches
			/// the object's class.
			/// </summary>
			public IVisionARListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// GetObjectClass returns a local reference that would become invalid when the
				// current JNI frame ends. A global reference keeps the class for the invoker's
				// whole lifetime, and the local one is released at once.
				IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Callback delegate cache for onConnect, used when Java calls onConnect on an object
			/// whose managed side implements IVisionARListener.
			/// </summary>
			static Delegate cb_onConnect;
#pragma warning disable 0169
			/// <summary>
			/// Handler named in the interface's Register attribute for onConnect, with the
			/// assembly-qualified invoker type.
			/// </summary>
			static Delegate GetOnConnectHandler ()
			{
				if (cb_onConnect == null)
					cb_onConnect = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnConnect);

				return cb_onConnect;
			}

			/// <summary>
			/// Finds the managed IVisionARListener for the Java object and calls its OnConnect.
			/// That object may be a managed implementation, not an invoker.
			/// </summary>
			static void n_OnConnect (IntPtr jnienv, IntPtr native__this)
			{
				global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				__this.OnConnect ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID cache for this instance. It is filled on the first OnConnect call and is
			/// valid for class_ref.
			/// </summary>
			IntPtr id_onConnect;

			public unsafe void OnConnect ()
			{
				// Looked up on the object's concrete class with the ()V signature. A zero field
				// means it has not been looked up yet.
				if (id_onConnect == IntPtr.Zero)
					id_onConnect = JNIEnv.GetMethodID (class_ref, "onConnect", "()V");
				// Calls the Java onConnect on the wrapped object with no arguments.
				JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onConnect);
			}

			/// <summary>
			/// Callback delegate cache for onDisconnect.
			/// </summary>
			static Delegate cb_onDisconnect;
#pragma warning disable 0169
			/// <summary>
			/// Handler named in the interface's Register attribute for onDisconnect.
			/// </summary>
			static Delegate GetOnDisconnectHandler ()
			{
				if (cb_onDisconnect == null)
					cb_onDisconnect = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnDisconnect);

				return cb_onDisconnect;
			}

			/// <summary>
			/// Finds the managed IVisionARListener for the Java object and calls its OnDisconnect.
			/// </summary>
			static void n_OnDisconnect (IntPtr jnienv, IntPtr native__this)
			{
				global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.IVisionARListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				__this.OnDisconnect ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID cache for onDisconnect. It is filled on first use.
			/// </summary>
			IntPtr id_onDisconnect;

			public unsafe void OnDisconnect ()
			{
				// Looked up lazily on the concrete class, in the same way as onConnect.
				if (id_onDisconnect == IntPtr.Zero)
					id_onDisconnect = JNIEnv.GetMethodID (class_ref, "onDisconnect", "()V");
				// Calls the Java onDisconnect on the wrapped object.
				JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onDisconnect);
			}

		}

		/// <summary>
		/// Managed listener with a Java counterpart class, so Java can hold it as a
		/// VisionARListener. Java calls to onConnect and onDisconnect on that counterpart arrive at
		/// the OnConnect and OnDisconnect methods below, which raise the stored handlers.
		/// </summary>
		[global::Android.Runtime.Register ("mono/it/bellelio/visionar/visionarservice/VisionARService_VisionARListenerImplementor")]
		internal sealed class IVisionARListenerImplementor : global::Java.Lang.Object, IVisionARListener {

			/// <summary>
			/// Object passed as sender to every handler. The service's factory sets it to the
			/// service itself.
			/// </summary>
			object sender;

			/// <summary>
			/// Creates the Java counterpart through its no-argument constructor before storing
			/// sender. The base constructor takes ownership of the new local reference.
			/// </summary>
			public IVisionARListenerImplementor (object sender)
				: base (
					global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/it/bellelio/visionar/visionarservice/VisionARService_VisionARListenerImplementor", "()V"),
					JniHandleOwnership.TransferLocalRef)
			{
				// Finishes the Java construction on the handle that is now attached to this
				// object.
				global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
				this.sender = sender;
			}


#pragma warning disable 0649
			/// <summary>
			/// Multicast delegate that the Connect event adds to and removes from.
			/// </summary>
			public EventHandler? OnConnectHandler;
#pragma warning restore 0649

			public void OnConnect ()
			{
				// Copied to a local first, so a handler removed on another thread between the null
				// check and the call cannot cause a call through null.
				var __h = OnConnectHandler;
				if (__h != null)
					__h (sender, new EventArgs ());
			}

#pragma warning disable 0649
			/// <summary>
			/// Multicast delegate that the Disconnect event adds to and removes from.
			/// </summary>
			public EventHandler? OnDisconnectHandler;
#pragma warning restore 0649

			public void OnDisconnect ()
			{
				// Same local copy as OnConnect before the handler is raised with an empty
				// EventArgs.
				var __h = OnDisconnectHandler;
				if (__h != null)
					__h (sender, new EventArgs ());
			}

			/// <summary>
			/// True when neither Connect nor Disconnect has a handler, and the service then clears
			/// the Java listener. For example, with handler A on Connect and nothing on Disconnect,
			/// removing A leaves both fields null, this returns true, and SetVisionARListener(null)
			/// runs.
			/// </summary>
			internal static bool __IsEmpty (IVisionARListenerImplementor value)
			{
				return value.OnConnectHandler == null && value.OnDisconnectHandler == null;
			}
		}

		/// <summary>
		/// Event data for the Touchpad event. It carries the touchpad constant Java passed to
		/// onKeyChanged.
		/// </summary>
		public class TouchpadEventArgs : global::System.EventArgs {

			/// <summary>
			/// The constant as received from Java. It is set once in the constructor and never
			/// changed.
			/// </summary>
			global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent p0;

			public TouchpadEventArgs (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent p0)
			{
				this.p0 = p0;
			}

			/// <summary>
			/// Exposes the touchpad constant, for comparison with TouchpadEvent.SingleTap,
			/// DoubleTap, SwipeDown or SwipeUp.
			/// </summary>
			public global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent P0 {
				get { return p0; }
			}
		}

		/// <summary>
		/// Managed wrapper for the Java exception nested in the service. It derives from
		/// Java.Lang.RuntimeException, so handlers for that type also catch it.
		/// </summary>
		[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionARService$MissingTouchapadListenerException", DoNotGenerateAcw=true)]
		public class MissingTouchapadListenerException : global::Java.Lang.RuntimeException {
			/// <summary>
			/// Member cache for the exception class, used here for its constructor.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionARService$MissingTouchapadListenerException", typeof (MissingTouchapadListenerException));

			/// <summary>
			/// Raw Java class handle of the exception class.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Makes Java.Interop resolve constructor calls against this class's cache.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Class used by the runtime for the virtual or non-virtual choice.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type paired with ThresholdClass.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Wraps an exception object that already exists in Java, such as one thrown by the
			/// Java side.
			/// </summary>
			protected MissingTouchapadListenerException (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Constructs a new Java exception with errorMsg as its message, through the (String)
			/// constructor.
			/// </summary>
			[Register (".ctor", "(Ljava/lang/String;)V", "")]
			public unsafe MissingTouchapadListenerException (string? errorMsg) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				const string __id = "(Ljava/lang/String;)V";
				// Skips creation when the handle has already been attached by the runtime.
				if (Handle != IntPtr.Zero)
					return;

				// The message becomes a temporary Java string for the constructor call.
				IntPtr native_errorMsg = JNIEnv.NewString (errorMsg);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_errorMsg);
					// Attaches the new object to this wrapper before the constructor runs, as in
					// the service's own constructor.
					SetHandle (
							_members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args).Handle,
							JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
				} finally {
					// Frees the temporary message string whether construction succeeded or failed.
					JNIEnv.DeleteLocalRef (native_errorMsg);
				}
			}
		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/interface[@name='VisionARService.TouchpadListener']"
		[Register ("it/bellelio/visionar/visionarservice/VisionARService$TouchpadListener", "", "IT.Bellelio.Visionar.Visionarservice.VisionARService/ITouchpadListenerInvoker")]
		public interface ITouchpadListener : IJavaObject, IJavaPeerable {

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/interface[@name='VisionARService.TouchpadListener']/method[@name='onKeyChanged' and count(parameter)=1 and parameter[1][@type='VisionARService.touchpadEvent']]"
			[Register ("onKeyChanged", "(Lit/bellelio/visionar/visionarservice/VisionARService$touchpadEvent;)V", "GetOnKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_Handler:IT.Bellelio.Visionar.Visionarservice.VisionARService/ITouchpadListenerInvoker, VisionARService")]
			void OnKeyChanged (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent p0);

		}

		/// <summary>
		/// Wraps a Java object that implements TouchpadListener but has no managed peer. It follows
		/// the same structure as IVisionARListenerInvoker.
		/// </summary>
		[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionARService$TouchpadListener", DoNotGenerateAcw=true)]
		internal class ITouchpadListenerInvoker : global::Java.Lang.Object, ITouchpadListener {

			/// <summary>
			/// Member cache registered under the TouchpadListener interface name.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionARService$TouchpadListener", typeof (ITouchpadListenerInvoker));

			/// <summary>
			/// Global reference to the wrapped object's concrete Java class, used for method ID
			/// lookups.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// The interface class, used only by Validate.
			/// </summary>
			static IntPtr java_class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Gives Java.Interop this invoker's member cache.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get {return _members;}
			}

			/// <summary>
			/// Returns the concrete class of the wrapped object.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// Managed type paired with ThresholdClass.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Wraps handle as an ITouchpadListener, reusing a registered peer when there is one.
			/// </summary>
			public static ITouchpadListener? GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<ITouchpadListener> (handle, transfer);
			}

			/// <summary>
			/// Rejects an object that does not implement TouchpadListener with InvalidCastException
			/// before the base constructor stores it.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
								JNIEnv.GetClassNameFromInstance (handle), "it.bellelio.visionar.visionarservice.VisionARService.TouchpadListener"));
				return handle;
			}

			/// <summary>
			/// Frees the class global reference once and zeroes it, then lets the base release the
			/// object reference.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// Validates the handle and caches the object's class as a global reference.
			/// </summary>
			public ITouchpadListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// The local class reference is turned into a global one and then freed at once,
				// for the same reason as in IVisionARListenerInvoker.
				IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Callback delegate cache for onKeyChanged. Its Action takes the touchpad constant's
			/// handle as the third argument.
			/// </summary>
			static Delegate cb_onKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_;
#pragma warning disable 0169
			/// <summary>
			/// Handler named in the ITouchpadListener Register attribute.
			/// </summary>
			static Delegate GetOnKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_Handler ()
			{
				if (cb_onKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_ == null)
					cb_onKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_);

				return cb_onKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_;
			}

			/// <summary>
			/// Finds the managed listener and wraps the touchpad constant without taking ownership,
			/// then calls OnKeyChanged. For ITouchpadListenerImplementor this raises the Touchpad
			/// event.
			/// </summary>
			static void n_OnKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListener __this = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.ITouchpadListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				// The null-forgiving operator assumes Java passed a non-null constant.
				global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent p0 = global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent> (native_p0, JniHandleOwnership.DoNotTransfer)!;
				__this.OnKeyChanged (p0);
			}
#pragma warning restore 0169

			/// <summary>
			/// Method ID cache for onKeyChanged on this instance's class. It is filled on first
			/// use.
			/// </summary>
			IntPtr id_onKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_;

			public unsafe void OnKeyChanged (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent p0)
			{
				// Looked up on the concrete class with the full touchpadEvent signature.
				if (id_onKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_ == IntPtr.Zero)
					id_onKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_ = JNIEnv.GetMethodID (class_ref, "onKeyChanged", "(Lit/bellelio/visionar/visionarservice/VisionARService$touchpadEvent;)V");
				// JValue is the argument form used by JNIEnv.CallVoidMethod. new JValue(p0) passes
				// the constant's Java reference.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				// Calls the Java onKeyChanged on the wrapped object with the one argument.
				JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onKeyChanged_Lit_bellelio_visionar_visionarservice_VisionARService_touchpadEvent_, __args);
			}

		}

		/// <summary>
		/// Managed TouchpadListener with a Java counterpart class. Java calls to onKeyChanged on
		/// the counterpart raise Handler with a new TouchpadEventArgs.
		/// </summary>
		[global::Android.Runtime.Register ("mono/it/bellelio/visionar/visionarservice/VisionARService_TouchpadListenerImplementor")]
		internal sealed class ITouchpadListenerImplementor : global::Java.Lang.Object, ITouchpadListener {

			/// <summary>
			/// Sender for every Touchpad event. The service's factory sets it to the service.
			/// </summary>
			object sender;

			/// <summary>
			/// Creates the Java counterpart with its no-argument constructor and then stores
			/// sender.
			/// </summary>
			public ITouchpadListenerImplementor (object sender)
				: base (
					global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/it/bellelio/visionar/visionarservice/VisionARService_TouchpadListenerImplementor", "()V"),
					JniHandleOwnership.TransferLocalRef)
			{
				// Finishes the Java construction on the attached handle.
				global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
				this.sender = sender;
			}


#pragma warning disable 0649
			/// <summary>
			/// Multicast delegate that the Touchpad event adds to and removes from.
			/// </summary>
			public EventHandler<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEventArgs>? Handler;
#pragma warning restore 0649

			public void OnKeyChanged (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEvent p0)
			{
				// Copied to a local before the check, so a concurrent removal cannot make the call
				// go through null. Each call wraps p0 in a new event-args object.
				var __h = Handler;
				if (__h != null)
					__h (sender, new global::IT.Bellelio.Visionar.Visionarservice.VisionARService.TouchpadEventArgs (p0));
			}

			/// <summary>
			/// True once the last Touchpad handler has been removed. The service then passes null
			/// to SetTouchpadListener.
			/// </summary>
			internal static bool __IsEmpty (ITouchpadListenerImplementor value)
			{
				return value.Handler == null;
			}
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.writeStatus']"
		[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionARService$writeStatus", DoNotGenerateAcw=true)]
		public sealed class WriteStatus : global::Java.Lang.Enum {
			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.writeStatus']/field[@name='SUCCESS']"
			[Register ("SUCCESS")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus Success {
				// Reads the Java constant SUCCESS. WriteStatus is the result type of every wrapper
				// that writes to or queries the service. Callers compare a result against Success
				// and Fail and must also allow for null, since those wrappers return WriteStatus?.
				get {
					const string __id = "SUCCESS.Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			
					// Fetches the static field by its ID and wraps it, taking ownership of the
					// local reference.
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.writeStatus']/field[@name='FAIL']"
			[Register ("FAIL")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus Fail {
				// Reads the Java constant FAIL on each access.
				get {
					const string __id = "FAIL.Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
			
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__v.Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Member cache for writeStatus. It is initialized before the constant getters can run.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionARService$writeStatus", typeof (WriteStatus));

			/// <summary>
			/// Raw Java class handle of writeStatus.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Makes Java.Interop resolve writeStatus calls against this class's cache.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Class used by the runtime for the virtual or non-virtual choice.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Managed type paired with ThresholdClass.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal constructor. Instances come from wrapping Java constants or the results of
			/// the service's methods.
			/// </summary>
			internal WriteStatus (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.writeStatus']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus ValueOf (string? name)
			{
				// valueOf takes the exact Java name, "SUCCESS" or "FAIL". Any other name makes
				// Java throw.
				const string __id = "valueOf.(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					// Static Java call with the temporary name string as its only argument.
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
					// Frees the temporary Java name string, including when valueOf throws.
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice']/class[@name='VisionARService.writeStatus']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus[] Values ()
			{
				// values() gives the writeStatus constants in declaration order.
				const string __id = "values.()[Lit/bellelio/visionar/visionarservice/VisionARService$writeStatus;";
				try {
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
					// Copies the Java array into managed wrappers and releases the Java array
					// reference.
					return (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::IT.Bellelio.Visionar.Visionarservice.VisionARService.WriteStatus));
				} finally {
				}
			}

		}

		/// <summary>
		/// Weak reference to the implementor installed by the Touchpad event. Being weak, it does
		/// not keep the implementor alive by itself. When its target is gone, the next add creates
		/// and installs a new implementor.
		/// </summary>
		WeakReference? weak_implementor_SetTouchpadListener;
		/// <summary>
		/// Weak reference to the implementor shared by Connect and Disconnect. It is one field for
		/// both events, which is why they feed one Java listener.
		/// </summary>
		WeakReference? weak_implementor_SetVisionARListener;
	}
}
#pragma warning restore 1591
