// Stand-in for the maker's AbLanguage library (not served by any registry): the language interface.
using System;
using AbLanguage.Model;

namespace AbLanguage.Interface
{
    public interface ILanguage
    {
        event Action<LanguageMeta> LanguageChanged;

        bool IsGermanSelected { get; }

        /// <summary>The text for a key in the selected language; the key itself when there is none.</summary>
        string GetTranslation(string key);

        /// <summary>The text for a key of a section (a key prefix, e.g. "Talteto.Core.Browsers"); the key itself when there is none.</summary>
        string GetTranslation(string section, string key);
    }
}

namespace AbLanguage.Interfaces
{
    /// <summary>The same interface under the namespace Talteto/src/Views/LibraryView.xaml.cs imports.</summary>
    public interface ILanguage : AbLanguage.Interface.ILanguage
    {
    }
}
