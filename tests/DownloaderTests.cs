/*
 * Exercises the downloader end to end against a LoopbackServer that serves files from a temporary
 * remote folder and writes into a temporary local folder. Each test seeds remote files, calls
 * Download directly or through DownloadCapped, then checks the written bytes, the returned text
 * (null on success) and the downloader's Status. Capped runs set MaximumBytesPerSecond on the
 * static settings object rather than on the downloader, and Dispose puts it back to 0 after each
 * test. Some tests also read the Range headers the server recorded to see where a resume started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DarkDownloader;
using Xunit;

namespace Tests
{
    public class DownloaderTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so these folders and the downloader
        /// are fresh per test and are removed in Dispose.
        /// </summary>
        private readonly TempFolder _remote = new TempFolder();
        private readonly TempFolder _local = new TempFolder();
        private readonly DarkDownloader.DarkDownloader _downloader = new DarkDownloader.DarkDownloader();

        public void Dispose()
        {
            // The cap is static state, so it is reset here; a test that fails mid-download would
            // otherwise leave its cap in place for later tests.
            DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond = 0;
            _remote.Dispose();
            _local.Dispose();
        }

        private byte[] Remote(string name, int size)
        {
            var data = new byte[size];
            // Seeding with the size makes the content repeatable for a given length while still
            // differing between sizes.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(_remote.File(name), data);
            return data;
        }

        /// <summary>Runs the download under a cap on another thread, sampling its status until it ends.</summary>
        private string DownloadCapped(string source, string destination, int bytesPerSecond, List<string> statuses, List<float> speeds)
        {
            // The cap is set before the thread starts so the whole transfer runs under it.
            DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond = bytesPerSecond;
            string result = null;
            var worker = new Thread(() => result = _downloader.Download(source, destination));
            worker.Start();
            // Join with a 10 ms timeout doubles as the sampling interval; the loop stops as soon
            // as the worker ends, and result is read only after that.
            while (!worker.Join(10))
            {
                // Each sample is "<status> <progress>", so the progress can later be cut off after
                // the last space.
                statuses.Add(_downloader.Status.Status + " " + _downloader.Status.Progress);
                speeds.Add(_downloader.Status.DownloadSpeed);
            }
            return result;
        }

        [Fact]
        public void FreshDownloadIsByteEqualAndFinished()
        {
            byte[] data = Remote("file.bin", 70000);
            using (var server = new LoopbackServer(_remote.Path))
            {
                // The "sub" folder does not exist yet, so success here also shows Download
                // creating the destination's directory.
                Assert.Null(_downloader.Download(server.Url + "file.bin", _local.File("sub/file.bin")));
            }

            Assert.Equal(data, File.ReadAllBytes(_local.File("sub/file.bin")));
            Assert.Equal("Finished download for file.bin.", _downloader.Status.Status);
            Assert.Equal(1f, _downloader.Status.Progress);
        }

        [Fact]
        public void PartialFileIsResumedWithARangeAndItsSpeedCountsOnlyNewBytes()
        {
            byte[] data = Remote("big.bin", 300000);
            File.WriteAllBytes(_local.File("big.bin"), data[..200000]);
            var statuses = new List<string>();
            var speeds = new List<float>();
            using (var server = new LoopbackServer(_remote.Path))
            {
                // With 100000 bytes left and a cap of 50000 bytes per second, the resume takes
                // about two seconds, which gives many 10 ms samples.
                Assert.Null(DownloadCapped(server.Url + "big.bin", _local.File("big.bin"), 50000, statuses, speeds));
                Assert.Contains("bytes=200000-", server.Ranges);
            }

            Assert.Equal(data, File.ReadAllBytes(_local.File("big.bin")));
            Assert.Contains(statuses, s => s.StartsWith("Resuming download for big.bin."));
            Assert.Contains(speeds, s => s > 0);
            // The bound is 50000 / 1024 * 1.5, about 73.2, so speed is compared in units of 1024
            // bytes; a speed that counted the 200000 bytes already on disk as downloaded would
            // overshoot it.
            Assert.All(speeds, s => Assert.True(s < 50000 / 1024f * 1.5f, "speed " + s));
        }

        [Fact]
        public void PartialFileOverTwoGiBIsResumedFromItsLength()
        {
            // 1L << 31 is 2147483648, one past int.MaxValue, so a resume offset held in an int
            // could not reach it.
            const long part = 1L << 31;
            byte[] tail = Remote("tail.bin", 16);
            using (var remote = File.Create(_remote.File("huge.bin")))
            {
                // SetLength leaves a zero-filled head of part bytes; writing the 16-byte tail
                // after it makes the remote file part + 16 bytes long.
                remote.SetLength(part);
                remote.Seek(part, SeekOrigin.Begin);
                remote.Write(tail);
            }
            // The local copy is exactly that zero head, so the download should request only the 16
            // missing bytes.
            using (var local = File.Create(_local.File("huge.bin")))
                local.SetLength(part);

            using (var server = new LoopbackServer(_remote.Path))
            {
                Assert.Null(_downloader.Download(server.Url + "huge.bin", _local.File("huge.bin")));
                Assert.Contains("bytes=" + part + "-", server.Ranges);
            }

            using (var local = File.OpenRead(_local.File("huge.bin")))
            {
                var end = new byte[32];
                // The 32 bytes read straddle the boundary: 16 zeros from the kept head, followed
                // by the 16 new bytes.
                local.Seek(part - 16, SeekOrigin.Begin);
                Assert.Equal(32, local.Read(end, 0, 32));
                Assert.Equal(new byte[16].Concat(tail), end);
                Assert.Equal(part + 16, local.Length);
            }
        }

        [Fact]
        public void ServerIgnoringTheRangeRestartsTheDownload()
        {
            byte[] data = Remote("big.bin", 300000);
            File.WriteAllBytes(_local.File("big.bin"), data[..100000]);
            // With honourRange false the server records the Range header but sends the whole
            // 300000 bytes; appending them to the 100000 local bytes would give 400000, so the
            // byte-equal check shows the file was rewritten.
            using (var server = new LoopbackServer(_remote.Path, false))
            {
                Assert.Null(_downloader.Download(server.Url + "big.bin", _local.File("big.bin")));
                Assert.NotEmpty(server.Ranges);
            }

            Assert.Equal(data, File.ReadAllBytes(_local.File("big.bin")));
        }

        [Fact]
        public void LocalFileLargerThanTheRemoteRestartsAndIsNotResumed()
        {
            byte[] data = Remote("big.bin", 300000);
            // A 400000-byte local file cannot be a prefix of the 300000-byte remote one.
            File.WriteAllBytes(_local.File("big.bin"), new byte[400000]);
            var statuses = new List<string>();
            using (var server = new LoopbackServer(_remote.Path))
            {
                // A 150000-byte cap stretches the 300000-byte transfer to about two seconds, so
                // the start status gets sampled.
                Assert.Null(DownloadCapped(server.Url + "big.bin", _local.File("big.bin"), 150000, statuses, new List<float>()));
            }

            Assert.Equal(data, File.ReadAllBytes(_local.File("big.bin")));
            Assert.Contains(statuses, s => s.StartsWith("Starting download for big.bin."));
            Assert.DoesNotContain(statuses, s => s.StartsWith("Resuming"));
            // Progress is parsed from the text after the last space and must stay at or below 1,
            // even though the stale local file was longer than the remote one.
            Assert.All(statuses, s => Assert.True(float.Parse(s.Substring(s.LastIndexOf(' '))) <= 1f, s));
        }

        [Fact]
        public void LocalPathAndFileUrlSourcesAreDownloaded()
        {
            byte[] data = Remote("file.bin", 5000);

            Assert.Null(_downloader.Download(_remote.File("file.bin"), _local.File("a.bin")));
            Assert.Null(_downloader.Download(new Uri(_remote.File("file.bin")).AbsoluteUri, _local.File("b.bin")));

            Assert.Equal(data, File.ReadAllBytes(_local.File("a.bin")));
            Assert.Equal(data, File.ReadAllBytes(_local.File("b.bin")));
        }

        [Fact]
        public void ErrorsAreReturnedAsText()
        {
            Remote("file.bin", 100);
            using (var server = new LoopbackServer(_remote.Path))
            {
                // The bare destination "file.bin" has no directory part, and Download reports that
                // as this text instead of throwing.
                Assert.Equal("Cannot create directory for download destination path", _downloader.Download(server.Url + "file.bin", "file.bin"));

                // The server answers 404 for the missing file; that failure comes back as this
                // generic text and sets HasFailed.
                Assert.Equal("Exception has occured", _downloader.Download(server.Url + "missing.bin", _local.File("missing.bin")));
                Assert.True(_downloader.Status.HasFailed);
            }
        }

        [Fact]
        public void CappedDownloadRefusesASecondOneAndIsCanceled()
        {
            Remote("big.bin", 1000000);
            // 1000000 bytes at 100000 bytes per second take about ten seconds, so the download is
            // still running when the second call and the cancel arrive.
            DarkDownloaderSettings.CurrentSettings.MaximumBytesPerSecond = 100000;
            using (var server = new LoopbackServer(_remote.Path))
            {
                string result = null;
                var worker = new Thread(() => result = _downloader.Download(server.Url + "big.bin", _local.File("big.bin")));
                worker.Start();
                // A non-null Status marks that the first download has begun, so the second call
                // meets a busy downloader.
                while (_downloader.Status.Status == null)
                    Thread.Sleep(10);

                Assert.Equal("Downloader is already working", _downloader.Download(server.Url + "big.bin", _local.File("other.bin")));
                _downloader.Cancel();
                Assert.True(worker.Join(5000));

                Assert.Equal("Download has been canceled", result);
                Assert.Equal("Failed download for big.bin.", _downloader.Status.Status);
            }
        }
    }
}
