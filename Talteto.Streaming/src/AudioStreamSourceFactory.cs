/*
 * Finds audio streaming source plug-ins by loading each assembly named Talteto.Streaming.*.dll in
 * the entry assembly's folder. It creates an instance of every type that implements
 * IAudioStreamingSource and has a constructor taking System.Windows.Application, then sorts the
 * instances by Order. The first scan is cached statically and serves GetFirstAudioStreamSource.
 * Lookups by id rescan on every call and return a new instance of the matching type, or of the
 * first cached source when no id matches.
 */
using AbLanguage;
using AbLanguage.Enum;
using AbLog.Commons.Interfaces;
using Talteto.Streaming.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Talteto.Streaming
{
    public class AudioStreamSourceFactory
    {
        #region private
        /// <summary>
        /// Null until the first GetFirstAudioStreamSource call fills it, and never refreshed
        /// afterwards.
        /// </summary>
        private static List<IAudioStreamingSource> _audioStreamSources;
        #endregion

        #region public
        /// <summary>
        /// Current audio stream source
        /// </summary>
        public static IAudioStreamingSource CurrentAudioStreamSource { get; set; }

        public static List<IAudioStreamingSource> GetAllAudioStreamSources(IAbLog log, Language languageHelper)
        {
            // Plug-ins are searched only in the directory holding the entry assembly's file, so
            // they must sit next to the executable.
            string pluginsFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            log?.Debug("Checking folder for streaming sources.. Folder: " + pluginsFolder);
            DirectoryInfo pluginFolderInfo = new DirectoryInfo(pluginsFolder);
            if (!pluginFolderInfo.Exists)
            {
                log?.Error("Could not find audio stream sources!");
                // A missing folder yields null rather than an empty list.
                return null;
            }

            List<IAudioStreamingSource> audioStreamSources = new List<IAudioStreamingSource>();

            //Must be in format: Talteto.Streaming.[..].dll (eg: Talteto.Streaming.WinNativeAudio.dll)
            var searchPattern = "Talteto.Streaming.*.dll";
            foreach (var file in pluginFolderInfo.GetFiles(searchPattern))
            {
                
                Assembly assembly = null;
                log?.Info("Found file: " + file.FullName);
                try
                {
                    // Each file has its own try, so a DLL that fails to load, register or
                    // construct is logged and skipped while later files are still scanned. Because
                    // ToList runs before AddRange, one throwing constructor discards every source
                    // from that assembly.
                    assembly = Assembly.Load(AssemblyName.GetAssemblyName(file.FullName));
                    languageHelper.AddDynamicAssembly(assembly, null);

                    //The constructor must include the parameter: System.Windows.Application
                    audioStreamSources.AddRange(assembly.GetTypes()
                        //Must implement IAudioStreamingSource
                        .Where(t => t.GetInterfaces().Contains(typeof(IAudioStreamingSource))
                                    //Must have a special constructor
                                    && t.GetConstructor(new Type[] { typeof(System.Windows.Application) }) != null)
                        .Select(t => Activator.CreateInstance(t, System.Windows.Application.Current) as IAudioStreamingSource)
                        .ToList());
                }
                catch (Exception loadException)
                {
                    log?.Error($"Could not load extension {file.FullName}", loadException);
                }

            }

            // Ascending sort, so the source with the lowest Order becomes the first source.
            // OrderBy is stable, so equal Order values keep file enumeration order.
            return audioStreamSources.OrderBy(p => p.Order).ToList();
        }

        public static IAudioStreamingSource GetFirstAudioStreamSource(IAbLog log, Language languageHelper)
        {
            log?.Info("Catching first audio stream source.");

            // After the first fill, later calls reuse the instances from that single scan, even if
            // the plug-in folder changes.
            if (AudioStreamSourceFactory._audioStreamSources == null)
                AudioStreamSourceFactory._audioStreamSources = GetAllAudioStreamSources(log, languageHelper);

            IAudioStreamingSource audioStreamSource = AudioStreamSourceFactory._audioStreamSources.FirstOrDefault();
            if (audioStreamSource != null)
                log?.Info("Found AudioStreamSource as first source: " + audioStreamSource.Name);
            return audioStreamSource;
        }

        public static IAudioStreamingSource GetNewAudioStreamingSourceBy(IAudioStreamingSource _selectedAudioStreamSource, Language languageHelper, IAbLog log)
        {
            // With no selected source, the lookup uses Guid.Empty, which falls back to the first
            // source unless a plug-in reports that id.
            Guid id = Guid.Empty;
            if (_selectedAudioStreamSource != null)
                id = _selectedAudioStreamSource.Id;

            return GetNewAudioStreamingSourceBy(id, languageHelper, log);
        }

        public static IAudioStreamingSource GetNewAudioStreamingSourceBy(Guid Id, Language languageHelper, IAbLog log = null)
        {
            IAudioStreamingSource audioStreamSource = null;

            // Every call reloads the plug-in files and constructs every source again.
            List<IAudioStreamingSource> audioSources = GetAllAudioStreamSources(log, languageHelper);
            if (audioSources.Count > 0)
            {
                var audioOutput = audioSources.Where(p => p.Id.Equals(Id)).FirstOrDefault();
                if (audioOutput == null)
                    audioStreamSource = GetFirstAudioStreamSource(log, languageHelper);
                else audioStreamSource = audioOutput;

                // The result is a new object of the chosen type, built with the current
                // Application, not the scanned or cached instance itself.
                if (audioStreamSource != null)
                      audioStreamSource = Activator.CreateInstance(audioStreamSource.GetType(), System.Windows.Application.Current) as IAudioStreamingSource;

            }
            else
            {
                log?.Error("No audio sources found!");
                return null;
            }

            return audioStreamSource;
        }
        #endregion
    }
}
