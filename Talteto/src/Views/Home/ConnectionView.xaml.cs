/*
 * Builds a ConnectionViewModel from the application-wide settings, settings persister, log, shared
 * mediator and language. The view model becomes the view's binding source after the markup has
 * loaded.
 */
using AbDefault;
using AbLog.Commons.Interfaces;
using Talteto.Patterns;
using Talteto.ViewModels;

namespace Talteto.Views.Home
{
    /// <summary>
    /// Interaction logic for ConnectionView.xaml
    /// </summary>
    public partial class ConnectionView
    {
        private ConnectionViewModel _connectionViewModel;

        private IAbLog _log;
        
        public ConnectionView()
        {
            InitializeComponent();
            _log = AbstractApplication.Log;
            _connectionViewModel = new ConnectionViewModel(App.TaltetoSettings, App.TaltetoSettingsPersister, _log, Mediator.Instance, AbstractApplication.Language);
            DataContext = _connectionViewModel;
        }
    }
}
