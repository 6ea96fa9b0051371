/*
 * Four orders for sorting items: by full file path or by last update time, each ascending or
 * descending.
 */
namespace TwoPageView
{
    public enum ItemSortOrder
    {
        /// <summary>ファイルパス（フォルダ名を含む）の昇順</summary>
        NameAsc,
        /// <summary>ファイルパス（フォルダ名を含む）の降順</summary>
        NameDesc,
        /// <summary>最終更新時間の昇順</summary>
        LastUpdateTimeAsc,
        /// <summary>最終更新時間の降順</summary>
        LastUpdateTimeDesc,
    }
}
