/*
 * Exposes a Java class of fixed settings and status codes to C#, together with two nested Java
 * enums, Parity and StopBit. Almost every data member is a C# const, so its value is compiled into
 * each calling assembly and does not follow later changes on the Java side. Only TbERGlassKeys and
 * the enum constants are read from Java at run time. The SmarteyeglassErr constants hold 0 and
 * each value from -1 to -11. HeaderSize, 138, equals FileHeaderSize plus InfoHeaderSize (14 + 124)
 * and also matches Height and MaxBitmapHeight, while Width and MaxBitmapWidth are both 419.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace IT.Bellelio.Visionar.Visionarservice.VisionAR_interface {

	// Metadata.xml XPath class reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']"
	[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionAR_interface/Parameters", DoNotGenerateAcw=true)]
	public sealed class Parameters : global::Java.Lang.Object {

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='BITMAP_COLOR']"
		[Register ("BITMAP_COLOR")]
		public const int BitmapColor = (int) 32;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='BITMAP_HEADER_COLOR_POS']"
		[Register ("BITMAP_HEADER_COLOR_POS")]
		public const int BitmapHeaderColorPos = (int) 28;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='BITMAP_HEADER_HEIGHT_POS']"
		[Register ("BITMAP_HEADER_HEIGHT_POS")]
		public const int BitmapHeaderHeightPos = (int) 22;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='BITMAP_HEADER_WIDTH_POS']"
		[Register ("BITMAP_HEADER_WIDTH_POS")]
		public const int BitmapHeaderWidthPos = (int) 18;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='BYTE_MASK']"
		[Register ("BYTE_MASK")]
		public const int ByteMask = (int) 255;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='CDC_CMD_EP3']"
		[Register ("CDC_CMD_EP3")]
		public const int CdcCmdEp3 = (int) 132;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='CDC_IN_EP3']"
		[Register ("CDC_IN_EP3")]
		public const int CdcInEp3 = (int) 131;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='CDC_OUT_EP3']"
		[Register ("CDC_OUT_EP3")]
		public const int CdcOutEp3 = (int) 3;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='DATA_BITS']"
		[Register ("DATA_BITS")]
		public const int DataBits = (int) 8;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='DOUBLE_TAP_1']"
		[Register ("DOUBLE_TAP_1")]
		public const int DoubleTap1 = (int) 5;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='DOUBLE_TAP_2']"
		[Register ("DOUBLE_TAP_2")]
		public const int DoubleTap2 = (int) 6;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='DOUBLE_TAP_3']"
		[Register ("DOUBLE_TAP_3")]
		public const int DoubleTap3 = (int) 7;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='DOUBLE_TAP_4']"
		[Register ("DOUBLE_TAP_4")]
		public const int DoubleTap4 = (int) 8;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='eRCMD_BITMAP']"
		[Register ("eRCMD_BITMAP")]
		public const sbyte ERCMDBITMAP = (sbyte) 1;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='eRCMD_REGISTER']"
		[Register ("eRCMD_REGISTER")]
		public const sbyte ERCMDREGISTER = (sbyte) 17;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='ERGLASS_PID']"
		[Register ("ERGLASS_PID")]
		public const int ErglassPid = (int) 41734;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='ERGLASS_VENDOR_NAME']"
		[Register ("ERGLASS_VENDOR_NAME")]
		public const string ErglassVendorName = (string) "CalneDex";

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='ERGLASS_VID']"
		[Register ("ERGLASS_VID")]
		public const int ErglassVid = (int) 1155;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='FB_CMD_EP']"
		[Register ("FB_CMD_EP")]
		public const int FbCmdEp = (int) 130;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='FB_IN_EP']"
		[Register ("FB_IN_EP")]
		public const int FbInEp = (int) 129;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='FB_OUT_EP']"
		[Register ("FB_OUT_EP")]
		public const int FbOutEp = (int) 1;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='FILE_HEADER_SIZE']"
		[Register ("FILE_HEADER_SIZE")]
		public const int FileHeaderSize = (int) 14;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='FLC']"
		[Register ("FLC")]
		public const sbyte Flc = (sbyte) 1;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='FLOW_RTS_CTS']"
		[Register ("FLOW_RTS_CTS")]
		public const int FlowRtsCts = (int) 256;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='HEADER_LEN']"
		[Register ("HEADER_LEN")]
		public const int HeaderLen = (int) 5;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='HEADER_SIZE']"
		[Register ("HEADER_SIZE")]
		public const int HeaderSize = (int) 138;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='HEIGHT']"
		[Register ("HEIGHT")]
		public const int Height = (int) 138;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='INFO_HEADER_SIZE']"
		[Register ("INFO_HEADER_SIZE")]
		public const int InfoHeaderSize = (int) 124;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='MAX_BITMAP_HEIGHT']"
		[Register ("MAX_BITMAP_HEIGHT")]
		public const int MaxBitmapHeight = (int) 138;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='MAX_BITMAP_SIZE']"
		[Register ("MAX_BITMAP_SIZE")]
		public const int MaxBitmapSize = (int) 57960;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='MAX_BITMAP_WIDTH']"
		[Register ("MAX_BITMAP_WIDTH")]
		public const int MaxBitmapWidth = (int) 419;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='REG_BRIGHTNESS']"
		[Register ("REG_BRIGHTNESS")]
		public const sbyte RegBrightness = (sbyte) 37;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='REG_CONTRAST']"
		[Register ("REG_CONTRAST")]
		public const sbyte RegContrast = (sbyte) 36;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='RESPONSE']"
		[Register ("RESPONSE")]
		public const sbyte Response = (sbyte) 2;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SET_RTS_HIGH']"
		[Register ("SET_RTS_HIGH")]
		public const int SetRtsHigh = (int) 514;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SHORT_MASK']"
		[Register ("SHORT_MASK")]
		public const int ShortMask = (int) 65535;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SINGLE_TAP_1']"
		[Register ("SINGLE_TAP_1")]
		public const int SingleTap1 = (int) 1;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SINGLE_TAP_2']"
		[Register ("SINGLE_TAP_2")]
		public const int SingleTap2 = (int) 2;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SINGLE_TAP_3']"
		[Register ("SINGLE_TAP_3")]
		public const int SingleTap3 = (int) 3;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SINGLE_TAP_4']"
		[Register ("SINGLE_TAP_4")]
		public const int SingleTap4 = (int) 4;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_INIT_ERR']"
		[Register ("SMARTEYEGLASS_ERR_INIT_ERR")]
		public const int SmarteyeglassErrInitErr = (int) -7;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_MEM_SHORT']"
		[Register ("SMARTEYEGLASS_ERR_MEM_SHORT")]
		public const int SmarteyeglassErrMemShort = (int) -2;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_NOT_RCV_REQ']"
		[Register ("SMARTEYEGLASS_ERR_NOT_RCV_REQ")]
		public const int SmarteyeglassErrNotRcvReq = (int) -8;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_OK']"
		[Register ("SMARTEYEGLASS_ERR_OK")]
		public const int SmarteyeglassErrOk = (int) 0;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_PARAM_LONG']"
		[Register ("SMARTEYEGLASS_ERR_PARAM_LONG")]
		public const int SmarteyeglassErrParamLong = (int) -9;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_QUEUE_FULL']"
		[Register ("SMARTEYEGLASS_ERR_QUEUE_FULL")]
		public const int SmarteyeglassErrQueueFull = (int) -11;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_RCV_BUF_ERR']"
		[Register ("SMARTEYEGLASS_ERR_RCV_BUF_ERR")]
		public const int SmarteyeglassErrRcvBufErr = (int) -10;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_RCV_MEM_SHORT']"
		[Register ("SMARTEYEGLASS_ERR_RCV_MEM_SHORT")]
		public const int SmarteyeglassErrRcvMemShort = (int) -3;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_REQ_DUPE']"
		[Register ("SMARTEYEGLASS_ERR_REQ_DUPE")]
		public const int SmarteyeglassErrReqDupe = (int) -4;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_SDP_STG_ERR']"
		[Register ("SMARTEYEGLASS_ERR_SDP_STG_ERR")]
		public const int SmarteyeglassErrSdpStgErr = (int) -6;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_SENDING']"
		[Register ("SMARTEYEGLASS_ERR_SENDING")]
		public const int SmarteyeglassErrSending = (int) -5;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SMARTEYEGLASS_ERR_SYSTEM']"
		[Register ("SMARTEYEGLASS_ERR_SYSTEM")]
		public const int SmarteyeglassErrSystem = (int) -1;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SOH']"
		[Register ("SOH")]
		public const sbyte Soh = (sbyte) 1;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SWIPE_DOWN']"
		[Register ("SWIPE_DOWN")]
		public const int SwipeDown = (int) 9;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='SWIPE_UP']"
		[Register ("SWIPE_UP")]
		public const int SwipeUp = (int) 10;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='tb_eRGlassKeys']"
		[Register ("tb_eRGlassKeys")]
		public static global::System.Collections.Generic.IList<int> TbERGlassKeys {
			// Unlike the consts above, this reads the static Java field on every access and keeps
			// no cache, so a change made on the Java side shows up on the next read.
			get {
				// The id joins the field name with its JNI type, [I, which marks a Java int array.
				const string __id = "tb_eRGlassKeys.[I";
					// The local reference from the field read is handed to the returned list
					// through TransferLocalRef, so this getter keeps no reference of its own.
					return Android.Runtime.JavaArray<int>.FromJniHandle (_members.StaticFields.GetObjectValue (__id).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='UART6_BAUD_RATE']"
		[Register ("UART6_BAUD_RATE")]
		public const int Uart6BaudRate = (int) 1000000;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='UART7_BAUD_RATE']"
		[Register ("UART7_BAUD_RATE")]
		public const int Uart7BaudRate = (int) 460800;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='USB_ENDP_CDC_IN']"
		[Register ("USB_ENDP_CDC_IN")]
		public const int UsbEndpCdcIn = (int) 1;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='USB_ENDP_CDC_OUT']"
		[Register ("USB_ENDP_CDC_OUT")]
		public const int UsbEndpCdcOut = (int) 0;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='USB_ENDP_FB_OUT']"
		[Register ("USB_ENDP_FB_OUT")]
		public const int UsbEndpFbOut = (int) 0;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='USB_INT_CDC']"
		[Register ("USB_INT_CDC")]
		public const int UsbIntCdc = (int) 1;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='USB_INT_FB']"
		[Register ("USB_INT_FB")]
		public const int UsbIntFb = (int) 3;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='USE_UART6']"
		[Register ("USE_UART6")]
		public const bool UseUart6 = (bool) true;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='WIDTH']"
		[Register ("WIDTH")]
		public const int Width = (int) 419;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='_CDC_GENERAL']"
		[Register ("_CDC_GENERAL")]
		public const sbyte CdcGeneral = (sbyte) -92;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='_CDC_HAPTIC']"
		[Register ("_CDC_HAPTIC")]
		public const sbyte CdcHaptic = (sbyte) -94;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='_CDC_RGB']"
		[Register ("_CDC_RGB")]
		public const sbyte CdcRgb = (sbyte) -95;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='_CDC_STATUS']"
		[Register ("_CDC_STATUS")]
		public const sbyte CdcStatus = (sbyte) -112;

		// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters']/field[@name='_CDC_VERSION']"
		[Register ("_CDC_VERSION")]
		public const sbyte CdcVersion = (sbyte) -127;

		/// <summary>
		/// JNI table for the outer Java class. It serves TbERGlassKeys and the overrides below,
		/// while Parity and StopBit each declare their own _members, which hides this one inside
		/// them.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionAR_interface/Parameters", typeof (Parameters));

		/// <summary>
		/// Returns the class handle held by _members. The handle is borrowed, so callers must not
		/// delete it.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returns the shared table, so members inherited from Java.Lang.Object look up fields and
		/// methods on this Java class rather than on java.lang.Object.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Used by the runtime, together with ThresholdType, to tell where this binding sits in the
		/// Java type chain when it chooses between virtual and non-virtual calls.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// The managed counterpart of ThresholdClass: the C# type that _members was built for.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Internal, so only the runtime can wrap an existing Java Parameters object. The class is
		/// sealed and has no public constructor, so C# code cannot create instances directly.
		/// </summary>
		internal Parameters (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$Parity']"
		[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity", DoNotGenerateAcw=true)]
		public sealed class Parity : global::Java.Lang.Enum {

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$Parity']/field[@name='EVEN']"
			[Register ("EVEN")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity Even {
				// Each get performs a JNI static field read and returns a managed wrapper for the
				// Java constant. If it is read in a tight loop, store the result in a local
				// instead of reading it again.
				get {
					// The id joins the constant name with the nested type's JNI descriptor. The $
					// separates Parity from its outer class Parameters, and the trailing ; ends
					// the descriptor.
					const string __id = "EVEN.Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity;";
			
					// Inside Parity, _members is the nested class's own table, so this lookup
					// targets the Parity Java class and not Parameters.
					var __v = _members.StaticFields.GetObjectValue (__id);
					// TransferLocalRef passes the local reference from the field read to the
					// wrapper. The ! only silences the nullability warning; the handle is not
					// checked here.
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity> (__v.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$Parity']/field[@name='MARK']"
			[Register ("MARK")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity Mark {
				// Same pattern as Even, with only the field name in the id changing. A misspelled
				// id compiles fine and fails only at run time, when the field lookup throws.
				get {
					const string __id = "MARK.Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity;";
			
					// The first read of each field also resolves its JNI field id. Later reads
					// reuse the id stored in _members.
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity> (__v.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$Parity']/field[@name='NONE']"
			[Register ("NONE")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity None {
				// Parity.None is the Java NONE constant, a real object. It is not the same as
				// passing null where a Parity is expected.
				get {
					const string __id = "NONE.Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity;";
			
					// Read through the same shared Parity table as the other constants. No state
					// is kept on the C# side between calls.
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity> (__v.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$Parity']/field[@name='ODD']"
			[Register ("ODD")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity Odd {
				// Reads field ODD. Its id differs from Even's only in the name before the first
				// dot.
				get {
					const string __id = "ODD.Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity;";
			
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity> (__v.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$Parity']/field[@name='SPACE']"
			[Register ("SPACE")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity Space {
				// Reads field SPACE, the last of the Parity constants bound here. It follows the
				// same read-and-wrap path as the others.
				get {
					const string __id = "SPACE.Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity;";
			
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity> (__v.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			/// <summary>
			/// The binary name with $ identifies the nested Java class. With the outer name, every
			/// lookup in Parity would search the Parameters class and fail.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity", typeof (Parity));

		/// <summary>
		/// Parity's own class handle, taken from the nested table rather than the outer class's.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returns Parity's table, so members inherited from Java.Lang.Enum resolve against the
		/// nested Java class.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Points the runtime at the Parity Java class for its virtual or non-virtual call
		/// decision.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// The managed type matching ThresholdClass, here Parity itself.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

			/// <summary>
			/// Only the runtime creates Parity wrappers, from handles returned by the getters and
			/// methods in this class.
			/// </summary>
			internal Parity (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$Parity']/method[@name='valueOf' and count(parameter)=0]"
			[Register ("valueOf", "()I", "")]
			public unsafe int ValueOf ()
			{
				// This parameterless valueOf is an instance method that returns an int from the
				// Java constant itself. It differs from the static ValueOf(string) overload, which
				// maps a name to a constant.
				const string __id = "valueOf.()I";
				// InvokeAbstractInt32Method always dispatches virtually. The null argument pointer
				// reflects the empty parameter list.
				var __rm = _members.InstanceMethods.InvokeAbstractInt32Method (__id, this, null);
				return __rm;
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$Parity']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity ValueOf (string? name)
			{
				const string __id = "valueOf.(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity;";
				// NewString creates a Java string local reference from name. The finally block
				// deletes it whether the call returns or throws.
				IntPtr native_name = global::Android.Runtime.JNIEnv.NewString (name);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					// Java enum lookup by name is exact and case-sensitive: "EVEN" finds Even, but
					// "Even" or "even" throws on the Java side, and that exception reaches the C#
					// caller.
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					// The returned local reference is handed to the Parity wrapper through
					// TransferLocalRef.
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
					// Runs even when the lookup throws, so a failed name does not leak the
					// string's local reference.
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$Parity']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity[] Values ()
			{
				// Java's values() returns a fresh array on every call, so each call here crosses
				// JNI and builds a new managed array.
				const string __id = "values.()[Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$Parity;";
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				// GetArray converts the Java array into a managed Parity[] with one wrapper per
				// Java constant, and takes over the array's local reference.
				return (global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity[]) global::Android.Runtime.JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.Parity));
			}

		}

		// Metadata.xml XPath class reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$StopBit']"
		[global::Android.Runtime.Register ("it/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$StopBit", DoNotGenerateAcw=true)]
		public sealed class StopBit : global::Java.Lang.Enum {

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$StopBit']/field[@name='ONE']"
			[Register ("ONE")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit One {
				// Reads StopBit field ONE through StopBit's own table. The pattern is the same as
				// the Parity constants, with the nested name Parameters$StopBit in the descriptor.
				get {
					const string __id = "ONE.Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$StopBit;";
			
					// This _members is StopBit's own table, declared below, which hides both the
					// outer Parameters table and Parity's table.
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit> (__v.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$StopBit']/field[@name='OPF']"
			[Register ("OPF")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit Opf {
				// Reads field OPF. The C# name Opf only changes the case and is used as it stands.
				get {
					const string __id = "OPF.Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$StopBit;";
			
					// The field id is resolved on first use and reused on later reads of Opf.
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit> (__v.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$StopBit']/field[@name='TWO']"
			[Register ("TWO")]
			public static global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit Two {
				// Reads field TWO. As with every enum getter here, nothing is cached on the C#
				// side between calls.
				get {
					const string __id = "TWO.Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$StopBit;";
			
					// A static field read, so no instance is needed. The result goes straight to
					// the wrapper below.
					var __v = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit> (__v.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			/// <summary>
			/// Binds StopBit to its nested Java class. The $ form of the name must match the Java
			/// binary name, or every StopBit lookup fails at run time.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("it/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$StopBit", typeof (StopBit));

		/// <summary>
		/// StopBit's class handle, borrowed from its table and not to be deleted.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returns StopBit's table for the members it inherits from Java.Lang.Enum.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Lets the runtime place StopBit in the Java type chain when it picks virtual or
		/// non-virtual dispatch.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Managed counterpart of ThresholdClass: the StopBit type itself.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

			/// <summary>
			/// Internal, like Parity's constructor. StopBit wrappers come only from the getters,
			/// ValueOf and Values.
			/// </summary>
			internal StopBit (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$StopBit']/method[@name='valueOf' and count(parameter)=0]"
			[Register ("valueOf", "()I", "")]
			public unsafe int ValueOf ()
			{
				// Same int-returning instance valueOf as on Parity, resolved in StopBit's table so
				// it calls the StopBit Java method.
				const string __id = "valueOf.()I";
				// Dispatched virtually with no arguments. The int comes from the Java constant
				// this wrapper refers to.
				var __rm = _members.InstanceMethods.InvokeAbstractInt32Method (__id, this, null);
				return __rm;
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$StopBit']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$StopBit;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit ValueOf (string? name)
			{
				const string __id = "valueOf.(Ljava/lang/String;)Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$StopBit;";
				// The Java string made from name lives only for this call and is deleted in the
				// finally block below.
				IntPtr native_name = global::Android.Runtime.JNIEnv.NewString (name);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					// An exact, case-sensitive name such as "TWO" returns Two. Any other spelling
					// throws from Java.
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					// The result's local reference is owned by the new or found StopBit wrapper
					// after this line.
					return global::Java.Lang.Object.GetObject<global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
					// Deletes the temporary name string on both the success path and the throwing
					// path.
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='it.bellelio.visionar.visionarservice.VisionAR_interface']/class[@name='Parameters$StopBit']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$StopBit;", "")]
			public static unsafe global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit[] Values ()
			{
				// Calls the static Java values() with no arguments. It returns a new array each
				// time.
				const string __id = "values.()[Lit/bellelio/visionar/visionarservice/VisionAR_interface/Parameters$StopBit;";
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				// GetArray turns the Java array into StopBit[] and takes ownership of its local
				// reference, so the caller has nothing to release.
				return (global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit[]) global::Android.Runtime.JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::IT.Bellelio.Visionar.Visionarservice.VisionAR_interface.Parameters.StopBit));
			}

		}
	}
}
