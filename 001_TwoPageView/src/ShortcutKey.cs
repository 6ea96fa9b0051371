/*
 * Actions that can be bound to a shortcut key.
 */
namespace TwoPageView
{
    /// <summary>ショートカットキーで使用される値</summary>
    public enum ShortcutKey
    {
        NextPage,
        PrevPage,
        AdvanceOnePage,
        ChangeDispMode,
        Reload,
        ChangeDocumentDirection,
        Slideshow,
        ToggleFullscreen,
        OpenFolder,
        PreferenceDialog,
        Help,
        Zoom,
        ListViewMode,
        /// <summary>
        /// Enum values count up from zero, so MAX is 13, the number of actions above it.
        /// </summary>
        MAX,
    }
}
