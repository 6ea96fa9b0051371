/*
 * Tests the preferences dialog, the bookmark editor and UserPreference itself: values confirmed
 * with OK survive Save and Load, thumbnail size is clamped, Cancel leaves settings as they were,
 * key names survive translation to display text and back, and bookmark edits reach the settings
 * only on OK.
 */
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TwoPageView.Tests
{
    public class PreferenceTests
    {
        static void Click(Form form, string name)
        {
            TestUtil.Find<Button>(form, name).PerformClick();
        }

        static FormUserPreference Open(UserPreference up)
        {
            // Passes the help file name the dialog's Help button would use.
            var form = new FormUserPreference(up, "TwoPageView.chm");
            form.Show();
            return form;
        }

        static void TypeShortcut(FormUserPreference form, ShortcutKey command, Keys key)
        {
            // Selecting the row picks which command the key is assigned to; the protected OnKeyUp
            // is then called by reflection to simulate a key release in the shortcut box.
            TestUtil.Find<ListBox>(form, "listBoxKeyboardShortcuts").SelectedIndex = (int)command;
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(TestUtil.Find<TextBox>(form, "textBoxKBShortcut"), new object[] { new KeyEventArgs(key) });
        }

        [Fact]
        public void SettingsConfirmedWithOkComeBackFromTheSavedFile()
        {
            UserPreference up = TestUtil.Settings(TestUtil.NewTempDir());
            using (var form = Open(up))
            {
                TestUtil.Find<CheckBox>(form, "checkBoxFullScreen").Checked = true;
                TestUtil.Find<TextBox>(form, "textBoxThumbnailSize").Text = "200";
                TestUtil.Find<RadioButton>(form, "radioButtonLeftToRight").Checked = true;
                TestUtil.Find<RadioButton>(form, "radioButtonPageAlways1_Horizontal270").Checked = true;
                // Index 0 of the scaling list must correspond to
                // InterpolationMode.NearestNeighbor, as the assertion after loading expects.
                TestUtil.Find<ComboBox>(form, "comboBoxThumbnailScalingAlgorithm").SelectedIndex = 0;
                TestUtil.Find<TextBox>(form, "textBoxSlideshowAdvanceMSec").Text = "1500";
                TypeShortcut(form, ShortcutKey.Reload, Keys.D5);
                // The box shows the display form "5", while the saved name stays "D5", as checked
                // after loading.
                Assert.Equal("5", TestUtil.Find<TextBox>(form, "textBoxKBShortcut").Text);
                Click(form, "buttonOK");
                // Thumbnail settings were changed, so the dialog must report that thumbnails need
                // redrawing.
                Assert.True(form.ThumbnailMustUpdate);
            }
            up.Save();

            UserPreference loaded = UserPreference.Load();
            Assert.True(loaded.FullScreen);
            Assert.Equal(200, loaded.ThumbnailSize);
            Assert.Equal(DocumentArrangeDirection.LeftToRight, loaded.DocumentArrangeDirectionProperty);
            Assert.Equal(PageViewModeSelection.Always1PageHorizontal270, loaded.PageViewModeSelectionProperty);
            Assert.Equal(InterpolationMode.NearestNeighbor, loaded.ThumbnailInterpolationModeProperty);
            Assert.Equal(1500, loaded.SlideshowAdvanceMSec);
            Assert.Equal("D5", loaded.ShortcutKeys[(int)ShortcutKey.Reload]);
            Assert.Equal("5", loaded.ShortcutKeyDisplayStringGet(ShortcutKey.Reload));
            // Every shortcut, not only the changed one, must survive the file round trip.
            Assert.Equal(up.ShortcutKeys, loaded.ShortcutKeys);
        }

        [Theory]
        [InlineData("0", 1)]
        [InlineData("5000", 640)]
        [InlineData("big", 160)]
        public void ThumbnailSizeIsClampedAndNonNumbersIgnored(string text, int expected)
        {
            var up = new UserPreference();
            using (var form = Open(up))
            {
                TestUtil.Find<TextBox>(form, "textBoxThumbnailSize").Text = text;
                Click(form, "buttonOK");
            }
            Assert.Equal(expected, up.ThumbnailSize);
        }

        [Fact]
        public void CancelChangesNothing()
        {
            var up = new UserPreference();
            using (var form = Open(up))
            {
                TestUtil.Find<CheckBox>(form, "checkBoxDisplayStatusBar").Checked = false;
                TypeShortcut(form, ShortcutKey.Help, Keys.H);
                Click(form, "buttonCancel");
            }
            Assert.True(up.DisplayStatusBar);
            // Both the status bar and the Help shortcut keep their defaults, "F1" being the
            // default for Help.
            Assert.Equal("F1", up.ShortcutKeys[(int)ShortcutKey.Help]);
        }

        [Fact]
        public void EveryKeyNameRoundTripsThroughItsDisplayString()
        {
            foreach (Keys key in System.Enum.GetValues(typeof(Keys)))
            {
                // Masking with KeyCode drops modifier bits, so the name is the bare key name as
                // stored in settings.
                string name = "" + (key & Keys.KeyCode);
                // Holds for every key because neither table column repeats and names not in the
                // table pass through both ways unchanged.
                Assert.Equal(name, UserPreference.ShortcutKeyDisplayStringToShortcutKeyString(UserPreference.ShortcutKeyStringToShortcutKeyDisplayString(name)));
            }
            Assert.Equal("", UserPreference.ShortcutKeyStringToShortcutKeyDisplayString(""));
        }

        [Fact]
        public void BookmarkEditorRemovesMovesAndWritesOnOkOnly()
        {
            var up = new UserPreference();
            foreach (string s in new[] { "a", "b", "c", "d" })
            {
                up.BookmarkAdd(s);
            }
            using (var form = new FormEditBookmarks(up))
            {
                form.Show();
                var list = TestUtil.Find<ListBox>(form, "listBoxBookmarks");
                // Selects a and c; removing them leaves b and d.
                list.SetSelected(0, true);
                list.SetSelected(2, true);
                TestUtil.Find<Button>(form, "buttonRemove").PerformClick();
                Assert.Equal(new[] { "b", "d" }, list.Items.Cast<string>().ToArray());
                // Moves d up to the top; the selection follows it to 0, and Up is disabled at the
                // top.
                list.SelectedIndex = 1;
                TestUtil.Find<Button>(form, "buttonUp").PerformClick();
                Assert.Equal(0, list.SelectedIndex);
                Assert.False(TestUtil.Find<Button>(form, "buttonUp").Enabled);
                // Until OK is pressed the settings still hold the original four bookmarks.
                Assert.Equal(new[] { "a", "b", "c", "d" }, up.BookmarkList);
                TestUtil.Find<Button>(form, "buttonOK").PerformClick();
            }
            Assert.Equal(new[] { "d", "b" }, up.BookmarkList);

            using (var form = new FormEditBookmarks(up))
            {
                form.Show();
                var list = TestUtil.Find<ListBox>(form, "listBoxBookmarks");
                list.SelectedIndex = 0;
                TestUtil.Find<Button>(form, "buttonDown").PerformClick();
                // The move down is cancelled, so the order written on the earlier OK remains.
                TestUtil.Find<Button>(form, "buttonCancel").PerformClick();
            }
            Assert.Equal(new[] { "d", "b" }, up.BookmarkList);
        }
    }
}
