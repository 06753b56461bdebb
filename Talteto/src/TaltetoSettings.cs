/*
 * Holds the application's settings, with defaults set in the constructor and XmlIgnore properties
 * that mirror stored values. ShowPluginMessage and IsAutomaticallyFindUpdates read and write other
 * properties, so only the underlying values get serialized.
 */
using System;
using AbCommons.Collections;
using AbCommons.Models;
using Talteto.Settings;
using System.Xml.Serialization;

namespace Talteto
{
    [Serializable]
    public class TaltetoSettings : BaseSettings, ITaltetoSettings
    {
        /// <summary>
        /// A new instance cancels recording when silent, with a TimeoutForSilence of 30, and shows
        /// the animation. It also uses naming scheme 1. Guid properties start as Guid.Empty and
        /// string paths start as null, because nothing here assigns them.
        /// </summary>
        public TaltetoSettings() : base()
        {
            // The dictionary is created up front, so plugin settings can be added to a fresh
            // instance without checking it for null first.
            ConverterPluginsSettings = new SerializableDictionary<string, string>();

            SelectedNamingSchemeId = 1;

            NomalizeAfterRecording = false;
            // The version starts at -1, which is below any non-negative version number.
            CurrentStorageEngineVersion = -1;
            ResetStorage = false;
            CancelWhenSilent = true;
            TimeoutForSilence = 30;
            ShowAnimation = true;

            HidePluginMessage = false;
            AlbumFolderCreation = false;

        }

        public SerializableDictionary<string, string> ConverterPluginsSettings { get; set; }

        public Guid CurrentConverterPlugin { get; set; }

        public string LibraryPath { get; set; }

        public string CachePath { get; set; }

        public Guid CurrentStreamingPlugin { get; set; }

        public bool ShowCurrentAlbumAsBackground { get; set; }

        public int SelectedNamingSchemeId { get; set; }

        /// <summary>
        /// The settings screen reads and writes IsAutomaticUpdateEnabled; both names are one value,
        /// stored once under that name.
        /// </summary>
        [XmlIgnore]
        public bool IsAutomaticallyFindUpdates
        {
            get => IsAutomaticUpdateEnabled;
            set => IsAutomaticUpdateEnabled = value;
        }

        public bool DeactivateWindowsSounds { get; set; }

        public bool NomalizeAfterRecording { get; set; }

        public double CurrentStorageEngineVersion { get; set; }

        public bool ResetStorage { get; set; }

        public int TimeoutForSilence { get; set; }

        public bool CancelWhenSilent { get; set; }

        public bool ShowAnimation { get; set; }

        public bool HidePluginMessage { get; set; }

        /// <summary>
        /// This property is not serialized and only inverts HidePluginMessage in both directions.
        /// For example, setting ShowPluginMessage to true stores HidePluginMessage as false.
        /// </summary>
        [XmlIgnore]
        public bool ShowPluginMessage
        {
            get => !HidePluginMessage;
            set => HidePluginMessage = !value;
        }            

        public Guid CurrentBrowserId { get; set; }

        public bool AlbumFolderCreation { get; set; }
    }
}
