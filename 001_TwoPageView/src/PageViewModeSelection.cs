/*
 * Choices for page view mode: automatic selection or one of three single-page modes.
 */
namespace TwoPageView
{
    public enum PageViewModeSelection
    {
        AutoSelect,
        Always1Page,
        Always1PageHorizontal,
        Always1PageHorizontal270,
    }
}
