// Stand-in for the maker's AbLanguage library (not served by any registry): language choice and lookup.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using AbCommons.Helper;
using AbCommons.Models;
using AbLanguage.Model;

namespace AbLanguage
{
    /// <summary>The program's one Language.</summary>
    public static class LanguageHelper
    {
        public static Language Instance { get; } = new Language();
    }

    /// <summary>
    /// Translations are string resources of the running WPF application: whatever its resources hold,
    /// plus, for the selected language, the plain resource dictionary &lt;program folder&gt;/Languages/&lt;culture&gt;.xaml
    /// and the dictionary "Languages/&lt;culture&gt;.xaml" compiled into each assembly given to AddDynamicAssembly.
    /// The languages the program itself names (English, German, Brazilian Portuguese: its manuals) are
    /// always offered; every further Languages/*.xaml file offers one more.
    /// Without a WPF application (e.g. under Mono) every key translates to itself.
    /// </summary>
    public class Language : AbLanguage.Interfaces.ILanguage
    {
        public const string DefaultLanguageName = "en";
        private const string LanguageFolder = "Languages";

        private readonly List<KeyValuePair<Assembly, string>> _dynamicAssemblies = new List<KeyValuePair<Assembly, string>>();
        private List<LanguageMeta> _languages = new List<LanguageMeta>();
        private string _version;

        public event Action<LanguageMeta> InitializationFinished;
        public event Action<LanguageMeta> LanguageChanged;

        public IEnumerable<LanguageMeta> Languages => _languages;

        public LanguageMeta SelectedLanguage { get; private set; }

        public bool IsGermanSelected => SelectedLanguage?.CultureInfo.TwoLetterISOLanguageName == "de";

        /// <summary>
        /// Collects the offered languages and selects one: the given name if offered, else the system's
        /// UI culture (exact, then by its language), else English. Raises InitializationFinished.
        /// </summary>
        public Task Init(AppInformation appInformation, string languageName)
        {
            _version = appInformation?.Version;
            _languages = FindLanguages();
            var system = CultureInfo.CurrentUICulture;
            var chosen = Find(languageName)
                         ?? Find(system.Name)
                         ?? _languages.FirstOrDefault(l => l.CultureInfo.TwoLetterISOLanguageName == system.TwoLetterISOLanguageName)
                         ?? Find(DefaultLanguageName);
            Apply(chosen);
            InitializationFinished?.Invoke(chosen);
            return Task.CompletedTask;
        }

        /// <summary>Switches to the given language and raises LanguageChanged; the selected one or null changes nothing.</summary>
        public Task SetLanguage(LanguageMeta language)
        {
            if (language == null || language.LanguageName == SelectedLanguage?.LanguageName)
                return Task.CompletedTask;
            Apply(language);
            LanguageChanged?.Invoke(language);
            return Task.CompletedTask;
        }

        public string GetTranslation(string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;
            return (WpfAvailable() ? Try(() => ApplicationResources.FindString(key)) : null) ?? key;
        }

        /// <summary>Looks up "section.key", or the key alone when it already starts with the section.</summary>
        public string GetTranslation(string section, string key)
        {
            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key) || key.StartsWith(section + ".", StringComparison.Ordinal))
                return GetTranslation(key);
            var translation = GetTranslation(section + "." + key);
            return translation == section + "." + key ? key : translation;
        }

        /// <summary>
        /// Adds the translations of an add-on assembly: its compiled dictionary
        /// "&lt;resourceFolder or Languages&gt;/&lt;culture&gt;.xaml" joins the selected language's resources.
        /// </summary>
        public void AddDynamicAssembly(Assembly assembly, string resourceFolder)
        {
            if (assembly == null)
                return;
            var entry = new KeyValuePair<Assembly, string>(assembly, string.IsNullOrWhiteSpace(resourceFolder) ? LanguageFolder : resourceFolder.Trim('/', '\\'));
            lock (_dynamicAssemblies)
                _dynamicAssemblies.Add(entry);
            if (SelectedLanguage != null && WpfAvailable())
                Try(() => ApplicationResources.AddAssemblyDictionary(entry.Key, entry.Value, SelectedLanguage.LanguageName));
        }

        private LanguageMeta Find(string languageName) =>
            string.IsNullOrWhiteSpace(languageName)
                ? null
                : _languages.FirstOrDefault(l => string.Equals(l.LanguageName, languageName, StringComparison.OrdinalIgnoreCase));

        private List<LanguageMeta> FindLanguages()
        {
            var result = new[] { DefaultLanguageName, "de", "pt-BR" }
                .Select(name => new LanguageMeta(CultureInfo.GetCultureInfo(name), _version)).ToList();
            var folder = Path.Combine(ApplicationPathHelper.GetApplicationPath(), LanguageFolder);
            if (!Directory.Exists(folder))
                return result;
            foreach (var file in Directory.GetFiles(folder, "*.xaml"))
            {
                CultureInfo culture;
                try
                {
                    culture = CultureInfo.GetCultureInfo(Path.GetFileNameWithoutExtension(file));
                }
                catch (CultureNotFoundException)
                {
                    continue;
                }
                if (result.All(l => l.LanguageName != culture.Name))
                    result.Add(new LanguageMeta(culture, _version));
            }
            return result;
        }

        private void Apply(LanguageMeta language)
        {
            SelectedLanguage = language;
            CultureInfo.DefaultThreadCurrentUICulture = language.CultureInfo;
            Thread.CurrentThread.CurrentUICulture = language.CultureInfo;
            if (!WpfAvailable())
                return;
            List<KeyValuePair<Assembly, string>> assemblies;
            lock (_dynamicAssemblies)
                assemblies = _dynamicAssemblies.ToList();
            var file = Path.Combine(ApplicationPathHelper.GetApplicationPath(), LanguageFolder, language.LanguageName + ".xaml");
            Try(() => ApplicationResources.UseLanguage(File.Exists(file) ? file : null, assemblies, language.LanguageName));
        }

        /// <summary>True once a WPF application is loaded in the process (never under Mono).</summary>
        private static bool WpfAvailable() =>
            AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Try(Func<string> lookup)
        {
            try
            {
                return lookup();
            }
            catch (Exception)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                // A dictionary that cannot be loaded leaves the keys untranslated.
            }
        }
    }
}
