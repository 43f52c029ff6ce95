/*
 * Drives Zipper through ProcessData and its ZipProgress and ZipCompleted events; the Zip helper
 * collects progress, waits up to 30 seconds for completion and returns the reported path. The
 * tests expect several paths to be packed into one archive in a shared folder under the data
 * directory, with a repeat run getting a name numbered " (1)". Paths that cannot all be zipped
 * should raise no completion, and one plain file should be handed back unchanged.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using FileDirect.ViewModels.SupportClasses;
using Ionic.Zip;
using Xunit;

namespace FileDirect.Tests
{
    public class ZipperTests
    {
        private static readonly string SharedFolder = Path.Combine(Constants.DEFAULT_DATA_DIRECTORY, "shared");

        private static string Zip(string[] files, ConcurrentBag<double> progress)
        {
            var zipper = new Zipper();
            string completed = null;
            var done = new ManualResetEventSlim();
            // A thread-safe bag and a wait handle let both events arrive on a thread other than
            // the test's.
            zipper.ZipProgress += args => progress.Add(args.Percentage);
            zipper.ZipCompleted += path =>
            {
                completed = path;
                done.Set();
            };
            zipper.ProcessData(files);
            Assert.True(done.Wait(30000));
            return completed;
        }

        [Fact]
        public void SeveralPathsGoIntoOneNumberedArchive()
        {
            // Archives from earlier runs are deleted, so the first name is the plain
            // multiFiles.zip rather than a numbered one.
            if (Directory.Exists(SharedFolder))
                foreach (var earlier in Directory.GetFiles(SharedFolder, "multiFiles*.zip"))
                    File.Delete(earlier);
            var input = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            var folder = input.CreateSubdirectory("photos");
            File.WriteAllText(Path.Combine(folder.FullName, "a.txt"), "a");
            var plainFile = Path.Combine(input.FullName, "b.txt");
            File.WriteAllText(plainFile, "b");
            var files = new[] {folder.FullName, plainFile};
            var progress = new ConcurrentBag<double>();

            var first = Zip(files, progress);

            Assert.Equal(Path.Combine(SharedFolder, "multiFiles.zip"), first);
            using (var archive = ZipFile.Read(first))
            {
                Assert.Equal("a", new StreamReader(archive["photos/a.txt"].OpenReader()).ReadToEnd());
                Assert.Contains(archive.Entries, entry => entry.FileName.EndsWith("b.txt"));
            }
            // The largest progress value must be 1.0, so Percentage is expected as a fraction
            // rather than 0 to 100.
            Assert.Equal(1.0, progress.Max());
            Assert.Equal(Path.Combine(SharedFolder, "multiFiles (1).zip"), Zip(files, progress));
        }

        [Fact]
        public void SeveralPathsThatCannotBeZippedGiveNoArchive()
        {
            var file = Path.GetTempFileName();
            var completed = new ManualResetEventSlim();
            var zipper = new Zipper();
            zipper.ZipCompleted += path => completed.Set();

            zipper.ProcessData(new[] {file, file + ".deleted"});

            // The second path does not exist, so no completion is expected within three seconds.
            Assert.False(completed.Wait(3000));
        }

        [Fact]
        public void OnePlainFileIsSharedAsItIs()
        {
            var file = Path.GetTempFileName();
            string completed = null;
            var zipper = new Zipper();
            zipper.ZipCompleted += path => completed = path;

            zipper.ProcessData(new[] {file});

            // There is no wait here, because completion for a single plain file is expected before
            // ProcessData returns.
            Assert.Equal(file, completed);
        }
    }
}
