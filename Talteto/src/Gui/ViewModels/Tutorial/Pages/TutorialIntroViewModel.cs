/*
 * Backs the tutorial's first page with four commands, each of which jumps straight to another
 * tutorial page. Each command ignores its parameter and broadcasts a view name under
 * MediatorToken.ShowTutorialPage. TutorialViewModel registers for that token and switches to the
 * named page.
 */
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.Extensions;
using AbCommons.ViewModels;
using Talteto.Gui.Patterns;
using Talteto.Core.Commons.Interfaces;
using Talteto.Core.Commons.Models;
using Talteto.Gui.Helpers;
using Ookii.Dialogs.Wpf;
using CSCore.CoreAudioAPI;

namespace Talteto.Gui.ViewModels.Tutorial.Pages
{
    public class TutorialIntroViewModel : BaseViewModel
    {
        #region commands
        public ICommand ViewIdeaPageCommand { get; set; }
        public ICommand ViewSpotifyPageCommand { get; set; }
        public ICommand ViewStereomixPageCommand { get; set; }
        public ICommand ViewGooglePlayMusicPageCommand { get; set; }

        #endregion

        public TutorialIntroViewModel()
        {
            ViewIdeaPageCommand = new RelayCommand(ViewIdeaPage);
            ViewSpotifyPageCommand = new RelayCommand(ViewSpotifyPage);
            ViewStereomixPageCommand = new RelayCommand(ViewStereomixPage);
            ViewGooglePlayMusicPageCommand = new RelayCommand(ViewGooglePlayMusicPage);
        }


        /// <summary>
        /// The view names sent here must match entries in TutorialViewModel's page list exactly. An
        /// unmatched name leaves the current page unchanged and only refreshes the navigation
        /// controls.
        /// </summary>
        private void ViewIdeaPage(object obj)
        {
            Mediator.NotifyColleagues(MediatorToken.ShowTutorialPage, "TutorialIdeaView");
        }

        private void ViewSpotifyPage(object obj)
        {
            Mediator.NotifyColleagues(MediatorToken.ShowTutorialPage, "TutorialSpotifyView");
        }

        private void ViewStereomixPage(object obj)
        {
            Mediator.NotifyColleagues(MediatorToken.ShowTutorialPage, "TutorialStereomixView");
        }

        private void ViewGooglePlayMusicPage(object obj)
        {
            Mediator.NotifyColleagues(MediatorToken.ShowTutorialPage, "TutorialGooglePlayMusicView");
        }
    }
}
