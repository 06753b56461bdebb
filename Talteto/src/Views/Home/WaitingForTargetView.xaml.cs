/*
 * Creates a WaitingForTargetViewModel from the shared log, mediator, language and settings once
 * the markup has loaded, and binds the view to it. The field keeps that instance for the view's
 * lifetime.
 */
using System.Windows.Controls;
using AbDefault;
using Talteto.Patterns;
using Talteto.ViewModels;

namespace Talteto.Views.Home
{
    /// <summary>
    /// Interaction logic for WaitingForTargetView.xaml
    /// </summary>
    public partial class WaitingForTargetView
    {
        private readonly WaitingForTargetViewModel _waitingForTargetViewModel;

        public WaitingForTargetView()
        {
            InitializeComponent();
            _waitingForTargetViewModel = new WaitingForTargetViewModel(AbstractApplication.Log, Mediator.Instance, AbstractApplication.Language, App.TaltetoSettings);
            DataContext = _waitingForTargetViewModel;
        }
    }
}
