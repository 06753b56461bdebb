/*
 * Finds chrome.exe through the Windows App Paths registry entries and checks for a fixed extension
 * folder in the default profile. The base constructor stores the logger and language. This
 * constructor then sets Id and Name before calling Init, which needs Name to look up the display
 * name. Both IsInstalled and the extension check depend on the registry read in GetBrowserPath.
 */
namespace Talteto.Core.Browsers.Chromium
{
    using System;
    using System.IO;

    using Talteto.Core.Browsers.Shared;

    using AbLog.Commons.Interfaces;
    using AbLanguage.Interface;

    using Microsoft.Win32;

    public class GoogleChrome : BaseBrowser
    {
        public override Guid Id { get; }

        public override string Name { get; }

        public GoogleChrome(IAbLog logger, ILanguage language) : base(logger, language)
        {
            this._logger = logger;
            Id = new Guid("{DAEA1080-7446-46AE-8676-F2C20537F566}");
            Name = nameof(GoogleChrome);
            Init();
        }

        public override string GetBrowserPath()
        {
            try
            {
                string browserPath = null;
                // A null value name reads the key's default value, and App Paths entries keep the
                // full executable path there.
                var registryValue = Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe",
                    null, null);
                if (registryValue != null)
                {
                    browserPath = (string)registryValue;
                }

                // If the machine-wide entry is missing or points at a deleted file, the per-user
                // entry is tried next.
                if (string.IsNullOrEmpty(browserPath) || !File.Exists(browserPath))
                {
                    registryValue = Registry.GetValue(
                        @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\chrome.exe",
                        null, null);
                    if (registryValue != null)
                    {
                        browserPath = (string)registryValue;
                    }
                }

                // The per-user value is checked again because it can also name a missing file. In
                // that case the method returns an empty string.
                if (!string.IsNullOrEmpty(browserPath) && File.Exists(browserPath))
                {
                    return browserPath;
                }
            }
            catch (Exception e)
            {
                this._logger?.Error("Couldn't fetch the path", e);
                return string.Empty;
            }

            return string.Empty;
        }

        public override bool IsTaltetoExtensionInstalled()
        {
            if (!IsInstalled)
            {
                return false;
            }

            // Only the Default profile folder is inspected, so an extension installed in another
            // profile is not found.
            var extensionDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                @"Google\Chrome\User Data\Default\Extensions\");
            if (!Directory.Exists(extensionDirectory))
            {
                return false;
            }

            var taltetoDirectory = Path.Combine(extensionDirectory, "kkgbclpocodjecojibeaaglcgndegljl");
            return Directory.Exists(taltetoDirectory);
        }
    }
}
