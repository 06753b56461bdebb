/*
 * Lists the three browser kinds the application distinguishes.
 */
namespace Talteto.Core.Browsers
{
    public enum BrowserTypes
    {
        Vivaldi,
        Chrome,
        Firefox
    }
}
