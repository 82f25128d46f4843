using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Base
{
	/// <summary>
	/// A point in whiteboard units (0-1000 across the surface).
	/// </summary>
	public class MyPoint
	{
		public double X;
		public double Y;

		public MyPoint(double x, double y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>
	/// One whiteboard or video annotation. On a whiteboard it is stored as the blob of a
	/// sub-item, written by send: byte type, byte r, g, b, string txt, u16 n, n x {i16 x, i16 y}
	/// (OP_VIDEO_ANNOTATION's layout after its Guid), then bool pinned, string fontFamily,
	/// i32 fontPointSize, double horizontalScaleFactor.
	/// </summary>
	public class Annotation
	{
		public Guid m_subitemId;
		public Guid dataId;
		public int dataSize;
		public AnnotationType type;
		public byte r;
		public byte g;
		public byte b;
		public string txt = string.Empty;
		public string plainText = string.Empty;
		public List<MyPoint> points = new List<MyPoint>();
		public bool pinned;
		public string fontFamily;
		public int fontPointSize = 12;
		public double horizontalScaleFactor = 1.0;
		public double preferredWidth;
		public double preferredHeight;

		public void send(ObjectMsg msg)
		{
			msg.SendByte((byte)type);
			msg.SendByte(r);
			msg.SendByte(g);
			msg.SendByte(b);
			msg.SendString(txt);
			msg.SendUInt16((ushort)points.Count);
			foreach (MyPoint pt in points)
			{
				msg.SendInt16((short)Math.Round(pt.X));
				msg.SendInt16((short)Math.Round(pt.Y));
			}
			msg.SendBool(pinned);
			msg.SendString(fontFamily);
			msg.SendInt32(fontPointSize);
			msg.SendDouble(horizontalScaleFactor);
		}

		public void recv(ObjectMsg msg)
		{
			type = (AnnotationType)msg.ReadByte();
			r = msg.ReadByte();
			g = msg.ReadByte();
			b = msg.ReadByte();
			txt = msg.ReadString();
			points.Clear();
			int count = msg.ReadUInt16();
			for (int i = 0; i < count; i++)
			{
				int x = msg.ReadInt16();
				int y = msg.ReadInt16();
				points.Add(new MyPoint(x, y));
			}
			pinned = msg.ReadBool();
			fontFamily = msg.ReadString();
			fontPointSize = msg.ReadInt32();
			horizontalScaleFactor = msg.ReadDouble();
			plainText = type == AnnotationType.TEXT ? textFromHtml(txt) : txt;
		}

		/// <summary>
		/// The text of an HTML fragment: line and paragraph breaks become new lines, other tags
		/// are dropped and entities decoded.
		/// </summary>
		public string textFromHtml(string html)
		{
			if (string.IsNullOrEmpty(html))
			{
				return string.Empty;
			}
			string text = Regex.Replace(WithoutBlocks(html), @"<br\s*/?>|</p>|</div>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", "");
			return WebUtility.HtmlDecode(text).Trim();
		}

		/// <summary>
		/// txt without head, style blocks and inline styles, so the label's own font and size
		/// apply.
		/// </summary>
		public string ModifiedHtml()
		{
			return Regex.Replace(WithoutBlocks(txt ?? string.Empty), @"\s(style|face|size)=(""[^""]*""|'[^']*')", "", RegexOptions.IgnoreCase);
		}

		private static string WithoutBlocks(string html)
		{
			return Regex.Replace(html, @"<(head|style|script)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		}

		public void translate(MyPoint delta)
		{
			foreach (MyPoint pt in points)
			{
				pt.X += delta.X;
				pt.Y += delta.Y;
			}
		}

		/// <summary>
		/// Smallest and largest X and Y over the points; left unchanged when there are none.
		/// </summary>
		public void BoundingRect(ref double minX, ref double minY, ref double maxX, ref double maxY)
		{
			for (int i = 0; i < points.Count; i++)
			{
				MyPoint pt = points[i];
				minX = (i == 0) ? pt.X : Math.Min(minX, pt.X);
				minY = (i == 0) ? pt.Y : Math.Min(minY, pt.Y);
				maxX = (i == 0) ? pt.X : Math.Max(maxX, pt.X);
				maxY = (i == 0) ? pt.Y : Math.Max(maxY, pt.Y);
			}
		}
	}
}
