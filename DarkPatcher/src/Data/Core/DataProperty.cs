/*
 * Base class for one value stored as the full text of the file at its Fullpath. Subclasses parse
 * the text into Value in SetData and format it back in GetData. Read records whether SetData has
 * been called since construction or since the last Clear.
 */
using System.IO;

namespace DarkPatcher.Data.Core
{
    public abstract class DataProperty<T> : DataPath
    {
        public T Value { get; protected set; }
        public bool Read { get; private set; }

        public DataProperty(DataPath parentDirectory, string path) : base(parentDirectory, path)
        {
            Read = false;
        }

        public virtual void SetData(string data)
        {
            Read = true;
        }

        public virtual string GetData()
        {
            return string.Empty;
        }

        public void SaveLocal()
        {
            string path = Fullpath;
            string directory = System.IO.Path.GetDirectoryName(path);
            // CreateDirectory creates every missing parent folder and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(directory);
            File.WriteAllText(path, GetData());
        }

        public void LoadLocal()
        {
            // A missing file leaves both Value and Read unchanged.
            if (File.Exists(Fullpath))
                SetData(File.ReadAllText(Fullpath));
        }

        /// <summary>
        /// Only the flag is reset; Value keeps its last contents.
        /// </summary>
        public void Clear()
        {
            Read = false;
        }
    }
}
