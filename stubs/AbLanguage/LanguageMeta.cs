// Stand-in for the maker's AbLanguage library (not served by any registry): one offered language.
using System.Globalization;

namespace AbLanguage.Model
{
    public class LanguageMeta
    {
        public LanguageMeta(CultureInfo cultureInfo, string version)
        {
            CultureInfo = cultureInfo;
            LanguageName = cultureInfo.Name;
            Version = version;
        }

        /// <summary>The culture name ("en", "de", "pt-BR"); this is what settings store.</summary>
        public string LanguageName { get; }

        public CultureInfo CultureInfo { get; }

        /// <summary>Version of the translations (they ship with the program, so the program's version).</summary>
        public string Version { get; }

        public override string ToString() => CultureInfo.NativeName;
    }
}
