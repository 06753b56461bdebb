/*
 * Backs the help screen: it builds a settings view model from the application's shared settings,
 * language and registered user email, and exposes commands that open extension pages, the FAQ, the
 * log folder, a local manual, or start psr.exe. Only ShowManual wraps its work in a try/catch and
 * logs failures.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbDefault;
using AbLog.Commons.Interfaces;
using AbRegistration;
using Talteto.Patterns;
using Talteto.Patterns.Interfaces;
using System;
using System.Diagnostics;
using System.Windows.Input;
using Talteto.ViewModels.Base;
using ZetaLongPaths;

namespace Talteto.ViewModels
{
	public class HelpViewModel : TaltetoViewModel
	{
		/// <summary>
		/// Computed on every read from App.GetAppVersion rather than stored.
		/// </summary>
		public string VersionInfo => App.GetAppVersion();
		public TaltetoSettingsViewModelBase TaltetoSettingsViewModelBase { get; private set; }
		public ICommand LaunchPSRCommand { get; }
		public ICommand OpenLogFolderCommand { get; }
		public ICommand OpenChromeExtensionCommand { get; }
		public ICommand OpenFirefoxExtensionCommand { get; }
		public ICommand ShowManualCommand { get; }
		public ICommand ShowFAQCommand { get; }

		public HelpViewModel(IAbLog log, IMediator mediator) : base(log, mediator)
		{
			// In the designer nothing below runs, so TaltetoSettingsViewModelBase and every
			// command stay null.
			if (DebugHelper.IsDesignTime())
			{
				return;
			}

			this.TaltetoSettingsViewModelBase = new TaltetoSettingsViewModelBase(AbstractApplication.AppInformation, AbstractApplication.Settings, log, AbstractApplication.Language, AbRegistrationFacade.GetUserEmail());

			LaunchPSRCommand = new RelayCommand(LaunchPSR);
			OpenLogFolderCommand = new RelayCommand(OpenLogFolder);
			OpenChromeExtensionCommand = new RelayCommand(OpenChromeExtension);
			OpenFirefoxExtensionCommand = new RelayCommand(OpenFirefoxExtension);
			ShowManualCommand = new RelayCommand(ShowManual);
			ShowFAQCommand = new RelayCommand(ShowFAQ);
		}

		private void OpenFirefoxExtension(object obj)
		{
			InternetHelper.OpenUrl("https://links.example/talteto-firefox-extension");
		}

		private void OpenChromeExtension(object obj)
		{
			InternetHelper.OpenUrl("https://links.example/talteto-chrome-extension");
		}

		private void OpenLogFolder(object obj)
		{
			// Process.Start receives the directory that holds the log's Target file, not the file
			// itself.
			if (Log != null)
				Process.Start(ZlpPathHelper.GetDirectoryPathNameFromFilePath(Log?.Target));
		}

		private void LaunchPSR(object obj)
		{
			Process.Start("psr.exe");
		}

		public void ShowManual(object o)
		{
			try
			{
				Process.Start(GetManualPath());
			}
			catch (Exception ex)
			{
				Log?.Error("Couldn't show manual.", ex);
			}
		}

		public void ShowFAQ(object o)
		{
			InternetHelper.OpenUrl("https://support.example/category/talteto/");
		}

		private string GetManualPath()
		{
			// English is the default; an exact, case-sensitive "pt-BR" tag switches to the
			// Portuguese manual, and the German check runs last, so it wins whenever
			// IsGermanSelected is true. For example "fr-FR" yields Talteto.en.pdf, while "pt-BR"
			// yields Talteto.pt-BR.pdf.
			string path = ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets", "Manuals", "Talteto.en.pdf");

			if (AbstractApplication.Language.SelectedLanguage.CultureInfo.IetfLanguageTag.Equals("pt-BR"))
			{
				path = ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets", "Manuals", "Talteto.pt-BR.pdf");
			}
			if (AbstractApplication.Language.IsGermanSelected)
			{
				path = ZlpPathHelper.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets", "Manuals", "Talteto.de.pdf");
			}

			return path;
		}

		public override void RegisterCustomListeners()
		{
		}

		public override void Shutdown()
		{
		}
	}
}
