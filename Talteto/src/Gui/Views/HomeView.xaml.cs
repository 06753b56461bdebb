using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AbCommons.Helper;
using AbCommons.Models;
using AbLanguage;
using AbLanguage.Model;
using AbLog;
using Talteto.Core;
using Talteto.Core.Converter;
using Talteto.Gui.Settings;
using Talteto.Gui.Settings.File;
using Talteto.Gui.ViewModels;

namespace Talteto.Gui.Views
{
  /// <summary>
  ///   Home view of talteto gui.
  /// </summary>
  public partial class HomeView : UserControl
  {
    private HomeViewModel _homeViewModel;

    private ISettings _settings;
    private ISettingsPersister _settingsPersister;

    private AppInformation _appInformation;

    private bool _recordAds;

    private String _injectionLogFile;

    public HomeView()
    {
      InitializeComponent();
    }

    /// <summary>
    ///   Event to adjust information on language changed.
    /// </summary>
    /// <param name="newLanguage"></param>
    private void LanguageChanged(LanguageMeta newLanguage)
    {
      // FindResource throws when a key is missing; that is caught and logged, and the old texts
      // stay.
      Application.Current.Dispatcher.BeginInvoke((Action)(() =>
      {
        try
        {
          _homeViewModel.RecordText = Application.Current.FindResource("Talteto.Gui.PlayerView.Record") as string;
          _homeViewModel.StartRecordText = Application.Current.FindResource("Talteto.Gui.PlayerView.StartRecord") as string;
          _homeViewModel.StopRecordText = Application.Current.FindResource("Talteto.Gui.PlayerView.StopRecord") as string;
        }
        catch(Exception ex)
        {
          Log.Instance?.Fatal("Could not set context name for button.", ex);
        }
      }));
    }

    /// <summary>
    ///   This is invoked when the homeview is loaded
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void HomeView_OnLoaded(object sender, RoutedEventArgs e)
    {
      // Load app information and get settings.
      _appInformation = App.GetAppInformation();
      // This object is replaced right away by the copy that Init loads.
      _settings = new TaltetoSettings();
      _settingsPersister = new TaltetoSettingsPersister(AbLog.Log.Instance);
      // A separate persister from the ones in App and Shell, so this view works on its own loaded
      // copy.
      _settings = _settingsPersister.Init();

      // Create song converter.
      var songConverter = SongConverterFactory.GetSongConverterBy(_settings.CurrentConverterPlugin, _settings.ConverterPluginsSettings);

      // Ads are recorded only while the TipScreen feature is on.
      if (_appInformation.Features.TipScreen)
        _recordAds = true;
      else
        _recordAds = false;

      // Injection-Log-file.
      _injectionLogFile = Path.Combine(ApplicationHelper.GetApplicationLocalAppDataPath(_appInformation), "injectionLog.log");

      // Create new homeviewmodel.
      _homeViewModel = new HomeViewModel(_settings, _settingsPersister, AbLog.Log.Instance, songConverter,_recordAds, _injectionLogFile);   
      DataContext = _homeViewModel;

      // A null argument is fine, because the handler only reloads texts. This call must come after
      // _homeViewModel exists.
      LanguageChanged(null);
      LanguageHelper.Instance.LanguageChanged += LanguageChanged;

      if (_homeViewModel != null)
        _homeViewModel.Init();
    }

    /// <summary>
    ///   This is invoked when the homeview is unloaded
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
      if (_homeViewModel != null)
        _homeViewModel.Dispose();
    }
  }
}
