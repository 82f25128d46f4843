using System.Globalization;
using System.Threading;
using Base;

[assembly: Xamarin.Forms.Dependency(typeof(MiroBex.Droid.Localize))]
namespace MiroBex.Droid
{
	/// <summary>
	/// The app's language: App.SetLanguage sets the culture its strings and dates use.
	/// </summary>
	public class Localize : ILocalize
	{
		public CultureInfo GetCurrentCultureInfo()
		{
			return new CultureInfo(Java.Util.Locale.Default.ToString().Replace("_", "-"));
		}

		public void SetLocale(CultureInfo ci)
		{
			Thread.CurrentThread.CurrentCulture = ci;
			Thread.CurrentThread.CurrentUICulture = ci;
		}
	}
}
