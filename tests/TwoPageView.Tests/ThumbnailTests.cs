/*
 * Tests thumbnail creation from the folder walk down to the cache files.
 * BackgroundDirectoryIterator walks a folder and hands each file to a job, and
 * BackgroundWorkerWithProcess makes thumbnails in a child process. ThumbnailCache stores, finds
 * and rejects entries on disk. Walk is the shared driver: it starts the iterator, optionally acts
 * right after the start, then pumps messages until the completed callback records its result.
 * Cache tests work in a fresh temp folder and corrupt the cache files directly.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace TwoPageView.Tests
{
    public class ThumbnailTests
    {
        /// <summary>Walks dir with the per-file job and waits for completion.</summary>
        static RunWorkerCompletedEventArgs Walk(string dir, DoWorkEventHandler job, Action<BackgroundDirectoryIterator> afterStart = null, Action<int> progress = null)
        {
            RunWorkerCompletedEventArgs result = null;
            // The progress handler passes on only the percentage; the completed handler stores e,
            // and that non-null result is what ends the PumpUntil loop below.
            var bdi = new BackgroundDirectoryIterator(2, job, (s, e) => { if (null != progress) progress(e.ProgressPercentage); }, (s, e) => result = e);
            bdi.RunWorkerAsync(DirectoryOrZipDirInfo.Factory(dir));
            if (null != afterStart)
            {
                // Runs after RunWorkerAsync returns but before pumping, so a test can act, for
                // example cancel, while the walk is still going.
                afterStart(bdi);
            }
            TestUtil.PumpUntil(() => null != result);
            return result;
        }

        [Fact]
        public void ChildProcessesMakeThumbnailsForEveryImage()
        {
            string dir = TestUtil.NewTempDir();
            TestUtil.Image(dir, "a.png", 300, 200);
            TestUtil.Image(dir, "b.png", 100, 400);
            TestUtil.Image(dir, "c.png", 50, 50);
            File.WriteAllText(Path.Combine(dir, "d.txt"), "not an image");
            var up = new UserPreference();
            up.ThumbnailSize = 80;
            var thumbs = new ConcurrentDictionary<string, Tuple<Size, Size>>();
            int jobsEnded = 0;
            int maxProgress = 0;
            var result = Walk(dir, (s, e) =>
            {
                var arg = (BackgroundDirectoryIterator.DoWorkOnOneFileArg)e.Argument;
                Size original;
                // The sender is cast to BackgroundWorkerWithProcess, so each job is handed such a
                // worker; a null bitmap means no thumbnail, as for d.txt.
                Bitmap bm = ((BackgroundWorkerWithProcess)s).ThumbnailCreate(arg.fi.FullName, up, out original);
                if (null != bm)
                {
                    thumbs[arg.fi.Name] = Tuple.Create(bm.Size, original);
                }
                Thread.Sleep(50);
                // Interlocked because jobs may run on more than one thread at once.
                Interlocked.Increment(ref jobsEnded);
            }, null, p => maxProgress = Math.Max(maxProgress, p));

            // All four files, the text file included, get a job call, but only the three PNGs
            // produce thumbnails.
            Assert.Equal(4, jobsEnded);
            Assert.False(result.Cancelled);
            Assert.Equal(100, maxProgress);
            Assert.Equal(3, thumbs.Count);
            // Thumbnails fit an 80 box and keep their aspect: 300x200 scales by 80/300 to 80x53.3,
            // stored as 53; 100x400 scales by 80/400 to 20x80; the 50x50 image is enlarged to
            // 80x80, so small images are scaled up too.
            Assert.Equal(Tuple.Create(new Size(80, 53), new Size(300, 200)), thumbs["a.png"]);
            Assert.Equal(Tuple.Create(new Size(20, 80), new Size(100, 400)), thumbs["b.png"]);
            Assert.Equal(Tuple.Create(new Size(80, 80), new Size(50, 50)), thumbs["c.png"]);
        }

        [Fact]
        public void PortraitImageAskedWithRotation90ComesBackLandscape()
        {
            string path = TestUtil.Image(TestUtil.NewTempDir(), "p.png", 100, 400);
            var up = new UserPreference();
            up.ThumbnailSize = 80;
            // With this mode the portrait 100x400 image comes back rotated: the thumbnail is 80x20
            // and the reported original is 400x100, both in landscape orientation.
            up.PageViewModeSelectionProperty = PageViewModeSelection.Always1PageHorizontal;
            using (var worker = new BackgroundWorkerWithProcess())
            {
                worker.ChildProcessStart();
                Size original;
                Bitmap bm = worker.ThumbnailCreate(path, up, out original);
                Assert.Equal(new Size(80, 20), bm.Size);
                Assert.Equal(new Size(400, 100), original);
            }
        }

        [Fact]
        public void TextFileGetsNoThumbnailAndTheSameChildAnswersTheNextRequest()
        {
            string dir = TestUtil.NewTempDir();
            string text = Path.Combine(dir, "note.txt");
            File.WriteAllText(text, "not an image");
            string image = TestUtil.Image(dir, "a.png", 40, 30);
            var up = new UserPreference();
            using (var worker = new BackgroundWorkerWithProcess())
            {
                worker.ChildProcessStart();
                // Reads the private process field so it can be compared after both requests: the
                // same Process object, still running, shows that a non-image request did not make
                // the worker replace its child.
                Process child = TestUtil.Field<Process>(worker, "process");
                Size original;
                Assert.Null(worker.ThumbnailCreate(text, up, out original));
                Assert.NotNull(worker.ThumbnailCreate(image, up, out original));
                Assert.Same(child, TestUtil.Field<Process>(worker, "process"));
                Assert.False(child.HasExited);
            }
        }

        [Fact]
        public void CancelFromUIThreadStopsTheWalk()
        {
            string dir = TestUtil.NewTempDir();
            for (int i = 0; i < 20; i++)
            {
                File.WriteAllText(Path.Combine(dir, i + ".txt"), "x");
            }
            int jobs = 0;
            // Each job takes 200 ms and the cancel comes after 300 ms, so 20 files cannot all be
            // processed first; the 1 to 10 range allows for jobs already started when the cancel
            // arrives.
            var result = Walk(dir, (s, e) => { Interlocked.Increment(ref jobs); Thread.Sleep(200); },
                bdi => { Thread.Sleep(300); bdi.CancelFromUIThread(true); });
            Assert.True(result.Cancelled);
            Assert.InRange(jobs, 1, 10);
        }

        /// <summary>A new cache in dir with an 8x6 thumbnail of a file of 123 bytes.</summary>
        static ThumbnailCache CacheWithOneEntry(string dir, string image, DateTime date)
        {
            // Loaded from dir before Add, so the entry is stored under dir, where a second cache
            // instance reads it back.
            var cache = new ThumbnailCache();
            cache.LoadFromFile(dir);
            // The date and length 123 are the file's identity that Find compares; the 8x6 bitmap
            // and 80x60 original size are what the tests read back.
            cache.Add(image, new ThumbnailCacheEntry(date, 123, new Bitmap(8, 6), new Size(80, 60)));
            return cache;
        }

        [Fact]
        public void ThumbnailCacheKeepsFindsAndRefusesEntries()
        {
            string dir = TestUtil.NewTempDir();
            string image = Path.Combine(dir, "images", "a.png");
            var date = new DateTime(2020, 1, 2, 3, 4, 5);
            CacheWithOneEntry(dir, image, date);

            var loaded = new ThumbnailCache();
            loaded.LoadFromFile(dir);
            ThumbnailCacheEntry entry = loaded.Find(image, date, 123);
            Assert.Equal(new Size(8, 6), entry.ThumbnailBitmap.Size);
            Assert.Equal(new Size(80, 60), entry.OriginalWH);
            Assert.Equal(1, loaded.NumberOfImageFilesInFolder(Path.Combine(dir, "images")));
            // A date one second later or a length of 124 both miss, so any change to the file
            // makes its cached thumbnail unusable.
            Assert.Null(loaded.Find(image, date.AddSeconds(1), 123));
            Assert.Null(loaded.Find(image, date, 124));

            // Re-adding the same path with length 124 makes the new entry findable and counts the
            // earlier one as too old.
            loaded.Add(image, new ThumbnailCacheEntry(date, 124, new Bitmap(8, 6), new Size(80, 60)));
            Assert.Equal(1, loaded.TooOldEntryNumber);
            Assert.NotNull(loaded.Find(image, date, 124));

            // A path under the extraction prefix; after this Add the count is 1, and FileInit
            // below resets it to 0 and forgets every entry.
            loaded.Add(DirectoryOrZipDirInfo.PrefixOfTmpFolderPath() + "x.png", new ThumbnailCacheEntry(date, 1, new Bitmap(8, 6), new Size(8, 6)));
            Assert.Equal(1, loaded.CacheFileNumber);

            loaded.FileInit();
            Assert.Equal(0, loaded.CacheFileNumber);
            Assert.Null(loaded.Find(image, date, 124));
        }

        [Fact]
        public void DamagedCacheFilesAreStartedAnew()
        {
            string dir = TestUtil.NewTempDir();
            string image = Path.Combine(dir, "images", "a.png");
            var date = new DateTime(2020, 1, 2, 3, 4, 5);
            ThumbnailCache cache = CacheWithOneEntry(dir, image, date);
            // dir plus ImageFileName is the cache's image file, opened only to overwrite four
            // bytes in place.
            using (var file = new FileStream(dir + ThumbnailCache.ImageFileName, FileMode.Open, FileAccess.Write))
            {
                // the entry's image length, after the version, time, size and original width and height
                file.Seek(4 + 8 + 8 + 4 + 4, SeekOrigin.Begin);
                // Zeroing the stored image length leaves an entry whose image cannot be read back.
                file.Write(new byte[4], 0, 4);
            }
            // Find runs on a separate task with a 10 second limit, so a hang while reading the
            // damaged file fails the test instead of blocking it; the expected outcome is no entry
            // and an emptied cache.
            var find = Task.Run(() => cache.Find(image, date, 123));
            Assert.True(find.Wait(10000), "Find hung");
            Assert.Null(find.Result);
            Assert.Equal(0, cache.CacheFileNumber);

            // Appends an index line whose field after the path separator is "x", to check that
            // loading a damaged index also starts with an empty cache.
            File.AppendAllText(dir + ThumbnailCache.IndexFileName, image + Path.PathSeparator + "x" + Environment.NewLine);
            var loaded = new ThumbnailCache();
            Assert.True(Task.Run(() => loaded.LoadFromFile(dir)).Wait(10000), "LoadFromFile hung");
            Assert.Equal(0, loaded.CacheFileNumber);
        }
    }
}
