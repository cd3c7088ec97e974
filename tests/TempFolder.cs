/*
 * Gives each test its own empty temp folder with a unique name, hands out paths inside it, and
 * deletes it with all its contents on Dispose.
 */
using System;
using System.IO;

namespace Tests
{
    /// <summary>A fresh folder under the system temp folder, removed on Dispose.</summary>
    public sealed class TempFolder : IDisposable
    {
        /// <summary>
        /// Format "N" gives 32 hex digits without hyphens, so separate runs get separate folders.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dark-tests-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string name, string text = null)
        {
            string path = System.IO.Path.Combine(Path, name);
            // With no text, only the path is returned and nothing is created. With text, any
            // missing subfolders in the name are created first.
            if (text != null)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, text);
            }
            return path;
        }

        public void Dispose()
        {
            // An IOException, such as one from a file that is still open, is ignored and leaves
            // the folder behind.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
