/*
 * Provides a settings dialog for a thumbnail cache and the cache itself, which stores JPEG
 * thumbnails in one appended binary file plus a text index mapping each image path to its record's
 * byte offset. The dialog polls the shared ThumbnailCache about 30 times a second to show hit
 * statistics and scroll a per-worker activity strip, and it moves or resets the cache files on
 * request. ThumbnailCacheEntry serializes one record, and ThumbnailCache appends records, looks
 * them up by path and rebuilds empty files whenever reading fails. LoadFromFile must run first,
 * because it sets the file paths that every other file operation uses.
 */
using System;
using System.IO;
using System.Globalization;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Text;

namespace TwoPageView
{
	/// <summary>
	/// Holds references to the main form, the cache, the background iterator and the user
	/// preferences; it only reads their state and forwards start and stop requests to the main
	/// form.
	/// </summary>
	public class ThumbnailCacheSettings : Form
	{
		/// <summary>
		/// Integer division gives 33 milliseconds between display refreshes.
		/// </summary>
		private const int DISP_UPDATE_INTERVAL_FAST = 1000/30;

		private System.ComponentModel.IContainer components;
		private Button buttonOK;
		private GroupBox groupBox1;
		private Button buttonSelectDifferentLocation;
		private TextBox textBoxThumbnailCacheFolder;
		private GroupBox groupBox2;
		private Button buttonResetThumbnailCache;
		private Label labelThumbnailCacheStatus;
		private GroupBox groupBox3;
		private Label label1;
		private Button buttonStartCreateThumbnail;
		private Button buttonThumbnailFolderSelect;
		private TextBox textBoxThumbnailCreateFolder;
		private Button buttonStop;
		private CheckBox checkBoxDispNumberOfThumbnailsInFolderTree;
		private GroupBox groupBox4;
		private PictureBox pictureBox1;
		private CheckBox checkBoxThreadMonitor;
		private ThumbnailCache thumbnailCache;
		private UserPreference userPreference;
		private System.Resources.ResourceManager rm;
		/// <summary>
		/// Created in the constructor rather than in InitializeComponent, so it is not in
		/// components and Dispose releases it separately.
		/// </summary>
		private System.Windows.Forms.Timer updateTimer;
		private Form1 form1;
		private BackgroundDirectoryIterator bdi;

