/*
 * Chooses the view's DataContext when the control loads, based on its Tag. A blank Tag loads
 * settings through the persister and binds a full connection view model. A recognised tutorial tag
 * instead binds a tutorial view model named after the audio source.
 */
using AbLanguage;
using AbLog.Interfaces;
using Talteto.Gui.Services;
using Talteto.Gui.Settings;
using Talteto.Gui.Settings.File;
using Talteto.Gui.ViewModels;
using Talteto.Gui.ViewModels.Tutorial.Pages;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Talteto.Gui.Views
{
    /// <summary>
    /// Interaktionslogik für ConnectionView.xaml
    /// </summary>
    public partial class ConnectionView : UserControl
    {
        private ConnectionViewModel _connectionViewModel;
        private TutorialConnectionViewModel _tutorialConnectionViewModel;
        private ISettings _settings;
        private ISettingsPersister _settingsPersister;
        private IAbLog _log;

        public ConnectionView()
        {
            InitializeComponent();
            this._log = AbLog.Log.Instance;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            string tag = this.Tag as string;
            if (String.IsNullOrWhiteSpace(tag))
            {
                // This instance is replaced on the next line by what Init returns, so the view
                // model gets the persister's settings, not this fresh object.
                this._settings = new TaltetoSettings();
                this._settingsPersister = new TaltetoSettingsPersister(this._log);
                this._settings = this._settingsPersister.Init();
                this._connectionViewModel = new ConnectionViewModel(this._settings, this._settingsPersister, new MessageBoxService(), this._log, LanguageHelper.Instance);
                this.DataContext = this._connectionViewModel;
            }
            else
            {
                // Matching ignores case. An unrecognised tag leaves _tutorialConnectionViewModel
                // as it was, null unless an earlier load set it. With null, the DataContext below
                // becomes null.
                switch (tag.ToLowerInvariant())
                {
                    case "tutorial-spotify":
                        this._tutorialConnectionViewModel = new TutorialConnectionViewModel("Spotify");
                        break;
                    case "tutorial-stereomix":
                        this._tutorialConnectionViewModel = new TutorialConnectionViewModel("Stereomix");
                        break;
                    case "tutorial-googleplaymusic":
                        this._tutorialConnectionViewModel = new TutorialConnectionViewModel("Google Play Music");
                        break;
                }
                this.DataContext = this._tutorialConnectionViewModel;
            }
        }
    }
}
