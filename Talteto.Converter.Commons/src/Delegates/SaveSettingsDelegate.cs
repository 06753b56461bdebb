/*
 * Handler signature for ISongConverter.OnSaveRequested, receiving the save-settings event data as
 * one argument.
 */
using System;

namespace Talteto.Converter.Commons.Delegates
{
    public delegate void SaveSettingsDelegate(SaveSettingsEventArgs e);
}
