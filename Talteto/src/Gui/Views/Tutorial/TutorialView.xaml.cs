/*
 * Code-behind for the tutorial container; it creates its view model and keeps the step counter
 * template in the current language by reloading it on each language change.
 */
using AbLanguage;
using AbLanguage.Model;
using AbLog;
using Talteto.Gui.Helper;
using Talteto.Gui.ViewModels.Tutorial;
using Talteto.Gui.Views.Tutorial.Pages;
using Talteto.Streaming.Commons;
using Talteto.Streaming.Commons.Interfaces;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Talteto.Gui.Views.Tutorial
{
    /// <summary>
    /// Interaction logic for TutorialView.xaml
    /// </summary>
    public partial class TutorialView : UserControl
    {
        private TutorialViewModel _tutorialViewModel;

        public TutorialView()
        {
            InitializeComponent();

            _tutorialViewModel = new TutorialViewModel();
            DataContext = _tutorialViewModel;
            LanguageHelper.Instance.LanguageChanged += LanguageChanged;
            // Invoked once with null so the counter text is set at startup.
            LanguageChanged(null);
        }

        private void LanguageChanged(LanguageMeta newLanguage)
        {
            if (Application.Current == null) return;

            string stepCounterTemplate = Application.Current.FindResource("Talteto.Gui.TutorialView.Tutorial.StepCounter") as string;
            // A missing or blank template leaves the previous one in place; otherwise the template
            // is stored and the counter text is rebuilt from it.
            if (string.IsNullOrWhiteSpace(stepCounterTemplate)) return;

            _tutorialViewModel.StepCounterTemplate = stepCounterTemplate;
            _tutorialViewModel.SetStepCounterValue();
        }
    }
}