		/// <summary>
		/// The timer is disposed here so that its Tick no longer calls DispUpdate on a closed form.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose ();
			}
			if (disposing && (updateTimer != null))
			{
				updateTimer.Dispose ();
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// Designer layout: most sizes, positions and texts come from the form's resources, and
		/// both check boxes start checked before the constructor overrides one from preferences.
		/// </summary>
		private void InitializeComponent ()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ThumbnailCacheSettings));
			this.buttonOK = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.buttonSelectDifferentLocation = new System.Windows.Forms.Button();
			this.textBoxThumbnailCacheFolder = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.buttonResetThumbnailCache = new System.Windows.Forms.Button();
			this.labelThumbnailCacheStatus = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.checkBoxThreadMonitor = new System.Windows.Forms.CheckBox();
			this.buttonStop = new System.Windows.Forms.Button();
			this.buttonStartCreateThumbnail = new System.Windows.Forms.Button();
			this.buttonThumbnailFolderSelect = new System.Windows.Forms.Button();
			this.textBoxThumbnailCreateFolder = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.checkBoxDispNumberOfThumbnailsInFolderTree = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.buttonSelectDifferentLocation);
			this.groupBox1.Controls.Add(this.textBoxThumbnailCacheFolder);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// buttonSelectDifferentLocation
			// 
			resources.ApplyResources(this.buttonSelectDifferentLocation, "buttonSelectDifferentLocation");
			this.buttonSelectDifferentLocation.Name = "buttonSelectDifferentLocation";
			this.buttonSelectDifferentLocation.UseVisualStyleBackColor = true;
			this.buttonSelectDifferentLocation.Click += new System.EventHandler(this.buttonSelectDifferentLocation_Click);
			// 
			// textBoxThumbnailCacheFolder
			// 
			resources.ApplyResources(this.textBoxThumbnailCacheFolder, "textBoxThumbnailCacheFolder");
			this.textBoxThumbnailCacheFolder.Name = "textBoxThumbnailCacheFolder";
			this.textBoxThumbnailCacheFolder.ReadOnly = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.buttonResetThumbnailCache);
			this.groupBox2.Controls.Add(this.labelThumbnailCacheStatus);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// buttonResetThumbnailCache
			// 
			resources.ApplyResources(this.buttonResetThumbnailCache, "buttonResetThumbnailCache");
			this.buttonResetThumbnailCache.Name = "buttonResetThumbnailCache";
			this.buttonResetThumbnailCache.UseVisualStyleBackColor = true;
			this.buttonResetThumbnailCache.Click += new System.EventHandler(this.buttonResetThumbnailCache_Click);
			// 
			// labelThumbnailCacheStatus
			// 
			resources.ApplyResources(this.labelThumbnailCacheStatus, "labelThumbnailCacheStatus");
			this.labelThumbnailCacheStatus.Name = "labelThumbnailCacheStatus";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.groupBox4);
			this.groupBox3.Controls.Add(this.checkBoxThreadMonitor);
			this.groupBox3.Controls.Add(this.buttonStop);
			this.groupBox3.Controls.Add(this.buttonStartCreateThumbnail);
			this.groupBox3.Controls.Add(this.buttonThumbnailFolderSelect);
			this.groupBox3.Controls.Add(this.textBoxThumbnailCreateFolder);
			this.groupBox3.Controls.Add(this.label1);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.pictureBox1);
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// checkBoxThreadMonitor
			// 
			resources.ApplyResources(this.checkBoxThreadMonitor, "checkBoxThreadMonitor");
			this.checkBoxThreadMonitor.Checked = true;
			this.checkBoxThreadMonitor.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxThreadMonitor.Name = "checkBoxThreadMonitor";
			this.checkBoxThreadMonitor.UseVisualStyleBackColor = true;
			this.checkBoxThreadMonitor.CheckedChanged += new System.EventHandler(this.checkBoxThreadMonitor_CheckedChanged);
			// 
			// buttonStop
			// 
			resources.ApplyResources(this.buttonStop, "buttonStop");
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.UseVisualStyleBackColor = true;
			this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
			// 
			// buttonStartCreateThumbnail
			// 
			resources.ApplyResources(this.buttonStartCreateThumbnail, "buttonStartCreateThumbnail");
			this.buttonStartCreateThumbnail.Name = "buttonStartCreateThumbnail";
			this.buttonStartCreateThumbnail.UseVisualStyleBackColor = true;
			this.buttonStartCreateThumbnail.Click += new System.EventHandler(this.buttonStartCreateThumbnail_Click);
			// 
			// buttonThumbnailFolderSelect
			// 
			resources.ApplyResources(this.buttonThumbnailFolderSelect, "buttonThumbnailFolderSelect");
			this.buttonThumbnailFolderSelect.Name = "buttonThumbnailFolderSelect";
			this.buttonThumbnailFolderSelect.UseVisualStyleBackColor = true;
			this.buttonThumbnailFolderSelect.Click += new System.EventHandler(this.buttonThumbnailFolderSelect_Click);
			// 
			// textBoxThumbnailCreateFolder
			// 
			resources.ApplyResources(this.textBoxThumbnailCreateFolder, "textBoxThumbnailCreateFolder");
			this.textBoxThumbnailCreateFolder.Name = "textBoxThumbnailCreateFolder";
			this.textBoxThumbnailCreateFolder.ReadOnly = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// checkBoxDispNumberOfThumbnailsInFolderTree
			// 
			resources.ApplyResources(this.checkBoxDispNumberOfThumbnailsInFolderTree, "checkBoxDispNumberOfThumbnailsInFolderTree");
			this.checkBoxDispNumberOfThumbnailsInFolderTree.Checked = true;
			this.checkBoxDispNumberOfThumbnailsInFolderTree.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxDispNumberOfThumbnailsInFolderTree.Name = "checkBoxDispNumberOfThumbnailsInFolderTree";
			this.checkBoxDispNumberOfThumbnailsInFolderTree.UseVisualStyleBackColor = true;
			this.checkBoxDispNumberOfThumbnailsInFolderTree.CheckedChanged += new System.EventHandler(this.checkBoxDispNumberOfThumbnailsInFolderTree_CheckedChanged);
			// 
			// ThumbnailCacheSettings
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.checkBoxDispNumberOfThumbnailsInFolderTree);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.buttonOK);
			this.Name = "ThumbnailCacheSettings";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Static, so one dialog instance is reused by every settings window; each handler sets
		/// Description and SelectedPath before showing it.
		/// </summary>
		private static FolderBrowserDialog fbd = new FolderBrowserDialog ();

		/// <summary>
		/// userPreference is checked before any control is built; the other references are stored
		/// as given.
		/// </summary>
		public ThumbnailCacheSettings (Form1 form1, ThumbnailCache thumbnailCache, BackgroundDirectoryIterator bdi, UserPreference userPreference)
		{
			if (userPreference == null)
			{
				throw new ArgumentNullException("userPreference");
			}
			InitializeComponent ();

			this.form1 = form1;
			this.thumbnailCache = thumbnailCache;
			this.bdi = bdi;
			this.userPreference = userPreference;
			rm = TwoPageView.Properties.Resources.ResourceManager;
			textBoxThumbnailCreateFolder.Text = InitialThumbnailCreateFolder ();
			// Setting Checked fires CheckedChanged, which finds the preference already equal and
			// so skips the tree refresh.
			checkBoxDispNumberOfThumbnailsInFolderTree.Checked = userPreference.DisplayNumberOfThumbnailImagesInFolderTree;
			// A blank image of the box's size must exist before DispThreadMonitor runs, because
			// that method draws from and then disposes the current image.
			pictureBox1.Image = new Bitmap (pictureBox1.Width, pictureBox1.Height);

			// Filled once here so the labels show values before the first timer tick.
			this.DispUpdate ();

			updateTimer = new System.Windows.Forms.Timer ();
			updateTimer.Interval = DISP_UPDATE_INTERVAL_FAST;
			updateTimer.Tick += this.UpdateTimer_Tick;
			updateTimer.Start ();
		}

		/// <summary>
		/// Uses the folder selected in the main form if it still exists on disk, otherwise the
		/// user's Personal (documents) folder.
		/// </summary>
		private string InitialThumbnailCreateFolder ()
		{
			if (null != form1.SelectedDirInfo)
			{
				string dirPath = form1.SelectedDirInfo.FullName;
				if (Directory.Exists (dirPath))
				{
					return dirPath;
				}
			}
			return Environment.GetFolderPath (Environment.SpecialFolder.Personal);
		}

		private void UpdateTimer_Tick (object myObject, EventArgs myEventArgs)
		{
			this.DispUpdate ();
		}

		/// <summary>
		/// Builds each frame by copying the previous image one pixel to the left and painting a
		/// fresh rightmost column, so the box scrolls like a chart recorder with one column per
		/// timer tick.
		/// </summary>
		private void DispThreadMonitor ()
		{
			Pen labelPen = new Pen (Color.Black);
			Pen[] lifePens = new Pen [5];
			lifePens[0] = new Pen (Color.FromArgb (255, 60, 89, 210));
			lifePens[1] = new Pen (Color.FromArgb (255, 68, 130, 232));
			lifePens[2] = new Pen (Color.FromArgb (255, 98, 171, 244));
			lifePens[3] = new Pen (Color.FromArgb (255, 125, 203, 247));
			lifePens[4] = new Pen (Color.FromArgb (255, 182, 238, 250));

			Bitmap bitmap = new Bitmap (pictureBox1.Width, pictureBox1.Height);
			Graphics graphics = Graphics.FromImage (bitmap);

			// Each child process gets an equal horizontal band; for example a height of 100 with 3
			// processes gives bands of 33 rows at y = 0, 33 and 66, and the last row only gets the
			// black line.
			int bandHeight = pictureBox1.Height / bdi.ChildProcessNum;
			int margin = 0;

			int rightEnd = pictureBox1.Width - 1;

			// The old frame drawn at x = -1 loses its leftmost column and leaves the right column
			// to be repainted.
			graphics.DrawImage (pictureBox1.Image, -1, 0);
			// The whole right column is first painted black; bands for processes with a status are
			// then drawn over it.
			graphics.DrawLine (labelPen, rightEnd, 0, rightEnd, pictureBox1.Height);

			for (int i=0; i < bdi.ChildProcessNum; i++)
			{
				BackgroundWorkerWithProcess.Status status = bdi.ChildProcessWorkStatusGet (i);
				if (null == status)
				{
					// Stops at the first process without a status, so later bands keep only the
					// black line for this column.
					break;
				}
				int yTop = i * bandHeight;
				int lineHeight = bandHeight - margin;
				// The colour cycles through the five pens as StartTick / 10000 changes; for
				// example StartTick 123456 gives 12 % 5 = 2, the third pen.
				graphics.DrawLine (lifePens[status.StartTick / 10000 % lifePens.Length], rightEnd, yTop, rightEnd, yTop + lineHeight);
			}
			graphics.Dispose ();
			labelPen.Dispose ();
			foreach (Pen lifePen in lifePens)
			{
				lifePen.Dispose ();
			}
			// The previous image is disposed only after it has been copied into the new bitmap.
			pictureBox1.Image.Dispose ();
			pictureBox1.Image = bitmap;
		}

		/// <summary>
		/// Runs on every timer tick and after each button action, recomputing the statistics text
		/// and which buttons are enabled from current state.
		/// </summary>
		private void DispUpdate ()
		{
			// The hit rate is 100 × hits / requests with one decimal, for example 40 hits in 50
			// requests shows 80.0; zero requests shows 0 instead of dividing by zero.
			labelThumbnailCacheStatus.Text = string.Format (CultureInfo.InvariantCulture, "{0}: {1}\n{2}: {3}\n{4}: {5}\n{6}: {7:F1}",
						rm.GetString ("ThumbnailCacheSearchNum")
						, thumbnailCache.CacheSearchRequestNumber
						, rm.GetString ("ThumbnailCacheNum")
						, thumbnailCache.CacheFileNumber
						, rm.GetString ("ThumbnailCacheTooOldNum")
						, thumbnailCache.TooOldEntryNumber
						, rm.GetString ("ThumbnailCacheHitPercent")
						, (0 == thumbnailCache.CacheSearchRequestNumber) ? 0 : (100.0 * thumbnailCache.CacheHitNumber) / thumbnailCache.CacheSearchRequestNumber
						);
			textBoxThumbnailCacheFolder.Text = userPreference.ThumbnailCacheFolder;
			// Creation can start only when the folder text is non-empty, names an existing
			// directory and no background creation is running.
			if (0 < textBoxThumbnailCreateFolder.Text.Length && Directory.Exists (textBoxThumbnailCreateFolder.Text) && !form1.BackgroundRecursiveThumbnailCreaterIsBusy ())
			{
				buttonStartCreateThumbnail.Enabled = true;
			}
			else
			{
				buttonStartCreateThumbnail.Enabled = false;
			}
			// Stop is enabled exactly while the background creator reports busy.
			if (form1.BackgroundRecursiveThumbnailCreaterIsBusy ())
			{
				buttonStop.Enabled = true;
			}
			else
			{
				buttonStop.Enabled = false;
			}
			// the cache is not moved while the creation writes to it
			buttonSelectDifferentLocation.Enabled = !buttonStop.Enabled;
			// The strip scrolls only while monitoring is on; unchecked, the last frame is left as
			// is.
			if (checkBoxThreadMonitor.Checked)
			{
				this.DispThreadMonitor ();
			}
		}

		private void buttonOK_Click (object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close ();
		}

		private void buttonResetThumbnailCache_Click (object sender, EventArgs e)
		{
			// Deletes every cached thumbnail by recreating both files empty at the current
			// location.
			thumbnailCache.FileInit();
			this.DispUpdate ();
		}

		/// <summary>
		/// Moves the index file and then the image file into the chosen folder, and only after both
		/// moves succeed switches the cache and the preference to it.
		/// </summary>
		private void buttonSelectDifferentLocation_Click (object sender, EventArgs e)
		{
			fbd.Description = rm.GetString ("SpecifyThumbnailCacheFolder");
			fbd.SelectedPath = userPreference.ThumbnailCacheFolder;
			DialogResult result = fbd.ShowDialog();
			if (DialogResult.OK != result)
			{
				return;
			}
			try
			{
				// The file names start with a directory separator, so plain concatenation with the
				// folder path forms the full path.
				File.Move (userPreference.ThumbnailCacheFolder + ThumbnailCache.IndexFileName, fbd.SelectedPath + ThumbnailCache.IndexFileName);
				try
				{
					File.Move (userPreference.ThumbnailCacheFolder + ThumbnailCache.ImageFileName, fbd.SelectedPath + ThumbnailCache.ImageFileName);
				}
				catch (IOException)
				{
					// the index goes back, so that both files stay together
					File.Move (fbd.SelectedPath + ThumbnailCache.IndexFileName, userPreference.ThumbnailCacheFolder + ThumbnailCache.IndexFileName);
					// Rethrown so the outer handler logs it and returns without touching the cache
					// or the preference.
					throw;
				}
			}
			catch (IOException ioe)
			{
				// e.g. the folder already has cache files
				System.Console.WriteLine ("E: ThumbnailCacheSettings cache not moved {0}", ioe.Message);
				return;
			}
			// Reloads from the new folder before the preference changes, so the cache's paths
			// point at the moved files.
			thumbnailCache.LoadFromFile (fbd.SelectedPath);
			userPreference.ThumbnailCacheFolder = fbd.SelectedPath;
			this.DispUpdate ();
		}

		/// <summary>
		/// Only changes the folder shown in the text box; DispUpdate then re-evaluates whether
		/// Start may be enabled.
		/// </summary>
		private void buttonThumbnailFolderSelect_Click (object sender, EventArgs e)
		{
			fbd.Description = rm.GetString ("SpecifyThumbnailCreateFolder");
			fbd.SelectedPath = textBoxThumbnailCreateFolder.Text;
			DialogResult result = fbd.ShowDialog();
			if (DialogResult.OK != result)
			{
				return;
			}
			textBoxThumbnailCreateFolder.Text = fbd.SelectedPath;
			this.DispUpdate ();
		}

		private void buttonStartCreateThumbnail_Click (object sender, EventArgs e)
		{
			// Disabled at once so a second click cannot start another run; the next DispUpdate
			// recomputes it from the creator's busy state.
			buttonStartCreateThumbnail.Enabled = false;
			form1.BackgroundRecursiveThumbnailCacheCreationStart (textBoxThumbnailCreateFolder.Text);
		}

		private void buttonStop_Click (object sender, EventArgs e)
		{
			form1.BackgroundRecursiveThumbnailCacheCreationStop ();
		}

		private void checkBoxDispNumberOfThumbnailsInFolderTree_CheckedChanged (object sender, EventArgs e)
		{
			// The comparison skips the tree refresh when the box merely mirrors the stored value,
			// as happens in the constructor.
			if (userPreference.DisplayNumberOfThumbnailImagesInFolderTree != checkBoxDispNumberOfThumbnailsInFolderTree.Checked)
			{
				userPreference.DisplayNumberOfThumbnailImagesInFolderTree = checkBoxDispNumberOfThumbnailsInFolderTree.Checked;
				form1.TreeViewRefresh ();
			}
		}

		private void checkBoxThreadMonitor_CheckedChanged (object sender, EventArgs e)
		{
			// Turning monitoring off replaces the strip with a blank bitmap, so it starts empty
			// when turned back on.
			if (!checkBoxThreadMonitor.Checked)
			{
				pictureBox1.Image.Dispose ();
				pictureBox1.Image = new Bitmap (pictureBox1.Width, pictureBox1.Height);
			}
		}
	}

	/// <summary>
	/// One cache record: the source file's timestamp and size, used to detect stale thumbnails, the
	/// original image dimensions and the thumbnail bitmap.
	/// </summary>
	public class ThumbnailCacheEntry
	{
		/// <summary>
		/// Upper bound, 1 MiB, accepted for a stored JPEG's byte count when reading; larger or
		/// non-positive counts are treated as corrupt data.
		/// </summary>
		private const int CACHE_IMAGE_SIZE_MAX = 1048576;

		private DateTime dateTime;
		private long fileSize;
		/// <summary>
		/// Only meaningful after Write, which sets it to the size of the JPEG it just saved.
		/// </summary>
		private int bitmapBytes;
		private Size originalWH;
		private Bitmap bitmapImage;

		public DateTime DateTime
		{
			get { return dateTime; }
			set { dateTime = value; }
		}

		public long FileSize
		{
			get { return fileSize; }
			set { fileSize = value; }
		}

		public Size OriginalWH
		{
			get { return originalWH; }
			set { originalWH = value; }
		}

		public Bitmap ThumbnailBitmap
		{
			get { return bitmapImage; }
			set { bitmapImage = value; }
		}

		public ThumbnailCacheEntry(DateTime dateTime, long fileSize, Bitmap bitmap, Size originalWH)
		{
			this.dateTime = dateTime;
			this.fileSize = fileSize;
			this.originalWH = originalWH;
			bitmapImage = bitmap;
		}

		/// <summary>
		/// Writes the record as Int64 timestamp, Int64 size, Int32 width, Int32 height, Int32 JPEG
		/// length and the JPEG bytes, leaving the stream positioned at the record's end.
		/// </summary>
		public void Write (Stream stream)
		{
			if (null == stream)
			{
				throw new ArgumentNullException ("stream");
			}
			// The writer is not disposed, because disposing a BinaryWriter would close the
			// caller's stream.
			BinaryWriter writer = new BinaryWriter (stream);
			writer.Write (dateTime.ToBinary ());
			writer.Write (fileSize);
			writer.Write (originalWH.Width);
			writer.Write (originalWH.Height);
			long bitmapBytesPos = stream.Position;
			writer.Write (bitmapBytes); // to be overwritten after the file write
			bitmapImage.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
			long endPos = stream.Position;

			// bitmapBytes update
			bitmapBytes = (int)(endPos - bitmapBytesPos - sizeof(System.Int32));
			stream.Seek (bitmapBytesPos, System.IO.SeekOrigin.Begin);
			writer.Write (bitmapBytes);
			// Returning to the end keeps the stream ready for the next appended record.
			stream.Seek (endPos, System.IO.SeekOrigin.Begin);
		}

		/// <summary>
		/// Reads one record at the stream's current position; with bOnlyHeader the image bytes are
		/// not read, the bitmap is null and the stream stays at the JPEG start.
		/// </summary>
		public static ThumbnailCacheEntry FromStream (Stream stream, bool bOnlyHeader)
		{
			if (null == stream)
			{
				throw new ArgumentNullException ("stream");
			}
			BinaryReader reader = new BinaryReader (stream);
			DateTime dateTime = DateTime.FromBinary (reader.ReadInt64 ());
			long fileSize = reader.ReadInt64 ();
			int width = reader.ReadInt32 ();
			int height = reader.ReadInt32 ();
			Size originalWH = new Size (width, height);
			int bitmapBytes = reader.ReadInt32 ();
			// Rejects counts outside 1 to 1048576, which catches a wrong offset or a damaged file
			// before any allocation.
			if (bitmapBytes <= 0 || CACHE_IMAGE_SIZE_MAX < bitmapBytes)
			{
				throw new InvalidDataException ();
			}
			Bitmap bitmap = null;
			if (!bOnlyHeader)
			{
				byte[] bitmapArray = reader.ReadBytes (bitmapBytes);
				using (MemoryStream memory = new MemoryStream (bitmapArray))
				{
					// a copy: under Mono a JPEG bitmap read from a stream draws nothing in a Zoom PictureBox of its size
					using (Bitmap read = new Bitmap (memory))
					{
						// The copy no longer depends on the memory stream, so it can be disposed
						// when the using block ends.
						bitmap = new Bitmap (read);
					}
				}
				bitmapArray = null;
			}
			return new ThumbnailCacheEntry(dateTime, fileSize, bitmap, originalWH);
		}

		/// <summary>
		/// Releases the bitmap's resources; calling it again does nothing because the field is then
		/// null.
		/// </summary>
		public void Clear ()
		{
			if (null != bitmapImage)
			{
				bitmapImage.Dispose ();
				bitmapImage = null;
			}
		}
	}

	/// <summary>
	/// Thread-safe store keyed by full image path; the in-memory index and counters are guarded by
	/// a reader-writer lock, and each added entry is appended to both files so the index survives
	/// restarts.
	/// </summary>
	public class ThumbnailCache
	{
		/// <summary>
		/// Written as the first Int32 of the image file and as the first line of the index;
		/// LoadFromFile discards the files unless both match it.
		/// </summary>
		private static int fileVersion = 3621604;
		private static string imageFileName = Path.DirectorySeparatorChar + "TwoPageView_thumbnailImages.bin";
		public static string ImageFileName
		{
			get { return imageFileName; }
		}
		private static string indexFileName = Path.DirectorySeparatorChar + "TwoPageView_thumbnailIndex.txt";
		public static string IndexFileName
		{
			get { return indexFileName; }
		}
		/// <summary>
		/// Maps each image path to the byte offset of its newest record in the image file.
		/// </summary>
		private Dictionary<string, Int64> index = new Dictionary<string, Int64>();
		/// <summary>
		/// Writers take it for anything that changes the index or files; readers share it for
		/// lookups and counters.
		/// </summary>
		private ReaderWriterLock rwl = new ReaderWriterLock ();
		private string imagePath;
		private string indexPath;
		/// <summary>
		/// Counts distinct cached paths per directory, including every ancestor directory, for
		/// display in the folder tree.
		/// </summary>
		private Dictionary<string, int> imageFileNumInFolder = new Dictionary<string, int>();
		/// <summary>
		/// Offset where the next appended record will start, which is the image file's length.
		/// </summary>
		private Int64 lastThumbnailPos;
		/// <summary>
		/// Updated with Interlocked because several readers can hold the reader lock at once.
		/// </summary>
		private int nHit = 0;
		private int nMiss = 0;
		private int nTooOld = 0;

		public ThumbnailCache() { }

		/// <summary>
		/// Resets only memory state; the files and their paths are left unchanged.
		/// </summary>
		public void Clear ()
		{
			rwl.AcquireWriterLock (Timeout.Infinite);
			index.Clear ();
			imageFileNumInFolder.Clear ();
			lastThumbnailPos = 0;
			nHit = 0;
			nMiss = 0;
			nTooOld = 0;
			rwl.ReleaseWriterLock ();
		}

		// clears existing data and creates or replaces binary file.
		public void FileInit ()
		{
			this.Clear ();
			// ReaderWriterLock lets a thread that already holds the writer lock acquire it again,
			// so this also works when called from LoadFromFile or Add, or from Find after it
			// upgrades its lock.
			rwl.AcquireWriterLock (Timeout.Infinite);
			System.Console.WriteLine ("D: ThumbnailCache.FileInit() {0}, {1}", imagePath, indexPath);
			using (FileStream file = new FileStream (imagePath, FileMode.Create, FileAccess.Write))
			{
				using (BinaryWriter writer = new BinaryWriter (file))
				{
					writer.Write (fileVersion);
					// The first record will follow the 4-byte version number.
					lastThumbnailPos = 4;
				}
			}
			using (System.IO.FileStream file = new FileStream (indexPath, FileMode.Create, FileAccess.Write))
			{
				using (System.IO.StreamWriter writer = new StreamWriter (file))
				{
					writer.WriteLine ("{0}", fileVersion);
				}
			}
			rwl.ReleaseWriterLock ();
		}

		/// <summary>
		/// Returns 0 for a folder with no counted images; the key must match the path form built by
		/// ImageFileNumIncrementByFilePath.
		/// </summary>
		public int NumberOfImageFilesInFolder (string folderPath)
		{
			rwl.AcquireReaderLock (Timeout.Infinite);
			int result;
			if (!imageFileNumInFolder.TryGetValue (folderPath, out result))
			{
				result = 0;
			}
			rwl.ReleaseReaderLock ();
			return result;
		}

		/// <summary>
		/// Adds one to the file's directory and then recurses on that directory to count every
		/// ancestor; for example "C:\a\x.jpg" adds one each to "C:\a", "C:" and "C:\".
		/// </summary>
		private void ImageFileNumIncrementByFilePath (string filePath)
		{
			// make DirectoryPath and increment added file number
			int index = filePath.LastIndexOf (Path.DirectorySeparatorChar);
			string dirPath;
			if (0 < index)
			{
				dirPath = filePath.Substring (0, index);
			}
			else
			{
				// A path without a separator is counted only if it has two characters, such as a
				// drive name like "C:", which becomes its root "C:\".
				if (2 != filePath.Length)
				{
					return;
				}
				System.Text.StringBuilder sb = new System.Text.StringBuilder (filePath);
				sb.Append (Path.DirectorySeparatorChar);
				dirPath = sb.ToString ();
			}
			if (imageFileNumInFolder.ContainsKey (dirPath))
			{
				imageFileNumInFolder [dirPath] = 1 + imageFileNumInFolder [dirPath];
			}
			else
			{
				imageFileNumInFolder.Add (dirPath, 1);
			}

			// A two-character path has reached the root, which ends the recursion.
			if (2 != filePath.Length)
			{
				ImageFileNumIncrementByFilePath (dirPath);
			}
		}

		/// <summary>
		/// Clears memory, points the cache at the given folder, creating the folder if needed, and
		/// replays the index file; any read or parse failure recreates both files empty instead.
		/// </summary>
		public void LoadFromFile (string thumbnailFolder)
		{
			this.Clear ();
			rwl.AcquireWriterLock(Timeout.Infinite);

			this.imagePath = thumbnailFolder + imageFileName;
			this.indexPath = thumbnailFolder + indexFileName;
			try
			{
				if (!Directory.Exists (thumbnailFolder))
				{
					Directory.CreateDirectory (thumbnailFolder);
				}
				// A missing image file throws FileNotFoundException, which is an IOException and
				// so leads to fresh empty files.
				using (System.IO.FileStream file = new FileStream (imagePath, FileMode.Open, FileAccess.Read))
				{
					BinaryReader reader = new BinaryReader (file);
					if (reader.ReadInt32() != fileVersion)
					{
						throw new IOException ();
					}
					using (System.IO.FileStream indexFileStream = new FileStream (indexPath, FileMode.Open, FileAccess.Read))
					{
						using (System.IO.StreamReader indexReader = new StreamReader (indexFileStream))
						{
							// First line must be fileVersion. In the loop, we start reading from the second line.
							string line = indexReader.ReadLine ();
							// An empty index file makes line null, and the resulting
							// ArgumentNullException is caught as an ArgumentException, which also
							// resets.
							if (int.Parse (line, System.Globalization.CultureInfo.InvariantCulture) != fileVersion)
							{
								throw new IOException ();
							}
							int nLine = 1;
							while ((line = indexReader.ReadLine ()) != null)
							{
								nLine++;
								// Each line is path, Path.PathSeparator, offset; a path that
								// itself contains the separator splits into more parts and the
								// line is skipped.
								string[] split = line.Split (Path.PathSeparator);
								if (2!=split.Length || split[0].Length < 3)
								{
									System.Console.WriteLine ("D: LoadFromFile() skipped line {0}", nLine);
									continue;
								}
								// Collapses a doubled backslash after a drive colon, for example
								// "C:\\dir" to "C:\dir".
								string path = split[0].Replace (":\\\\", ":\\");
								Int64 pos = Int64.Parse (split[1], System.Globalization.CultureInfo.InvariantCulture);
								// An offset below 4 would point into the version number, so the
								// whole cache is treated as corrupt.
								if (pos < sizeof(System.Int32))
								{
									throw new IOException ();
								}
								// A later line for the same path wins; the earlier record stays in
								// the file as dead space and is counted as too old.
								if (index.ContainsKey (path))
								{
									index.Remove (path);
									nTooOld++;
								}
								else
								{
									// Folder counts grow only for a path's first occurrence.
									ImageFileNumIncrementByFilePath (path);
								}
								index.Add (path, pos);
							}
						}
					}
					// Appending continues at the current end of the image file.
					lastThumbnailPos = file.Seek(0L, System.IO.SeekOrigin.End);
				}
			}
			catch (IOException)
			{
				// Any of these failures discards the cache and starts over with empty files at the
				// same location.
				this.FileInit ();
			}
			catch (System.ArgumentException)
			{
				this.FileInit ();
			}
			catch (FormatException)
			{
				this.FileInit ();
			}
			catch (OverflowException)
			{
				this.FileInit ();
			}

			rwl.ReleaseWriterLock ();
			System.Console.WriteLine ("D: ThumbnailCache.LoadFromFile() loaded {0} entries", index.Count);
			return;
		}

		/// <summary>
		/// Records the entry under the image path and appends it to both files, replacing any
		/// earlier entry for that path in memory.
		/// </summary>
		public void Add (string path, ThumbnailCacheEntry entry)
		{
			if (null == path)
			{
				throw new ArgumentNullException("path");
			}
			if (null == entry)
			{
				throw new ArgumentNullException("entry");
			}
			if (path.StartsWith (DirectoryOrZipDirInfo.PrefixOfTmpFolderPath (), StringComparison.Ordinal))
			{
				// We do not cache thumbnail for images in tmp folder or its child folders, because we create an image file in tmp folder to update the image cache file and without this procedure, the image cache file cannot get updated.
				return;
			}
			rwl.AcquireWriterLock(Timeout.Infinite);
			if (index.ContainsKey (path))
			{
				System.Console.WriteLine("D: ThumbnailCache.Add({0}) already exist. removing pos={1} and adding {2}", path, index [path], lastThumbnailPos);
				index.Remove (path);
				nTooOld++;
			}
			else
			{
				ImageFileNumIncrementByFilePath (path);
			}
			// The offset stored is where the record is about to be written, before the append
			// moves lastThumbnailPos.
			index.Add (path, lastThumbnailPos);
			try
			{
				// The index line is written before the image record, both using the same offset.
				using (System.IO.FileStream indexFileStream = new FileStream (indexPath, FileMode.Append, FileAccess.Write))
				{
					using (StreamWriter indexWriter = new StreamWriter (indexFileStream))
					{
						indexWriter.WriteLine ("{0}{1}{2}", path, Path.PathSeparator, lastThumbnailPos);
					}
				}
				using (System.IO.FileStream file = new FileStream (imagePath, FileMode.Append, FileAccess.Write))
				{
					entry.Write(file);
					// After appending, the position is the file length and the start of the next
					// record.
					lastThumbnailPos = file.Position;
				}
			}
			catch (IOException)
			{
				// A write failure resets the cache, which also removes the entry just added to the
				// index.
				this.FileInit ();
			}
			rwl.ReleaseWriterLock ();
			return;
		}

		/// <summary>
		/// Presence in the index alone decides the result and the hit or miss count; the stored
		/// record is not read.
		/// </summary>
		public bool IfEntryExist (string path, DateTime dateTime, long fileSize)
		{
			if (null == path)
			{
				throw new ArgumentNullException("path");
			}
			bool result = false;

			rwl.AcquireReaderLock(Timeout.Infinite);
			if (!index.ContainsKey (path))
			{
				Interlocked.Increment (ref nMiss);
			}
			else
			{
				Interlocked.Increment (ref nHit);
				result = true;
			}
			rwl.ReleaseReaderLock ();
			return result;
		}

		/// <summary>
		/// Reads the full record at the indexed offset and returns it only if its stored timestamp
		/// and size match the arguments, otherwise null; a mismatch counts as a miss.
		/// </summary>
		public ThumbnailCacheEntry Find (string path, DateTime dateTime, long fileSize)
		{
			if (null == path)
			{
				throw new ArgumentNullException("path");
			}
			rwl.AcquireReaderLock(Timeout.Infinite);
			ThumbnailCacheEntry result = null;
			if (!index.ContainsKey (path))
			{
				Interlocked.Increment (ref nMiss);
			}
			else
			{
				Int64 pos = index[path];
				try
				{
					using (System.IO.FileStream file = new FileStream (imagePath, FileMode.Open, FileAccess.Read))
					{
						file.Seek (pos, System.IO.SeekOrigin.Begin);
						// Decodes the JPEG too, so a damaged record surfaces here as
						// InvalidDataException or ArgumentException.
						result = ThumbnailCacheEntry.FromStream (file, false);

						// see if result is valid
						if (result.DateTime == dateTime && result.FileSize == fileSize)
						{
							Interlocked.Increment (ref nHit);
						}
						else
						{
							result = null;
							Interlocked.Increment (ref nMiss);
						}
					}
				}
				catch (IOException)
				{
					// The reader lock is upgraded so FileInit can take the writer lock, then
					// downgraded so the final ReleaseReaderLock still matches; the cache is
					// emptied and the method returns null.
					LockCookie cookie = rwl.UpgradeToWriterLock (Timeout.Infinite);
					this.FileInit ();
					rwl.DowngradeFromWriterLock (ref cookie);
				}
				catch (InvalidDataException)
				{
					LockCookie cookie = rwl.UpgradeToWriterLock (Timeout.Infinite);
					this.FileInit ();
					rwl.DowngradeFromWriterLock (ref cookie);
				}
				catch (ArgumentException)
				{
					LockCookie cookie = rwl.UpgradeToWriterLock (Timeout.Infinite);
					this.FileInit ();
					rwl.DowngradeFromWriterLock (ref cookie);
				}
			}
			rwl.ReleaseReaderLock ();
			return result;
		}

		/// <summary>
		/// Counts distinct paths, so superseded records in the image file are not included.
		/// </summary>
		public int CacheFileNumber
		{
			get
			{
				rwl.AcquireReaderLock(Timeout.Infinite);
				int result = index.Count;
				rwl.ReleaseReaderLock();
				return result;
			}
		}

		/// <summary>
		/// Sum of hits and misses from both IfEntryExist and Find since the last Clear.
		/// </summary>
		public int CacheSearchRequestNumber
		{
			get
			{
				rwl.AcquireReaderLock(Timeout.Infinite);
				int result = nHit + nMiss;
				rwl.ReleaseReaderLock();
				return result;
			}
		}

		public int CacheHitNumber
		{
			get
			{
				rwl.AcquireReaderLock(Timeout.Infinite);
				int result = nHit;
				rwl.ReleaseReaderLock();
				return result;
			}
		}

		/// <summary>
		/// Number of records replaced by a newer record for the same path, from loading and from
		/// Add.
		/// </summary>
		public int TooOldEntryNumber
		{
			get
			{
				rwl.AcquireReaderLock(Timeout.Infinite);
				int result = nTooOld;
				rwl.ReleaseReaderLock();
				return result;
			}
		}
	}
}
