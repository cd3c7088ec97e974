/*
 * Runs the download on a worker thread so that the main thread can print the status while it
 * waits. Download's result is null on success and a message otherwise, and it decides the exit
 * code.
 */
using System;
using System.Threading;

namespace DownloaderExample
{
	// Downloads <url> to <destination>, capped at [bytesPerSecond] when given, printing the status
	// about once a second.
	static class Program
	{
		static int Main (string[] args)
		{
			if (args.Length < 2) {
				Console.Error.WriteLine ("usage: dotnet run --project examples/Downloader -- <url> <destination> [bytesPerSecond]");
				return 2;
			}

			if (args.Length > 2)
				DarkDownloader.DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond = int.Parse (args [2]);

			var downloader = new DarkDownloader.DarkDownloader ();
			string result = null;
			var worker = new Thread (() => result = downloader.Download (args [0], args [1]));
			worker.Start ();
			// Join(1000) returns false while the worker is still running, so about one status line
			// is printed per second.
			while (!worker.Join (1000))
				Console.WriteLine (downloader.Status.Status);

			Console.WriteLine (result ?? "Download is done: " + downloader.Status.Status);
			return result == null ? 0 : 1;
		}
	}
}
