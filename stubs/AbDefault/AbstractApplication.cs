// Stand-in for the maker's AbDefault library (not served by any registry): the application-wide services.
using AbCommons.Interfaces;
using AbCommons.Models;
using AbLog.Commons.Interfaces;

namespace AbDefault
{
    /// <summary>
    /// Plain holders that the application fills at start. No WPF type appears here, so code that reads
    /// them also loads where WPF does not exist (Mono).
    /// </summary>
    public static class AbstractApplication
    {
        public static AbLanguage.Language Language { get; set; }

        public static IAbLog Log { get; set; }

        public static AppInformation AppInformation { get; set; }

        public static ISettings Settings { get; set; }
    }
}
