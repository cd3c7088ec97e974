using System.Collections.Generic;

namespace DarkLocalization
{
    /// <summary>
    /// Texts by key, loaded as "[KEY]" lines each followed by the key's text; shared by every
    /// status object, so access is locked.
    /// </summary>
    public class DarkLocalization
    {
        public static readonly DarkLocalization Instance = new DarkLocalization();

        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        public void LoadData(string[] data, bool keepExisting = false)
        {
            lock (_texts)
            {
                for (int i = 0; i + 1 < data.Length; i += 2)
                {
                    string key = data[i].Trim('[', ']');
                    if (keepExisting && _texts.ContainsKey(key))
                        continue;

                    _texts[key] = data[i + 1];
                }
            }
        }

        /// <summary>
        /// The key's text with {0}, {1}... filled from args; a key never loaded gives the key itself.
        /// </summary>
        public string this[string key, params object[] args]
        {
            get
            {
                string text;
                lock (_texts)
                {
                    if (!_texts.TryGetValue(key, out text))
                        return key;
                }

                return string.Format(text, args);
            }
        }
    }
}
