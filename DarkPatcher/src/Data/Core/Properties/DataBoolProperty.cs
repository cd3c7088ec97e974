/*
 * Stores a bool as the text "yes" or "no". On read, only the exact text "yes" counts as true, so
 * "Yes" or "yes" followed by a newline gives false.
 */
namespace DarkPatcher.Data.Core.Properties
{
    public class DataBoolProperty : DataProperty<bool>
    {
        public DataBoolProperty(DataPath parentDirectory, string path) : base(parentDirectory, path) { }

        public override string GetData()
        {
            if (Value == false)
                return "no";
            
            return "yes";
        }

        public override void SetData(string data)
        {
            base.SetData(data);

            Value = data == "yes";
        }
    }
}
