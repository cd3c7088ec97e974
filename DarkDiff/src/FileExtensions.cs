/*
 * Holds the suffix that DiffPatcher adds to a patch path to find its diff info.
 */
namespace DarkDiff
{
    public static class FileExtensions
    {
        public const string DiffInfo = ".diffinfo";
    }
}
