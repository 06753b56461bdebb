/*
 * Backs the connection screen: it loads the available audio streaming sources on a background
 * task, restores the selection from persisted settings, and saves every new selection back through
 * the settings persister. Starting a connection builds a fresh source off the UI thread, then
 * notifies mediator colleagues which step comes next, based on whether that source is controlled
 * externally. The other commands open help or extension store pages, picking the help language and
 * falling back from specific browsers to the default one.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbLanguage;
using AbLanguage.Model;
using AbLog.Commons.Interfaces;
using Talteto.Core.Browsers;
using Talteto.Patterns;
using Talteto.Patterns.Interfaces;
using Talteto.Settings;
using Talteto.Streaming;
using Talteto.Streaming.Commons.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Talteto.ViewModels.Base;

namespace Talteto.ViewModels
{
	public class ConnectionViewModel : TaltetoViewModel
	{
		private const string WEBSTORE_FIREFOX = "https://links.example/talteto-firefox-extension";
		private const string WEBSTORE_CHROME = "https://links.example/talteto-chrome-extension";
		private const string TALTETO_PLUGIN_HELP_URL_DE = "https://links.example/talteto-plugin-hilfe";
		private const string TALTETO_PLUGIN_HELP_URL_EN = "https://links.example/talteto-plugin-help";
		private const string _youtubeOfferLink = "https://links.example/ad-rec-cross-ysd-w-display1";
		private readonly ISettingsPersister _settingsPersister;
		private readonly Language _languageHelper;
		private readonly BrowserService _browserService;
		/// <summary>
		/// Copied from the language helper at construction and on each LanguageChanged event, so
		/// OpenPluginHelp can pick a page without asking the helper.
		/// </summary>
		private bool _isGerman;
		private System.Collections.Generic.List<IAudioStreamingSource> _audioStreamSources;
		private IAudioStreamingSource _selectedAudioStreamSource;
		private ITaltetoSettings _settings;

		public System.Collections.Generic.List<IAudioStreamingSource> AudioStreamSources
		{
			get { return _audioStreamSources; }
			set { SetProperty(ref _audioStreamSources, value, nameof(AudioStreamSources)); }
		}

		public IAudioStreamingSource SelectedAudioStreamSource
		{
			get { return _selectedAudioStreamSource; }
			set
			{
				// SetProperty returns true only on a real change, so saving and re-notifying are
				// skipped when the same source is set again; a changed value must be non-null
				// because its Id is read at once.
				if (SetProperty(ref _selectedAudioStreamSource, value, nameof(SelectedAudioStreamSource)))
				{
					_settings.CurrentStreamingPlugin = value.Id;
					_settingsPersister.Save(_settings);
					InvokePropertyChanged("EstablishConnectionCommand");
					InvokePropertyChanged("ShowYoutubeMessage");
					InvokePropertyChanged("HidePluginMessage");
					InvokePropertyChanged("SelectedAudioStreamSource");
				}
			}
		}

		public bool ShowYoutubeMessage
		{
			get { return false; }
		}

		public bool HidePluginMessage
		{
			get
			{
				// ShowYoutubeMessage is fixed at false, so this reduces to the stored setting:
				// true gives true, false gives false || (true && false) = false.
				return _settings.HidePluginMessage || (!_settings.HidePluginMessage && ShowYoutubeMessage);
			}
			set
			{
				_settings.HidePluginMessage = value;
				_settingsPersister.Save(_settings);
				InvokePropertyChanged("HidePluginMessage");
				// UpdateShowPluginMessage is broadcast with a null payload only after saving, so
				// the value is already persisted when colleagues react.
				NotifyColleagues(MediatorToken.UpdateShowPluginMessage, null);
			}
		}

		public ICommand EstablishConnectionCommand { get; }
		public ICommand OpenPluginHelpCommand { get; }
		public ICommand OpenChromeWebstoreCommand { get; }
		public ICommand OpenFirefoxWebstoreCommand { get; }
		public ICommand OpenYoutubeOfferCommand { get; }

		public ConnectionViewModel(ITaltetoSettings settings, ISettingsPersister settingsPersister, IAbLog log, IMediator mediator, Language languageHelper) : base(log, mediator)
		{
			// In the designer nothing below runs, leaving settings, services and every command
			// null.
			if (DebugHelper.IsDesignTime())
			{
				return;
			}

			Log?.Debug("Starting ConnectionViewModel");
			_settings = settings;
			_settingsPersister = settingsPersister;
			// The settings argument is replaced by what the persister's Init returns; that
			// instance is the one later read and saved.
			_settings = _settingsPersister.Init();
			_languageHelper = languageHelper;
			_browserService = new BrowserService(log, _languageHelper);
			mediator.Register(MediatorToken.SettingsChanged, OnSettingsChanged);

			EstablishConnectionCommand = new RelayCommand(EstablishConnection, CanEstablishConnection);
			OpenChromeWebstoreCommand = new RelayCommand(OpenChromeWebstore);
			OpenFirefoxWebstoreCommand = new RelayCommand(OpenFirefoxWebstore);
			OpenPluginHelpCommand = new RelayCommand(OpenPluginHelp);
			OpenYoutubeOfferCommand = new RelayCommand(OpenYoutubeOffer);

			// Called once directly so _isGerman is set before any language change event arrives.
			OnLanguageChanged(null);
			_languageHelper.LanguageChanged += OnLanguageChanged;

			// Source discovery runs on a thread-pool task so the constructor does not wait; both
			// properties are set from that worker thread, and the selection setter saves settings
			// there too.
			Task.Factory.StartNew(() =>
			{
				AudioStreamSources = AudioStreamSourceFactory.GetAllAudioStreamSources(log, languageHelper);
				SelectedAudioStreamSource = AudioStreamSourceFactory.GetNewAudioStreamingSourceBy(_settings.CurrentStreamingPlugin, _languageHelper, Log);
			}).ContinueWith((result) =>
			{
				// Runs only when the task faulted: each flattened inner exception and every nested
				// InnerException below it is logged, skipping empty messages.
				if (result.Exception != null)
				{
					foreach (var exInner in result.Exception.Flatten().InnerExceptions)
					{
						var e = exInner;
						while (e != null)
						{
							if (!String.IsNullOrEmpty(e.Message))
							{
								Log?.Error(e.Message, e);
							}
							e = e.InnerException;
						}
					}
				}
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		private void OpenYoutubeOffer(object obj)
		{
			InternetHelper.OpenUrl(_youtubeOfferLink);
		}

		private bool CanEstablishConnection(object obj)
		{
			return true;
		}

		private void OnLanguageChanged(LanguageMeta newLanguage)
		{
			_isGerman = _languageHelper.IsGermanSelected;
		}

		private void OpenPluginHelp(object obj)
		{
			if (_isGerman)
				InternetHelper.OpenUrl(TALTETO_PLUGIN_HELP_URL_DE);
			else
				InternetHelper.OpenUrl(TALTETO_PLUGIN_HELP_URL_EN);
		}

		private void OnSettingsChanged(object obj)
		{
			// The payload must be an ITaltetoSettings. Any other object makes the cast throw.
			_settings = (ITaltetoSettings)obj;
			// Only HidePluginMessage is re-announced because it is the one property here that
			// reads from the settings.
			InvokePropertyChanged("HidePluginMessage");
		}

		private void OpenFirefoxWebstore(object obj)
		{
			Log?.Info("[CMD] Attempting to open Mozilla webstore in Firefox...");

			// Tries LaunchUrlWithFirefox first, then the default browser through InternetHelper;
			// the warning is logged only when both return false.
			if (!_browserService.LaunchUrlWithFirefox(WEBSTORE_FIREFOX))
			{
				Log?.Info("Attemtping to open Mozilla webstore in default browser...");

				if (InternetHelper.OpenUrl(WEBSTORE_FIREFOX))
					return;
			}
			else
			{
				return;
			}

			Log?.Warn("Unable to launch Mozilla webstore.");
		}

		private void OpenChromeWebstore(object obj)
		{
			Log?.Info("[CMD] Attempting to open Chrome webstore in Chrome...");

			// Three attempts in order: LaunchUrlWithChrome, LaunchUrlChromiumBased, then the
			// default browser; any success returns at once, so the warning appears only when all
			// three fail.
			if (!_browserService.LaunchUrlWithChrome(WEBSTORE_CHROME))
			{
				Log?.Info("Attempting to open Chrome webstore in Chromium-based browser...");

				if (!_browserService.LaunchUrlChromiumBased(WEBSTORE_CHROME))
				{
					Log?.Info("Attemtping to open Chrome webstore in default browser...");

					if (InternetHelper.OpenUrl(WEBSTORE_CHROME))
						return;
				}
				else
				{
					return;
				}
			}
			else
			{
				return;
			}

			Log?.Warn("Unable to launch Chrome webstore.");
		}

		private void EstablishConnection(object obj)
		{
			// The source is built from the current selection on a worker thread, and the
			// continuation is scheduled on the synchronization context captured when the command
			// runs; if the factory throws, reading result.Result rethrows it as an
			// AggregateException there.
			Task.Factory.StartNew(() =>
			{
				Log?.Info("[CMD] Establishing connection...");
				var source = AudioStreamSourceFactory.GetNewAudioStreamingSourceBy(_selectedAudioStreamSource, _languageHelper, Log);
				Log?.Info(String.Format("Got new source: {0}", source));
				return source;
			})
			.ContinueWith((result) => NotifyMatchingColleague(result.Result), TaskScheduler.FromCurrentSynchronizationContext());
		}
		private void NotifyMatchingColleague(IAudioStreamingSource result)
		{
			// Sources not controlled externally go to WaitingForTarget wrapped in
			// WaitingForTargetArgs; externally controlled ones go straight to SelectRecordingMode
			// with the source itself as payload.
			if (!result.IsControlledExternally)
				NotifyColleagues(MediatorToken.WaitingForTarget,
					new WaitingForTargetArgs
					{
						AudioStreamingSource = result
					});
			else
				NotifyColleagues(MediatorToken.SelectRecordingMode, result);
		}

		public override void RegisterCustomListeners()
		{
		}

		public override void Shutdown()
		{
		}
	}
}
