/*
 * Describes the server-side release tree. The root holds files naming the latest application
 * version, whether it is available, and the list of published versions, plus one folder per
 * version. VersionData and its nested CurrentFileData and PatchData only compute paths under a
 * version folder: file lists, deploy flags, the link to the previous version, and per file the
 * full copy, compressed copy, CRC and size helpers, and patch files. As in LocalData, lookups by
 * name create and cache records on first request, so callers share their Read state.
 */
using System.Linq;
using DarkPatcher.Data.Core;
using DarkPatcher.Data.Core.Properties;

namespace DarkPatcher.Data
{
	public class SourceData : DataPath
	{
		public readonly DataStringProperty ApplicationVersion;
		public readonly DataBoolProperty IsApplicationAvailable;
		public readonly DataStringArrayProperty AvailableVersions;


		private readonly System.Collections.Generic.List<VersionData> _versionDataList = new System.Collections.Generic.List<VersionData>();


		public SourceData(string path) : base(null, path)
		{
			ApplicationVersion = new DataStringProperty(this, "application_version.txt");
			IsApplicationAvailable = new DataBoolProperty(this, "application_available.txt");
			AvailableVersions = new DataStringArrayProperty(this, "available_versions.txt");
		}


		#region Public Methods

		/// <summary>
		/// Returns false for a null or empty name, or when the list has not been loaded. Otherwise
		/// it needs an exact match with one listed line.
		/// </summary>
		public bool IsVersionAvailable(string name)
		{
			if (string.IsNullOrEmpty(name))
				return false;

			return AvailableVersions.Read && AvailableVersions.Value.Contains(name);
		}

		/// <summary>
		/// A version's folder is named by the version string itself, and records are cached by that
		/// Path.
		/// </summary>
		public VersionData GetVersionData(string name)
		{
			foreach (VersionData versionData in _versionDataList)
				if (versionData.Path == name)
					return versionData;

			VersionData tmpVersionData = new VersionData(this, name);
			_versionDataList.Add(tmpVersionData);

			return tmpVersionData;
		}

		#endregion


		/// <summary>
		/// A folder named after one version, holding its file lists, deploy flags and the current,
		/// patch, compressed and helper subfolders.
		/// </summary>
		public class VersionData : DataPath
		{
			public readonly DataStringArrayProperty CurrentFiles;
			public readonly DataStringArrayProperty CurrentCompressedFiles;
			public readonly DataStringArrayProperty PatchFiles;
			public readonly DataStringArrayProperty RequiredFiles;
			public readonly DataStringProperty PreviousVersion;
			public readonly DataBoolProperty HasCurrentBeenDeployed;
			public readonly DataBoolProperty HasCurrentCompressedBeenDeployed;
			public readonly DataBoolProperty HasPatchBeenDeployed;
			public readonly DataPath CurrentDirectory;
			public readonly DataPath PatchDirectory;
			public readonly DataPath HelperDirectory;
			public readonly DataPath CurrentCompressedDirectory;

			public SourceData SourceData { get; private set; }


			private readonly System.Collections.Generic.List<CurrentFileData> _fileDataList = new System.Collections.Generic.List<CurrentFileData>();
			private readonly System.Collections.Generic.List<PatchData> _patchDataList = new System.Collections.Generic.List<PatchData>();


			public VersionData(SourceData sourceData, string name) : base(sourceData, name)
			{
				SourceData = sourceData;

				CurrentFiles = new DataStringArrayProperty(this, "current_files.txt");
				PatchFiles = new DataStringArrayProperty(this, "patch_files.txt");
				CurrentCompressedFiles = new DataStringArrayProperty(this, "current_compressed_files.txt");
				PreviousVersion = new DataStringProperty(this, "previous_version.txt");
				RequiredFiles = new DataStringArrayProperty(this, "required_files.txt");
				HasCurrentBeenDeployed = new DataBoolProperty(this, "current_deployed.txt");
				HasCurrentCompressedBeenDeployed = new DataBoolProperty(this, "current_compressed_deployed.txt");
				HasPatchBeenDeployed = new DataBoolProperty(this, "patch_deployed.txt");
				CurrentDirectory = new DataPath(this, "current");
				PatchDirectory = new DataPath(this, "patch");
				CurrentCompressedDirectory = new DataPath(this, "current_compressed");
				HelperDirectory = new DataPath(this, "helper");
			}


			#region Public Methods
			
			/// <summary>
			/// These availability checks return false while their list is unread, even if the list
			/// file exists on disk.
			/// </summary>
			public bool IsCurrentAvailable(string fileName)
			{
				return CurrentFiles.Read && CurrentFiles.Value.Contains(fileName);
			}
			
			public bool IsPatchAvailable(string fileName)
			{
				return PatchFiles.Read && PatchFiles.Value.Contains(fileName);
			}
			
			public bool IsCompressedAvailable(string fileName)
			{
				return CurrentCompressedFiles.Read && CurrentCompressedFiles.Value.Contains(fileName);
			}
			
			/// <summary>
			/// Same create-on-miss caching as GetCurrentFileData, kept in a separate list.
			/// </summary>
			public PatchData GetPatchData(string name)
			{
				foreach (PatchData fileData in _patchDataList)
					if (fileData.Name == name)
						return fileData;

				PatchData tmpFileData = new PatchData(this, name);
				_patchDataList.Add(tmpFileData);

				return tmpFileData;
			}
			
			public CurrentFileData GetCurrentFileData(string name)
			{
				foreach (CurrentFileData fileData in _fileDataList)
					if (fileData.Name == name)
						return fileData;

				CurrentFileData tmpFileData = new CurrentFileData(this, name);
				_fileDataList.Add(tmpFileData);

				return tmpFileData;
			}

			#endregion


			public class CurrentFileData
			{
				public readonly DataStringProperty Crc32;
				public readonly DataStringProperty Size;
				public readonly DataPath File;
				public readonly DataPath CompressedFile;

				public VersionData VersionData { get; private set; }
				public string Name { get; private set; }


				public CurrentFileData(VersionData versionData, string name)
				{
					this.VersionData = versionData;
					Name = name;
					// Helper files name.crc32 and name.sz in the helper folder.
					// LocalData.FileData.GetState checks against these values when they have been
					// loaded.
					Crc32 = new DataStringProperty(versionData.HelperDirectory, name + ".crc32");
					Size = new DataStringProperty(versionData.HelperDirectory, name + ".sz");
					File = new DataPath(versionData.CurrentDirectory, name);
					// The compressed copy keeps the same file name and differs only by its folder.
					CompressedFile = new DataPath(versionData.CurrentCompressedDirectory, name);
				}
			}

			public class PatchData
			{
				public readonly DataPath Version;
				public readonly DataPath DiffInfoFile;
				public readonly DataPath File;

				public VersionData VersionData { get; private set; }
				public string Name { get; private set; }
				

				public PatchData(VersionData versionData, string name)
				{
					this.VersionData = versionData;
					Name = name;
					// Version is a plain DataPath here, so this class gives only its location, not
					// its contents.
					Version = new DataPath(versionData.PatchDirectory, name + ".patch.version");
					File = new DataPath(versionData.PatchDirectory, name + ".patch");
					// Built from File.Path ("name.patch"), so it equals name + ".patch" + the
					// DiffInfo extension. This matches the naming of
					// LocalData.FileData.PatchDiffInfoDownload.
					DiffInfoFile = new DataPath(versionData.PatchDirectory, File.Path + DarkDiff.FileExtensions.DiffInfo);
				}
			}
		}
	}
}
