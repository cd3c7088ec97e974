using System;

namespace DarkPath
{
    /// <summary>
    /// Path joins that work the same for URLs and local paths, always with "/".
    /// </summary>
    public static class DarkPath
    {
        private static readonly char[] Separators = { '/', '\\' };

        public static string CombinePath(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
                return path2;

            return path1.TrimEnd(Separators) + "/" + path2.TrimStart(Separators);
        }

        /// <summary>
        /// Path less the leading basePath and the separator after it; a path not under basePath
        /// comes back unchanged.
        /// </summary>
        public static string MakePathRelativeTo(string path, string basePath)
        {
            string trimmedBase = basePath.TrimEnd(Separators);
            if (path.Length > trimmedBase.Length && path.StartsWith(trimmedBase, StringComparison.Ordinal) && Array.IndexOf(Separators, path[trimmedBase.Length]) >= 0)
                return path.Substring(trimmedBase.Length + 1);

            return path;
        }
    }
}
