// The start: plays Android's part for the app on this machine (creates MainActivity and runs its lifecycle) and takes typed commands
// for the screen (HostSession). An attend link given as the argument is the start intent.
using System;
using Android.OS;

namespace MiroBex.Host
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			var session = new HostSession(args.Length > 0 ? args[0] : null, Console.WriteLine);
			session.Watch();
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				try
				{
					string answer = session.Command(line);
					if (answer != null)
					{
						Console.WriteLine(answer);
					}
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
			session.Dispose();
			Looper.MainLooper.Quit();
		}
	}
}
