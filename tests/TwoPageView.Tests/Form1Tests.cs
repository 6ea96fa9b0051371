/*
 * Drives the main window on real folders made in temp folders and checks what it shows: thumbnail
 * tiles, folder tree labels with image counts, reuse of the thumbnail cache on a second start,
 * painting after a folder switch, the cache settings dialog and cache moves, dropped files,
 * recursive background cache creation and its stop, and folder sorting. Most tests call
 * TestUtil.Settings on the temp folder before starting the form, then wait for background work by
 * polling conditions with TestUtil.PumpUntil.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TwoPageView.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// Passes the arguments to the Form1 constructor and shows the window, so tests can act on
        /// it at once.
        /// </summary>
        static Form1 Start(params string[] args)
        {
            var form = new Form1(args);
            form.Show();
            return form;
        }

        static int Tiles(Form1 form)
        {
            // One tile control per thumbnail, so the count equals the number of images shown.
            return TestUtil.Find<FlowLayoutPanel>(form, "flowLayoutPanelThumbnails").Controls.Count;
        }

        static TreeNode Root(Form1 form)
        {
            return TestUtil.Find<TreeView>(form, "treeView1").Nodes[0];
        }

        [Fact]
        public void OpenedFolderShowsTilesAndSubfolderAndUsesTheCacheNextTime()
        {
            string dir = TestUtil.NewTempDir();
            TestUtil.Settings(dir);
            string images = Path.Combine(dir, "images");
            // Creates b.png before a.png, so the tile tags 0 and 1 checked below follow name order
            // rather than creation order.
            TestUtil.Image(images, "b.png", 30, 20);
            TestUtil.Image(images, "a.png", 20, 30);
            TestUtil.Image(Path.Combine(images, "sub"), "c.png", 10, 10);
            // A text file sits next to the images and must not get a tile, which keeps the
            // expected count at 2.
            File.WriteAllText(Path.Combine(images, "note.txt"), "text");

            using (Form1 form = Start(images))
            {
                TestUtil.PumpUntil(() => 2 == Tiles(form));
                // The subfolder's label shows 0 even though it holds c.png.
                Assert.Equal(new[] { "sub (0)" }, Root(form).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
                Assert.Equal(images, form.SelectedDirInfo.FullName);
                var tiles = TestUtil.Find<FlowLayoutPanel>(form, "flowLayoutPanelThumbnails").Controls;
                // Each tile's Tag holds its position in the list, here 0 and 1.
                Assert.Equal(new object[] { 0, 1 }, tiles.Cast<Control>().Select(c => c.Tag).ToArray());
                form.Close();
            }
            using (Form1 form = Start(images))
            {
                TestUtil.PumpUntil(() => 2 == Tiles(form));
                ThumbnailCache cache = TestUtil.Field<ThumbnailCache>(form, "thumbnailCache");
                // On the second start both thumbnails must come from the cache, and the root label
                // then shows the 2 images in the folder.
                Assert.Equal(2, cache.CacheHitNumber);
                Assert.Equal("images (2)", Root(form).Text);
                form.Close();
            }
        }

        [Fact]
        public void TilesPaintedAfterAnotherFolderIsOpenedThrowNothing()
        {
            string dir = TestUtil.NewTempDir();
            TestUtil.Settings(dir);
            string first = Path.Combine(dir, "first");
            TestUtil.Image(first, "a.png", 20, 30);
            TestUtil.Image(first, "b.png", 30, 20);
            string second = Path.Combine(dir, "second");
            TestUtil.Image(second, "c.png", 20, 20);
            using (Form1 form = Start(first))
            {
                TestUtil.PumpUntil(() => 2 == Tiles(form));
                // Invalidating every tile queues paints that run while the second folder is being
                // opened.
                foreach (Control tile in TestUtil.Find<FlowLayoutPanel>(form, "flowLayoutPanelThumbnails").Controls)
                {
                    tile.Invalidate();
                }
                Exception thrown = null;
                // Exceptions thrown in the window's message loop go to
                // Application.ThreadException; the handler captures them so the test can assert
                // none happened, and it is removed before the assert so it does not outlive the
                // test.
                ThreadExceptionEventHandler handler = (s, e) => thrown = e.Exception;
                Application.ThreadException += handler;
                form.OpenPaths(new[] { second });
                TestUtil.PumpUntil(() => 1 == Tiles(form));
                Application.ThreadException -= handler;
                Assert.Null(thrown);
                form.Close();
            }
        }

        [Fact]
        public void SquareThumbnailFromTheCacheDrawsItsPixels()
        {
            string dir = TestUtil.NewTempDir();
            TestUtil.Settings(dir);
            string images = Path.Combine(dir, "images");
            TestUtil.Image(images, "a.png", 10, 10);
            // Run 0 draws a thumbnail made fresh, run 1 one read from the cache, as the
            // CacheHitNumber check against run shows.
            for (int run = 0; run < 2; run++)
            {
                using (Form1 form = Start(images))
                {
                    TestUtil.PumpUntil(() => 1 == Tiles(form));
                    Assert.Equal(run, TestUtil.Field<ThumbnailCache>(form, "thumbnailCache").CacheHitNumber);
                    Control tile = TestUtil.Find<FlowLayoutPanel>(form, "flowLayoutPanelThumbnails").Controls[0];
                    // Refresh paints at once, because CopyFromScreen reads what is on screen, not
                    // the control's own buffer.
                    tile.Refresh();
                    using (var drawn = new Bitmap(tile.Width, tile.Height))
                    {
                        using (Graphics g = Graphics.FromImage(drawn))
                        {
                            g.CopyFromScreen(tile.PointToScreen(Point.Empty), Point.Empty, tile.Size);
                        }
                        Color pixel = drawn.GetPixel(tile.Width / 2, tile.Height / 2);
                        // Only the centre pixel is checked, and only its green and red channels.
                        Assert.True(100 < pixel.G && pixel.R < 50, "run " + run + ": " + pixel);
                    }
                    form.Close();
                }
            }
        }

        [Fact]
        public void ThumbnailCacheDialogClosedWithOkLeavesTheProgramRunning()
        {
            TestUtil.Settings(TestUtil.NewTempDir());
            using (Form1 form = Start())
            {
                // The OK click is queued before the menu click, because the dialog opens from that
                // click and the code after it does not run until the dialog closes.
                TestUtil.WhenOpen<ThumbnailCacheSettings>(dialog => TestUtil.Find<Button>(dialog, "buttonOK").PerformClick());
                TestUtil.Field<ToolStripMenuItem>(form, "toolStripMenuItemThumbnailCache").PerformClick();
                // Keeps the message loop running for half a second, long enough for a shutdown
                // caused by the dialog to show up in Visible.
                DateTime end = DateTime.Now.AddMilliseconds(500);
                TestUtil.PumpUntil(() => end < DateTime.Now);
                Assert.True(form.Visible);
                form.Close();
            }
        }

        [Fact]
        public void CacheMovesToAnEmptyFolderAndStaysWholeWhenItCannot()
        {
            string dir = TestUtil.NewTempDir();
            TestUtil.Settings(dir);
            string cache = Path.Combine(dir, "cache");
            string taken = Path.Combine(dir, "taken");
            string moved = Path.Combine(dir, "moved");
            Directory.CreateDirectory(taken);
            Directory.CreateDirectory(moved);
            // ThumbnailCache names are appended straight onto the folder path, not combined with a
            // separator; this puts an image file into "taken" so it looks like a folder that
            // already holds a cache.
            File.WriteAllText(taken + ThumbnailCache.ImageFileName, "another cache");
            using (Form1 form = Start())
            {
                var up = TestUtil.Field<UserPreference>(form, "userPreference");
                using (var dialog = new ThumbnailCacheSettings(form, TestUtil.Field<ThumbnailCache>(form, "thumbnailCache"), TestUtil.Field<BackgroundDirectoryIterator>(form, "bdiRecursive"), up))
                {
                    // The private click handler and the static folder browser are reached by
                    // reflection, so the test can pick each target folder without user input.
                    var select = typeof(ThumbnailCacheSettings).GetMethod("buttonSelectDifferentLocation_Click", BindingFlags.NonPublic | BindingFlags.Instance);
                    var fbd = (FolderBrowserDialog)typeof(ThumbnailCacheSettings).GetField("fbd", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    foreach (string folder in new[] { taken, moved })
                    {
                        // the folder dialog is the one modal form
                        TestUtil.WhenOpen<Form>(folderDialog =>
                        {
                            fbd.SelectedPath = folder;
                            folderDialog.DialogResult = DialogResult.OK;
                        }, f => f.Modal);
                        // The handler is invoked directly with a null sender; first with "taken",
                        // then with the empty "moved" folder.
                        select.Invoke(dialog, new object[] { null, EventArgs.Empty });
                        if (taken == folder)
                        {
                            // The move into "taken" must be refused: the setting keeps the old
                            // folder, both old cache files remain, and the foreign file in "taken"
                            // is untouched.
                            Assert.Equal(cache, up.ThumbnailCacheFolder);
                            Assert.True(File.Exists(cache + ThumbnailCache.IndexFileName));
                            Assert.True(File.Exists(cache + ThumbnailCache.ImageFileName));
                            Assert.Equal("another cache", File.ReadAllText(taken + ThumbnailCache.ImageFileName));
                        }
                    }
                    // The move into the empty folder succeeds: both cache files end up there and
                    // the old folder is left without files.
                    Assert.Equal(moved, up.ThumbnailCacheFolder);
                    Assert.Equal(2, Directory.GetFiles(moved).Length);
                    Assert.Empty(Directory.GetFiles(cache));
                }
                form.Close();
            }
        }

        [Fact]
        public void SeveralFilesMakeTheDroppedFilesFolder()
        {
            string dir = TestUtil.NewTempDir();
            TestUtil.Settings(dir);
            string a = TestUtil.Image(dir, "a.png", 10, 10);
            string b = TestUtil.Image(dir, "b.png", 10, 10);
            using (Form1 form = Start(a, b))
            {
                TestUtil.PumpUntil(() => 2 == Tiles(form));
                Assert.True(form.SelectedDirInfo.IsDragDropDir);
                // The root label for several dropped files starts with "Dropped files".
                Assert.StartsWith("Dropped files", Root(form).Text);
                form.Close();
            }
        }

        [Fact]
        public void RecursiveCreationFillsTheCacheAndStopEndsIt()
        {
            string dir = TestUtil.NewTempDir();
            TestUtil.Settings(dir);
            string tree = Path.Combine(dir, "tree");
            TestUtil.Image(tree, "a.png", 10, 10);
            TestUtil.Image(Path.Combine(tree, "x"), "b.png", 10, 10);
            TestUtil.Image(Path.Combine(tree, "x", "y"), "c.png", 10, 10);
            // The LZH archive in x counts as a folder with one image, so the expected totals are 4
            // cache files, 4 for the tree and 3 for x (b.png, c.png and that image).
            File.Copy(Path.Combine(TestUtil.DataDir, "lh5-level2.lzh"), Path.Combine(tree, "x", "pages.lzh"));

            using (Form1 form = Start(tree))
            {
                TestUtil.PumpUntil(() => 1 == Tiles(form));
                form.BackgroundRecursiveThumbnailCacheCreationStart(tree);
                // Busy must already be true right after the call returns.
                Assert.True(form.BackgroundRecursiveThumbnailCreaterIsBusy());
                TestUtil.PumpUntil(() => !form.BackgroundRecursiveThumbnailCreaterIsBusy());
                ThumbnailCache cache = TestUtil.Field<ThumbnailCache>(form, "thumbnailCache");
                Assert.Equal(4, cache.CacheFileNumber);
                Assert.Equal(1, cache.NumberOfImageFilesInFolder(Path.Combine(tree, "x", "pages.lzh")));
                Assert.Equal("tree (4)", Root(form).Text);
                Assert.Equal("x (3)", Root(form).Nodes[0].Text);

                for (int i = 0; i < 40; i++)
                {
                    // Adds 40 more folders of large images, 44 images in all, so that creation is
                    // still running when stopped.
                    TestUtil.Image(Path.Combine(tree, "many" + i), "m.png", 400, 400);
                }
                form.BackgroundRecursiveThumbnailCacheCreationStart(tree);
                Thread.Sleep(200);
                form.BackgroundRecursiveThumbnailCacheCreationStop();
                TestUtil.PumpUntil(() => !form.BackgroundRecursiveThumbnailCreaterIsBusy());
                // An upper bound of 40, below the 44 images present, shows that the stop ended the
                // work before every image was cached.
                Assert.InRange(cache.CacheFileNumber, 4, 40);
                form.Close();
            }
        }

        [Fact]
        public void FoldersSortByEachOrderAndAnUnreadableTimeSortsAsOldest()
        {
            string dir = TestUtil.NewTempDir();
            string[] names = { "b", "A", "c" };
            for (int i = 0; i < names.Length; i++)
            {
                Directory.CreateDirectory(Path.Combine(dir, names[i]));
                // b, A and c get last-write times on consecutive days, so time order is b, A, c
                // while name order is A, b, c.
                Directory.SetLastWriteTime(Path.Combine(dir, names[i]), new DateTime(2020, 1, 1).AddDays(i));
            }
            DirectoryOrZipDirInfo[] dirs = DirectoryOrZipDirInfo.Factory(dir).GetDirectories();
            var util = new MyUtil();
            Func<ItemSortOrder, string> sorted = order => string.Concat(util.FolderListSortedByDisplayOrder(dirs, order).Select(d => d.Name));
            Assert.Equal("Abc", sorted(ItemSortOrder.NameAsc));
            Assert.Equal("cbA", sorted(ItemSortOrder.NameDesc));
            Assert.Equal("bAc", sorted(ItemSortOrder.LastUpdateTimeAsc));
            Assert.Equal("cAb", sorted(ItemSortOrder.LastUpdateTimeDesc));

            // The folder objects still hold "c" after it is deleted; its time can no longer be
            // read and it must sort as oldest, giving "cbA" for ascending time.
            Directory.Delete(Path.Combine(dir, "c"));
            Assert.Equal("cbA", sorted(ItemSortOrder.LastUpdateTimeAsc));
        }
    }
}
