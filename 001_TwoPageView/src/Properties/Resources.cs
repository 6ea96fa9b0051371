/*
 * Builds one ResourceManager for the TwoPageView.Properties.Resources string table in this
 * assembly on the first access to ResourceManager, then keeps returning that cached instance.
 */
namespace TwoPageView.Properties
{
    /// <summary>文字列リソース(Resources.resx)へのアクセス。</summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (null == resourceMan)
                {
                    resourceMan = new System.Resources.ResourceManager("TwoPageView.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
