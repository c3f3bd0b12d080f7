// Host entry: `dotnet run --project example [level] [--platform NAME] [--commands FILE]` — one command a line from the file or stdin.
using System;
using System.IO;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string level = null, file = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--commands" && i + 1 < args.Length) file = args[++i];
				else if (args[i] == "--platform" && i + 1 < args.Length) UnityEngine.EngineHost.Platform = Enum.Parse<UnityEngine.RuntimePlatform>(args[++i]);
				else level = args[i];
			}
			var session = HostSession.Start(level, Console.WriteLine);
			TextReader input = file != null ? new StreamReader(file) : Console.In;
			string line;
			while ((line = input.ReadLine()) != null)
				session.Execute(line);
			return 0;
		}
	}
}
