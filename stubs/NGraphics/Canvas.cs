// Stand-in for the NGraphics canvas (ICanvas, the CanvasEx helpers and a canvas that records what is drawn), written from the calls the whiteboard (MiroBex/src/Whiteboard) makes.
using System.Collections.Generic;
using System.Linq;

namespace NGraphics
{
	public interface ICanvas
	{
		void DrawPath(IEnumerable<PathOp> ops, Pen pen, Brush brush);
		void DrawRectangle(Rect frame, Pen pen, Brush brush);
		void DrawEllipse(Rect frame, Pen pen, Brush brush);
		void DrawText(string text, Point point, Font font, Brush brush);
	}

	public static class CanvasEx
	{
		public static void DrawLine(this ICanvas canvas, Point start, Point end, Color color, double width)
		{
			canvas.DrawPath(new PathOp[] { new MoveTo(start.X, start.Y), new LineTo(end.X, end.Y) }, new Pen(color, width), null);
		}

		public static void DrawRectangle(this ICanvas canvas, Rect frame, Color color, double width)
		{
			canvas.DrawRectangle(frame, new Pen(color, width), null);
		}

		public static void FillRectangle(this ICanvas canvas, Rect frame, Color color)
		{
			canvas.DrawRectangle(frame, null, new Brush(color));
		}

		public static void DrawEllipse(this ICanvas canvas, Rect frame, Color color, double width)
		{
			canvas.DrawEllipse(frame, new Pen(color, width), null);
		}

		public static void FillEllipse(this ICanvas canvas, Rect frame, Color color)
		{
			canvas.DrawEllipse(frame, null, new Brush(color));
		}

		public static void DrawText(this ICanvas canvas, string text, Point point, Font font, Color color)
		{
			canvas.DrawText(text, point, font, new Brush(color));
		}
	}

	/// <summary>One drawing call as a RecordingCanvas kept it.</summary>
	public class DrawOp
	{
		public string Kind { get; set; }
		public PathOp[] Path { get; set; }
		public Rect Frame { get; set; }
		public Point Point { get; set; }
		public string Text { get; set; }
		public Font Font { get; set; }
		public Pen Pen { get; set; }
		public Brush Brush { get; set; }
	}

	public class RecordingCanvas : ICanvas
	{
		public List<DrawOp> Operations { get; } = new List<DrawOp>();

		public void DrawPath(IEnumerable<PathOp> ops, Pen pen, Brush brush)
		{
			Operations.Add(new DrawOp { Kind = "Path", Path = ops.ToArray(), Pen = pen, Brush = brush });
		}

		public void DrawRectangle(Rect frame, Pen pen, Brush brush)
		{
			Operations.Add(new DrawOp { Kind = "Rectangle", Frame = frame, Pen = pen, Brush = brush });
		}

		public void DrawEllipse(Rect frame, Pen pen, Brush brush)
		{
			Operations.Add(new DrawOp { Kind = "Ellipse", Frame = frame, Pen = pen, Brush = brush });
		}

		public void DrawText(string text, Point point, Font font, Brush brush)
		{
			Operations.Add(new DrawOp { Kind = "Text", Text = text, Point = point, Font = font, Brush = brush });
		}
	}
}
