// Stand-in for the maker's AbDefault library (not served by any registry): the base of a settings view model.
using AbCommons.Interfaces;
using AbCommons.Models;
using AbCommons.ViewModels;
using AbDefault.Model;
using AbLog.Commons.Interfaces;

namespace AbDefault.Model
{
    /// <summary>How settings are exported and imported; null when a program offers neither.</summary>
    public class SettingsExportImportConfiguration
    {
    }
}

namespace AbDefault.ViewModel.ViewModels.Settings
{
    /// <summary>Holds what every settings screen shows: the program, its settings, log, language and user.</summary>
    public class SettingsViewModelBase : BaseViewModel
    {
        public SettingsViewModelBase(AppInformation appInformation, ISettings settings, IAbLog logger,
            AbLanguage.Language language, string userEmail, SettingsExportImportConfiguration exportImportConfiguration)
        {
            AppInformation = appInformation;
            Settings = settings;
            Logger = logger;
            Language = language;
            UserEmail = userEmail;
            ExportImportConfiguration = exportImportConfiguration;
        }

        public AppInformation AppInformation { get; }
        public ISettings Settings { get; }
        public IAbLog Logger { get; }
        public AbLanguage.Language Language { get; }
        public string UserEmail { get; }
        public SettingsExportImportConfiguration ExportImportConfiguration { get; }
    }
}
