using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace LauncherExample
{
	// Installs, patches or repairs the application of <source> (a URL or folder) in <local>, printing
	// the status about once a second, then starts [executable] from <local> when named.
	public static class Program
	{
		public static int Main(string[] args)
		{
			var paths = args.Where(a => !a.StartsWith("--")).ToArray();
			if (paths.Length < 2)
			{
				Console.Error.WriteLine("usage: dotnet run --project examples/Launcher -- <source> <local> [--repair] [--redownload] [executable]");
				return 2;
			}

			var launcher = new DarkPatcher.Launcher.Launcher(paths[0], paths[1]);
			string result = null;
			var worker = new Thread(() => result = launcher.Run(args.Contains("--redownload"), args.Contains("--repair")));
			worker.Start();
			while (!worker.Join(1000))
				Console.WriteLine(launcher.Status.Status + " " + (launcher.Status.Progress * 100).ToString("0") + "%");

			Console.WriteLine(result ?? "Patcher has succeeded: " + launcher.Status.Status);
			if (result != null)
				return 1;

			if (paths.Length > 2)
				Console.WriteLine("Started " + paths[2] + ": " + launcher.StartExecutable(Path.Combine(paths[1], paths[2])));

			return 0;
		}
	}
}
