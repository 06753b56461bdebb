/*
 * Code-behind for the settings control: it loads settings through the persister, builds the
 * settings view model with a dialog service and sets it as DataContext before the XAML is loaded.
 */
using Talteto.Gui.Services;
using Talteto.Gui.Settings;
using Talteto.Gui.Settings.File;
using Talteto.Options.File;
using System.Windows.Controls;
using Talteto.Gui.ViewModels;
using AbLog;
using System.Windows;
using Talteto.Gui.Helper;

namespace Talteto.Gui.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        private SettingsViewModel _settingsViewModel;
        private ISettings _settings;
        private ISettingsPersister _settingsPersister;

        private IDialogService _dialogService;

        public SettingsView()
        {
            _settings = new TaltetoSettings();
            _settingsPersister = new TaltetoSettingsPersister(Log.Instance);

            _dialogService = new DialogService();

            // The settings loaded by Init replace the default TaltetoSettings instance created
            // above.
            _settings = _settingsPersister.Init();

            _settingsViewModel = new SettingsViewModel(_settings, _settingsPersister, _dialogService);
            DataContext = _settingsViewModel;

            InitializeComponent();
        }
    }
}
