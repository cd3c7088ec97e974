/*
 * Runs the launcher against a temporary source folder laid out as the update site and a temporary
 * local install folder. Helpers write the application-level text files and the per-version lists,
 * and PatchFromOneToTwo builds a version whose file comes from version 1's current copy plus a
 * patch. Each test then calls Run, which returns null on success or an error text, and checks the
 * installed files, version files, status and permissions. Two small shell scripts stand for the
 * application, so StartExecutable can be seen running the installed one through the marker file it
 * writes.
 */
using System;
using System.IO;
using System.Threading;
using DarkDownloader;
using DarkPatcher.Compression;
using DarkPatcher.Data.Core;
using DarkPatcher.Launcher;
using Xunit;

namespace Tests
{
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a fresh instance for each test, so both folders start empty and are
        /// deleted in Dispose.
        /// </summary>
        private readonly TempFolder _source = new TempFolder();
        private readonly TempFolder _local = new TempFolder();
        /// <summary>
        /// The scripts differ only in the word "old" or "new"; each is 46 characters long and
        /// writes its word into a marker file beside itself.
        /// </summary>
        private const string OldApp = "#!/bin/sh\necho old > \"$(dirname \"$0\")/marker\"\n";
        private const string NewApp = "#!/bin/sh\necho new > \"$(dirname \"$0\")/marker\"\n";

        public void Dispose()
        {
            // The download cap is static, so it is cleared after each test in case that test set
            // it.
            DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond = 0;
            _source.Dispose();
            _local.Dispose();
        }

        private void Application(string version, string versions, string available = "yes")
        {
            // available_versions.txt takes one version per line, as in "1\n2".
            _source.File("application_version.txt", version);
            _source.File("available_versions.txt", versions);
            _source.File("application_available.txt", available);
        }

        private void Version(string version, string required, string current = "", string previous = "", string patch = "", string compressed = "")
        {
            // Each version gets five lists; the defaults leave a list empty rather than missing,
            // because a missing list is an error case.
            _source.File(version + "/required_files.txt", required);
            _source.File(version + "/current_files.txt", current);
            _source.File(version + "/previous_version.txt", previous);
            _source.File(version + "/patch_files.txt", patch);
            _source.File(version + "/current_compressed_files.txt", compressed);
        }

        /// <summary>Version 1 has app.sh as its current; its patch, "echo old" to "echo new", leads to version 2.</summary>
        private void PatchFromOneToTwo()
        {
            Application("2", "1\n2");
            Version("1", "app.sh", "app.sh", "", "app.sh");
            _source.File("1/current/app.sh", OldApp);
            _source.File("1/patch/app.sh.patch", "new");
            _source.File("1/patch/app.sh.patch.version", "2");
            // The numbers line up with OldApp: its first 15 characters are "#!/bin/sh\necho ", the
            // 3 characters at 15 to 17 are "old" and take the patch's "new", and the 28 characters
            // from 18 reach its end at 46.
            _source.File("1/patch/app.sh.patch.diffinfo", "copy 0 15\nadd 3\ncopy 18 28\n");
            // Version 2 lists app.sh as required but has no current files, only previous version
            // 1, so installing it has to go through the patch.
            Version("2", "app.sh", "", "1");
        }

        private string Run(bool redownload = false, bool repair = false)
        {
            // A new Launcher per call means only what is on disk carries over between runs.
            return new Launcher(_source.Path, _local.Path).Run(redownload, repair);
        }

        [Fact]
        public void InstallDownloadsThePreviousCurrentAndPatchesIt()
        {
            PatchFromOneToTwo();
            var launcher = new Launcher(_source.Path, _local.Path);

            Assert.Null(launcher.Run());

            Assert.Equal(NewApp, File.ReadAllText(_local.File("app.sh")));
            Assert.Equal("2", File.ReadAllText(_local.File("app_version.txt")));
            // Both the application and the patched file record version 2.
            Assert.Equal("2", File.ReadAllText(_local.File("app.sh.version")));
            Assert.True(File.GetUnixFileMode(_local.File("app.sh")).HasFlag(UnixFileMode.UserExecute));
            Assert.Equal("Ready!", launcher.Status.Status);
        }

        [Fact]
        public void CompressedCurrentIsDownloadedAndUnpacked()
        {
            Application("1", "1");
            Version("1", "app.sh", "", "", "", "app.sh");
            Directory.CreateDirectory(_source.File("1/current_compressed"));
            // File with content writes NewApp locally only to produce the compressed copy;
            // deleting it afterward leaves unpacking as the only way app.sh can reappear.
            Compression.Compress(_local.File("app.sh", NewApp), _source.File("1/current_compressed/app.sh"));
            File.Delete(_local.File("app.sh"));

            Assert.Null(Run());

            Assert.Equal(NewApp, File.ReadAllText(_local.File("app.sh")));
        }

        [Fact]
        public void InstalledOlderVersionIsPatchedAndThenLeftAsItIs()
        {
            Application("1", "1");
            Version("1", "app.sh", "app.sh");
            _source.File("1/current/app.sh", OldApp);
            Assert.Null(Run());
            Assert.Equal(OldApp, File.ReadAllText(_local.File("app.sh")));

            PatchFromOneToTwo();
            // With version 1's current copy gone, the upgrade to NewApp can only come from
            // applying the patch to the installed file.
            File.Delete(_source.File("1/current/app.sh"));
            Assert.Null(Run());
            Assert.Equal(NewApp, File.ReadAllText(_local.File("app.sh")));

            File.Delete(_source.File("1/patch/app.sh.patch"));
            // The patch is gone too, so this run succeeding with NewApp intact shows that an
            // up-to-date file is left untouched.
            Assert.Null(Run());
            Assert.Equal(NewApp, File.ReadAllText(_local.File("app.sh")));
        }

