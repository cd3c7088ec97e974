/*
 * Runs one update that brings every file required by the source's application version up to that
 * version, moving metadata and file contents from a source location into a local directory. Run
 * loads the source-wide properties, then for each required file ProcessFile loops on the file's
 * local state. It calls PatchFile to apply a downloaded diff when the local version lists a patch,
 * and CurrentFile to download a whole copy otherwise. Each step returns null on success or an
 * error message, and CheckError turns that message into a bool while logging it. Source properties
 * are downloaded once and then kept on their objects, LauncherStatus is updated as the run goes,
 * and Cancel sets a flag that Run checks after each file.
 */
using DarkDownloader;
using DarkLocalization;
using DarkLogger;
using DarkNet20.System.Diagnostics;
using DarkPatcher.Compression;
using DarkDiff;
using System;
using System.Linq;
using DarkPath;
using System.IO;

namespace DarkPatcher.Launcher
{
	public class Launcher
	{
		/// <summary>
		/// Shared with callers so they can poll progress, status text and the final outcome while
		/// Run executes.
		/// </summary>
		public readonly LauncherStatus Status;

		private readonly Data.SourceData _sourceData;
		private readonly Data.LocalData _localData;
		/// <summary>
		/// Root that every local file path must stay inside; ProcessFile checks each required file
		/// against it before touching it.
		/// </summary>
		private readonly string _localPath;

		/// <summary>
		/// Version recorded after the last successful Run; it is loaded from local storage on first
		/// read and persisted immediately on set.
		/// </summary>
		public string DownloadedVersion
		{
			get
			{
				if (!_localData.Version.Read)
					LoadLocalProperty(_localData.Version);
				return _localData.Version.Value;
			}
			private set
			{
				_localData.Version.SetData(value);
				SaveLocalProperty(_localData.Version);
			}
		}

		private readonly DarkDownloader.DarkDownloader _downloader = new DarkDownloader.DarkDownloader();

		public Launcher(string source, string local)
		{
			DebugLogger.Instance.SeparateRegion("Initialization");
			DebugLogger.Instance.Log("Initialized with source : " + source + " , local : " + local);

			Status = new LauncherStatus();

			_sourceData = new Data.SourceData(source);
			_localData = new Data.LocalData(local);
			_localPath = local;
		}

