// Stand-in for the maker's AbCommons library (not served by any registry): the settings every program keeps.
using System;

namespace AbCommons.Interfaces
{
    public interface ISettings
    {
        /// <summary>Name of the chosen language (LanguageMeta.LanguageName).</summary>
        string Language { get; set; }

        bool IsAutomaticUpdateEnabled { get; set; }
    }
}

namespace AbCommons.Models
{
    /// <summary>XML-serializable base of a program's settings class.</summary>
    [Serializable]
    public class BaseSettings : AbCommons.Interfaces.ISettings
    {
        public BaseSettings()
        {
            IsAutomaticUpdateEnabled = true;
        }

        public string Language { get; set; }

        public bool IsAutomaticUpdateEnabled { get; set; }
    }
}
