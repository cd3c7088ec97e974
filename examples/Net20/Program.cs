/*
 * Prints the platform and the assembly's folder, then copies the source folder while reporting
 * progress through a callback. It then grants all permissions to each file now under the
 * destination. Last, it optionally starts an application and waits for its exit code.
 */
using System;
using System.IO;
using DarkNet20.System;
using DarkNet20.System.IO;

namespace Net20Example
{
    // Copies <sourceFolder> to <destinationFolder> with its progress, gives each copied file all
    // permissions, and starts [application] from it when named.
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project examples/Net20 -- <sourceFolder> <destinationFolder> [application]");
                return 2;
            }

            Console.WriteLine("Platform: " + OS.Platform);
            Console.WriteLine("Assembly directory: " + AssemblyDirectory.Get());

            DarkNet20.System.IO.Directory.Copy(args[0], args[1], (file, progress) => Console.WriteLine("Copying " + (file ?? "-") + " " + progress.ToString("0.00")));

            // global:: selects the framework's Directory rather than DarkNet20's. The search also
            // lists files that were in the destination before the copy.
            foreach (var file in global::System.IO.Directory.GetFiles(args[1], "*", SearchOption.AllDirectories))
                DarkNet20.System.IO.File.SetAllPermissions(file);

            if (args.Length > 2)
            {
                var application = DarkNet20.System.Diagnostics.Process.StartApplication(Path.Combine(args[1], args[2]));
                application.WaitForExit();
                Console.WriteLine("Application exited with " + application.ExitCode);
            }

            return 0;
        }
    }
}