		/// <summary>
		/// Compares full paths case-insensitively after appending a separator to the base, so a
		/// directory named app does not accept a path inside app2. An empty or null directory means
		/// the current directory.
		/// </summary>
		private static bool IsInsideDirectory(string path, string directory)
		{
			var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;

			return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		~Launcher()
		{
			DebugLogger.Instance.SeparateRegion("Closing");
		}

		/// <summary>
		/// Only sets the cancel flag and stops the active download; Run notices the flag after the
		/// current file or through the failing download, and CheckCancel then reports the cancel.
		/// </summary>
		public void Cancel()
		{
			DebugLogger.Instance.Log("Patcher has been canceled");

			Status.OnCancel();

			if (_downloader != null)
				_downloader.Cancel();
		}

		/// <summary>
		/// Returns false instead of throwing when the process cannot be started; the exception is
		/// logged.
		/// </summary>
		public bool StartExecutable(string exePath)
		{
			try
			{
				DebugLogger.Instance.Log("Starting executable at " + exePath);

				Process.StartApplication(exePath);
			}
			catch (Exception e)
			{
				DebugLogger.Instance.Exception(e);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Finishes the run on the status object and picks the message: a cancel overrides the
		/// given error code, otherwise the run is marked failed and the code is returned unchanged.
		/// </summary>
		private string CheckCancel(string errorCode)
		{
			if (Status.IsCanceled)
			{
				Status.OnEnd(false, false, true);
				return "Patcher has been canceled";
			}

			Status.OnEnd(false, true , false);
			return errorCode;
		}

		/// <summary>
		/// Turns the null-or-message convention into a bool: null or empty means success and
		/// returns false. A message returns true and is logged as a warning when the run was
		/// canceled, since failures then are expected, or as an error otherwise.
		/// </summary>
		public bool CheckError(string error)
		{
			if (string.IsNullOrEmpty(error))
				return false;

			if (Status.IsCanceled)
				DebugLogger.Instance.Warning(error);
			else
				DebugLogger.Instance.Error(error);

			return true;
		}

		/// <summary>
		/// Returns null on success or an error message; redownload deletes each local file first,
		/// and repair is passed to the local state check and loads source checksum and size data.
		/// </summary>
		public string Run(bool redownload = false , bool repair = false)
		{
			try
			{
				if (Status.IsRunning)
					return "Patcher is already running";

				// Resets all status flags and progress before any work, so a second Run starts
				// from a clean state.
				Status.OnInitialize(_downloader.Status);

				DebugLogger.Instance.SeparateRegion("Running patcher(redownload - " + redownload + ", repair - " + repair);

				DebugLogger.Instance.Log("Loading application information");
				if (CheckError(LoadSourceData()))
					return CheckCancel("Failed to load source data");

				// Must precede the availability check so that OnEnd, called through CheckCancel,
				// shows the not-available text.
				Status.OnBegin(_sourceData.IsApplicationAvailable.Value);

				if (!_sourceData.IsApplicationAvailable.Value)
					return CheckCancel("Application is not available");

				var appVersion = _sourceData.GetVersionData(_sourceData.ApplicationVersion.Value);

				if (CheckError(LoadSourceVersionData(appVersion)))
					return CheckCancel("Failed to load application version source data");

				if (!appVersion.RequiredFiles.Read)
					return CheckCancel("Application version required files are not available");

				for (var j = 0; j < appVersion.RequiredFiles.Value.Length; j++)
				{
					var requiredFileName = appVersion.RequiredFiles.Value[j];
					
					DebugLogger.Instance.SeparateRegion("Processing " + requiredFileName);
				
					// Progress is set to the index over the total before the file is processed,
					// e.g. the third of four files shows 0.5.
					Status.OnBeginProcessingFile(j , appVersion.RequiredFiles.Value.Length, requiredFileName);

					if (CheckError(ProcessFile(requiredFileName , redownload, repair, appVersion)))
						return CheckCancel("Failed to process file.");

					// Checked after each file so a cancel that did not make ProcessFile fail still
					// stops the run before the next file.
					if (Status.IsCanceled)
						return CheckCancel(null);
				}

				// Recorded only after every required file succeeded; any early return leaves the
				// previous DownloadedVersion in place.
				DownloadedVersion = appVersion.Path;

				DebugLogger.Instance.Log("Patcher has succeed");

				Status.OnEnd(true,false,false);
			}
			catch (Exception e)
			{
				DebugLogger.Instance.Exception(e);
				return "Exception has occured";
			}

			return null;
		}

		/// <summary>
		/// Brings one local file to the application version's state. It first deletes local data
		/// whose version is unreadable or no longer offered by the source, then loops until
		/// GetState reports Current.
		/// </summary>
		private string ProcessFile(string fileName, bool redownload, bool repair, Data.SourceData.VersionData sourceApplicationVersionData)
		{
			try
			{
				var localFileData = _localData.GetFileData(fileName);

				// Rejects file names that resolve outside the local root, for example through
				// parent-directory segments.
				if (!IsInsideDirectory(localFileData.File.Fullpath, _localPath))
					return "File " + fileName + " is outside of the local directory";

				if (CheckError(LoadLocalFileData(localFileData)))
					return "Failed to load local file data";

				// A local file without a readable version cannot be patched, so its data is
				// removed and the loop below will download it whole.
				if (!localFileData.Version.Read)
				{
					DebugLogger.Instance.Log("Cannot read local file version - deleting file");
					if (!localFileData.Delete())
						return "Failed to delete local file data";
				}
				else
				{
					if (!_sourceData.AvailableVersions.Value.Contains(localFileData.Version.Value))
					{
						DebugLogger.Instance.Log("Local file version is not available - deleting file");
						if (!localFileData.Delete())
							return "Failed to delete local file data";
					}
				}

				// We need to load source application version file data in order for repairing files.
				if (repair)
					if (CheckError(LoadSourceFileData(sourceApplicationVersionData.GetCurrentFileData(fileName))))
						return "Failed to load application version file data";

				if (redownload)
				{
					if (!localFileData.Delete())
						return "Failed to delete previous local files";
				}

				// Set once a whole current copy has been downloaded; after that, a Broken state or
				// an Outdated state with no patch ends with an error instead of deleting and
				// downloading again forever.
				var isPatching = false;
				while (true)
				{
					// The repair flag is passed for both of the extra arguments.
					var state = localFileData.GetState(_sourceData , repair , repair);
					if (state == Data.LocalData.FileData.State.Current)
						break;

					// A break inside a case leaves only the switch, so each handled state loops
					// back to GetState. For example, a file at version 1.0 patched to 1.1 is
					// checked again and patched to 1.2 if that patch exists.
					switch (state)
					{
						case Data.LocalData.FileData.State.None:
							return "Failed to get local file state";
						case Data.LocalData.FileData.State.Outdated:
							{
								DebugLogger.Instance.Log("Patching file");
								var localVersionSourceData = _sourceData.GetVersionData(localFileData.Version.Value);

								if (CheckError(LoadSourceVersionData(localVersionSourceData)))
									return "Failed to load local file version source data";

								// Patching needs the file listed in PatchFiles of the file's
								// current local version, not of the application version.
								if (localVersionSourceData.PatchFiles.Read && localVersionSourceData.PatchFiles.Value.Any((f) => f == fileName))
								{
									// Lets update
									if (!CheckError(PatchFile(localFileData)))
										break;

									return "Failed to patch file";
								}

								// No patch was available for some reason(or patch is missing)
								// Lets download last current version for file to fix it - but first ... lets delete local files
								if (!isPatching)
								{
									// Deleting makes the next GetState return NotExisting, which
									// downloads a whole current copy.
									DebugLogger.Instance.Warning("Unavailable to find patch from version " + localFileData.Version.Value + ". Deleting local files in order to download last available current");

									if (!localFileData.Delete())
										return "Failed to delete local files";

									break;
								}

								return "Unable to find patching route";
							}
						// After a successful download the loop checks again, and the downloaded
						// copy may still be Outdated and then go through patches.
						case Data.LocalData.FileData.State.NotExisting:
							// Download newest current available.
							if (CheckError(CurrentFile(localFileData, sourceApplicationVersionData)))
								return "Failed to get current file";

							isPatching = true;

							break;
						// A broken file is deleted and downloaded again, but only if no whole copy
						// was downloaded yet in this call.
						case Data.LocalData.FileData.State.Broken:
						{
							if (isPatching)
								return "Unable to find healthy patching route";

							if (!localFileData.Delete())
								return "Failed to delete local files";
							break;
						}
					}
				}

				// Allow all users full access
				DebugLogger.Instance.Log("Setting all permissions.");
				// Runs only after the loop ends with the Current state.
				DarkNet20.System.IO.File.SetAllPermissions(localFileData.File.Fullpath);
			}
			catch (Exception e)
			{
				DebugLogger.Instance.Exception(e);
				return "Exception has occured";
			}

			return null; 
		}

		/// <summary>
		/// Downloads a whole copy of one file, plain or compressed, from the newest version that
		/// offers it, resuming only a leftover download that matches. It then decompresses, moves
		/// the copy into place and records its version.
		/// </summary>
		private string CurrentFile(Data.LocalData.FileData localFileData, Data.SourceData.VersionData sourceApplicationVersionData)
		{
			try
			{
				DebugLogger.Instance.Log("Searching for last available current");

				// First lets try to download latest one from the latest version we have!
				var version = sourceApplicationVersionData;
				// Walks back through PreviousVersion from the application version, stopping when a
				// version offers the file or the chain ends or leaves the available versions.
				while (!version.IsCurrentAvailable(localFileData.Name) && !version.IsCompressedAvailable(localFileData.Name))
				{
					if (!(version.PreviousVersion.Read && _sourceData.IsVersionAvailable(version.PreviousVersion.Value)))
						break;

					version = _sourceData.GetVersionData(version.PreviousVersion.Value);

					if (CheckError(LoadSourceVersionData(version)))
						return "Failed to load source version data";
				}

				// If we failed then lets search for it in all available versions!
				if ((!version.IsCurrentAvailable(localFileData.Name) && !version.IsCompressedAvailable(localFileData.Name)) || !_sourceData.IsVersionAvailable(version.Path))
				{
					// Fallback scan in the order of AvailableVersions; if nothing matches, version
					// is left at the last one examined, which the check below then rejects.
					foreach (var versionName in _sourceData.AvailableVersions.Value)
					{
						version = _sourceData.GetVersionData(versionName);

						if (CheckError(LoadSourceVersionData(version)))
							return "Failed to load source version data";

						if (version.CurrentFiles.Read && version.CurrentFiles.Value.Contains(localFileData.Name))
						{
							break;
						}
					}

					if ((!version.IsCurrentAvailable(localFileData.Name) && !version.IsCompressedAvailable(localFileData.Name)) || !_sourceData.IsVersionAvailable(version.Path))
						return "Unable to find version with available current file " + localFileData.Name;
				}

				DebugLogger.Instance.Log("Downloading current version (" + version.Path + ")");

				// The file data is taken from the version found above, which can differ from the
				// application version.
				var currentFileData = version.GetCurrentFileData(localFileData.Name);

				// Currently we have version with current - lets download it
				var isCompressed = version.IsCompressedAvailable(localFileData.Name);
				if (isCompressed)
					DebugLogger.Instance.Log("Compression is available - downloading compressed data");

				DebugLogger.Instance.Log("Preparing directories for file download");

				Directory.CreateDirectory(Path.GetDirectoryName(localFileData.File.Fullpath));
				Directory.CreateDirectory(Path.GetDirectoryName(localFileData.FileDownload.Fullpath));

				// A leftover download is kept only when the temporary file exists and its recorded
				// version and compressed flag both match this download; otherwise the file and
				// both markers are removed.
				if(!File.Exists(localFileData.FileDownload.Fullpath) ||
					!localFileData.VersionDownload.Read || localFileData.VersionDownload.Value != version.Path ||
					!localFileData.CurrentCompressedInfoDownload.Read || localFileData.CurrentCompressedInfoDownload.Value != isCompressed)
				{
					DebugLogger.Instance.Log("Deleting progress of previous download" + (localFileData.VersionDownload.Read ? ("for version " + localFileData.VersionDownload.Value) : ""));
					
					if(File.Exists(localFileData.FileDownload.Fullpath))
						File.Delete(localFileData.FileDownload.Fullpath);

					if(File.Exists(localFileData.VersionDownload.Fullpath))
						File.Delete(localFileData.VersionDownload.Fullpath);

					if(File.Exists(localFileData.CurrentCompressedInfoDownload.Fullpath))
						File.Delete(localFileData.CurrentCompressedInfoDownload.Fullpath);
				}

				// Markers are written before the download starts, so a later call can tell whether
				// an interrupted download belongs to the same version and format.
				DebugLogger.Instance.Log("Marking download with current source data");
				// Set current meta data for download
				localFileData.CurrentCompressedInfoDownload.SetData( isCompressed ? "yes" : "no");
				SaveLocalProperty(localFileData.CurrentCompressedInfoDownload);

				localFileData.VersionDownload.SetData(version.Path);
				SaveLocalProperty(localFileData.VersionDownload);

				DebugLogger.Instance.Log("Starting download");

				// The compressed path is chosen when the version offers a compressed copy, even if
				// a plain copy also exists.
				if (CheckError(_downloader.Download(isCompressed ? currentFileData.CompressedFile.Fullpath : currentFileData.File.Fullpath, localFileData.FileDownload.Fullpath)))
					return "Failed to download current file for version " + version.Path;

				if (isCompressed)
				{
					DebugLogger.Instance.Log("Decompressing downloaded file");
					// Decompression works on the download path itself, so the move below always
					// takes the decompressed file.
					Compression.Compression.Decompress(localFileData.FileDownload.Fullpath);
				}

				DebugLogger.Instance.Log("Moving downloaded file to " + localFileData.File.Fullpath);

				// File.Move throws when the destination exists, so the old file is removed first.
				if (File.Exists(localFileData.File.Fullpath))
					File.Delete(localFileData.File.Fullpath);

				File.Move(localFileData.FileDownload.Fullpath, localFileData.File.Fullpath);

				DebugLogger.Instance.Log("Setting file version to " + version.Path);
				// The version is written only after the move, so a failure before this point
				// leaves the older version recorded.
				localFileData.Version.SetData(version.Path);
				SaveLocalProperty(localFileData.Version);
			}
			catch (Exception e)
			{
				DebugLogger.Instance.Exception(e);
				return "Exception has occured";
			}

			return null;
		}

		/// <summary>
		/// Applies one patch step to the local file. It downloads the patch's version marker,
		/// reuses or clears earlier patch downloads, downloads diff info and patch, writes the
		/// patched output beside the file, swaps it in and records the new version.
		/// </summary>
		private string PatchFile(Data.LocalData.FileData localFileData)
		{
			try
			{
				if (CheckError(LoadLocalFileData(localFileData)))
					return "Failed to load local file data";

				if(!localFileData.Version.Read)
					return "Cannot read local file version";

				var localVersionSourceData = _sourceData.GetVersionData(localFileData.Version.Value);

				if (CheckError(LoadSourceVersionData(localVersionSourceData)))
					return "Failed to load source version data";

				if (!localVersionSourceData.IsPatchAvailable(localFileData.Name))
					return "Patch is not available";

				var localVersionPatchSourceData = localVersionSourceData.GetPatchData(localFileData.Name);

				// The freshly downloaded marker is compared below with the marker saved by an
				// earlier attempt.
				if (CheckError(this._downloader.Download(localVersionPatchSourceData.Version.Fullpath, localFileData.PatchVersionCheckDownload.Fullpath, true, true)))
					return "Failed to download patch version";

				localFileData.PatchVersionCheckDownload.LoadLocal();
				localFileData.PatchVersionDownload.LoadLocal();

				Directory.CreateDirectory(Path.GetDirectoryName(localFileData.File.Fullpath));
				Directory.CreateDirectory(Path.GetDirectoryName(localFileData.PatchFileDownload.Fullpath));

				// Earlier patch downloads are reused only if the patch file and diff info exist
				// and the saved marker equals the fresh one; otherwise all patch data is cleared.
				if (!File.Exists(localFileData.PatchFileDownload.Fullpath) ||
					!File.Exists(localFileData.PatchDiffInfoDownload.Fullpath) ||
					!localFileData.PatchVersionDownload.Read ||
					localFileData.PatchVersionCheckDownload.Value != localFileData.PatchVersionDownload.Value)
				{
					DebugLogger.Instance.Log("Deleting progress of previous patch download");

					if (!localFileData.DeletePatch())
						return "Failed to clear patch data";
				}

				DebugLogger.Instance.Log("Marking download with version.");

				// Mark download according to latest patch
				localFileData.PatchVersionDownload.SetData(localFileData.PatchVersionCheckDownload.Value);
				localFileData.PatchVersionDownload.SaveLocal();

				// Downloaded before the patch file, even though only the patch file is passed to
				// DiffPatcher below.
				if (CheckError(this._downloader.Download(localVersionPatchSourceData.DiffInfoFile.Fullpath, localFileData.PatchDiffInfoDownload.Fullpath, true, true)))
					return "Failed to download diff info";

				if (CheckError(this._downloader.Download(localVersionPatchSourceData.File.Fullpath, localFileData.PatchFileDownload.Fullpath)))
					return "Failed to download patch file";

				DebugLogger.Instance.Log("Patching file " + localFileData.File.Fullpath + " to " + localFileData.PatchedFile.Fullpath);
				var patchedFileDirectory = Path.GetDirectoryName(localFileData.PatchedFile.Fullpath);

				if (string.IsNullOrEmpty(patchedFileDirectory))
					return "Failed to create patched file directory";

				Directory.CreateDirectory(patchedFileDirectory);

				// Reads the old file and the patch and writes a separate output file, so the old
				// file stays intact if patching throws.
				DiffPatcher.Patch(localFileData.File.Fullpath, localFileData.PatchFileDownload.Fullpath , localFileData.PatchedFile.Fullpath);

				DebugLogger.Instance.Log("Moving patched file");

				if(File.Exists(localFileData.File.Fullpath))
					File.Delete(localFileData.File.Fullpath);

				File.Move(localFileData.PatchedFile.Fullpath, localFileData.File.Fullpath);

				// The local version becomes the version named by the patch marker, which moves
				// ProcessFile's loop one step forward.
				localFileData.Version.SetData(localFileData.PatchVersionDownload.Value);
				localFileData.Version.SaveLocal();
			}
			catch (Exception e)
			{
				DebugLogger.Instance.Exception(e);
				return "Exception has occured";
			}

			return null;
		}

		/// <summary>
		/// Loads the five local properties of one file and returns a single message if any load
		/// fails.
		/// </summary>
		private string LoadLocalFileData(Data.LocalData.FileData localFileData)
		{
			if(!CheckError(LoadLocalProperty(localFileData.Version)) && 
				!CheckError(LoadLocalProperty(localFileData.VersionDownload)) &&
				!CheckError(LoadLocalProperty(localFileData.CurrentCompressedInfoDownload)) &
				!CheckError(LoadLocalProperty(localFileData.PatchVersionDownload)) &&
				!CheckError(LoadLocalProperty(localFileData.PatchVersionCheckDownload)))
				return null;

			return "Failed to load local file data for " + localFileData.Name;
		}

		/// <summary>
		/// Wraps SaveLocal so an exception becomes a logged message instead of stopping the caller.
		/// </summary>
		private string SaveLocalProperty<T>(Data.Core.DataProperty<T> property)
		{
			try
			{
				property.SaveLocal();
			}
			catch (Exception e)
			{
				DebugLogger.Instance.Exception(e);
				return "Exception has occured";
			}

			return null;
		}

		/// <summary>
		/// Same wrapper for LoadLocal.
		/// </summary>
		private string LoadLocalProperty<T>(Data.Core.DataProperty<T> property)
		{
			try
			{
				property.LoadLocal();
			}
			catch (Exception e)
			{
				DebugLogger.Instance.Exception(e);
				return "Exception has occured";
			}

			return null;
		}

		/// <summary>
		/// Loads the Crc32 and Size source properties of one file; the &amp;&amp; chain stops at
		/// the first failure.
		/// </summary>
		private string LoadSourceFileData(Data.SourceData.VersionData.CurrentFileData sourceFileData)
		{
			if(!CheckError(LoadSourceProperty(sourceFileData.Crc32)) && !CheckError(LoadSourceProperty(sourceFileData.Size)))
				return null;

			return "Failed to load source version file data for " + sourceFileData.Name;
		}

		/// <summary>
		/// Succeeds only for a version listed in AvailableVersions, which must already be read. It
		/// then loads five properties in order and stops at the first failure.
		/// </summary>
		private string LoadSourceVersionData(Data.SourceData.VersionData sourceVersionData)
		{
			if (_sourceData.AvailableVersions.Read && _sourceData.AvailableVersions.Value.Contains(sourceVersionData.Path)
			    && !CheckError(LoadSourceProperty(sourceVersionData.CurrentFiles))
			    && !CheckError(LoadSourceProperty(sourceVersionData.CurrentCompressedFiles))
			    && !CheckError(LoadSourceProperty(sourceVersionData.PatchFiles))
			    && !CheckError(LoadSourceProperty(sourceVersionData.RequiredFiles))
			    && !CheckError(LoadSourceProperty(sourceVersionData.PreviousVersion)))
				return null;

			return "Failed to load source version data for " + sourceVersionData.Path;
		}

		/// <summary>
		/// Besides loading the three properties, it requires each to be read afterwards, so Run can
		/// use their values without further checks.
		/// </summary>
		private string LoadSourceData()
		{
			if(!CheckError(LoadSourceProperty(_sourceData.ApplicationVersion)) && 
				!CheckError(LoadSourceProperty(_sourceData.AvailableVersions)) &&
				!CheckError(LoadSourceProperty(_sourceData.IsApplicationAvailable)) &&
				_sourceData.ApplicationVersion.Read && _sourceData.IsApplicationAvailable.Read && _sourceData.AvailableVersions.Read)
				return null;

			return "Failed to load source data";
		}

		/// <summary>
		/// A property already read is left as it is, so repeated calls cost no downloads. Otherwise
		/// its source file is downloaded into the temporary directory at the same relative path it
		/// has under the source root, and the text becomes its data.
		/// </summary>
		private string LoadSourceProperty<T>(Data.Core.DataProperty<T> property)
		{
			try
			{
				if (!property.Read)
				{
					var downloadFile = DarkPath.DarkPath.CombinePath(_localData.TemporaryDownloadDirectory.Fullpath , DarkPath.DarkPath.MakePathRelativeTo(property.Fullpath, _sourceData.Fullpath));

					// Rejects relative paths that would climb out of the temporary download
					// directory.
					if (!IsInsideDirectory(downloadFile, _localData.TemporaryDownloadDirectory.Fullpath))
						return "Property download path is outside of the temporary download directory: " + downloadFile;

					var directory = Path.GetDirectoryName(downloadFile);

					if (string.IsNullOrEmpty(directory))
						return "Unable to create directory for file download to " + downloadFile;

					Directory.CreateDirectory(directory);

					if (CheckError(_downloader.Download(property.Fullpath, downloadFile, true, true)))
						return "Cannot download property data file";

					// The whole file text is given to SetData, which handles parsing into the
					// property's type.
					property.SetData(File.ReadAllText(downloadFile));
				}
			}
			catch (Exception e)
			{
				DebugLogger.Instance.Exception(e);
				return "Exception has occured";
			}

			return null;
		}
	}
}
