// Stand-in for the Android host: Android.Graphics, Android.Text and Android.Renderscripts, drawn with Skia as Android's own canvas is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Android.Graphics
{
	public enum Format { Transparent = -2, Opaque = -1, Rgba8888 = 1 }
	public enum ImageFormatType { Rgb565 = 4, Nv21 = 17, Yuv420888 = 35, Jpeg = 256 }
	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }
	[Flags]
	public enum PaintFlags { AntiAlias = 1 }

	public static class ImageFormat
	{
		public static int GetBitsPerPixel(ImageFormatType format) => format switch { ImageFormatType.Nv21 => 12, ImageFormatType.Yuv420888 => 12, ImageFormatType.Rgb565 => 16, _ => -1 };
	}

	public struct Color
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255); }
		public int ToArgb() => argb;
		internal SKColor Sk => new SKColor((uint)argb);
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Transparent => new Color(0);
		public static Color CornflowerBlue => new Color(unchecked((int)0xFF6495ED));
		public static Color DeepSkyBlue => new Color(unchecked((int)0xFF00BFFF));
	}

	public class PointF : Java.Lang.Object
	{
		public PointF() { }
		public float X { get; set; }
		public float Y { get; set; }
	}

	public class Rect : Java.Lang.Object
	{
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
		public float ExactCenterX() => (Left + Right) * 0.5f;
		public float ExactCenterY() => (Top + Bottom) * 0.5f;
		internal SKRect Sk => new SKRect(Left, Top, Right, Bottom);
		public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
	}

	public class RectF : Java.Lang.Object
	{
		public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public RectF(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom) { }
		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }
		public float Width() => Right - Left;
		public float Height() => Bottom - Top;
		public float CenterX() => (Left + Right) * 0.5f;
		public float CenterY() => (Top + Bottom) * 0.5f;
		public void Offset(float dx, float dy) { Left += dx; Right += dx; Top += dy; Bottom += dy; }
		internal SKRect Sk => new SKRect(Left, Top, Right, Bottom);
	}

	public class Matrix : Java.Lang.Object
	{
		public enum ScaleToFit { Fill = 0 }
		internal SKMatrix M = SKMatrix.Identity;

		public void SetRotate(float degrees) => M = SKMatrix.CreateRotationDegrees(degrees);
		public void SetScale(float sx, float sy) => M = SKMatrix.CreateScale(sx, sy);
		public bool PostRotate(float degrees) { M = M.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
		public bool PostRotate(float degrees, float px, float py) { M = M.PostConcat(SKMatrix.CreateRotationDegrees(degrees, px, py)); return true; }
		public bool PostScale(float sx, float sy) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
		public bool PostScale(float sx, float sy, float px, float py) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy, px, py)); return true; }
		public bool PostTranslate(float dx, float dy) { M = M.PostConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }
		public bool PreScale(float sx, float sy) { M = M.PreConcat(SKMatrix.CreateScale(sx, sy)); return true; }

		public bool MapRect(RectF rect)
		{
			var r = M.MapRect(rect.Sk);
			rect.Left = r.Left; rect.Top = r.Top; rect.Right = r.Right; rect.Bottom = r.Bottom;
			return M.SkewX == 0 && M.SkewY == 0;
		}

		public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf)
		{
			if (src.Width() == 0 || src.Height() == 0)
			{
				M = SKMatrix.CreateScale(0, 0);
				return false;
			}
			float sx = dst.Width() / src.Width(), sy = dst.Height() / src.Height();
			M = SKMatrix.CreateTranslation(-src.Left, -src.Top).PostConcat(SKMatrix.CreateScale(sx, sy)).PostConcat(SKMatrix.CreateTranslation(dst.Left, dst.Top));
			return true;
		}
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode { Clear = 0, Src = 1 }
	}

	public class Typeface : Java.Lang.Object
	{
		internal readonly SKTypeface Sk;
		Typeface(SKTypeface sk) { Sk = sk; }
		public static Typeface Default { get; } = new Typeface(SKTypeface.Default);
		public static Typeface DefaultBold { get; } = new Typeface(SKTypeface.FromFamilyName(null, SKFontStyle.Bold) ?? SKTypeface.Default);
		public static Typeface Create(string familyName, TypefaceStyle style)
			=> new Typeface(SKTypeface.FromFamilyName(familyName, style == TypefaceStyle.Bold ? SKFontStyle.Bold : style == TypefaceStyle.Italic ? SKFontStyle.Italic : SKFontStyle.Normal) ?? SKTypeface.Default);
	}

	public class Paint : Java.Lang.Object
	{
		public enum Style { Fill = 0, Stroke = 1 }
		internal Style PaintStyle = Style.Fill;
		internal Typeface Face = Typeface.Default;
		public Paint() { }
		public Paint(PaintFlags flags) { AntiAlias = flags.HasFlag(PaintFlags.AntiAlias); }
		public Color Color { get; set; } = Color.Black;
		public float StrokeWidth { get; set; }
		public bool AntiAlias { get; set; }
		public float TextSize { get; set; } = 12;
		public void SetStyle(Style style) => PaintStyle = style;
		public Typeface SetTypeface(Typeface typeface) { Face = typeface ?? Typeface.Default; return Face; }

		internal SKPaint Sk => new SKPaint
		{
			Color = Color.Sk,
			IsAntialias = AntiAlias,
			StrokeWidth = StrokeWidth,
			Style = PaintStyle == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill,
		};

		internal SKFont Font => new SKFont(Face.Sk, TextSize);
	}

	public class SurfaceTexture : Java.Lang.Object
	{
		public SurfaceTexture(int texName) { }
		public void SetDefaultBufferSize(int width, int height) { }
	}

	// A bitmap over native pixel memory in Android's layouts: ARGB_8888 stored as R,G,B,A bytes, RGB_565 as 16-bit words.
	public sealed class Bitmap : Java.Lang.Object
	{
		public enum Config { Rgb565 = 3, Argb8888 = 5 }
		public enum CompressFormat { Jpeg = 0, Png = 1, Webp = 2 }

		internal SKBitmap Sk;
		readonly Config config;

		Bitmap(SKBitmap sk, Config config) { Sk = sk; this.config = config; }

		static SKImageInfo Info(int width, int height, Config config)
			=> new SKImageInfo(width, height, config == Config.Rgb565 ? SKColorType.Rgb565 : SKColorType.Rgba8888, config == Config.Rgb565 ? SKAlphaType.Opaque : SKAlphaType.Premul);

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0)
				throw new Java.Lang.RuntimeException("java.lang.IllegalArgumentException: width and height must be > 0");
			var sk = new SKBitmap(Info(width, height, config));
			sk.Erase(SKColors.Transparent);
			return new Bitmap(sk, config);
		}

		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) => CreateBitmap(source, x, y, width, height, null, false);

		// The source rectangle drawn through the matrix, into a bitmap that just holds the result (as Android does).
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			if (x < 0 || y < 0 || x + width > source.Width || y + height > source.Height)
				throw new Java.Lang.RuntimeException("java.lang.IllegalArgumentException: x + width must be <= bitmap.width()");
			var matrix = m?.M ?? SKMatrix.Identity;
			var bounds = matrix.MapRect(new SKRect(0, 0, width, height));
			var result = CreateBitmap(Math.Max(1, (int)Math.Round(bounds.Width)), Math.Max(1, (int)Math.Round(bounds.Height)), source.config);
			using (var c = new SKCanvas(result.Sk))
			using (var p = new SKPaint { FilterQuality = filter ? SKFilterQuality.Low : SKFilterQuality.None })
			{
				c.SetMatrix(SKMatrix.CreateTranslation(-bounds.Left, -bounds.Top).PreConcat(matrix));
				c.DrawBitmap(source.Sk, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), p);
			}
			return result;
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
			=> new Bitmap(src.Sk.Resize(Info(dstWidth, dstHeight, src.config), filter ? SKFilterQuality.Low : SKFilterQuality.None), src.config);

		// What the native library reads through Handle (native.h's MRBitmap): int32 width, height, stride, format (1 RGBA_8888, 4 RGB_565), then the pixels' address.
		readonly long[] native = GC.AllocateArray<long>(3, true);

		public new unsafe IntPtr Handle
		{
			get
			{
				int* p = (int*)Marshal.UnsafeAddrOfPinnedArrayElement(native, 0);
				p[0] = Width;
				p[1] = Height;
				p[2] = RowBytes;
				p[3] = config == Config.Rgb565 ? 4 : 1;
				*(IntPtr*)(p + 4) = Sk.GetPixels();
				return (IntPtr)p;
			}
		}

		public int Width => Sk.Width;
		public int Height => Sk.Height;
		public int RowBytes => Sk.RowBytes;
		public int ByteCount => Sk.ByteCount;
		public Config GetConfig() => config;
		public IntPtr LockPixels() => Sk.GetPixels();
		public void UnlockPixels() { Sk.NotifyPixelsChanged(); }
		public void Recycle() { }

		public Bitmap Copy(Config config, bool isMutable)
		{
			var copy = CreateBitmap(Width, Height, config);
			using (var c = new SKCanvas(copy.Sk))
				c.DrawBitmap(Sk, 0, 0);
			return copy;
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (var image = SKImage.FromBitmap(Sk))
			using (var data = image.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg, quality))
			{
				if (data == null)
					return false;
				data.SaveTo(stream);
				return true;
			}
		}

		public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
		{
			for (int j = 0; j < height; j++)
				for (int i = 0; i < width; i++)
					pixels[offset + j * stride + i] = (int)(uint)Sk.GetPixel(x + i, y + j);
		}

		public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
		{
			for (int j = 0; j < height; j++)
				for (int i = 0; i < width; i++)
					Sk.SetPixel(x + i, y + j, new SKColor((uint)pixels[offset + j * stride + i]));
		}

		internal static Bitmap From(SKBitmap decoded, Config config)
		{
			if (decoded == null)
				return null;
			var b = CreateBitmap(decoded.Width, decoded.Height, config);
			using (var c = new SKCanvas(b.Sk))
				c.DrawBitmap(decoded, 0, 0);
			decoded.Dispose();
			return b;
		}

		protected override void Dispose(bool disposing) => Sk?.Dispose();
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InMutable;
			public int InSampleSize;
			public bool InJustDecodeBounds;
			public int OutWidth, OutHeight;
			public Bitmap.Config InPreferredConfig = Bitmap.Config.Argb8888;
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			if (data == null || length <= 0)
				return null;
			if (opts != null && opts.InJustDecodeBounds)
			{
				var info = SKBitmap.DecodeBounds(new ReadOnlySpan<byte>(data, offset, length));
				opts.OutWidth = info.Width;
				opts.OutHeight = info.Height;
				return null;
			}
			var b = Bitmap.From(SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)), opts?.InPreferredConfig ?? Bitmap.Config.Argb8888);
			if (b != null && opts != null && opts.InSampleSize > 1)
				b = Bitmap.CreateScaledBitmap(b, Math.Max(1, b.Width / opts.InSampleSize), Math.Max(1, b.Height / opts.InSampleSize), true);
			return b;
		}
	}

	public class Canvas : Java.Lang.Object
	{
		internal readonly SKCanvas Sk;
		internal int BitmapsDrawn;
		internal Bitmap LastBitmap;
		public Canvas(Bitmap bitmap) { Sk = new SKCanvas(bitmap.Sk); }

		public Rect ClipBounds
		{
			get
			{
				var r = Sk.DeviceClipBounds;
				return new Rect(r.Left, r.Top, r.Right, r.Bottom);
			}
		}

		public void DrawColor(Color color) => Sk.DrawColor(color.Sk, SKBlendMode.SrcOver);
		public void DrawColor(Color color, PorterDuff.Mode mode) => Sk.DrawColor(color.Sk, mode == PorterDuff.Mode.Clear ? SKBlendMode.Clear : mode == PorterDuff.Mode.Src ? SKBlendMode.Src : SKBlendMode.SrcOver);
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { Drawn(bitmap); using (var p = paint?.Sk) Sk.DrawBitmap(bitmap.Sk, left, top, p); }
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { Drawn(bitmap); using (var p = paint?.Sk) Sk.DrawBitmap(bitmap.Sk, src?.Sk ?? new SKRect(0, 0, bitmap.Width, bitmap.Height), dst.Sk, p); }
		void Drawn(Bitmap bitmap) { BitmapsDrawn++; LastBitmap = bitmap; }

		public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
		{
			Drawn(bitmap);
			Sk.Save();
			Sk.Concat(matrix.M);
			using (var p = paint?.Sk)
				Sk.DrawBitmap(bitmap.Sk, 0, 0, p);
			Sk.Restore();
		}

		public void DrawCircle(float cx, float cy, float radius, Paint paint) { using (var p = paint.Sk) Sk.DrawCircle(cx, cy, radius, p); }
		public void DrawOval(RectF oval, Paint paint) { using (var p = paint.Sk) Sk.DrawOval(oval.Sk, p); }
		public void DrawRect(Rect r, Paint paint) { using (var p = paint.Sk) Sk.DrawRect(r.Sk, p); }
		public void DrawText(string text, float x, float y, Paint paint) { using (var p = paint.Sk) using (var f = paint.Font) Sk.DrawText(text, x, y, f, p); }
		public int Save() => Sk.Save();
		public void Restore() => Sk.Restore();
		public void Translate(float dx, float dy) => Sk.Translate(dx, dy);
		protected override void Dispose(bool disposing) => Sk.Dispose();
	}

	// An NV21 image; CompressToJpeg converts it (BT.601) and encodes.
	public class YuvImage : Java.Lang.Object
	{
		readonly byte[] data;
		public YuvImage(byte[] yuv, ImageFormatType format, int width, int height, int[] strides) { data = yuv; Width = width; Height = height; }
		public int Width { get; }
		public int Height { get; }
		public byte[] GetYuvData() => data;

		public bool CompressToJpeg(Rect rectangle, int quality, Stream stream)
		{
			using (var bmp = Yuv.ToBitmap(data, Width, Height))
			{
				var part = Bitmap.CreateBitmap(bmp, rectangle.Left, rectangle.Top, rectangle.Width(), rectangle.Height());
				return part.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
			}
		}
	}

	internal static class Yuv
	{
		// NV21 (Y plane, then interleaved V,U at half resolution) to R,G,B,A bytes.
		public static void ToRgba(byte[] nv21, int width, int height, Span<byte> rgba)
		{
			int frame = width * height;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int Y = Math.Max(0, (nv21[y * width + x] & 255) - 16);
					int uv = frame + (y >> 1) * width + (x & ~1);
					int V = uv < nv21.Length ? (nv21[uv] & 255) - 128 : 0;
					int U = uv + 1 < nv21.Length ? (nv21[uv + 1] & 255) - 128 : 0;
					int o = (y * width + x) * 4;
					rgba[o] = Clamp((298 * Y + 409 * V + 128) >> 8);
					rgba[o + 1] = Clamp((298 * Y - 100 * U - 208 * V + 128) >> 8);
					rgba[o + 2] = Clamp((298 * Y + 516 * U + 128) >> 8);
					rgba[o + 3] = 255;
				}
		}

		static byte Clamp(int v) => (byte)(v < 0 ? 0 : v > 255 ? 255 : v);

		public static unsafe Bitmap ToBitmap(byte[] nv21, int width, int height)
		{
			var bmp = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
			ToRgba(nv21, width, height, new Span<byte>((void*)bmp.LockPixels(), width * height * 4));
			bmp.UnlockPixels();
			return bmp;
		}
	}
}

