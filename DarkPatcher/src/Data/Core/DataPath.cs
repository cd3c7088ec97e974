/*
 * Models a path as a chain of relative segments. Each DataPath holds one segment and an optional
 * parent, and Fullpath rebuilds the whole path from the root on every read.
 */
using System.IO;
using DarkPath;

namespace DarkPatcher.Data.Core
{
    public class DataPath
    {
        public DataPath ParentDirectory { get; private set; }
        public string Path { get; private set; }
        
        public DataPath(DataPath parentDirectory, string path)
        {
            ParentDirectory = parentDirectory;
            Path = path;
        }
        
        public string Fullpath
        {
            get
            {
                // Recursive: a null parent marks the root, whose segment is used as is. For
                // example, root "app" with child "download" and grandchild "current" gives those
                // three segments joined by DarkPath.CombinePath.
                if (ParentDirectory != null)
                    return DarkPath.DarkPath.CombinePath(ParentDirectory.Fullpath, Path);
                else
                    return Path;
            }
        }
    }
}
