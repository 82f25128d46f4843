using System;

// The JNI marshal delegate types the binding's callback connectors cast to: PP is the JNIEnv and
// object pointers, then the argument letters (I int, L object, Z boolean), then the return type.
internal delegate int _JniMarshal_PPI_I(IntPtr jnienv, IntPtr klass, int p0);
internal delegate int _JniMarshal_PPLIZ_I(IntPtr jnienv, IntPtr klass, IntPtr p0, int p1, bool p2);
