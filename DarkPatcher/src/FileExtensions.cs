/*
 * Holds the file-name suffixes used for version, checksum, size, patch and patch-version companion
 * files.
 */
namespace DarkPatcher
{
	public static class FileExtensions
	{
		public const string Version = ".version";
		public const string Crc32 = ".crc32";
		public const string Size = ".sz";
		public const string Patch = ".patch";
		public const string PatchVersion = ".patch.version";
	}
}
