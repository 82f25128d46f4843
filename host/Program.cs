// The start: plays Android's part for the app on this machine (creates MainActivity and runs its lifecycle) and takes typed commands
// for the screen (HostSession). An attend link given as the argument is the start intent; --phone starts the phone build.
using System;
using System.Linq;
using Android.OS;
using Base;

namespace MiroBex.Host
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			// the build switch (Util.IsVRG) is set before anything else runs; the titles stay as Util fixes them
			Util.IsVRG = !args.Contains("--phone");
			args = args.Where(a => a != "--phone").ToArray();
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
