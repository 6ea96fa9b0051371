/*
 * The user's settings. A new instance holds the defaults; Load reads the settings file, one
 * "name=value" line per setting, and Save writes it back. Plain properties are written by name,
 * followed by the background colour, one line per shortcut key and one line per bookmark.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Text;

namespace TwoPageView
{
    /// <summary>ユーザー設定。</summary>
    public class UserPreference
    {
        /// <summary>
        /// Setting names that Load and Save handle by hand because they are not plain properties;
        /// shortcut keys are written as this prefix followed by the ShortcutKey member name, e.g.
        /// "ShortcutKey.Reload=D5".
        /// </summary>
        private const string BackColorName = "BackColor";
        private const string BookmarkName = "Bookmark";
        private const string ShortcutKeyPrefix = "ShortcutKey.";

        /// <summary>アプリケーションデータフォルダ。</summary>
        private static readonly string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TwoPageView");

        /// <summary>設定ファイル名(パス付)。テストでは別の場所を指す。</summary>
        public static string FilePath { get; set; } = Path.Combine(appDataFolder, "UserPreference.txt");

        /// <summary>キー名と表示文字列の対応。どちらの側にも重複はない。</summary>
        private static readonly string[,] keyDisplayStrings =
        {
            { "D0", "0" }, { "D1", "1" }, { "D2", "2" }, { "D3", "3" }, { "D4", "4" },
            { "D5", "5" }, { "D6", "6" }, { "D7", "7" }, { "D8", "8" }, { "D9", "9" },
            { "Oemcomma", "," }, { "OemPeriod", "." }, { "OemMinus", "-" }, { "Oemplus", "+" },
        };

        /// <summary>
        /// Changed in place through BackColorSet; it is written to the file as an HTML colour
        /// string under BackColorName.
        /// </summary>
        private Rgb backColor = new Rgb(0, 0, 0);
        /// <summary>
        /// Kept in insertion order, which is also the order Save writes them and Load adds them
        /// back.
        /// </summary>
        private List<string> bookmarks = new List<string>();
        /// <summary>
        /// Indexed by (int)ShortcutKey, so entry order must match the ShortcutKey enum; these are
        /// the defaults, and Load overwrites single entries by name.
        /// </summary>
        private string[] shortcutKeys =
        {
            "Left", "Right", "Down", "M", "F5", "D", "S", "F11", "O", "P", "F1", "Z", "L",
        };

        public bool FullScreen { get; set; }

        public bool OpenFolderWhenStartup { get; set; }

        public string OpenFolderPath { get; set; } = string.Empty;

        public bool UseSpecifiedTmpFolder { get; set; }

        public string TmpFolderPath { get; set; } = string.Empty;

        public int ThumbnailSize { get; set; } = 160;

        /// <summary>
        /// The private setter keeps callers on SetSlideshowAdvanceMSec, but Load still assigns it
        /// by reflection, because PlainProperties counts a private setter as writable.
        /// </summary>
        public int SlideshowAdvanceMSec { get; private set; } = 3000;

        public DocumentArrangeDirection DocumentArrangeDirectionProperty { get; set; } = DocumentArrangeDirection.RightToLeft;

        public PageViewModeSelection PageViewModeSelectionProperty { get; set; } = PageViewModeSelection.AutoSelect;

        public bool PreloadAllImageInTheFolder { get; set; }

        public bool DisplayStatusBar { get; set; } = true;

        public InterpolationMode InterpolationModeProperty { get; set; } = InterpolationMode.HighQualityBicubic;

        public InterpolationMode ThumbnailInterpolationModeProperty { get; set; } = InterpolationMode.HighQualityBicubic;

        public string ThumbnailCacheFolder { get; set; } = appDataFolder;

        public bool DisplayNumberOfThumbnailImagesInFolderTree { get; set; } = true;

        public Rgb BackColor
        {
            get { return backColor; }
        }

        public void BackColorSet(Color color)
        {
            backColor.Set(color);
        }

        /// <summary>スライドショー間隔を設定する。正の値だけを受け付ける。</summary>
        public void SetSlideshowAdvanceMSec(int msec)
        {
            // Zero and negative values are ignored, so the previous interval is kept.
            if (0 < msec)
            {
                SlideshowAdvanceMSec = msec;
            }
        }

        public string[] BookmarkList
        {
            // Returns a new array each time, so changing the result does not touch the stored
            // bookmarks.
            get { return bookmarks.ToArray(); }
        }

        public void BookmarkAdd(string path)
        {
            bookmarks.Add(path);
        }

        public void BookmarkListClear()
        {
            bookmarks.Clear();
        }

        /// <summary>ShortcutKey順のキー名(Keys.ToString())。""はキーなし。</summary>
        public string[] ShortcutKeys
        {
            // Both accessors copy the array, so neither the caller nor the instance can change the
            // other's array afterwards.
            get { return (string[])shortcutKeys.Clone(); }
            set { shortcutKeys = (string[])value.Clone(); }
        }

        public string ShortcutKeyDisplayStringGet(ShortcutKey key)
        {
            // Looks up the stored key name by the command's enum position and turns it into
            // display text, e.g. "D5" becomes "5".
            return ShortcutKeyStringToShortcutKeyDisplayString(shortcutKeys[(int)key]);
        }

        public static string ShortcutKeyStringToShortcutKeyDisplayString(string keyString)
        {
            return KeyStringTranslate(keyString, 0, 1);
        }

        public static string ShortcutKeyDisplayStringToShortcutKeyString(string displayString)
        {
            return KeyStringTranslate(displayString, 1, 0);
        }

        private static string KeyStringTranslate(string s, int from, int to)
        {
            // Linear search of the 'from' column; on a match it returns the same row's 'to'
            // column, e.g. from 0 to 1 maps "Oemcomma" to ",".
            for (int i = 0; i < keyDisplayStrings.GetLength(0); i++)
            {
                if (keyDisplayStrings[i, from] == s)
                {
                    return keyDisplayStrings[i, to];
                }
            }
            // Names not in the table, such as "F5" or "", come back unchanged, so most keys
            // display under their own name.
            return s;
        }

        /// <summary>名前と値で書ける設定項目(bool, int, string, enum)。</summary>
        private static Dictionary<string, PropertyInfo> PlainProperties()
        {
            // Selects the public instance properties that can be set and whose type is primitive,
            // enum or string; BackColor, BookmarkList and ShortcutKeys fall outside this and are
            // handled by name. Load and Save both use this set, so every name Save writes is one
            // Load accepts.
            var result = new Dictionary<string, PropertyInfo>();
            foreach (PropertyInfo pi in typeof(UserPreference).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                Type t = pi.PropertyType;
                if (pi.CanWrite && (t.IsPrimitive || t.IsEnum || t == typeof(string)))
                {
                    result.Add(pi.Name, pi);
                }
            }
            return result;
        }

        /// <summary>設定ファイルを読む。ファイルがない、または読めないときは既定値。</summary>
        public static UserPreference Load()
        {
            var up = new UserPreference();
            var properties = PlainProperties();
            try
            {
                // Any exception inside this loop, such as a missing file, a value the type
                // converter rejects, or a ShortcutKey name Enum.Parse does not know, goes to the
                // catch below.
                foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                {
                    // Splits at the first '=' only, so a value may itself contain '=', as a
                    // bookmark path can; lines with no '=' are skipped.
                    int sep = line.IndexOf('=');
                    if (sep < 0)
                    {
                        continue;
                    }
                    string name = line.Substring(0, sep);
                    string value = line.Substring(sep + 1);
                    if (properties.ContainsKey(name))
                    {
                        PropertyInfo pi = properties[name];
                        // Converts with the invariant culture, matching how Save writes the value,
                        // so numbers and enums read back the same whatever the current culture is.
                        pi.SetValue(up, TypeDescriptor.GetConverter(pi.PropertyType).ConvertFromInvariantString(value), null);
                    }
                    else if (BackColorName == name)
                    {
                        up.BackColorSet(ColorTranslator.FromHtml(value));
                    }
                    else if (BookmarkName == name)
                    {
                        // Each Bookmark line adds one entry, so repeated lines rebuild the list in
                        // file order.
                        up.BookmarkAdd(value);
                    }
                    else if (name.StartsWith(ShortcutKeyPrefix, StringComparison.Ordinal))
                    {
                        // The text after the prefix must be an exact, case-sensitive ShortcutKey
                        // member name, and its enum value picks the array slot to overwrite.
                        var key = (ShortcutKey)Enum.Parse(typeof(ShortcutKey), name.Substring(ShortcutKeyPrefix.Length));
                        up.shortcutKeys[(int)key] = value;
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("D: UserPreference.Load() {0}", e.Message);
                // Discards everything read so far and returns a fresh instance, so a file that
                // fails partway never gives a half-loaded mix of file and default values.
                return new UserPreference();
            }
            return up;
        }

        /// <summary>設定ファイルに書く。</summary>
        public void Save()
        {
            // Creates the settings folder if needed, so the first save works before the folder
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // The false argument truncates any existing file instead of appending to it.
            using (StreamWriter writer = new StreamWriter(FilePath, false, Encoding.UTF8))
            {
                foreach (PropertyInfo pi in PlainProperties().Values)
                {
                    writer.WriteLine("{0}={1}", pi.Name, TypeDescriptor.GetConverter(pi.PropertyType).ConvertToInvariantString(pi.GetValue(this, null)));
                }
                writer.WriteLine("{0}={1}", BackColorName, ColorTranslator.ToHtml(backColor.Color()));
                // Writes ShortcutKey.MAX lines, one per command, named by the enum member so that
                // Load's Enum.Parse can find the same slot.
                for (int i = 0; i < (int)ShortcutKey.MAX; i++)
                {
                    writer.WriteLine("{0}{1}={2}", ShortcutKeyPrefix, (ShortcutKey)i, shortcutKeys[i]);
                }
                foreach (string bookmark in bookmarks)
                {
                    writer.WriteLine("{0}={1}", BookmarkName, bookmark);
                }
            }
        }
    }
}
