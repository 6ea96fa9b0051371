/*
 * A settings dialog that copies a UserPreference into its controls, lets the user edit them, and
 * writes them back only when OK is pressed. The constructor builds the controls, keeps the
 * preference object, then runs UserPreferenceToForm, which fills the controls and the shortcutKeys
 * array. The Reset button runs that same fill from a freshly constructed UserPreference. Shortcut
 * edits are held as display strings in shortcutKeys, which the list box click, the key-up handler
 * and OK all share; OK converts them back to key strings. OK also raises ThumbnailMustUpdate when
 * a change needs the thumbnail screen rebuilt, so the caller can read it after the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TwoPageView.Properties;

namespace TwoPageView
{
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Drawing2D;
    using System.Globalization;

    /// <summary>ユーザー設定ダイアログ。</summary>
    public class FormUserPreference : Form
    {
        #region 定数

        /// <summary>サムネイルの大きさの上限。</summary>
        private const int THUMBNAIL_SIZE_MAX = 640;

        /// <summary>サムネイルの大きさの下限。</summary>
        private const int THUMBNAIL_SIZE_MIN = 1;

        #endregion 定数

        #region メンバ変数

        /// <summary>コンポーネント管理オブジェクト。</summary>
        private System.ComponentModel.IContainer components;

        /// <summary>OKボタン。</summary>
        private Button buttonOK;

        /// <summary>キャンセルボタン。</summary>
        private Button buttonCancel;

        /// <summary>フルスクリーン有無選択チェックボックス。</summary>
        private CheckBox checkBoxFullScreen;

        /// <summary>起動時動作設定グループボックス。</summary>
        private GroupBox groupBox1;

        /// <summary>カレントディレクトリ参照ボタン。</summary>
        private Button buttonBrowse;

        /// <summary>カレントディレクトリパス文字列入力テキストボックス。</summary>
        private TextBox textBoxOpenFolderPath;

        /// <summary>カレントディレクトリオープンチェックボックス。</summary>
        private CheckBox checkBoxOpenFolder;

        /// <summary>ページ並び方向選択グループ。</summary>
        private GroupBox groupBox3;

        /// <summary>左→右方向ラジオボタン</summary>
        private RadioButton radioButtonLeftToRight;

        /// <summary>右→左方向ラジオボタン</summary>
        private RadioButton radioButtonRightToLeft;

        /// <summary>キーボードショートカット選択リストボックス。</summary>
        private ListBox listBoxKeyboardShortcuts;

        /// <summary>キーボードショートカット設定グループ。</summary>
        private GroupBox groupBox2;

        /// <summary>キーボードショートカット選択リストボックスを説明するラベル。</summary>
        private Label label1;

        /// <summary>キーボードショートカット設定入力ボックス。</summary>
        private TextBox textBoxKBShortcut;

        /// <summary>画像読み込み設定グループ。</summary>
        private GroupBox groupBox4;

        /// <summary>サムネイルサイズ指定ラベル。</summary>
        private Label label2;

        /// <summary>サムネイルサイズ指定テキストボックス。</summary>
        private TextBox textBoxThumbnailSize;

        /// <summary>スライドショー間隔指定グループボックス。</summary>
        private GroupBox groupBox5;

        /// <summary>スライドショー間隔ラベル。</summary>
        private Label label3;

        /// <summary>スライドショー間隔指定テキストボックス。</summary>
        private TextBox textBoxSlideshowAdvanceMSec;

        /// <summary>背景色設定グループボックス。</summary>
        private GroupBox groupBox6;

        /// <summary>背景色変更ボタン。</summary>
        private Button buttonChangeBGColor;

        /// <summary>背景色表示ボックス。</summary>
        private PictureBox pictureBoxBGColor;

        /// <summary>ヘルプボタン。</summary>
        private Button buttonHelp;

        /// <summary>サムネイルモード設定グループボックス。</summary>
        private GroupBox groupBox7;

        /// <summary>1画面表示あり(上下回転)ラジオボタン</summary>
        private RadioButton radioButtonPageAlways1_Horizontal;

        /// <summary>1画面表示のみラジオボタン</summary>
        private RadioButton radioButtonPageAlways1;

        /// <summary>自動サムネイルモードラジオボタン</summary>
        private RadioButton radioButtonPageAutoSelect;

        /// <summary>フォルダ内のすべてのページをサムネイルロードチェックボックス。</summary>
        private CheckBox checkBoxPreloadAllImagesInFolder;

        /// <summary>ステータスバー表示グループ。</summary>
        private GroupBox groupBox8;

        /// <summary>ステータスバー表示有無チェックボックス。</summary>
        private CheckBox checkBoxDisplayStatusBar;

        /// <summary>イメージ画像拡縮アルゴリズム設定。</summary>
        private GroupBox groupBox9;

        /// <summary>主画像拡縮アルゴリズムを指定するコンボボックス。</summary>
        private ComboBox comboBoxScalingAlgorithm;
        /// <summary>
        /// Refills the controls from a new UserPreference through buttonReset_Click; nothing is
        /// saved until OK.
        /// </summary>
        private Button buttonReset;
        /// <summary>
        /// Fourth page-mode choice in groupBox7; it maps to
        /// PageViewModeSelection.Always1PageHorizontal270 both when loading and in buttonOK_Click.
        /// </summary>
        private RadioButton radioButtonPageAlways1_Horizontal270;
        /// <summary>
        /// Its seven resource items must stay in InterpolationMenuItemEnum order, because
        /// SelectedIndex is cast to and from that enum.
        /// </summary>
        private ComboBox comboBoxThumbnailScalingAlgorithm;
        private Label label5;
        private Label label4;
        /// <summary>
        /// Holds the temp-folder checkbox, path box and browse button.
        /// </summary>
        private GroupBox groupBox10;
        /// <summary>
        /// Its CheckedChanged handler enables or disables the path box and the browse button; the
        /// value is saved as UseSpecifiedTmpFolder on OK.
        /// </summary>
        private CheckBox checkBoxUseTmpDir;
        /// <summary>
        /// The text is copied to TmpFolderPath on OK exactly as typed; this dialog does not check
        /// it.
        /// </summary>
        private TextBox textBoxTmpDirPath;
        private Button buttonBrowseTmpDir;

        #endregion メンバ変数

        /// <summary>拡縮アルゴリズム選択肢の並び順。</summary>
        private enum InterpolationMenuItemEnum
        {
            /// <summary>最隣接内装1 (NearestNeighbor) </summary>
            NearestNeighbor = 0,

            /// <summary>最隣接補間2 (Low) </summary>
            Low = 1,

            /// <summary>標準線形補間 (Bilinear) </summary>
            Bilinear = 2,

            /// <summary>3次補間 (Bicubic) </summary>
            Bicubic = 3,

            /// <summary>高品質線形補間 (HighQualityBilinear) </summary>
            HighQualityBilinear = 4,

            /// <summary>3次補間高品質補間 (HighQualityBicubic) </summary>
            HighQualityBicubic = 5,

            /// <summary>高品質補間 (High) </summary>
            High = 6,
        }

        /// <summary>サムネイル画面の変更を要するか否か。</summary>
        private bool bThumbnailMustUpdate = false;

        /// <summary>ユーザー設定管理オブジェクト。</summary>
        private UserPreference userPreference;

        /// <summary>使用リソースマネージャ。</summary>
        private System.Resources.ResourceManager rm;

        /// <summary>ヘルプファイル名(パス付)</summary>
        private string helpFileName;

        /// <summary>キーボードショートカット文字列配列</summary>
        private string[] shortcutKeys;

        /// <summary>フォルダブラウザダイアログ</summary>
        private static FolderBrowserDialog fbd = new FolderBrowserDialog();

        /// <summary>使用しているリソースを後始末する。</summary>
        /// <param name="disposing">マネージリソースが破棄される場合 true、破棄されない場合は false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // base.Dispose runs whether or not disposing is true, so the Form still releases its
            // own resources.
            base.Dispose(disposing);
        }

        /// <summary>このフォームの初期化を行います。</summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUserPreference));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.checkBoxFullScreen = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.radioButtonLeftToRight = new System.Windows.Forms.RadioButton();
            this.radioButtonRightToLeft = new System.Windows.Forms.RadioButton();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.textBoxOpenFolderPath = new System.Windows.Forms.TextBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.radioButtonPageAlways1_Horizontal270 = new System.Windows.Forms.RadioButton();
            this.radioButtonPageAlways1_Horizontal = new System.Windows.Forms.RadioButton();
            this.radioButtonPageAlways1 = new System.Windows.Forms.RadioButton();
            this.radioButtonPageAutoSelect = new System.Windows.Forms.RadioButton();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.checkBoxDisplayStatusBar = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.checkBoxPreloadAllImagesInFolder = new System.Windows.Forms.CheckBox();
            this.textBoxThumbnailSize = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxOpenFolder = new System.Windows.Forms.CheckBox();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.pictureBoxBGColor = new System.Windows.Forms.PictureBox();
            this.buttonChangeBGColor = new System.Windows.Forms.Button();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBoxThumbnailScalingAlgorithm = new System.Windows.Forms.ComboBox();
            this.comboBoxScalingAlgorithm = new System.Windows.Forms.ComboBox();
            this.listBoxKeyboardShortcuts = new System.Windows.Forms.ListBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxKBShortcut = new System.Windows.Forms.TextBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.textBoxSlideshowAdvanceMSec = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.groupBox10 = new System.Windows.Forms.GroupBox();
            this.buttonBrowseTmpDir = new System.Windows.Forms.Button();
            this.textBoxTmpDirPath = new System.Windows.Forms.TextBox();
            this.checkBoxUseTmpDir = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBGColor)).BeginInit();
            this.groupBox9.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox10.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleDescription = null;
            this.buttonOK.AccessibleName = null;
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.BackgroundImage = null;
            this.buttonOK.Font = null;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleDescription = null;
            this.buttonCancel.AccessibleName = null;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.BackgroundImage = null;
            this.buttonCancel.Font = null;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // checkBoxFullScreen
            // 
            this.checkBoxFullScreen.AccessibleDescription = null;
            this.checkBoxFullScreen.AccessibleName = null;
            resources.ApplyResources(this.checkBoxFullScreen, "checkBoxFullScreen");
            this.checkBoxFullScreen.BackgroundImage = null;
            this.checkBoxFullScreen.Font = null;
            this.checkBoxFullScreen.Name = "checkBoxFullScreen";
            this.checkBoxFullScreen.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.buttonBrowse);
            this.groupBox1.Controls.Add(this.textBoxOpenFolderPath);
            this.groupBox1.Controls.Add(this.groupBox7);
            this.groupBox1.Controls.Add(this.groupBox8);
            this.groupBox1.Controls.Add(this.groupBox4);
            this.groupBox1.Controls.Add(this.checkBoxOpenFolder);
            this.groupBox1.Controls.Add(this.checkBoxFullScreen);
            this.groupBox1.Controls.Add(this.groupBox6);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.AccessibleDescription = null;
            this.groupBox3.AccessibleName = null;
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.BackgroundImage = null;
            this.groupBox3.Controls.Add(this.radioButtonLeftToRight);
            this.groupBox3.Controls.Add(this.radioButtonRightToLeft);
            this.groupBox3.Font = null;
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // radioButtonLeftToRight
            // 
            this.radioButtonLeftToRight.AccessibleDescription = null;
            this.radioButtonLeftToRight.AccessibleName = null;
            resources.ApplyResources(this.radioButtonLeftToRight, "radioButtonLeftToRight");
            this.radioButtonLeftToRight.BackgroundImage = null;
            this.radioButtonLeftToRight.Font = null;
            this.radioButtonLeftToRight.Name = "radioButtonLeftToRight";
            this.radioButtonLeftToRight.TabStop = true;
            this.radioButtonLeftToRight.UseVisualStyleBackColor = true;
            // 
            // radioButtonRightToLeft
            // 
            this.radioButtonRightToLeft.AccessibleDescription = null;
            this.radioButtonRightToLeft.AccessibleName = null;
            resources.ApplyResources(this.radioButtonRightToLeft, "radioButtonRightToLeft");
            this.radioButtonRightToLeft.BackgroundImage = null;
            this.radioButtonRightToLeft.Font = null;
            this.radioButtonRightToLeft.Name = "radioButtonRightToLeft";
            this.radioButtonRightToLeft.TabStop = true;
            this.radioButtonRightToLeft.UseVisualStyleBackColor = true;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.AccessibleDescription = null;
            this.buttonBrowse.AccessibleName = null;
            resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
            this.buttonBrowse.BackgroundImage = null;
            this.buttonBrowse.Font = null;
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // textBoxOpenFolderPath
            // 
            this.textBoxOpenFolderPath.AccessibleDescription = null;
            this.textBoxOpenFolderPath.AccessibleName = null;
            resources.ApplyResources(this.textBoxOpenFolderPath, "textBoxOpenFolderPath");
            this.textBoxOpenFolderPath.BackgroundImage = null;
            this.textBoxOpenFolderPath.Font = null;
            this.textBoxOpenFolderPath.Name = "textBoxOpenFolderPath";
            // 
            // groupBox7
            // 
            this.groupBox7.AccessibleDescription = null;
            this.groupBox7.AccessibleName = null;
            resources.ApplyResources(this.groupBox7, "groupBox7");
            this.groupBox7.BackgroundImage = null;
            this.groupBox7.Controls.Add(this.radioButtonPageAlways1_Horizontal270);
            this.groupBox7.Controls.Add(this.radioButtonPageAlways1_Horizontal);
            this.groupBox7.Controls.Add(this.radioButtonPageAlways1);
            this.groupBox7.Controls.Add(this.radioButtonPageAutoSelect);
            this.groupBox7.Font = null;
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.TabStop = false;
            // 
            // radioButtonPageAlways1_Horizontal270
            // 
            this.radioButtonPageAlways1_Horizontal270.AccessibleDescription = null;
            this.radioButtonPageAlways1_Horizontal270.AccessibleName = null;
            resources.ApplyResources(this.radioButtonPageAlways1_Horizontal270, "radioButtonPageAlways1_Horizontal270");
            this.radioButtonPageAlways1_Horizontal270.BackgroundImage = null;
            this.radioButtonPageAlways1_Horizontal270.Font = null;
            this.radioButtonPageAlways1_Horizontal270.Name = "radioButtonPageAlways1_Horizontal270";
            this.radioButtonPageAlways1_Horizontal270.TabStop = true;
            this.radioButtonPageAlways1_Horizontal270.UseVisualStyleBackColor = true;
            // 
            // radioButtonPageAlways1_Horizontal
            // 
            this.radioButtonPageAlways1_Horizontal.AccessibleDescription = null;
            this.radioButtonPageAlways1_Horizontal.AccessibleName = null;
            resources.ApplyResources(this.radioButtonPageAlways1_Horizontal, "radioButtonPageAlways1_Horizontal");
            this.radioButtonPageAlways1_Horizontal.BackgroundImage = null;
            this.radioButtonPageAlways1_Horizontal.Font = null;
            this.radioButtonPageAlways1_Horizontal.Name = "radioButtonPageAlways1_Horizontal";
            this.radioButtonPageAlways1_Horizontal.TabStop = true;
            this.radioButtonPageAlways1_Horizontal.UseVisualStyleBackColor = true;
            // 
            // radioButtonPageAlways1
            // 
            this.radioButtonPageAlways1.AccessibleDescription = null;
            this.radioButtonPageAlways1.AccessibleName = null;
            resources.ApplyResources(this.radioButtonPageAlways1, "radioButtonPageAlways1");
            this.radioButtonPageAlways1.BackgroundImage = null;
            this.radioButtonPageAlways1.Font = null;
            this.radioButtonPageAlways1.Name = "radioButtonPageAlways1";
            this.radioButtonPageAlways1.TabStop = true;
            this.radioButtonPageAlways1.UseVisualStyleBackColor = true;
            // 
            // radioButtonPageAutoSelect
            // 
            this.radioButtonPageAutoSelect.AccessibleDescription = null;
            this.radioButtonPageAutoSelect.AccessibleName = null;
            resources.ApplyResources(this.radioButtonPageAutoSelect, "radioButtonPageAutoSelect");
            this.radioButtonPageAutoSelect.BackgroundImage = null;
            this.radioButtonPageAutoSelect.Font = null;
            this.radioButtonPageAutoSelect.Name = "radioButtonPageAutoSelect";
            this.radioButtonPageAutoSelect.TabStop = true;
            this.radioButtonPageAutoSelect.UseVisualStyleBackColor = true;
            // 
            // groupBox8
            // 
            this.groupBox8.AccessibleDescription = null;
            this.groupBox8.AccessibleName = null;
            resources.ApplyResources(this.groupBox8, "groupBox8");
            this.groupBox8.BackgroundImage = null;
            this.groupBox8.Controls.Add(this.checkBoxDisplayStatusBar);
            this.groupBox8.Font = null;
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.TabStop = false;
            // 
            // checkBoxDisplayStatusBar
            // 
            this.checkBoxDisplayStatusBar.AccessibleDescription = null;
            this.checkBoxDisplayStatusBar.AccessibleName = null;
            resources.ApplyResources(this.checkBoxDisplayStatusBar, "checkBoxDisplayStatusBar");
            this.checkBoxDisplayStatusBar.BackgroundImage = null;
            this.checkBoxDisplayStatusBar.Font = null;
            this.checkBoxDisplayStatusBar.Name = "checkBoxDisplayStatusBar";
            this.checkBoxDisplayStatusBar.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.AccessibleDescription = null;
            this.groupBox4.AccessibleName = null;
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.BackgroundImage = null;
            this.groupBox4.Controls.Add(this.checkBoxPreloadAllImagesInFolder);
            this.groupBox4.Controls.Add(this.textBoxThumbnailSize);
            this.groupBox4.Controls.Add(this.label2);
            this.groupBox4.Font = null;
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // checkBoxPreloadAllImagesInFolder
            // 
            this.checkBoxPreloadAllImagesInFolder.AccessibleDescription = null;
            this.checkBoxPreloadAllImagesInFolder.AccessibleName = null;
            resources.ApplyResources(this.checkBoxPreloadAllImagesInFolder, "checkBoxPreloadAllImagesInFolder");
            this.checkBoxPreloadAllImagesInFolder.BackgroundImage = null;
            this.checkBoxPreloadAllImagesInFolder.Font = null;
            this.checkBoxPreloadAllImagesInFolder.Name = "checkBoxPreloadAllImagesInFolder";
            this.checkBoxPreloadAllImagesInFolder.UseVisualStyleBackColor = true;
            // 
            // textBoxThumbnailSize
            // 
            this.textBoxThumbnailSize.AccessibleDescription = null;
            this.textBoxThumbnailSize.AccessibleName = null;
            resources.ApplyResources(this.textBoxThumbnailSize, "textBoxThumbnailSize");
            this.textBoxThumbnailSize.BackgroundImage = null;
            this.textBoxThumbnailSize.Font = null;
            this.textBoxThumbnailSize.Name = "textBoxThumbnailSize";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // checkBoxOpenFolder
            // 
            this.checkBoxOpenFolder.AccessibleDescription = null;
            this.checkBoxOpenFolder.AccessibleName = null;
            resources.ApplyResources(this.checkBoxOpenFolder, "checkBoxOpenFolder");
            this.checkBoxOpenFolder.BackgroundImage = null;
            this.checkBoxOpenFolder.Font = null;
            this.checkBoxOpenFolder.Name = "checkBoxOpenFolder";
            this.checkBoxOpenFolder.UseVisualStyleBackColor = true;
            this.checkBoxOpenFolder.Click += new System.EventHandler(this.checkBoxOpenFolder_Click);
            // 
            // groupBox6
            // 
            this.groupBox6.AccessibleDescription = null;
            this.groupBox6.AccessibleName = null;
            resources.ApplyResources(this.groupBox6, "groupBox6");
            this.groupBox6.BackgroundImage = null;
            this.groupBox6.Controls.Add(this.pictureBoxBGColor);
            this.groupBox6.Controls.Add(this.buttonChangeBGColor);
            this.groupBox6.Font = null;
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.TabStop = false;
            // 
            // pictureBoxBGColor
            // 
            this.pictureBoxBGColor.AccessibleDescription = null;
            this.pictureBoxBGColor.AccessibleName = null;
            resources.ApplyResources(this.pictureBoxBGColor, "pictureBoxBGColor");
            this.pictureBoxBGColor.BackgroundImage = null;
            this.pictureBoxBGColor.Font = null;
            this.pictureBoxBGColor.ImageLocation = null;
            this.pictureBoxBGColor.Name = "pictureBoxBGColor";
            this.pictureBoxBGColor.TabStop = false;
            this.pictureBoxBGColor.Click += new System.EventHandler(this.pictureBoxBGColor_Click);
            // 
            // buttonChangeBGColor
            // 
            this.buttonChangeBGColor.AccessibleDescription = null;
            this.buttonChangeBGColor.AccessibleName = null;
            resources.ApplyResources(this.buttonChangeBGColor, "buttonChangeBGColor");
            this.buttonChangeBGColor.BackgroundImage = null;
            this.buttonChangeBGColor.Font = null;
            this.buttonChangeBGColor.Name = "buttonChangeBGColor";
            this.buttonChangeBGColor.UseVisualStyleBackColor = true;
            this.buttonChangeBGColor.Click += new System.EventHandler(this.buttonChangeBGColor_Click);
            // 
            // groupBox9
            // 
            this.groupBox9.AccessibleDescription = null;
            this.groupBox9.AccessibleName = null;
            resources.ApplyResources(this.groupBox9, "groupBox9");
            this.groupBox9.BackgroundImage = null;
            this.groupBox9.Controls.Add(this.label5);
            this.groupBox9.Controls.Add(this.label4);
            this.groupBox9.Controls.Add(this.comboBoxThumbnailScalingAlgorithm);
            this.groupBox9.Controls.Add(this.comboBoxScalingAlgorithm);
            this.groupBox9.Font = null;
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.TabStop = false;
            // 
            // label5
            // 
            this.label5.AccessibleDescription = null;
            this.label5.AccessibleName = null;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Font = null;
            this.label5.Name = "label5";
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Font = null;
            this.label4.Name = "label4";
            // 
            // comboBoxThumbnailScalingAlgorithm
            // 
            this.comboBoxThumbnailScalingAlgorithm.AccessibleDescription = null;
            this.comboBoxThumbnailScalingAlgorithm.AccessibleName = null;
            resources.ApplyResources(this.comboBoxThumbnailScalingAlgorithm, "comboBoxThumbnailScalingAlgorithm");
            this.comboBoxThumbnailScalingAlgorithm.BackgroundImage = null;
            this.comboBoxThumbnailScalingAlgorithm.Font = null;
            this.comboBoxThumbnailScalingAlgorithm.FormattingEnabled = true;
            this.comboBoxThumbnailScalingAlgorithm.Items.AddRange(new object[] {
            resources.GetString("comboBoxThumbnailScalingAlgorithm.Items"),
            resources.GetString("comboBoxThumbnailScalingAlgorithm.Items1"),
            resources.GetString("comboBoxThumbnailScalingAlgorithm.Items2"),
            resources.GetString("comboBoxThumbnailScalingAlgorithm.Items3"),
            resources.GetString("comboBoxThumbnailScalingAlgorithm.Items4"),
            resources.GetString("comboBoxThumbnailScalingAlgorithm.Items5"),
            resources.GetString("comboBoxThumbnailScalingAlgorithm.Items6")});
            this.comboBoxThumbnailScalingAlgorithm.Name = "comboBoxThumbnailScalingAlgorithm";
            // 
            // comboBoxScalingAlgorithm
            // 
            this.comboBoxScalingAlgorithm.AccessibleDescription = null;
            this.comboBoxScalingAlgorithm.AccessibleName = null;
            resources.ApplyResources(this.comboBoxScalingAlgorithm, "comboBoxScalingAlgorithm");
            this.comboBoxScalingAlgorithm.BackgroundImage = null;
            this.comboBoxScalingAlgorithm.Font = null;
            this.comboBoxScalingAlgorithm.FormattingEnabled = true;
            this.comboBoxScalingAlgorithm.Items.AddRange(new object[] {
            resources.GetString("comboBoxScalingAlgorithm.Items"),
            resources.GetString("comboBoxScalingAlgorithm.Items1"),
            resources.GetString("comboBoxScalingAlgorithm.Items2"),
            resources.GetString("comboBoxScalingAlgorithm.Items3"),
            resources.GetString("comboBoxScalingAlgorithm.Items4"),
            resources.GetString("comboBoxScalingAlgorithm.Items5"),
            resources.GetString("comboBoxScalingAlgorithm.Items6")});
            this.comboBoxScalingAlgorithm.Name = "comboBoxScalingAlgorithm";
            // 
            // listBoxKeyboardShortcuts
            // 
            this.listBoxKeyboardShortcuts.AccessibleDescription = null;
            this.listBoxKeyboardShortcuts.AccessibleName = null;
            resources.ApplyResources(this.listBoxKeyboardShortcuts, "listBoxKeyboardShortcuts");
            this.listBoxKeyboardShortcuts.BackgroundImage = null;
            this.listBoxKeyboardShortcuts.Font = null;
            this.listBoxKeyboardShortcuts.FormattingEnabled = true;
            this.listBoxKeyboardShortcuts.Name = "listBoxKeyboardShortcuts";
            this.listBoxKeyboardShortcuts.Click += new System.EventHandler(this.listBoxKeyboardShortcuts_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.AccessibleDescription = null;
            this.groupBox2.AccessibleName = null;
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.BackgroundImage = null;
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.textBoxKBShortcut);
            this.groupBox2.Controls.Add(this.listBoxKeyboardShortcuts);
            this.groupBox2.Font = null;
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // textBoxKBShortcut
            // 
            this.textBoxKBShortcut.AccessibleDescription = null;
            this.textBoxKBShortcut.AccessibleName = null;
            resources.ApplyResources(this.textBoxKBShortcut, "textBoxKBShortcut");
            this.textBoxKBShortcut.BackgroundImage = null;
            this.textBoxKBShortcut.Font = null;
            this.textBoxKBShortcut.Name = "textBoxKBShortcut";
            this.textBoxKBShortcut.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxKBShortcut_KeyUp);
            // 
            // groupBox5
            // 
            this.groupBox5.AccessibleDescription = null;
            this.groupBox5.AccessibleName = null;
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.BackgroundImage = null;
            this.groupBox5.Controls.Add(this.textBoxSlideshowAdvanceMSec);
            this.groupBox5.Controls.Add(this.label3);
            this.groupBox5.Font = null;
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // textBoxSlideshowAdvanceMSec
            // 
            this.textBoxSlideshowAdvanceMSec.AccessibleDescription = null;
            this.textBoxSlideshowAdvanceMSec.AccessibleName = null;
            resources.ApplyResources(this.textBoxSlideshowAdvanceMSec, "textBoxSlideshowAdvanceMSec");
            this.textBoxSlideshowAdvanceMSec.BackgroundImage = null;
            this.textBoxSlideshowAdvanceMSec.Font = null;
            this.textBoxSlideshowAdvanceMSec.Name = "textBoxSlideshowAdvanceMSec";
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // buttonHelp
            // 
            this.buttonHelp.AccessibleDescription = null;
            this.buttonHelp.AccessibleName = null;
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.BackgroundImage = null;
            this.buttonHelp.Font = null;
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // buttonReset
            // 
            this.buttonReset.AccessibleDescription = null;
            this.buttonReset.AccessibleName = null;
            resources.ApplyResources(this.buttonReset, "buttonReset");
            this.buttonReset.BackgroundImage = null;
            this.buttonReset.Font = null;
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // groupBox10
            // 
            this.groupBox10.AccessibleDescription = null;
            this.groupBox10.AccessibleName = null;
            resources.ApplyResources(this.groupBox10, "groupBox10");
            this.groupBox10.BackgroundImage = null;
            this.groupBox10.Controls.Add(this.buttonBrowseTmpDir);
            this.groupBox10.Controls.Add(this.textBoxTmpDirPath);
            this.groupBox10.Controls.Add(this.checkBoxUseTmpDir);
            this.groupBox10.Font = null;
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.TabStop = false;
            // 
            // buttonBrowseTmpDir
            // 
            this.buttonBrowseTmpDir.AccessibleDescription = null;
            this.buttonBrowseTmpDir.AccessibleName = null;
            resources.ApplyResources(this.buttonBrowseTmpDir, "buttonBrowseTmpDir");
            this.buttonBrowseTmpDir.BackgroundImage = null;
            this.buttonBrowseTmpDir.Font = null;
            this.buttonBrowseTmpDir.Name = "buttonBrowseTmpDir";
            this.buttonBrowseTmpDir.UseVisualStyleBackColor = true;
            this.buttonBrowseTmpDir.Click += new System.EventHandler(this.buttonBrowseTmpDir_Click);
            // 
            // textBoxTmpDirPath
            // 
            this.textBoxTmpDirPath.AccessibleDescription = null;
            this.textBoxTmpDirPath.AccessibleName = null;
            resources.ApplyResources(this.textBoxTmpDirPath, "textBoxTmpDirPath");
            this.textBoxTmpDirPath.BackgroundImage = null;
            this.textBoxTmpDirPath.Font = null;
            this.textBoxTmpDirPath.Name = "textBoxTmpDirPath";
            // 
            // checkBoxUseTmpDir
            // 
            this.checkBoxUseTmpDir.AccessibleDescription = null;
            this.checkBoxUseTmpDir.AccessibleName = null;
            resources.ApplyResources(this.checkBoxUseTmpDir, "checkBoxUseTmpDir");
            this.checkBoxUseTmpDir.BackgroundImage = null;
            this.checkBoxUseTmpDir.Font = null;
            this.checkBoxUseTmpDir.Name = "checkBoxUseTmpDir";
            this.checkBoxUseTmpDir.UseVisualStyleBackColor = true;
            this.checkBoxUseTmpDir.CheckedChanged += new System.EventHandler(this.checkBoxTmpDir_CheckedChanged);
            // 
            // FormUserPreference
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.groupBox10);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.groupBox9);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Font = null;
            this.Icon = null;
            this.Name = "FormUserPreference";
            this.Load += new System.EventHandler(this.FormUserPreference_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox8.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBGColor)).EndInit();
            this.groupBox9.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox10.ResumeLayout(false);
            this.groupBox10.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>サムネイル画面の変更を要するか否か。</summary>
        public bool ThumbnailMustUpdate
        {
            // Read-only. buttonOK_Click is the only place that sets the flag, and it never clears
            // it, so read it after ShowDialog returns.
            get
            {
                return bThumbnailMustUpdate;
            }
        }

        /// <summary>コンストラクタ。</summary>
        /// <param name="userPreference">ユーザー設定項</param>
        /// <param name="helpFileName">ヘルプファイル名。</param>
        public FormUserPreference(UserPreference userPreference, string helpFileName)
        {
            // Must run first, because UserPreferenceToForm writes to the controls created here.
            InitializeComponent();

            // buttonOK_Click writes the edited values into this object; Cancel and Reset leave it
            // alone.
            this.userPreference = userPreference;

            // Supplies the shortcut names, the SK_None text and the folder dialog descriptions.
            this.rm = Resources.ResourceManager;

            this.helpFileName = helpFileName;

            // One slot per ShortcutKey value from 0 to MAX-1; list box index i maps to slot i.
            this.shortcutKeys = new string[(int)ShortcutKey.MAX];

            this.UserPreferenceToForm(userPreference);
        }

        /// <summary>ユーザー設定値→フォーム選択項目設定。</summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "TwoPageView.UserPreference.BackColorGet", Justification = "just get background color, not color component itself")]
        private void UserPreferenceToForm(UserPreference up)
        {
            this.checkBoxFullScreen.Checked = up.FullScreen;

            this.checkBoxOpenFolder.Checked = up.OpenFolderWhenStartup;

            this.textBoxOpenFolderPath.Text = up.OpenFolderPath;

            // Setting Checked raises CheckedChanged only when the value actually changes, and that
            // event runs checkBoxTmpDir_CheckedChanged.
            this.checkBoxUseTmpDir.Checked = up.UseSpecifiedTmpFolder;

            this.textBoxTmpDirPath.Text = up.TmpFolderPath;

            // Applies the temp-folder setting to DirectoryOrZipDirInfo right away, before OK;
            // buttonReset_Click then restores the stored values after its own call.
            DirectoryOrZipDirInfo.SetPrefixOfTmpFolderPath(up.TmpFolderPath, up.UseSpecifiedTmpFolder);

            // Formatted with the invariant culture so that Convert.ToInt32 with the same culture
            // in buttonOK_Click parses it back.
            this.textBoxThumbnailSize.Text = string.Format(CultureInfo.InvariantCulture, "{0}", up.ThumbnailSize);

            this.textBoxSlideshowAdvanceMSec.Text = string.Format(CultureInfo.InvariantCulture, "{0}", up.SlideshowAdvanceMSec);

            // Same enabling rule as checkBoxOpenFolder_Click; that handler listens to Click, which
            // setting Checked in code does not raise.
            if (this.checkBoxOpenFolder.Checked == true)
            {
                this.textBoxOpenFolderPath.Enabled = true;
                this.buttonBrowse.Enabled = true;
            }
            else
            {
                this.textBoxOpenFolderPath.Enabled = false;
                this.buttonBrowse.Enabled = false;
            }

            // If the stored direction matches neither value, both buttons stay clear, and OK then
            // saves LeftToRight.
            this.radioButtonRightToLeft.Checked = (DocumentArrangeDirection.RightToLeft == up.DocumentArrangeDirectionProperty);
            this.radioButtonLeftToRight.Checked = (DocumentArrangeDirection.LeftToRight == up.DocumentArrangeDirectionProperty);

            // The preview box's BackColor is the value OK saves, so the color dialog only changes
            // this box.
            this.pictureBoxBGColor.BackColor = up.BackColor.Color();

            // サムネイルの見開き表示モードオプションを選択状態に

            this.radioButtonPageAutoSelect.Checked = (PageViewModeSelection.AutoSelect == up.PageViewModeSelectionProperty);
            // Each radio is set from its own comparison, so at most one of the four ends up
            // checked.
            this.radioButtonPageAlways1.Checked = (PageViewModeSelection.Always1Page == up.PageViewModeSelectionProperty);
            this.radioButtonPageAlways1_Horizontal.Checked = (PageViewModeSelection.Always1PageHorizontal == up.PageViewModeSelectionProperty);
            this.radioButtonPageAlways1_Horizontal270.Checked = (PageViewModeSelection.Always1PageHorizontal270 == up.PageViewModeSelectionProperty);

            this.checkBoxPreloadAllImagesInFolder.Checked = up.PreloadAllImageInTheFolder;

            this.checkBoxDisplayStatusBar.Checked = up.DisplayStatusBar;

            // Maps the stored mode to a combo index, e.g. HighQualityBicubic gives index 5. Any
            // other mode, such as Default, falls back to Bilinear, index 2.
            switch (up.InterpolationModeProperty)
            {
                case InterpolationMode.NearestNeighbor: this.comboBoxScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.NearestNeighbor; break;
                case InterpolationMode.Low: this.comboBoxScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.Low; break;
                case InterpolationMode.High: this.comboBoxScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.High; break;
                case InterpolationMode.Bilinear: this.comboBoxScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.Bilinear; break;
                case InterpolationMode.Bicubic: this.comboBoxScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.Bicubic; break;
                case InterpolationMode.HighQualityBilinear: this.comboBoxScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.HighQualityBilinear; break;
                case InterpolationMode.HighQualityBicubic: this.comboBoxScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.HighQualityBicubic; break;
                default: this.comboBoxScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.Bilinear; break;
            }

            // Same mapping for thumbnails. Note that OK falls back to HighQualityBicubic, not
            // Bilinear, when no item is selected.
            switch (up.ThumbnailInterpolationModeProperty)
            {
                case InterpolationMode.NearestNeighbor: this.comboBoxThumbnailScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.NearestNeighbor; break;
                case InterpolationMode.Low: this.comboBoxThumbnailScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.Low; break;
                case InterpolationMode.High: this.comboBoxThumbnailScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.High; break;
                case InterpolationMode.Bilinear: this.comboBoxThumbnailScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.Bilinear; break;
                case InterpolationMode.Bicubic: this.comboBoxThumbnailScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.Bicubic; break;
                case InterpolationMode.HighQualityBilinear: this.comboBoxThumbnailScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.HighQualityBilinear; break;
                case InterpolationMode.HighQualityBicubic: this.comboBoxThumbnailScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.HighQualityBicubic; break;
                default: this.comboBoxThumbnailScalingAlgorithm.SelectedIndex = (int)InterpolationMenuItemEnum.Bilinear; break;
            }

            // Loads the display form of each shortcut; the array length is ShortcutKey.MAX.
            for(int i = 0; i < shortcutKeys.Length; ++i)
            {
                this.shortcutKeys[i] = up.ShortcutKeyDisplayStringGet((ShortcutKey)i);
            }

            // Rebuilds the list only after every slot is filled, since the rebuild reads each
            // slot's Length.
            this.ListBoxKeyboardShortcutUpdate();
        }

        /// <summary>ショートカット一覧ボックス表示内容更新。</summary>
        private void ListBoxKeyboardShortcutUpdate()
        {
            // Clearing also drops the current selection, which is why textBoxKBShortcut_KeyUp sets
            // SelectedIndex again.
            this.listBoxKeyboardShortcuts.Items.Clear();

            // Each slot must be non-null here, because its Length is read.
            for (int i = 0; i < (int)ShortcutKey.MAX; ++i)
            {
                // Builds "name : key". The name is the resource looked up by the enum member name;
                // a slot with an empty string shows the SK_None resource text instead.
                string s = string.Format(CultureInfo.InvariantCulture, "{0} : {1}", rm.GetString(((ShortcutKey)i).ToString()), 0 < shortcutKeys[i].Length ? shortcutKeys[i] : rm.GetString("SK_None"));
                // Items are added in enum order, so item i stands for ShortcutKey i.
                this.listBoxKeyboardShortcuts.Items.Add(s);
            }
        }

        /// <summary>フォーム読み込み時処理。</summary>
        private void FormUserPreference_Load(object sender, EventArgs e)
        {
        }

        /// <summary>OK時動作。</summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "int is just variable name")]
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // 選択ページ状態を設定値に

            userPreference.FullScreen = this.checkBoxFullScreen.Checked;

            // The folder path is saved even when the checkbox is off.
            userPreference.OpenFolderWhenStartup = this.checkBoxOpenFolder.Checked;

            userPreference.OpenFolderPath = this.textBoxOpenFolderPath.Text;

            userPreference.UseSpecifiedTmpFolder = this.checkBoxUseTmpDir.Checked;

            userPreference.TmpFolderPath = this.textBoxTmpDirPath.Text;

            // Re-applies the temp-folder prefix with the values just saved.
            DirectoryOrZipDirInfo.SetPrefixOfTmpFolderPath(userPreference.TmpFolderPath, userPreference.UseSpecifiedTmpFolder);

            // Any state other than RightToLeft checked, including neither checked, saves
            // LeftToRight.
            userPreference.DocumentArrangeDirectionProperty = (this.radioButtonRightToLeft.Checked ? DocumentArrangeDirection.RightToLeft : DocumentArrangeDirection.LeftToRight);

            // AutoSelect stays the result when none of the other three radios is checked.
            PageViewModeSelection pvms = PageViewModeSelection.AutoSelect;

            if (this.radioButtonPageAlways1.Checked)
            {
                pvms = PageViewModeSelection.Always1Page;
            }
            else if (this.radioButtonPageAlways1_Horizontal.Checked)
            {
                pvms = PageViewModeSelection.Always1PageHorizontal;
            }
            else if (this.radioButtonPageAlways1_Horizontal270.Checked)
            {
                pvms = PageViewModeSelection.Always1PageHorizontal270;
            }

            // Thumbnails are flagged for rebuild only when the mode actually changes.
            if (userPreference.PageViewModeSelectionProperty != pvms)
            {
                userPreference.PageViewModeSelectionProperty = pvms;
                this.bThumbnailMustUpdate = true;
            }

            // Changing the preload option also requires a thumbnail rebuild.
            if (userPreference.PreloadAllImageInTheFolder != this.checkBoxPreloadAllImagesInFolder.Checked)
            {
                userPreference.PreloadAllImageInTheFolder = this.checkBoxPreloadAllImagesInFolder.Checked;
                this.bThumbnailMustUpdate = true;
            }

            userPreference.DisplayStatusBar = this.checkBoxDisplayStatusBar.Checked;

            // Saves the preview color, which may have come from the color dialog.
            userPreference.BackColorSet(this.pictureBoxBGColor.BackColor);

            // Converts the slots in place from display strings to key strings before handing the
            // array over.
            for (int i = 0; i < shortcutKeys.Length; ++i)
            {
                shortcutKeys[i] = UserPreference.ShortcutKeyDisplayStringToShortcutKeyString(shortcutKeys[i]);
            }

            userPreference.ShortcutKeys = shortcutKeys;

            try
            {
                // Non-numeric text such as "abc" throws FormatException, and values beyond the int
                // range throw OverflowException; both leave the stored size unchanged.
                int sz = Convert.ToInt32(this.textBoxThumbnailSize.Text, CultureInfo.InvariantCulture);

                // Clamps to 1..640: "0" becomes 1, "1000" becomes 640, and "200" stays 200.
                if (sz < THUMBNAIL_SIZE_MIN)
                {
                    sz = THUMBNAIL_SIZE_MIN;
                }

                if (THUMBNAIL_SIZE_MAX < sz)
                {
                    sz = THUMBNAIL_SIZE_MAX;
                }

                if (userPreference.ThumbnailSize != sz)
                {
                    userPreference.ThumbnailSize = sz;
                    // Reads the preload value already saved above: with preload on, a size change
                    // alone does not flag a rebuild.
                    if (!userPreference.PreloadAllImageInTheFolder)
                    {
                        this.bThumbnailMustUpdate = true;
                    }
                }
            }
            catch (System.FormatException fe)
            {
                // The error goes to the console only; the rest of OK still runs and the dialog
                // closes.
                Console.WriteLine(fe.ToString());
            }
            catch (System.OverflowException oe)
            {
                Console.WriteLine(oe.ToString());
            }

            try
            {
                // Any range checking belongs to SetSlideshowAdvanceMSec; if parsing fails, the
                // method is not called and the old interval stays.
                userPreference.SetSlideshowAdvanceMSec(Convert.ToInt32(this.textBoxSlideshowAdvanceMSec.Text, CultureInfo.InvariantCulture));
            }
            catch (System.FormatException fe)
            {
                Console.WriteLine(fe.ToString());
            }
            catch (System.OverflowException oe)
            {
                Console.WriteLine(oe.ToString());
            }

            // Bilinear is kept if SelectedIndex is -1 or matches no case.
            InterpolationMode mode = InterpolationMode.Bilinear;

            switch (this.comboBoxScalingAlgorithm.SelectedIndex)
            {
                case (int)InterpolationMenuItemEnum.NearestNeighbor: mode = InterpolationMode.NearestNeighbor; break;
                case (int)InterpolationMenuItemEnum.Low: mode = InterpolationMode.Low; break;
                case (int)InterpolationMenuItemEnum.High: mode = InterpolationMode.High; break;
                case (int)InterpolationMenuItemEnum.Bilinear: mode = InterpolationMode.Bilinear; break;
                case (int)InterpolationMenuItemEnum.Bicubic: mode = InterpolationMode.Bicubic; break;
                case (int)InterpolationMenuItemEnum.HighQualityBilinear: mode = InterpolationMode.HighQualityBilinear; break;
                case (int)InterpolationMenuItemEnum.HighQualityBicubic: mode = InterpolationMode.HighQualityBicubic; break;
            }

            // Unlike the thumbnail mode, a change here does not set the thumbnail flag.
            if (userPreference.InterpolationModeProperty != mode)
            {
                userPreference.InterpolationModeProperty = mode;
            }

            // Fallback for thumbnails when no item matches.
            mode = InterpolationMode.HighQualityBicubic;

            switch (this.comboBoxThumbnailScalingAlgorithm.SelectedIndex)
            {
                case (int)InterpolationMenuItemEnum.NearestNeighbor: mode = InterpolationMode.NearestNeighbor; break;
                case (int)InterpolationMenuItemEnum.Low: mode = InterpolationMode.Low; break;
                case (int)InterpolationMenuItemEnum.High: mode = InterpolationMode.High; break;
                case (int)InterpolationMenuItemEnum.Bilinear: mode = InterpolationMode.Bilinear; break;
                case (int)InterpolationMenuItemEnum.Bicubic: mode = InterpolationMode.Bicubic; break;
                case (int)InterpolationMenuItemEnum.HighQualityBilinear: mode = InterpolationMode.HighQualityBilinear; break;
                case (int)InterpolationMenuItemEnum.HighQualityBicubic: mode = InterpolationMode.HighQualityBicubic; break;
            }

            if (userPreference.ThumbnailInterpolationModeProperty != mode)
            {
                userPreference.ThumbnailInterpolationModeProperty = mode;
                // A thumbnail scaling change means the existing thumbnails must be redrawn.
                this.bThumbnailMustUpdate = true;
            }

            // DialogResult is set before Close so that ShowDialog returns OK to the caller.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>カレントディレクトリの指定をするか否かのチェックボックスの状態を受け取る。</summary>
        [SuppressMessage("Microsoft.Usage", "CA2209:LiteralsShouldBeSpelledCorrectly", MessageId = "パス", Justification = "it means path")]
        private void checkBoxOpenFolder_Click(object sender, EventArgs e)
        {
            // チェック状態に応じてパス入力ボックス、パス選択ボタンの有効無効を切り替える。

            if (this.checkBoxOpenFolder.Checked == true)
            {
                this.textBoxOpenFolderPath.Enabled = true;
                this.buttonBrowse.Enabled = true;
            }
            else
            {
                this.textBoxOpenFolderPath.Enabled = false;
                this.buttonBrowse.Enabled = false;
            }
        }

        /// <summary>Cancelボタン押下時処理。</summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Dialogresult = Cancelを返す。

            this.DialogResult = DialogResult.Cancel;
            // userPreference is left untouched, and the shortcut edits in shortcutKeys are lost
            // with the form.
            this.Close();
        }

        /// <summary>
        /// Uses the static fbd shared with the temp-folder browse, so the Description is set again
        /// each time, and SelectedPath carries over between opens and between dialog instances.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2209:LiteralsShouldBeSpelledCorrectly", MessageId = "パス", Justification = "it means path")]
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            fbd.Description = rm.GetString("SpecifyImageFolder");

            DialogResult dr = fbd.ShowDialog();

            // Cancelling the folder dialog leaves the path box as it was.
            if (dr != DialogResult.OK)
            {
                return;
            }

            this.textBoxOpenFolderPath.Text = fbd.SelectedPath;
        }

        private void listBoxKeyboardShortcuts_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected; the range check below catches that.
            int sel = this.listBoxKeyboardShortcuts.SelectedIndex;

            if (sel < 0 || (int)ShortcutKey.MAX <= sel)
            {
                return;
            }

            // Shows the slot's display string for editing, and the focus moves to the box so the
            // next key release lands in textBoxKBShortcut_KeyUp.
            this.textBoxKBShortcut.Text = this.shortcutKeys[sel];

            this.textBoxKBShortcut.Focus();
        }

        /// <summary>キーボードショートカット入力ボックスにフォーカスがあるときのキーアップ動作。</summary>
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods", Justification = "it's enum")]
        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", Justification = "it's simple")]
        [SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", Justification = "it's simple")]
        private void textBoxKBShortcut_KeyUp(object sender, KeyEventArgs e)
        {
            // 一覧選択をしていない場合は何もしない。

            int sel = this.listBoxKeyboardShortcuts.SelectedIndex;

            // Key releases are ignored until a shortcut row is selected.
            if (sel < 0 || (int)ShortcutKey.MAX <= sel)
            {
                return;
            }

            // Uses only the key code's enum name, e.g. F5 gives "F5"; modifiers are not included.
            // Releasing Shift alone stores "ShiftKey", because every key release overwrites the
            // slot.
            shortcutKeys[sel] = UserPreference.ShortcutKeyStringToShortcutKeyDisplayString("" + e.KeyCode);

            // Shows the converted display string in the box.
            textBoxKBShortcut.Text = shortcutKeys[sel];

            // 選択肢を更新。

            ListBoxKeyboardShortcutUpdate();

            // 入力ボックスを切り替えた時に選択肢のハイライトがもとに戻るのを回避するため再度代入する。

            listBoxKeyboardShortcuts.SelectedIndex = sel;
        }

        /// <summary>背景色変更ボタン押下時動作。</summary>
        private void buttonChangeBGColor_Click(object sender, EventArgs e)
        {
            // 起動時点の背景色で色変更ダイアログを書き起こす。

            using (ColorDialog cd = new ColorDialog())
            {
                // Shows the Help button in the color dialog.
                cd.ShowHelp = true;

                // Starts from the saved color, not the current preview, so a second visit before
                // OK does not start from the last pick.
                cd.Color = userPreference.BackColor.Color();

                if (DialogResult.OK == cd.ShowDialog()) // ダイアログでOKボタンが押された時
                {
                   // Only the preview changes here; BackColorSet in buttonOK_Click saves it.
                   this.pictureBoxBGColor.BackColor = cd.Color;
                }
            }
        }

        /// <summary>背景色表示ダイアログ押下時動作。</summary>
        private void pictureBoxBGColor_Click(object sender, EventArgs e)
        {
            // Clicking the preview box opens the same color dialog.
            this.buttonChangeBGColor_Click(sender, e);
        }

        /// <summary>ヘルプボタン押下動作処理。</summary>
        [SuppressMessage("Microsoft.Usage", "CA2209:LiteralsShouldBeSpelledCorrectly", MessageId = "右クリック", Justification = "it means right click[man]")]
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            // The "file::/customize.htm" form opens that topic inside the compiled help file named
            // by helpFileName.
            Help.ShowHelp(this, helpFileName, string.Format(CultureInfo.InvariantCulture, "{0}::/customize.htm", helpFileName));
        }

        /// <summary>リセットボタン押下時動作。</summary>
        private void buttonReset_Click(object sender, EventArgs e)
        {
            // 設定値を初期化する。

            UserPreference up = new UserPreference();

            // 設定値をフォームに転写する。

            this.UserPreferenceToForm(up);

            // 一時フォルダは OK を押すまで元の設定のままにする。
            DirectoryOrZipDirInfo.SetPrefixOfTmpFolderPath(userPreference.TmpFolderPath, userPreference.UseSpecifiedTmpFolder);
        }

        /// <summary>テンポラリ参照ボタン押下時処理。</summary>
        [SuppressMessage("Microsoft.Usage", "CA2209:LiteralsShouldBeSpelledCorrectly", MessageId = "パス", Justification = "it means path")]
        private void buttonBrowseTmpDir_Click(object sender, EventArgs e)
        {
            // Same shared dialog as buttonBrowse_Click, with its own description.
            fbd.Description = rm.GetString("SpecifyTmpFolder");

            DialogResult dr = fbd.ShowDialog();

            if (dr != DialogResult.OK)
            {
                return;
            }
            
            // The chosen path fills the text box only; nothing is saved before OK.
            this.textBoxTmpDirPath.Text = fbd.SelectedPath;
        }

        /// <summary>テンポラリ使用か否かのチェックボックスのチェック状態取得。</summary>
        [SuppressMessage("Microsoft.Usage", "CA2209:LiteralsShouldBeSpelledCorrectly", MessageId = "パス", Justification = "it means path")]
        private void checkBoxTmpDir_CheckedChanged(object sender, EventArgs e)
        {
            // チェック状態に応じてパス入力ボックス、パス選択ボタンの有効無効を切り替える。

            if (this.checkBoxUseTmpDir.Checked == true)
            {
                // Runs whenever Checked changes, including when UserPreferenceToForm sets it in
                // code.
                this.textBoxTmpDirPath.Enabled = true;
                this.buttonBrowseTmpDir.Enabled = true;
            }
            else
            {
                this.textBoxTmpDirPath.Enabled = false;
                this.buttonBrowseTmpDir.Enabled = false;
            }
        }
    }
}
