using System.Windows;
using System.Windows.Controls;
using Talteto.Patterns;
using Talteto.ViewModels;

namespace Talteto.Gui.Views
{
  /// <summary>
  /// Interaction-logic for HelpView.xaml
  /// </summary>
  public partial class HelpView : UserControl
  {
    private HelpViewModel _helpViewModel;

    public HelpView()
    {
      InitializeComponent();

      // Uses the shared Log.Instance, which App has already checked and started before any view is
      // created.
      _helpViewModel = new HelpViewModel(AbLog.Log.Instance, Mediator.Instance);
      DataContext = _helpViewModel;
    }

    /// <summary>
    ///   Behavior to do if component is loaded.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
    }
  }
}
