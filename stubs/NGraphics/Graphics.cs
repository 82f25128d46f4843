// Stand-in for NGraphics (points, rectangles, colours, fonts, pens, brushes, path operations), written from the calls the whiteboard (MiroBex/src/Whiteboard) makes.
using System;

namespace NGraphics
{
	public struct Point
	{
		public double X { get; set; }
		public double Y { get; set; }

		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double DistanceTo(Point other)
		{
			double dx = other.X - X;
			double dy = other.Y - Y;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		public static Point operator *(Point p, double scale)
		{
			return new Point(p.X * scale, p.Y * scale);
		}

		public override string ToString()
		{
			return "(" + X + ", " + Y + ")";
		}
	}

	public struct Rect
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }

		public Rect(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public override string ToString()
		{
			return "(" + X + ", " + Y + ", " + Width + " x " + Height + ")";
		}
	}

	/// <summary>Components run from 0 to 1; values outside are clamped.</summary>
	public struct Color
	{
		public double R { get; }
		public double G { get; }
		public double B { get; }
		public double A { get; }

		private Color(double r, double g, double b, double a)
		{
			R = Clamp(r);
			G = Clamp(g);
			B = Clamp(b);
			A = Clamp(a);
		}

		/// <summary>"#RRGGBB", "#AARRGGBB" or a colour name such as "white".</summary>
		public Color(string colorString)
		{
			System.Drawing.Color c = System.Drawing.ColorTranslator.FromHtml(colorString);
			R = c.R / 255.0;
			G = c.G / 255.0;
			B = c.B / 255.0;
			A = c.A / 255.0;
		}

		public static Color FromRGB(double r, double g, double b, double a)
		{
			return new Color(r, g, b, a);
		}

		private static double Clamp(double v)
		{
			return v < 0 ? 0 : (v > 1 ? 1 : v);
		}

		public override string ToString()
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (int)Math.Round(A * 255), (int)Math.Round(R * 255), (int)Math.Round(G * 255), (int)Math.Round(B * 255));
		}
	}

	public class Font
	{
		public string Family { get; }
		public double Size { get; }

		public Font(string family, double size)
		{
			Family = family;
			Size = size;
		}
	}

	public class Pen
	{
		public Color Color { get; }
		public double Width { get; }

		public Pen(Color color, double width)
		{
			Color = color;
			Width = width;
		}
	}

	public class Brush
	{
		public Color Color { get; }

		public Brush(Color color)
		{
			Color = color;
		}
	}

	public abstract class PathOp
	{
		public Point Point { get; }

		protected PathOp(double x, double y)
		{
			Point = new Point(x, y);
		}
	}

	public class MoveTo : PathOp
	{
		public MoveTo(double x, double y) : base(x, y)
		{
		}
	}

	public class LineTo : PathOp
	{
		public LineTo(double x, double y) : base(x, y)
		{
		}
	}
}
