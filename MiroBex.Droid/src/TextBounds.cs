/*
 * Estimates the on-screen size of possibly multi-line text by measuring each line in a throwaway
 * Android TextView, for the ITextBounds interface resolved through the Xamarin.Forms
 * DependencyService.
 */
using System;
using Android.Content;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Base;
using Xamarin.Forms;
using Rectangle = Xamarin.Forms.Rectangle;

[assembly: Xamarin.Forms.Dependency(typeof(MiroBex.Droid.TextBounds))]
namespace MiroBex.Droid
{
    public class TextBounds : ITextBounds
    {
        public TextBounds()
        {

        }

        #region ITextBounds implementation

        public Size GetSize(string text, Font font, double maxWidth)
        {
            double w = 0;
            double h = 0;

            // Width is capped at maxWidth so long lines wrap and grow taller; height is left
            // unbounded.
            int wMeasureSpec = global::Android.Views.View.MeasureSpec.MakeMeasureSpec((int)maxWidth, MeasureSpecMode.AtMost);
            int hMeasureSpec = global::Android.Views.View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            string[] lines = text.Split('\n');
            for (int l = 0; l < lines.Length; l++) {
                var tv = new TextView(global::Android.App.Application.Context);
                tv.SetSingleLine(false);
                tv.Typeface = Typeface.Create(font.FontFamily, TypefaceStyle.Normal);
                tv.SetTextSize(global::Android.Util.ComplexUnitType.Px, (float)font.FontSize);
                tv.SetText(lines[l], TextView.BufferType.Normal);
                tv.Measure(wMeasureSpec, hMeasureSpec);
                if (tv.MeasuredWidth > w)
                    w = tv.MeasuredWidth;
                // Each line's height is padded by 30 percent and summed, while the widest line
                // alone sets the width.
                h += tv.MeasuredHeight * 1.3;
            }
            // Example: a widest line of 200 px with maxWidth 250 becomes 260, then is capped to
            // 250.
            w = w * 1.3;
            if (w > maxWidth) {
                w = maxWidth;
            }
            return new Size(w, h);
        }

        #endregion
    }
}
