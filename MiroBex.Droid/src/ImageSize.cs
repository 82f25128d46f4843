using Android.Graphics;
using Base;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MiroBex.Droid.ImageSize))]
namespace MiroBex.Droid
{
	/// <summary>
	/// Size of an encoded image, read from its header without decoding the pixels.
	/// </summary>
	public class ImageSize : IImageSize
	{
		public Size GetSize(byte[] data)
		{
			BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
			BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
			return new Size(options.OutWidth, options.OutHeight);
		}
	}
}
