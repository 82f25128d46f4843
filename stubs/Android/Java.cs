// Stand-in for the Android host: the Java class library (java.lang, java.io, java.net, java.nio, java.util) as Mono.Android binds it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Java.Lang
{
	[Register("java/lang/Throwable", DoNotGenerateAcw = true)]
	public class Throwable : System.Exception, IJavaObject
	{
		static readonly Java.Interop.JniPeerMembers members = new XAPeerMembers("java/lang/Throwable", typeof(Throwable));
		IntPtr handle;
		public Throwable(string message) : base(message) { }
		public Throwable(IntPtr javaReference, JniHandleOwnership transfer) { handle = javaReference; }
		public IntPtr Handle => handle != IntPtr.Zero ? handle : (handle = Java.Interop.JavaVM.Adopt(this));
		public Java.Interop.JniObjectReference PeerReference => new Java.Interop.JniObjectReference(Handle);
		public virtual Java.Interop.JniPeerMembers JniPeerMembers => members;
		protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;
		protected virtual System.Type ThresholdType => GetType();
		protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { handle = value; Java.Interop.JavaVM.SetPeer(value, this); }
		public void Dispose() => Java.Interop.JavaVM.Release(handle, this);
	}

	[Register("java/lang/RuntimeException", DoNotGenerateAcw = true)]
	public class RuntimeException : Throwable
	{
		public RuntimeException(string message) : base(message) { }
		protected RuntimeException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class IllegalStateException : RuntimeException { public IllegalStateException(string message) : base(message) { } }
	public class UnsatisfiedLinkError : Throwable { public UnsatisfiedLinkError(string message) : base(message) { } }
	public class NoSuchFieldException : Throwable { public NoSuchFieldException(string message) : base(message) { } }

	[Register("java/lang/Enum", DoNotGenerateAcw = true)]
	public abstract class Enum : Object
	{
		static readonly Java.Interop.JniPeerMembers members = new XAPeerMembers("java/lang/Enum", typeof(Enum));
		protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public override Java.Interop.JniPeerMembers JniPeerMembers => members;
		protected override IntPtr ThresholdClass => members.JniPeerType.PeerReference.Handle;
		protected override System.Type ThresholdType => typeof(Enum);
		public override string ToString() => Java.Interop.JavaVM.Get(Handle)?.Value as string ?? base.ToString();
	}

	public sealed class Class : Object
	{
		readonly System.Type type;
		Class(System.Type type) { this.type = type; }
		public static Class FromType(System.Type type) => new Class(type);

		public Java.Lang.Reflect.Field GetDeclaredField(string name)
		{
			foreach (var m in type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
				if (m.Name == name || m.GetCustomAttribute<RegisterAttribute>()?.Name == name)
					return new Java.Lang.Reflect.Field(m);
			throw new NoSuchFieldException(name);
		}
	}

	public sealed class Runtime : Object
	{
		static readonly Runtime runtime = new Runtime();
		public static Runtime GetRuntime() => runtime;

		// Loads lib<name>.so from the program's folder or the library path, as System.loadLibrary does.
		public void LoadLibrary(string libname)
		{
			string file = "lib" + libname + ".so";
			if (!NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, file), out _) && !NativeLibrary.TryLoad(file, out _))
				throw new UnsatisfiedLinkError("dlopen failed: library \"" + file + "\" not found");
		}
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Field : Java.Lang.Object
	{
		readonly MemberInfo member;
		internal Field(MemberInfo member) { this.member = member; }

		public Java.Lang.Object Get(Java.Lang.Object obj)
		{
			object v = member is FieldInfo f ? f.GetValue(null) : (member as PropertyInfo)?.GetValue(null);
			return v as Java.Lang.Object ?? (v == null ? null : new Java.Lang.String(Convert.ToString(v)));
		}
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
		public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }
		public string AbsolutePath { get; }
		public bool Mkdirs() { Directory.CreateDirectory(AbsolutePath); return true; }
		public override string ToString() => AbsolutePath;
	}

	public class FileOutputStream : Java.Lang.Object
	{
		readonly FileStream stream;
		public FileOutputStream(string name) { stream = new FileStream(name, FileMode.Create, FileAccess.Write); }
		public FileOutputStream(File file) : this(file.AbsolutePath) { }
		public void Write(byte[] buffer) => stream.Write(buffer, 0, buffer.Length);
		public void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);
		protected override void Dispose(bool disposing) => stream.Dispose();
	}
}

