/*
 * Stores a string array as lines joined with "\n" and drops blank lines on read. A null or empty
 * array is written as an empty string.
 */
using DarkNet20;
using System.Linq;

namespace DarkPatcher.Data.Core.Properties
{
    public class DataStringArrayProperty : DataProperty<string[]>
    {
        public DataStringArrayProperty(DataPath parentDirectory, string path) : base(parentDirectory, path) { }

        public override void SetData(string data)
        {
            base.SetData(data);

            string[] lines = data.Split('\n');
            // The text is split on '\n' only, so text with "\r\n" endings keeps a "\r" at the end
            // of each line. Example: "a\n\nb\n" becomes ["a", "b"].
            Value = lines.Where(x => !DarkNet20.System.String.IsNullOrWhiteSpace(x)).ToArray();
        }

        public override string GetData()
        {
            if (Value != null && Value.Length > 0)
                return string.Join("\n", Value);
            
            return string.Empty;
        }   
    }
}
