/*
 * Starts an application in a way that depends on the platform. On macOS a path ending in ".app" is
 * handed to `open -a` wrapped in single quotes, with each embedded quote written as '\''. On Linux
 * the path itself is the program to run.
 */
using System.Diagnostics.CodeAnalysis;

namespace DarkNet20.System.Diagnostics
{
    public class Process
    {
        #region Methods
        public static global::System.Diagnostics.Process StartApplication(string applicationPath)
        {
            if(applicationPath.EndsWith(".app") && OS.Platform == PlatformID.MacOSX)
            {
                return global::System.Diagnostics.Process.Start(new global::System.Diagnostics.ProcessStartInfo("open", $"-a '{applicationPath.Replace("'", "'\\''")}'"));
            }
            else if(OS.Platform == PlatformID.Linux)
            {
                return global::System.Diagnostics.Process.Start(new global::System.Diagnostics.ProcessStartInfo(applicationPath));
            }
            // Windows, Unknown, and macOS paths that do not end in ".app" are all started through
            // the single-string overload.
            return global::System.Diagnostics.Process.Start(applicationPath);
        }
        #endregion
    }
}
