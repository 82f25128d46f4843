/*
 * Exposes a Java USB device filter class to managed code through JNI. Every property, constructor
 * and method forwards to the Java object named in the Register attributes, and _members resolves
 * the Java class, fields and methods by name and signature. Constructors allocate the Java object
 * and bind it to this wrapper through CreateInstance. The string properties go through
 * GetStringField and SetStringField, which convert between .NET strings and Java local references.
 * The static GetDeviceFilters and ReadEntryOne build filters on the Java side, from an XML
 * resource or from a parser, and return wrapped results.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using Android.Content;
using Android.Hardware.Usb;
using Android.Runtime;
using Java.Interop;

namespace Com.Brisaren.Usb {
    [Register("com/brisaren/usb/DeviceFilter", DoNotGenerateAcw = true)]
    public sealed class DeviceFilter : Java.Lang.Object {
        /// <summary>
        /// Shared lookup cache for the Java class com/brisaren/usb/DeviceFilter. Every field access
        /// and call in this wrapper resolves through it, so the Java type name here must match the
        /// Java class exactly.
        /// </summary>
        static readonly JniPeerMembers _members = new XAPeerMembers("com/brisaren/usb/DeviceFilter", typeof(DeviceFilter));

        /// <summary>
        /// A field id is the Java field name and its JNI type descriptor joined by a dot. The
        /// descriptor "I" is a Java int, so "mClass.I" reads the int field mClass of the wrapped
        /// object. A wrong descriptor makes the field lookup fail at run time, not at compile time.
        /// </summary>
        [Register("mClass")]
        public int MClass {
            get { return _members.InstanceFields.GetInt32Value("mClass.I", this); }
            set { _members.InstanceFields.SetValue("mClass.I", this, value); }
        }

        [Register("mManufacturerName")]
        public string MManufacturerName {
            // String fields use the descriptor Ljava/lang/String; and go through the helpers at
            // the end of the class, which convert the reference in both directions.
            get { return GetStringField("mManufacturerName.Ljava/lang/String;"); }
            set { SetStringField("mManufacturerName.Ljava/lang/String;", value); }
        }

        [Register("mProductId")]
        public int MProductId {
            get { return _members.InstanceFields.GetInt32Value("mProductId.I", this); }
            set { _members.InstanceFields.SetValue("mProductId.I", this, value); }
        }

        [Register("mProductName")]
        public string MProductName {
            get { return GetStringField("mProductName.Ljava/lang/String;"); }
            set { SetStringField("mProductName.Ljava/lang/String;", value); }
        }

        [Register("mProtocol")]
        public int MProtocol {
            get { return _members.InstanceFields.GetInt32Value("mProtocol.I", this); }
            set { _members.InstanceFields.SetValue("mProtocol.I", this, value); }
        }

        [Register("mSerialNumber")]
        public string MSerialNumber {
            get { return GetStringField("mSerialNumber.Ljava/lang/String;"); }
            set { SetStringField("mSerialNumber.Ljava/lang/String;", value); }
        }

        [Register("mSubclass")]
        public int MSubclass {
            get { return _members.InstanceFields.GetInt32Value("mSubclass.I", this); }
            set { _members.InstanceFields.SetValue("mSubclass.I", this, value); }
        }

        [Register("mVendorId")]
        public int MVendorId {
            get { return _members.InstanceFields.GetInt32Value("mVendorId.I", this); }
            set { _members.InstanceFields.SetValue("mVendorId.I", this, value); }
        }

        /// <summary>
        /// Raw JNI handle of the Java class, available to other code in the assembly.
        /// </summary>
        internal static IntPtr class_ref {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        /// <summary>
        /// These three overrides give the base Java.Lang.Object machinery this class's member
        /// cache, Java class and managed type, so lookups made through the base resolve against
        /// com/brisaren/usb/DeviceFilter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override JniPeerMembers JniPeerMembers {
            get { return _members; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override IntPtr ThresholdClass {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// The runtime uses this constructor to wrap a Java object that already exists, such as one
        /// returned from Java. The transfer argument says whether this wrapper takes over the given
        /// reference.
        /// </summary>
        internal DeviceFilter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Creates a new Java filter from a UsbDevice. The base call starts with no handle. If a
        /// handle is already set, a Java object is already bound to this wrapper, so no second one
        /// is created. A null device is sent as a null Java reference.
        /// </summary>
        [Register(".ctor", "(Landroid/hardware/usb/UsbDevice;)V", "")]
        public unsafe DeviceFilter(UsbDevice device) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            if (Handle != IntPtr.Zero)
                return;
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(device?.Handle ?? IntPtr.Zero);
                CreateInstance("(Landroid/hardware/usb/UsbDevice;)V", args);
            } finally {
                // Keeps the managed UsbDevice reachable until the JNI call returns, so its Java
                // reference stays valid for the whole call.
                GC.KeepAlive(device);
            }
        }

        /// <summary>
        /// Same as the one-argument form with a Java boolean appended. The length of args must
        /// equal the number of parameters in the signature, which is 2 here.
        /// </summary>
        [Register(".ctor", "(Landroid/hardware/usb/UsbDevice;Z)V", "")]
        public unsafe DeviceFilter(UsbDevice device, bool isExclude) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            if (Handle != IntPtr.Zero)
                return;
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[2];
                args[0] = new JniArgumentValue(device?.Handle ?? IntPtr.Zero);
                args[1] = new JniArgumentValue(isExclude);
                CreateInstance("(Landroid/hardware/usb/UsbDevice;Z)V", args);
            } finally {
                GC.KeepAlive(device);
            }
        }

        [Register(".ctor", "(IIIIILjava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "")]
        public unsafe DeviceFilter(int vid, int pid, int clasz, int subclass, int protocol, string manufacturer, string product, string serialNum) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            if (Handle != IntPtr.Zero)
                return;
            // Each string becomes a Java local reference before the call. The finally block
            // deletes all three whether CreateInstance succeeds or throws.
            IntPtr nativeManufacturer = JNIEnv.NewString(manufacturer);
            IntPtr nativeProduct = JNIEnv.NewString(product);
            IntPtr nativeSerialNum = JNIEnv.NewString(serialNum);
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[8];
                args[0] = new JniArgumentValue(vid);
                args[1] = new JniArgumentValue(pid);
                args[2] = new JniArgumentValue(clasz);
                args[3] = new JniArgumentValue(subclass);
                args[4] = new JniArgumentValue(protocol);
                args[5] = new JniArgumentValue(nativeManufacturer);
                args[6] = new JniArgumentValue(nativeProduct);
                args[7] = new JniArgumentValue(nativeSerialNum);
                CreateInstance("(IIIIILjava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", args);
            } finally {
                JNIEnv.DeleteLocalRef(nativeManufacturer);
                JNIEnv.DeleteLocalRef(nativeProduct);
                JNIEnv.DeleteLocalRef(nativeSerialNum);
            }
        }

        /// <summary>
        /// Nine-argument form. It is identical to the previous constructor, with isExclude added as
        /// the ninth, boolean argument.
        /// </summary>
        [Register(".ctor", "(IIIIILjava/lang/String;Ljava/lang/String;Ljava/lang/String;Z)V", "")]
        public unsafe DeviceFilter(int vid, int pid, int clasz, int subclass, int protocol, string manufacturer, string product, string serialNum, bool isExclude) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            if (Handle != IntPtr.Zero)
                return;
            IntPtr nativeManufacturer = JNIEnv.NewString(manufacturer);
            IntPtr nativeProduct = JNIEnv.NewString(product);
            IntPtr nativeSerialNum = JNIEnv.NewString(serialNum);
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[9];
                args[0] = new JniArgumentValue(vid);
                args[1] = new JniArgumentValue(pid);
                args[2] = new JniArgumentValue(clasz);
                args[3] = new JniArgumentValue(subclass);
                args[4] = new JniArgumentValue(protocol);
                args[5] = new JniArgumentValue(nativeManufacturer);
                args[6] = new JniArgumentValue(nativeProduct);
                args[7] = new JniArgumentValue(nativeSerialNum);
                args[8] = new JniArgumentValue(isExclude);
                CreateInstance("(IIIIILjava/lang/String;Ljava/lang/String;Ljava/lang/String;Z)V", args);
            } finally {
                JNIEnv.DeleteLocalRef(nativeManufacturer);
                JNIEnv.DeleteLocalRef(nativeProduct);
                JNIEnv.DeleteLocalRef(nativeSerialNum);
            }
        }

        /// <summary>
        /// Asks the Java side to build the list of filters described by the XML resource
        /// deviceFilterXmlId, then wraps the returned java.util.List. TransferLocalRef makes the
        /// wrapper own the local reference returned by the call and release it later.
        /// </summary>
        [Register("getDeviceFilters", "(Landroid/content/Context;I)Ljava/util/List;", "")]
        public static unsafe IList<DeviceFilter> GetDeviceFilters(Context context, int deviceFilterXmlId)
        {
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[2];
                args[0] = new JniArgumentValue(context?.Handle ?? IntPtr.Zero);
                args[1] = new JniArgumentValue(deviceFilterXmlId);
                JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("getDeviceFilters.(Landroid/content/Context;I)Ljava/util/List;", args);
                return JavaList<DeviceFilter>.FromJniHandle(result.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                GC.KeepAlive(context);
            }
        }

        /// <summary>
        /// Asks the Java object whether it excludes device. A null device is sent as a null Java
        /// reference, and the Java side decides how to treat it.
        /// </summary>
        [Register("isExclude", "(Landroid/hardware/usb/UsbDevice;)Z", "")]
        public unsafe bool IsExclude(UsbDevice device)
        {
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(device?.Handle ?? IntPtr.Zero);
                return _members.InstanceMethods.InvokeAbstractBooleanMethod("isExclude.(Landroid/hardware/usb/UsbDevice;)Z", this, args);
            } finally {
                GC.KeepAlive(device);
            }
        }

        /// <summary>
        /// Tests this filter against a UsbDevice in Java and returns the Java result.
        /// </summary>
        [Register("matches", "(Landroid/hardware/usb/UsbDevice;)Z", "")]
        public unsafe bool Matches(UsbDevice device)
        {
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(device?.Handle ?? IntPtr.Zero);
                return _members.InstanceMethods.InvokeAbstractBooleanMethod("matches.(Landroid/hardware/usb/UsbDevice;)Z", this, args);
            } finally {
                GC.KeepAlive(device);
            }
        }

        /// <summary>
        /// Overload that takes another filter. The JNI signature string, not the C# parameter type,
        /// selects which Java matches overload runs, so the two must stay in step.
        /// </summary>
        [Register("matches", "(Lcom/brisaren/usb/DeviceFilter;)Z", "")]
        public unsafe bool Matches(DeviceFilter f)
        {
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(f?.Handle ?? IntPtr.Zero);
                return _members.InstanceMethods.InvokeAbstractBooleanMethod("matches.(Lcom/brisaren/usb/DeviceFilter;)Z", this, args);
            } finally {
                GC.KeepAlive(f);
            }
        }

        /// <summary>
        /// Reads one filter entry from parser. The XmlReader is first turned into a local handle to
        /// a Java XmlPullParser, and that handle is deleted in finally. Both managed arguments are
        /// kept alive until the call returns. The result is wrapped with ownership of the returned
        /// local reference.
        /// </summary>
        [Register("readEntryOne", "(Landroid/content/Context;Lorg/xmlpull/v1/XmlPullParser;)Lcom/brisaren/usb/DeviceFilter;", "")]
        public static unsafe DeviceFilter ReadEntryOne(Context context, XmlReader parser)
        {
            IntPtr nativeParser = Android.Runtime.XmlReaderPullParser.ToLocalJniHandle(parser);
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[2];
                args[0] = new JniArgumentValue(context?.Handle ?? IntPtr.Zero);
                args[1] = new JniArgumentValue(nativeParser);
                JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("readEntryOne.(Landroid/content/Context;Lorg/xmlpull/v1/XmlPullParser;)Lcom/brisaren/usb/DeviceFilter;", args);
                return GetObject<DeviceFilter>(result.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                JNIEnv.DeleteLocalRef(nativeParser);
                GC.KeepAlive(context);
                GC.KeepAlive(parser);
            }
        }

        /// <summary>
        /// Two-step construction shared by all public constructors. StartCreateInstance gets the
        /// Java object for signature and GetType(), SetHandle binds it to this wrapper, and
        /// FinishCreateInstance runs the Java constructor with args. The handle is set before the
        /// finish step so that code reached during the Java constructor can find this managed peer.
        /// TransferLocalRef lets the wrapper take over the local reference.
        /// </summary>
        unsafe void CreateInstance(string signature, JniArgumentValue* args)
        {
            JniObjectReference reference = _members.InstanceMethods.StartCreateInstance(signature, GetType(), args);
            SetHandle(reference.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance(signature, this, args);
        }

        string GetStringField(string id)
        {
            // Reads the object field and converts it to a .NET string. TransferLocalRef releases
            // the field's local reference once the conversion is done.
            return JNIEnv.GetString(_members.InstanceFields.GetObjectValue(id, this).Handle, JniHandleOwnership.TransferLocalRef);
        }

        void SetStringField(string id, string value)
        {
            // The Java string exists only to be stored. After SetValue puts it in the field, the
            // field holds the object, so the local reference is deleted in finally, even if
            // SetValue throws.
            IntPtr nativeValue = JNIEnv.NewString(value);
            try {
                _members.InstanceFields.SetValue(id, this, new JniObjectReference(nativeValue));
            } finally {
                JNIEnv.DeleteLocalRef(nativeValue);
            }
        }
    }
}
