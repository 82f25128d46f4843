/*
 * Wraps a Java Handler subclass so managed code can create it through the static CreateHandler
 * factories and use its thread members Id, IsCurrentThread, Quit and QuitSafely. Calls from
 * managed code go out through _members by JNI name and signature. Calls coming back from Java use
 * the connector names in the Register attributes. Each Get...Handler builds a delegate to an n_
 * method on first use and caches it; the n_ method finds the managed wrapper for the Java object
 * and calls the matching virtual member, so managed overrides are reached from Java. The three
 * delegate types at the end give those n_ methods their native shapes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

using Android.OS;
using Android.Runtime;
using Java.Interop;

namespace Com.Brisaren.Usb {
    [Register("com/brisaren/usb/HandlerThreadHandler", DoNotGenerateAcw = true)]
    public class HandlerThreadHandler : Handler {
        /// <summary>
        /// Cache of Java class, method and field lookups for com/brisaren/usb/HandlerThreadHandler.
        /// Every outgoing call resolves through it.
        /// </summary>
        static readonly JniPeerMembers _members = new XAPeerMembers("com/brisaren/usb/HandlerThreadHandler", typeof(HandlerThreadHandler));

        /// <summary>
        /// Delegates for calls from Java into managed code, one per overridable member. Each is
        /// created once on first request and held in a static field, which keeps it reachable for
        /// as long as Java may call through it.
        /// </summary>
        static Delegate cb_getId;
        static Delegate cb_isCurrentThread;
        static Delegate cb_quit;
        static Delegate cb_quitSafely;

        internal static IntPtr class_ref {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        /// <summary>
        /// These overrides give the base Handler machinery this class's member cache, Java class
        /// and managed type, so calls resolve against com/brisaren/usb/HandlerThreadHandler.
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
        /// Protected so the runtime and subclasses can wrap an existing Java object. The transfer
        /// argument says whether the wrapper takes over javaReference. New instances come from the
        /// CreateHandler factories below.
        /// </summary>
        protected HandlerThreadHandler(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Connector named by the getId Register attribute. It returns the cached delegate to
        /// n_GetId and creates it on the first call.
        /// </summary>
        static Delegate GetGetIdHandler()
        {
            if (cb_getId == null)
                cb_getId = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_J(n_GetId));
            return cb_getId;
        }

        /// <summary>
        /// Entry point for Java calls to getId. It finds the existing managed wrapper for
        /// native__this without taking ownership of that reference, because the reference belongs
        /// to the caller. It then reads the virtual Id, which a subclass may override.
        /// </summary>
        static long n_GetId(IntPtr jnienv, IntPtr native__this)
        {
            return GetObject<HandlerThreadHandler>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).Id;
        }

        /// <summary>
        /// Calls the Java getId through virtual dispatch with no arguments, which is why args is
        /// null, and returns the resulting long.
        /// </summary>
        public virtual unsafe long Id {
            [Register("getId", "()J", "GetGetIdHandler")]
            get { return (long)_members.InstanceMethods.InvokeVirtualInt64Method("getId.()J", this, null); }
        }

        static Delegate GetIsCurrentThreadHandler()
        {
            if (cb_isCurrentThread == null)
                cb_isCurrentThread = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_Z(n_IsCurrentThread));
            return cb_isCurrentThread;
        }

        /// <summary>
        /// Same pattern as n_GetId, applied to isCurrentThread and returning the boolean.
        /// </summary>
        static bool n_IsCurrentThread(IntPtr jnienv, IntPtr native__this)
        {
            return GetObject<HandlerThreadHandler>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).IsCurrentThread;
        }

        public virtual unsafe bool IsCurrentThread {
            [Register("isCurrentThread", "()Z", "GetIsCurrentThreadHandler")]
            get { return _members.InstanceMethods.InvokeVirtualBooleanMethod("isCurrentThread.()Z", this, null); }
        }

        /// <summary>
        /// Static factory with no arguments. The new Java handler comes back as a local reference,
        /// which GetObject takes over through TransferLocalRef.
        /// </summary>
        [Register("createHandler", "()Lcom/brisaren/usb/HandlerThreadHandler;", "")]
        public static unsafe HandlerThreadHandler CreateHandler()
        {
            JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("createHandler.()Lcom/brisaren/usb/HandlerThreadHandler;", null);
            return GetObject<HandlerThreadHandler>(result.Handle, JniHandleOwnership.TransferLocalRef);
        }

        /// <summary>
        /// A null callback is sent as a null Java reference. The callback stays reachable until the
        /// call returns.
        /// </summary>
        [Register("createHandler", "(Landroid/os/Handler$Callback;)Lcom/brisaren/usb/HandlerThreadHandler;", "")]
        public static unsafe HandlerThreadHandler CreateHandler(Handler.ICallback callback)
        {
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(callback?.Handle ?? IntPtr.Zero);
                JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("createHandler.(Landroid/os/Handler$Callback;)Lcom/brisaren/usb/HandlerThreadHandler;", args);
                return GetObject<HandlerThreadHandler>(result.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                GC.KeepAlive(callback);
            }
        }

        /// <summary>
        /// The signature string fixes which Java overload runs, so the argument order here,
        /// callback then boolean, must follow it.
        /// </summary>
        [Register("createHandler", "(Landroid/os/Handler$Callback;Z)Lcom/brisaren/usb/HandlerThreadHandler;", "")]
        public static unsafe HandlerThreadHandler CreateHandler(Handler.ICallback callback, bool @async)
        {
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[2];
                args[0] = new JniArgumentValue(callback?.Handle ?? IntPtr.Zero);
                args[1] = new JniArgumentValue(@async);
                JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("createHandler.(Landroid/os/Handler$Callback;Z)Lcom/brisaren/usb/HandlerThreadHandler;", args);
                return GetObject<HandlerThreadHandler>(result.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                GC.KeepAlive(callback);
            }
        }

        [Register("createHandler", "(Z)Lcom/brisaren/usb/HandlerThreadHandler;", "")]
        public static unsafe HandlerThreadHandler CreateHandler(bool @async)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[1];
            args[0] = new JniArgumentValue(@async);
            JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("createHandler.(Z)Lcom/brisaren/usb/HandlerThreadHandler;", args);
            return GetObject<HandlerThreadHandler>(result.Handle, JniHandleOwnership.TransferLocalRef);
        }

        /// <summary>
        /// The name is turned into a Java string local reference, which is deleted in finally after
        /// the Java call has used it.
        /// </summary>
        [Register("createHandler", "(Ljava/lang/String;)Lcom/brisaren/usb/HandlerThreadHandler;", "")]
        public static unsafe HandlerThreadHandler CreateHandler(string name)
        {
            IntPtr nativeName = JNIEnv.NewString(name);
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(nativeName);
                JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("createHandler.(Ljava/lang/String;)Lcom/brisaren/usb/HandlerThreadHandler;", args);
                return GetObject<HandlerThreadHandler>(result.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                JNIEnv.DeleteLocalRef(nativeName);
            }
        }

        /// <summary>
        /// Passes the name and the callback in that order, matching the signature. Cleanup deletes
        /// the name reference and keeps the callback alive.
        /// </summary>
        [Register("createHandler", "(Ljava/lang/String;Landroid/os/Handler$Callback;)Lcom/brisaren/usb/HandlerThreadHandler;", "")]
        public static unsafe HandlerThreadHandler CreateHandler(string name, Handler.ICallback callback)
        {
            IntPtr nativeName = JNIEnv.NewString(name);
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[2];
                args[0] = new JniArgumentValue(nativeName);
                args[1] = new JniArgumentValue(callback?.Handle ?? IntPtr.Zero);
                JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("createHandler.(Ljava/lang/String;Landroid/os/Handler$Callback;)Lcom/brisaren/usb/HandlerThreadHandler;", args);
                return GetObject<HandlerThreadHandler>(result.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                JNIEnv.DeleteLocalRef(nativeName);
                GC.KeepAlive(callback);
            }
        }

        /// <summary>
        /// Three-argument form taking the name, the callback and the async flag in that order, with
        /// the same cleanup as the two-argument form.
        /// </summary>
        [Register("createHandler", "(Ljava/lang/String;Landroid/os/Handler$Callback;Z)Lcom/brisaren/usb/HandlerThreadHandler;", "")]
        public static unsafe HandlerThreadHandler CreateHandler(string name, Handler.ICallback callback, bool @async)
        {
            IntPtr nativeName = JNIEnv.NewString(name);
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[3];
                args[0] = new JniArgumentValue(nativeName);
                args[1] = new JniArgumentValue(callback?.Handle ?? IntPtr.Zero);
                args[2] = new JniArgumentValue(@async);
                JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("createHandler.(Ljava/lang/String;Landroid/os/Handler$Callback;Z)Lcom/brisaren/usb/HandlerThreadHandler;", args);
                return GetObject<HandlerThreadHandler>(result.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                JNIEnv.DeleteLocalRef(nativeName);
                GC.KeepAlive(callback);
            }
        }

        [Register("createHandler", "(Ljava/lang/String;Z)Lcom/brisaren/usb/HandlerThreadHandler;", "")]
        public static unsafe HandlerThreadHandler CreateHandler(string name, bool @async)
        {
            IntPtr nativeName = JNIEnv.NewString(name);
            try {
                JniArgumentValue* args = stackalloc JniArgumentValue[2];
                args[0] = new JniArgumentValue(nativeName);
                args[1] = new JniArgumentValue(@async);
                JniObjectReference result = _members.StaticMethods.InvokeObjectMethod("createHandler.(Ljava/lang/String;Z)Lcom/brisaren/usb/HandlerThreadHandler;", args);
                return GetObject<HandlerThreadHandler>(result.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                JNIEnv.DeleteLocalRef(nativeName);
            }
        }

        /// <summary>
        /// Connector for quit, with the same lazy caching as GetGetIdHandler.
        /// </summary>
        static Delegate GetQuitHandler()
        {
            if (cb_quit == null)
                cb_quit = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_V(n_Quit));
            return cb_quit;
        }

        /// <summary>
        /// A quit call from Java lands here and is forwarded to the managed virtual Quit.
        /// </summary>
        static void n_Quit(IntPtr jnienv, IntPtr native__this)
        {
            GetObject<HandlerThreadHandler>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).Quit();
        }

        /// <summary>
        /// Invokes the Java quit through virtual dispatch, so a Java subclass implementation runs.
        /// </summary>
        [Register("quit", "()V", "GetQuitHandler")]
        public virtual unsafe void Quit()
        {
            _members.InstanceMethods.InvokeVirtualVoidMethod("quit.()V", this, null);
        }

        /// <summary>
        /// Connector for quitSafely, cached the same way as the other connectors.
        /// </summary>
        static Delegate GetQuitSafelyHandler()
        {
            if (cb_quitSafely == null)
                cb_quitSafely = JNINativeWrapper.CreateDelegate(new _JniMarshal_PP_V(n_QuitSafely));
            return cb_quitSafely;
        }

        /// <summary>
        /// Forwards a quitSafely call from Java to the managed virtual QuitSafely.
        /// </summary>
        static void n_QuitSafely(IntPtr jnienv, IntPtr native__this)
        {
            GetObject<HandlerThreadHandler>(jnienv, native__this, JniHandleOwnership.DoNotTransfer).QuitSafely();
        }

        /// <summary>
        /// Invokes the Java quitSafely through virtual dispatch.
        /// </summary>
        [Register("quitSafely", "()V", "GetQuitSafelyHandler")]
        public virtual unsafe void QuitSafely()
        {
            _members.InstanceMethods.InvokeVirtualVoidMethod("quitSafely.()V", this, null);
        }
    }

    /// <summary>
    /// Delegate shapes for the callbacks. Each takes two pointers, the JNI environment and the Java
    /// object the call was made on. The suffix gives the return type as a JNI code: J is long, Z is
    /// boolean and V is void.
    /// </summary>
    internal delegate long _JniMarshal_PP_J(IntPtr jnienv, IntPtr klass);
    internal delegate bool _JniMarshal_PP_Z(IntPtr jnienv, IntPtr klass);
    internal delegate void _JniMarshal_PP_V(IntPtr jnienv, IntPtr klass);
}
