// Stand-in for Xamarin.Essentials: browser and launcher print what they would open, the clipboard keeps its text, app and device values are plain.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public enum BrowserLaunchMode { SystemPreferred = 0 }

	public static class Browser
	{
		public static Task OpenAsync(Uri uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
		public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

		public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
		{
			Console.WriteLine("[browser opens " + uri + "]");
			return Task.FromResult(true);
		}
	}

	public static class Launcher
	{
		public static Task OpenAsync(Uri uri)
		{
			Console.WriteLine("[launcher opens " + uri + "]");
			return Task.CompletedTask;
		}

		public static async Task<bool> TryOpenAsync(Uri uri)
		{
			await OpenAsync(uri);
			return true;
		}
	}

	public static class Clipboard
	{
		static string text;
		public static Task SetTextAsync(string value) { text = value; return Task.CompletedTask; }
	}

	public static class AppInfo
	{
		public static string Name => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
		public static void ShowSettingsUI() => Console.WriteLine("[settings of " + Name + " open]");
	}

	public readonly struct DevicePlatform : IEquatable<DevicePlatform>
	{
		readonly string name;
		DevicePlatform(string name) { this.name = name; }
		public static DevicePlatform Android { get; } = new DevicePlatform("Android");
		public bool Equals(DevicePlatform other) => name == other.name;
		public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
		public override int GetHashCode() => name?.GetHashCode() ?? 0;
		public override string ToString() => name ?? "";
		public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
		public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
	}

	// An Android 13 phone, as the Android stand-in plays it.
	public static class DeviceInfo
	{
		public static DevicePlatform Platform => DevicePlatform.Android;
		public static string VersionString => "13";
	}

	public readonly struct DisplayInfo
	{
		public DisplayInfo(double width, double height, double density) { Density = density; }
		public double Density { get; }
	}

	public static class DeviceDisplay
	{
		public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
	}
}
