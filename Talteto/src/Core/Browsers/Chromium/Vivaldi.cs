/*
 * Finds vivaldi.exe the same way GoogleChrome finds its executable: the machine-wide App Paths
 * entry first, then the per-user one. It differs in two ways: it returns null rather than an empty
 * string when nothing is found, and it logs nothing when an exception occurs. The base IsInstalled
 * treats null and empty the same way.
 */
namespace Talteto.Core.Browsers.Chromium
{
    using System;
    using System.IO;

    using Microsoft.Win32;

    using Talteto.Core.Browsers.Shared;

    using AbLog.Commons.Interfaces;
    using AbLanguage.Interface;

    public class Vivaldi : BaseBrowser
    {
        public override Guid Id { get; }

        public override string Name { get; }

        public Vivaldi(IAbLog logger, ILanguage language) : base(logger, language)
        {
            Id = new Guid("{CA7ADF5F-1675-41E2-ACC1-18F208E77823}");
            Name = nameof(Vivaldi);
            Init();
        }

        public override string GetBrowserPath()
        {
            try
            {
                // The direct cast throws if the default value is not a string, and the catch below
                // then makes the method return null.
                var browserPath = (string)Registry.GetValue(
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\vivaldi.exe",
                        null, null);
                if (string.IsNullOrEmpty(browserPath) || !File.Exists(browserPath))
                {
                    browserPath = (string)Registry.GetValue(
                        @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\vivaldi.exe",
                        null, null);
                }

                if (!string.IsNullOrEmpty(browserPath) && File.Exists(browserPath))
                {
                    return browserPath;
                }
            }
            catch
            {
            }

            return null;
        }

        public override bool IsTaltetoExtensionInstalled()
        {
            // Always reports that the extension is absent, so callers never see it as available in
            // this browser.
            return false;
        }
    }
}
