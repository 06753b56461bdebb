/*
 * Finds converter plug-ins by loading matching libraries from a folder and creating one instance
 * of each qualifying type, then keeps them in a static cache. GetSongConverterBy reads only that
 * cache, so GetAllSongConverters must fill it first. It then returns either a new instance of the
 * requested converter with its settings applied, or the first cached converter as a fallback.
 */
using AbLanguage;
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Talteto.Core.Converter
{
    public class SongConverterFactory
    {
        #region Properties

        /// <summary>
        /// Process-wide cache shared by both methods; after a load it is sorted by Order.
        /// </summary>
        public static List<ISongConverter> SongConverters;

        #endregion Properties

        #region Methods

        /// <summary>
        /// folderPath is checked even when the cache is filled. After that, the cache is returned
        /// whatever folder, log or language is passed. An empty result never counts as cached, so
        /// the next call scans the folder again.
        /// </summary>
        public static List<ISongConverter> GetAllSongConverters(string folderPath, IAbLog log, Language language)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                throw new ArgumentException("Argument must not be null, empty or whitespace", nameof(folderPath));
            }
            if (SongConverters != null && SongConverters.Count > 0)
            {
                return SongConverters;
            }

            var folder = new DirectoryInfo(folderPath);
            if (!folder.Exists)
            {
                throw new DirectoryNotFoundException(folderPath + " was not found.");
            }

            var result = new List<ISongConverter>();
            // Only files matching "Talteto.Converter.*.dll" are considered. A library that fails
            // to load or inspect is logged and skipped, and the rest still load.
            foreach (FileInfo fileinfo in folder.GetFiles("Talteto.Converter.*.dll"))
            {
                Assembly assembly = null;
                try
                {
                    assembly = Assembly.Load(AssemblyName.GetAssemblyName(fileinfo.FullName));
                    language.AddDynamicAssembly(assembly, null);
                    // A type qualifies if it implements ISongConverter and has a public
                    // constructor taking Application and Language. If any of them throws while
                    // being created, the whole library is skipped by the catch below.
                    var converters = assembly.GetTypes()
                        .Where(t => t.GetInterfaces().Contains(typeof(ISongConverter))
                                    && t.GetConstructor(new Type[] { typeof(Application), typeof(Language) }) != null)
                        .Select(t => Activator.CreateInstance(t, Application.Current, language) as ISongConverter)
                        .OrderBy(p => p.ConverterName)
                        .ToList();
                    result.AddRange(converters);
                }
                catch (Exception e)
                {
                    log.Error("Error when loading the available converters.", e);
                }
            }
            // The first call returns the list in file order, with each library's converters sorted
            // by ConverterName. The cache, and so every later call, holds them sorted by Order.
            SongConverters = result.OrderBy(p => p.Order).ToList();
            log.Debug(result);
            return result;
        }

        public static ISongConverter GetSongConverterBy(Guid currentConverterPlugin, Dictionary<string, string> songConverterSettings, Language language)
        {
            // songConverterSettings must not be null, because it is read before anything else. If
            // the id's string form is not a key, the settings come out null and are passed to
            // RefreshSettings as null.
            songConverterSettings.TryGetValue(currentConverterPlugin.ToString(), out string currentConverterPluginSettings);
            // Returns null when nothing is cached, so GetAllSongConverters must run first.
            if (SongConverters == null || SongConverters.Count == 0)
            {
                return null;
            }
            ISongConverter songConverter = null;

            songConverter = SongConverters.Where(p => p.Id.Equals(currentConverterPlugin)).FirstOrDefault();
            if (songConverter != null)
            {
                // The cached entry is used only to find the type; each caller gets its own new
                // instance with its own settings.
                songConverter = Activator.CreateInstance(songConverter.GetType(), Application.Current, language) as ISongConverter;
                if (songConverter != null)
                {
                    songConverter.RefreshSettings(currentConverterPluginSettings);
                    return songConverter;
                }
            }

            // The fallback hands back the cached object itself, the one with the lowest Order, so
            // every caller that falls back shares that one instance.
            songConverter = SongConverters.FirstOrDefault();
            songConverterSettings.TryGetValue(songConverter.Id.ToString(), out currentConverterPluginSettings);
            songConverter.RefreshSettings(currentConverterPluginSettings);
            return songConverter;
        }

        #endregion Methods
    }
}
