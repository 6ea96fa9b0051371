/*
 * Three-state boolean: false, true, or an Indeterminate third value.
 */
namespace TwoPageView
{
    public enum MyTriBool
    {
        False,
        True,
        Indeterminate,
    }
}
