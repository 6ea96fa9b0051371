/*
 * The main window: a folder tree on the left and the thumbnails of the selected folder on the
 * right. It loads the user's settings and the thumbnail cache, and owns two
 * BackgroundDirectoryIterators: one lists the shown folder, the other walks a folder tree for the
 * thumbnail cache dialog. Both make missing thumbnails through their workers' child processes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;

namespace TwoPageView
{
    public partial class Form1 : Form
    {
        /// <summary>子プロセス(ワーカー)の数。</summary>
        private static readonly int WorkerNum = Math.Max(2, Environment.ProcessorCount);

        /// <summary>
        /// Loaded in the constructor before anything reads it. The worker's ThumbnailCreate reads
        /// page mode, size and interpolation from it. It is saved after each dialog closes with OK,
        /// after a bookmark add, and again when the form closes.
        /// </summary>
        private UserPreference userPreference;
        /// <summary>
        /// Shared by both iterators' work callbacks, which call Find, IfEntryExist and Add. The
        /// tree labels read it through NumberOfImageFilesInFolder.
        /// </summary>
        private ThumbnailCache thumbnailCache = new ThumbnailCache();
        /// <summary>
        /// Lists the folder shown on the right; each file goes through DoWorkOnOneFile.
        /// </summary>
        private BackgroundDirectoryIterator bdi;
        /// <summary>
        /// Visits one folder at a time for the recursive cache run; each file goes through
        /// DoWorkOnOneFileRecursive, and each finished folder triggers IterateRecursive_Completed.
        /// </summary>
        private BackgroundDirectoryIterator bdiRecursive;
        private MyUtil myUtil = new MyUtil();
        /// <summary>
        /// Orders subfolders when a tree node is expanded. The menu handler sets it from a menu
        /// position, so the enum values must follow the order of the four menu items.
        /// </summary>
        private ItemSortOrder sortOrder = ItemSortOrder.NameAsc;
        private string[] startupPaths;
        private string helpFileName;

        /// <summary>表示中のフォルダ。サムネイル一覧の対象。</summary>
        private DirectoryOrZipDirInfo shownDirInfo = null;

        /// <summary>再帰的キャッシュ作成で、まだ訪れていないフォルダ。</summary>
        private Stack<DirectoryOrZipDirInfo> recursiveFolders = new Stack<DirectoryOrZipDirInfo>();
        /// <summary>
        /// True from a successful Start until RecursiveNextFolder finds the folder stack empty;
        /// while it is true, further Start calls do nothing.
        /// </summary>
        private bool recursiveBusy = false;

        /// <summary>
        /// Preferences are loaded before the temporary-folder prefix and the cache are set up,
        /// because both take their paths from them. UserPreferenceApply and FullScreenSet touch
        /// controls, so they run after InitializeComponent.
        /// </summary>
        public Form1(string[] args)
        {
            InitializeComponent();

            this.startupPaths = args;
            // The help file is expected beside the executing assembly; it is used by the
            // preference dialog and the Help menu.
            this.helpFileName = Path.Combine(Path.GetDirectoryName(typeof(Form1).Assembly.Location), "TwoPageView.chm");
            this.userPreference = UserPreference.Load();
            DirectoryOrZipDirInfo.SetPrefixOfTmpFolderPath(this.userPreference.TmpFolderPath, this.userPreference.UseSpecifiedTmpFolder);
            this.thumbnailCache.LoadFromFile(this.userPreference.ThumbnailCacheFolder);
            DirectoryOrZipDirInfo.ProgressReportAndQueryCancelDelegateSet(this.ExtractProgressReportAndQueryCancel);

            // Both iterators get WorkerNum workers, which is at least 2: for example 2 on a
            // one-processor machine, 8 on an eight-processor one. They share the progress handler,
            // so the progress bar shows whichever one reported last.
            this.bdi = new BackgroundDirectoryIterator(WorkerNum, this.DoWorkOnOneFile, this.Iterate_ProgressChanged, this.Iterate_Completed);
            this.bdiRecursive = new BackgroundDirectoryIterator(WorkerNum, this.DoWorkOnOneFileRecursive, this.Iterate_ProgressChanged, this.IterateRecursive_Completed);

            if (this.userPreference.FullScreen)
            {
                this.FullScreenSet(true);
            }
            // Checks the menu item matching the initial NameAsc order.
            this.SortOrderMenuUpdate();
            this.UserPreferenceApply();
        }

        /// <summary>選択されているフォルダ。</summary>
        public DirectoryOrZipDirInfo SelectedDirInfo
        {
            get
            {
                // Null when nothing is selected. It is also null when the selected node's Tag is
                // not a DirectoryOrZipDirInfo, as with the empty placeholder child.
                if (null == this.treeView1.SelectedNode)
                {
                    return null;
                }
                return this.treeView1.SelectedNode.Tag as DirectoryOrZipDirInfo;
            }
        }

        private void UserPreferenceApply()
        {
            this.statusStrip1.Visible = this.userPreference.DisplayStatusBar;
            this.flowLayoutPanelThumbnails.BackColor = this.userPreference.BackColor.Color();
            // Only RightToLeft gives a right-to-left flow; any other direction value lays tiles
            // out left to right.
            this.flowLayoutPanelThumbnails.FlowDirection = (DocumentArrangeDirection.RightToLeft == this.userPreference.DocumentArrangeDirectionProperty) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            // Paths given on the command line take precedence; the saved start folder is opened
            // only when there are none and the preference asks for it.
            if (null != this.startupPaths && 0 < this.startupPaths.Length)
            {
                this.OpenPaths(this.startupPaths);
            }
            else if (this.userPreference.OpenFolderWhenStartup && 0 < this.userPreference.OpenFolderPath.Length)
            {
                this.OpenPaths(new string[] { this.userPreference.OpenFolderPath });
            }
        }

        #region folder tree

        /// <summary>フォルダ、アーカイブ、PDF、ファイル群を開いてツリーの根にする。</summary>
        public void OpenPaths(string[] paths)
        {
            // When Factory gives null or a folder that does not exist, the current tree is left
            // unchanged.
            DirectoryOrZipDirInfo di = DirectoryOrZipDirInfo.Factory(paths);
            if (null == di || !di.Exists)
            {
                return;
            }
            // A set of dropped files gets a localized label in place of its FullName. This is why
            // bookmarks skip it and why cache keys for its files use each file's own path.
            if (di.IsDragDropDir)
            {
                di.FullName = TwoPageView.Properties.Resources.ResourceManager.GetString("DroppedFiles");
            }
            this.TreeRootSet(di);
        }

        /// <summary>
        /// Replaces the whole tree with a single root. Expanding the root fills its children
        /// through BeforeExpand. Selecting it after EndUpdate fires AfterSelect, which starts
        /// listing its thumbnails.
        /// </summary>
        private void TreeRootSet(DirectoryOrZipDirInfo di)
        {
            this.treeView1.BeginUpdate();
            this.treeView1.Nodes.Clear();
            TreeNode root = this.TreeNodeCreate(di);
            this.treeView1.Nodes.Add(root);
            root.Expand();
            this.treeView1.EndUpdate();
            this.treeView1.SelectedNode = root;
        }

        private TreeNode TreeNodeCreate(DirectoryOrZipDirInfo di)
        {
            TreeNode node = new TreeNode(this.TreeNodeText(di));
            node.Tag = di;
            // The untagged dummy child makes the node show an expand button without reading its
            // subfolders now; BeforeExpand recognises it by its null Tag.
            if (di.IsSubDirExists())
            {
                // placeholder until the node is expanded
                node.Nodes.Add(new TreeNode());
            }
            return node;
        }

        private string TreeNodeText(DirectoryOrZipDirInfo di)
        {
            // Falls back to FullName when Name is empty. With the count shown, a folder named
            // "photos" holding 12 cached images reads "photos (12)".
            string name = (0 < di.Name.Length) ? di.Name : di.FullName;
            if (this.userPreference.DisplayNumberOfThumbnailImagesInFolderTree)
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1})", name, this.thumbnailCache.NumberOfImageFilesInFolder(di.FullName));
            }
            return name;
        }

        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Proceeds only when the sole child is the untagged placeholder. A node that was
            // already filled, even one with a single real subfolder, keeps its children.
            if (1 != e.Node.Nodes.Count || null != e.Node.Nodes[0].Tag)
            {
                return;
            }
            // The placeholder is removed first. If GetDirectories then returns null, the node ends
            // up with no children.
            e.Node.Nodes.Clear();
            DirectoryOrZipDirInfo[] subDirs = ((DirectoryOrZipDirInfo)e.Node.Tag).GetDirectories();
            if (null == subDirs)
            {
                return;
            }
            foreach (DirectoryOrZipDirInfo subDir in this.myUtil.FolderListSortedByDisplayOrder(subDirs, this.sortOrder))
            {
                e.Node.Nodes.Add(this.TreeNodeCreate(subDir));
            }
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.ThumbnailsShow(this.SelectedDirInfo);
        }

        /// <summary>ツリーの表示名(サムネイル数)を更新する。</summary>
        public void TreeViewRefresh()
        {
            // Walks the whole tree depth-first with an explicit stack and changes only the node
            // labels, so counts update without collapsing anything. Placeholder nodes are skipped
            // along with their (empty) child lists.
            Stack<TreeNode> nodes = new Stack<TreeNode>();
            foreach (TreeNode node in this.treeView1.Nodes)
            {
                nodes.Push(node);
            }
            while (0 < nodes.Count)
            {
                TreeNode node = nodes.Pop();
                DirectoryOrZipDirInfo di = node.Tag as DirectoryOrZipDirInfo;
                if (null == di)
                {
                    continue;
                }
                node.Text = this.TreeNodeText(di);
                foreach (TreeNode child in node.Nodes)
                {
                    nodes.Push(child);
                }
            }
        }

        #endregion

        #region thumbnails

        /// <summary>
        /// Cancels the running listing before the panel is emptied. Then it removes tiles one at a
        /// time: disposing a control removes it from its parent, so index 0 always names the next
        /// tile. The cast assumes ThumbnailAdd is the only source of panel children.
        /// </summary>
        private void ThumbnailsShow(DirectoryOrZipDirInfo di)
        {
            this.bdi.CancelFromUIThread(true);
            // disposing a tile also destroys its window, so no paint owed to it meets its disposed image
            while (0 < this.flowLayoutPanelThumbnails.Controls.Count)
            {
                Control c = this.flowLayoutPanelThumbnails.Controls[0];
                Image image = ((PictureBox)c).Image;
                c.Dispose();
                image.Dispose();
            }
            // Set after the panel is emptied and before the new run. Results posted for an earlier
            // folder then compare unequal in ThumbnailAdd and are dropped. A null folder leaves
            // the panel empty.
            this.shownDirInfo = di;
            if (null != di)
            {
                this.bdi.RunWorkerAsync(di);
            }
        }

        /// <summary>キャッシュのキー: 利用者が見るパス。</summary>
        private static string ThumbnailCacheKey(BackgroundDirectoryIterator.DoWorkOnOneFileArg arg)
        {
            // For folder dFullName "D:\books\a.zip" and file "001.jpg", the key on Windows is
            // "D:\books\a.zip\001.jpg". Files from a drop set use their own full path instead.
            return arg.isDragDropDir ? arg.fi.FullName : arg.dFullName + Path.DirectorySeparatorChar + arg.fi.Name;
        }

        /// <summary>
        /// Blocks on the worker's child process. It returns null when the child produced no
        /// thumbnail or had to be restarted. The entry stores the file's write time and length so
        /// later lookups can tell when the file has changed.
        /// </summary>
        private ThumbnailCacheEntry ThumbnailCreate(BackgroundWorkerWithProcess worker, BackgroundDirectoryIterator.DoWorkOnOneFileArg arg, string key)
        {
            Size originalWH;
            Bitmap bm = worker.ThumbnailCreate(arg.fi.FullName, this.userPreference, out originalWH);
            if (null == bm)
            {
                return null;
            }
            ThumbnailCacheEntry entry = new ThumbnailCacheEntry(arg.fi.LastWriteTime, arg.fi.Length, bm, originalWH);
            this.thumbnailCache.Add(key, entry);
            return entry;
        }

        /// <summary>
        /// Runs with the worker as sender. A cache hit needs the same key, write time and length; a
        /// miss makes a new thumbnail through that worker. The tile is added by BeginInvoke because
        /// controls belong to the UI thread.
        /// </summary>
        private void DoWorkOnOneFile(object sender, DoWorkEventArgs e)
        {
            var arg = (BackgroundDirectoryIterator.DoWorkOnOneFileArg)e.Argument;
            string key = ThumbnailCacheKey(arg);
            ThumbnailCacheEntry entry = this.thumbnailCache.Find(key, arg.fi.LastWriteTime, arg.fi.Length);
            if (null == entry)
            {
                entry = this.ThumbnailCreate((BackgroundWorkerWithProcess)sender, arg, key);
            }
            if (null == entry)
            {
                return;
            }
            DirectoryOrZipDirInfo di = this.shownDirInfo;
            this.BeginInvoke((MethodInvoker)delegate { this.ThumbnailAdd(di, arg, entry.ThumbnailBitmap); });
        }

        /// <summary>名前順(workId順)の位置にサムネイルを置く。</summary>
        private void ThumbnailAdd(DirectoryOrZipDirInfo di, BackgroundDirectoryIterator.DoWorkOnOneFileArg arg, Bitmap bm)
        {
            // Drops a result meant for a folder that is no longer shown, disposing its bitmap.
            if (di != this.shownDirInfo)
            {
                bm.Dispose();
                return;
            }
            PictureBox pb = new PictureBox();
            pb.Size = new Size(this.userPreference.ThumbnailSize, this.userPreference.ThumbnailSize);
            pb.SizeMode = PictureBoxSizeMode.Zoom;
            pb.Image = bm;
            pb.Tag = arg.workId;
            this.flowLayoutPanelThumbnails.Controls.Add(pb);
            // Inserts by workId. With tiles 0, 1, 4 and a new 3, it starts at index 3, steps past
            // 4 to index 2, stops at 1, and gives 0, 1, 3, 4. Every tile's Tag must therefore hold
            // an int.
            int index = this.flowLayoutPanelThumbnails.Controls.Count - 1;
            while (0 < index && arg.workId < (int)this.flowLayoutPanelThumbnails.Controls[index - 1].Tag)
            {
                index--;
            }
            this.flowLayoutPanelThumbnails.Controls.SetChildIndex(pb, index);
        }

        private void Iterate_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.toolStripProgressBar1.Value = e.ProgressPercentage;
        }

        private void Iterate_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // After each listing ends, the bar is reset and the tree labels are refreshed, so the
            // counts include thumbnails just added.
            this.toolStripProgressBar1.Value = 0;
            this.TreeViewRefresh();
        }

        /// <summary>展開の進捗をステータスバーに出し、一覧取得のキャンセルを伝える。</summary>
        private bool ExtractProgressReportAndQueryCancel(string actualImageFilePath, string thumbnailCacheAddFilePath, long fileLength, int progressPercentage)
        {
            // Called from DirectoryOrZipDirInfo after registration in the constructor, possibly
            // off the UI thread, so the label is set through BeginInvoke, e.g. "D:\a.zip\001.jpg
            // (40%)". It returns true when either iterator reports MyTriBool.True; any other
            // answer lets the extraction go on.
            this.BeginInvoke((MethodInvoker)delegate
            {
                this.toolStripStatusLabel1.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1}%)", thumbnailCacheAddFilePath, progressPercentage);
            });
            return MyTriBool.True == this.bdi.QueryCancel() || MyTriBool.True == this.bdiRecursive.QueryCancel();
        }

        #endregion

        #region recursive thumbnail cache creation

        public bool BackgroundRecursiveThumbnailCreaterIsBusy()
        {
            return this.recursiveBusy;
        }

        public void BackgroundRecursiveThumbnailCacheCreationStart(string path)
        {
            // A second start while a run is active is ignored rather than queued.
            if (this.recursiveBusy)
            {
                return;
            }
            this.recursiveBusy = true;
            this.recursiveFolders.Push(DirectoryOrZipDirInfo.Factory(path));
            this.RecursiveNextFolder();
        }

        public void BackgroundRecursiveThumbnailCacheCreationStop()
        {
            // The pending folders are cleared before cancelling, so the completion of the current
            // folder finds the stack empty and ends the run.
            this.recursiveFolders.Clear();
            this.bdiRecursive.CancelFromUIThread(false);
        }

        /// <summary>
        /// Depth-first over a stack. With root R holding A and B, R is listed first, then B and
        /// everything under it, then A, because B was pushed last. A null subfolder list just adds
        /// nothing. Each folder's completion calls back here until the stack empties; then busy is
        /// cleared and the labels are refreshed.
        /// </summary>
        private void RecursiveNextFolder()
        {
            if (0 == this.recursiveFolders.Count)
            {
                this.recursiveBusy = false;
                this.TreeViewRefresh();
                return;
            }
            DirectoryOrZipDirInfo di = this.recursiveFolders.Pop();
            DirectoryOrZipDirInfo[] subDirs = di.GetDirectories();
            if (null != subDirs)
            {
                foreach (DirectoryOrZipDirInfo subDir in subDirs)
                {
                    this.recursiveFolders.Push(subDir);
                }
            }
            this.bdiRecursive.RunWorkerAsync(di);
        }

        private void DoWorkOnOneFileRecursive(object sender, DoWorkEventArgs e)
        {
            var arg = (BackgroundDirectoryIterator.DoWorkOnOneFileArg)e.Argument;
            string key = ThumbnailCacheKey(arg);
            // Only files without a current cache entry (same key, write time and length) are sent
            // to the child. New entries are added and then cleared, since this run shows nothing.
            if (!this.thumbnailCache.IfEntryExist(key, arg.fi.LastWriteTime, arg.fi.Length))
            {
                ThumbnailCacheEntry entry = this.ThumbnailCreate((BackgroundWorkerWithProcess)sender, arg, key);
                if (null != entry)
                {
                    entry.Clear();
                }
            }
        }

        private void IterateRecursive_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.RecursiveNextFolder();
        }

        #endregion

        #region menus and keys

        private void toolStripMenuItemOpenFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.Description = TwoPageView.Properties.Resources.ResourceManager.GetString("SpecifyImageFolder");
                if (DialogResult.OK == fbd.ShowDialog())
                {
                    this.OpenPaths(new string[] { fbd.SelectedPath });
                }
            }
        }

        private void toolStripMenuItemReload_Click(object sender, EventArgs e)
        {
            if (null != this.SelectedDirInfo)
            {
                // Refreshes the selected folder's info and relists its thumbnails; the tree itself
                // is not rebuilt.
                this.SelectedDirInfo.Refresh();
                this.ThumbnailsShow(this.SelectedDirInfo);
            }
        }

        private void toolStripMenuItemExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void toolStripMenuItemSortOrder_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem[] items = { this.toolStripMenuItemNameAsc, this.toolStripMenuItemNameDesc, this.toolStripMenuItemLastUpdateTimeAsc, this.toolStripMenuItemLastUpdateTimeDesc };
            // The position of the clicked item in this array is cast to ItemSortOrder, e.g. the
            // third item gives value 2. The tree is then rebuilt from its root, so expanded
            // branches collapse and refill in the new order when reopened.
            this.sortOrder = (ItemSortOrder)Array.IndexOf(items, sender);
            this.SortOrderMenuUpdate();
            if (0 < this.treeView1.Nodes.Count)
            {
                this.TreeRootSet((DirectoryOrZipDirInfo)this.treeView1.Nodes[0].Tag);
            }
        }

        private void SortOrderMenuUpdate()
        {
            this.toolStripMenuItemNameAsc.Checked = (ItemSortOrder.NameAsc == this.sortOrder);
            this.toolStripMenuItemNameDesc.Checked = (ItemSortOrder.NameDesc == this.sortOrder);
            this.toolStripMenuItemLastUpdateTimeAsc.Checked = (ItemSortOrder.LastUpdateTimeAsc == this.sortOrder);
            this.toolStripMenuItemLastUpdateTimeDesc.Checked = (ItemSortOrder.LastUpdateTimeDesc == this.sortOrder);
        }

        private void toolStripMenuItemFullScreen_Click(object sender, EventArgs e)
        {
            this.FullScreenSet(!this.toolStripMenuItemFullScreen.Checked);
        }

        /// <summary>
        /// Full screen means no border and maximized. Leaving it always returns to a sizable,
        /// normal window, even if the window was maximized before.
        /// </summary>
        private void FullScreenSet(bool fullScreen)
        {
            this.toolStripMenuItemFullScreen.Checked = fullScreen;
            this.FormBorderStyle = fullScreen ? FormBorderStyle.None : FormBorderStyle.Sizable;
            this.WindowState = fullScreen ? FormWindowState.Maximized : FormWindowState.Normal;
        }

        private void toolStripMenuItemPreference_Click(object sender, EventArgs e)
        {
            using (FormUserPreference form = new FormUserPreference(this.userPreference, this.helpFileName))
            {
                // Nothing is saved or applied when the dialog is cancelled. Thumbnails are
                // relisted only when the dialog reports that the changes affect them.
                if (DialogResult.OK != form.ShowDialog(this))
                {
                    return;
                }
                this.userPreference.Save();
                this.UserPreferenceApply();
                if (form.ThumbnailMustUpdate)
                {
                    this.ThumbnailsShow(this.SelectedDirInfo);
                }
            }
        }

        private void toolStripMenuItemThumbnailCache_Click(object sender, EventArgs e)
        {
            // The dialog gets this form, the cache and the recursive iterator, and preferences are
            // saved only when it closes with OK.
            using (ThumbnailCacheSettings form = new ThumbnailCacheSettings(this, this.thumbnailCache, this.bdiRecursive, this.userPreference))
            {
                if (DialogResult.OK == form.ShowDialog(this))
                {
                    this.userPreference.Save();
                }
            }
        }

        private void toolStripMenuItemBookmarkAdd_Click(object sender, EventArgs e)
        {
            // A drop set is not bookmarked, because its FullName holds a display label rather than
            // a path.
            if (null != this.SelectedDirInfo && !this.SelectedDirInfo.IsDragDropDir)
            {
                this.userPreference.BookmarkAdd(this.SelectedDirInfo.FullName);
                this.userPreference.Save();
            }
        }

        private void toolStripMenuItemBookmarkEdit_Click(object sender, EventArgs e)
        {
            using (FormEditBookmarks form = new FormEditBookmarks(this.userPreference))
            {
                if (DialogResult.OK == form.ShowDialog(this))
                {
                    this.userPreference.Save();
                }
            }
        }

        private void toolStripMenuItemBookmarks_DropDownOpening(object sender, EventArgs e)
        {
            // items after the separator are the bookmarks themselves
            while (this.toolStripMenuItemBookmarks.DropDownItems[this.toolStripMenuItemBookmarks.DropDownItems.Count - 1] != this.toolStripSeparator2)
            {
                this.toolStripMenuItemBookmarks.DropDownItems.RemoveAt(this.toolStripMenuItemBookmarks.DropDownItems.Count - 1);
            }
            foreach (string bookmark in this.userPreference.BookmarkList)
            {
                string path = bookmark;
                this.toolStripMenuItemBookmarks.DropDownItems.Add(path, null, delegate { this.OpenPaths(new string[] { path }); });
            }
        }

        private void toolStripMenuItemHelpContents_Click(object sender, EventArgs e)
        {
            // Opens index.htm inside the compiled help file.
            Help.ShowHelp(this, this.helpFileName, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}::/index.htm", this.helpFileName));
        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            string[] keys = this.userPreference.ShortcutKeys;
            // KeyPreview lets the form see keys before the focused control. KeyCode carries no
            // modifiers, so F11 becomes "F11" whether or not Ctrl is held. The string is compared
            // with the preference entry indexed by each command's ShortcutKey value. The first
            // match runs its handler and marks the key handled.
            string key = "" + e.KeyCode;
            var commands = new Dictionary<ShortcutKey, EventHandler>
            {
                { ShortcutKey.OpenFolder, this.toolStripMenuItemOpenFolder_Click },
                { ShortcutKey.PreferenceDialog, this.toolStripMenuItemPreference_Click },
                { ShortcutKey.Reload, this.toolStripMenuItemReload_Click },
                { ShortcutKey.ToggleFullscreen, this.toolStripMenuItemFullScreen_Click },
                { ShortcutKey.ChangeDocumentDirection, this.ChangeDocumentDirection },
                { ShortcutKey.Help, this.toolStripMenuItemHelpContents_Click },
            };
            foreach (var command in commands)
            {
                if (key == keys[(int)command.Key])
                {
                    e.Handled = true;
                    command.Value(sender, e);
                    return;
                }
            }
        }

        private void ChangeDocumentDirection(object sender, EventArgs e)
        {
            // Flips the direction and applies it right away; the preference is written when the
            // form closes.
            this.userPreference.DocumentArrangeDirectionProperty = (DocumentArrangeDirection.RightToLeft == this.userPreference.DocumentArrangeDirectionProperty) ? DocumentArrangeDirection.LeftToRight : DocumentArrangeDirection.RightToLeft;
            this.UserPreferenceApply();
        }

        private void Form1_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted; everything else shows the no-drop cursor.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void Form1_DragDrop(object sender, DragEventArgs e)
        {
            string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (null != paths)
            {
                this.OpenPaths(paths);
            }
        }

        #endregion

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The folder stack is cleared first so that no cancelled recursive run starts another
            // folder. Then both listings are cancelled, preferences are saved, and temporary
            // folders made by DirectoryOrZipDirInfo are removed.
            this.recursiveFolders.Clear();
            this.bdi.CancelFromUIThread(true);
            this.bdiRecursive.CancelFromUIThread(true);
            this.userPreference.Save();
            DirectoryOrZipDirInfo.RemoveTmpDirs();
        }
    }
}
