/*
 * Describes the client-side install folder: a root holding a version file, and a download tree
 * split into current, patch, temp and temp_patched folders. GetFileData keeps one FileData per
 * name, so repeated lookups share the same property objects and their Read state. Each FileData
 * maps one application file to its installed copy, its version marker, its downloaded full copy
 * and its downloaded patch files. GetState then classifies the installed copy against a
 * SourceData. Nothing is loaded here, so the version properties must be loaded with LoadLocal
 * first; otherwise GetState reports NotExisting.
 */
using System;
using System.IO;
using System.Collections.Generic;
using DarkDiff;
using DarkLogger;
using DarkPatcher.Data.Core;
using DarkPatcher.Data.Core.Properties;

namespace DarkPatcher.Data
{
    public class LocalData : DataPath
    {
        #region Public Properties

        public readonly DataStringProperty Version;
        public readonly DataPath DownloadDirectory;
        public readonly DataPath TemporaryDownloadDirectory;
        public readonly DataPath TemporaryPatchedFilesDirectory;
        public readonly DataPath CurrentDownloadDirectory;
        public readonly DataPath PatchDownloadDirectory;
        
        #endregion


        /// <summary>
        /// Cache filled by GetFileData; searched linearly, and entries are never removed.
        /// </summary>
        private readonly List<FileData> _fileDataList = new List<FileData>();


        #region Contructor

