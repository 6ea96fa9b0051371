namespace TwoPageView
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.flowLayoutPanelThumbnails = new System.Windows.Forms.FlowLayoutPanel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.toolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemOpenFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemReload = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemView = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSortOrder = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemFullScreen = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemNameAsc = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemNameDesc = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemLastUpdateTimeAsc = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemLastUpdateTimeDesc = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemTools = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemPreference = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemThumbnailCache = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemBookmarks = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemBookmarkAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemBookmarkEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemHelpContents = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemFile,
            this.toolStripMenuItemView,
            this.toolStripMenuItemTools,
            this.toolStripMenuItemBookmarks,
            this.toolStripMenuItemHelp});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            // 
            // toolStripMenuItemFile
            // 
            this.toolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemOpenFolder,
            this.toolStripMenuItemReload,
            this.toolStripSeparator1,
            this.toolStripMenuItemExit});
            this.toolStripMenuItemFile.Name = "toolStripMenuItemFile";
            resources.ApplyResources(this.toolStripMenuItemFile, "toolStripMenuItemFile");
            // 
            // toolStripMenuItemOpenFolder
            // 
            this.toolStripMenuItemOpenFolder.Name = "toolStripMenuItemOpenFolder";
            resources.ApplyResources(this.toolStripMenuItemOpenFolder, "toolStripMenuItemOpenFolder");
            this.toolStripMenuItemOpenFolder.Click += new System.EventHandler(this.toolStripMenuItemOpenFolder_Click);
            // 
            // toolStripMenuItemReload
            // 
            this.toolStripMenuItemReload.Name = "toolStripMenuItemReload";
            resources.ApplyResources(this.toolStripMenuItemReload, "toolStripMenuItemReload");
            this.toolStripMenuItemReload.Click += new System.EventHandler(this.toolStripMenuItemReload_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // toolStripMenuItemExit
            // 
            this.toolStripMenuItemExit.Name = "toolStripMenuItemExit";
            resources.ApplyResources(this.toolStripMenuItemExit, "toolStripMenuItemExit");
            this.toolStripMenuItemExit.Click += new System.EventHandler(this.toolStripMenuItemExit_Click);
            // 
            // toolStripMenuItemView
            // 
            this.toolStripMenuItemView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSortOrder,
            this.toolStripMenuItemFullScreen});
            this.toolStripMenuItemView.Name = "toolStripMenuItemView";
            resources.ApplyResources(this.toolStripMenuItemView, "toolStripMenuItemView");
            // 
            // toolStripMenuItemSortOrder
            // 
            this.toolStripMenuItemSortOrder.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemNameAsc,
            this.toolStripMenuItemNameDesc,
            this.toolStripMenuItemLastUpdateTimeAsc,
            this.toolStripMenuItemLastUpdateTimeDesc});
            this.toolStripMenuItemSortOrder.Name = "toolStripMenuItemSortOrder";
            resources.ApplyResources(this.toolStripMenuItemSortOrder, "toolStripMenuItemSortOrder");
            // 
            // toolStripMenuItemFullScreen
            // 
            this.toolStripMenuItemFullScreen.Name = "toolStripMenuItemFullScreen";
            resources.ApplyResources(this.toolStripMenuItemFullScreen, "toolStripMenuItemFullScreen");
            this.toolStripMenuItemFullScreen.Click += new System.EventHandler(this.toolStripMenuItemFullScreen_Click);
            // 
            // toolStripMenuItemNameAsc
            // 
            this.toolStripMenuItemNameAsc.Name = "toolStripMenuItemNameAsc";
            resources.ApplyResources(this.toolStripMenuItemNameAsc, "toolStripMenuItemNameAsc");
            this.toolStripMenuItemNameAsc.Click += new System.EventHandler(this.toolStripMenuItemSortOrder_Click);
            // 
            // toolStripMenuItemNameDesc
            // 
            this.toolStripMenuItemNameDesc.Name = "toolStripMenuItemNameDesc";
            resources.ApplyResources(this.toolStripMenuItemNameDesc, "toolStripMenuItemNameDesc");
            this.toolStripMenuItemNameDesc.Click += new System.EventHandler(this.toolStripMenuItemSortOrder_Click);
            // 
            // toolStripMenuItemLastUpdateTimeAsc
            // 
            this.toolStripMenuItemLastUpdateTimeAsc.Name = "toolStripMenuItemLastUpdateTimeAsc";
            resources.ApplyResources(this.toolStripMenuItemLastUpdateTimeAsc, "toolStripMenuItemLastUpdateTimeAsc");
            this.toolStripMenuItemLastUpdateTimeAsc.Click += new System.EventHandler(this.toolStripMenuItemSortOrder_Click);
            // 
            // toolStripMenuItemLastUpdateTimeDesc
            // 
            this.toolStripMenuItemLastUpdateTimeDesc.Name = "toolStripMenuItemLastUpdateTimeDesc";
            resources.ApplyResources(this.toolStripMenuItemLastUpdateTimeDesc, "toolStripMenuItemLastUpdateTimeDesc");
            this.toolStripMenuItemLastUpdateTimeDesc.Click += new System.EventHandler(this.toolStripMenuItemSortOrder_Click);
            // 
            // toolStripMenuItemTools
            // 
            this.toolStripMenuItemTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemPreference,
            this.toolStripMenuItemThumbnailCache});
            this.toolStripMenuItemTools.Name = "toolStripMenuItemTools";
            resources.ApplyResources(this.toolStripMenuItemTools, "toolStripMenuItemTools");
            // 
            // toolStripMenuItemPreference
            // 
            this.toolStripMenuItemPreference.Name = "toolStripMenuItemPreference";
            resources.ApplyResources(this.toolStripMenuItemPreference, "toolStripMenuItemPreference");
            this.toolStripMenuItemPreference.Click += new System.EventHandler(this.toolStripMenuItemPreference_Click);
            // 
            // toolStripMenuItemThumbnailCache
            // 
            this.toolStripMenuItemThumbnailCache.Name = "toolStripMenuItemThumbnailCache";
            resources.ApplyResources(this.toolStripMenuItemThumbnailCache, "toolStripMenuItemThumbnailCache");
            this.toolStripMenuItemThumbnailCache.Click += new System.EventHandler(this.toolStripMenuItemThumbnailCache_Click);
            // 
            // toolStripMenuItemBookmarks
            // 
            this.toolStripMenuItemBookmarks.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemBookmarkAdd,
            this.toolStripMenuItemBookmarkEdit,
            this.toolStripSeparator2});
            this.toolStripMenuItemBookmarks.Name = "toolStripMenuItemBookmarks";
            resources.ApplyResources(this.toolStripMenuItemBookmarks, "toolStripMenuItemBookmarks");
            this.toolStripMenuItemBookmarks.DropDownOpening += new System.EventHandler(this.toolStripMenuItemBookmarks_DropDownOpening);
            // 
            // toolStripMenuItemBookmarkAdd
            // 
            this.toolStripMenuItemBookmarkAdd.Name = "toolStripMenuItemBookmarkAdd";
            resources.ApplyResources(this.toolStripMenuItemBookmarkAdd, "toolStripMenuItemBookmarkAdd");
            this.toolStripMenuItemBookmarkAdd.Click += new System.EventHandler(this.toolStripMenuItemBookmarkAdd_Click);
            // 
            // toolStripMenuItemBookmarkEdit
            // 
            this.toolStripMenuItemBookmarkEdit.Name = "toolStripMenuItemBookmarkEdit";
            resources.ApplyResources(this.toolStripMenuItemBookmarkEdit, "toolStripMenuItemBookmarkEdit");
            this.toolStripMenuItemBookmarkEdit.Click += new System.EventHandler(this.toolStripMenuItemBookmarkEdit_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // toolStripMenuItemHelp
            // 
            this.toolStripMenuItemHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemHelpContents});
            this.toolStripMenuItemHelp.Name = "toolStripMenuItemHelp";
            resources.ApplyResources(this.toolStripMenuItemHelp, "toolStripMenuItemHelp");
            // 
            // toolStripMenuItemHelpContents
            // 
            this.toolStripMenuItemHelpContents.Name = "toolStripMenuItemHelpContents";
            resources.ApplyResources(this.toolStripMenuItemHelpContents, "toolStripMenuItemHelpContents");
            this.toolStripMenuItemHelpContents.Click += new System.EventHandler(this.toolStripMenuItemHelpContents_Click);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeView1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.flowLayoutPanelThumbnails);
            // 
            // treeView1
            // 
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.HideSelection = false;
            this.treeView1.Name = "treeView1";
            this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // flowLayoutPanelThumbnails
            // 
            resources.ApplyResources(this.flowLayoutPanelThumbnails, "flowLayoutPanelThumbnails");
            this.flowLayoutPanelThumbnails.AutoScroll = true;
            this.flowLayoutPanelThumbnails.Name = "flowLayoutPanelThumbnails";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripProgressBar1});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            this.toolStripStatusLabel1.Spring = true;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            resources.ApplyResources(this.toolStripProgressBar1, "toolStripProgressBar1");
            // 
            // Form1
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form1_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelThumbnails;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemFile;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemOpenFolder;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemReload;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemExit;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemView;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSortOrder;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemFullScreen;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemNameAsc;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemNameDesc;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemLastUpdateTimeAsc;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemLastUpdateTimeDesc;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemTools;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemPreference;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemThumbnailCache;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemBookmarks;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemBookmarkAdd;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemBookmarkEdit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemHelp;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemHelpContents;
    }
}
