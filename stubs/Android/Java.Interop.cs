// Stand-in for the Android host: Java.Interop and Android.Runtime, the JNI layer the generated bindings call. Java objects live in a handle table; a Java class without a stand-in answers every call with its type's default.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Java.Interop
{
	public struct JniObjectReference
	{
		public JniObjectReference(IntPtr handle) { Handle = handle; }
		public IntPtr Handle { get; }
	}

	[StructLayout(LayoutKind.Explicit)]
	public struct JniArgumentValue
	{
		[FieldOffset(0)] public bool z;
		[FieldOffset(0)] public int i;
		[FieldOffset(0)] public IntPtr l;
		public JniArgumentValue(bool value) : this() { z = value; }
		public JniArgumentValue(int value) : this() { i = value; }
		public JniArgumentValue(IntPtr value) : this() { l = value; }
	}

	public interface IJavaPeerable : IDisposable
	{
		JniObjectReference PeerReference { get; }
		JniPeerMembers JniPeerMembers { get; }
	}

	public sealed class JniType
	{
		internal JniType(string name) { PeerReference = new JniObjectReference(JavaVM.ClassOf(name)); }
		public JniObjectReference PeerReference { get; }
	}

	public unsafe class JniPeerMembers
	{
		public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
		{
			JniPeerTypeName = jniPeerTypeName;
			ManagedPeerType = managedPeerType;
			JniPeerType = new JniType(jniPeerTypeName);
			InstanceMethods = new JniInstanceMethods(this);
			StaticMethods = new JniStaticMethods(this);
			InstanceFields = new JniInstanceFields();
			StaticFields = new JniStaticFields(this);
		}

		public string JniPeerTypeName { get; }
		public Type ManagedPeerType { get; }
		public JniType JniPeerType { get; }
		public JniInstanceMethods InstanceMethods { get; }
		public JniStaticMethods StaticMethods { get; }
		public JniInstanceFields InstanceFields { get; }
		public JniStaticFields StaticFields { get; }

		object Call(string member, IJavaPeerable self, JniArgumentValue* args) => JavaVM.Invoke(JniPeerTypeName, member, self?.PeerReference.Handle ?? IntPtr.Zero, args);

		public sealed class JniInstanceMethods
		{
			readonly JniPeerMembers m;
			internal JniInstanceMethods(JniPeerMembers members) { m = members; }
			public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) => new JniObjectReference(JavaVM.New(m.JniPeerTypeName));
			public void FinishCreateInstance(string constructorSignature, IJavaPeerable self, JniArgumentValue* parameters) => m.Call("<init>." + constructorSignature, self, parameters);
			public void InvokeVirtualVoidMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => m.Call(encodedMember, self, parameters);
			public bool InvokeVirtualBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => m.Call(encodedMember, self, parameters) is bool r && r;
			public int InvokeVirtualInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => m.Call(encodedMember, self, parameters) is int r ? r : 0;
			public long InvokeVirtualInt64Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => m.Call(encodedMember, self, parameters) is long r ? r : 0;
			public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => new JniObjectReference(m.Call(encodedMember, self, parameters) is IntPtr r ? r : IntPtr.Zero);
			public bool InvokeAbstractBooleanMethod(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => InvokeVirtualBooleanMethod(encodedMember, self, parameters);
			public int InvokeAbstractInt32Method(string encodedMember, IJavaPeerable self, JniArgumentValue* parameters) => InvokeVirtualInt32Method(encodedMember, self, parameters);
		}

		public sealed class JniStaticMethods
		{
			readonly JniPeerMembers m;
			internal JniStaticMethods(JniPeerMembers members) { m = members; }
			public int InvokeInt32Method(string encodedMember, JniArgumentValue* parameters) => m.Call(encodedMember, null, parameters) is int r ? r : 0;
			public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* parameters) => new JniObjectReference(m.Call(encodedMember, null, parameters) is IntPtr r ? r : IntPtr.Zero);
		}

		public sealed class JniInstanceFields
		{
			internal JniInstanceFields() { }
			public int GetInt32Value(string encodedMember, IJavaPeerable self) => JavaVM.Field(self, encodedMember) is int r ? r : 0;
			public JniObjectReference GetObjectValue(string encodedMember, IJavaPeerable self) => new JniObjectReference(JavaVM.Field(self, encodedMember) is IntPtr r ? r : IntPtr.Zero);
			public void SetValue(string encodedMember, IJavaPeerable self, int value) => JavaVM.SetField(self, encodedMember, value);
			public void SetValue(string encodedMember, IJavaPeerable self, JniObjectReference value) => JavaVM.SetField(self, encodedMember, value.Handle);
		}

		public sealed class JniStaticFields
		{
			readonly JniPeerMembers m;
			internal JniStaticFields(JniPeerMembers members) { m = members; }
			public JniObjectReference GetObjectValue(string encodedMember) => new JniObjectReference(JavaVM.StaticField(m.JniPeerTypeName, encodedMember));
		}
	}

	public static class EventHelper
	{
		public static void AddEventHandler<TInterface, TImplementor>(ref WeakReference implementor, Func<TImplementor> creator, Action<TInterface> setListener, Action<TImplementor> add)
			where TImplementor : Java.Lang.Object, TInterface
		{
			TImplementor impl = implementor?.Target as TImplementor;
			if (impl == null)
			{
				impl = creator();
				implementor = new WeakReference(impl, true);
				setListener(impl);
			}
			add(impl);
		}

		public static void RemoveEventHandler<TInterface, TImplementor>(ref WeakReference implementor, Func<TImplementor, bool> empty, Action<TInterface> unsetListener, Action<TImplementor> remove)
			where TImplementor : Java.Lang.Object, TInterface
		{
			TImplementor impl = implementor?.Target as TImplementor;
			if (impl == null)
				return;
			remove(impl);
			if (empty(impl))
			{
				unsetListener(impl);
				implementor = null;
				impl.Dispose();
			}
		}
	}

	// The Java side of one object: its class, its fields and its managed peer.
	internal sealed class JavaObject
	{
		public string Class;
		public WeakReference<object> Peer;
		public bool MadeByManaged;
		public object Value;
		public readonly Dictionary<string, object> Fields = new Dictionary<string, object>();
	}

	internal unsafe delegate object JavaMethod(JavaObject self, JniArgumentValue* args);

	// The handle table, and the Java classes that have a stand-in (by JNI name, then method name).
	internal static unsafe class JavaVM
	{
		static readonly object sync = new object();
		static readonly Dictionary<IntPtr, JavaObject> objects = new Dictionary<IntPtr, JavaObject>();
		static readonly Dictionary<string, IntPtr> classObjects = new Dictionary<string, IntPtr>();
		static readonly Dictionary<string, IntPtr> staticFields = new Dictionary<string, IntPtr>();
		static readonly Dictionary<string, Dictionary<string, JavaMethod>> classes = new Dictionary<string, Dictionary<string, JavaMethod>>();
		static readonly Dictionary<string, Type> managedTypes = new Dictionary<string, Type>();
		static long last = 0x1000;
		static int sinceSweep;

		static JavaVM() => Android.Hardware.Glasses.Define();

		public static IntPtr HandleOf(JavaObject o)
		{
			lock (sync)
				return objects.FirstOrDefault(p => p.Value == o).Key;
		}

		// Calls a Java method on an object that managed code implements: the interface method that [Register]s that name.
		public static void CallJava(object target, string name, params object[] args)
		{
			object peer = target is IntPtr h ? PeerOf(h) : target;
			var m = peer?.GetType().GetInterfaces().SelectMany(i => i.GetMethods())
				.FirstOrDefault(x => x.GetCustomAttribute<RegisterAttribute>()?.Name == name && x.GetParameters().Length == args.Length);
			if (m == null)
				return;
			var ps = m.GetParameters();
			m.Invoke(peer, args.Select((a, i) => a is IntPtr p && ps[i].ParameterType != typeof(IntPtr) ? GetObject(p, ps[i].ParameterType) : a).ToArray());
		}

		public static IntPtr Add(JavaObject o)
		{
			lock (sync)
			{
				if (++sinceSweep > 4096)
				{
					sinceSweep = 0;
					foreach (var dead in objects.Where(p => p.Value.MadeByManaged && !p.Value.Peer.TryGetTarget(out _)).Select(p => p.Key).ToList())
						objects.Remove(dead);
				}
				IntPtr h = new IntPtr(last += 8);
				objects[h] = o;
				return h;
			}
		}

		public static IntPtr New(string cls, object value = null) => Add(new JavaObject { Class = cls, Value = value });

		public static IntPtr Adopt(object peer) => Add(new JavaObject { Class = JNIEnv.GetJniName(peer.GetType()), Peer = new WeakReference<object>(peer), MadeByManaged = true });

		public static JavaObject Get(IntPtr h)
		{
			lock (sync)
				return h != IntPtr.Zero && objects.TryGetValue(h, out var o) ? o : null;
		}

		public static void SetPeer(IntPtr h, object peer)
		{
			var o = Get(h);
			if (o != null)
				o.Peer = new WeakReference<object>(peer);
		}

		public static void Release(IntPtr h, object peer)
		{
			lock (sync)
			{
				if (h == IntPtr.Zero || !objects.TryGetValue(h, out var o))
					return;
				if (o.MadeByManaged)
					objects.Remove(h);
				else
					o.Peer = null;
			}
		}

		public static object PeerOf(IntPtr h)
		{
			var o = Get(h);
			return o?.Peer != null && o.Peer.TryGetTarget(out var p) ? p : o?.Value;
		}

		public static IntPtr ClassOf(string name)
		{
			lock (sync)
			{
				if (!classObjects.TryGetValue(name, out var h))
					classObjects[name] = h = New("java/lang/Class", name);
				return h;
			}
		}

		public static void Define(string cls, string method, JavaMethod body)
		{
			lock (sync)
			{
				if (!classes.TryGetValue(cls, out var methods))
					classes[cls] = methods = new Dictionary<string, JavaMethod>(StringComparer.OrdinalIgnoreCase);
				methods[method] = body;
			}
		}

		public static object Invoke(string cls, string encodedMember, IntPtr self, JniArgumentValue* args)
		{
			string name = encodedMember.Substring(0, Math.Max(0, encodedMember.IndexOf('.', 1)));
			JavaMethod body = null;
			lock (sync)
			{
				var o = Get(self);
				foreach (var c in new[] { cls, o?.Class })
					if (body == null && c != null && classes.TryGetValue(c, out var methods))
						methods.TryGetValue(name, out body);
			}
			return body?.Invoke(Get(self), args);
		}

		public static IntPtr StaticField(string cls, string encodedMember)
		{
			string key = cls + "." + encodedMember;
			lock (sync)
			{
				if (!staticFields.TryGetValue(key, out var h))
					staticFields[key] = h = New(encodedMember.Substring(encodedMember.IndexOf('.') + 2).TrimEnd(';'), encodedMember.Substring(0, encodedMember.IndexOf('.')));
				return h;
			}
		}

		public static object Field(IJavaPeerable self, string encodedMember)
		{
			var o = Get(self.PeerReference.Handle);
			lock (sync)
				return o != null && o.Fields.TryGetValue(encodedMember, out var v) ? v : null;
		}

		public static void SetField(IJavaPeerable self, string encodedMember, object value)
		{
			var o = Get(self.PeerReference.Handle);
			lock (sync)
				if (o != null)
					o.Fields[encodedMember] = value;
		}

		public static T GetObject<T>(IntPtr handle) where T : class => (T)GetObject(handle, typeof(T));

		public static object GetObject(IntPtr handle, Type wanted)
		{
			var o = Get(handle);
			if (o == null)
				return null;
			var peer = PeerOf(handle);
			if (peer != null && wanted.IsInstanceOfType(peer))
				return peer;
			Type type = ManagedType(o.Class, wanted);
			if (type == null)
				return null;
			return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { handle, JniHandleOwnership.DoNotTransfer }, null);
		}

		// The managed class bound to a Java class: the one whose [Register] names it, else the wanted type itself.
		static Type ManagedType(string cls, Type wanted)
		{
			lock (sync)
			{
				if (managedTypes.Count == 0)
					foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && (a == typeof(JavaVM).Assembly || a.GetReferencedAssemblies().Any(n => n.Name == typeof(JavaVM).Assembly.GetName().Name))))
					{
						Type[] types;
						try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
						foreach (var t in types.Where(t => t.IsClass && !t.IsAbstract))
							if (t.GetCustomAttribute<RegisterAttribute>(false) is RegisterAttribute r && !managedTypes.ContainsKey(r.Name))
								managedTypes[r.Name] = t;
					}
				if (cls != null && managedTypes.TryGetValue(cls, out var t2) && wanted.IsAssignableFrom(t2))
					return t2;
			}
			return wanted.IsClass && !wanted.IsAbstract ? wanted : null;
		}
	}
}

