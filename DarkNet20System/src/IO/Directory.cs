/*
 * Copies a directory tree recursively and reports progress along the way. The first overload
 * counts every file under the source in one pass. The recursive overload then creates each
 * destination folder, copies that folder's files and descends into its subfolders. A file counter
 * is shared by reference, so the progress fraction rises across the whole tree.
 */
using System;
using System.IO;
using DarkNet20.System;

namespace DarkNet20.System.IO
{
    public static class Directory
    {
        #region Methods
        // Copy wrapper that doesn't need to track the current file
        public static void Copy(string sourcePath, string destinationPath, Action<string, float> onProgress = null)
        {
            if(String.IsNullOrWhiteSpace(sourcePath) || String.IsNullOrWhiteSpace(destinationPath))
            {
                return;
            }

            var sourceDirectory = new DirectoryInfo(sourcePath);

            // Starting at 0
            var currentFile = 0;
            if(onProgress != null)
            {
                onProgress(null, 0);
            }
            // The fraction passed for each file is the number of files copied so far over this
            // total. For example, with 4 files the reports are 0, 0, 0.25, 0.5, 0.75 and then 1.
            Copy(sourcePath, destinationPath, sourceDirectory.GetFiles("*", SearchOption.AllDirectories).Length, ref currentFile, onProgress);
            if(onProgress != null)
            {
                onProgress(null, 1);
            }
        }

        public static void Copy(string sourcePath, string destinationPath, int totalFilesAmount, ref int currentFile, Action<string, float> onProgress = null)
        {
            if(String.IsNullOrWhiteSpace(sourcePath) || String.IsNullOrWhiteSpace(destinationPath))
            {
                return;
            }

            // Create folder if it does not exist
            global::System.IO.Directory.CreateDirectory(destinationPath);

            // Get folder info
            var source = new DirectoryInfo(sourcePath);

            // Copy files
            foreach(var file in source.GetFiles())
            {
                if(onProgress != null)
                {
                    // Progress is reported before the counter is incremented, so the fraction
                    // shows the share already finished, not including this file.
                    onProgress(file.FullName, (float)currentFile / totalFilesAmount);
                }

                currentFile++;
                // This File.Copy overload throws if the target file already exists, which leaves
                // the copy partly done.
                global::System.IO.File.Copy(file.FullName, Path.Combine(destinationPath, file.Name));
            }

            // Copy sub folders
            foreach(var directory in source.GetDirectories())
            {
                // Passing currentFile by ref lets files in subfolders keep advancing the same
                // counter used for the fraction.
                Copy(directory.FullName, Path.Combine(destinationPath, directory.Name), totalFilesAmount, ref currentFile, onProgress);
            }
        }
        #endregion
    }
}
