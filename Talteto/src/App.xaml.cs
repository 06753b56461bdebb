/*
 * Starts the WPF application in a fixed order. It requires the logger, builds the app information,
 * starts logging and the shared library statics, installs bug-reporting exception handlers, and
 * loads settings and services. It then starts language setup without waiting for it. When the
 * language library reports it is finished, the program is registered: success opens the Shell as
 * main window, and failure shuts the app down. Each failed startup step ends the process, through
 * FailFast or through Environment.Exit with its own negative code. Unhandled exceptions reach
 * ShowBugReporter, and language changes are written back to the saved settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Navigation;
using AbBugReporter;
using AbBugReporter.Model.BugReports;
using AbCommons.Helper;
using AbCommons.Models;
using AbDefault;
using AbLanguage;
using AbLanguage.Model;
using AbLog;
using AbRegistration.Model.Api;
using AbRegistration.ViewModel;
using AbLog.Enumerations;
using Newtonsoft.Json;
using Talteto.Gui;
using Talteto.Patterns;
using Talteto.Services.Interfaces;
using Talteto.Settings;
using Application = System.Windows.Application;

namespace Talteto
{
  /// <summary>
  /// Interaction logic for App.xaml.
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// Cached app information, set in OnStartup or lazily by GetAppVersion.
    /// </summary>
    private static AppInformation _appInformation;

    private ISettingsPersister _settingsPersister;
    private ITaltetoSettings _settings;

    private Shell _shell;

    /// <summary>
    /// These four statics are set once in OnStartup and stay null until then.
    /// </summary>
    public static ITaltetoSettings TaltetoSettings { get; private set; }

    public static ISettingsPersister TaltetoSettingsPersister { get; private set; }

    public static IWaveformService WaveformService { get; private set; }

    public static IAudioCuttingService AudioCuttingService { get; private set; }

    /// <summary>
    /// The website version limits the pro features. It follows the TipScreen feature flag that
    /// EvaluateCompilerFeatureFlags sets.
    /// </summary>
    public static bool IsWebsiteVersion => GetAppInformation().Features.TipScreen;

    /// <summary>
    /// Shows the tip (donation) screen of the Shell.
    /// </summary>
    public void ShowTipFeatureLimitationScreen()
    {
      // Broadcast through the mediator, so whichever colleague registered for ShowTipScreen
      // reacts.
      Mediator.Instance.NotifyColleagues(MediatorToken.ShowTipScreen);
    }

    protected override void OnLoadCompleted(NavigationEventArgs e)
    {
      base.OnLoadCompleted(e);
    }

    /// <summary>
    /// This method setups all needed stuff for logging and bug-reporting.
    /// After this is done, we startup the language library.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);

      // Every later step logs through Log.Instance, so without it the process is ended at once.
      if (Log.Instance == null)
      {
        Environment.FailFast("Missing AbLog component");
        return;
      }

      // Raising the priority is best effort; any failure is ignored and startup continues.
      try
      {
        System.Diagnostics.Process.GetCurrentProcess().PriorityClass =
                System.Diagnostics.ProcessPriorityClass.AboveNormal;
      }
      catch {}

      try
      {
        _appInformation = GetAppInformation();
      }
      catch (Exception ex)
      {
        Environment.FailFast("Unable to initialize AppInformation - " + ex);
        return;
      }
      finally
      {
        // Also catches GetAppInformation returning null without throwing.
        if (_appInformation == null)
          Environment.FailFast("Appinformation was null.");
      }

      try
      {
        Log.Instance.Startup(_appInformation, AbLogLevel.Debug, null, 50);
        Log.Instance.Info("Build Date: "+ Build.Timestamp);
        // Hands the log, app information and language helper to the shared libraries through
        // AbstractApplication statics.
        AbstractApplication.Log = Log.Instance;
        AbstractApplication.AppInformation = _appInformation;
        AbstractApplication.Language = LanguageHelper.Instance;
        Mediator.Instance.InitLog(Log.Instance);
      }
      catch (Exception exc)
      {
        Environment.FailFast("Unable to initialize logging component - " + exc);
        return;
      }

      try
      {
        // Unhandled exceptions of the application are routed to ShowBugReporter.
        AbBugReporterDefault.SetupExceptionHandling(Current, AbBugReporterDefault.GetDefaultExceptionHandler(ShowBugReporter, Log.Instance),
                true);
      }
      catch (Exception exc)
      {

        Log.Instance.Fatal("Failed to setup Exception Handlers.", exc);
        // The exit codes tell the failing step apart: -3 handlers, -4 settings, -2 language, -1
        // shutdown mode.
        Environment.Exit(-3);
      }

      try
      {
        // Init returns the loaded settings; the same instance is exposed statically and to
        // AbstractApplication.
        _settingsPersister = new Settings.File.TaltetoSettingsPersister(Log.Instance);
        _settings = _settingsPersister.Init();
        TaltetoSettings = _settings;
        TaltetoSettingsPersister = _settingsPersister;
        AbstractApplication.Settings = _settings;
        WaveformService = new Services.WaveformService(Log.Instance);
        AudioCuttingService = new Services.AudioCuttingService(Log.Instance);
      }
      catch (Exception exc)
      {
        Log.Instance.Fatal("Settings Init failed.", exc);
        Environment.Exit(-4);
      }

      try
      {
        // Both handlers are attached before initialization starts, so the finished event cannot be
        // missed.
        LanguageHelper.Instance.InitializationFinished += InitializationFinished;
        LanguageHelper.Instance.LanguageChanged += LanguageChanged;
        // Returns at the first await inside, so OnStartup goes on before the language is ready.
        StartLangaugeInitialization(_appInformation, _settings.Language);
      }
      catch (Exception exc)
      {
        Log.Instance.Fatal("Language Initialization failed.", exc);
        Environment.Exit(-2);
      }

      try
      {
        // Until the Shell exists, only an explicit Shutdown ends the app; InitializationFinished
        // later switches to OnMainWindowClose.
        Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
      }
      catch (Exception exc)
      {
        Log.Instance.Error("Couldn't set Shutdown-Mode. Terminating.", exc);
        Environment.Exit(-1);
      }
    }

    /// <summary>
    /// async void lets OnStartup start the language setup without waiting for it.
    /// </summary>
    private async void StartLangaugeInitialization(AppInformation appInfo, string lang)
    {
      await LanguageHelper.Instance.Init(appInfo, lang);
    }

    /// <summary>
    ///   Shows the Bugreporter together with all buffered log items.
    /// </summary>
    /// <param name="ex"></param>
    private void ShowBugReporter(Exception ex)
    {
      // Stays empty when there are no buffered items or fetching or serializing fails.
      var serializedLogItems = "";
      var logItems = new List<string>();
      BugReport bugReport;
      try
      {
        if (Log.Instance != null)
          logItems = Log.Instance.FetchBufferedLogItems();
      }
      catch(Exception exc)
      {
        Log.Instance.Error("Failed to fetch buffered log items.", exc);
      }

      try
      {
        // The log items are sent as one JSON array string.
        if (logItems.Count > 0)
          serializedLogItems = JsonConvert.SerializeObject(logItems);
      }
      catch(Exception exc)
      {
        Log.Instance.Error("Failed to convert buffered log items.", exc);
      }

      // Before registration or the language choice there is no user or language yet; the report
      // goes without them.
      bugReport = BugReporter.CreateBugReport(GetAppInformation(), ex, serializedLogItems,
              RegistrationApi.GetUser()?.Email, "70", RegistrationApi.GetUser()?.AbUserId,
              LanguageHelper.Instance.SelectedLanguage?.LanguageName);
      BugReporter.ShowBugReporterPopup(bugReport, null, true);
    }

    /// <summary>
    /// Event to set language to settings.
    /// </summary>
    /// <param name="newLanguage"></param>
    private void LanguageChanged(LanguageMeta newLanguage)
    {
      // Each language change saves the whole settings object through the persister; without both,
      // nothing is saved.
      if (_settings == null)
        return;
      if (_settingsPersister == null)
        return;
      _settings.Language = newLanguage.LanguageName;
      _settingsPersister.Save(_settings);
    }

    /// <summary>
    /// Event path to Registration component.
    /// </summary>
    /// <param name="newLanguage"></param>
    private void InitializationFinished(LanguageMeta newLanguage)
    {
      // Registration waits for the language so it can use the selected culture.
      RegistrationHelper.RegisterProgram(GetAppInformation(),LanguageHelper.Instance.SelectedLanguage.CultureInfo, null, true).ContinueWith(result =>
      {
        if (result.Exception != null)
        {
          var aex = result.Exception;
          // Flatten unwraps nested aggregate exceptions so that each real failure is logged once.
          foreach (var ex in aex.Flatten().InnerExceptions)
          {
            Log.Instance?.Error("Error while initializing", ex);
          }
        }

        // Registration returning false, or failing, closes the application without ever showing
        // a window.
        if (result.Exception == null && result.Result)
        {
          // The continuation is not bound to the UI thread, so window work is marshalled to the
          // dispatcher.
          Current.Dispatcher.BeginInvoke((Action)(() =>
          {
            _shell = new Shell();

            // As main window with OnMainWindowClose, closing the Shell ends the application.
            Current.MainWindow = _shell;
            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            _shell.Show();
          }));
        }
        else
        {
          Current.Dispatcher.BeginInvoke((Action)(() =>
          {
            Current.Shutdown();
          }));
        }
      });
    }

    /// <summary>
    ///   Returns the year followed by the version in brackets, e.g. "2016 (1.52)"
    /// </summary>
    /// <returns></returns>
    public static string GetAppVersion()
    {
      // GetAppInformation builds a new object on each call, so the result is kept here.
      if (_appInformation == null)
        _appInformation = GetAppInformation();

      if (_appInformation == null)
        return "";

      return _appInformation.Year + " (" + _appInformation.Version + ")";
    }

    /// <summary>
    /// This fetches the current Appinformation.
    /// If you need it somewhere, use this method.
    /// </summary>
    /// <returns></returns>
    public static AppInformation GetAppInformation()
    {
      // The property values of the generated application settings, such as AppName, Version and
      // Year.
      var settings = Talteto.Properties.Settings.Default.Properties;     

      // A new object on each call, so callers never share one instance and the flags are applied
      // again.
      var appInformation = ApplicationHelper.CreateAppInformation(settings);
      // The promotion tag is the affiliate the build was made for, e.g. "REC-W-PORTAL".
      appInformation.PromoTag = appInformation.Affiliate;

      return EvaluateCompilerFeatureFlags(appInformation);
    }

    /// <summary>
    /// The flags are fixed whatever the input holds, so TipScreen, and with it IsWebsiteVersion, is
    /// always true.
    /// </summary>
    private static AppInformation EvaluateCompilerFeatureFlags(AppInformation appInformation)
    {
      appInformation.Features.LiteRegistration = true;
      appInformation.Features.Advertisements = true;
      appInformation.Features.TipScreen = true;
      appInformation.Features.Expires = false;

      return appInformation;
    }
  }
}
