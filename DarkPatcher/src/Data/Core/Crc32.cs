using System;
using System.IO;

namespace DarkPatcher.Data.Core
{
    public class Crc32CalculationFailed : Exception
    {
        public Crc32CalculationFailed(Exception innerException) : base("Crc32 calculation failed", innerException) { }
    }

    /// <summary>
    /// CRC32 of a file as lowercase hex, two characters per byte, so a 4-byte hash gives 8
    /// characters.
    /// </summary>
    public static class Crc32
    {
        public static string Calculate(FileStream fs)
        {
            try
            {
                DamienG.Security.Cryptography.Crc32 crc32 = new DamienG.Security.Cryptography.Crc32();
                string hash = String.Empty;

                foreach (byte b in crc32.ComputeHash(fs))
                    hash += b.ToString("x2").ToLower();

                // The stream is closed here, so callers must not reuse it; on an exception it is
                // closed too.
                fs.Close();

                return hash;
            }
            catch (Exception e)
            {
                if (fs != null)
                    fs.Close();
                throw new Crc32CalculationFailed(e);
            }
        }

        /// <summary>
        /// Opens the file only for reading, letting others read and write it; Calculate closes it.
        /// </summary>
        public static string Calculate(string fname)
        {
            return Calculate(File.Open(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        /// <summary>
        /// Plain ordinal comparison, so a stored value in uppercase never matches.
        /// </summary>
        public static bool Compare(string crc, string fname)
        {
            return crc == Calculate(fname);
        }
    }
}