namespace Android.Text
{
	using Android.Graphics;

	public class TextPaint : Paint
	{
		public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor) { }
	}

	public abstract class Layout : Java.Lang.Object
	{
		public enum Alignment { AlignNormal = 0, AlignOpposite = 1, AlignCenter = 2 }
	}

	// Text broken into lines that fit the width, drawn with the paint's typeface and size.
	public class StaticLayout : Layout
	{
		readonly List<string> lines = new List<string>();
		readonly TextPaint paint;
		readonly int width;
		readonly Alignment alignment;

		StaticLayout(string text, TextPaint paint, int width, Alignment alignment)
		{
			this.paint = paint;
			this.width = width;
			this.alignment = alignment;
			using (var font = paint.Font)
				foreach (var para in text.Split('\n'))
				{
					string line = "";
					foreach (var word in para.Split(' '))
					{
						string next = line.Length == 0 ? word : line + " " + word;
						if (line.Length > 0 && font.MeasureText(next) > width)
						{
							lines.Add(line);
							next = word;
						}
						line = next;
					}
					lines.Add(line);
				}
		}

		public void Draw(Canvas canvas)
		{
			using (var font = paint.Font)
			{
				float y = -font.Metrics.Ascent;
				foreach (var line in lines)
				{
					float w = font.MeasureText(line);
					float x = alignment == Alignment.AlignCenter ? (width - w) / 2 : alignment == Alignment.AlignOpposite ? width - w : 0;
					canvas.DrawText(line, x, y, paint);
					y += font.Spacing;
				}
			}
		}

		public class Builder : Java.Lang.Object
		{
			readonly string text;
			readonly TextPaint paint;
			readonly int width;
			Alignment alignment = Alignment.AlignNormal;
			Builder(string text, TextPaint paint, int width) { this.text = text; this.paint = paint; this.width = width; }
			public static Builder Obtain(string source, int start, int end, TextPaint paint, int width) => new Builder(source.Substring(start, end - start), paint, width);
			public Builder SetAlignment(Alignment align) { alignment = align; return this; }
			public Builder SetIncludePad(bool includePad) => this;
			public StaticLayout Build() => new StaticLayout(text, paint, width, alignment);
		}
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod : Android.Runtime.IJavaObject { }
}

