/*
 * A WebView with an extra settable ErrorMessage string.
 */
using Xamarin.Forms;

namespace MiroBex
{
	public class ExtendedWebView : WebView
	{
		public string ErrorMessage { get; set; }

		public ExtendedWebView () : base()
		{
		}
	}
}
