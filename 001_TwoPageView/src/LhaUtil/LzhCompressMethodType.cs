namespace LhaUtil
{
    /// <summary>
    /// 圧縮メソッドの種類です。
    /// </summary>
    public enum LzhCompressMethodType
    {
        /// <summary>
        /// 格納（圧縮しない）
        /// </summary>
        LH0,
        /// <summary>
        /// LZSS、辞書サイズ 4KB
        /// </summary>
        LH4,
        /// <summary>
        /// LZSS、辞書サイズ 8KB
        /// </summary>
        LH5,
        /// <summary>
        /// LZSS、辞書サイズ 32KB
        /// </summary>
        LH6,
        /// <summary>
        /// LZSS、辞書サイズ 64KB
        /// </summary>
        LH7,
        /// <summary>
        /// LZ4（展開専用）
        /// </summary>
        LZ4,
    }
}
