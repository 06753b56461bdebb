/*
 * Loads, creates and saves the application settings as settings.xml in the application's local
 * app-data folder. Init writes defaults on first run or deserializes the existing file. It then
 * repairs blank or uncreatable library and cache paths and a null plugin dictionary before
 * returning. Save writes only TaltetoSettings instances and logs failures instead of throwing.
 * Reload and ForceSave go through Init and Save, and all of them serialize on one static lock.
 */
using System;
using System.IO;
using System.Security;
using AbCommons.Helper;
using AbDefault;
using AbLog.Commons.Interfaces;
using Ookii.Dialogs.Wpf;
using Talteto.Core.Commons;
using ZetaLongPaths;


namespace Talteto.Settings.File
{
    public class TaltetoSettingsPersister : ISettingsPersister
    {
        /// <summary>
        /// The lock is static, so it is shared by every persister instance. Monitor locks are
        /// re-entrant, which lets Init call Save and Reload call Init while already holding it.
        /// </summary>
        private static readonly object _lockObject = new object();
        
        private readonly IAbLog _log;
        
        public TaltetoSettingsPersister(IAbLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Creates the app-data folder on every call, so even reading the path through
        /// GetSettingsSource has that side effect.
        /// </summary>
        private string GetFullSettingsPath()
        {
            var applicationLocalAppDataPath = AbCommons.Helper.ApplicationPathHelper.GetApplicationLocalAppDataPath(AbstractApplication.AppInformation);
            ZlpIOHelper.CreateDirectory(applicationLocalAppDataPath);

            return ZlpPathHelper.Combine(applicationLocalAppDataPath, "settings.xml");
        }


        public ITaltetoSettings Init()
        {
            lock (_lockObject)
            {
                ITaltetoSettings result;
                // On first run the defaults are built and written immediately, so later runs take
                // the deserialize branch.
                if (!ZlpIOHelper.FileExists(GetFullSettingsPath()))
                {
                    result = new TaltetoSettings()
                    {
                        LibraryPath = ZlpPathHelper.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"Talteto\\"),
                        CachePath = ZlpPathHelper.Combine(ZlpPathHelper.GetTempDirectoryPath(), "Talteto\\"),
                        IsAutomaticallyFindUpdates = true,
                        DeactivateWindowsSounds = false,
                        NomalizeAfterRecording = false,
                        TimeoutForSilence = 30,
                        CancelWhenSilent = true,
                        CurrentStorageEngineVersion = -1
                    };
                       
                    Save(result);
                }
                else
                {
                    result = SerializationHelper.XmlDeserializeFromFile<TaltetoSettings>(GetFullSettingsPath());
                }

                // These checks run for loaded files too, so a settings file with an empty path
                // still gets the default.
                if (string.IsNullOrWhiteSpace(result.LibraryPath))
                    result.LibraryPath = ZlpPathHelper.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"Talteto\\");

                if (string.IsNullOrWhiteSpace(result.CachePath))
                    result.CachePath = ZlpPathHelper.Combine(ZlpPathHelper.GetTempDirectoryPath(), "Talteto\\");
                
                // A folder that cannot be created is replaced by Documents\Talteto for both
                // paths, including the cache. The change is only in memory and is not saved here.
                result.LibraryPath = CreateDirectoryOrDefaultIfNecessary(result.LibraryPath);
                result.CachePath = CreateDirectoryOrDefaultIfNecessary(result.CachePath);

                // A null dictionary is replaced with an empty one, so callers can use it without
                // checking.
                if (result.ConverterPluginsSettings == null)
                    result.ConverterPluginsSettings = new AbCommons.Collections.SerializableDictionary<string, string>();

                return result;
            }
        }

        /// <summary>
        /// An existing folder is returned unchanged. Only a failed creation switches to
        /// Documents\Talteto, which is neither created nor checked here.
        /// </summary>
        private string CreateDirectoryOrDefaultIfNecessary(string directory)
        {
            if (!ZlpIOHelper.DirectoryExists(directory))
            {
                try
                {
                    ZlpIOHelper.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    // The nested try keeps a failing logger from stopping the fallback, and the
                    // finally assigns the default either way.
                    try
                    {
                        _log?.Error($"Could not find library path. Was: " + directory, ex);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        directory = ZlpPathHelper.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"Talteto\\");
                    }
                }
            }

            return directory;
        }

        public void Save(ITaltetoSettings settings)
        {
            lock (_lockObject)
            {
                // Only TaltetoSettings instances are written. Any other implementation is
                // ignored without notice.
                if (settings is TaltetoSettings taltetoSettings)
                {
                    try
                    {
                        // A failed write is only logged; the caller gets no signal, and the
                        // in-memory settings stay as they were.
                        SerializationHelper.XmlSerializeToFile(taltetoSettings, GetFullSettingsPath());
                    }
                    catch (Exception ex)
                    {
                        _log?.Error($"Failed to save settings.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the caller's reference with a fresh object read from disk, with blank paths and
        /// the dictionary repaired as in Init.
        /// </summary>
        public void Reload(ref ITaltetoSettings settings)
        {
            lock (_lockObject)
            {
                settings = Init();
            }
        }

        public void ForceSave(ITaltetoSettings settings)
        {
            Save(settings);
        }

        public string GetSettingsSource()
        {
            return GetFullSettingsPath();
        }

    }
} 
