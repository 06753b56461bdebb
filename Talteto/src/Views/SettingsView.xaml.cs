/*
 * Builds a SettingsViewModel with its own DialogService plus the shared settings, persister, log,
 * mediator and language, and binds it as the view's DataContext.
 */
using AbDefault;
using Talteto.Services;
using Talteto.ViewModels;

namespace Talteto.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView
    {
        private SettingsViewModel _settingsViewModel;
        private readonly IDialogService _dialogService;

        public SettingsView()
        {
            _dialogService = new DialogService();
            _settingsViewModel =
                new SettingsViewModel(App.TaltetoSettings, App.TaltetoSettingsPersister, _dialogService, AbstractApplication.Log, Patterns.Mediator.Instance, AbstractApplication.Language);
            // Assigning DataContext before InitializeComponent lets bindings resolve against the
            // view model while the XAML is parsed.
            DataContext = _settingsViewModel;
            InitializeComponent();
        }
    }
}
