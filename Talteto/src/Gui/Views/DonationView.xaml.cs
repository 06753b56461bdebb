/*
 * Builds the donation view and binds it to a DonationViewModel made from fresh app information,
 * the shared log and the mediator.
 */
using System.Windows.Controls;
using Talteto.Patterns;
using Talteto.ViewModels;

namespace Talteto.Gui.Views
{
  /// <summary>
  /// Interaction-logic for DonationView.xaml
  /// </summary>
  public partial class DonationView : UserControl
  {
    private DonationViewModel _donationViewModel;

    public DonationView()
    {
      InitializeComponent();

      _donationViewModel = new DonationViewModel(App.GetAppInformation(), AbLog.Log.Instance, Mediator.Instance);
      DataContext = _donationViewModel;
    }
  }
}
