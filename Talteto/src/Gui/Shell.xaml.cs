/*
 * Hosts the main window. It loads its own settings through a new persister, hands them with the
 * log, mediator and notification stack to a ShellViewModel, and initializes that view model once
 * the window has loaded. While the tip screen feature is on, the first close attempt switches to
 * the donation page and is cancelled. Closing from that page broadcasts ApplicationShutdown and
 * shuts the view model down.
 */
using System;
using System.ComponentModel;
using System.Windows;
using AbCommons.Helper;
using AbDefault;
using AbLanguage.Model;
using AbRegistration.Model.Api;
using Talteto.Patterns;
using Talteto.Settings;
using Talteto.Settings.File;
using Talteto.ViewModels;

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

      _settings = new TaltetoSettings();
      _settingsPersister = new TaltetoSettingsPersister(AbLog.Log.Instance);
      _settings = _settingsPersister.Init();
      shellViewModel = new ShellViewModel(_settings, _settingsPersister, AbLog.Log.Instance, Mediator.Instance, NotificationStack);
      DataContext = shellViewModel;

      // A RequestApplicationShutdown message closes the window, which then goes through
      // Window_Closing like a user close.
      Mediator.Instance.Register(MediatorToken.RequestApplicationShutdown, RequestApplicationShutdown);
    }

    private void RequestApplicationShutdown(object obj)
    {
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
      // Comparing with "Donation" means the donation page itself can always be closed.
      if (App.GetAppInformation().Features.TipScreen && !shellViewModel.SelectedView.Equals("Donation"))
      {
        shellViewModel.ShowDonationPage();
        e.Cancel = true;
      }
      else
      {
        Mediator.Instance.NotifyColleagues(MediatorToken.ApplicationShutdown);
        shellViewModel.ShutDown();
      }
    }

    #endregion

    #region Fields

    private readonly ShellViewModel shellViewModel;
    private ITaltetoSettings _settings;
    private ISettingsPersister _settingsPersister;
    #endregion
  }
}
