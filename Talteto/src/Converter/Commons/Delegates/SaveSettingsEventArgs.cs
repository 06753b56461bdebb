/*
 * Pairs a converter's Id with its XML-serialized settings string.
 */
using System;

namespace Talteto.Converter.Commons.Delegates
{
    public class SaveSettingsEventArgs
    {
        public Guid PluginId { get; set; }
        public string Settings { get; set; }
    }
}