namespace Java.Lang
{
	[Register("java/lang/Object", DoNotGenerateAcw = true)]
	public class Object : IJavaObject, Java.Interop.IJavaPeerable, IDisposable
	{
		static readonly Java.Interop.JniPeerMembers members = new XAPeerMembers("java/lang/Object", typeof(Object));
		IntPtr handle;
		bool disposed;

		public Object() { }
		public Object(IntPtr handle, JniHandleOwnership transfer) { if (handle != IntPtr.Zero) SetHandle(handle, transfer); }

		public IntPtr Handle
		{
			get
			{
				if (handle == IntPtr.Zero && !disposed)
					handle = Java.Interop.JavaVM.Adopt(this);
				return handle;
			}
		}

		public Java.Interop.JniObjectReference PeerReference => new Java.Interop.JniObjectReference(Handle);
		public virtual Java.Interop.JniPeerMembers JniPeerMembers => members;
		protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;
		protected virtual System.Type ThresholdType => GetType();

		protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
		{
			handle = value;
			Java.Interop.JavaVM.SetPeer(value, this);
		}

		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			Dispose(true);
			Java.Interop.JavaVM.Release(handle, this);
			handle = IntPtr.Zero;
		}

		protected virtual void Dispose(bool disposing) { }
		public void UnregisterFromRuntime() => Java.Interop.JavaVM.Release(handle, this);
		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => Java.Interop.JavaVM.GetObject<T>(handle);
		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => Java.Interop.JavaVM.GetObject<T>(handle);

