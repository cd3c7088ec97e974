using System.IO;
using Xunit;

namespace Tests
{
    public class DarkLibrariesTests
    {
        [Fact]
        public void DarkPathJoinsUrlsAndLocalPathsWithOneSeparator()
        {
            Assert.Equal("http://host/app/v1/x.txt", DarkPath.DarkPath.CombinePath("http://host/app", "v1/x.txt"));
            // A trailing slash on the base and a leading slash on the part collapse to one
            // separator. This holds for URLs and local paths alike, and an empty base returns the
            // part unchanged.
            Assert.Equal("http://host/app/v1", DarkPath.DarkPath.CombinePath("http://host/app/", "/v1"));
            Assert.Equal("/tmp/local/app_version.txt", DarkPath.DarkPath.CombinePath("/tmp/local", "app_version.txt"));
            Assert.Equal("x.txt", DarkPath.DarkPath.CombinePath("", "x.txt"));
        }

        [Fact]
        public void DarkPathMakesPathsRelativeOnlyUnderTheBase()
        {
            Assert.Equal("v1/x.txt", DarkPath.DarkPath.MakePathRelativeTo("http://host/app/v1/x.txt", "http://host/app"));
            Assert.Equal("v1/x.txt", DarkPath.DarkPath.MakePathRelativeTo("/src/v1/x.txt", "/src/"));
            Assert.Equal("/other/x.txt", DarkPath.DarkPath.MakePathRelativeTo("/other/x.txt", "/src"));
            // "/src2" begins with the text "/src" but is not under it, so it stays absolute. A
            // base only matches when a separator follows it.
            Assert.Equal("/src2/x.txt", DarkPath.DarkPath.MakePathRelativeTo("/src2/x.txt", "/src"));
        }

        [Fact]
        public void DarkLocalizationFillsPairsKeepsExistingAndGivesMissingKeys()
        {
            var localization = DarkLocalization.DarkLocalization.Instance;
            // Lines alternate between "[KEY]" and its text. Extra indexer arguments fill {0}, {1}
            // in order.
            localization.LoadData(new[] { "[LIB-TEST-A]", "File {0} of {1}", "[LIB-TEST-B]", "Bee" });
            Assert.Equal("File 2 of 3", localization["LIB-TEST-A", 2, 3]);

            // With true, keys already loaded keep their value. Without it, a later load overwrites
            // them.
            localization.LoadData(new[] { "[LIB-TEST-B]", "Other" }, true);
            Assert.Equal("Bee", localization["LIB-TEST-B"]);
            localization.LoadData(new[] { "[LIB-TEST-B]", "Other" });
            Assert.Equal("Other", localization["LIB-TEST-B"]);

            // An unknown key comes back as the key itself instead of failing.
            Assert.Equal("LIB-TEST-NEVER-LOADED", localization["LIB-TEST-NEVER-LOADED"]);
        }

        [Fact]
        public void DarkDiffCopiesFromTheOldFileAndAddsFromThePatch()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("old.txt"), "Hello old world");
                File.WriteAllText(folder.File("p.patch"), "new ");
                // The old file holds "Hello " at offsets 0-5, "old " at 6-9 and "world" at 10-14.
                // So "copy 0 6" keeps "Hello ", "add 4" takes "new " from the patch, and "copy 10
                // 5" keeps "world".
                File.WriteAllText(folder.File("p.patch" + DarkDiff.FileExtensions.DiffInfo), "copy 0 6\nadd 4\ncopy 10 5\n");

                DarkDiff.DiffPatcher.Patch(folder.File("old.txt"), folder.File("p.patch"), folder.File("out.txt"));

                Assert.Equal("Hello new world", File.ReadAllText(folder.File("out.txt")));
            }
        }

        /// <summary>
        /// The old file is 15 bytes and the patch 4. "copy 10 20" would read to offset 30 and "add
        /// 99" asks for more than the patch holds. An unknown verb or a missing count must throw as
        /// well.
        /// </summary>
        [Theory]
        [InlineData("move 0 1")]
        [InlineData("copy 0")]
        [InlineData("copy 10 20")]
        [InlineData("add 99")]
        public void DarkDiffRefusesMalformedLinesAndRangesPastTheEnd(string operation)
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("old.txt"), "Hello old world");
                File.WriteAllText(folder.File("p.patch"), "new ");
                File.WriteAllText(folder.File("p.patch" + DarkDiff.FileExtensions.DiffInfo), operation);

                Assert.ThrowsAny<System.Exception>(() => DarkDiff.DiffPatcher.Patch(folder.File("old.txt"), folder.File("p.patch"), folder.File("out.txt")));
            }
        }

        [Fact]
        public void Crc32OfTheCheckStringIsTheStandardValue()
        {
            using (var folder = new TempFolder())
            {
                File.WriteAllText(folder.File("check.txt"), "123456789");

                // "123456789" is the customary CRC-32 check input. The result is lowercase hex.
                Assert.Equal("cbf43926", DarkPatcher.Data.Core.Crc32.Calculate(folder.File("check.txt")));
            }
        }
    }
}
