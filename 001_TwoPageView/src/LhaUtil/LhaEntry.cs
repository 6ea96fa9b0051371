namespace LhaUtil
{
    /// <summary>
    /// LZHアーカイブの1エントリです。
    /// </summary>
    public class LhaEntry
    {
        /// <summary>
        /// フォルダ名（ルートなら空文字列、区切りはプラットフォームのもの）
        /// </summary>
        public string DirectoryName { get; internal set; }

        /// <summary>
        /// ファイル名（フォルダのエントリなら空文字列）
        /// </summary>
        public string FileName { get; internal set; }

        /// <summary>
        /// 展開後のサイズ
        /// </summary>
        public long OriginalDataSize { get; internal set; }

        internal long CompressedDataSize { get; set; }

        internal LzhCompressMethodType Method { get; set; }
    }
}
