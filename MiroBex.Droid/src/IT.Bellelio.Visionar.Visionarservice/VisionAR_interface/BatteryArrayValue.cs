/*
 * Exposes a Java class's static byte-array fields to managed code as read-only lists, and lets
 * managed code create instances of that Java class. Every JNI lookup goes through the single
 * shared _members table, which is keyed by the Java class name. Each static property reads its
 * field by name and type signature on every access. The constructors either wrap an existing Java
 * reference or create a new Java object through its no-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Android.Runtime;
using Java.Interop;
using Object = Java.Lang.Object;

namespace IT.Bellelio.Visionar.Visionarservice.VisionAR_interface
{
	[Register ("it/bellelio/visionar/visionarservice/VisionAR_interface/BatteryArrayValue", DoNotGenerateAcw=true)]
	public class BatteryArrayValue : Object
	{
		/// <summary>
		/// The Java class name and the managed type must match the Register attribute above, or
		/// field and constructor lookups would resolve against the wrong class.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionAR_interface/BatteryArrayValue", typeof (BatteryArrayValue));

		[Register ("battery_100")]
		public static IList<byte> Battery100 {
			// Every get fetches the field again through JNI. The ".[B" suffix is the JNI signature
			// for byte[], and TransferLocalRef hands the local reference to the wrapper list. The
			// other four properties follow the same pattern.
			get { return (IList<byte>) JavaArray<byte>.FromJniHandle (_members.StaticFields.GetObjectValue ("battery_100.[B").Handle, JniHandleOwnership.TransferLocalRef); }
		}

		[Register ("battery_25")]
		public static IList<byte> Battery25 {
			get { return (IList<byte>) JavaArray<byte>.FromJniHandle (_members.StaticFields.GetObjectValue ("battery_25.[B").Handle, JniHandleOwnership.TransferLocalRef); }
		}

		[Register ("battery_50")]
		public static IList<byte> Battery50 {
			get { return (IList<byte>) JavaArray<byte>.FromJniHandle (_members.StaticFields.GetObjectValue ("battery_50.[B").Handle, JniHandleOwnership.TransferLocalRef); }
		}

		[Register ("battery_75")]
		public static IList<byte> Battery75 {
			get { return (IList<byte>) JavaArray<byte>.FromJniHandle (_members.StaticFields.GetObjectValue ("battery_75.[B").Handle, JniHandleOwnership.TransferLocalRef); }
		}

		[Register ("battery_alert")]
		public static IList<byte> BatteryAlert {
			get { return (IList<byte>) JavaArray<byte>.FromJniHandle (_members.StaticFields.GetObjectValue ("battery_alert.[B").Handle, JniHandleOwnership.TransferLocalRef); }
		}

		/// <summary>
		/// Returns the same JNI class handle that ThresholdClass returns.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		public override JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected override Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer states whether this wrapper takes ownership of
		/// javaReference.
		/// </summary>
		protected BatteryArrayValue(IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "()V", "")]
		public unsafe BatteryArrayValue () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// When a handle is already set, this instance is already bound to a Java object, so no
			// second object is created.
			if (Handle != IntPtr.Zero)
				return;

			JniObjectReference obj = _members.InstanceMethods.StartCreateInstance ("()V", ((object) this).GetType (), null);
			// The handle is bound between the start and finish calls, so FinishCreateInstance
			// operates on a peer that is already attached.
			SetHandle (obj.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}
	}
}
