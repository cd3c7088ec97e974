using System;
using System.IO;

namespace DarkDiff
{
    /// <summary>
    /// Builds a new file from an old one and a patch. The diff info beside the patch holds one
    /// operation a line: "copy &lt;offset&gt; &lt;length&gt;" takes bytes of the old file, "add &lt;length&gt;"
    /// takes the next bytes of the patch file.
    /// </summary>
    public static class DiffPatcher
    {
        public static void Patch(string filePath, string patchFilePath, string outputFilePath)
        {
            byte[] oldData = File.ReadAllBytes(filePath);
            string[] operations = File.ReadAllLines(patchFilePath + FileExtensions.DiffInfo);

            using (FileStream patchStream = File.OpenRead(patchFilePath))
            {
                using (FileStream outputStream = File.Create(outputFilePath))
                {
                    foreach (string operation in operations)
                    {
                        string[] parts = operation.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 0)
                            continue;

                        if (parts[0] == "copy" && parts.Length == 3)
                        {
                            long offset = long.Parse(parts[1]);
                            long length = long.Parse(parts[2]);
                            if (offset < 0 || length < 0 || offset + length > oldData.Length)
                                throw new InvalidDataException("Copy range is past the end of " + filePath + ": " + operation);

                            outputStream.Write(oldData, (int)offset, (int)length);
                        }
                        else if (parts[0] == "add" && parts.Length == 2)
                        {
                            byte[] buffer = new byte[int.Parse(parts[1])];
                            patchStream.ReadExactly(buffer, 0, buffer.Length);
                            outputStream.Write(buffer, 0, buffer.Length);
                        }
                        else
                        {
                            throw new InvalidDataException("Malformed diff info line: " + operation);
                        }
                    }
                }
            }
        }
    }
}
