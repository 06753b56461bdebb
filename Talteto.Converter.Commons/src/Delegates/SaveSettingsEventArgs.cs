/*
 * Pairs a plugin id with that plugin's settings serialized as a single string.
 */
using System;

namespace Talteto.Converter.Commons.Delegates
{
    public class SaveSettingsEventArgs
    {
        public Guid PluginId
        {
            get;
            set;
        }

        public string Settings
        {
            get;
            set;
        }
    }
}
