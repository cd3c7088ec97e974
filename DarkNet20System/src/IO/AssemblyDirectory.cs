using System.Reflection;
using System;
using System.IO;

namespace DarkNet20.System.IO
{
    public class FailedAcquiringAssemblyDirectory : Exception
    {
        public FailedAcquiringAssemblyDirectory(Assembly assembly, Exception innerException)
            : base($"Failed to get directory of assembly {assembly}", innerException) { }
    }

    public class AssemblyDirectory
    {
        public static string Get() => Get(Assembly.GetExecutingAssembly());
        public static string Get(Assembly assembly)
        {
            try
            {
                if(assembly != null)
                {
                    // Location is the file's own path, so no URI parsing cuts it at a '#' or
                    // unescapes a '%' that belongs to a folder name.
                    return Path.GetDirectoryName(assembly.Location);
                }
                // A null assembly yields an empty string rather than an exception.
                return string.Empty;
            }
            catch(Exception exception)
            {
                // Any failure is rethrown wrapped with the assembly for context.
                throw new FailedAcquiringAssemblyDirectory(assembly, exception);
            }
        }
    }
}
