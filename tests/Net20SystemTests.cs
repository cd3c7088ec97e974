/*
 * Checks the small platform helpers: OS detection, recursive directory copy with a progress
 * callback, setting full Unix permissions, starting a script, finding an assembly's folder and the
 * IsNullOrWhiteSpace extensions. The file-system tests work inside a TempFolder and check their
 * results with the standard System.IO types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DarkNet20.System;
using Xunit;
using Directory = DarkNet20.System.IO.Directory;

namespace Tests
{
    public class Net20SystemTests
    {
        [Fact]
        public void PlatformIsLinuxHere()
        {
            // The expected value is Linux, so these tests assume a Linux host.
            Assert.Equal(DarkNet20.System.PlatformID.Linux, OS.Platform);
        }

        [Fact]
        public void DirectoryCopyCopiesTheTreeAndReportsProgressBeforeEachFile()
        {
            using (var folder = new TempFolder())
            {
                foreach (var name in new[] { "src/a.txt", "src/b.txt", "src/c.txt", "src/sub/d.txt" })
                    folder.File(name, name);
                var files = new List<string>();
                var progresses = new List<float>();

                // The callback receives a file path and a fraction.
                Directory.Copy(folder.File("src"), folder.File("dst"), (file, progress) => { files.Add(Path.GetFileName(file)); progresses.Add(progress); });

                Assert.Equal("src/sub/d.txt", File.ReadAllText(folder.File("dst/sub/d.txt")));
                // For four files the callback fires first with no file and 0, then before each
                // file with 0, 0.25, 0.5 and 0.75, and last with no file and 1.
                Assert.Equal(new[] { 0, 0, 0.25f, 0.5f, 0.75f, 1 }, progresses);
                // The three top-level files may come in any order, so they are sorted before
                // comparing; d.txt from the subfolder follows them.
                Assert.Equal(new[] { null, "a.txt", "b.txt", "c.txt", "d.txt", null }, files.Take(1).Concat(files.Skip(1).Take(3).OrderBy(f => f)).Concat(files.Skip(4)));
                // Copying onto the existing dst throws instead of merging.
                Assert.Throws<IOException>(() => Directory.Copy(folder.File("src"), folder.File("dst")));

                // A blank destination or an empty source is ignored without an exception, and
                // nothing is created.
                Directory.Copy(folder.File("src"), " ");
                Directory.Copy("", folder.File("blank"));
                Assert.False(System.IO.Directory.Exists(folder.File("blank")));
            }
        }

        [Fact]
        public void SetAllPermissionsGivesMode777AndThrowsForAMissingFile()
        {
            using (var folder = new TempFolder())
            {
                string path = folder.File("f.sh", "x");
                File.SetUnixFileMode(path, UnixFileMode.UserRead);

                DarkNet20.System.IO.File.SetAllPermissions(path);

                // 0x1FF is octal 777: read, write and execute for owner, group and others, with no
                // other mode bits.
                Assert.Equal((UnixFileMode)0x1FF, File.GetUnixFileMode(path));
                Assert.ThrowsAny<Exception>(() => DarkNet20.System.IO.File.SetAllPermissions(folder.File("missing")));
            }
        }

        [Fact]
        public void StartApplicationRunsAScript()
        {
            using (var folder = new TempFolder())
            {
                string script = folder.File("run.sh", "#!/bin/sh\necho started > \"$(dirname \"$0\")/marker\"\n");
                File.SetUnixFileMode(script, (UnixFileMode)0x1ED);

                DarkNet20.System.Diagnostics.Process.StartApplication(script).WaitForExit();

                Assert.Equal("started\n", File.ReadAllText(folder.File("marker")));
            }
        }

        [Fact]
        public void AssemblyDirectoryIsTheAssemblysFolderAndEmptyForNull()
        {
            var assembly = typeof(OS).Assembly;

            Assert.Equal(Path.GetDirectoryName(assembly.Location), DarkNet20.System.IO.AssemblyDirectory.Get(assembly));
            Assert.Equal(string.Empty, DarkNet20.System.IO.AssemblyDirectory.Get(null));

            using (var folder = new TempFolder())
            {
                // The folder name holds '#', a space and "%41", characters that a URI-based lookup
                // would change, so the returned directory must match the raw path.
                string copy = folder.File("a#b %41/copy.dll", "");
                File.Copy(assembly.Location, copy, true);
                // A collectible context lets the copied assembly be unloaded before the folder is
                // deleted.
                var context = new System.Runtime.Loader.AssemblyLoadContext(null, true);

                Assert.Equal(Path.GetDirectoryName(copy), DarkNet20.System.IO.AssemblyDirectory.Get(context.LoadFromAssemblyPath(copy)));
                context.Unload();
            }
        }

        [Fact]
        public void IsNullOrWhiteSpaceForStringsAndArrays()
        {
            Assert.True("".IsNullOrWhiteSpace());
            Assert.True(" \t\n".IsNullOrWhiteSpace());
            Assert.False(" a ".IsNullOrWhiteSpace());

            Assert.True(((string[])null).IsNullOrWhiteSpace());
            Assert.True(new string[0].IsNullOrWhiteSpace());
            // An array counts as blank when it is null, empty, or holds only null or blank
            // strings.
            Assert.True(new[] { "", " ", null }.IsNullOrWhiteSpace());
            Assert.False(new[] { " ", "a" }.IsNullOrWhiteSpace());
        }
    }
}
