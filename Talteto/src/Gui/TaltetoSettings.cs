using System;
using AbCommons.Collections;
using Talteto.Gui.Settings;

namespace Talteto.Gui
{
  /// <summary>
  ///  The settings Talteto uses
  /// </summary>
  [Serializable]
  public class TaltetoSettings : ISettings
  {
    /// <summary>
    /// Defaults for a fresh settings object: naming scheme 1 and the Talteto audio device on,
    /// every other flag off.
    /// </summary>
    public TaltetoSettings()
    {
      // Created here so plugin settings are never null, even before any converter has stored
      // values.
      ConverterPluginsSettings = new SerializableDictionary<string, string>();

      SelectedNamingSchemeId = 1;
      UseTaltetoAudioDevice = true;
    }

    public SerializableDictionary<string, string> ConverterPluginsSettings { get; set; }
    public Guid CurrentConverterPlugin { get; set; }

    public string LibraryPath { get; set; }
    public string CachePath { get; set; }

    public Guid CurrentStreamingPlugin { get; set; }
    public string Language { get; set; }
    public bool ShowCurrentAlbumAsBackground { get; set; }

    public int SelectedNamingSchemeId { get; set; }
    public bool AutomaticallyFindUpdates { get; set; }
    public bool UseTaltetoAudioDevice { get; set; }
    public bool DeactivateWindowsSounds { get; set; }
  }
}
