// Stand-in for the Android host: Android.Views and Android.Widget (the view tree with measure, layout and draw, surfaces, the window, toasts).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using SkiaSharp;
using Xamarin.Forms.Platform.Android;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Gone = 8 }
	public enum MeasureSpecMode { Unspecified = 0, AtMost = int.MinValue, Exactly = 0x40000000 }
	public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }
	public enum SurfaceType { PushBuffers = 3 }
	[Flags]
	public enum DisplayFlags { }
	[Flags]
	public enum WindowManagerFlags { KeepScreenOn = 128 }
	public enum Keycode { Back = 4, Enter = 66, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23, Tab = 61, ShiftLeft = 59 }

	public class KeyEvent : Java.Lang.Object
	{
		public int RepeatCount { get; set; }
		public bool IsShiftPressed { get; set; }
	}

	// The one display of the stand-in device: a phone screen held upright.
	public class Display : Java.Lang.Object
	{
		public static int WidthPixels = 1080, HeightPixels = 1920, DensityDpi = 480;
		public SurfaceOrientation Rotation { get; set; } = SurfaceOrientation.Rotation0;

		public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
		{
			outMetrics.WidthPixels = WidthPixels;
			outMetrics.HeightPixels = HeightPixels;
			outMetrics.DensityDpi = DensityDpi;
			outMetrics.Density = DensityDpi / 160f;
		}
	}

	public interface IWindowManager : IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	public class Window : Java.Lang.Object
	{
		public WindowManagerFlags Flags { get; private set; }
		public View DecorView { get; } = new DecorView();
		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
	}

	// The window's root, the size of the display; it is attached, so views added under it are attached too.
	internal sealed class DecorView : ViewGroup
	{
		public DecorView() : base(Android.App.Application.Context)
		{
			attached = true;
			Layout(0, 0, Display.WidthPixels, Display.HeightPixels);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b) { }
	}

	public class View : Java.Lang.Object
	{
		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
			public static int GetSize(int measureSpec) => measureSpec & 0x3FFFFFFF;
			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
		}

		internal bool attached;
		bool willNotDraw = true, drawPosted;
		int measuredWidth, measuredHeight;
		Bitmap surface;

		public View(Context context) { Context = context; }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Context = Android.App.Application.Context; }

		public Context Context { get; }
		public string ContentDescription { get; set; }
		public ViewStates Visibility { get; set; }
		public Color DrawingCacheBackgroundColor { get; set; }
		public ViewGroup Parent { get; internal set; }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;
		public int MeasuredWidth => measuredWidth;
		public int MeasuredHeight => measuredHeight;
		public int SuggestedMinimumWidth => 0;
		public int SuggestedMinimumHeight => 0;
		public View RootView { get { View v = this; while (v.Parent != null) v = v.Parent; return v; } }
		// the frames (images) this view has drawn, and the size of the last
		public int FramesDrawn { get; private set; }
		public string FrameSize { get; private set; }
		public ViewStates WindowVisibility => attached ? ViewStates.Visible : ViewStates.Gone;

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
			=> SetMeasuredDimension(DefaultSize(SuggestedMinimumWidth, widthMeasureSpec), DefaultSize(SuggestedMinimumHeight, heightMeasureSpec));

		static int DefaultSize(int size, int spec) => MeasureSpec.GetMode(spec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(spec);

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			this.measuredWidth = measuredWidth;
			this.measuredHeight = measuredHeight;
		}

		public static int ResolveSize(int size, int measureSpec)
		{
			int specSize = MeasureSpec.GetSize(measureSpec);
			return MeasureSpec.GetMode(measureSpec) switch { MeasureSpecMode.AtMost => Math.Min(size, specSize), MeasureSpecMode.Exactly => specSize, _ => size };
		}

		public void Layout(int l, int t, int r, int b)
		{
			bool changed = SetFrame(l, t, r, b);
			OnLayout(changed, l, t, r, b);
			if (changed)
				OnSizeChangedInternal();
		}

		public void SetLeftTopRightBottom(int left, int top, int right, int bottom)
		{
			if (SetFrame(left, top, right, bottom))
				OnSizeChangedInternal();
		}

		bool SetFrame(int l, int t, int r, int b)
		{
			bool changed = l != Left || t != Top || r != Right || b != Bottom;
			Left = l; Top = t; Right = r; Bottom = b;
			return changed;
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		internal virtual void OnSizeChangedInternal() => Invalidate();
		public void RequestLayout() { }
		public void SetWillNotDraw(bool willNotDraw) => this.willNotDraw = willNotDraw;

		// Drawing happens on the main thread into the view's own bitmap, as a window would draw it.
		public void Invalidate()
		{
			if (willNotDraw || !attached || Width <= 0 || Height <= 0 || drawPosted)
				return;
			drawPosted = true;
			new Handler(Looper.MainLooper).Post(() =>
			{
				drawPosted = false;
				if (!attached || Width <= 0 || Height <= 0)
					return;
				if (surface == null || surface.Width != Width || surface.Height != Height)
					surface = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
				using (var c = new Canvas(surface))
					Draw(c);
			});
		}

		public virtual void Draw(Canvas canvas)
		{
			int drawn = canvas.BitmapsDrawn;
			if (!willNotDraw)
				OnDraw(canvas);
			if (canvas.BitmapsDrawn > drawn)
			{
				FramesDrawn++;
				FrameSize = canvas.LastBitmap.Width + "x" + canvas.LastBitmap.Height;
			}
			DispatchDraw(canvas);
		}

		protected virtual void OnDraw(Canvas canvas) { }
		internal virtual void DispatchDraw(Canvas canvas) { }

		internal virtual void DispatchAttached(bool value)
		{
			attached = value;
			if (value)
				Invalidate();
		}
	}

	public abstract class ViewGroup : View
	{
		readonly List<View> children = new List<View>();
		protected ViewGroup(Context context) : base(context) { }
		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		public void AddView(View child)
		{
			child.Parent?.RemoveView(child);
			children.Add(child);
			child.Parent = this;
			if (attached)
				child.DispatchAttached(true);
		}

		public void RemoveView(View view)
		{
			if (!children.Remove(view))
				return;
			view.Parent = null;
			if (view.attached)
				view.DispatchAttached(false);
		}

		protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);

		internal override void DispatchAttached(bool value)
		{
			base.DispatchAttached(value);
			foreach (var c in children.ToList())
				c.DispatchAttached(value);
		}

		internal override void DispatchDraw(Canvas canvas)
		{
			foreach (var c in children.ToList())
				if (c.Visibility == ViewStates.Visible && c.Width > 0 && c.Height > 0)
				{
					canvas.Save();
					canvas.Translate(c.Left, c.Top);
					c.Draw(canvas);
					canvas.Restore();
				}
		}
	}

	public interface ISurfaceHolderCallback : IJavaObject
	{
		void SurfaceCreated(ISurfaceHolder holder);
		void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
		void SurfaceDestroyed(ISurfaceHolder holder);
	}

	public interface ISurfaceHolder : IJavaObject
	{
		void AddCallback(ISurfaceHolderCallback callback);
		void SetFormat(Format format);
		void SetType(SurfaceType type);
		Canvas LockCanvas();
		void UnlockCanvasAndPost(Canvas canvas);
	}

	// A surface: what a camera, a decoder or a virtual display writes frames into. Its consumer, if any, takes them.
	public class Surface : Java.Lang.Object
	{
		internal Action<int> Consumer;
		internal Surface() { }
		public Surface(SurfaceTexture surfaceTexture) { }
		public void Release() => Consumer = null;
	}

	// A view that owns a surface: its callbacks run on the main thread when it is attached, sized and detached.
	public class SurfaceView : View
	{
		readonly SurfaceHolder holder;
		public SurfaceView(Context context) : base(context) { holder = new SurfaceHolder(this); }

		public ISurfaceHolder Holder => holder;
		public void SetZOrderMediaOverlay(bool isMediaOverlay) { }
		public void SetZOrderOnTop(bool onTop) { }

		internal override void DispatchAttached(bool value)
		{
			base.DispatchAttached(value);
			new Handler(Looper.MainLooper).Post(value ? (Action)holder.Create : holder.Destroy);
		}

		internal override void OnSizeChangedInternal()
		{
			base.OnSizeChangedInternal();
			if (attached)
				new Handler(Looper.MainLooper).Post(holder.Change);
		}

		sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
		{
			readonly SurfaceView view;
			readonly List<ISurfaceHolderCallback> callbacks = new List<ISurfaceHolderCallback>();
			Format format = Format.Opaque;
			Bitmap pixels;
			bool created;

			public SurfaceHolder(SurfaceView view) { this.view = view; }
			public void AddCallback(ISurfaceHolderCallback callback) { lock (callbacks) callbacks.Add(callback); }
			public void SetFormat(Format format) => this.format = format;
			public void SetType(SurfaceType type) { }

			ISurfaceHolderCallback[] Callbacks { get { lock (callbacks) return callbacks.ToArray(); } }

			public void Create()
			{
				if (created || !view.attached)
					return;
				created = true;
				foreach (var c in Callbacks)
					c.SurfaceCreated(this);
				Change();
			}

			public void Change()
			{
				if (created && view.Width > 0 && view.Height > 0)
					foreach (var c in Callbacks)
						c.SurfaceChanged(this, format, view.Width, view.Height);
			}

			public void Destroy()
			{
				if (!created)
					return;
				created = false;
				foreach (var c in Callbacks)
					c.SurfaceDestroyed(this);
			}

			public Canvas LockCanvas()
			{
				if (!created || view.Width <= 0 || view.Height <= 0)
					return null;
				if (pixels == null || pixels.Width != view.Width || pixels.Height != view.Height)
					pixels = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
				return new Canvas(pixels);
			}

			public void UnlockCanvasAndPost(Canvas canvas) => canvas?.Dispose();
		}
	}

	public class TextureView : View
	{
		public interface ISurfaceTextureListener : IJavaObject
		{
			void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
			bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
			void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
			void OnSurfaceTextureUpdated(SurfaceTexture surface);
		}

		public TextureView(Context context) : base(context) { }

		public ISurfaceTextureListener SurfaceTextureListener { get; set; }
		public SurfaceTexture SurfaceTexture { get; private set; }
		public void SetTransform(Matrix m) { }
		public Bitmap GetBitmap(int width, int height) => Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
		public Bitmap GetBitmap(Bitmap bitmap) => bitmap;

		internal override void DispatchAttached(bool value)
		{
			base.DispatchAttached(value);
			if (!value && SurfaceTexture != null)
			{
				var t = SurfaceTexture;
				SurfaceTexture = null;
				SurfaceTextureListener?.OnSurfaceTextureDestroyed(t);
			}
		}

		internal override void OnSizeChangedInternal()
		{
			base.OnSizeChangedInternal();
			if (!attached || Width <= 0 || Height <= 0)
				return;
			new Handler(Looper.MainLooper).Post(() =>
			{
				if (SurfaceTexture == null)
				{
					SurfaceTexture = new SurfaceTexture(0);
					SurfaceTextureListener?.OnSurfaceTextureAvailable(SurfaceTexture, Width, Height);
				}
				else
					SurfaceTextureListener?.OnSurfaceTextureSizeChanged(SurfaceTexture, Width, Height);
			});
		}
	}

	public abstract class OrientationEventListener : Java.Lang.Object
	{
		protected OrientationEventListener(Context context) { }
		public abstract void OnOrientationChanged(int orientation);
	}
}

