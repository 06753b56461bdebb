/*
 * Code-behind for the tutorial intro page: after loading the XAML it creates its own
 * TutorialIntroViewModel and sets it as DataContext, so bindings use that instance.
 */
using Talteto.Gui.ViewModels.Tutorial.Pages;
using System.Windows.Controls;

namespace Talteto.Gui.Views.Tutorial.Pages
{
    /// <summary>
    /// Interaction logic for TutorialIntroView.xaml
    /// </summary>
    public partial class TutorialIntroView : UserControl
    {
        private TutorialIntroViewModel _tutorialIntroViewModel;

        public TutorialIntroView()
        {
            InitializeComponent();
            _tutorialIntroViewModel = new TutorialIntroViewModel();
            DataContext = _tutorialIntroViewModel;
        }
    }
}
