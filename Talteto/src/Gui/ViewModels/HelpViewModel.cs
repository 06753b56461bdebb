/*
 * Backs a help screen with bindable help content, HTML text and the app version, plus three
 * commands: one starts psr.exe, one opens the log file's folder, and one opens a fixed web address
 * through InternetHelper.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbCommons.Helper;
using AbLog.Interfaces;

namespace Talteto.Gui.ViewModels
{
  public class HelpViewModel : BaseViewModel
  {
    private readonly IAbLog _logger;

    private Grid _helpContent;

    public Grid HelpContent
    {
      get => _helpContent;
      // Raises change notification on every assignment, even when the new value equals the old
      // one.
      set
      {
        _helpContent = value;
        InvokePropertyChanged(nameof(HelpContent));
      }
    }

    private String _html;

    public String Html
    {
      get => _html;
      set
      {
        _html = value;
        InvokePropertyChanged(nameof(Html));
      }
    }

    /// <summary>
    /// Read fresh from App on each access and never announced through property change notification.
    /// </summary>
    public String VersionInfo => App.GetAppVersion();


    public ICommand LaunchPSRCommand { get; set; }

    public ICommand OpenLogFolderCommand { get; set; }

    public ICommand OpenChromeExtensionCommand { get; set; }

    public HelpViewModel(IAbLog logger)
    {
      // Each command gets only an execute delegate, and every handler ignores its parameter.
      LaunchPSRCommand = new RelayCommand(LaunchPSR);
      OpenLogFolderCommand = new RelayCommand(OpenLogFolder);
      OpenChromeExtensionCommand = new RelayCommand(OpenChromeExtension);
      _logger = logger;
    }

    private void OpenChromeExtension(object obj)
    {
      InternetHelper.OpenUrl("https://chrome.google.com/webstore/detail/talteto-title-discover/kkgbclpocodjecojibeaaglcgndegljl");
    }

    private void OpenLogFolder(object obj)
    {
      // With no logger the command does nothing; otherwise it opens the directory part of the
      // logger's Target path.
      if (_logger != null)
        Process.Start(Path.GetDirectoryName(_logger.Target));
    }

    private void LaunchPSR(object obj)
    {
      Process.Start("psr.exe");
    }
  }
}
