/*
 * Checks that the Help menu command and the Help button of the preferences dialog each launch the
 * help viewer named in MONO_HELP_VIEWER with the .chm file next to the test binaries and the right
 * topic. A shell script wraps the viewer and appends its output and exit code to a log, which the
 * test polls and then compares whole.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TwoPageView.Tests
{
    public class HelpTests
    {
        /// <summary>Points MONO_HELP_VIEWER at the stand-in, through a script that records what it said.</summary>
        static string ViewerLog(string dir)
        {
            // The viewer program is found five folders above the test binaries, under
            // stubs/help-viewer.
            string stub = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "help-viewer"));
            string log = Path.Combine(dir, "viewer.log");
            string script = Path.Combine(dir, "viewer.sh");
            // The script passes its first argument to the viewer and appends both output streams
            // and an "exit N" line to the log, so each launch can be seen to have finished.
            File.WriteAllText(script, string.Format("#!/bin/sh\n\"{0}\" \"$1\" >> \"{1}\" 2>&1; echo \"exit $?\" >> \"{1}\"\n", stub, log));
            // Marks the script executable; the wait ensures chmod has finished before the variable
            // points at it.
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", script);
            return log;
        }

        [Fact]
        public void HelpCommandAndPreferencesHelpButtonReachTheViewerWithTheirTopics()
        {
            string dir = TestUtil.NewTempDir();
            TestUtil.Settings(dir);
            string log = ViewerLog(dir);
            string chm = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TwoPageView.chm");
            using (var form = new Form1(new string[0]))
            {
                form.Show();
                // The first item of the last top-level menu is the help command; the log is polled
                // until its run has written "exit".
                form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Last().DropDownItems[0].PerformClick();
                TestUtil.PumpUntil(() => File.Exists(log) && File.ReadAllText(log).Contains("exit"));

                // Registered before the menu click below opens the preferences dialog; it clicks
                // Help, waits for a second "exit" line, and then cancels the dialog.
                TestUtil.WhenOpen<FormUserPreference>(pref =>
                {
                    TestUtil.Find<Button>(pref, "buttonHelp").PerformClick();
                    TestUtil.PumpUntil(() => 2 == File.ReadAllLines(log).Count(l => l.StartsWith("exit")));
                    TestUtil.Find<Button>(pref, "buttonCancel").PerformClick();
                });
                ((ToolStripMenuItem)form.MainMenuStrip.Items[2]).DropDownItems[0].PerformClick();
                form.Close();
            }
            // The log must hold exactly two launches in order, the index topic from the menu and
            // the customize topic from the dialog, each ending with exit 0.
            Assert.Equal(new[]
            {
                "help-viewer: showing " + chm + " topic /index.htm", "exit 0",
                "help-viewer: showing " + chm + " topic /customize.htm", "exit 0",
            }, File.ReadAllLines(log));
        }
    }
}
