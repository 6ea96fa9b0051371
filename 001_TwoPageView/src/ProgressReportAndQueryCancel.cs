namespace TwoPageView
{
    /// <summary>
    /// 進捗状況通知＋キャンセル希望問い合わせデリゲートです。
    /// </summary>
    /// <param name="actualImageFilePath">実際の（表示されている）画像ファイル名</param>
    /// <param name="thumbnailCacheAddFilePath">サムネイルキャッシュ作成先ファイル名</param>
    /// <param name="fileLength">ファイルサイズ（バイト数）</param>
    /// <param name="progressPercentage">進捗状況パーセンテージ</param>
    /// <returns>処理のキャンセルを指示したいならtrue</returns>
    public delegate bool ProgressReportAndQueryCancel(string actualImageFilePath, string thumbnailCacheAddFilePath, long fileLength, int progressPercentage);
}
