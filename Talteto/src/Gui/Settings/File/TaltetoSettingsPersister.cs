/*
 * Loads and saves TaltetoSettings as XML in the application's local app-data folder. Init
 * deserializes the file if it exists; otherwise it builds defaults and writes them straight away.
 * It then fills blank library or cache paths, makes sure both folders exist, falling back to
 * Documents\Talteto\ when creation fails, and replaces a null plugin-settings dictionary. Reload
 * simply reruns Init, and ForceSave is the same as Save.
 */
using System;
using AbCommons.Collections;
using AbCommons.Helper;
using AbLog.Interfaces;

namespace Talteto.Gui.Settings.File
{
    public class TaltetoSettingsPersister : ISettingsPersister
    {
        private IAbLog _log;

        public TaltetoSettingsPersister(IAbLog log)
        {
            _log = log;
        }

        /// <summary>
        /// returns the full path of the settings file.
        /// </summary>
        private string GetFullSettingsPath()
        {
            var appDataPath = ApplicationHelper.GetApplicationLocalAppDataPath(App.GetAppInformation());

            // Creating the folder on every call lets Save write the file even on a first run;
            // CreateDirectory does nothing when the folder already exists.
            System.IO.Directory.CreateDirectory(appDataPath);

            return System.IO.Path.Combine(appDataPath, "settings.xml");
        }

        /// <summary>
        /// Initializes settings
        /// </summary>
        /// <returns>The loaded or newly created TaltetoSettings object</returns>
        public ISettings Init()
        {
            TaltetoSettings settings;

            if (System.IO.File.Exists(GetFullSettingsPath()))
            {
                settings =
                   SerializationHelper.XmlDeserializeFromFile<TaltetoSettings>(GetFullSettingsPath());
            }
            else
            {
                // These defaults are for a first run. They are saved at once, before the path
                // checks below, so later fix-ups in this call are not written back.
                settings = new TaltetoSettings();
                settings.LibraryPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Talteto\\");
                settings.CachePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Talteto\\");

                settings.AutomaticallyFindUpdates = true;
                settings.UseTaltetoAudioDevice = true;
                settings.DeactivateWindowsSounds = false;
                Save(settings);
            }

            // This also applies to loaded files, so a file with an empty path still gets the
            // default location.
            if (string.IsNullOrWhiteSpace(settings.LibraryPath)) settings.LibraryPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Talteto\\");
            if (string.IsNullOrWhiteSpace(settings.CachePath)) settings.CachePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Talteto\\");

            settings.LibraryPath = CreateDirectoryOrDefaultIfNecessary(settings.LibraryPath);
            settings.CachePath = CreateDirectoryOrDefaultIfNecessary(settings.CachePath);

            if (settings.ConverterPluginsSettings == null) settings.ConverterPluginsSettings = new SerializableDictionary<string, string>();

            return settings;
        }

        private string CreateDirectoryOrDefaultIfNecessary(string directory)
        {
            if (System.IO.Directory.Exists(directory))
                return directory;
            try
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            catch (Exception ex)
            {
                // If creation fails, the error is logged, a failing logger is ignored, and the
                // Documents\Talteto\ path is returned without trying to create it.
                try
                {
                    _log?.Error(string.Format("Could not find library path. Was: {0}", directory), ex);
                }
                catch
                {
                }
                finally
                {
                    directory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Talteto\\");
                }
            }

            return directory;
        }

        /// <summary>
        /// Saves the current settings.
        /// </summary>
        public void Save(ISettings settings)
        {
            // Only TaltetoSettings can be serialized; any other ISettings is ignored.
            if (!(settings is TaltetoSettings taltetoSettings)) return;

            // Write failures are logged, not thrown, so callers cannot tell that a save failed.
            try
            {
                SerializationHelper.XmlSerializeToFile<TaltetoSettings>(taltetoSettings, GetFullSettingsPath());
            }
            catch (Exception ex)
            {
                _log.Error("Failed to save settings.", ex);
            }
        }

        public void Reload(ref ISettings settings)
        {
            // The caller's reference is replaced by a freshly loaded object, so other holders of
            // the old instance keep stale values.
            settings = Init();
        }

        public void ForceSave(ISettings settings)
        {
            Save(settings);
        }
    }
}
