/*
 * Code-behind for the waiting-for-target control. When loaded with an empty Tag, it creates its
 * view model and refreshes its translated texts at once and on each language change.
 */
using Talteto.Gui.ViewModels;
using System;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using AbLog;
using Talteto.Gui.Helper;
using AbLanguage.Model;

namespace Talteto.Gui.Views
{
    /// <summary>
    /// Interaction logic for WaitingForTargetView.xaml
    /// </summary>
    public partial class WaitingForTargetView : UserControl
    {
        private WaitingForTargetViewModel _waitingForTargetViewModel;

        public WaitingForTargetView()
        {
            InitializeComponent();
        }

        private void LanguageChanged(LanguageMeta newLanguage)
        {
            // The null check covers a control loaded with a non-empty Tag, where no view model is
            // created.
            _waitingForTargetViewModel?.UpdateTranslation();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            string tag = Tag as string;
            if (String.IsNullOrWhiteSpace(tag))
            {
                _waitingForTargetViewModel = new WaitingForTargetViewModel();
                DataContext = _waitingForTargetViewModel;

                // Language refresh
                LanguageHelper.Instance.LanguageChanged += LanguageChanged;
                // Called directly so the texts are current before any language change occurs.
                _waitingForTargetViewModel.UpdateTranslation();
            }
        }
    }
}
