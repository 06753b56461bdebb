// Stand-in for the maker's AbLanguage library (not served by any registry): the WPF side of the lookup.
// Only this class names WPF types; Language calls it only when a WPF application is loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace AbLanguage
{
    internal static class ApplicationResources
    {
        /// <summary>Marks the dictionaries this library merged, so a language switch replaces them.</summary>
        private const string MarkerKey = "AbLanguage.Dictionary";

        public static string FindString(string key)
        {
            // Read from any thread; a lookup the application refuses ends in the caller's fallback.
            return Application.Current?.TryFindResource(key) as string;
        }

        public static void UseLanguage(string file, IList<KeyValuePair<Assembly, string>> assemblies, string languageName)
        {
            var application = Application.Current;
            if (application == null)
                return;
            application.Dispatcher.Invoke(() =>
            {
                var merged = application.Resources.MergedDictionaries;
                foreach (var old in merged.Where(d => d.Contains(MarkerKey)).ToList())
                    merged.Remove(old);
                if (file != null)
                {
                    using (var stream = File.OpenRead(file))
                        Add((ResourceDictionary)XamlReader.Load(stream));
                }
                foreach (var assembly in assemblies)
                    AddAssemblyDictionary(assembly.Key, assembly.Value, languageName);
            });
        }

        public static void AddAssemblyDictionary(Assembly assembly, string folder, string languageName)
        {
            var application = Application.Current;
            if (application == null)
                return;
            var uri = new Uri("/" + assembly.GetName().Name + ";component/" + folder + "/" + languageName + ".xaml", UriKind.Relative);
            application.Dispatcher.Invoke(() =>
            {
                try
                {
                    Add((ResourceDictionary)Application.LoadComponent(uri));
                }
                catch (IOException)
                {
                    // The add-on has no dictionary for this language.
                }
            });
        }

        private static void Add(ResourceDictionary dictionary)
        {
            dictionary[MarkerKey] = true;
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
        }
    }
}
