using System;
using System.Diagnostics;
using System.IO;
using DarkNet20.System;

namespace DarkNet20.System.IO
{
    public class AllPermissionsSetFailedException : Exception
    {
        public AllPermissionsSetFailedException(string path, Exception innerException)
            : base($"Failed to set all permissions at path {path}", innerException) { }
    }

    public static class File
    {
        #region Methods
        // This sets all permissions for the given path on Unix based systems.
        public static void SetAllPermissions(string path)
        {
            var filePath = new FileInfo(path);
            // Clearing Hidden happens on every platform, before any Unix handling.
            filePath.Attributes &= ~FileAttributes.Hidden;

            if(OS.Platform == PlatformID.Linux || OS.Platform == PlatformID.MacOSX)
            {
                try
                {
                    // ACCESSPERMS grants read, write and execute to everyone, matching mode 777.
                    Mono.Unix.Native.Syscall.chmod(filePath.FullName, Mono.Unix.Native.FilePermissions.ACCESSPERMS);
                }
                catch
                {
                    // If the Mono.Posix call throws, the chmod command is run instead; a nonzero
                    // return from chmod is not treated as failure.
                    try
                    {
                        var process = new global::System.Diagnostics.Process();
                        process.EnableRaisingEvents = false;
                        process.StartInfo.FileName = "chmod";
                        // Single quotes inside the path are escaped so the whole path stays one
                        // argument.
                        process.StartInfo.Arguments = $"777 '{filePath.FullName.Replace("'", "'\\''")}'";
                        process.Start();
                        process.WaitForExit();
                    }
                    catch(Exception exception)
                    {
                        // Only the fallback's failure is reported, with the original path
                        // attached.
                        throw new AllPermissionsSetFailedException(path, exception);
                    }
                }
            }
        }
        #endregion
    }
}
