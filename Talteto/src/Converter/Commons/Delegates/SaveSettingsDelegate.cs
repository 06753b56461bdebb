/*
 * Callback signature that hands save-settings event arguments to its handler.
 */
namespace Talteto.Converter.Commons.Delegates
{
    public delegate void SaveSettingsDelegate(SaveSettingsEventArgs e);
}
