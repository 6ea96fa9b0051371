namespace TwoPageView
{
    /// <summary>ページの並び方向</summary>
    public enum DocumentArrangeDirection
    {
        /// <summary>右から左へ</summary>
        RightToLeft,
        /// <summary>左から右へ</summary>
        LeftToRight,
    }
}
