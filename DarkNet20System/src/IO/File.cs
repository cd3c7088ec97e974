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
            var fileInfo = new FileInfo(path);
            // Clearing Hidden happens on every platform, before any Unix handling.
            fileInfo.Attributes &= ~FileAttributes.Hidden;

            if(OS.Platform == PlatformID.Linux || OS.Platform == PlatformID.MacOSX)
            {
                try
                {
                    // ACCESSPERMS grants read, write and execute to everyone, matching mode 777.
                    Mono.Unix.UnixMarshal.ThrowExceptionForLastErrorIf(Mono.Unix.Native.Syscall.chmod(fileInfo.FullName, Mono.Unix.Native.FilePermissions.ACCESSPERMS));
                }
                catch
                {
                    // If the Mono.Posix call throws or fails, the chmod command is run instead; a
                    // nonzero exit from it is a failure too.
                    try
                    {
                        var process = new global::System.Diagnostics.Process();
                        process.EnableRaisingEvents = false;
                        process.StartInfo.FileName = "chmod";
                        // The path is passed as an argument of its own, so no quoting is needed
                        // whatever it holds.
                        process.StartInfo.ArgumentList.Add("777");
                        process.StartInfo.ArgumentList.Add(fileInfo.FullName);
                        process.Start();
                        process.WaitForExit();
                        if(process.ExitCode != 0)
                            throw new IOException($"chmod exited with {process.ExitCode}");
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
