/*
 * Presents a plain directory, a .zip or .lzh archive, a .pdf file, or a set of dropped paths as
 * one folder-like object that callers browse through GetDirectories and GetFiles. Archives and
 * PDFs are unpacked lazily into a random temporary folder: UnzipAllFolders builds only the
 * directory tree, UnzipAllFiles then writes the file contents, and PdfExtractJpeg writes embedded
 * image streams as numbered .jpg or .tif files. Each unpacked instance is registered in a static
 * dictionary keyed by its logical path and guarded by a reader-writer lock. A logical path inside
 * an archive is mapped onto the temporary folder by longest-prefix lookup in that dictionary.
 * Instances come from the Factory overloads, and RemoveTmpDirs tries to delete each registered
 * temporary folder and then empties the registry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Drawing;


namespace TwoPageView
{
	/// <summary>
	/// ディレクトリ、ZIP/LZH、PDF、ドロップされたファイル群をフォルダとして扱うクラス。
	/// </summary>
	public sealed class DirectoryOrZipDirInfo
	{
		/// <summary>
		/// The directory that listings actually read: the real folder for a plain path, or the
		/// temporary folder once an archive or PDF is unpacked; it is null for dropped paths and
		/// for an archive before unpacking.
		/// </summary>
		private DirectoryInfo di = null;

		/// <summary>
		/// Set only by the constructors: true for an archive or .pdf file that exists at the
		/// translated path, for an existing directory, and for every dropped-path instance.
		/// </summary>
		private bool exists = false;
		/// <summary>
		/// Starts true so plain directories and PDFs never run a folder pass; the path constructor
		/// sets it false for archives, and a successful folder or file pass sets it true again.
		/// </summary>
		private bool inflatedAllFolders = true;
		/// <summary>
		/// Set once all files are extracted or a PDF's images are written; dropped-path instances
		/// start with it true so nothing is extracted for them.
		/// </summary>
		private bool inflatedAllFiles = false;
		/// <summary>
		/// Last-write time of the archive or PDF file, copied onto a newly created temporary
		/// folder; it is assigned only for those two kinds.
		/// </summary>
		private System.DateTime lastWriteTime;
		/// <summary>
		/// Logical path as the caller sees it, which may run through an archive such as a.zip\sub;
		/// it is the key used in the registry.
		/// </summary>
		private string fullName = string.Empty;
		/// <summary>
		/// Temporary folder holding this instance's unpacked contents; empty until unpacking
		/// starts, and reset to empty when a folder pass fails.
		/// </summary>
		private string tmpDirName = string.Empty;

		/// <summary>
		/// Non-null only for dropped-path instances, so its nullity is what IsDragDropDir tests.
		/// </summary>
		private List<string> droppedEntries = null;

		public bool IsDragDropDir
		{
			get
			{
				return (null != droppedEntries);
			}
		}

		public bool IsZipDir
		{
			get
			{
				// The logical path is first translated through the registry, so an archive nested
				// in another archive counts only after the outer one is extracted and the inner
				// file really exists on disk.
				string translateZipName = DirectoryOrZipDirInfo.ZipFilePathTranslate(this.fullName, false);

				if (!File.Exists(translateZipName))
				{
					return false;
				}

				return HasArchiveFileSuffix(fullName);
			}
		}

		public bool IsPdfDir
		{
			get
			{
				// Same test as IsZipDir but for a .pdf suffix, compared case-insensitively on the
				// logical name.
				string translateZipName = DirectoryOrZipDirInfo.ZipFilePathTranslate(this.fullName, false);

				if (!File.Exists(translateZipName))
				{
					return false;
				}
				return fullName.EndsWith(".pdf", true, System.Globalization.CultureInfo.CurrentCulture);
			}
		}

		/// <summary>
		///  Check whether path is a directory, a zip/lzh file or a pdf file.
		/// </summary>
		public static bool IsDirectoryOrZipfileOrPdfFile(string path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}

			// Archives and PDFs are judged by suffix alone, so a missing "x.zip" still passes,
			// while any other path passes only if a directory exists there.
			return
			((Directory.Exists(path))
			 || path.EndsWith(".zip", true, System.Globalization.CultureInfo.CurrentCulture)
			 || path.EndsWith(".lzh", true, System.Globalization.CultureInfo.CurrentCulture)
			 || path.EndsWith(".pdf", true, System.Globalization.CultureInfo.CurrentCulture)
			);
		}

		public bool Exists
		{
			get
			{
				return exists;
			}
		}

		/// <summary>
		///  Check whether sub-directories are exisiting or not.
		/// </summary>
		public bool IsSubDirExists()
		{
			// Dropped-path sets and archives answer true without looking inside, and PDFs answer
			// false.
			if (IsDragDropDir)
				return true;

			if (IsZipDir)
			{
				return true;
				// it needs .zip inspection to check if sub-directory exist..
			}
			if (IsPdfDir)
			{
				return false;
			}

			if (null == di)
			{
				return false;
			}

			DirectoryInfo[] subDirs = di.GetDirectories();
			if (0 < subDirs.Length)
				return true;

			// Archive and PDF files count as sub-folders here because GetDirectories lists them as
			// folders too.
			FileInfo[] subFiles = di.GetFiles();
			foreach (FileInfo subFile in subFiles)
			{
				if (HasArchiveFileSuffix(subFile.Name))
				{
					return true;
				}
				else if (0 == string.Compare(subFile.Extension, ".pdf", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		///  Refresh file entries in directory.
		/// </summary>
		public void Refresh()
		{
			// Only a real or temporary directory is refreshed; entries already unpacked from an
			// archive are not re-read.
			if (null != di)
			{
				di.Refresh();
			}
			else
			{
				// Entry of ZIP is sensitive, but deleting files included in ZIP may cause inexistent folders...
				// Currently entries are not refreshed.
			}
		}

		/// <summary>
		/// Allow refreshed folder name(ex. "Dragging files").
		/// </summary>
		public string Name
		{
			get
			{
				// For a dropped-path instance the whole FullName is returned, so a label stored
				// through the FullName setter is shown as is; otherwise only the last path segment
				// is returned.
				if (IsDragDropDir)
				{
					return fullName;
				}
				else
					return System.IO.Path.GetFileName(fullName);
			}
		}

		public string FullName
		{
			get
			{
				return fullName;
			}
			set
			{
				// Only the field changes: the registry key and di stay as they were.
				fullName = value;
			}
		}

		/// <summary>
		/// Prefix of temporary directory
		/// </summary>
		private static string prefixOfTmpFolderPath = string.Empty;
		/// <summary>
		/// Set Prefix of temporary directory
		/// </summary>
		public static void SetPrefixOfTmpFolderPath(string path, bool ifSetCustomPath)
		{
			// Passing false clears the custom prefix, which makes PrefixOfTmpFolderPath fall back
			// to the system temporary path.
			if (ifSetCustomPath)
				prefixOfTmpFolderPath = path;
			else
				prefixOfTmpFolderPath = String.Empty;
		}
		/// <summary>
		/// Get Prefix of temporary directory path
		/// </summary>
		public static string PrefixOfTmpFolderPath()
		{
			string customedPath = prefixOfTmpFolderPath;
			// The result always ends in a separator because callers append Path.GetRandomFileName
			// directly: a custom "D:\tmp" gives "D:\tmp\", then a folder name such as
			// "D:\tmp\ab12cd34.efg".
			if (0 == customedPath.Length)
			{
				return System.IO.Path.GetTempPath();
			}
			char dirSep = System.IO.Path.DirectorySeparatorChar;
			return customedPath + dirSep;
		}

		/// <summary>
		/// Maps the logical path of each unpacked archive or PDF to its instance; entries are added
		/// on first unpacking, removed when a folder pass fails, and cleared by RemoveTmpDirs.
		/// </summary>
		private static Dictionary<string, DirectoryOrZipDirInfo> pathNameToZipDirInfo = new Dictionary<string, DirectoryOrZipDirInfo>();
		private static System.Threading.ReaderWriterLock pathNameToZipDirInfoLock = new System.Threading.ReaderWriterLock();

		/// <summary>
		/// Callback to report progress and query cancel while extracting
		/// </summary>
		private static ProgressReportAndQueryCancel progressReportAndQueryCancel = null;
		/// <summary>
		/// The callback receives the target path, the logical path, the bytes written and a
		/// percentage; a true return cancels extraction, and null turns reporting off.
		/// </summary>
		public static void ProgressReportAndQueryCancelDelegateSet(ProgressReportAndQueryCancel func)
		{
			progressReportAndQueryCancel = func;
		}

		/// <summary>
		///  get directoryInfo from path that exists in the dictionary/list.
		/// </summary>
		static DirectoryOrZipDirInfo ZipDirInfoFindFromFolderName(string path, bool matchWithExactSamePath)
		{
			// Finds the longest registered key that is an ordinal prefix of path; with
			// matchWithExactSamePath false a key equal to path is skipped, so the enclosing
			// archive is returned rather than the instance itself. Example: keys "C:\a.zip" and
			// "C:\a.zip\b.zip" with path "C:\a.zip\b.zip\c" select the second, length 14.
			int longestFoundLength = 0;
			DirectoryOrZipDirInfo longestDirInfo = null;
			// UnzipAllFoldersLocked reaches this while already holding the writer lock;
			// ReaderWriterLock lets that same thread take the reader lock then.
			pathNameToZipDirInfoLock.AcquireReaderLock(System.Threading.Timeout.Infinite);
			foreach (KeyValuePair<string, DirectoryOrZipDirInfo> paths in pathNameToZipDirInfo)
			{
				if (path.StartsWith(paths.Key, StringComparison.Ordinal))
				{
					if (matchWithExactSamePath || !path.Equals(paths.Key))
					{
						if (longestFoundLength < paths.Key.Length)
						{
							longestFoundLength = paths.Key.Length;
							longestDirInfo = paths.Value;
						}
					}
				}
			}
			pathNameToZipDirInfoLock.ReleaseReaderLock();

			return longestDirInfo;
		}

		/// <summary>
		///  Translate tmpDir stored at ZIP from temporary path file name.. 
		/// </summary>
		static string ZipFilePathTranslate(string path, bool matchWithExactSamePath)
		{
			// Replaces the enclosing archive's logical prefix with its temporary folder: with
			// "C:\a.zip" registered to "T\r1", "C:\a.zip\sub\x.jpg" becomes "T\r1\sub\x.jpg".
			string translatedPath = path;
			DirectoryOrZipDirInfo longestDirInfo = DirectoryOrZipDirInfo.ZipDirInfoFindFromFolderName(path, matchWithExactSamePath);
			// With no registered ancestor, or when the match is the path itself, the path is
			// returned unchanged, so an archive's own path still points at its real file.
			if (null != longestDirInfo && !path.Equals(longestDirInfo.fullName))
			{
				translatedPath = translatedPath.Replace(longestDirInfo.fullName, longestDirInfo.tmpDirName);
			}
			return translatedPath;
		}

		/// <summary>
		///  find tmpDir stored at ZIP from ZIP. 
		/// </summary>
		static string ZipInflateFolderNameFind(string zipPath)
		{
			// An empty result means no instance is registered for zipPath, that is, it has not
			// been unpacked yet.
			string tmpDirName = string.Empty;
			pathNameToZipDirInfoLock.AcquireReaderLock(System.Threading.Timeout.Infinite);
			if (pathNameToZipDirInfo.ContainsKey(zipPath))
			{
				tmpDirName = DirectoryOrZipDirInfo.pathNameToZipDirInfo[zipPath].tmpDirName;
			}
			pathNameToZipDirInfoLock.ReleaseReaderLock();
			return tmpDirName;
		}

		/// <summary>
		/// Remove all temporary folders.
		/// </summary>
		public static void RemoveTmpDirs()
		{
			// The writer lock keeps lookups from seeing the registry while folders are deleted and
			// it is cleared.
			pathNameToZipDirInfoLock.AcquireWriterLock(System.Threading.Timeout.Infinite);
			System.Console.WriteLine("D: RemoveTmpDirs() count={0}", pathNameToZipDirInfo.Count);
			foreach (KeyValuePair<string, DirectoryOrZipDirInfo> pathInfo in pathNameToZipDirInfo)
			{
				try
				{
					System.Console.WriteLine("D: RemoveTmpDirs() {0}",
						pathInfo.Value.tmpDirName);
					// Only folders that still exist are deleted; an IOException on one folder is
					// swallowed so the loop goes on to the rest.
					if (Directory.Exists(pathInfo.Value.tmpDirName))
						Directory.Delete(pathInfo.Value.tmpDirName, true);
				}
				catch (IOException)
				{
					// ↑発見場所不明だがここで落ちる可能性あり。試験中で作ったフォルダを残したまま
					// 試験修正を行うと落ちる。捕獲しておいた方がいいという事と思われる。
				}
			}
			// The registry is emptied whether or not each deletion succeeded.
			pathNameToZipDirInfo.Clear();
			pathNameToZipDirInfoLock.ReleaseWriterLock();
		}

		private static bool HasArchiveFileSuffix(string path)
		{
			// Suffixes are compared case-insensitively, so "A.ZIP" and "b.Lzh" both count as
			// archives.
			if (path.EndsWith(".zip", true, System.Globalization.CultureInfo.CurrentCulture)
			 || path.EndsWith(".lzh", true, System.Globalization.CultureInfo.CurrentCulture))
			{
				// DirectoryInfo.GetDirectories() skipped these files
				return true;
			}
			return false;
		}

		private static bool IsPathInsideFolder(string folderName, string path)
		{
			// Both paths are made absolute, which resolves ".." segments, and trailing separators
			// are trimmed. The target must equal the base or start with base plus a separator,
			// ignoring case: with base "T\r1", an entry "..\x" resolves to "T\x" and fails, and
			// "T\r12" fails too because of the added separator.
			string baseFull = System.IO.Path.GetFullPath(folderName).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
			string targetFull = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
			return targetFull.Equals(baseFull, StringComparison.OrdinalIgnoreCase)
				|| targetFull.StartsWith(baseFull + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		///  constructor which is only used by factory for a path
		/// </summary>
		private DirectoryOrZipDirInfo(string path)
		{
			fullName = path;
			// An instance created for a path already unpacked reuses its registered temporary
			// folder.
			tmpDirName = DirectoryOrZipDirInfo.ZipInflateFolderNameFind(fullName);

			// same file name with different file path, is possible to exist
			string translateZipName = DirectoryOrZipDirInfo.ZipFilePathTranslate(this.fullName, true);

			// An archive is only marked as existing here; di stays null and inflatedAllFolders
			// false, so the first GetDirectories or GetFiles call runs the folder pass.
			if (File.Exists(translateZipName) && DirectoryOrZipDirInfo.HasArchiveFileSuffix(translateZipName))
			{
				exists = true;
				inflatedAllFolders = false;
				lastWriteTime = File.GetLastWriteTime(translateZipName);
				return;
			}
			else if (File.Exists(translateZipName) && translateZipName.EndsWith(".pdf", true, System.Globalization.CultureInfo.CurrentCulture))
			{
				// A PDF keeps inflatedAllFolders true and di null until PdfExtractJpeg creates the
				// temporary folder.
				exists = true;
				lastWriteTime = File.GetLastWriteTime(translateZipName);
				return;
			}

			// Anything else is read as a directory at the translated path; when none exists,
			// exists stays false but di is still kept.
			di = new DirectoryInfo(translateZipName);
			if (null != di && di.Exists)
			{
				exists = true;
				return;
			}
		}

		/// <summary>
		///  constructor which is only used by factory for drag and dropped files
		/// </summary>			
		private DirectoryOrZipDirInfo() : base()
		{
			// A non-null list marks the instance as a dropped-path set, and inflatedAllFiles
			// starts true so no extraction is ever tried.
			droppedEntries = new List<string>();

			fullName = string.Empty;
			tmpDirName = string.Empty;

			exists = true;
			inflatedAllFiles = true;
		}

		/// <summary>
		///  Factory and initialize for drag and dropped files. 
		/// </summary>
		private static DirectoryOrZipDirInfo DragDropDirInfoFactory(string[] paths)
		{
			DirectoryOrZipDirInfo dirInfo = new DirectoryOrZipDirInfo();

			for (int index = 0; index < paths.Length; ++index)
			{
				// Duplicates by exact string are dropped, and the order of first appearance is
				// kept.
				if (!dirInfo.droppedEntries.Contains(paths[index]))
					dirInfo.droppedEntries.Add(paths[index]);
			}
			return dirInfo;
		}

		/// <summary>
		///  Normal Factory 
		/// </summary>
		public static DirectoryOrZipDirInfo Factory(string path)
		{
			// find path longest matched with it!
			DirectoryOrZipDirInfo longestDirInfo = DirectoryOrZipDirInfo.ZipDirInfoFindFromFolderName(path, true);

			// An existing instance is reused only when its key equals path exactly; any other
			// path, including one inside a registered archive, gets a new instance whose
			// constructor translates it, and an unregistered plain directory gets a new instance
			// on each call.
			if (null == longestDirInfo || !longestDirInfo.fullName.Equals(path))
			{
				longestDirInfo = new DirectoryOrZipDirInfo(path);
			}

			return longestDirInfo;
		}

		/// <summary>
		///  Factory of DirectoryOrZipDirInfo for dragging dropped files 
		/// </summary>
		public static DirectoryOrZipDirInfo Factory(string[] paths)
		{
			if (paths == null)
			{
				throw new ArgumentNullException("paths");
			}

			DirectoryOrZipDirInfo dirInfo = null;
			// A single directory, archive or PDF path uses the normal factory; a single plain file
			// or two or more paths of any kind become a dropped-path set, and an empty array
			// returns null.
			if (1 == paths.Length)
			{
				string path = paths[0];
				if (DirectoryOrZipDirInfo.IsDirectoryOrZipfileOrPdfFile(path))
				{
					dirInfo = DirectoryOrZipDirInfo.Factory(path);
					return dirInfo;
				}
				else
				{
					dirInfo = DirectoryOrZipDirInfo.DragDropDirInfoFactory(paths);
				}
			}
			else if (2 <= paths.Length)
			{
				dirInfo = DirectoryOrZipDirInfo.DragDropDirInfoFactory(paths);
			}
			else
			{
				// no arguments..
			}
			return dirInfo;
		}

		/// <summary>
		///  Get sub-folders included in zip file.
		/// </summary>
		public DirectoryOrZipDirInfo[] GetDirectories()
		{
			if (IsDragDropDir)
			{
				return null;
			}
			if (IsPdfDir)
			{
				return null;
			}

			// For an archive this builds the directory tree first, which creates the temporary
			// folder and points di at it.
			UnzipAllFolders();
			if (null == di)
			{
				// di is null when the folder pass failed or a dropped path reached here; the
				// caller gets null rather than an empty array.
				return null;
			}
			List<DirectoryOrZipDirInfo> dirList = new List<DirectoryOrZipDirInfo>();

			DirectoryInfo[] dirs = di.GetDirectories();
			foreach (DirectoryInfo dir in dirs)
			{
				// Child paths are built from the logical fullName, not from di's temporary path,
				// so children inside an archive are found and translated through the registry.
				DirectoryOrZipDirInfo dirInfo = DirectoryOrZipDirInfo.Factory(MyUtil.PathNormalize(this.fullName + System.IO.Path.DirectorySeparatorChar + dir.Name));
				dirList.Add(dirInfo);
			}

			// Treat Archive file as directory.
			FileInfo[] files = di.GetFiles();
			foreach (FileInfo file in files)
			{
				if (DirectoryOrZipDirInfo.HasArchiveFileSuffix(file.Name))
				{
					DirectoryOrZipDirInfo dirInfo = DirectoryOrZipDirInfo.Factory(MyUtil.PathNormalize(this.fullName + System.IO.Path.DirectorySeparatorChar + file.Name));
					// An archive child is listed only when its instance reports Exists.
					if (dirInfo.Exists) dirList.Add(dirInfo);
				}
				if (0 == string.Compare(file.Extension, ".pdf", StringComparison.OrdinalIgnoreCase))
				{
					DirectoryOrZipDirInfo dirInfo = DirectoryOrZipDirInfo.Factory(MyUtil.PathNormalize(this.fullName + System.IO.Path.DirectorySeparatorChar + file.Name));
					if (dirInfo.Exists) dirList.Add(dirInfo);
				}
			}

			return dirList.ToArray();
		}

		FileInfo[] DragDropGetFiles()
		{
			List<FileInfo> files = new List<FileInfo>();
			foreach (string path in droppedEntries)
			{
				// Only paths that are not directories and have no archive or PDF suffix are
				// listed, and the FileInfo is built without checking that the file exists.
				if (!IsDirectoryOrZipfileOrPdfFile(path))
				{
					FileInfo file = new FileInfo(path);
					files.Add(file);
				}
			}
			return files.ToArray();
		}

		/// <summary>
		///  Get files included in directory. If this directory is zip, then files are unzipped.
		/// </summary>
		public FileInfo[] GetFiles()
		{
			if (IsDragDropDir)
			{
				return DragDropGetFiles();
			}
			if (IsPdfDir)
			{
				// For a plain directory UnzipAllFiles only extracts any enclosing archive and then
				// returns early, because IsZipDir is false.
				PdfExtractJpeg();
			}
			else
			{
				UnzipAllFiles();
			}
			if (null == di)
			{
				return null;
			}

			FileInfo[] files = null;
			try
			{
				files = di.GetFiles();
			}
			catch (DirectoryNotFoundException)
			{
				// DirectoryNotFoundException occurs when last write is not updated
				// when users extracted zip file with GUI drag and Drop operation
				// at explorer shell..
				files = null;
			}
			return files;
		}

		void PdfExtractJpeg()
		{
			// Once images are written, later calls skip extraction and just list the temporary
			// folder.
			if (inflatedAllFiles)
				return;

			// The writer lock covers only creating and registering the temporary folder;
			// extraction runs without it.
			pathNameToZipDirInfoLock.AcquireWriterLock(System.Threading.Timeout.Infinite);
			if (tmpDirName.Length == 0)
			{
				tmpDirName = DirectoryOrZipDirInfo.PrefixOfTmpFolderPath() + Path.GetRandomFileName();
				Directory.CreateDirectory(tmpDirName);
				di = new DirectoryInfo(tmpDirName);
				pathNameToZipDirInfo.Add(fullName, this);
			}
			pathNameToZipDirInfoLock.ReleaseWriterLock();

			// The translated name lets a PDF inside an archive be read from the already extracted
			// file.
			string translateName = DirectoryOrZipDirInfo.ZipFilePathTranslate(fullName, false);

			if (!DirectoryOrZipDirInfo.PdfExtractImagesToFolder(translateName, tmpDirName))
			{
				if (System.IO.Directory.Exists(tmpDirName))
					System.IO.Directory.Delete(tmpDirName, true);
				return;
			}

			// Refresh directory information
			di.Refresh();
			inflatedAllFiles = true;
		}

		void UnzipAllFiles()
		{
			// The enclosing archive extracts all its files first, recursively outward, so that
			// this nested archive exists as a real file before IsZipDir tests it.
			DirectoryOrZipDirInfo longestDirInfo = ZipDirInfoFindFromFolderName(this.fullName, false);
			if (null != longestDirInfo)
			{
				// zip directory is existing at this path, so call it
				longestDirInfo.UnzipAllFiles();
			}

			if (!IsZipDir)
			{
				return;
			}

			// initialize tmpDir
			UnzipAllFolders();

			if (inflatedAllFiles)
			{
				return;
			}

			pathNameToZipDirInfoLock.AcquireWriterLock(System.Threading.Timeout.Infinite);

			string translateName = DirectoryOrZipDirInfo.ZipFilePathTranslate(fullName, false);

			// This branch runs when the folder pass failed and reset tmpDirName, for example for
			// an archive with only root-level files, whose folder pass creates no folder.
			if (tmpDirName.Length == 0)
			{
				tmpDirName = DirectoryOrZipDirInfo.PrefixOfTmpFolderPath() + Path.GetRandomFileName();
				Directory.CreateDirectory(tmpDirName);
				System.IO.Directory.SetLastWriteTime(tmpDirName, lastWriteTime);
				di = new DirectoryInfo(tmpDirName);
				pathNameToZipDirInfo.Add(fullName, this);
			}

			pathNameToZipDirInfoLock.ReleaseWriterLock();

			if (!UnzipAllFilesToFolder(translateName, tmpDirName))
			{
				// Refresh directory information
				di.Refresh();
				return;
			}

			// Refresh directory information
			di.Refresh();
			inflatedAllFiles = true;
			// A full file pass also creates every folder, so a later GetDirectories skips the
			// folder pass.
			this.inflatedAllFolders = true;
		}

		void UnzipAllFolders()
		{
			// The writer lock is held for the whole folder pass, including the archive reading.
			pathNameToZipDirInfoLock.AcquireWriterLock(System.Threading.Timeout.Infinite);
			UnzipAllFoldersLocked();
			pathNameToZipDirInfoLock.ReleaseWriterLock();

		}

		void UnzipAllFoldersLocked()
		{
			if (inflatedAllFolders)
				return;

			// With exact matching the archive's own path maps to its real file, while a nested
			// archive maps into its parent's temporary folder.
			string translateName = DirectoryOrZipDirInfo.ZipFilePathTranslate(fullName, true);

			if (tmpDirName.Length == 0)
			{
				tmpDirName = DirectoryOrZipDirInfo.PrefixOfTmpFolderPath() + Path.GetRandomFileName();
				Directory.CreateDirectory(tmpDirName);
				System.IO.Directory.SetLastWriteTime(tmpDirName, lastWriteTime);
				pathNameToZipDirInfo.Add(fullName, this);
				di = new DirectoryInfo(tmpDirName);
			}

			if (!DirectoryOrZipDirInfo.UnzipAllFoldersToFolder(translateName, tmpDirName))
			{
				// The instance is returned to its unpacked state: unregistered, folder deleted and
				// di null, so GetDirectories returns null until a later attempt succeeds.
				pathNameToZipDirInfo.Remove(fullName);
				Directory.Delete(tmpDirName, true);
				tmpDirName = string.Empty;
				this.di = null;
				return;
			}

			// Refresh directory information
			di.Refresh();
			inflatedAllFolders = true;
		}

		/// <summary>
		///  Search string.
		/// </summary>
		private static void FindNextStr(System.IO.BinaryReader reader, string findStr)
		{
			// Reads byte by byte until findStr has matched in full; unmatched spaces and tabs are
			// skipped without resetting, so "/Subtype /Image" also matches "/Subtype/Image". Bytes
			// are cast straight to char, so only single-byte text can match, and at end of stream
			// ReadByte throws EndOfStreamException.
			int findIndex = 0;
			while (findIndex < findStr.Length)
			{
				char curChar = (char)reader.ReadByte();
				if (curChar == findStr[findIndex])
				{
					++findIndex;
				}
				else if (' ' != curChar && '\t' != curChar)
				{
					// if separate character doesn't match, clear the counter..
					findIndex = 0;
				}
			}
		}

		private static long FileCreateAndCopyStream(string newFileName, long fileSize, Stream inputStream)
		{
			long totalWrittenBytes = 0;

			// A size of 268435456 bytes (256 MiB) or more is refused: no file is created and 0 is
			// returned.
			if (268435456L <= fileSize)
			{
				System.Console.WriteLine("E: FileCreateAndCopyStream fileSize too large {0}", fileSize);
				return totalWrittenBytes;
			}

			using (System.IO.FileStream outputFileStream = System.IO.File.Create(newFileName))
			{
				byte[] buffer = new byte[4096];

				do
				{
					// Copies 4096-byte chunks until Read returns 0; with a known size the loop
					// also continues while the bytes written are at most the size, so it normally
					// stops at the end of the entry's data.
					int localWriteBytes = inputStream.Read(buffer, 0, buffer.Length);
					if (localWriteBytes <= 0)    // end of file
					{
						break;
					}
					outputFileStream.Write(buffer, 0, localWriteBytes);
					totalWrittenBytes += localWriteBytes;

				} while (fileSize < 0 || fileSize >= totalWrittenBytes);	// a size of -1 is unknown
				// The file keeps everything that was read even when it exceeds the declared size;
				// the excess is only logged.
				if (0 <= fileSize && totalWrittenBytes > fileSize)
				{
					System.Console.WriteLine("E: FileCreateAndCopyStream fileSize exceeded {0}", fileSize);
				}
			}
			return totalWrittenBytes;
		}

		private static long WriteToFile(byte[] content, string path)
		{
			using (FileStream stream = new FileStream(path, FileMode.Create))
			{
				// The file is marked Temporary while the stream is open, then the whole array is
				// written, and its length is returned as the written size.
				File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Temporary);
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					writer.Write(content);
				}
			}
			return content.Length;
		}

		private static int ReadDecimalText(System.IO.BinaryReader reader)
		{
			StringBuilder decimalNumber = new StringBuilder();

			while (true)
			{
				// The first non-digit ends the number and is consumed: after "/Length ", the text
				// "1234/" yields 1234 and also uses up the "/". A non-digit first byte, such as a
				// further space, gives -1.
				char curChar = (char)reader.ReadByte();
				if (char.IsDigit(curChar))
				{
					decimalNumber.Append(curChar);
				}
				else if (0 == decimalNumber.Length)
				{
					// no number found
					return -1;
				}
				else
				{
					// return when strings are conponed.
					return System.Convert.ToInt32(decimalNumber.ToString(), System.Globalization.CultureInfo.InvariantCulture);
				}
			}
		}

		// I know nothing about UTF..
		private static string ReadFilterName(System.IO.BinaryReader reader)
		{
			// Finds "Filter/" and then reads letters and digits up to the first other byte, which
			// is consumed: "/Filter/DCTDecode/" gives "DCTDecode".
			DirectoryOrZipDirInfo.FindNextStr(reader, "Filter/");
			StringBuilder filterName = new StringBuilder();
			while (true)
			{
				char curChar = (char)reader.ReadByte();
				if (!char.IsLetterOrDigit(curChar))
				{
					break;
				}
				filterName.Append(curChar);
			}
			return filterName.ToString();
		}
		/// <summary>
		///  extract jpg and tiff images from PDF.
		/// </summary>
		private static bool PdfExtractImagesToFolder(string pdfFileName, string extractFolderName)
		{
			// Scans the raw bytes rather than parsing PDF objects: for each "/Subtype/Image" it
			// reads /Length, rewinds to find the filter, and reads that many bytes after
			// "stream\r\n". CCITT fax data is converted to .tif using Columns and Rows, and any
			// other stream is written unchanged as .jpg.
			System.Console.WriteLine("D: PdfExtractToFolder({0}, {1})", pdfFileName, extractFolderName);
			bool result = true;
			int extractedFileNum = 0;

			CCITTFaxToTIFF ccittFaxDecoder = new CCITTFaxToTIFF();

			try
			{
				System.DateTime lastWriteTime = System.IO.File.GetLastWriteTime(pdfFileName);
				if (!System.IO.Directory.Exists(extractFolderName))
				{
					System.IO.Directory.CreateDirectory(extractFolderName);
				}

				using (System.IO.FileStream fs = new System.IO.FileStream(pdfFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					using (System.IO.BinaryReader reader = new System.IO.BinaryReader(fs))
					{
						// The loop stops only on a missing length, a cancel, or end of file;
						// reaching end of file throws EndOfStreamException, which is caught and
						// leaves result true.
						while (true)
						{
							// list up Sub-type images.
							DirectoryOrZipDirInfo.FindNextStr(reader, "/Subtype/Image");
							long dictionaryPosition = fs.Position;
							DirectoryOrZipDirInfo.FindNextStr(reader, "/Length ");
							int length = DirectoryOrZipDirInfo.ReadDecimalText(reader);
							if (0 >= length)
							{
								// failed, finish and return
								break;
							}
							// the filter may stand before or after the length
							fs.Position = dictionaryPosition;
							// The rewind puts the filter search back at the dictionary start,
							// since /Filter may come before or after /Length in the dictionary.
							string filterName = DirectoryOrZipDirInfo.ReadFilterName(reader);
							string outputFileName;
							string outputFileNameL;
							long writtenSize;

							if ("CCITTFaxDecode".Equals(filterName))
							{
								Size size = new Size();
								DirectoryOrZipDirInfo.FindNextStr(reader, "Columns ");
								size.Width = DirectoryOrZipDirInfo.ReadDecimalText(reader);
								DirectoryOrZipDirInfo.FindNextStr(reader, "Rows ");
								size.Height = DirectoryOrZipDirInfo.ReadDecimalText(reader);

								DirectoryOrZipDirInfo.FindNextStr(reader, "stream\r\n");
								byte[] imageData = reader.ReadBytes(length);

								// D5 pads the running count to five digits, so the first image is
								// "00001.tif" and the second "00002.tif" or "00002.jpg".
								outputFileNameL = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:D5}.tif", ++extractedFileNum);
								outputFileName = extractFolderName + System.IO.Path.DirectorySeparatorChar + outputFileNameL;
								writtenSize = ccittFaxDecoder.Convert(imageData, size, outputFileName);
							}
							else
							{
								DirectoryOrZipDirInfo.FindNextStr(reader, "stream\r\n");
								byte[] imageData = reader.ReadBytes(length);

								outputFileNameL = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:D5}.jpg", ++extractedFileNum);
								outputFileName = extractFolderName + System.IO.Path.DirectorySeparatorChar + outputFileNameL;
								writtenSize = DirectoryOrZipDirInfo.WriteToFile(imageData, outputFileName);
							}

							System.IO.File.SetLastWriteTime(outputFileName, lastWriteTime);

							// This logical name, the PDF path plus the image file name, goes to
							// the progress callback together with a percentage of 100 times the
							// read position over the PDF length.
							string unzipFileName = pdfFileName + System.IO.Path.DirectorySeparatorChar + outputFileNameL;

							// progress and Query cancel
							if (null != DirectoryOrZipDirInfo.progressReportAndQueryCancel && DirectoryOrZipDirInfo.progressReportAndQueryCancel.Invoke(outputFileName, unzipFileName, writtenSize, (int)(100L * fs.Position / fs.Length)))
							{
								// canceled
								result = false;
								break;
							}
						}
					}
				}
			}
			catch (System.IO.EndOfStreamException)
			{
				// found invalid Pdf file..
			}
			catch (System.IO.IOException ioe)
			{
				// I/O and access errors return false, while images already written stay in the
				// folder.
				System.Console.WriteLine(ioe);
				result = false;
			}
			catch (System.UnauthorizedAccessException)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		///  extract files from ZIP/LZH. If bUnzipFile = false, then only folders are proceeded.
		/// </summary>
		private static bool UnzipAllFilesToFolder(string zipFileName, string toFolderName, bool bUnzipFile)
		{
			if (zipFileName == null)
			{
				throw new ArgumentNullException("zipFileName");
			}
			if (toFolderName == null)
			{
				throw new ArgumentNullException("toFolderName");
			}

			// Files are extracted only when bUnzipFile is true; with false only the folder tree is
			// created and the number of new folders decides the result.
			System.Console.WriteLine("D: UnzipAllFilesToFolder({0}, {1}, {2})", zipFileName, toFolderName, bUnzipFile);

			bool result = true;
			int createdDirNum = 0;

			// The suffix chooses the reader; any other suffix leaves the loop untouched and
			// returns true for a file pass and false for a folder pass.
			if (zipFileName.EndsWith(".zip", true, System.Globalization.CultureInfo.CurrentCulture))	// .zip
			{
				// Use SharpZipLib to inflate, because .NET 2.0 doesn't have any classes to extract entry zip
				try
				{
					System.DateTime lastWriteTime = System.IO.File.GetLastWriteTime(zipFileName);

					long zipFileSize = 1;	// zipFileSize must be positive number
					System.IO.FileInfo zipFileInfo = new System.IO.FileInfo(zipFileName);
					// The file length is the divisor for the progress percentage below.
					zipFileSize = zipFileInfo.Length;

					// Entries are read one after another from a single stream, and
					// FileCreateAndCopyStream reads the current entry's data from that same
					// stream, so each file is written before GetNextEntry moves on.
					using (ICSharpCode.SharpZipLib.Zip.ZipInputStream zipFile = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(System.IO.File.OpenRead(zipFileName)))
					{
						ICSharpCode.SharpZipLib.Zip.ZipEntry entry;
						while (null != (entry = zipFile.GetNextEntry()))
						{
							// find directory name no matter whether the type of entry is directory or not.
							// because a file can exist without information of its directory
							string directory = System.IO.Path.GetDirectoryName(entry.Name);
							// A root-level entry has an empty directory and stays in toFolderName;
							// an entry named "sub/a.jpg" maps to toFolderName plus "sub".
							System.Text.StringBuilder directoryBuilder = new System.Text.StringBuilder(toFolderName);
							// directory == string.Empty means that no directory path provided. just adding a file at Root. 
							if (0 < directory.Length)
							{
								directoryBuilder.Append(System.IO.Path.DirectorySeparatorChar);
								directoryBuilder.Append(directory);
							}

							// Is this entry directory?
							string curFolder = directoryBuilder.ToString();
							// An entry whose folder resolves outside toFolderName is skipped
							// entirely, file included.
							if (!DirectoryOrZipDirInfo.IsPathInsideFolder(toFolderName, curFolder))
							{
								continue;
							}
							if (!System.IO.Directory.Exists(curFolder))
							{
								// createdDirNum counts only folders created here; folders that
								// already existed do not count.
								System.IO.Directory.CreateDirectory(curFolder);
								++createdDirNum;
							}

							// under this condition, bUnzipFile==false means that you want to check number of directory.
							if (bUnzipFile)
							{
								// cut head of directory from entry
								string fileName = System.IO.Path.GetFileName(entry.Name);
								// Directory entries have an empty file name, so only file entries
								// write data.
								if (0 != fileName.Length)
								{
									string curFileName = curFolder + System.IO.Path.DirectorySeparatorChar + fileName;
									if (!DirectoryOrZipDirInfo.IsPathInsideFolder(toFolderName, curFileName))
									{
										continue;
									}
									// entry.Size is passed as the expected length, which may be -1
									// when unknown; the return value is the byte count reported as
									// progress.
									long curProgress = DirectoryOrZipDirInfo.FileCreateAndCopyStream(
										curFileName, entry.Size, zipFile);
									// Every extracted file takes the archive's last-write time.
									System.IO.File.SetLastWriteTime(curFileName, lastWriteTime);
									// The logical name is the archive path plus the entry's folder
									// and file name, the same form Factory uses for paths inside
									// the archive.
									System.Text.StringBuilder unzipFileNameBuilder = new System.Text.StringBuilder(zipFileName);
									if (0 < directory.Length)
									{
										unzipFileNameBuilder.Append(System.IO.Path.DirectorySeparatorChar);
										unzipFileNameBuilder.Append(directory);
									}
									unzipFileNameBuilder.Append(System.IO.Path.DirectorySeparatorChar);
									unzipFileNameBuilder.Append(fileName);
									string unzipFileName = unzipFileNameBuilder.ToString();

									// progress and Query cancel
									if (null != DirectoryOrZipDirInfo.progressReportAndQueryCancel && DirectoryOrZipDirInfo.progressReportAndQueryCancel.Invoke(curFileName, unzipFileName, curProgress, (int)(100L * zipFile.Position / zipFileSize)))
									{
										// canceled
										result = false;
										// A cancel stops at the current entry and returns false;
										// files already written stay in place.
										break;
									}
								}
							}
						}
					}
				}	// try
				catch (ICSharpCode.SharpZipLib.SharpZipBaseException)
				{
					// Each of these errors ends reading with false; any partial output stays in
					// the folder.
					result = false;
				}
				catch (System.IO.IOException)
				{
					result = false;
				}
				catch (System.NotSupportedException)
				{
					result = false;
				}
				catch (System.IO.InvalidDataException)
				{
					result = false;
				}
				catch (System.ArgumentException)
				{
					result = false;
				}
				catch (System.UnauthorizedAccessException)
				{
					result = false;
				}
				catch (System.IndexOutOfRangeException)
				{
					result = false;
				}
				catch (System.NullReferenceException)
				{
					result = false;
				}
			}	// .zip
			else if (zipFileName.EndsWith(".lzh", true, System.Globalization.CultureInfo.CurrentCulture))	// .lzh
			{
				try
				{
					System.DateTime lastWriteTime = System.IO.File.GetLastWriteTime(zipFileName);

					// Same flow for LZH: LhaEntry gives the directory and file name separately,
					// OriginalDataSize is the expected length, and the percentage uses the
					// stream's own length.
					using (LhaUtil.LhaInputStream stream = new LhaUtil.LhaInputStream(System.IO.File.OpenRead(zipFileName)))
					{
						LhaUtil.LhaEntry entry;
						while ((entry = stream.NextEntry()) != null)
						{
							// find directory name no matter whether the type of entry is directory or not.
							// because a file can exist without information of its directory
							string directory = entry.DirectoryName;
							System.Text.StringBuilder directoryBuilder = new System.Text.StringBuilder(toFolderName);
							// directory == string.Empty means that no directory path provided. Just adding a file at Root. 
							if (0 < directory.Length)
							{
								directoryBuilder.Append(System.IO.Path.DirectorySeparatorChar);
								directoryBuilder.Append(directory);
							}

							// Is this entry directory?
							string curFolder = directoryBuilder.ToString();
							if (!DirectoryOrZipDirInfo.IsPathInsideFolder(toFolderName, curFolder))
							{
								continue;
							}
							if (!Directory.Exists(curFolder))
							{
								Directory.CreateDirectory(curFolder);
								++createdDirNum;
							}

							// under this condition, bUnzipFile==false means that you want to check number of directory.
							if (bUnzipFile)
							{
								string fileName = entry.FileName;
								if (0 != fileName.Length)
								{
									string curFileName = curFolder + System.IO.Path.DirectorySeparatorChar + fileName;
									if (!DirectoryOrZipDirInfo.IsPathInsideFolder(toFolderName, curFileName))
									{
										continue;
									}
									long curProgress = DirectoryOrZipDirInfo.FileCreateAndCopyStream(
										curFileName, entry.OriginalDataSize, stream);
									System.IO.File.SetLastWriteTime(curFileName, lastWriteTime);

									System.Text.StringBuilder unzipFileNameBuilder = new System.Text.StringBuilder(zipFileName);
									if (0 < directory.Length)
									{
										unzipFileNameBuilder.Append(System.IO.Path.DirectorySeparatorChar);
										unzipFileNameBuilder.Append(directory);
									}
									unzipFileNameBuilder.Append(System.IO.Path.DirectorySeparatorChar);
									unzipFileNameBuilder.Append(fileName);
									string unzipFileName = unzipFileNameBuilder.ToString();

									// progress and Query cancel
									if (null != DirectoryOrZipDirInfo.progressReportAndQueryCancel && DirectoryOrZipDirInfo.progressReportAndQueryCancel.Invoke(curFileName, unzipFileName, curProgress, (int)(100L * stream.Position / stream.Length)))
									{
										// canceled
										result = false;
										break;
									}
								}
							}
						}
					}
				}
				catch (System.IO.InvalidDataException)
				{
					result = false;
				}
				catch (System.NotSupportedException)
				{
					result = false;
				}
				catch (System.IO.IOException)
				{
					result = false;
				}
				catch (System.ArgumentException)
				{
					result = false;
				}
				catch (System.UnauthorizedAccessException)
				{
					result = false;
				}
			}	// .lzh
			// A folder pass succeeds only if at least one new folder was created, whatever result
			// holds; an archive with only root-level files gives 0 and so false, which makes
			// UnzipAllFoldersLocked discard its temporary folder.
			if (!bUnzipFile)
			{
				// succeeded only if some folder was created
				return !(0 == createdDirNum);
			}
			return result;
		}

		/// <summary>
		///  extract folders from ZIP/LZH.
		/// </summary>
		private static bool UnzipAllFoldersToFolder(string zipFileName, string toFolderName)
		{
			// Folder-only pass, used by UnzipAllFoldersLocked.
			return UnzipAllFilesToFolder(zipFileName, toFolderName, false);
		}

		/// <summary>
		///  extract files from ZIP/LZH.
		/// </summary>
		private static bool UnzipAllFilesToFolder(string zipFileName, string toFolderName)
		{
			// Full pass that writes files as well, used by UnzipAllFiles.
			return UnzipAllFilesToFolder(zipFileName, toFolderName, true);
		}
	}
}
