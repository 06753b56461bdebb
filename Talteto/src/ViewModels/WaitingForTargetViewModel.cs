/*
 * Backs the waiting screen shown after a recording mode is chosen. A WaitingForTarget message
 * hands over the audio streaming source, whose name and waiting-action text become display
 * strings. UpdateTranslation rebuilds those strings; it runs at construction, on each new target
 * and on every language change. The source can also push a replacement waiting message through its
 * update event. The commands open the source's web service in the configured browser, open a
 * language-specific help page, or broadcast CancelWaitingForTarget.
 */
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.Helper;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Talteto.Patterns;
using Talteto.Patterns.Interfaces;
using Talteto.Streaming.Commons.Delegates;
using Talteto.Streaming.Commons.Interfaces;
using Talteto.ViewModels.Base;
using Talteto.Core.Browsers;
using Talteto.Settings;

namespace Talteto.ViewModels;

public class WaitingForTargetViewModel : TaltetoViewModel
{
    private readonly ITaltetoSettings _settings;
    private readonly ILanguage _language;
    private string _streamingSourceWaitingAction;
    private IAudioStreamingSource _audioStreamingSource;
    private string _openWebsiteCommandString;
    public ICommand CancelWaitForTargetCommand { get; }
    public ICommand AlreadyOpenedWebsiteCommand { get; }
    public ICommand OpenWebsiteCommand { get; }

    public string OpenWebsiteCommandString
    {
        get => _openWebsiteCommandString;
        private set => SetProperty(ref _openWebsiteCommandString, value);
    }

    public string StreamingSourceWaitingAction
    {
        get => _streamingSourceWaitingAction;
        private set => SetProperty(ref _streamingSourceWaitingAction, value);
    }

    public WaitingForTargetViewModel(IAbLog log, IMediator mediator, ILanguage language, ITaltetoSettings settings) : base(log, mediator)
    {
        _settings = settings;
        _language = language;

        CancelWaitForTargetCommand = new RelayCommand(CancelWaitForTarget);
        AlreadyOpenedWebsiteCommand = new RelayCommand(AlreadyOpenedWebsite);
        OpenWebsiteCommand = new RelayCommand(OpenWebsite);

        _language.LanguageChanged += OnLanguageChanged;
        // No source is set yet at this point, so only the waiting action is set, to an empty
        // string.
        UpdateTranslation();
    }

    private void OnLanguageChanged(AbLanguage.Model.LanguageMeta newLanguage)
    {
        UpdateTranslation();
    }

    private void OpenWebsite(object obj)
    {
        Log?.Info($"[CMD] Opening website: {_audioStreamingSource.WebserviceLink}");
        // The browser id comes from settings. The null check below covers a factory result of no
        // browser.
        var browser = BrowserFactory.GetBrowser(_settings.CurrentBrowserId, Log, _language);
        bool opened = false;
        if (browser != null && browser.IsInstalled)
        {
            opened = browser.LaunchUrl(_audioStreamingSource.WebserviceLink);
        }
        // Falls back when no browser was found, the browser is not installed, or LaunchUrl reports
        // failure.
        if (!opened)
        {
            // Fallback: let Windows decide which app handles this URL (likely the default browser)
            InternetHelper.OpenUrl(_audioStreamingSource.WebserviceLink);
        }
    }

    internal void UpdateTranslation()
    {
        // Without a source, the button text keeps its previous value.
        if (_audioStreamingSource != null)
        {
            // The translation is used as a format string, and any {0} placeholder receives the
            // source name.
            OpenWebsiteCommandString = string.Format(_language.GetTranslation("Talteto.WaitingForTargetView.OpenWebsite"), _audioStreamingSource.Name);
        }

        // May be translated or may be normal text => depends on implementation
        StreamingSourceWaitingAction = !string.IsNullOrWhiteSpace(_audioStreamingSource?.WaitingActionDescription) 
            ? _language.GetTranslation(_audioStreamingSource.WaitingActionDescription) 
            : string.Empty;
    }

    // #################################################################
    // Commands 
    private void NewTarget(object obj)
    {
        var args = obj as WaitingForTargetArgs;
        _audioStreamingSource = args.AudioStreamingSource;
        // Hooks the source's update event so the source can replace the waiting text while the
        // screen is shown.
        _audioStreamingSource.OnWaitingActionDescriptionUpdated += AudioStreamingSource_OnWaitingActionDescriptionUpdated;
        UpdateTranslation();
    }

    private void AudioStreamingSource_OnWaitingActionDescriptionUpdated(UpdateWaitingActionDescriptionEventArgs args)
    {
        // Shown as given, without translation. A later language change replaces it with the
        // translated WaitingActionDescription.
        StreamingSourceWaitingAction = args.Message;
    }

    /// <summary>
    /// Help page addresses picked by AlreadyOpenedWebsite: the DE one when German is selected,
    /// otherwise the EN one.
    /// </summary>
    public const string TALTETO_NO_CONNECTION_URL_DE =
            "https://go.vendor.example/talteto-keine-verbindung";

    public const string TALTETO_NO_CONNECTION_URL_EN =
        "https://go.vendor.example/talteto-no-connection";

    private void AlreadyOpenedWebsite(object obj)
    {
        Log?.Info("[CMD] Opening 'No Connection' URL...");
        InternetHelper.OpenUrl(_language.IsGermanSelected ? TALTETO_NO_CONNECTION_URL_DE : TALTETO_NO_CONNECTION_URL_EN);
    }

    private void CancelWaitForTarget(object obj)
    {
        // Sends the token with no content.
        NotifyColleagues(MediatorToken.CancelWaitingForTarget);
    }

    public override void RegisterCustomListeners()
    {
        // NewTarget is reached only through this registration, which runs from the base
        // constructor.
        Register(MediatorToken.WaitingForTarget, NewTarget);
    }

    public override void Shutdown()
    {
    }
}
