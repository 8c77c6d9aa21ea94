/*
 * Checks the copy helpers of Manager on files made inside a RunFolder.
 */
using System;
using System.IO;
using Xunit;

namespace MelreLia
{
    public class ManagerTests
    {
        [Fact]
        public void Copies_overwrite_keep_extra_files_and_carry_timestamps()
        {
            using (var run = new RunFolder())
            {
                // A fixed, old write time shows whether the copy carries the source's timestamp
                // rather than the copy time.
                var stamp = new DateTime(2020, 1, 2, 3, 4, 5);
                string a = run.Make("source/a.txt", "new");
                string b = run.Make("source/sub/b.txt", "b");
                File.SetLastWriteTime(a, stamp);
                File.SetLastWriteTime(b, stamp);
                run.Make("target/a.txt", "old");
                run.Make("target/extra.txt");

                Manager.CopyFilesRecursively(Path.Combine(run.Path, "source"), Path.Combine(run.Path, "target"));
                Assert.Equal("new", File.ReadAllText("target/a.txt"));
                Assert.Equal("b", File.ReadAllText("target/sub/b.txt"));
                Assert.Equal(stamp, File.GetLastWriteTime("target/sub/b.txt"));
                // extra.txt has no source counterpart, so the copy merges into the target and
                // deletes nothing.
                Assert.True(File.Exists("target/extra.txt"));

                // The target folder "new" does not exist yet, so the copy must create it.
                Manager.CopyFilesRecursively(Path.Combine(run.Path, "source/sub"), Path.Combine(run.Path, "new"));
                Assert.Equal("b", File.ReadAllText("new/b.txt"));

                run.Make("source/c.txt", "old");
                // The renamed copy lands beside the source file and replaces the existing c.txt.
                Manager.CopyAndRenameFile(a, "c.txt");
                Assert.Equal("new", File.ReadAllText("source/c.txt"));
                Assert.Equal(stamp, File.GetLastWriteTime("source/c.txt"));
            }
        }
    }
}
