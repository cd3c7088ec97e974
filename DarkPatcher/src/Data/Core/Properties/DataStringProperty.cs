/*
 * Stores a string as the whole file text, unchanged in both directions. GetData returns null when
 * no value has been set.
 */
namespace DarkPatcher.Data.Core.Properties
{
    public class DataStringProperty : DataProperty<string>
    {
        public DataStringProperty(DataPath parentDirectory, string path) : base(parentDirectory, path) { }
        
        public override void SetData(string data)
        {
            base.SetData(data);
            
            Value = data;
        }
        
        public override string GetData()
        {
            return Value;
        }
    }
}
