/*
 * Sorts folder entries for display by name or by last write time, in either direction, and also
 * repairs a doubled backslash after a drive colon in pasted paths. FolderListSortedByDisplayOrder
 * picks one of four comparers. The time comparers read timestamps through GetLastWriteTime, which
 * caches them in folderNameToTick only for the length of one sort call.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TwoPageView
{
    class MyUtil
    {
        /// <summary>
        /// Throws on null. Otherwise every colon followed by two backslashes becomes a colon plus
        /// one, so C:\\dir becomes C:\dir, and a path without that pattern comes back unchanged.
        /// </summary>
        public static string PathNormalize(string path)
        {
            if (path == null) throw new ArgumentNullException("path");

            // 日本語(shift_jis?)をコピペした際に':'の後に'\'が余分に付与される
            // 0x3A,0x5C,0x5Cのように':'の後に'\\'が続くことからそれを判定
            return path.Replace(":\\\\", ":\\");
        }

        #region Directory sorting

        int CompareNameAsc(DirectoryOrZipDirInfo l, DirectoryOrZipDirInfo r)
        {
            // Ordinal and case-insensitive, so "a" sorts before "B" whatever the current culture.
            return string.Compare(l.Name, r.Name, StringComparison.OrdinalIgnoreCase);
        }

        int CompareNameDesc(DirectoryOrZipDirInfo l, DirectoryOrZipDirInfo r)
        {
            return -CompareNameAsc(l, r);
        }

        System.Collections.Hashtable folderNameToTick = new System.Collections.Hashtable();
        /// <summary>
        /// Returns ticks from the cache or the file system. A failure is logged and returns 0
        /// without caching, so that path sorts as oldest and is read again on its next lookup.
        /// </summary>
        long GetLastWriteTime(string path)
        {
            long ret = 0;
            if (folderNameToTick.ContainsKey(path))
            {
                return (long)folderNameToTick[path];
            }
            try
            {
                if (Directory.Exists(path))
                {
                    ret = Directory.GetLastWriteTime(path).Ticks;
                }
                else
                {
                    ret = File.GetLastWriteTime(path).Ticks;
                }
                folderNameToTick.Add(path, ret);
            }
            catch (Exception e)
            {
                Console.WriteLine("E: GetLastWriteTime {0}", e);
            }
            return ret;
        }

        int CompareLastUpdateTimeAsc(DirectoryOrZipDirInfo l, DirectoryOrZipDirInfo r)
        {
            long ticksL = GetLastWriteTime(l.FullName);
            long ticksR = GetLastWriteTime(r.FullName);
            if (ticksL == ticksR)
            {
                return 0;
            }
            else if (ticksL < ticksR)
            {
                return -1;
            }
            return 1;
        }

        int CompareLastUpdateTimeDesc(DirectoryOrZipDirInfo l, DirectoryOrZipDirInfo r)
        {
            return -CompareLastUpdateTimeAsc(l, r);
        }

        public List<DirectoryOrZipDirInfo> FolderListSortedByDisplayOrder(DirectoryOrZipDirInfo[] diArray, ItemSortOrder sortOrder)
        {
            List<DirectoryOrZipDirInfo> ret = new List<DirectoryOrZipDirInfo>(diArray);
            // Clearing before the sort makes each call read fresh times, yet within one sort each
            // path keeps a single value, so the comparer stays consistent; the clear after the
            // sort drops the entries.
            folderNameToTick.Clear();

            // An order not listed leaves the copy in input order, and the caller's array is never
            // reordered.
            switch (sortOrder)
            {
                case ItemSortOrder.NameAsc:
                    ret.Sort(CompareNameAsc);
                    break;
                case ItemSortOrder.NameDesc:
                    ret.Sort(CompareNameDesc);
                    break;
                case ItemSortOrder.LastUpdateTimeAsc:
                    ret.Sort(CompareLastUpdateTimeAsc);
                    break;
                case ItemSortOrder.LastUpdateTimeDesc:
                    ret.Sort(CompareLastUpdateTimeDesc);
                    break;
            }

            folderNameToTick.Clear();

            return ret;
        }
        #endregion
    }
}
