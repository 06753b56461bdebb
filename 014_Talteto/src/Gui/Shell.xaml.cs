using System;
using System.ComponentModel;
using System.Windows;
using AbCommons.Helper;
using AbDefault;
using AbLanguage.Model;
using AbRegistration.Model.Api;
using Talteto.Gui.Patterns;
using Talteto.Gui.Settings;
using Talteto.Gui.Settings.File;
using Talteto.Gui.ViewModels;

namespace Talteto.Gui
{
  /// <summary>
  ///   Interaction logic for the main shell window.
  /// </summary>
  public partial class Shell
  {
    #region Methods

    public Shell()
    {
      InitializeComponent();

      // Skip in design mode.
      if (DebugHelper.IsDesignTime())
        return;

      // Design mode stops before this point, so the designer never loads settings or subscribes to
      // events.
      _settings = new TaltetoSettings();
      _settingsPersister = new TaltetoSettingsPersister(AbLog.Log.Instance);
      _settings = _settingsPersister.Init();
      shellViewModel = new ShellViewModel(_settings, _settingsPersister, AbLog.Log.Instance, NotificationStack);
      DataContext = shellViewModel;

      Mediator.Register(MediatorToken.RequestApplicationShutdown, RequestApplicationShutdown);
      AbLanguage.LanguageHelper.Instance.LanguageChanged += LanguageChanged;
      try
      {
        // Applies the current language at once; a failure here, for example when none is selected
        // yet, is ignored.
        LanguageChanged(AbLanguage.LanguageHelper.Instance.SelectedLanguage);
      }
      catch {}
    }

    /// <summary>
    ///   Behavior to do if language changed.
    /// </summary>
    /// <param name="newLanguage"></param>
    private void LanguageChanged(LanguageMeta newLanguage)
    {
      shellViewModel.LanguageChanged(newLanguage);
    }

    private void RequestApplicationShutdown(object obj)
    {
      // Close passes through Window_Closing, so the donation page may be shown instead of closing.
      Close();
    }

    /// <summary>
    ///   Behavior to do on shell loaded.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Skip in design mode.
      if (DebugHelper.IsDesignTime())
        return;

      shellViewModel.Init();      
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // When TipScreen is on, the first close switches to the Donation view and is cancelled. A
      // second close from that view goes through.
      if (App.GetAppInformation().Features.TipScreen && !shellViewModel.SelectedView.Equals("Donation"))
      {
        shellViewModel.ShowDonationPage();
        e.Cancel = true;
      }
      else
      {
        // Other parts are told about the shutdown before the view model shuts down.
        Mediator.NotifyColleagues(MediatorToken.ApplicationShutdown);
        shellViewModel.ShutDown();
      }
    }

    #endregion

    #region Fields

    private readonly ShellViewModel shellViewModel;
    private ISettings _settings;
    private ISettingsPersister _settingsPersister;
    #endregion
  }
}
