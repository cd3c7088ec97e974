/*
 * Works out the host platform each time Platform is read, testing in a fixed order. A backslash
 * directory separator means Windows. A uname sysname of "Darwin" means macOS. Any other runtime
 * that reports Unix is classed as Linux, and anything left over is Unknown. The macOS test calls
 * uname from libc directly.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using DarkNet20.System;

namespace DarkNet20.System
{
    public enum PlatformID { Windows, MacOSX, Linux, Unknown }

    public static class OS
    {
        #region Imports
        [DllImport("libc")]
        private static extern int uname(IntPtr buf);
        #endregion

        #region Get
        /// <summary>
        /// Platform on which the runtime is executing.
        /// </summary>
        public static PlatformID Platform
        {
            get
            {
                if(Path.DirectorySeparatorChar == '\\')
                {
                    return PlatformID.Windows;
                }

                // This runs before the Unix test below, which would otherwise also class macOS as
                // Linux.
                if(IsRunningOnMac())
                {
                    return PlatformID.MacOSX;
                }

                if(Environment.OSVersion.Platform == global::System.PlatformID.Unix)
                {
                    return PlatformID.Linux;
                }

                return PlatformID.Unknown;
            }
        }
        #endregion

        #region Methods
        private static bool IsRunningOnMac()
        {
            var buf = IntPtr.Zero;
            try
            {
                // The buffer is sized to hold the utsname structure. Its first field is sysname,
                // so reading an ANSI string from the start of the buffer gives the system name. A
                // nonzero result from uname falls through to false.
                buf = Marshal.AllocHGlobal(8192);
                // This is a hacktastic way of getting sysname from uname ()
                if(uname(buf) == 0)
                {
                    var os = Marshal.PtrToStringAnsi(buf);
                    if(os == "Darwin")
                    {
                        return true;
                    }
                }
            }
            finally
            {
                // Freeing the buffer in finally releases it on every return and also if the native
                // call throws.
                if(buf != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buf);
                }
            }

            return false;
        }
        #endregion
    }

}