namespace Android.Renderscripts
{
	using Android.Graphics;

	public class RSIllegalArgumentException : Java.Lang.RuntimeException { public RSIllegalArgumentException(string message) : base(message) { } }

	[Flags]
	public enum AllocationUsage { Script = 1 }

	public class RenderScript : Java.Lang.Object
	{
		public static RenderScript Create(Android.Content.Context ctx) => new RenderScript();
		public void Destroy() { }
	}

	public class Element : Java.Lang.Object
	{
		Element(int bytesSize) { BytesSize = bytesSize; }
		public int BytesSize { get; }
		public static Element U8(RenderScript rs) => new Element(1);
		public static Element U8_4(RenderScript rs) => new Element(4);
		public static Element RGBA_8888(RenderScript rs) => new Element(4);
	}

	public class Type : Java.Lang.Object
	{
		internal Element Element;
		internal int X, Y;

		public class Builder : Java.Lang.Object
		{
			readonly Type type = new Type();
			public Builder(RenderScript rs, Element e) { type.Element = e; type.Y = 1; }
			public Builder SetX(int value) { type.X = value; return this; }
			public Builder SetY(int value) { type.Y = value; return this; }
			public Type Create() => type;
		}
	}

	// A block of script memory: bytes, or a bitmap's pixels.
	public class Allocation : Java.Lang.Object
	{
		internal byte[] Data;
		Allocation(Type type, byte[] data) { Type = type; Data = data; }
		public Type Type { get; }
		public Element Element => Type.Element;
		public int BytesSize => Data.Length;
		public static Allocation CreateTyped(RenderScript rs, Type type) => CreateTyped(rs, type, AllocationUsage.Script);
		public static Allocation CreateTyped(RenderScript rs, Type type, AllocationUsage usage) => new Allocation(type, new byte[type.X * type.Y * type.Element.BytesSize]);