        /// <summary>
        /// The given path becomes the root segment because the parent is null, and every other path
        /// is built beneath it, for example download/current.
        /// </summary>
        public LocalData(string path) : base(null, path)
        {
            Version = new DataStringProperty(this, "app_version.txt");
            DownloadDirectory = new DataPath(this, "download");
            
            CurrentDownloadDirectory = new DataPath(DownloadDirectory, "current");
            PatchDownloadDirectory = new DataPath(DownloadDirectory, "patch");
            TemporaryDownloadDirectory = new DataPath(DownloadDirectory, "temp");
            TemporaryPatchedFilesDirectory = new DataPath(DownloadDirectory, "temp_patched");
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Matches names exactly and case-sensitively. On a miss it creates and stores a new
        /// FileData, so no name is ever rejected.
        /// </summary>
        public FileData GetFileData(string name)
        {
            foreach (FileData fileData in _fileDataList)
                if (fileData.Name == name)
                    return fileData;
            
            FileData tmpFileData = new FileData(this, name);
            _fileDataList.Add(tmpFileData);
            
            return tmpFileData;
        }

        #endregion


        public class FileData
        {
            #region Public Properties

            public readonly DataPath File;
            public readonly DataStringProperty Version;
            public readonly DataPath FileDownload;
            public readonly DataStringProperty VersionDownload;
            public readonly DataBoolProperty CurrentCompressedInfoDownload;
            public LocalData LocalData { get; private set; }
            public string Name { get; private set; }
            public readonly DataPath PatchFileDownload;
            public readonly DataPath PatchedFile;
            public readonly DataPath PatchDiffInfoDownload;
            public readonly DataStringProperty PatchVersionDownload;
            public readonly DataStringProperty PatchVersionCheckDownload;

            #endregion


            #region Public Types

            /// <summary>
            /// None means the state check itself threw an exception. The other values are
            /// GetState's results, listed in the order its checks run.
            /// </summary>
            public enum State
            {
                None,
                NotExisting,
                Outdated,
                Broken,
                Current
            }

            #endregion


            #region Constructor

            public FileData(LocalData localData, string name)
            {
                this.LocalData = localData;
                Name = name;
                // The installed file and its ".version" marker sit directly in the root. Full
                // downloads go under download/current, and patches go under download/patch.
                // Example for "game.exe": root/game.exe, root/game.exe.version and
                // download/patch/game.exe.patch.
                File = new DataPath(localData, name);
                Version = new DataStringProperty(localData, name + ".version");
                FileDownload = new DataPath(localData.CurrentDownloadDirectory, name);
                VersionDownload = new DataStringProperty(localData.CurrentDownloadDirectory, name + ".version");
                // Downloaded per-file flag stored as name + ".compressedinfo" next to the
                // downloaded full copy.
                CurrentCompressedInfoDownload = new DataBoolProperty(localData.CurrentDownloadDirectory, name + ".compressedinfo");
                PatchFileDownload = new DataPath(localData.PatchDownloadDirectory, name + ".patch");
                // The patched result is staged under download/temp_patched, not next to the
                // installed file.
                PatchedFile = new DataPath(localData.TemporaryPatchedFilesDirectory, name + ".patched");
                PatchDiffInfoDownload = new DataPath(localData.PatchDownloadDirectory, name + ".patch" + DarkDiff.FileExtensions.DiffInfo);
                PatchVersionDownload = new DataStringProperty(localData.PatchDownloadDirectory, name + ".patch.version");
                PatchVersionCheckDownload = new DataStringProperty(localData.PatchDownloadDirectory, name + ".patch.version.check");
            }

            #endregion


            #region Public Methods

            /// <summary>
            /// Deletes the installed file and its version marker, then resets Version.Read so that
            /// GetState reports NotExisting. On any I/O error it logs and returns false, possibly
            /// after the first file has already been deleted.
            /// </summary>
            public bool Delete()
            {
                try
                {
                    if (System.IO.File.Exists(File.Fullpath))
                        System.IO.File.Delete(File.Fullpath);
                    
                    if (System.IO.File.Exists(Version.Fullpath))
                        System.IO.File.Delete(Version.Fullpath);
                    
                    Version.Clear();

                    return true;
                }
                catch (Exception e)
                {
                    DebugLogger.Instance.Exception(e, true);
                    DebugLogger.Instance.Error("Failed to clear files " + File.Fullpath + " and " + Version.Fullpath, true);

                    return false;
                }
            }
            
            /// <summary>
            /// Deletes the downloaded patch, its diff info and its version file, and resets
            /// PatchVersionDownload.Read. PatchVersionCheckDownload is not touched.
            /// </summary>
            public bool DeletePatch()
            {
                try
                {
                    if (System.IO.File.Exists(PatchFileDownload.Fullpath))
                        System.IO.File.Delete(PatchFileDownload.Fullpath);
                    
                    if (System.IO.File.Exists(PatchDiffInfoDownload.Fullpath))
                        System.IO.File.Delete(PatchDiffInfoDownload.Fullpath);

                    if (System.IO.File.Exists(PatchVersionDownload.Fullpath))
                        System.IO.File.Delete(PatchVersionDownload.Fullpath);

                    PatchVersionDownload.Clear();
                    
                    return true;
                }
                catch (Exception e)
                {
                    DebugLogger.Instance.Exception(e, true);
                    DebugLogger.Instance.Error("Failed to clear files " + File.Fullpath + " and " + Version.Fullpath, true);

                    return false;
                }
            }

            /// <summary>
            /// Runs its checks in order and returns at the first failure: file present and version
            /// loaded, version string equal to the source's application version, then the optional
            /// size and CRC checks. Example: installed "1.2" against source "1.3" returns Outdated
            /// without reading size or CRC. Any exception is logged and gives None.
            /// </summary>
            public State GetState(SourceData sourceData, bool checkFileSize, bool checkCrc32)
            {
                try
                {
                    if (!System.IO.File.Exists(File.Fullpath) || !Version.Read)
                        return State.NotExisting;

                    if (Version.Value != sourceData.ApplicationVersion.Value)
                        return State.Outdated;

                    // GetVersionData and GetCurrentFileData create records on demand, so an
                    // unknown version or name does not fail here. Its helper values are simply
                    // unread, and the checks below are then skipped.
                    SourceData.VersionData versionData = sourceData.GetVersionData(sourceData.ApplicationVersion.Value);
                    SourceData.VersionData.CurrentFileData currentFileData = versionData.GetCurrentFileData(Name);

                    if (checkFileSize && currentFileData.Size.Read)
                    {
                        // FileInfo.Length.ToString gives a plain decimal number, and it must equal
                        // the helper text exactly. A 2048-byte file matches "2048", but not
                        // "2048\n".
                        if (new FileInfo(File.Fullpath).Length.ToString() != currentFileData.Size.Value)
                            return State.Broken;
                    }

                    if (checkCrc32 && currentFileData.Crc32.Read)
                    {
                        // Crc32.Compare reads the whole file and compares case-sensitively against
                        // lowercase hex, so the stored value must be lowercase too.
                        if (!Core.Crc32.Compare(currentFileData.Crc32.Value, File.Fullpath))
                            return State.Broken;
                    }

                    return State.Current;
                }
                catch (Exception e)
                {
                    DebugLogger.Instance.Exception(e, true);
                    DebugLogger.Instance.Error("Failed to get state of local file " + Name, true);

                    return State.None;
                }
            }

            #endregion
        }
    }
}
