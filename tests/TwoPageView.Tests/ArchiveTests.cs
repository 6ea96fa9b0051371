/*
 * Checks how DirectoryOrZipDirInfo opens paths as folders: LZH archives of several methods and
 * header levels and ZIP files are extracted into files matching the source tree, PDFs give their
 * page images, and several dropped files form one folder. Each archive is first copied into a
 * fresh temp folder. Most tests clear the static progress callback first, because it persists
 * between tests and the cancel test installs one that stops extraction.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace TwoPageView.Tests
{
    public class ArchiveTests
    {
        /// <summary>
        /// Copies a test archive out of the data folder into a new temp folder, so extracting or
        /// deleting next to it never touches the shared data.
        /// </summary>
        static string Copy(string name)
        {
            string path = Path.Combine(TestUtil.NewTempDir(), name);
            File.Copy(Path.Combine(TestUtil.DataDir, name), path);
            return path;
        }

        /// <summary>
        /// The expected layout is page.png and readme.txt at the top plus one folder "sub" holding
        /// data.bin, each byte-for-byte equal to its copy under DataDir/src.
        /// </summary>
        static void AssertSameTree(DirectoryOrZipDirInfo di)
        {
            string src = Path.Combine(TestUtil.DataDir, "src");
            Assert.Equal(new[] { "page.png", "readme.txt" }, di.GetFiles().Select(f => f.Name).OrderBy(n => n).ToArray());
            foreach (FileInfo fi in di.GetFiles())
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(src, fi.Name)), File.ReadAllBytes(fi.FullName));
            }
            DirectoryOrZipDirInfo sub = di.GetDirectories().Single();
            Assert.Equal("sub", sub.Name);
            Assert.Equal(File.ReadAllBytes(Path.Combine(src, "sub", "data.bin")), File.ReadAllBytes(sub.GetFiles().Single().FullName));
        }

        [Theory]
        [InlineData("lh0-level2.lzh")]
        [InlineData("lh5-level0.lzh")]
        [InlineData("lh5-level1.lzh")]
        [InlineData("lh5-level2.lzh")]
        [InlineData("lh6-level2.lzh")]
        [InlineData("lh7-level2.lzh")]
        [InlineData("pages.zip")]
        public void ArchiveOpensAsFolderWithOriginalFiles(string name)
        {
            // Clears any progress callback another test left in place, since a callback that asks
            // to cancel would cut extraction short.
            DirectoryOrZipDirInfo.ProgressReportAndQueryCancelDelegateSet(null);
            string path = Copy(name);
            // The archive path is passed inside a one-element array; other tests pass a bare path.
            DirectoryOrZipDirInfo di = DirectoryOrZipDirInfo.Factory(new[] { path });
            Assert.True(di.IsZipDir);
            Assert.True(di.IsSubDirExists());
            AssertSameTree(di);
        }

        static void AssertPdfPages(DirectoryOrZipDirInfo di)
        {
            Assert.True(di.IsPdfDir);
            // A PDF folder has no subfolders, and GetDirectories reports that as null rather than
            // as an empty array.
            Assert.Null(di.GetDirectories());
            FileInfo[] files = di.GetFiles().OrderBy(f => f.Name).ToArray();
            // The pages come back as numbered image files in their own format, a JPEG first page
            // and a TIFF second page, whose pixel sizes are checked below.
            Assert.Equal(new[] { "00001.jpg", "00002.tif" }, files.Select(f => f.Name).ToArray());
            using (Bitmap jpg = new Bitmap(files[0].FullName))
            using (Bitmap tif = new Bitmap(files[1].FullName))
            {
                Assert.Equal(new Size(48, 36), jpg.Size);
                Assert.Equal(new Size(64, 32), tif.Size);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PdfGivesJpegAndTiffOfTheRightSize(bool filterBeforeLength)
        {
            DirectoryOrZipDirInfo.ProgressReportAndQueryCancelDelegateSet(null);
            string path = Copy("pages.pdf");
            // Rewrites each image dictionary so /Filter comes before /Length; both key orders must
            // give the same pages.
            if (filterBeforeLength)
            {
                // Latin-1 maps each byte to one character and back, so the binary image data
                // passes through the text replace unchanged.
                Encoding latin1 = Encoding.GetEncoding(28591);
                File.WriteAllText(path, File.ReadAllText(path, latin1)
                    .Replace("/Length 310/Filter/DCTDecode", "/Filter/DCTDecode/Length 310")
                    .Replace("/Length 39/Filter/CCITTFaxDecode", "/Filter/CCITTFaxDecode/Length 39"), latin1);
            }
            AssertPdfPages(DirectoryOrZipDirInfo.Factory(path));
        }

        [Fact]
        public void PdfInsideZipGivesItsImages()
        {
            DirectoryOrZipDirInfo.ProgressReportAndQueryCancelDelegateSet(null);
            DirectoryOrZipDirInfo zip = DirectoryOrZipDirInfo.Factory(Copy("pdf.zip"));
            Assert.Equal("pages.pdf", zip.GetFiles().Single().Name);
            // The PDF inside the ZIP shows up both as a file and as the folder's single subfolder,
            // which must hold the same two pages as the PDF opened directly.
            AssertPdfPages(zip.GetDirectories().Single());
        }

        [Fact]
        public void StreamedZipEntryOfUnknownSizeIsExtractedWhole()
        {
            DirectoryOrZipDirInfo.ProgressReportAndQueryCancelDelegateSet(null);
            // The entry's size is unknown when extraction starts, yet all 10000 bytes must come
            // out.
            Assert.Equal(10000, DirectoryOrZipDirInfo.Factory(Copy("streamed.zip")).GetFiles().Single().Length);
        }

        [Fact]
        public void SeveralFilesMakeOneFolderOfJustThoseFiles()
        {
            string dir = TestUtil.NewTempDir();
            string a = TestUtil.Image(dir, "a.png", 10, 10);
            string b = TestUtil.Image(dir, "b.png", 10, 10);
            TestUtil.Image(dir, "c.png", 10, 10);
            // Path a is passed twice; the result holds a and b once each in the order given and
            // leaves out c, which sits in the same folder but was not passed.
            DirectoryOrZipDirInfo di = DirectoryOrZipDirInfo.Factory(new[] { a, b, a });
            Assert.True(di.IsDragDropDir);
            Assert.Equal(new[] { a, b }, di.GetFiles().Select(f => f.FullName).ToArray());
        }

        [Fact]
        public void RemoveTmpDirsRemovesExtractedFiles()
        {
            DirectoryOrZipDirInfo.ProgressReportAndQueryCancelDelegateSet(null);
            DirectoryOrZipDirInfo di = DirectoryOrZipDirInfo.Factory(Copy("pages.zip"));
            // Records the folder the ZIP was extracted to, so its removal can be checked
            // afterwards.
            string extracted = di.GetFiles()[0].DirectoryName;
            DirectoryOrZipDirInfo.RemoveTmpDirs();
            Assert.False(Directory.Exists(extracted));
        }

        [Fact]
        public void CancelFromProgressCallbackStopsExtraction()
        {
            int calls = 0;
            // The callback counts its calls and returns true on each one, which the test expects
            // to stop extraction.
            DirectoryOrZipDirInfo.ProgressReportAndQueryCancelDelegateSet((actual, cachePath, length, percent) =>
            {
                calls++;
                return true;
            });
            try
            {
                DirectoryOrZipDirInfo di = DirectoryOrZipDirInfo.Factory(Copy("lh5-level2.lzh"));
                // The archive holds two top-level files and data.bin, yet only one file is
                // extracted and the callback runs once, so extraction stopped after the first
                // file.
                Assert.Single(di.GetFiles());
                Assert.Equal(1, calls);
            }
            finally
            {
                // Restored in finally so the cancelling callback cannot leak into later tests even
                // if an assertion fails.
                DirectoryOrZipDirInfo.ProgressReportAndQueryCancelDelegateSet(null);
            }
        }

        [Fact]
        public void LzhUnknownMethodAndBrokenHeaderAreRefused()
        {
            byte[] archive = File.ReadAllBytes(Path.Combine(TestUtil.DataDir, "lh5-level2.lzh"));
            byte[] unknown = (byte[])archive.Clone();
            // In an LHA header the method id such as "-lh5-" starts at offset 2, so offset 5 is
            // its digit; '9' gives a method the reader does not know.
            unknown[5] = (byte)'9';
            using (var stream = new LhaUtil.LhaInputStream(new MemoryStream(unknown)))
            {
                Assert.Throws<NotSupportedException>(() => stream.NextEntry());
            }
            // Only the first 30 bytes are readable, so the header is cut short and must be refused
            // as invalid data.
            using (var stream = new LhaUtil.LhaInputStream(new MemoryStream(archive, 0, 30)))
            {
                Assert.Throws<InvalidDataException>(() => stream.NextEntry());
            }
        }
    }
}