		public static unsafe Allocation CreateFromBitmap(RenderScript rs, Bitmap b)
		{
			var a = new Allocation(new Type { Element = Element.RGBA_8888(rs), X = b.Width, Y = b.Height }, new byte[b.ByteCount]);
			Marshal.Copy(b.LockPixels(), a.Data, 0, a.Data.Length);
			return a;
		}

		public void CopyFrom(byte[] d) => Array.Copy(d, Data, Math.Min(d.Length, Data.Length));
		public void CopyTo(Bitmap b) { Marshal.Copy(Data, 0, b.LockPixels(), Math.Min(b.ByteCount, Data.Length)); b.UnlockPixels(); }
		public void Destroy() { }
	}

	public abstract class Script : Java.Lang.Object { }

	public class ScriptIntrinsicYuvToRGB : Script
	{
		Allocation input;
		public static ScriptIntrinsicYuvToRGB Create(RenderScript rs, Element e) => new ScriptIntrinsicYuvToRGB();
		public void SetInput(Allocation ain) => input = ain;
		public void ForEach(Allocation aout) => Yuv.ToRgba(input.Data, aout.Type.X, aout.Type.Y, aout.Data);
	}

	// A box blur of the radius, over R,G,B,A bytes.
	public class ScriptIntrinsicBlur : Script
	{
		Allocation input;
		int radius = 5;
		public static ScriptIntrinsicBlur Create(RenderScript rs, Element e) => new ScriptIntrinsicBlur();
		public void SetInput(Allocation ain) => input = ain;
		public void SetRadius(float r) => radius = Math.Max(1, (int)r);
		public void Destroy() { }

		public void ForEach(Allocation aout)
		{
			int w = input.Type.X, h = input.Type.Y;
			byte[] src = input.Data, dst = aout.Data;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					for (int c = 0; c < 4; c++)
					{
						int sum = 0, n = 0;
						for (int j = Math.Max(0, y - radius); j <= Math.Min(h - 1, y + radius); j += radius)
							for (int i = Math.Max(0, x - radius); i <= Math.Min(w - 1, x + radius); i += radius)
							{
								sum += src[(j * w + i) * 4 + c];
								n++;
							}
						dst[(y * w + x) * 4 + c] = (byte)(sum / n);
					}
		}
	}
}
