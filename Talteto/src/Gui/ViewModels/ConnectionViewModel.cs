/*
 * Holds the audio streaming sources the user can pick from and the current choice, and writes that
 * choice to the settings file. The constructor loads settings, wires the connect command and fills
 * both properties on a background task. Picking a source saves its Id, and the command sends a
 * fresh source through the mediator under the WaitingForTarget token.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.ViewModels;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using AbLog.Interfaces;
using Talteto.Streaming.Commons.Interfaces;
using Talteto.Gui.Settings;
using Talteto.Gui.Settings.File;
using Talteto.Gui.Options.File;
using Talteto.Gui.Patterns;
using Talteto.Gui.Services.Interfaces;
using Talteto.Streaming;
using System.Threading.Tasks;
using AbLanguage;

namespace Talteto.Gui.ViewModels
{
    public class ConnectionViewModel : AbCommons.ViewModels.BaseViewModel
    {

        private List<IBaseAudioStreamingSource> _audioStreamSources;
        /// <summary>
        /// Assigned once from the background task in the constructor; the setter raises change
        /// notification so bound lists refresh.
        /// </summary>
        public List<IBaseAudioStreamingSource> AudioStreamSources
        {
            get { return _audioStreamSources; }
            set
            {
                _audioStreamSources = value;
                InvokePropertyChanged("AudioStreamSources");
            }
        }

        private IBaseAudioStreamingSource _selectedAudioStreamSource;
        /// <summary>
        /// Every assignment, including the one at startup, writes value.Id into the current
        /// settings and saves them before notifying, so the setter expects a non-null source.
        /// </summary>
        public IBaseAudioStreamingSource SelectedAudioStreamSource
        {
            get { return _selectedAudioStreamSource; }
            set
            {
                _selectedAudioStreamSource = value;
                _settings.CurrentStreamingPlugin = value.Id;
                _settingsPersister.Save(_settings);
                InvokePropertyChanged("SelectedAudioStreamSource");
            }
        }

        public ICommand EstablishConnectionCommand { get; set; }

        private ISettingsPersister _settingsPersister;
        private ISettings _settings;
        private IMessageBoxService _messageBoxService;
        private IAbLog _log;
        private LanguageHelper _languageHelper;

        public ConnectionViewModel(ISettings settings, ISettingsPersister settingsPersister, IMessageBoxService messageBoxService, IAbLog log, LanguageHelper languageHelper)
        {
            _log = log;
            // At design time the constructor stops here, leaving settings, services and the
            // command unset; only the log is kept.
            if (DebugHelper.IsDesignTime()) return;

            _log?.Debug("Starting ConnectionViewModel");

            _settings = settings;
            _settingsPersister = settingsPersister;
            // The settings passed in are replaced by what the persister's Init returns, so later
            // reads and saves use that instance.
            _settings = _settingsPersister.Init();
            _languageHelper = languageHelper;

            _messageBoxService = messageBoxService;

            EstablishConnectionCommand = new RelayCommand(EstablishConnection);

            // Sources are loaded off the constructing thread; the selection is resolved from the
            // saved plugin Id after the list is filled, and assigning it saves settings again.
            Task.Factory.StartNew(() =>
            {
                AudioStreamSources = AudioStreamSourceFactory.GetAllAudioStreamSources(_log, languageHelper);
                SelectedAudioStreamSource = AudioStreamSourceFactory.GetNewAudioStreamingSourceBy(_settings.CurrentStreamingPlugin, _languageHelper, _log);
            });
        }

        #region command methods
        private void EstablishConnection(object obj)
        {
            // Sends a newly created source built from the current selection, not the selected
            // instance itself, to colleagues listening for WaitingForTarget.
            Mediator.NotifyColleagues(MediatorToken.WaitingForTarget, AudioStreamSourceFactory.GetNewAudioStreamingSourceBy(_selectedAudioStreamSource, _languageHelper, _log));
        }
        #endregion
    }
}
