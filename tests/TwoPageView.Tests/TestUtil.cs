/*
 * Shared helpers for the tests. Each test gets its own temp folder with archive extraction
 * redirected inside it, small solid-color PNGs, and settings saved there. Tests can also wait for
 * a condition or a dialog while Windows Forms messages keep flowing. WhenOpen arms a UI timer
 * before a blocking ShowDialog, and PumpUntil keeps the message loop running so that timer ticks
 * and thread-marshalled callbacks can run. Parallel test runs are disabled for the assembly
 * because these helpers set process-wide static state such as UserPreference.FilePath and the
 * extraction prefix.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TwoPageView.Tests
{
    /// <summary>Temp folders, test images, and waiting while the UI thread's messages are pumped.</summary>
    static class TestUtil
    {
        public static string DataDir
        {
            // Resolved beside the test assembly, not against the current working directory.
            get { return Path.Combine(Path.GetDirectoryName(typeof(TestUtil).Assembly.Location), "data"); }
        }

        public static string NewTempDir()
        {
            // A GUID in "N" format keeps folders from separate tests or runs from colliding.
            string dir = Path.Combine(Path.GetTempPath(), "tpvtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // the system temp folder holds the test files, so archives are extracted elsewhere
            DirectoryOrZipDirInfo.SetPrefixOfTmpFolderPath(Path.Combine(dir, "extract"), true);
            return dir;
        }

        /// <summary>
        /// Writes a width x height PNG filled with green, creating dir if needed, and returns the
        /// full path; thumbnail tests check scaled sizes against these dimensions.
        /// </summary>
        public static string Image(string dir, string name, int width, int height)
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            using (Bitmap bm = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bm))
                {
                    g.Clear(Color.Green);
                }
                bm.Save(path, ImageFormat.Png);
            }
            return path;
        }

        /// <summary>Settings and thumbnail cache kept in a new temp folder.</summary>
        public static UserPreference Settings(string dir)
        {
            // FilePath is static, so it stays redirected for later tests until another call sets
            // it again.
            UserPreference.FilePath = Path.Combine(dir, "settings", "UserPreference.txt");
            UserPreference up = new UserPreference();
            up.ThumbnailCacheFolder = Path.Combine(dir, "cache");
            up.ThumbnailSize = 64;
            up.UseSpecifiedTmpFolder = true;
            // Same extract folder that NewTempDir registered as the extraction prefix.
            up.TmpFolderPath = Path.Combine(dir, "extract");
            up.Save();
            return up;
        }

        /// <summary>
        /// Polls condition about every 20 ms, pumping messages with DoEvents in between so
        /// UI-thread callbacks can run; the assertion fails the test once timeoutMSec (30000 by
        /// default) has passed.
        /// </summary>
        public static void PumpUntil(Func<bool> condition, int timeoutMSec = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMSec);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Runs action on the open form of type T (that match accepts) once one is shown, e.g. by a ShowDialog yet to be called.</summary>
        public static void WhenOpen<T>(Action<T> action, Func<T, bool> match = null) where T : Form
        {
            // A Windows Forms timer ticks through the thread's message loop, so it still fires
            // while ShowDialog runs its own modal loop.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => null == match || match(f));
                if (null != form)
                {
                    // Stopped before action runs, so a later tick cannot run action a second time
                    // while it is still in progress.
                    timer.Stop();
                    action(form);
                }
            };
            timer.Start();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all descendants; throws if no control has that name.
            return (T)parent.Controls.Find(name, true)[0];
        }

        public static T Field<T>(object obj, string name)
        {
            // Finds only non-public instance fields declared on the object's runtime type; if none
            // matches, GetField yields null and GetValue throws.
            return (T)obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }
    }
}
