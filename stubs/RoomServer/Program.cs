// Stand-in management and room server, the console program: options, the CA trust step, and admin commands read from standard input.
using System;
using System.IO;

namespace RoomServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string host = "127.0.0.1";
			int managerPort = 4443;
			int roomPort = 4444;
			string dataFile = Path.Combine(AppContext.BaseDirectory, "data.json");
			string caDir = Path.Combine("stubs", "RoomServer", "ca");
			string logDir = Path.Combine("stubs", "RoomServer", "logs");
			bool trust = false;
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "--host": host = args[++i]; break;
					case "--manager-port": managerPort = int.Parse(args[++i]); break;
					case "--room-port": roomPort = int.Parse(args[++i]); break;
					case "--data": dataFile = args[++i]; break;
					case "--ca": caDir = args[++i]; break;
					case "--logs": logDir = args[++i]; break;
					case "--trust": trust = true; break;
					default:
						Console.WriteLine("usage: RoomServer [--trust] [--host H] [--manager-port N] [--room-port N] [--data FILE] [--ca DIR] [--logs DIR]");
						return 2;
				}
			}
			if (trust)
			{
				return Certificates.Trust(caDir);
			}
			Server server = new Server(dataFile, caDir, logDir, host, managerPort, roomPort);
			server.Start();
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				try
				{
					if (line.Trim().Length > 0)
					{
						server.Command(line);
					}
				}
				// a word where a number belongs: say so, and go on serving
				catch (Exception e) when (e is FormatException || e is OverflowException)
				{
					server.Print("{0}: {1}", line.Trim(), e.Message);
				}
			}
			if (line == null)
			{
				System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			}
			server.Stop();
			return 0;
		}
	}
}
