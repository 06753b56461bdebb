/*
 * Code-behind for the player control, which picks its view model from the control's Tag when
 * loaded. An empty Tag gives the live player with language-dependent texts, while known tutorial
 * tags give a tutorial view model for a named service. Settings are loaded in the constructor and
 * passed to the live player view model.
 */
using AbLanguage;
using AbLanguage.Model;
using AbLog;
using Talteto.Converter.Interfaces;
using Talteto.Gui.Helper;
using Talteto.Gui.Services;
using Talteto.Gui.Settings;
using Talteto.Gui.Settings.File;
using Talteto.Gui.ViewModels;
using Talteto.Gui.ViewModels.Tutorial.Pages;
using Talteto.Streaming.Commons;
using Talteto.Streaming.Commons.Interfaces;
using System;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static Talteto.Gui.Patterns.Mediator;

namespace Talteto.Gui.Views
{
    /// <summary>
    /// Interaction logic for PlayerView.xaml
    /// </summary>
    public partial class PlayerView : UserControl
    {
        private PlayerViewModel playerViewModel;

        private TutorialPlayerViewModel tutorialPlayerViewModel;

        private ISettings _settings;
        private ISettingsPersister _settingsPersister;

        public PlayerView()
        {
            InitializeComponent();

            _settings = new TaltetoSettings();
            _settingsPersister = new TaltetoSettingsPersister(Log.Instance);

            _settings = _settingsPersister.Init();
        }

        /// <summary>
        /// Marshals the update to the application dispatcher with BeginInvoke, so it runs later on
        /// the UI thread; if FindResource throws for a missing key, a fixed English text is used
        /// and the error is logged.
        /// </summary>
        private void LanguageChanged(LanguageMeta newLanguage)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    playerViewModel.AdvertismentText = Application.Current.FindResource("Talteto.Gui.PlayerView.AdvertismentText") as string;
                }
                catch (Exception e)
                {
                    playerViewModel.AdvertismentText = "Commercial (not recording)";
                    Log.Instance?.Error("Could not set context name for button.", e);
                }
            }));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            string tag = Tag as string;
            if (String.IsNullOrWhiteSpace(tag))
            {
                playerViewModel = new PlayerViewModel(_settings, Log.Instance);
                DataContext = playerViewModel;

                // Language refresh
                playerViewModel.RecordButtonText = Application.Current.FindResource("Talteto.Gui.PlayerView.Record") as string;
                LanguageHelper.Instance.LanguageChanged += LanguageChanged;
                // Called once with null so the advertisement text is filled right away, not only
                // after the next language change; playerViewModel is already set here, which the
                // handler relies on.
                LanguageChanged(null);

                playerViewModel?.Init();
            }
            else
            {
                // Tags are matched case-insensitively; an unknown tag leaves
                // tutorialPlayerViewModel as it was, so DataContext becomes null or the previous
                // tutorial model.
                switch (tag.ToLowerInvariant())
                {
                    case "tutorial-spotify":
                        this.tutorialPlayerViewModel = new TutorialPlayerViewModel("Spotify");
                        break;
                    case "tutorial-stereomix":
                        this.tutorialPlayerViewModel = new TutorialPlayerViewModel("Stereomix");
                        break;
                    case "tutorial-googleplaymusic":
                        this.tutorialPlayerViewModel = new TutorialPlayerViewModel("Google Play Music");
                        break;
                }
                DataContext = this.tutorialPlayerViewModel;
            }
        }
    }
}