namespace Java.Net
{
	public class URL : Java.Lang.Object
	{
		readonly Uri uri;
		public URL(string spec) { uri = new Uri(spec); }
		public URLConnection OpenConnection() => new URLConnection(uri);
	}

	public class URLConnection : Java.Lang.Object
	{
		static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
		readonly Uri uri;
		System.Net.Http.HttpResponseMessage response;
		internal URLConnection(Uri uri) { this.uri = uri; }

		System.Net.Http.HttpResponseMessage Response
		{
			get
			{
				if (response == null)
					response = client.Send(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, uri), System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
				return response;
			}
		}

		public int ContentLength => (int)(Response.Content.Headers.ContentLength ?? -1);
		public Stream InputStream => Response.EnsureSuccessStatusCode().Content.ReadAsStream();
	}
}

namespace Java.Nio
{
	// A byte buffer over memory: native memory for a direct buffer (its address goes to native code), an array for a wrapped one.
	public unsafe class ByteBuffer : Java.Lang.Object
	{
		readonly byte[] array;
		readonly IntPtr address;
		readonly int capacity;
		int position, limit;

		ByteBuffer(byte[] array, IntPtr address, int capacity) { this.array = array; this.address = address; this.capacity = capacity; limit = capacity; }
		~ByteBuffer() { if (address != IntPtr.Zero) NativeMemory.Free((void*)address); }

		public static ByteBuffer AllocateDirect(int capacity) => new ByteBuffer(null, (IntPtr)NativeMemory.AllocZeroed((nuint)Math.Max(capacity, 1)), capacity);
		public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array, IntPtr.Zero, array.Length);

		Span<byte> Memory => array != null ? array.AsSpan(0, capacity) : new Span<byte>((void*)address, capacity);

		public bool IsDirect => address != IntPtr.Zero;
		public IntPtr GetDirectBufferAddress() => address;
		public int Capacity() => capacity;
		public int Position() => position;
		public int Remaining() => limit - position;

		public ByteBuffer Position(int newPosition)
		{
			if (newPosition < 0 || newPosition > limit)
				throw new Java.Lang.IllegalStateException("position " + newPosition + " outside 0.." + limit);
			position = newPosition;
			return this;
		}

		public ByteBuffer Limit(int newLimit)
		{
			if (newLimit < 0 || newLimit > capacity)
				throw new Java.Lang.IllegalStateException("limit " + newLimit + " outside 0.." + capacity);
			limit = newLimit;
			position = Math.Min(position, limit);
			return this;
		}

		public ByteBuffer Clear() { position = 0; limit = capacity; return this; }
		public ByteBuffer Rewind() { position = 0; return this; }

		public ByteBuffer Get(byte[] dst) => Get(dst, 0, dst.Length);
		public ByteBuffer Get(byte[] dst, int offset, int length)
		{
			if (length > Remaining())
				throw new Java.Lang.RuntimeException("java.nio.BufferUnderflowException");
			Memory.Slice(position, length).CopyTo(dst.AsSpan(offset, length));
			position += length;
			return this;
		}

		public ByteBuffer Put(byte[] src, int offset, int length)
		{
			if (length > Remaining())
				throw new Java.Lang.RuntimeException("java.nio.BufferOverflowException");
			src.AsSpan(offset, length).CopyTo(Memory.Slice(position, length));
			position += length;
			return this;
		}

		public ByteBuffer Put(ByteBuffer src)
		{
			int n = src.Remaining();
			if (n > Remaining())
				throw new Java.Lang.RuntimeException("java.nio.BufferOverflowException");
			src.Memory.Slice(src.position, n).CopyTo(Memory.Slice(position, n));
			src.position += n;
			position += n;
			return this;
		}
	}
}

namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
		readonly System.Globalization.CultureInfo culture;
		Locale(System.Globalization.CultureInfo culture) { this.culture = culture; }
		public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);
		public override string ToString() => culture.Name.Replace('-', '_');
	}
}

namespace Java.Util.Concurrent
{
	public interface IExecutor : IJavaObject { }
}

namespace Java.Util.Concurrent.Locks
{
	public interface ILock : IJavaObject { }
}

namespace Java.Util.Regex
{
	public sealed class Pattern : Java.Lang.Object { }
}