namespace Android.Widget
{
	using Android.Views;

	public enum ToastLength { Long = 1 }

	// A toast shows on the Screen.
	public class Toast : Java.Lang.Object
	{
		readonly string text;
		Toast(string text) { this.text = text; }
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
		public void Show() => Screen.Toast(text);
	}

	public class MediaController : Java.Lang.Object { }

	// Text measured with the typeface and size it is given.
	public class TextView : View
	{
		public enum BufferType { Normal = 0 }

		string text = "";
		float textSize = 14;
		bool singleLine;

		public TextView(Context context) : base(context) { }
		public Typeface Typeface { get; set; } = Typeface.Default;
		public void SetText(string text, BufferType type) => this.text = text ?? "";
		public void SetSingleLine(bool singleLine) => this.singleLine = singleLine;

		public void SetTextSize(Android.Util.ComplexUnitType unit, float size)
			=> textSize = unit == Android.Util.ComplexUnitType.Px ? size : size * Display.DensityDpi / 160f;

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			using (var font = new SKFont(Typeface.Sk, textSize))
			{
				int maxWidth = MeasureSpec.GetMode(widthMeasureSpec) == MeasureSpecMode.Unspecified ? int.MaxValue : MeasureSpec.GetSize(widthMeasureSpec);
				float w = font.MeasureText(text);
				int lines = singleLine || w <= maxWidth ? 1 : (int)Math.Ceiling(w / Math.Max(1, maxWidth));
				int width = (int)Math.Ceiling(Math.Min(w, maxWidth));
				int height = (int)Math.Ceiling(font.Spacing * lines);
				SetMeasuredDimension(ResolveSize(width, widthMeasureSpec), ResolveSize(height, heightMeasureSpec));
			}
		}
	}
}
