/*
 * Dialog that edits a copy of the bookmark list in a multi-select list box and writes it back only
 * on OK. Remove deletes every selected row. Up and Down move a single selected row by one place,
 * and they are enabled only when exactly one row is selected and it can move that way. OK clears
 * the preference list and re-adds the rows in displayed order, while Cancel leaves it untouched.
 */
using System;
using System.Windows.Forms;

namespace TwoPageView
{
    public partial class FormEditBookmarks : Form
    {
        UserPreference userPreference;

        public FormEditBookmarks(UserPreference userPreference)
        {
            InitializeComponent();

            // The list box already exists because InitializeComponent ran first; a null preference
            // throws before any field is set.
            if (null == userPreference)
            {
                throw new ArgumentNullException("userPreference");
            }
            this.userPreference = userPreference;

            this.listBoxBookmarks.Items.Clear();
            string[] ss = this.userPreference.BookmarkList;
            foreach (string s in ss)
            {
                this.listBoxBookmarks.Items.Add(s);
            }

            this.buttonUp.Enabled = false;
            this.buttonDown.Enabled = false;

        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            // Walks backward so that removing a row never shifts rows not yet visited: with rows 1
            // and 3 selected, 3 goes first and 1 keeps its index.
            for (int i = this.listBoxBookmarks.Items.Count-1; 0 <= i ; i--)
            {
                if (this.listBoxBookmarks.GetSelected(i))
                {
                    this.listBoxBookmarks.Items.RemoveAt(i);
                }
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            this.userPreference.BookmarkListClear();
            for (int i = 0; i < this.listBoxBookmarks.Items.Count; i++)
            {
                // ブックマーク登録の機能上、この場で不正値を
                // チェックしないことに留める
                this.userPreference.BookmarkAdd(this.listBoxBookmarks.Items[i].ToString());
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void listBoxBookmarks_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With one row selected, Up is off on the first row and Down is off on the last; with
            // none or several selected, both are off.
            if (1 == this.listBoxBookmarks.SelectedIndices.Count)
            {
                this.buttonUp.Enabled=(0!=this.listBoxBookmarks.SelectedIndex);
                this.buttonDown.Enabled = (this.listBoxBookmarks.Items.Count-1 != this.listBoxBookmarks.SelectedIndex);
            }
            else
            {
                this.buttonUp.Enabled = false;
                this.buttonDown.Enabled = false;
            }
        }

        private void buttonUp_Click(object sender, EventArgs e)
        {
            if (1 != this.listBoxBookmarks.SelectedIndices.Count)
            {
                return;
            }
            if (0 == this.listBoxBookmarks.SelectedIndex)
            {
                return;
            }
            // Removes the row, inserts it one place higher and reselects it, so index 2 moves to
            // 1. Reselecting raises SelectedIndexChanged, which updates the buttons for the new
            // position.
            var index = this.listBoxBookmarks.SelectedIndex;
            var data = this.listBoxBookmarks.Items[index].ToString();
            this.listBoxBookmarks.Items.RemoveAt(index);
            this.listBoxBookmarks.Items.Insert(index - 1, data);
            this.listBoxBookmarks.SelectedIndex = index - 1;
        }

        private void buttonDown_Click(object sender, EventArgs e)
        {
            if (1 != this.listBoxBookmarks.SelectedIndices.Count)
            {
                return;
            }
            if (this.listBoxBookmarks.Items.Count-1 == this.listBoxBookmarks.SelectedIndex)
            {
                return;
            }
            // Mirrors the move up; the last-row check above keeps index + 1 inside the list.
            var index = this.listBoxBookmarks.SelectedIndex;
            var data = this.listBoxBookmarks.Items[index].ToString();
            this.listBoxBookmarks.Items.RemoveAt(index);
            this.listBoxBookmarks.Items.Insert(index + 1, data);
            this.listBoxBookmarks.SelectedIndex = index + 1;
        }
    }
}
