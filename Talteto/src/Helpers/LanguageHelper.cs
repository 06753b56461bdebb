/*
 * Extension method that returns a translation only when the ILanguage is the concrete Language
 * class. Any other implementation, or null, gives null.
 */
using AbLanguage;
using AbLanguage.Interface;

namespace Talteto.Helpers
{
    public static class LanguageHelper
    {
        public static string GetTranslation(this ILanguage language, string key)
        {
            if (language is Language lang)
            {
                return lang.GetTranslation(key);
            }

            return null;
        }
    }
}
