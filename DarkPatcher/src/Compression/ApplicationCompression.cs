/*
 * Packs a single file into a one-entry zip archive with SharpZipLib, and unpacks such an archive
 * back over its own path. Compress streams the source file through a ZipOutputStream into a newly
 * created output file. Decompress reads only the first entry into a temporary file next to the
 * archive, then deletes the archive and moves the temporary file to the archive's path. Each
 * method turns any failure into its own exception type, which carries the file names involved.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace DarkPatcher.Compression
{
    public class CompressionFailedException : Exception
    {
        public CompressionFailedException(string fileName, string outputFile, Exception innerException) : base(String.Concat("Failed to compress file ", fileName, " to ", outputFile), innerException) { }
    }

    public class DecompressionFailedException : Exception
    {
        public DecompressionFailedException(string fileName, Exception innerException) : base(String.Concat("Failed to decompress file ", fileName), innerException) { }
    }

    public static class Compression
    {
        /// <summary>
        /// Shared copy buffer size; each loop pass moves at most 1024 bytes.
        /// </summary>
        private const int BufferSize = 1024;

        public static void Compress(string filePath, string outputFilePath)
        {
            try
            {
                FileInfo fileToCompress = new FileInfo(filePath);

                using (FileStream fsIn = fileToCompress.OpenRead())
                {
                    // File.Create truncates an output file that already exists.
                    using (FileStream fsOut = File.Create(outputFilePath))
                    {
                        using (ZipOutputStream zipStream = new ZipOutputStream(fsOut))
                        {
                            byte[] buffer = new byte[BufferSize];
                            // The entry is named after the source file without its directory, so
                            // the archive holds one flat entry.
                            ZipEntry entry = new ZipEntry(Path.GetFileName(filePath));
                            zipStream.PutNextEntry(entry);
                            int size;
                            // Read returns 0 at end of stream, and the last Write with size 0
                            // writes nothing, so the test can come after the write. Example: a
                            // 2500-byte file is read as 1024, 1024, 452, then 0.
                            do
                            {
                                size = fsIn.Read(buffer, 0, buffer.Length);
                                zipStream.Write(buffer, 0, size);
                            } while (size > 0);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                throw new CompressionFailedException(filePath, outputFilePath, e);
            }
        }

        public static void Decompress(string filePath)
        {
            try
            {
                FileInfo fileToDecompress = new FileInfo(filePath);
                // The temporary file sits beside the archive, so the later move stays in the same
                // folder.
                string tmpFile = fileToDecompress.FullName + "._decompress_temp";
                
                using (FileStream fs = fileToDecompress.OpenRead())
                {
                    using (ZipInputStream zipStream = new ZipInputStream(fs))
                    {
                        // Only the first entry is positioned and read, so any further entries in
                        // the archive are ignored.
                        zipStream.GetNextEntry();
                        using (FileStream fsOut = File.Create(tmpFile))
                        {
                            byte[] buffer = new byte[BufferSize];
                            int size;
                            do
                            {
                                // On a ZipInputStream, Read stops at the end of the current entry,
                                // which ends the loop.
                                size = zipStream.Read(buffer, 0, buffer.Length);
                                fsOut.Write(buffer, 0, size);
                            } while (size > 0);
                        }
                    }
                }

                // The archive is deleted only after the using blocks have closed both streams. If
                // Delete or Move throws, this method leaves the temporary file in place.
                File.Delete(filePath);
                File.Move(tmpFile, filePath);
                
            }
            catch (Exception e)
            {
                throw new DecompressionFailedException(filePath, e);
            }
        }


    }
}
