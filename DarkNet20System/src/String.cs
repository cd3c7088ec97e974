/*
 * Extension helpers for blank checks. A string counts as blank when it is null, empty or all
 * whitespace. An array counts as blank when it is null, empty or holds only blank strings.
 */
using System;
using System.Linq;

namespace DarkNet20.System
{
    public static class String
    {
        #region Methods
        public static bool IsNullOrWhiteSpace(this string str)
        {
            return (string.IsNullOrEmpty(str) || str.All(Char.IsWhiteSpace));
        }

        public static bool IsNullOrWhiteSpace(this string[] strArray)
        {
            if(strArray == null || strArray.Length == 0)
            {
                return true;
            }

            for(int i = 0; i < strArray.Length; i++)
            {
                // Null elements are allowed here because the extension is a static call. For
                // example, {null, " ", "a"} returns false at "a".
                if(!strArray[i].IsNullOrWhiteSpace())
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
