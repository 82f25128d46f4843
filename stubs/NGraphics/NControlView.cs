// Stand-in for NControl's NControlView (a ContentView that draws on an NGraphics canvas and reports touches), written from the calls the whiteboard (MiroBex/src/Whiteboard) makes.
using System;
using System.Collections.Generic;
using NGraphics;
using Xamarin.Forms;
using Point = NGraphics.Point;
using Rect = NGraphics.Rect;

namespace NControl.Abstractions
{
	public class NControlView : ContentView
	{
		public event EventHandler<IEnumerable<Point>> OnTouchesBegan;
		public event EventHandler<IEnumerable<Point>> OnTouchesMoved;
		public event EventHandler<IEnumerable<Point>> OnTouchesEnded;
		public event EventHandler<IEnumerable<Point>> OnTouchesCancelled;

		/// <summary>What the last Draw put on the screen.</summary>
		public RecordingCanvas Canvas { get; private set; }

		public virtual void Draw(ICanvas canvas, Rect rect)
		{
		}

		/// <summary>Redraws the view on a fresh canvas the size of its bounds.</summary>
		public void Invalidate()
		{
			var canvas = new RecordingCanvas();
			Draw(canvas, new Rect(0, 0, Width, Height));
			Canvas = canvas;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			Invalidate();
		}

		// Each returns whether someone took the touch, so the view keeps receiving it.
		public virtual bool TouchesBegan(IEnumerable<Point> points)
		{
			return Raise(OnTouchesBegan, points);
		}

		public virtual bool TouchesMoved(IEnumerable<Point> points)
		{
			return Raise(OnTouchesMoved, points);
		}

		public virtual bool TouchesEnded(IEnumerable<Point> points)
		{
			return Raise(OnTouchesEnded, points);
		}

		public virtual bool TouchesCancelled(IEnumerable<Point> points)
		{
			return Raise(OnTouchesCancelled, points);
		}

		private bool Raise(EventHandler<IEnumerable<Point>> handler, IEnumerable<Point> points)
		{
			if (handler == null)
			{
				return false;
			}
			handler(this, points);
			return true;
		}
	}
}