		public static implicit operator Object(sbyte value) => new Byte(value);
		public static implicit operator Object(int value) => new Integer(value);
		public static explicit operator int(Object value) => Convert.ToInt32(Unbox(value));
		public static explicit operator int[](Object value) => (int[])Unbox(value);

		internal static object Unbox(Object value) => value switch { Number n => n.Value, String t => t.Value, ArrayBox a => a.Value, null => throw new NullReferenceException(), _ => value };
	}

	public abstract class Number : Object
	{
		internal readonly object Value;
		internal Number(object value) { Value = value; }
		public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
		public override bool Equals(object obj) => obj is Number n && Equals(Value, n.Value);
		public override int GetHashCode() => Value.GetHashCode();
	}

	public sealed class Integer : Number { public Integer(int value) : base(value) { } }
	public sealed class Float : Number { public Float(float value) : base(value) { } }
	public sealed class Byte : Number { public Byte(sbyte value) : base(value) { } }

	public sealed class String : Object
	{
		internal readonly string Value;
		public String(string value) { Value = value; }
		public override string ToString() => Value;
	}

	// A Java array handed around as an object.
	internal sealed class ArrayBox : Object
	{
		internal readonly Array Value;
		public ArrayBox(Array value) { Value = value; }
	}
}

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable, Java.Interop.IJavaPeerable
	{
		IntPtr Handle { get; }
	}

	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Constructor, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		public RegisterAttribute(string name, string signature, string connector) : this(name) { }
		public string Name { get; }
		public bool DoNotGenerateAcw { get; set; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	public struct JValue
	{
		public JValue(IJavaObject value) { }
	}

	public class XAPeerMembers : Java.Interop.JniPeerMembers
	{
		public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
	}

	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
			=> instance as TResult ?? (instance == null ? null : Java.Lang.Object.GetObject<TResult>(instance.Handle, JniHandleOwnership.DoNotTransfer));

		public static T[] ToArray<T>(this Java.Lang.Object value)
			=> value == null ? null : ((IEnumerable)Java.Lang.Object.Unbox(value)).Cast<T>().ToArray();
	}

	public static class JNINativeWrapper
	{
		public static Delegate CreateDelegate(Delegate dlg) => dlg;
	}

	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}

	public static class XmlReaderPullParser
	{
		public static IntPtr ToLocalJniHandle(System.Xml.XmlReader value) => value == null ? IntPtr.Zero : Java.Interop.JavaVM.New("org/xmlpull/v1/XmlPullParser", value);
	}

	public class JavaList<T> : Java.Lang.Object, IList<T>
	{
		readonly List<T> items = new List<T>();
		public JavaList() { }
		public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => Java.Interop.JavaVM.PeerOf(handle) as IList<T> ?? (handle == IntPtr.Zero ? null : new JavaList<T>());
		public T this[int index] { get => items[index]; set => items[index] = value; }
		public int Count => items.Count;
		public bool IsReadOnly => false;
		public void Add(T item) => items.Add(item);
		public void Clear() => items.Clear();
		public bool Contains(T item) => items.Contains(item);
		public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
		public int IndexOf(T item) => items.IndexOf(item);
		public void Insert(int index, T item) => items.Insert(index, item);
		public bool Remove(T item) => items.Remove(item);
		public void RemoveAt(int index) => items.RemoveAt(index);
		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
	}

	public static class JavaArray<T>
	{
		public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => Java.Interop.JavaVM.PeerOf(handle) as T[];
	}

	// The JNI environment. Off-device the native library reaches a bitmap through the bitmap's own Handle, so there is no table behind this one.
	public static unsafe class JNIEnv
	{
		public static IntPtr Handle => IntPtr.Zero;

		public static string GetJniName(Type type)
		{
			for (var t = type; t != null; t = t.BaseType)
				if (t.GetCustomAttribute<RegisterAttribute>(false) is RegisterAttribute r && (t == type || r.DoNotGenerateAcw))
					return t == type ? r.Name : "mono/" + type.FullName.Replace('.', '/').Replace('+', '_');
			return "mono/" + type.FullName.Replace('.', '/').Replace('+', '_');
		}

		public static IntPtr NewString(string value) => value == null ? IntPtr.Zero : Java.Interop.JavaVM.New("java/lang/String", value);
		public static string GetString(IntPtr value, JniHandleOwnership transfer) => Java.Interop.JavaVM.PeerOf(value) as string;
		public static IntPtr NewArray<T>(T[] array) => array == null ? IntPtr.Zero : Java.Interop.JavaVM.New("[" + typeof(T).Name, array.Clone());
		public static Array GetArray(IntPtr value, JniHandleOwnership transfer, Type elementType) => Java.Interop.JavaVM.PeerOf(value) as Array;
		public static void CopyArray<T>(T[] src, IntPtr dest) { if (Java.Interop.JavaVM.PeerOf(dest) is T[] d && src != null) Array.Copy(src, d, Math.Min(src.Length, d.Length)); }
		public static void CopyArray<T>(IntPtr src, T[] dest) { if (Java.Interop.JavaVM.PeerOf(src) is T[] s && dest != null) Array.Copy(s, dest, Math.Min(s.Length, dest.Length)); }
		public static void DeleteLocalRef(IntPtr handle) { }
		public static void DeleteGlobalRef(IntPtr handle) { }
		public static IntPtr NewGlobalRef(IntPtr handle) => handle;
		public static IntPtr GetObjectClass(IntPtr handle) => Java.Interop.JavaVM.ClassOf(Java.Interop.JavaVM.Get(handle)?.Class ?? "java/lang/Object");
		public static string GetClassNameFromInstance(IntPtr handle) => Java.Interop.JavaVM.Get(handle)?.Class?.Replace('/', '.');
		public static bool IsInstanceOf(IntPtr handle, IntPtr klass) => handle != IntPtr.Zero;
		public static IntPtr GetMethodID(IntPtr klass, string name, string signature) => Java.Interop.JavaVM.New("java/lang/reflect/Method", name + "." + signature);
		public static IntPtr StartCreateInstance(string jniClassName, string signature, params JValue[] args) => Java.Interop.JavaVM.New(jniClassName);
		public static void FinishCreateInstance(IntPtr instance, string signature, params JValue[] args) { }
		public static void CallVoidMethod(IntPtr instance, IntPtr method, params JValue[] args) { }
		public static void CallVoidMethod(IntPtr instance, IntPtr method, JValue* args) { }
		public static IntPtr ToLocalJniHandle(IJavaObject value) => value == null ? IntPtr.Zero : value.Handle;
	}
}