        [Fact]
        public void RepairFetchesFilesWithAnotherCrcOrSizeAndRedownloadFetchesAgain()
        {
            Application("1", "1");
            Version("1", "app.sh", "app.sh");
            _source.File("1/current/app.sh", OldApp);
            // The helper folder holds the expected CRC-32 and byte size of the current file.
            _source.File("1/helper/app.sh.crc32", Crc32.Calculate(_source.File("1/current/app.sh")));
            _source.File("1/helper/app.sh.sz", OldApp.Length.ToString());
            Assert.Null(Run());

            // The first variant keeps the length but changes the CRC; the second adds a byte and
            // so changes the size.
            foreach (string broken in new[] { OldApp.Replace("old", "bad"), OldApp + "\n" })
            {
                File.WriteAllText(_local.File("app.sh"), broken);
                // A plain run leaves the existing file as it is, broken content included.
                Assert.Null(Run());
                Assert.Equal(broken, File.ReadAllText(_local.File("app.sh")));

                // Repair compares against the helper values and fetches the file again.
                Assert.Null(Run(false, true));
                Assert.Equal(OldApp, File.ReadAllText(_local.File("app.sh")));
            }

            File.WriteAllText(_local.File("app.sh"), OldApp.Replace("old", "bad"));
            // Redownload fetches the file again without the repair flag.
            Assert.Null(Run(true));
            Assert.Equal(OldApp, File.ReadAllText(_local.File("app.sh")));
        }

        [Fact]
        public void ErrorsAreReturnedAndShown()
        {
            PatchFromOneToTwo();
            _source.File("application_available.txt", "no");
            var launcher = new Launcher(_source.Path, _local.Path);
            Assert.Equal("Application is not available", launcher.Run());
            Assert.Equal("Application is currently not available.", launcher.Status.Status);

            _source.File("application_available.txt", "yes");
            // Removing one of version 2's lists makes loading its source data fail.
            File.Delete(_source.File("2/patch_files.txt"));
            Assert.Equal("Failed to load application version source data", Run());

            Application("1", "1");
            // A listed name that climbs out of the install folder is refused, and the check below
            // shows nothing was written there.
            Version("1", "../x", "../x");
            _source.File("1/current/../x", "outside");
            Assert.Equal("Failed to process file.", Run());
            Assert.False(File.Exists(Path.Combine(_local.Path, "../x")));
        }

        [Fact]
        public void CancelDuringACappedDownloadStopsTheRun()
        {
            Application("1", "1");
            Version("1", "big.bin", "big.bin");
            // 1000000 zero bytes under a cap of 100000 bytes per second keep the download busy for
            // about ten seconds.
            File.WriteAllBytes(_source.File("1/current/big.bin", ""), new byte[1000000]);
            var launcher = new Launcher(_source.Path, _local.Path);
            string result = null;
            DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond = 100000;
            var worker = new Thread(() => result = launcher.Run());
            worker.Start();
            // Polls for up to 1000 × 10 ms, about ten seconds, until the downloader is actually
            // moving big.bin, so the cancel lands mid-transfer.
            for (int i = 0; i < 1000 && (launcher.Status.DownloaderStatus == null || launcher.Status.DownloaderStatus.FileName != "big.bin" || !launcher.Status.DownloaderStatus.IsDownloading); i++)
                Thread.Sleep(10);

            launcher.Cancel();

            Assert.True(worker.Join(5000));
            Assert.Equal("Patcher has been canceled", result);
        }

        [Fact]
        public void StartExecutableStartsTheInstalledScript()
        {
            PatchFromOneToTwo();
            var launcher = new Launcher(_source.Path, _local.Path);
            Assert.Null(launcher.Run());

            Assert.True(launcher.StartExecutable(_local.File("app.sh")));
            // The script runs in its own process, so the test waits up to 5 s for the marker.
            for (int i = 0; i < 500 && !File.Exists(_local.File("marker")); i++)
                Thread.Sleep(10);
            Assert.Equal("new\n", File.ReadAllText(_local.File("marker")));

            Assert.False(launcher.StartExecutable(_local.File("missing.sh")));
        }

        [Fact]
        public void CompressionRoundTripsAndCrc32CompareIsExact()
        {
            File.WriteAllText(_local.File("data.txt"), NewApp);
            Compression.Compress(_local.File("data.txt"), _local.File("data.zip"));
            // Decompress replaces the archive in place, so afterward data.zip holds the original
            // text.
            Compression.Decompress(_local.File("data.zip"));
            Assert.Equal(NewApp, File.ReadAllText(_local.File("data.zip")));

            File.WriteAllText(_local.File("check.txt"), "123456789");
            // cbf43926 is the standard CRC-32 check value for the ASCII digits 123456789; the
            // uppercase form failing shows that the comparison is case-sensitive.
            Assert.True(Crc32.Compare("cbf43926", _local.File("check.txt")));
            Assert.False(Crc32.Compare("CBF43926", _local.File("check.txt")));
        }
    }
}
